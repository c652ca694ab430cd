/*
 * Cycles through a fixed list of option names for one setting (graphics quality, fps or lobby
 * movement), shows a localized "title : option" label and applies each choice at once through
 * Pick. OnEnable loads the saved settings and applies the stored index. OnDisable loads the
 * settings file again, writes only the field for this picker's type and saves, so several pickers
 * that share the file each keep their own field. Setting allowNone adds -1 to the cycle.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class UIPicker : MonoBehaviour
{
    public UISettingsSlider.SettingType settingType;
    public bool allowNone = false;
    public TMP_Text value;

    private int _maxItems;

    public string[] values;
    protected int _pickerIndex;

    public UnityEvent OnValueChanged;

    public int Value => _pickerIndex;

    private void Awake()
    {
        // The item count is read once here, so later changes to values are not reflected when the
        // index wraps.
        _maxItems = values.Length;
        _pickerIndex = 0;
        AssignText();
    }

    private void OnEnable()
    {
        // When nothing is saved, a new settings object supplies the index.
        SimpleUserSettingsClass settings = FileSaveManager.LoadSettings<SimpleUserSettingsClass>("SimpleUserSettings");
        if (settings == null)
        {
            settings = new SimpleUserSettingsClass();
        }

        switch (settingType)
        {
            case UISettingsSlider.SettingType.Graphics:
                _pickerIndex = settings.qualityLevel;
                Pick();
                break;
            case UISettingsSlider.SettingType.Fps:
                _pickerIndex = settings.fpsLevel;
                Pick();
                break;
            case UISettingsSlider.SettingType.LobbyMovement:
                _pickerIndex = settings.lobbyMovement;
                Pick();
                break;
        }
    }

    private void OnDisable()
    {
        SaveData();
    }

    private void SaveData()
    {
        SimpleUserSettingsClass settings = FileSaveManager.LoadSettings<SimpleUserSettingsClass>("SimpleUserSettings");
        if(settings == null)
        {
            settings = new SimpleUserSettingsClass();
        }

        switch (settingType)
        {
            
            case UISettingsSlider.SettingType.Graphics:
                settings.qualityLevel = _pickerIndex;
                break;
            case UISettingsSlider.SettingType.Fps:
                settings.fpsLevel = _pickerIndex;
                break;
            case UISettingsSlider.SettingType.LobbyMovement:
                settings.lobbyMovement = _pickerIndex;
                break;
        }
        settings.Save();
    }

    public void Next()
    {
        // With three values the sequence is 0, 1, 2, 0, or 0, 1, 2, -1, 0 when allowNone is set.
        _pickerIndex++;

        if (_pickerIndex >= _maxItems)
        {
            _pickerIndex = allowNone ? -1 : 0;
        }

        Pick();
        OnValueChanged?.Invoke();
    }

    public void Previous()
    {
        // Stepping back wraps to the last item: with allowNone, 0 goes to -1 and then to 2.
        _pickerIndex--;

        if (_pickerIndex < (allowNone ? -1 : 0))
        {
            _pickerIndex = _maxItems - 1;
        }
        Pick();
        OnValueChanged?.Invoke();
    }

    /// <summary>
    /// Virtual so derived pickers can apply the choice differently; the label is refreshed before
    /// the setting is applied.
    /// </summary>
    protected virtual void Pick()
    {
        AssignText();
        switch (settingType)
        {
            case UISettingsSlider.SettingType.Graphics:
                GameManager.SetQualityLevel(_pickerIndex);
                break;
            
            case UISettingsSlider.SettingType.Fps:
                GameManager.SetFps(_pickerIndex);
                break;
            
            case UISettingsSlider.SettingType.LobbyMovement:
                // Index 0 selects mouse movement; any other index, including -1, turns it off.
                GlobalInputManager.IsMouseMovement = _pickerIndex == 0;
                break;
        }
    }

    private void AssignText()
    {
        // A setting type not handled below leaves the title key empty.
        string titleKey = "";
        
        switch (settingType)
        {
            case UISettingsSlider.SettingType.Fps:
                titleKey = "frames_per_second";
                break;
            case UISettingsSlider.SettingType.Graphics:
                titleKey = "quality";
                break;
            case UISettingsSlider.SettingType.LobbyMovement:
                titleKey = "lobby_movement";
                break;
        }

        // Option names are lowercased and used as localization keys, so a value of "High" looks up
        // "high".
        string typeName = GameManager.Localization.GetLocalizedValue(titleKey);
        // The index -1 that allowNone gives shows as "none".
        value.SetText(typeName + " : " + GameManager.Localization.GetLocalizedValue(_pickerIndex < 0 ? "none" : values[_pickerIndex].ToLower()), true);
    }
}
