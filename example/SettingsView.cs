// The start: the parts of the settings popup's view that its prefab holds: the tabs, the volume sliders, the
// quality/fps/movement pickers, the key rebind rows, the language button and the cache panel.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// ViewTemplate calls this for every view, and any view that is not a ViewSettings returns at
    /// once.
    /// </summary>
    static void SettingsParts(PopupView view)
    {
        var v = view as ViewSettings;
        if (v == null) return;
        // Tab appends each tab to this list in the order the tabs are made.
        v.tabsData = new List<ViewSettings.IdToTab>();
        // made here, or the scene filler would give these button fields the tab buttons
        var account = Tab(v, "account");
        v.Logout = HudButton("Logout", account, null, null);
        v.QuitGame = HudButton("QuitGame", account, null, null);
        v.ChangeUsername = Kit.Ui("ChangeUsername", account);
        v.textNameEnter = Kit.Input("textNameEnter", v.ChangeUsername.transform);
        v.changeUsernameButton = HudButton("changeUsernameButton", v.ChangeUsername.transform, null, null);
        var audio = Tab(v, "audio");
        foreach (var type in new[] { UISettingsSlider.SettingType.Music, UISettingsSlider.SettingType.Sound, UISettingsSlider.SettingType.Ambiance, UISettingsSlider.SettingType.AudioMaster })
        {
            // Each slider is named after its setting, such as MusicSlider.
            var go = Kit.Ui(type + "Slider", audio, typeof(Slider));
            var s = go.AddComponent<UISettingsSlider>();
            s.settingType = type;
            s.slider = go.GetComponent<Slider>();
        }
        var graphics = Tab(v, "graphics");
        // These two pickers are not stored on the view.
        Picker("QualityPicker", graphics, UISettingsSlider.SettingType.Graphics, "low", "medium", "high");
        Picker("FpsPicker", graphics, UISettingsSlider.SettingType.Fps, "30", "60", "120");
        var controls = Tab(v, "controls");
        v.MovementPicker = Picker("MovementPicker", controls, UISettingsSlider.SettingType.LobbyMovement, "mouse", "keyboard");
        // Kit.Wire adds the ClickWire read next, and changing its eventName makes the picker call
        // OnMovementButtonsValueChanged on OnValueChanged.
        Kit.Wire(v.MovementPicker.gameObject, v, "OnMovementButtonsValueChanged");
        v.MovementPicker.GetComponent<ClickWire>().eventName = "OnValueChanged";
        v.MovementMouseRebind = new[] { Rebind("MouseMovementRebind", controls, "MouseMovement", false) };
        // The keyboard rebind row sets excludeMouse, while the mouse row does not.
        v.MovementKeyboardRebind = new[] { Rebind("KeyboardMovementRebind", controls, "KeyboardMovement", true) };

        v.languageButtonParent = Tab(v, "language");
        // The language button is a template; NamedByLabel renames the object after its Label text
        // at Start.
        var language = Kit.Ui("LanguageButton", null, typeof(Image), typeof(NamedByLabel));
        SceneFiller.MakeTemplate(language);
        v.languageButton = language.AddComponent<UIChangeLanguageButton>();
        v.languageButton.Title = (TextMeshProUGUI)Kit.Text("Label", language.transform);
        v.languageButton.selectionIndicator = Kit.Ui("Selected", language.transform);
        SceneFiller.Fill(language);

        var data = Tab(v, "data");
        v.avatarSize = Kit.Text("avatarSize", data);
        v.attributeSize = Kit.Text("attributeSize", data);
        // Both clear buttons call ClearCache, passing "avatars" or "attributes" as the argument.
        Kit.Button("ClearAvatars", data, v, "ClearCache", "Clear", "avatars");
        Kit.Button("ClearAttributes", data, v, "ClearCache", "Clear", "attributes");
    }

    /// <summary>A tab button "{id}Tab" (On Click: OnTabClicked(id)) and its panel "{id}Panel".</summary>
    static Transform Tab(ViewSettings v, string id)
    {
        // Panel and button sit directly under the view, not under Content, and the button's Image
        // doubles as the selection graphic.
        var content = Kit.Ui(id + "Panel", v.transform);
        var button = HudButton(id + "Tab", v.transform, v, "OnTabClicked");
        button.GetComponent<ClickWire>().argument = id;
        v.tabsData.Add(new ViewSettings.IdToTab { id = id, content = content, button = button, selection = button.GetComponent<Image>() });
        return content.transform;
    }

    static UIPicker Picker(string name, Transform parent, UISettingsSlider.SettingType type, params string[] values)
    {
        var p = Kit.Ui<UIPicker>(name, parent);
        p.settingType = type;
        p.values = values;
        p.value = Kit.Text("Value", p.transform);
        // Previous and Next call the picker's own methods.
        Kit.Button("Previous", p.transform, p, "Previous", "<");
        Kit.Button("Next", p.transform, p, "Next", ">");
        return p;
    }

    static UIKeyRebind Rebind(string name, Transform parent, string action, bool excludeMouse)
    {
        var r = Kit.Ui<UIKeyRebind>(name, parent);
        r.actionName = action;
        r.excludeMouse = excludeMouse;
        r.bindingText = Kit.Text("Binding", r.transform);
        // The rebind and reset buttons get no target or method here.
        r.rebindButton = HudButton("Rebind", r.transform, null, null);
        r.resetButton = HudButton("Reset", r.transform, null, null);
        return r;
    }
}

/// <summary>Names an entry of a list after the label it shows once set (e.g. "Deutsch"), as a person tells the entries apart.</summary>
public class NamedByLabel : MonoBehaviour
{
    void Start()
    {
        // Takes the first TMP_Text found on the object or its children, which for the language
        // button is its Label.
        name = GetComponentInChildren<TMP_Text>().text;
    }
}
