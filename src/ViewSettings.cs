using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Threading.Tasks;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class ViewSettings : PopupView
{
    public TMP_Text privacy;
    public TMP_Text terms;

    public UIButton Logout;
    public UIButton QuitGame;
    public GameObject ChangeUsername;
    public UIButton changeUsernameButton;

    public UIPicker MovementPicker;
    public UIKeyRebind[] MovementMouseRebind;
    public UIKeyRebind[] MovementKeyboardRebind;
    public TMP_InputField textNameEnter;

    public List<IdToTab> tabsData;

    public Color Selected;
    public Color Default;

    public string defaultTab = "account";
    public string combatDefaultTab = "graphics";

    public Transform languageButtonParent;
    public UIChangeLanguageButton languageButton;
    List<UIChangeLanguageButton> _languageButtons = new List<UIChangeLanguageButton>();

    public TMP_Text avatarSize;
    public TMP_Text attributeSize;

    bool hasSize;
    bool isCalculating;

    public override void OnOpen()
    {
        base.OnOpen();
        if (GameManager.Instance.UserIsInLobby)
        {
            Logout.gameObject.SetActive(true);
            QuitGame.gameObject.SetActive(true);
            ChangeUsername.SetActive(true);
        }
        else
        {
            Logout.gameObject.SetActive(true);
            QuitGame.gameObject.SetActive(false);
            ChangeUsername.SetActive(false);
        }

        textNameEnter.text = GameManager.Data.profile.username;

        for (int a = 0; a < tabsData.Count; a++)
        {
            if(GameManager.Instance.UserIsInLobby)
            {
                tabsData[a].button.gameObject.SetActive(!tabsData[a].disabled);
            }

            else
            {
                tabsData[a].button.gameObject.SetActive(!tabsData[a].disabled && tabsData[a].id != "account");
            }    

        }
        OnTabClicked(GameManager.Instance.UserIsInLobby ? defaultTab : combatDefaultTab);

        changeUsernameButton.SetInteractionState(false);
        ToggleKeyRebinds();
        Refresh();
        InitLanguagePanel();
    }

    void Refresh()
    {
        privacy.SetText(GameTextUtility.GetApplicationOpenLink(GameManager.Instance.connectionProfile.privacyPolicy, "privacy_policy_link_title", "46C5E8"));
        terms.SetText(GameTextUtility.GetApplicationOpenLink(GameManager.Instance.connectionProfile.termsAndServices, "terms_link_title", "46C5E8"));
    }

    private void InitLanguagePanel()
    {
        var dir = new DirectoryInfo(FileManager.RootDirectory + "/" + LocalizationManager.LocalizationDirectory);
        FileInfo[] info = dir.GetFiles();
        foreach (FileInfo f in info)
        {
            if (f.Name.Contains(".json"))
            {
                string iso = f.Name.Replace(".json", string.Empty);
                var button = Instantiate(languageButton, languageButtonParent);
                button.Init(iso);
                button.onClick.AddListener(delegate
                {
                    LocalizationManager.Instance.ChangeLanguage(iso);
                    foreach (var item in _languageButtons)
                    {
                        item.SetSelectionIndicator();
                    }
                });
                _languageButtons.Add(button);
            }
        }
    }

    public void OnTabClicked(string tab)
    {
        for (int a = 0; a < tabsData.Count; a++)
        {
            tabsData[a].content.SetActive(tabsData[a].id == tab);
            tabsData[a].selection.color = tabsData[a].id == tab ? Selected : Default;
        }
        Refresh();

        if (tab == "data")
        {
            CalculateAvatarsCacheSize();
        }
    }

    public void OnSignOutFromBlockchain()
    {
        GameManager.PopupCloseAll();
        GameManager.Instance.ForceLoadingScreen();
    }

    public void OnQuitGame()
    {
        GameManager.PopupCloseAll();
        Application.Quit();
    }

    public void LogOut()
    {
        ZeeverseApi.Logout();
        GameManager.PopupCloseAll();
        GameManager.Instance.ForceLoadingScreen();
    }

    public void OnUsernameEditEnd()
    {
        var value = textNameEnter.text.Trim();


        if (GameManager.Data.profile.username != value && !String.IsNullOrEmpty(value) && value.Length >= 5 && value.Length <= 15)
        {
            changeUsernameButton.SetInteractionState(true);
        }
        else
        {
            changeUsernameButton.SetInteractionState(false);
        }
    }

    public void OnUsernameValueChanged()
    {
        var value = textNameEnter.text.Trim();
        if (GameManager.Data.profile.username != value && !String.IsNullOrEmpty(value) && value.Length >= 5 && value.Length <= 15)
        {
            changeUsernameButton.SetInteractionState(true);
        }
        else
        {
            changeUsernameButton.SetInteractionState(false);
        }
    }

    public void ChangeName()
    {
        var value = textNameEnter.text.Trim();
        if (GameManager.Data.profile.username != value && !String.IsNullOrEmpty(value) && value.Length >= 5 && value.Length <= 15)
        {
            GameManager.Connection.ChangeUsername(value);
        }
        else
        {
            GameManager.AddSystemMessage(GameManager.Localization.GetLocalizedValue("invalid_username"), SystemMessages.MessageType.error);
            value = "";
        }
        textNameEnter.text = value;
        changeUsernameButton.SetInteractionState(false);
    }

    public void OnMovementButtonsValueChanged()
    {
        ToggleKeyRebinds();
    }

    void ToggleKeyRebinds()
    {
        for (int a = 0; a < MovementMouseRebind.Length; a++)
        {
            MovementMouseRebind[a].gameObject.SetActive(MovementPicker.Value == 0);
        }

        for (int b = 0; b < MovementKeyboardRebind.Length; b++)
        {
            MovementKeyboardRebind[b].gameObject.SetActive(MovementPicker.Value == 1);
        }
    }

    public void Unstuck()
    {
        if (GameManager.Connection.Lobby.IsConnected)
        {
            var spawn = new Vector3(1, 0, 5);
            GameManager.Connection.Lobby.SetPosition(spawn);
            MainManager.Instance.navigationManager.Controller.navMeshBehaviour.InstantTeleport(spawn);
        }
    }

    [System.Serializable]
    public class IdToTab
    {
        public bool disabled;
        public bool disabledOnMobile;
        public string id;
        public GameObject content;
        public UIButton button;
        public Image selection;
    }

    public void ClearCache(string entity)
    {
        if (entity == "avatars")
        {
            ZeeverseAvatarLoader.ClearFiles();
        }
        else if (entity == "attributes")
        {
            ZeeverseAttributeLoader.ClearFiles();
        }
        SetSizeText();
    }

    private void SetSizeText()
    {
        avatarSize.SetText($"{(ZeeverseAvatarLoader.size / 1000f / 1000f).ToString("0.00")} {GameManager.Localization.GetLocalizedValue("abbr_mb")}");
        attributeSize.SetText($"{(ZeeverseAttributeLoader.size / 1000f / 1000f).ToString("0.00")} {GameManager.Localization.GetLocalizedValue("abbr_mb")}");
    }

    public async void CalculateAvatarsCacheSize()
    {
        if (!hasSize)
        {
            isCalculating = true;
            avatarSize.SetText(GameManager.Localization.GetLocalizedValue("calculating"));
            attributeSize.SetText(GameManager.Localization.GetLocalizedValue("calculating"));
            await WaitForSize();
            SetSizeText();
        }
        else
        {
            SetSizeText();
        }
    }

    async Task WaitForSize()
    {
        ZeeverseAvatarLoader.CheckSize();
        ZeeverseAttributeLoader.CheckSize();
    }
}
