using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Volume slider for one audio setting. The slider runs 0..1 and the level is saved as 0..100 in
/// the user settings; the mixer gets the matching decibels at once.
/// </summary>
public class UISettingsSlider : MonoBehaviour
{
    /// <summary>
    /// The settings the settings view edits; the last three are used by UIPicker.
    /// </summary>
    public enum SettingType
    {
        Music,
        Sound,
        Ambiance,
        AudioMaster,
        Graphics,
        Fps,
        LobbyMovement
    }

    public const float MinVolume = -80f;

    public SettingType settingType;
    public Slider slider;

    private void Awake()
    {
        slider.onValueChanged.AddListener(OnValueChanged);
    }

    private void OnEnable()
    {
        var settings = FileSaveManager.LoadSettings<SimpleUserSettingsClass>("SimpleUserSettings");
        if (settings == null)
        {
            settings = new SimpleUserSettingsClass();
        }

        slider.SetValueWithoutNotify(GetLevel(settings) / 100f);
    }

    /// <summary>
    /// Slider value 0..1 to mixer decibels: 1 gives 0 dB, 0.5 about -6 dB, and 0 (or anything
    /// quieter than -80 dB) gives -80 dB, the mixer's silence.
    /// </summary>
    public static float GetVolumeFromSliderValue(float value01)
    {
        if (value01 <= 0.0001f)
        {
            return MinVolume;
        }

        return Mathf.Max(MinVolume, Mathf.Log10(value01) * 20f);
    }

    private void OnValueChanged(float value01)
    {
        int level = Mathf.RoundToInt(Mathf.Clamp01(value01) * 100f);

        AudioManager.SetMixerVolumeLevel(settingType, GetVolumeFromSliderValue(value01));

        // Reloaded rather than cached so only this slider's own field is overwritten.
        var settings = FileSaveManager.LoadSettings<SimpleUserSettingsClass>("SimpleUserSettings");
        if (settings == null)
        {
            settings = new SimpleUserSettingsClass();
        }

        switch (settingType)
        {
            case SettingType.Music:
                settings.musicLevel = level;
                AudioManager.BackgroundVolumeChanged?.Invoke(level);
                break;
            case SettingType.Sound:
                settings.soundLevel = level;
                break;
            case SettingType.Ambiance:
                settings.ambianceLevel = level;
                AudioManager.AmbianceVolumeChanged?.Invoke(level);
                break;
        }

        settings.Save();
    }

    private int GetLevel(SimpleUserSettingsClass settings)
    {
        switch (settingType)
        {
            case SettingType.Music:
                return settings.musicLevel;
            case SettingType.Sound:
                return settings.soundLevel;
            case SettingType.Ambiance:
                return settings.ambianceLevel;
            default:
                return 100;
        }
    }
}
