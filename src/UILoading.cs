/*
 * Runs the loading screen as one coroutine, StartSequence, that passes through gates in order. The
 * gates are privacy policy acceptance, server choice, metadata file checks, an API health check
 * for Prod and Stage, login, connection, user profile, room join, an optional intro video, and
 * finally an async load of the Combat or Main scene. Most gates wait on a bool that a callback
 * sets, such as OnPrivacyAccepted, OnTryToConnect, OnLoggedIn or OnGameHealthResponse. Failure
 * paths stop the coroutine and open a popup. RestartLoading clears the flags, resets the file
 * manager and connection, and starts the sequence again; the retry popup and the health-check
 * timeout both lead there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Colyseus.Schema;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.AddressableAssets;
using UnityEngine.AI;
using UnityEngine.SocialPlatforms;
using TMPro;
using Random = UnityEngine.Random;
using static ZeeverseContracts;

public class UILoading : UIManager
{
    /// <summary>
    /// Set in Awake, so the most recently awakened loading screen wins.
    /// </summary>
    public static UILoading Instance { get; private set; }
    public FileManager fileManager;
    public Slider loadingProgress;
    public TMP_Text loadingText;
    public ZeeverseLogin ZeeverLogin;
    public GameObject serverSelection;
    public TMP_Text customServer;
    /// <summary>
    /// Handle to the running StartSequence, kept so failure and restart paths can stop it.
    /// </summary>
    Coroutine loadingRoutine = null;
    /// <summary>
    /// When true, choosing a server connects immediately and the flag is cleared.
    /// </summary>
    bool isRetry = false;
    
    // Constants
    public const string VERSION_MISMATCH                 = "version_mismatch";
    
    // Variables
    bool availabilityCheckIsDone                    = false;
    /// <summary>
    /// targetServerIsSelected, privacyPolicyAccepted, hasAccessToken and serverIsHealthy each gate
    /// one WaitUntil in StartSequence, and RestartLoading clears all four.
    /// </summary>
    bool targetServerIsSelected                     = false;
    /// <summary>
    /// Held locally until the server gate passes, then copied to ZeeverseApi.TargetServer.
    /// </summary>
    CombatServerEnum targetServer;
    bool privacyPolicyAccepted                      = false;
    bool hasAccessToken                             = false;
    bool serverIsHealthy                            = false;
    bool nftRequired = true;
    /// <summary>
    /// Only this one timeout coroutine is tracked, so StartTimeout stops any earlier one before
    /// starting another.
    /// </summary>
    private Coroutine _timeoutRoutine;

    bool videoLoadCompleted;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        ZeeverLogin.Hide();
        loadingRoutine = StartCoroutine(StartSequence());
        Database.Characters.DeleteAllCharacterSelfies();
    }

    public void RefreshCustomServer() 
    {
        if(customServer != null) 
        {
            string savedServer = PlayerPrefs.GetString("CUSTOM_SERVER", "").Trim();
            // An empty saved value shows a placeholder label instead of a blank.
            if(string.IsNullOrEmpty(savedServer) || savedServer == " ")
            {
                savedServer = "Custom Server";
            }
            customServer.SetText(savedServer);
        }
    }

    /// <summary>
    /// Button index maps to a server: 0 Stage, 1 Localhost, 2 Prod, 3 the saved custom address. Any
    /// other index keeps the previous targetServer but still passes the gate.
    /// </summary>
    public void OnTryToConnect(int index)
    {
        // The selector is hidden first, and the custom-server popup's callbacks show it again.
        serverSelection.SetActive(false);
        switch (index)
        {
            case 0:
                targetServer = CombatServerEnum.Stage;
                break;
            case 1:
                targetServer = CombatServerEnum.Localhost;
                break;
            case 2:
                targetServer = CombatServerEnum.Prod;
                break;
            case 3:
                var savedServer = PlayerPrefs.GetString("CUSTOM_SERVER").Trim();
                // With no saved custom address the method returns before setting
                // targetServerIsSelected, so StartSequence keeps waiting until a valid choice is
                // made.
                if(String.IsNullOrEmpty(savedServer)) 
                {
                    GameManager.PopupOpen<ControllerValidate>().Initialize(
                        "Choose Custom Server", 
                        "open console and write: set cs xx.xx.xx.xx", 
                        GameManager.Localization.GetLocalizedValue("ok"), 
                        GameManager.Localization.GetLocalizedValue("ok"), 
                        () => { 
                            GameManager.PopupCloseAll();
                            serverSelection.SetActive(true);
                        }, 
                        () => {
                            GameManager.PopupCloseAll();
                            serverSelection.SetActive(true);
                        }, true, true);
                    return;
                }
                targetServer = CombatServerEnum.CustomServer;
                break;

        }

        targetServerIsSelected = true;
        if (isRetry)
        {
            GameManager.Connection.Connect(OnSuccess, OnFail);
            isRetry = false;
        }
    }

    private void OnSuccess()
    {
        
    }

    private void OnFail(ZeeverseAPIResponse errorData)
    {
        // Unity's overloaded equality makes this == null true once the object is destroyed, so a
        // late callback after a scene change does nothing.
        if (this == null || this.gameObject == null) return;
        if(GameManager.Instance == null) return;
        
        // Stopping the sequence keeps its pending WaitUntil from resuming while the error popup is
        // shown.
        if(loadingRoutine != null)
            StopCoroutine(loadingRoutine);
        loadingText.Translate("servers_not_available");
        GameManager.Connection?.Terminate();
        ShowPopup(errorData);
    }

    void ShowPopup(ZeeverseAPIResponse errorData)
    {
        // Offers quitting the application or RestartLoading, which runs the whole sequence again
        // from the start.
        GameManager.PopupOpen<ControllerValidate>()
        .Initialize(
            GameManager.Localization.GetLocalizedValue("error"),
            GameManager.Localization.GetLocalizedValue("communication_error"),
            GameManager.Localization.GetLocalizedValue("retry"),
            GameManager.Localization.GetLocalizedValue("quit"),
            () => { Application.Quit(); },
            RestartLoading,
            true,
            true);
    }

    void OnPrivacyAccepted()
    {
        // StartSequence compares this key with 1, so later launches skip the policy popup; Save
        // writes the preference to disk immediately.
        PlayerPrefs.SetInt("PRIVACY_POLICY", 1);
        PlayerPrefs.Save();
        privacyPolicyAccepted = true;
    }

    void OnLoggedIn()
    {
        hasAccessToken = true;
    }

    /// <summary>
    /// A parsed contract is stored in SessionData.gameSettings. A disabled game, or a newer server
    /// version, stops the sequence and the timeout and opens a popup; otherwise serverIsHealthy
    /// lets StartSequence continue.
    /// </summary>
    void OnGameHealthResponse(ZeeverseAPIResponse resp)
    {
        if (resp != null && resp.Success)
        {
            var contract = JsonUtility.FromJson<ZeeverseApi.GameSettingsContract>(resp.text);
            if (contract != null)
            {
                SessionData.gameSettings = contract;
                if (contract.GAME_DISABLED)
                {
                    if (loadingRoutine != null)
                        StopCoroutine(loadingRoutine);
                    // The timeout is stopped too, or its 10 s timer would call RestartLoading
                    // behind the popup.
                    StopTimeout();
                    GameManager.PopupOpen<ControllerGameDisabled>();
                }
                else
                {
                    contract.GetVersion(out var major, out var minor, out var revision, out var package);
                    var existingMajor = GameManager.Instance.connectionProfile.major;
                    var existingMinor = GameManager.Instance.connectionProfile.minor;
                    var existingRevision = GameManager.Instance.connectionProfile.revision;
                    var existingPackage = GameManager.Instance.connectionProfile.package;


                    // Versions are compared by major, then minor, then revision, and package is
                    // not compared. Server 1.3.0 against local 1.2.9 counts as newer and shows the
                    // mismatch popup, while server 1.2.5 against 1.2.9 passes.
                    if (major > existingMajor || (major == existingMajor &&
                                                  (minor > existingMinor ||
                                                   (minor == existingMinor && revision > existingRevision))))
                    {
                        if (loadingRoutine != null)
                            StopCoroutine(loadingRoutine);
                        StopTimeout();
                        GameManager.PopupOpen<ControllerValidate>().Initialize(
                            GameManager.Localization.GetLocalizedValue(VERSION_MISMATCH),
                            GameManager.Localization.GetLocalizedValue("version_mismatch_text"),
                            GameManager.Localization.GetLocalizedValue("download"),
                            GameManager.Localization.GetLocalizedValue("quit"),
                            () =>
                            {
                                Application.Quit();
                            },
                            () =>
                            {
                                // The website chosen depends on the server currently selected.
                                Application.OpenURL(GameManager.Instance.connectionProfile.GetWebsite(ZeeverseApi.TargetServer));
                            }, true, true);
                    }
                    else
                    {
                        serverIsHealthy = true;
                    }
                }

                // Returning here keeps a parsed contract from reaching the failure branch below.
                return;
            }
        }

        // A null response, or a successful one that could not be parsed, sets no flag and shows no
        // popup. The health wait then ends only through the 10 s timeout restart. A failed one is
        // not parsed and shows the failure popup.
        if (resp is { Success: false })
        {
            if (loadingRoutine != null)
                StopCoroutine(loadingRoutine);
            StopTimeout();
            ShowPopup(resp);
        }
    }

    /// <summary>
    /// Stops everything first, then clears the gate flags and server choice both locally and in
    /// ZeeverseApi. It then resets files and terminates the connection, so the new StartSequence
    /// begins from a clean state.
    /// </summary>
    void RestartLoading()
    {
        if (loadingRoutine != null)
            StopCoroutine(loadingRoutine);
        StopTimeout();
        GameManager.PopupCloseAll();
        privacyPolicyAccepted = false;
        targetServerIsSelected = false;
        serverIsHealthy = false;
        hasAccessToken = false;       
        fileManager.Reset();
        targetServer = CombatServerEnum.NotSelected;
        ZeeverseApi.TargetServer = CombatServerEnum.NotSelected;
        GameManager.Connection.Terminate();

        // Listeners are told of the restart before the new sequence starts.
        GameManager.GameRestarted?.Invoke();
        loadingRoutine = StartCoroutine(StartSequence());
    }

    private void StartTimeout(float timeout)
    {
        // Stopping the previous timer first means two timeouts can never both call RestartLoading.
        StopTimeout();
        _timeoutRoutine = StartCoroutine(WaitForTimeout(timeout));
    }

    private void StopTimeout()
    {
        if(_timeoutRoutine != null)
            StopCoroutine(_timeoutRoutine);
    }

    IEnumerator WaitForTimeout(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        // A timeout that is not stopped in time restarts the whole loading sequence.
        RestartLoading();
    }
    
    /// <summary>
    /// Each WaitUntil below is a gate, polled once per frame until its condition holds.
    /// </summary>
    IEnumerator StartSequence()
    {
        loadingText.Translate("loading");
        GameManager.Audio.PlayBackgroundMusic(BackgroundMusicType.Loading);
        GameManager.Instance.RefreshVersion();

        // Validate privacy polict before continue

        if (PlayerPrefs.GetInt("PRIVACY_POLICY") != 1)
        {
            privacyPolicyAccepted = false;
            GameManager.PopupOpen<ControllerPrivacyPolicy>().Initialize(OnPrivacyAccepted);
        }
        else
        {
            privacyPolicyAccepted = true;
        }
        
        // When the popup is shown, its callback OnPrivacyAccepted sets this flag.
        yield return new WaitUntil(() => privacyPolicyAccepted);
        
        ZeeLogger.LogLoadingMessage($"Privacy Policy passed");
        // The server choice is cleared on every run, so a restart always selects again.
        targetServerIsSelected = false;
        ZeeverseApi.TargetServer = CombatServerEnum.NotSelected;

        if (GameManager.Instance.connectionProfile.UseManualServerSelect == false)
        {
            ZeeLogger.LogLoadingMessage($"Waiting for user server select");
            // Without manual selection the profile's default server is taken and the gate passes
            // at once.
            targetServer = GameManager.Instance.connectionProfile.DefaultServer;
            targetServerIsSelected = true;
        }
        else
        {
            loadingText.Translate("select_server");
            // The selector's buttons call OnTryToConnect, which sets targetServerIsSelected.
            serverSelection.SetActive(true);
            targetServerIsSelected = false;
        }

        yield return new WaitUntil(() => targetServerIsSelected);
        ZeeLogger.LogLoadingMessage($"Server Selected passed");
        ZeeverseApi.TargetServer = targetServer;

        // Metadata files are fetched from the bucket that belongs to the chosen server.
        var bucket = GameManager.Instance.connectionProfile.GetBucketByServer(targetServer);
        fileManager.Init(bucket);

        loadingText.Translate("checking_metadata_files");
        yield return new WaitUntil(() => fileManager.IsDone);
        ZeeLogger.LogLoadingMessage($"File update passed");

        // try to setup locale before scripts
        var localSettings = FileSaveManager.LoadSettings<SimpleUserSettingsClass>("SimpleUserSettings");
        // The language is applied before later steps set translated text, and missing settings
        // fall back to the default language.
        LocalizationManager.Instance.ChangeLanguage(localSettings == null ? LocalizationManager.DefaultLanguage : localSettings.language);

        // try to connect game server
        if (targetServer == CombatServerEnum.Prod || targetServer == CombatServerEnum.Stage)
        {
            ZeeLogger.LogLoadingMessage($"Checking api health");
            serverIsHealthy = false;
            // The timer is armed before the request, so it also covers a request that never
            // answers.
            StartTimeout(10);
            ZeeverseApi.GetGameHealth(OnGameHealthResponse);
            loadingText.Translate("checking_server_health");

            yield return new WaitUntil(() => serverIsHealthy);
            // Stopping the timer after the gate passes keeps it from restarting a sequence that is
            // still progressing.
            StopTimeout();
            ZeeLogger.LogLoadingMessage($"Health check passed");
        }
        else
        {
            SessionData.gameSettings = new ZeeverseApi.GameSettingsContract();
        }

        loadingText.Translate("waiting_for_user_to_log_in");
        ZeeverLogin.TryLoginUsingSessionToken(OnLoggedIn);

        yield return new WaitUntil(() => hasAccessToken);
        loadingText.Translate("checking_connection");
        
        ZeeLogger.LogLoadingMessage($"Access token check passed");

        // OnFail stops this coroutine and shows the retry popup if the connection fails.
        GameManager.Connection.Connect(() => { OnSuccess(); }, OnFail);

        yield return new WaitUntil(() => GameManager.Connection.Zeeverse.IsConnected);
        GameManager.Instance.RefreshVersion();
        
        ZeeLogger.LogLoadingMessage($"Connected to gardero");

        loadingText.Translate("checking_user_data");

        // HasRequiredData is true once the user profile has arrived.
        yield return new WaitUntil(HasRequiredData);

        loadingText.Translate("connecting_to_a_room");
        yield return new WaitUntil(() => GameManager.Connection.ConnectedToAnyRoom);

        ZeeLogger.LogLoadingMessage($"Connected to room");

        var settings = FileSaveManager.LoadSettings<SimpleUserSettingsClass>("SimpleUserSettings");
        // The pattern matches when settings are null or watchedIntro is false. With null settings
        // nothing is saved, so the video runs on each launch until settings exist.
        if (settings is not { watchedIntro: true })
        {
            ZeeLogger.LogLoadingMessage($"Loading video");

            SessionData.RunIntroVideo = true;
                
            IntroVideo.Instance.Initialize();
            if (settings != null)
            {
                settings.watchedIntro = true;
                settings.Save();
            }

            loadingText.Translate("unpacking_assets");
            yield return new WaitUntil(() => IntroVideo.Instance.IsPrepared);

            ZeeLogger.LogLoadingMessage($"Video loaded");
        }
        
        ZeeLogger.LogLoadingMessage($"User data check passed");
        
        GameManager.Instance.InitData();

        loadingText.Translate("loading_scene");
        AsyncOperation asyncOp;

        if (GameManager.Connection.Battle.IsConnected)
        {
            ZeeLogger.LogEditor("loading combat");
            asyncOp = SceneManager.LoadSceneAsync("Combat");
            // With activation disabled, Unity holds progress at 0.9, which is what ends the loop
            // below.
            asyncOp.allowSceneActivation = false;

        }
        else
        {
            ZeeLogger.LogEditor("loading lobby");
            asyncOp = SceneManager.LoadSceneAsync("Main");
            asyncOp.allowSceneActivation = false;
        }

        // Get scene loaded progress
        loadingText.Translate("loading_extra");
        while (asyncOp.progress < 0.9f)
        {
            // Scene loading fills only the first half of the bar, so a progress of 0.6 shows 0.3.
            loadingProgress.value = (asyncOp.progress / 2);
            yield return null;
        }
        ZeeLogger.LogLoadingMessage($"Scene load passed");

        var wait = new WaitForSeconds(0.01f);
        Fader.Instance.FadeOutView(false);
        // The second half animates over 30 short steps while the fade runs, from 0.5 at i = 0 to
        // about 0.983 at i = 29.
        for (int i = 0; i < 30; i++)
        {
            loadingProgress.value = 0.5f + ((i / 30f) / 2f);
            yield return wait;
        }
        yield return new WaitForSeconds(0.03f);
        ZeeLogger.LogLoadingMessage($"Fadeout passed");
        
        // The scene switches only now, after the bar and the fade have finished.
        asyncOp.allowSceneActivation = true;
    }

    bool HasRequiredData()
    {
        if (GameManager.Data.profile == null) return false;
        return true;
    }
}
