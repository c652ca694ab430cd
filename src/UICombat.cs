/*
 * Drives the combat screen's interface by turning combat manager and battle events into changes on
 * the turn queue, timer, stage label, user panels, emoji and autoplay buttons. OnEnable subscribes
 * to those events and OnDisable releases them. OnCombatInit is the setup point: it builds the turn
 * queue, assigns the two user panels in PvP, and hooks schema change callbacks for the players and
 * the room state. In PvP, the betting panel, the turn queue offset and the button visibility
 * follow the room state's betsLockedIn flag, switched by StartBetting and the state change
 * handler. A static Instance and static events let other components reach the screen and report
 * target selection.
 */
using Colyseus.Schema;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class UICombat : UIManager
{
    /// <summary>
    /// Set in Awake to the most recently awakened instance; OnLeaveMatch and OnSettings read
    /// UIIsLocked through it rather than through this.
    /// </summary>
    public static UICombat Instance { get; private set; }

    void Awake()
    {
        Instance = this;
        // Reset so that the first RefreshAutoplayText posts a system message only if autoplay is
        // already on.
        lastAutoplayState = false;
        // The betting panel and the emoji and autoplay buttons stay hidden until OnCombatInit,
        // StartBetting or a locked-bets state change shows them.
        pvpBetting.gameObject.SetActive(false);
        EmojiButton.gameObject.SetActive(false);
        autoplay.gameObject.SetActive(false);

        //fade the canvas in
        LeanTween.cancel(mainFader.gameObject);
        // Alpha is zeroed after cancelling any running tween, so the fade always starts from
        // transparent: the screen stays dark for 2 seconds, then fades in over 0.5 seconds.
        mainFader.alpha = 0f;

        LeanTween.alphaCanvas(mainFader, 1f, 0.5f)
           .setDelay(2f)
           .setEaseOutSine();


        // The turn queue stays hidden until SetTurnQueuePosition activates it.
        turnQueueContainer.gameObject.SetActive(false);


        // This object only becomes visible through OnDebugGameFinishReceived.
        GameFinishReceived.gameObject.SetActive(false);
    }

    private bool lastAutoplayState;

    public UICombatPvpBetting pvpBetting;
    public EmojiController emojiCtrl;

    public GameObject PVE;
    public GameObject PVP;

    public TMP_Text dungeonName;

    public UICombatUser user1;
    public UICombatUser user2;

    //Stage
    public GameObject StageNumberWrapper;
    public TMP_Text stageNumber;

    //Timer
    public GameObject timerParent;
    public TMP_Text timer;

    //Healthslider
    public Transform hitpointSliderParent;
    [FormerlySerializedAs("hitpointSlider")]
    public UICombatStatusBar statusBar;
    /// <summary>
    /// Filled by RegisterHitpointSilder and null until the first registration.
    /// </summary>
    public List<UICombatStatusBar> HitpointSliders { get; private set; }
    public UIButton ReadyButton;

    //TurnQueue
    public RectTransform turnQueueContainer;
    public UITurnQueue turnQueue;
    //PlayerInput indicator
    public UIActionSelectContainer actionSelect;

    public UIResourceBox rewardCurrency;

    //Autoplay
    public UIButton autoplay;
    
    public GameObject AbilityDescriptionParent;
    public CanvasGroup AbilityDescriptionContent;
    public TMP_Text AbilityName;
    public TMP_Text AbilityDescriptions;

    public CanvasGroup mainFader;

    #region Debug
    public TMP_Text debug;
#endregion
    public GameObject EmojiButton;

    #region EVENTS
    public static CombatUIActionEventHandler TargetSelected;
    /// <summary>
    /// TargetSelected carries the chosen input; this screen listens to it only to fade out the
    /// ability description.
    /// </summary>
    public delegate void CombatUIActionEventHandler(ContractUserActionInput input);

    public static CombatUIActionEventHandler TargetUpdated;
    #endregion
    

    /// <summary>
    /// Every event subscription made here is removed again in OnDisable. The timer and the ability
    /// description are hidden on each enable, and the debug text's visibility follows
    /// SessionData.debugTexts.
    /// </summary>
    private void OnEnable()
    {
        timerParent.gameObject.SetActive(false);
        AbilityDescriptionContent.gameObject.SetActive(false);
        CombatManager.CombatInit += OnCombatInit;
        CombatManager.TurnStarted += OnTurnStarted;
        CombatManager.TurnInputStarted += OnTurnInputStarted;
        CombatManager.RoundStarted += OnRoundStarted;
        CombatManager.ActionInvoked += OnActionInvoked;
        CombatManager.AnimationPhaseStarted += OnAnimationPhaseStarted;

        UICombat.TargetSelected += OnTargetSelected;
        CombatManager.MoveToNextStageEnded += MoveToNextStageEnded;
        CombatManager.OnTimerChanged += OnTimerChanged;
        BattleInstance.NewEmojiMessage += OnEmojiMessageAdded;
        debug.gameObject.SetActive(SessionData.debugTexts);
        CombatManager.OnCoinsChanged += OnCoinsChanged;
        SetCurrency();
        OnDebugGameFinishReceived += DebugGameFinishReceived;
    }
    /// <summary>
    /// Any code invoking this while the screen is enabled makes GameFinishReceived visible.
    /// </summary>
    public static Action OnDebugGameFinishReceived;
    private void OnDisable()
    {
        CombatManager.CombatInit -= OnCombatInit;
        CombatManager.TurnInputStarted -= OnTurnInputStarted;
        CombatManager.TurnStarted -= OnTurnStarted;
        CombatManager.RoundStarted -= OnRoundStarted;
        CombatManager.ActionInvoked -= OnActionInvoked;
        CombatManager.AnimationPhaseStarted -= OnAnimationPhaseStarted;

        CombatManager.MoveToNextStageEnded -= MoveToNextStageEnded;
        TargetSelected -= OnTargetSelected;
        CombatManager.OnTimerChanged -= OnTimerChanged;
        BattleInstance.NewEmojiMessage -= OnEmojiMessageAdded;
        CombatManager.OnCoinsChanged -= OnCoinsChanged;
        OnDebugGameFinishReceived -= DebugGameFinishReceived;
    }

    /// <summary>
    /// Rebuilds the debug text every frame while a room with a current battle exists, even when the
    /// debug text object is inactive.
    /// </summary>
    private void Update()
    {
        if(CombatManager.Instance.Room != null && CombatManager.Instance.Room.Current is not null)
        {
            BattleState state = CombatManager.Instance.Room.Current.State;

            StringBuilder turnQueueBuilder = new StringBuilder();
            string creatureToAct = "";
            string teamToAct = "";

            // The position counter is compared with currentTurn to pick the acting creature; for
            // example, the queue [a, b, c] with currentTurn 1 yields b.
            if (state.turnQueue is not null && state.turnQueue.Count > 0)
            {
                int counter = 0;
                state.turnQueue.ForEach(x =>
                {
                    turnQueueBuilder.AppendLine($"turn {counter} : {x}");
                    if (counter == state.currentTurn) {  creatureToAct = x; }
                    counter++;
                });
            }

            // The acting team is found by scanning every player's creatures for that id, and it
            // stays empty when there is no turn queue or no match.
            state.players.ForEach((x, y) =>
            {
                y.creatures.ForEach(c =>
                {
                    if(c.id == creatureToAct) { teamToAct = y.teamId; }
                });
            });


            StringBuilder output = new StringBuilder();
            output.AppendLine($"Server data | connection open: {(CombatManager.Instance.Room.Current.colyseusConnection is null ? "null" : CombatManager.Instance.Room.Current.colyseusConnection.IsOpen.ToString())}");
            output.AppendLine($"stage: {state.stage}");
            output.AppendLine($"round: {state.round}");
            output.AppendLine($"currentTurnTime: {state.currentTurnTime}");
            output.AppendLine($"currentTurn: {state.currentTurn} creature: {creatureToAct}  team: {teamToAct}");
            output.AppendLine("gameState: " + state.gameState);
            output.AppendLine("turnQueue:");
            output.AppendLine($"{turnQueueBuilder}");
            output.AppendLine($"players count: {(state.players is null ? "?" : state.players.Count.ToString())}");
            output.AppendLine($"ping: {GameManager.Connection.Battle.RoundTrip}");
            output.AppendLine($"bets locked in: {state.betsLockedIn}");
            output.AppendLine($"Internet Reachablity : {Application.internetReachability}");


            debug.SetText(output.ToString());
        }
    }

    /// <summary>
    /// When true, the leave and settings buttons do nothing.
    /// </summary>
    public bool UIIsLocked { get; set; }

    /// <summary>
    /// Closes all tooltips, then opens a confirmation popup that gets an empty action and
    /// OnContinue as its two callbacks; OnContinue ends combat through CombatEnded(true).
    /// </summary>
    public void OnLeaveMatch()
    {

        if (UICombat.Instance.UIIsLocked) { return; }
        
        GameManager.CommonUI.CloseAllTooltips();
        GameManager.PopupOpen<ControllerValidate>()
            .Initialize(GameManager.Localization.GetLocalizedValue("validate_leave_match_title"),
            GameManager.Localization.GetLocalizedValue("validate_leave_match"),
            GameManager.Localization.GetLocalizedValue("validate_yes"),
            GameManager.Localization.GetLocalizedValue("validate_no"),
            () => { },
            OnContinue);

    }

    public void OnSettings()
    {
        if (UICombat.Instance.UIIsLocked) { return; }
        GameManager.PopupOpen<ControllerSettings>();
    }

    void OnContinue()
    {
        CombatManager.Instance.CombatEnded(true);
    }
    /// <summary>
    /// Only sends the toggle request; the button text changes later, through OnCtxPlayerChange,
    /// when the context player's schema reports the change.
    /// </summary>
    public void OnToggleAutoplay()
    {
        GameManager.Connection.Battle.ToggleAutoplay();
    }



    #region EVENTCALLBACKS
    /// <summary>
    /// The reward box is shown only when the session may enter the "dungeon_rewards" section, and
    /// it is set up with the item whose id is the configured dungeon rewards currency id.
    /// </summary>
    private void SetCurrency()
    {
        if (SessionData.CanEnterSection("dungeon_rewards"))
        {
            rewardCurrency.gameObject.SetActive(true);
            rewardCurrency.CustomTargetInit(Database.Items.GetItemById(Database.Config.config.DUNGEON_REWARDS_CURRENCY_ID.ToString()));
        }
        else
        {
            rewardCurrency.gameObject.SetActive(false);
        }
    }

    private void OnCoinsChanged(int obj)
    {
        rewardCurrency.ValueAmount.SetText(obj);
    }

    void MoveToNextStageEnded()
    {
        UpdateStage();
    }

    void OnCombatInit()
    {
        // Fill the turnQueue with creatures
        var orderedCreatures = CombatManager.Creatures.OrderByDescending(i => i.Metadata.stats.speed).ToList();

        // The queue is cleared before creatures are added fastest first; for example, speeds 12, 9
        // and 7 appear in that order.
        turnQueue.Init();
        for (int i = 0; i < orderedCreatures.Count; i++)
        {
            CreatureGameData creature = orderedCreatures[i];
            turnQueue.AddItemToQueue(creature.Metadata);
        }
        timerParent.gameObject.SetActive(false);

        CombatManager.Instance.combatActionManager.Initialize();

        // In PvP, each user's metadata id is compared with the context user's id. Users and
        // UserMetadatas are read by the same index, so they must be aligned. The match goes to
        // user1 and every other user to user2.
        if (!CombatManager.Instance.IsDungeon)
        {
            string contextUser = CombatManager.GetContextUser().Id;
            for (int i = 0; i < CombatManager.Users.Count; i++)
            {
                if (CombatManager.UserMetadatas[i].id == contextUser)
                {
                    user1.Initialize(CombatManager.Users[i]);
                    continue;
                }
                user2.Initialize(CombatManager.Users[i]);
            }
        }
        else
        {
            dungeonName.SetText(GameManager.Localization.GetLocalizedValue(Database.Dungeons.ActiveDungeon.config.dungeonName));
        }
        // The stage label appears only in dungeons.
        StageNumberWrapper.SetActive(CombatManager.Instance.IsDungeon);
        UpdateStage();

        RefreshAutoplayText();
        string contextUserId = CombatManager.GetContextUser().Id;
        // Every player gets OnPlayerUpdated for the betting totals, and only the context player
        // also gets OnCtxPlayerChange for the autoplay text.
        CombatManager.Instance.Room.Current.State.players.ForEach((key, player) =>
        {
            if (contextUserId == player.id)
            {
                player.OnChange += OnCtxPlayerChange;
            }
            player.OnChange += OnPlayerUpdated;
        });

        #region Betting related
        // Later state changes are what move a PvP match out of betting.
        CombatManager.Instance.Room.Current.OnStateChange += CurrentOnOnStateChange;

        // Dungeons, and PvP matches whose bets are already locked, show the queue at the default
        // position now; PvP before lock-in leaves it hidden until StartBetting.
        if (CombatManager.Instance.IsDungeon|| CombatManager.Instance.Room.Current.State.betsLockedIn == true)
        {
            SetTurnQueuePosition(false);
        }
        PVP.SetActive(!CombatManager.Instance.IsDungeon);
        PVE.SetActive(CombatManager.Instance.IsDungeon);

        // The emoji and autoplay buttons appear at once in dungeons, but in PvP only once the bets
        // are locked.
        if (!CombatManager.Instance.IsDungeon)
        {
            if (CombatManager.Instance.Room.Current.State.betsLockedIn == true)
            {
                EmojiButton.gameObject.SetActive(true);
                autoplay.gameObject.SetActive(true);
            }
        }
        else
        {
            EmojiButton.gameObject.SetActive(true);
            autoplay.gameObject.SetActive(true);
        }
        #endregion
    }

    /// <summary>
    /// Opens the betting phase: it shows the panel, hides the emoji and autoplay buttons, shifts
    /// the queue down by 120 and initializes the panel.
    /// </summary>
    public void StartBetting()
    {
        if (!pvpBetting.gameObject.activeSelf)
        {
            pvpBetting.gameObject.SetActive(true);
        }
        EmojiButton.gameObject.SetActive(false);
        autoplay.gameObject.SetActive(false);
        SetTurnQueuePosition(true);
        pvpBetting.Initialize();
    }

    /// <summary>
    /// Dungeon state changes are ignored. The betting teardown runs only while the panel is shown,
    /// so it happens once per lock-in, while the staking containers are hidden on every locked
    /// state.
    /// </summary>
    private void CurrentOnOnStateChange(BattleState state, bool isfirststate)
    {
        if (!CombatManager.Instance.IsDungeon)
        {
            if (state.betsLockedIn == true)
            {
                if (pvpBetting.IsShown)
                {
                    pvpBetting.Hide();
                    SetTurnQueuePosition(false);
                    EmojiButton.gameObject.SetActive(true);
                    autoplay.gameObject.SetActive(true);
                    user1.RefreshBetting();
                    user2.RefreshBetting();
                }
            }
            if (state.betsLockedIn == true)
            {
                user1.HideStakingContainer();
                user2.HideStakingContainer();
            }
        }
    }

    /// <summary>
    /// Does nothing after the game ends or while the betting panel is inactive. It sums stakeAmount
    /// over all players, so stakes of 50 and 30 show 80. The context player's lock-in button stays
    /// enabled only while stakeReady is false.
    /// </summary>
    private void OnPlayerUpdated(List<DataChange> changes)
    {
        if (CombatManager.Instance.GameEnded)
        {
            return;
        }
        if (!pvpBetting.gameObject.activeSelf)
        {
            return;
        }
        string contextUserId = CombatManager.GetContextUser().Id;
        int total = 0;
        CombatManager.Instance.Room.Current.State.players.ForEach((key, player) =>
        {
            if (player.id == contextUserId)
            {
                pvpBetting.ToggleLockInButtonState(!player.stakeReady);
            }
            total += player.stakeAmount;
        });
        pvpBetting.SetTotalAmount(total);

    }

    private void OnCtxPlayerChange(List<DataChange> changes)
    {
        RefreshAutoplayText();
    }
    
    /// <summary>
    /// Shows only the number of seconds; the turn and action handlers decide whether the timer is
    /// visible.
    /// </summary>
    void OnTimerChanged(int seconds)
    {
        timer.SetText(seconds.ToString());
    }

    void UpdateStage()
    {
        // Update Stagenumber
        stageNumber.SetText($"{CombatManager.Instance.Stage}");
    }

    public void OnTargetSelected(ContractUserActionInput input)
    {
        RemoveSelection();
    }

    /// <summary>
    /// Fades the description to zero over 0.5 seconds but leaves it active. Cancelling both objects
    /// also drops any pending delayed fade started by ToggleAbilityDescriptionContainer.
    /// </summary>
    void RemoveSelection()
    {
        LeanTween.cancel(AbilityDescriptionContent.gameObject);
        LeanTween.cancel(AbilityDescriptionParent);
        LeanTween.alphaCanvas(AbilityDescriptionContent, 0f, 0.5f)
            .setEaseInSine();
    }

    /// <summary>
    /// The "direct_attack" action shows no description and only fades out the current one.
    /// </summary>
    public void ToggleAbilityDescriptionContainer(CombatAction action)
    {
        if (action.serverData.id == "direct_attack") {
            RemoveSelection();
            return; 
        }

        // Earlier tweens are cancelled so that an older pending 4-second fade cannot hide the new
        // description early.
        LeanTween.cancel(AbilityDescriptionContent.gameObject);
        LeanTween.cancel(AbilityDescriptionParent);

        AbilityDescriptionContent.gameObject.SetActive(true);
        AbilityDescriptionContent.alpha = 0f;

        LeanTween.alphaCanvas(AbilityDescriptionContent, 1f, 0.5f)
            .setEaseInOutSine();

        // The delayed call is attached to the parent, so the next cancel on the parent stops it;
        // after 4 seconds the content fades out over 1 second.
        LeanTween.delayedCall(AbilityDescriptionParent, 4f, () =>
        {
            LeanTween.alphaCanvas(AbilityDescriptionContent, 0f, 1f)
            .setEaseInSine();
        });


        AbilityName.SetText(action.Name);
        AbilityDescriptions.SetText(action.Description);
    }

    /// <summary>
    /// When animations start, the timer is hidden and the topmost tooltip is closed.
    /// </summary>
    void OnAnimationPhaseStarted()
    {
        timerParent.gameObject.SetActive(false);
        UICommon.Instance.CloseLastTooltip();
    }

    /// <summary>
    /// Each call creates a new bar from the statusBar prefab under hitpointSliderParent, keeps it
    /// in HitpointSliders, initializes it and returns it to the caller.
    /// </summary>
    public UICombatStatusBar RegisterHitpointSilder(CreatureMetadata data, CombatCreatureController creatureCtrl)
    {
        if(HitpointSliders == null) { HitpointSliders = new List<UICombatStatusBar>(); }

        UICombatStatusBar slider =  Instantiate(statusBar, hitpointSliderParent);
        HitpointSliders.Add(slider);
        slider.Init(data, creatureCtrl);
        return slider;
    }

    void OnRoundStarted()
    {

    }

    /// <summary>
    /// Marks the invoker as the current turn and refreshes the queue's dead markers.
    /// </summary>
    void OnTurnStarted(AttackDataLogsWrapper data)
    {
        turnQueue.SetCurrentTurn(data.invoker);
        turnQueue.RefreshDeadState();
    }

    /// <summary>
    /// The countdown timer is shown only in PvP.
    /// </summary>
    void OnTurnInputStarted(string uniqueId)
    {
        timerParent.gameObject.SetActive(!CombatManager.Instance.IsDungeon);
        turnQueue.SetCurrentTurn(uniqueId);
    }

    /// <summary>
    /// Hides the timer as soon as an action is invoked.
    /// </summary>
    void OnActionInvoked(ActionPassData action)
    {
        timerParent.gameObject.SetActive(false);
    }
    #endregion

    #region Emoji
    /// <summary>
    /// The title reads the localized "autoplay" with localized on or off on a second line. A system
    /// message is posted only when the state differs from the last one seen, and CompareState is
    /// called every time the state is off.
    /// </summary>
    void RefreshAutoplayText()
    {
        string toggle = GameManager.Localization.GetLocalizedValue("autoplay");
        string delimiter = "\n";
        Player contextPlayer = CombatManager.Instance.PlayerSchemas[CombatManager.GetContextUser().Id];
        bool state = contextPlayer.autoBattle;
        string loc = state ? GameManager.Localization.GetLocalizedValue("on") : GameManager.Localization.GetLocalizedValue("off");
        autoplay.Title.SetText(toggle + delimiter + loc);

        if (state != lastAutoplayState)
        {
            GameManager.AddSystemMessage($"{toggle} : { loc}",
            SystemMessages.MessageType.info);
        }
        if (!state)
        {
            CombatManager.Instance.CompareState();
        }
        lastAutoplayState = state;
    }

    public void ToggleEmojiTab()
    {
        emojiCtrl.Toggle();
    }

    /// <summary>
    /// Shows the emoji on whichever panel has a matching Id; a user matching neither panel is
    /// ignored.
    /// </summary>
    void OnEmojiMessageAdded(string user, string action)
    {
        if(user1.Id == user)
        {
            user1.emojiVisualizer.ShowEmoji(action);
        }

        if(user2.Id == user)
        {
            user2.emojiVisualizer.ShowEmoji(action);
        }
    }
#endregion

    /// <summary>
    /// Activates the container if it is hidden. It uses the -120 vertical offset only during PvP
    /// betting and the zero position otherwise.
    /// </summary>
    public void SetTurnQueuePosition(bool isBetting)
    {
        if (!turnQueueContainer.gameObject.activeSelf)
        {
            turnQueueContainer.gameObject.SetActive(true);
        }
        if(isBetting && !CombatManager.Instance.IsDungeon)
        {
            turnQueueContainer.anchoredPosition = new Vector2(0f, -120f);
        }
        else
        {
            turnQueueContainer.anchoredPosition = Vector2.zero;
        }
    }

    public GameObject GameFinishReceived;
    void DebugGameFinishReceived()
    {
        GameFinishReceived.SetActive(true);
    }
}
