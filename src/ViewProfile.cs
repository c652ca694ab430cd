/*
 * Profile popup that shows the player's name, currency icons, main avatar and either a
 * transactions panel or an avatar picker. Initialize rebuilds the picker from the controller's
 * available avatars plus the world-avatar list, loads the current avatar, merges masks cached
 * under the current user id and, when the current avatar matches none of these, adds it as its own
 * entry. Selected avatars are sent through GameManager.Connection, and the world-avatar toggle
 * sets or clears the profile's lobby avatar. spawnedObj holds every picker entry and is matched by
 * avatar link to skip duplicates and to mark selection.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static ViewProfile;
using Timer = System.Timers.Timer;

public class ViewProfile : PopupView
{
    public Image currencyicon;
    public Image currencyiconbg;
    public GameObject TransationsParent;
    public GameObject AvatarsParent;
    public AvatarAsyncLoader avatarMain;

    public UIButton UsernameButton;
    public UIButton UseNftButton;

    public Toggle worldAvatarToggle;

    public UIWorldAvatarItem worldAvatarItem;
    public Transform worldAvatarParent;

    public TMP_Text infoContainer;
    public GameObject loader;

    /// <summary>
    /// Varbiales for AvatarList
    /// </summary>
    public UIProfileViewAvatarItem AvatarTemplate;
    public Transform AvatarParent;

    /// <summary>
    /// Picker entries, matched by AvatarLink; null until InitAvatars first runs, so ParseAvatars,
    /// RefreshSelection and CheckForCustomAvatar need InitAvatars to have been called.
    /// </summary>
    private List<UIProfileViewAvatarItem> spawnedObj = null;

    public TransactionListAdapter transactionList;

    public TMP_InputField tmpInputField;

    /// <summary>
    /// False shows transactions and true shows the avatar picker; it starts false.
    /// </summary>
    bool isAvatarsView;

    private List<UIWorldAvatarItem> _worldAvatars = new List<UIWorldAvatarItem>();

    public ControllerProfile Controller
    {
        get
        {
            return controller as ControllerProfile;
        }
    }

    [System.Serializable]
    public class AvatarContainer
    {
        public string userId;
        public List<AvatarItem> items;
    }

    [System.Serializable]
    public class AvatarItem
    {
        public string id;
        public int tokenId;
        public string name;
        public string image;
        public string url;

        /// <summary>
        /// A positive tokenId marks a mask, whose link is its image; any other item links to its
        /// url, so tokenId 0 with a url set gives the url.
        /// </summary>
        public bool IsMask => tokenId > 0;

        public string AvatarLink => IsMask ? image : url;
    }

    /// <summary>
    /// Subscribed only while enabled, so a disabled popup does not reload its main avatar on
    /// changes.
    /// </summary>
    private void OnEnable()
    {
        UIMain.AvatarChanged += AvatarChanged;
    }

    private void OnDisable()
    {
        UIMain.AvatarChanged -= AvatarChanged;
    }

    private void AvatarChanged(string obj)
    {
        avatarMain.Load(obj, AvatarAsyncLoader.AvatarSize.Big);
    }

    public void ShowInfoContainer(string key)
    {
        infoContainer.SetText(GameManager.Localization.GetLocalizedValue(key));
        infoContainer.gameObject.SetActive(true);
        loader.SetActive(false);
    }

    public void HideInfoContainer()
    {
        infoContainer.gameObject.SetActive(false);
    }

    public void Initialize(UserMetadata userMeta)
    {
        // Only the player's own profile gets an interactive username button, which opens settings.
        if (userMeta.id == GameManager.Data.profile.id)
        {
            UsernameButton.Title.SetText(GameTextUtility.GetCompactName(userMeta.FullUsername));
            UsernameButton.SetInteractionState(true);
        }
        else
        {
            UsernameButton.Title.SetText(GameTextUtility.GetCompactName(userMeta.FullUsername));
            UsernameButton.SetInteractionState(false);
        }

        // Order matters: InitAvatars creates spawnedObj before the cached masks, the custom avatar
        // and the selection read it.
        InitAvatars();
        string avatar = GameManager.Data.profile.avatar;
        currencyicon.sprite = Database.Items.GetItemByType(ItemType.SecondaryCurrency).Icon;
        currencyiconbg.sprite = Database.Items.GetItemByType(ItemType.SecondaryCurrency).BackgroundBar;
        // The default avatar shows first; a non-empty profile avatar then loads over it.
        avatarMain.ForceToUseDefaultAvatar();
        if (!string.IsNullOrEmpty(avatar)) avatarMain.Load(GameManager.Data.profile.avatar, AvatarAsyncLoader.AvatarSize.Big);
        RefreshViewState();
        AvatarContainer cachedMasks = GetCachedMasks();
        // Masks cached for a different user id are ignored; cached entries go to the front of the
        // picker.
        if (cachedMasks != null && cachedMasks.userId == GameManager.Data.profile.id) ParseAvatars(cachedMasks, true);

        CheckForCustomAvatar();

        RefreshSelection(avatar);

        if (SessionData.gameSettings != null)
        {
            tmpInputField.text = SessionData.gameSettings.WITHDRAW_MINIMUM.ToString();
        }
    }

    void CheckForCustomAvatar()
    {
        bool isCached = false;
        var currentAvatar = GameManager.Data.profile.avatar;
        if(String.IsNullOrEmpty(currentAvatar))
        {
            return;
        }    

        for (int a = 0; a < spawnedObj.Count; a++)
        {
            if (spawnedObj[a].AvatarLink == currentAvatar)
            {
                isCached = true;
            }
        }

        // An avatar missing from the picker is wrapped as a non-mask item (tokenId 0), so its link
        // is the url, and it is inserted first.
        if(!isCached)
        {
            var container = new AvatarContainer();
            container.items = new List<AvatarItem>();

            var item = new AvatarItem()
            {
                url = currentAvatar
            };

            container.items.Add(item);
            ParseAvatars(container, true);
        }
    }    

    void RefreshSelection(string avatar)
    {
        for (int a = 0; a < spawnedObj.Count; a++)
        {
            // Only turns selection on for matching entries; the others keep their state.
            if (spawnedObj[a].AvatarLink == avatar)
            {
                spawnedObj[a].ToggleSelection(true);
            }
        }
        foreach (var item in _worldAvatars)
        {
            item.ToggleSelection(item.ID == GameManager.Data.profile.lobbyAvatar);
        }
        // The toggle reflects whether any lobby avatar id is stored; an empty id means none.
        worldAvatarToggle.isOn = !string.IsNullOrEmpty(GameManager.Data.profile.lobbyAvatar);
    }

    public void RefreshAvatars(AvatarContainer avatarUpdate)
    {
        ParseAvatars(avatarUpdate);
    }

    AvatarContainer GetCachedMasks()
    {
        var result = FileSaveManager.LoadSettings<AvatarContainer>("Masks");
        if (result != null) return result;
        return null;
    }

    public void OnToggleViews()
    {
        isAvatarsView = !isAvatarsView;
        RefreshViewState();
    }

    void RefreshViewState()
    {
        TransationsParent.SetActive(!isAvatarsView);
        AvatarsParent.SetActive(isAvatarsView);
        // The button names the view the player would switch to.
        var title = !isAvatarsView ? GameManager.Localization.GetLocalizedValue("change_avatar") : GameManager.Localization.GetLocalizedValue("view_transactions");
        UseNftButton.Title.SetText(title);
    }

    public void ParseAvatars(AvatarContainer avatars, bool setAsFirstSibling = false)
    {
        for (int i = 0; i < avatars.items.Count; i++)
        {
            // Entries whose link already exists are skipped, so repeated updates add only new
            // avatars.
            if (spawnedObj.Exists(find => find.AvatarLink == avatars.items[i].AvatarLink)) continue;
            var image = Instantiate(AvatarTemplate);
            image.transform.SetParent(AvatarParent, false);
            // Sibling index 0 puts each entry first, so a batch ends up in reverse order at the
            // top.
            if (setAsFirstSibling) image.transform.SetSiblingIndex(0);
            image.gameObject.SetActive(true);
            image.Initialize(this, avatars.items[i]);
            spawnedObj.Add(image);
        }
    }

    void InitAvatars()
    {
        if (spawnedObj == null)
        {
            spawnedObj = new List<UIProfileViewAvatarItem>();
        }

        // Previous picker entries are destroyed before respawning, so repeated Initialize calls do
        // not pile up objects.
        if (this.spawnedObj.Count > 0)
        {
            for (int a = 0; a < spawnedObj.Count; a++)
            {
                Destroy(spawnedObj[a].gameObject);
            }
            spawnedObj.Clear();
        }

        // A null AvailableAvatars or items list spawns no picker entries here.
        List<AvatarItem> listToBeSpawned = controller.As<ControllerProfile>().AvailableAvatars?.items;
        if (listToBeSpawned != null)
        {
            for (int a = 0; a < listToBeSpawned.Count; a++)
            {
                var image = Instantiate(AvatarTemplate);
                image.transform.SetParent(AvatarParent, false);
                image.gameObject.SetActive(true);
                image.Initialize(this, listToBeSpawned[a]);
                spawnedObj.Add(image);
            }
        }
        foreach (var item in _worldAvatars)
        {
            Destroy(item.gameObject);
        }

        _worldAvatars.Clear();
        foreach (var item in Database.Characters.worldAvatars)
        {
            var result = Instantiate(worldAvatarItem, worldAvatarParent);
            result.gameObject.SetActive(true);
            result.Initialize(this, item.id);
            _worldAvatars.Add(result);
        }
    }

    public void OnUsernamePressed()
    {
        GameManager.PopupOpen<ControllerSettings>(controller, false);
    }

    public void OnItemSelected(AvatarItem avatar)
    {
        for (int a = 0; a < spawnedObj.Count; a++)
        {
            // Selection is matched by the same link rule that AvatarLink uses.
            spawnedObj[a].ToggleSelection(spawnedObj[a].AvatarLink == (avatar.IsMask ? avatar.image : avatar.url));
        }

        // Masks send the token id as a string with the image; other avatars send an empty id and
        // the url.
        if (avatar.IsMask)
        {
            GameManager.Connection.UpdateAvatar(avatar.tokenId.ToString(), avatar.image, true);
        }
        else
        {
            GameManager.Connection.UpdateAvatar("", avatar.url, false);
        }
    }

    public void Withdraw()
    {
        Controller.CashOut();
    }

    /// <summary>
    /// Runs after the toggle has changed: off clears the lobby avatar, and on selects a fixed
    /// default id.
    /// </summary>
    public void ToggleWorldAvatarUsageState()
    {
        if (!worldAvatarToggle.isOn)
        {
            OnWorldAvatarSelected("");
        }
        else
        {
            OnWorldAvatarSelected("meebit");

        }
    }

    public void OnWorldAvatarSelected(string id)
    {
        GameManager.Connection.UpdateLobbyAvatar(id);
        GameManager.Data.profile.lobbyAvatar = id;
        // Keeps the toggle in step with the id without raising its value-changed event.
        worldAvatarToggle.SetIsOnWithoutNotify(!string.IsNullOrEmpty(id));
        foreach (var item in _worldAvatars)
        {
            item.ToggleSelection(item.ID == id);
        }
    }
}
