/*
 * A persistent singleton that holds references to the other managers, exposes them through static
 * shortcuts, and keeps the loaded profile data. Awake keeps the first instance alive across scene
 * loads and destroys any later copy. It then restores user settings and applies quality and frame
 * rate through Reinit and Init, and forwards Unity's sceneLoaded callback to the scene loader.
 * InitData rebuilds session state from the profile and the server config. The static helpers route
 * scene loads, system messages and popups to the scene loader and common UI, so Instance must be
 * set before any of them is used.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class GameManager : MonoBehaviour
{
    public ConnectionProfile connectionProfile;

    [field: SerializeField]
    public LocalizationManager localization { get; private set; }

    [field: SerializeField]
    public NotificationRegistry notificationRegistry { get; private set; }

    [field: SerializeField]
    public SceneLoadingManager sceneLoading { get; private set; }

    [field: SerializeField]
    public ConnectionManager connectionManager { get; private set; }

    [field: SerializeField]
    public LobbyRoomManager lobbyRoomManager { get; private set; }

    [field: SerializeField]
    public DailyQuestsManager dailyQuestsManager { get; private set; }

    [field: SerializeField]
    public DeviceOrientation deviceOrientation { get; private set; }

    [field: SerializeField]
    public ObjectTargetRegistry objectTargetRegistry { get; private set; }

    /// <summary>
    /// True only while the scene loader reports the scene named "Main" as active. Lobby code checks
    /// it before spawning or moving world creatures.
    /// </summary>
    public bool UserIsInLobby => sceneLoading.ActiveScene() == "Main";

    [SerializeField]
    public SaveData loadedData;

    public static UnityAction<string> AnyUIButtonClick;
    public static UnityAction GameRestarted;
    /// <summary>
    /// Created eagerly so listeners can subscribe before any level is set. SetQualityLevel raises
    /// it with the requested level.
    /// </summary>
    public static UnityEvent<int> QualityLevelChanged = new UnityEvent<int>();

    public void LogActiveScene()
    {
        Debug.LogError("scene: " + sceneLoading.ActiveScene());
    }

    public static bool IsAlphaRelease => true;

    public void UseEnergy()
    {
        Data.UseEnergy();
    }

    public void RunResource()
    {
    }
    public void RunResource2()
    {
    }

    /// <summary>
    /// Replaces the whole loadedData with a new SaveData that holds only this profile, so any other
    /// fields of the previous SaveData are dropped. The profile is also registered in session
    /// metadata, so lookups by id can find the local player.
    /// </summary>
    public void SetData(ZeeverseContracts.ProfileItem item)
    {
        loadedData = new SaveData
        {
            profile = item,
        };

        SessionData.AddOrUpdateMetadataInformation(item);
    }

    private void Awake()
    {
        // The first instance wins and survives scene changes. A duplicate, for example from
        // reloading a scene that contains this object, destroys itself before doing any setup.
        if (Instance == null)
        {
            Instance = this;

            DontDestroyOnLoad(gameObject);

            // The static Localization shortcut reads LocalizationManager.Instance, so it only
            // works after this assignment.
            LocalizationManager.Instance = localization;

            // When no stored settings exist, a default object is created. Save is called in both
            // cases before Init loads the settings again.
            var settings = FileSaveManager.LoadSettings<SimpleUserSettingsClass>("SimpleUserSettings");
            if (settings == null)
            {
                settings = new SimpleUserSettingsClass();
            }

            settings.Save();

            Reinit();
            // Only the surviving instance subscribes, so the scene loader gets one forwarded
            // callback per load.
            SceneManager.sceneLoaded += OnSceneLoaded; // Add the OnSceneLoaded method as a listener
            // Analytics is initialized only when the connection profile is marked as production.
            if (connectionProfile.ProductionEnvironment)
            {
                GameAnalyticsSDK.GameAnalytics.Initialize();
            }

            objectTargetRegistry.Initialize();

            // No profile is loaded this early, so the version text shows an empty player id until
            // RefreshVersion runs again.
            RefreshVersion();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void InitCallback()
    {
        if (Facebook.Unity.FB.IsInitialized)
        {
            // Signal an app activation App Event
            Facebook.Unity.FB.ActivateApp();
        }
        else
        {
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }

    private void OnHideUnity(bool isGameShown)
    {
    }

    public static GameManager Instance
    {
        get; private set;
    }

    public static AudioManager Audio => AudioManager.Instance;

    public static Database Database => Database.Instance;

    public static NotificationRegistry NotificationRegistry => NotificationRegistry.Instance;

    public static LocalizationManager Localization => LocalizationManager.Instance;

    public static ConnectionManager Connection => Instance.connectionManager;

    public static UICommon CommonUI => UICommon.Instance;

    public static LobbyRoomManager LobbyRoomManager => Instance.lobbyRoomManager;

    public static DailyQuestsManager DailyQuestsManager => Instance.dailyQuestsManager;

    public static bool IsProductionEnvironment => Instance.connectionProfile.ProductionEnvironment;

    public static SaveData Data
    {
        get => Instance.loadedData;
        private set => Instance.loadedData = value;
    }

    /// <summary>
    /// The player id falls back to an empty string while Data or its profile is null. The version
    /// parts come from the connection profile.
    /// </summary>
    public void RefreshVersion()
    {
        var playerId = "";
        if (Data != null && Data.profile != null)
        {
            playerId = Data.profile.id;
        }

        CommonUI.RefreshVersionText(playerId, connectionProfile.major, connectionProfile.minor, connectionProfile.revision, connectionProfile.package, connectionProfile.extra);
    }

    public void Reinit()
    {

        Init();
    }

    /// <summary>
    /// Requires a loaded profile. Each new creature gets a fresh GUID as its unique id, with
    /// preferred level and evolution of 1. For example, amount 3 appends three entries, while 0 or
    /// a negative amount appends none.
    /// </summary>
    public void AddCreatures(int amount)
    {
        for (var i = 0; i < amount; i++)
        {
            var meta = new CreatureMetadata(new CreatureMetadata.CreatureBuildSettings
            {
                uniqueId = Guid.NewGuid().ToString(),
                prefferedLevel = 1,
                prefferedEvolution = 1
            });

            Data.profile.creatures.Add(meta);
        }
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        sceneLoading.OnSceneLoaded(scene, mode);
    }

    /// <summary>
    /// Levels 0, 1 and 2 map to the same Unity quality indices. Any other value leaves quality
    /// unchanged, but the event still fires with that value, so listeners such as MainManager still
    /// react to it.
    /// </summary>
    public static void SetQualityLevel(int level)
    {
        switch (level)
        {
            case 0://performance
                QualitySettings.SetQualityLevel(0);
                break;
            case 1://balanced
                QualitySettings.SetQualityLevel(1);
                break;
            case 2://quality
                QualitySettings.SetQualityLevel(2);
                break;
        }
        QualityLevelChanged?.Invoke(level);
    }

    /// <summary>
    /// Mode 0 sets 30 fps, 1 sets 60 and 2 sets 120. Any other mode keeps the current target frame
    /// rate.
    /// </summary>
    public static void SetFps(int mode)
    {
        switch (mode)
        {
            case 0: //30 fps
                Application.targetFrameRate = 30;
                break;
            case 1: //60 fps
                Application.targetFrameRate = 60;
                break;
            case 2: //120 fps
                Application.targetFrameRate = 120;
                break;
        }
    }

    [Serializable]
    public class iOSKeyChain
    {
        public string userId = "";
        public string uuid = "";
    }

    /// <summary>
    /// Missing settings fall back to quality level 1 and fps mode 1, which is 60 fps.
    /// </summary>
    void Init()
    {
        var settings = FileSaveManager.LoadSettings<SimpleUserSettingsClass>("SimpleUserSettings");
        SetQualityLevel(settings?.qualityLevel ?? 1);
        SetFps(settings?.fpsLevel ?? 1);
    }

    /// <summary>
    /// Đoạn này xử lý về cập nhật dữ liệu mới nhận, ưu tiên xử lý trước khi sang trang khác
    /// </summary>
    public void InitData()
    {
        // Requires Data.profile and the database config to be loaded before it is called.
        OnManageNewSession();
        ManageHomeDataNotifs();
        ManageDisables();
    }

    /// <summary>
    /// Reuses the session dictionary when it exists. Entries are added with Add, so a panel id
    /// repeated in the config throws instead of overwriting.
    /// </summary>
    private void ManageDisables()
    {
        if (SessionData.DisabledPanels == null)
        {
            SessionData.DisabledPanels = new Dictionary<string, bool>();
        }
        else
        {
            SessionData.DisabledPanels.Clear();
        }

        for (var i = 0; i < global::Database.Config.config.disable_panels.Count; i++)
        {
            var panel = global::Database.Config.config.disable_panels[i];
            SessionData.DisabledPanels.Add(panel.id, panel.state);
        }
    }

    /// <summary>
    /// Queues one "upgrade_zee" notification per creature that has enough experience and is below
    /// max level, passing the creature id with it.
    /// </summary>
    private void ManageHomeDataNotifs()
    {
        for (var i = 0; i < Data.profile.creatures.Count; i++)
        {
            if (Data.profile.creatures[i].EnoughExperienceToLevelUp && Data.profile.creatures[i].HasNotReachedMaxLevel)
            {
                NotificationRegistry.Instance.AddToSequence("upgrade_zee", required: 1, progress: 1, Data.profile.creatures[i].id);
            }
        }
    }

    private void OnManageNewSession()
    {

    }

    /// <summary>
    /// Passes straight through to the scene loader, which handles the blackout and the delay before
    /// running the callback.
    /// </summary>
    public static void LoadScene(string name, Action action = null, bool useBlackout = true, float extraDelay = 0)
    {
        Instance.sceneLoading.LoadScene(name, action, useBlackout, extraDelay);
    }

    public static void AddSystemMessage(string message, SystemMessages.MessageType type = SystemMessages.MessageType.info)
    {
        CommonUI.SystemMessages.AddMessage(message, type);
    }

    public static T PopupOpen<T>(PopupController previous = null, bool keepPreviousOpen = false)
    {
        return CommonUI.Popups.Open<T>(previous, keepPreviousOpen);
    }

    public static void PopupCloseAll()
    {
        CommonUI.Popups.CloseAll();
    }

    public static void PopupBack(PopupController from)
    {
        CommonUI.Popups.GoBack(from);
    }

    [ContextMenu("Test open valiadte version modal")]
    private void TestOpenVersionMismatch()
    {
        var controller = PopupOpen<ControllerValidate>();

        controller.Initialize(
            GameManager.Localization.GetLocalizedValue("test")
            , GameManager.Localization.GetLocalizedValue("version_mismatch_text")
            , GameManager.Localization.GetLocalizedValue("download")
            , GameManager.Localization.GetLocalizedValue("quit"),
            () =>
            {
                Application.Quit();
            }, () =>
            {
                Application.OpenURL("https://game.example/");
            },
            true,
            true
        );
    }

    [ContextMenu("Test open game disabled message modal")]
    private void TestOpenGameDisabled()
    {
        // The profile's social links are converted to openable links and substituted into the
        // localized disabled-game text.
        var twitterLink = GameTextUtility.GetApplicationOpenLink(Instance.connectionProfile.twitterUrl);
        var discordlink = GameTextUtility.GetApplicationOpenLink(Instance.connectionProfile.discoordUrl);

        var controller = PopupOpen<ControllerValidate>();
        controller.Initialize(
            GameManager.Localization.GetLocalizedValue("test")
            , GameManager.Localization.GetLocalizedValue("game_disabled_text", discordlink, twitterLink)
            , GameManager.Localization.GetLocalizedValue("retry")
            , GameManager.Localization.GetLocalizedValue("quit"),
            () =>
            {
                Application.Quit();
            }, () =>
            {
            },
            false,
            true
        );
    }

    /// <summary>
    /// Resets to the Loading scene. Popups close and session data resets first, then the connection
    /// drops and lobby references are cleared so the next lobby starts empty. The scene is loaded
    /// directly through SceneManager rather than sceneLoading, and GameRestarted is raised last.
    /// </summary>
    [ContextMenu("Force load loading screen")]
    public void ForceLoadingScreen()
    {
        PopupCloseAll();
        SessionData.Reset();
        Connection.Disconnect();
        LobbyRoomManager.Logout();
        NotificationRegistry.Instance.NotificationLibrary.Clear();
        SceneManager.LoadScene("Loading");
        GameRestarted?.Invoke();
    }

    [ContextMenu("log tweens")]
    public void LogTweens()
    {
        Debug.LogError(LeanTween.tweensRunning);
    }

    [ContextMenu("log tweens2")]
    public void LogTweens2()
    {
        for (int i = 0; i < LeanTween.Tweens.Length; i++)
        {
            Debug.LogError(LeanTween.Tweens[i].trans.gameObject.name);
        }
    }

    /// <summary>
    /// Unity layer indices. LobbyRoomManager assigns LayerLobbyCharacter to loaded creature models.
    /// </summary>
    public const int LayerCharacter = 6;
    public const int LayerLobbyCharacter = 11;
    public const int LayerLobbyMainCharacter = 7;

    /// <summary>
    /// A non-empty "customAccount" PlayerPref overrides the device id. GetString returns an empty
    /// string for a missing key, which falls through to the hardware identifier.
    /// </summary>
    public string OnGetUserDeviceID()
    {
        var customDeviceID = PlayerPrefs.GetString("customAccount");
        if (!string.IsNullOrEmpty(customDeviceID))
        {
            return customDeviceID;
        }

        return SystemInfo.deviceUniqueIdentifier;
    }
}
