/*
 * Loads the Boot scene with a bare GameManager and checks that start-up writes the default user
 * settings to FileSaveManager/SimpleUserSettings.json under DataPath.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class EngineSceneTests : EngineTest
{
    [Fact]
    public void GameManagerSceneSavesDefaultUserSettings()
    {
        LoadScene("Boot", () =>
        {
            var go = new GameObject("GameManager");
            go.AddComponent<GameManager>().connectionProfile = ScriptableObject.CreateInstance<ConnectionProfile>();
            new GameObject("UICommon").AddComponent<UICommon>();
        });

        // Reading the file rather than the in-memory settings proves the defaults were actually
        // saved.
        var saved = File.ReadAllText(Path.Combine(DataPath, "FileSaveManager", "SimpleUserSettings.json"));
        var settings = JsonUtility.FromJson<SimpleUserSettingsClass>(saved);
        Assert.Equal(SimpleUserSettingsClass.defaultMusicLevel, settings.musicLevel);
        Assert.Equal(SimpleUserSettingsClass.defaultQualityLevel, settings.qualityLevel);
        Assert.Equal("en", settings.language);
    }
}
