/*
 * Checks that the audio, language, key binding, graphics, cache and quit controls in the settings
 * popup act at once and that their choices are saved. The first test restarts the engine with the
 * remembered login and reads the values back; the second reads the saved settings files directly.
 * Mixer reads a parameter from the background group's audio mixer.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class SettingsTests : EngineTest
{
    static float Mixer(string parameter)
    {
        Database.Audio.BackgroundGroup.audioMixer.GetFloat(parameter, out var value);
        return value;
    }

    static string Text(string name) => GameObject.Find(name).GetComponent<TMPro.TMP_Text>().text;

    [Fact]
    public void VolumeAndLanguageSurviveARestart()
    {
        BootAndRegister();
        Do("click Settings");
        Do("click audioTab");
        Do("type MusicSlider 0.5");
        // The mixer value is compared to two decimal places; the same value after the restart
        // shows it was restored from the saved slider setting.
        Assert.Equal(-6.02f, Mixer("backgroundVolume"), 2);
        Do("click languageTab");
        EngineLoop.RunFrames(1); // the language buttons take the names they show
        Do("click Deutsch");
        Do("click Back");

        EngineLoop.Reset();
        GameHost.Boot(GameHost.ServerUrl, DataPath); // a restart: the login is remembered
        WaitForLobby();
        Assert.Equal(-6.02f, Mixer("backgroundVolume"), 2);
        Do("click Settings");
        Assert.Contains("Datenschutz", Text("privacy"));
        Do("click audioTab");
        Assert.Equal(0.5f, GameObject.Find("MusicSlider").GetComponent<UnityEngine.UI.Slider>().value);
    }

    [Fact]
    public void KeyRebindingIsSavedAndResetGraphicsCacheAndQuitActAtOnce()
    {
        BootAndRegister();
        Do("click Settings");
        Do("click controlsTab");
        var row = Object.FindObjectOfType<UIKeyRebind>(); // the mouse movement row: mouse mode is on
        Do("click MouseMovementRebind/Rebind");
        Do("key Q");
        Assert.Equal("Q", row.bindingText.text);
        Assert.Equal("<Keyboard>/q", FileSaveManager.LoadSettings<KeyBindingsSettingsClass>("KeyBindingsSettings").GetBinding("ZeeActionMapMouseMovement0"));
        Do("click MouseMovementRebind/Reset");
        Assert.Equal("LMB", row.bindingText.text);
        // Reset clears the saved override to an empty string, and the row shows the default
        // binding again.
        Assert.Equal("", FileSaveManager.LoadSettings<KeyBindingsSettingsClass>("KeyBindingsSettings").GetBinding("ZeeActionMapMouseMovement0"));

        Do("click graphicsTab");
        Do("click QualityPicker/Next"); // high: the heavy lobby objects on
        Assert.True(Shown("Foliage"));
        Do("click QualityPicker/Next"); // low
        Assert.False(Shown("Foliage"));
        Do("click FpsPicker/Previous");
        Assert.Equal(30, Application.targetFrameRate);
        var fps = GameObject.Find("FpsPicker").GetComponent<UIPicker>();
        fps.allowNone = true; // a picker that offers none before its first value
        Do("click FpsPicker/Previous");
        Assert.Equal("Frames per second : None", fps.value.text);
        Do("click FpsPicker/Next");

        Directory.CreateDirectory(Path.Combine(DataPath, "Avatars", "s"));
        // 1,500,000 zero bytes make the avatar cache read 1.50 on the data tab, and clearing it
        // brings 0.00.
        File.WriteAllBytes(Path.Combine(DataPath, "Avatars", "s", "a.png"), new byte[1500000]);
        Do("click dataTab");
        var view = Object.FindObjectOfType<ViewSettings>();
        Assert.StartsWith("1.50", view.avatarSize.text);
        Do("click ClearAvatars");
        Assert.StartsWith("0.00", view.avatarSize.text);
        Do("click Back");
        EngineLoop.RunFrames(1); // the pickers save as the view goes
        var saved = FileSaveManager.LoadSettings<SimpleUserSettingsClass>("SimpleUserSettings");
        // The sum is zero only if both saved levels are zero, and it is read after the view has
        // closed.
        Assert.Equal(0, saved.qualityLevel + saved.fpsLevel);
        Do("click Settings");
        Do("click QuitGame");
        // Quitting is seen through the engine loop's request flag.
        Assert.True(EngineLoop.QuitRequested);
    }
}
