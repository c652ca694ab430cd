/*
 * Writes a German language file under the data path, boots with a GameManager and UICommon, then
 * switches to "de". It checks that Translate fills a label from the file, puts arguments into
 * "{0}", and falls back to the key itself when the key is missing. It also checks that the choice
 * is saved in the user settings.
 */
using System.IO;
using TMPro;
using UnityEngine;
using Xunit;

public class LocalizationTests : EngineTest
{
    [Fact]
    public void TranslateShowsTheChosenLanguage()
    {
        // DataPath comes from EngineTest, and the language file must sit under Files/localization
        // there.
        var dir = Path.Combine(DataPath, "Files", "localization");
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "de.json"),
            "{\"items\":[{\"key\":\"play\",\"value\":\"Spielen\"},{\"key\":\"level_x\",\"value\":\"Stufe {0}\"}]}");
        LoadScene("Boot", () =>
        {
            new GameObject("GameManager").AddComponent<GameManager>().connectionProfile = ScriptableObject.CreateInstance<ConnectionProfile>();
            new GameObject("UICommon").AddComponent<UICommon>();
        });
        var label = new GameObject("label").AddComponent<TextMeshProUGUI>();

        GameManager.Localization.ChangeLanguage("de");

        label.Translate("play");
        Assert.Equal("Spielen", label.text);
        label.Translate("level_x", 3);
        Assert.Equal("Stufe 3", label.text);
        label.Translate("missing_key");
        Assert.Equal("missing_key", label.text);
        Assert.Equal("de", FileSaveManager.LoadSettings<SimpleUserSettingsClass>("SimpleUserSettings").language);
    }
}
