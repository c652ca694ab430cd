/*
 * Drives the lobby scene. Start sets Instance and runs Init, which plays or skips the intro,
 * requests daily quests and team data, and fades the view in once the local player's creature
 * exists. It also moves a cart along a path, advancing a wrapped position from the server's cart
 * speed each physics step and nudging it toward server corrections. Quality changes toggle a set
 * of decorative objects. Time spent while enabled is reported as an analytics design event on
 * disable.
 */
using System.Collections;
using Cinemachine;
using UnityEngine;
using PathCreation.Examples;

public class MainManager : MonoBehaviour
{
    public Cart cartObj;
    public PathFollower pathFollower;
    public static MainManager Instance { get; private set; }
    public Camera MainCamera;
    public Camera DungeonCamera;
    public GameObject dungeonAnimationTarget;
    public GameObject DungeonView;
    public NavigationController navigationManager;
    public GameObject[] ObjectsToDisableOnLowQuality;

    public Portal dungeonsPortal;
    public Transform[] dungeonPositions;

    [HideInInspector]
    public Vector3 originalPosOfDungeonCamera;

    private float timer;
    private float cartPosition;
    private float compensate;

    void Start()
    {
        originalPosOfDungeonCamera = DungeonCamera.transform.localPosition;
        Instance = this;
        Init();
    }

    void OnEnable()
    {
        // Applies the saved quality right away, because the event fires only when the level
        // changes. A missing file falls back to level 1, which hides the objects.
        OnQualityLevelChanged(FileSaveManager.LoadSettings<SimpleUserSettingsClass>("SimpleUserSettings")?.qualityLevel ?? 1);
        GameManager.QualityLevelChanged.AddListener(OnQualityLevelChanged);
        timer = 0;
    }

    void OnDisable()
    {
        GameManager.QualityLevelChanged.RemoveListener(OnQualityLevelChanged);

        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("lobby_time", (int)timer);
    }

    void Update()
    {
        timer += Time.deltaTime;
        // Applies the position computed in FixedUpdate to the path follower every rendered frame.
        pathFollower.SetPosition(cartPosition);
    }

    void FixedUpdate()
    {
        if(GameManager.Connection.Lobby.Current != null)
        {
            // Example: cartPosition 0.2, a fixed step of 0.02 and speed 0.5 give 0.21. The result
            // then moves a small fraction toward 0.21 plus compensate. compensate keeps its last
            // value until the next server correction.
            float currentPosition = cartPosition + Time.fixedDeltaTime * GameManager.Connection.Lobby.Current.State.cartSpeed;
            cartPosition = Mathf.Lerp(currentPosition, currentPosition + compensate, 0.5f * Time.deltaTime);

            // Wraps by subtracting 1 so the position stays in the path's normalized loop.
            if (cartPosition > 1)
                cartPosition -= 1;
        }
    }

    /// <summary>
    /// A forced update snaps the cart to the server position. Otherwise a gap under 0.35 becomes
    /// the compensation, so server 0.5 against local 0.45 gives 0.05. Larger gaps are ignored,
    /// including wrap-around cases such as 0.02 against 0.98.
    /// </summary>
    public void SetCartPositionFromServer(float position, bool forced)
    {
        if (forced)
        {
            cartPosition = position;
        }
        else
        {
            float diff = position - cartPosition;
            if(Mathf.Abs(diff) < 0.35f)
                compensate = diff;
        }
    }

    /// <summary>
    /// Only level 2 shows these objects. Levels 0, 1 and any other value hide them, and null slots
    /// are skipped.
    /// </summary>
    void OnQualityLevelChanged(int level)
    {
        if (ObjectsToDisableOnLowQuality != null)
        {
            if (level != 2)
            {
                for (int i = 0; i < ObjectsToDisableOnLowQuality.Length; i++)
                {
                    if (ObjectsToDisableOnLowQuality[i] != null)
                    {
                        ObjectsToDisableOnLowQuality[i].SetActive(false);
                    }
                }
            }
            else
            {
                for (int i = 0; i < ObjectsToDisableOnLowQuality.Length; i++)
                {
                    if (ObjectsToDisableOnLowQuality[i] != null)
                    {
                        ObjectsToDisableOnLowQuality[i].SetActive(true);
                    }
                }
            }
        }
    }

    public void Init()
    {
        UIMain.Instance.Init();

        if (SessionData.RunIntroVideo)
        {
            GameManager.Audio.PlayBackgroundMusic(null);
            IntroVideo.Instance.Play(OnVideoFinished);
        }
        else
        {
            OnVideoFinished();
        }
        GameManager.Connection.GetDailyQuests(OnDailyQuests);
        // The cart snaps to the server position only when a lobby room and its state exist.
        if(GameManager.Connection.Lobby.Current != null && GameManager.Connection.Lobby.Current.State != null)
        SetCartPositionFromServer(GameManager.Connection.Lobby.Current.State.cartPosition, true);
        GameManager.CommonUI.Popups.Get<UIControllerTeamInventory>().GetTeams();
    }

    void OnDailyQuests(ZeeverseContracts.ZeeverseAPIResponse response)
    {
        if (response.Success)
        {
            var wr = JsonUtility.FromJson<ZeeverseContracts.DailyQuestsWrapper>(response.text);
            GameManager.DailyQuestsManager.OnReceivedInitQuests(wr.item);
        }
    }

    void OnVideoFinished()
    {
        GameManager.Audio.PlayBackgroundMusic(BackgroundMusicType.Lobby);

        StartCoroutine(WaitForContextUser());
    }

    IEnumerator WaitForContextUser()
    {
        // Spawns pending creatures before waiting, so the local player's creature can appear and
        // end the wait.
        GameManager.LobbyRoomManager.OnSceneReady();

        yield return new WaitUntil(() => GameManager.LobbyRoomManager.ContextUserHasJoined);
        Fader.Instance.FadeInView(false, 3);
        GameManager.LobbyRoomManager.OnSceneShown();
    }
}
