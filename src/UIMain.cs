/*
 * Drives the lobby HUD as a singleton. Awake sets the world button and inventory visibility.
 * OnEnable and OnDisable subscribe to and unsubscribe from the same five static events in matched
 * pairs, so the HUD reacts to avatar and username changes, button clicks, keys and duel invites
 * only while enabled. Init fills the team, currency boxes, username and avatar from
 * GameManager.Data. Most other public methods open popups.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using AvatarSize = AvatarAsyncLoader.AvatarSize;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

public class UIMain : UIManager 
{
    // Properties
    public static UIMain Instance { get; private set; }
    
    // References
    public UIButton inventory = null;
    public GameObject Content = null;
    public AvatarAsyncLoader avatarImg = null;
    public EmojiController emojiCtrl = null;
    public TMP_Text username = null;
    public WorldChatController Chat = null;
    public UITeam team = null;
    public UIResourceBox ZeeCoins = null;
    public UIResourceBox Gold = null;
    public UIResourceBox TemporaryCurrency = null;
    public UIResourceBox Tears = null;

    public UIChatInputItem ChatInputContainer;
    public UIButton worldButton;
    /// <summary>
    /// Any code can raise this with an avatar id, and an enabled HUD reloads its large avatar
    /// image.
    /// </summary>
    public static Action<string> AvatarChanged;
    
    void Awake() 
    {
        Instance = this;

        // In an alpha release the world button is hidden. Otherwise it is shown but set
        // non-interactive with a disabled message.
        if (GameManager.IsAlphaRelease)
        {
            worldButton.gameObject.SetActive(false);
        }
        else
        {
            worldButton.gameObject.SetActive(true);
            worldButton.SetInteractionState(false, .5f, "Feature is disabled!");
        }

        // The inventory button is shown only if the session allows entering the inventory section.
        inventory.gameObject.SetActive(SessionData.CanEnterSection("inventory"));
    }

    private void OnEnable()
    {
        // Each += here has a matching -= in OnDisable, so static events keep no reference to a
        // disabled or destroyed HUD.
        AvatarChanged += OnAvatarChanged;
        GameManager.AnyUIButtonClick += AnyUIButtonClick;
        ConnectionManager.ContextUserNameChaned += OnPlayerUpdated;
        GlobalInputManager.OnKeyboardPressed += KeyboardKeyPress;
        LobbyRoomManager.DuelInvite += OnDuelInvite;
    }

    private void OnDisable()
    {
        AvatarChanged -= OnAvatarChanged;
        GameManager.AnyUIButtonClick -= AnyUIButtonClick;
        ConnectionManager.ContextUserNameChaned -= OnPlayerUpdated;
        GlobalInputManager.OnKeyboardPressed -= KeyboardKeyPress;
        LobbyRoomManager.DuelInvite -= OnDuelInvite;
    }

    private void OnPlayerUpdated(string newName)
    {
        username.SetText(newName);
    }

    void OnDuelInvite(LobbyRoomManager.ChallengeContract invite)
    {
        // The inviter's name is looked up from invite.from. Both callbacks answer the same invite
        // id, one with false and one with true.
        GameManager.PopupOpen<ControllerValidate>()
            .Initialize(GameManager.Localization.GetLocalizedValue("duel_invitation_title"),
            GameManager.Localization.GetLocalizedValue("duel_invitation", SessionData.GetUserMetadataInformationById(invite.from).username),
            GameManager.Localization.GetLocalizedValue("validate_yes"),
            GameManager.Localization.GetLocalizedValue("validate_no"),
            () => GameManager.Connection.RespondToChallenge(invite.id, false),
            () => GameManager.Connection.RespondToChallenge(invite.id, true));
    }

    void AnyUIButtonClick(string id)
    {
        // Toggle is called only while the emoji panel's parent is active, so any other button
        // click closes it. Clicks on the emoji button or an emoji selection are left alone.
        if (id != "MainUI/Emoji" && id != "MainUI/Emoji/Select" && emojiCtrl.togglingParent.activeSelf)
        {
            ToggleEmojiTab();
        }
    }

    void KeyboardKeyPress(InputAction.CallbackContext ctx)
    {
        // Only the performed phase is handled, so each Escape press acts once. keyCode is null
        // when the control is not a keyboard key.
        if (ctx.performed)
        {
            var key = (ctx.control as KeyControl)?.keyCode;

            if(key != null && key == Key.Escape)
            {
                // Escape closes tooltips and then acts in priority order. It backs out of the last
                // popup unless manual closing is disabled, else closes any open popups, else does
                // nothing while chat has focus, and otherwise opens settings.
                GameManager.CommonUI.CloseAllTooltips();
                if (UICommon.Instance.Popups.LastPopup.isOpen)
                {
                    if (UICommon.Instance.Popups.LastPopup.disableManualClosing)
                    {
                        return;
                    }

                    UICommon.Instance.Popups.LastPopup.OnBack();
                }
                else if(UICommon.Instance.Popups.AnyPopupIsOpen)
                {
                    GameManager.PopupCloseAll();
                }
                else if(Instance.ChatInputContainer.IsFocusedToChat)
                {
                    return;
                }
                else 
                {
                    GameManager.PopupOpen<ControllerSettings>();
                }
            }
        }
    }

    // Methods
    public void ToggleDynamicContent(bool state) 
    {
        // Only the chat's Canvas component is switched, so it stops rendering while its object
        // stays active.
        Chat.GetComponent<Canvas>().enabled = state;
    }

    void OnAvatarChanged(string avatar)
    {
        // An empty avatar id leaves the current image in place.
        if (!string.IsNullOrEmpty(avatar))
        {
            avatarImg.Load(avatar, AvatarSize.Big);
        }
    }

    public void Init()
    {
        // A null or empty team leaves the team view as it was, while RefreshTeam initializes it
        // without these checks.
        if (GameManager.Data.Team != null)
        {
            if (GameManager.Data.Team.Count > 0)
            {
                team.Init(GameManager.Data.Team);
            }
        }

        ZeeCoins.Refresh();
        Gold.Refresh();
        Tears.Refresh();
        TemporaryCurrency.Refresh();
        // The profile is read without a null check; the loading sequence moves on to the scene
        // only after it is non-null.
        username.SetText(GameManager.Data.profile.username);

        if (!String.IsNullOrEmpty(GameManager.Data.profile.avatar))
        {
            avatarImg.Load(GameManager.Data.profile.avatar, AvatarSize.Big);
        }
    }

    public void RefreshTeam() 
    {
        team.Init(GameManager.Data.Team);
    }

    public void OpenCollectionWindow() 
    {
        GameManager.PopupOpen<ControllerCharacterInventory>();
    }

    public void OpenItemInventoryWindow()
    {
        GameManager.PopupOpen<ControllerItemInventory>();
    }
    
    public void OpenSettingsWindow() 
    {
        GameManager.PopupOpen<ControllerSettings>();
    }

    public void OpenReplays()
    {
        // Replays only post an info system message.
        GameManager.AddSystemMessage("not working!", SystemMessages.MessageType.info);
    }
    
    public void ChangeUsername() 
    {
        // Changing the username opens the settings popup.
        GameManager.PopupOpen<ControllerSettings>();
    }

    public void OpenProfileView() 
    {
        GameManager.PopupOpen<ControllerProfile>();
    }

    public void ToggleEmojiTab() 
    {
        emojiCtrl.Toggle();
    }

    public void DailyTasks() 
    {
        GameManager.PopupOpen<ControllerDailyTasks>();
    }

    public void OnChatBtnPressed()
    {
        ChatInputContainer.OnEnterPressed();
    }

    public void OnLeaderboardPressed()
    {
        GameManager.PopupOpen<ControllerLeaderboard>();
    }
}
