/*
 * Drives the client side of a turn-based battle. It mirrors a networked room state into local
 * user, creature and tile data, then steps through server-sent actions one at a time. Start and
 * FullStateSync wait until the room state holds at least two players, then OnReceivedInitData
 * rebuilds every local list, places creature controllers on tiles and calls Ready once the models
 * have loaded and a further 3 seconds have passed. From then on CompareState is the central
 * dispatcher, re-entered after each action animation, stage move and turn-queue poll. On each
 * entry it dequeues one pending action (game result, attack log or stage advance) or, when none is
 * pending, starts betting or turn input. The flags ClientIsReady, IsDoingAnimations,
 * waitForTurnQueue and IsInputTime gate that re-entry, and static accessors expose the Instance's
 * lists to other components.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Colyseus.Schema;


using GameAnalyticsSDK;

using Newtonsoft.Json;

using Unity.Mathematics;

using UnityEngine;

public class CombatManager : MonoBehaviour
{
    public CombatActionManager combatActionManager;
    public CombatCreatureListController combatCreatureListController;
    public WorldTileManager tileManager;
    public CombatInputManager combatInputManager;
    public GameCamera mainCamera;
    public Light SunLight;
    /// <summary>
    /// Reset to 0 on every init, then summed from the currency rewards of every player in the room
    /// state, and raised further by ShowRewards.
    /// </summary>
    public int coinsEarned;

    /// <summary>
    /// Set in StartUserActions to the owner id of the creature whose id sits at TurnQueue[Turn];
    /// ContextUserIsToAct compares it with the local user's id.
    /// </summary>
    [field: SerializeField] public string UserToAct { get; private set; }
    /// <summary>
    /// A copy of the server turn queue's values, refreshed by SetTurnQueFromServerData and indexed
    /// by Turn.
    /// </summary>
    [field: SerializeField] public List<string> TurnQueue { get; private set; }
    [field: SerializeField] public bool IsDungeon { get; private set; }
    [field: SerializeField] public int Stage { get; private set; }
    /// <summary>
    /// Null outside dungeons; set from the active dungeon's config on each init when IsDungeon is
    /// true.
    /// </summary>
    [field: NonSerialized] public DungeonConfig Dungeon { get; private set; }
    [field: SerializeField] public int Round { get; private set; }
    /// <summary>
    /// Holds -1 after init until StartUserActions copies the server's currentTurn; reading
    /// CurrentTurn while it is -1 throws, because a List indexer rejects negative indexes.
    /// </summary>
    [field: SerializeField] public int Turn { get; private set; }
    [field: SerializeField] public List<UserGameData> users { get; private set; }
    /// <summary>
    /// The pending decision for the current turn: StartUserActions recreates it with only
    /// invokerId, SetDecisions replaces it, and LockIn sends its actionId and targetId.
    /// </summary>
    [field: SerializeField] public ContractUserActionInput roundInput { get; private set; }
    [field: SerializeField] public bool GameEnded { get; private set; }
    /// <summary>
    /// Becomes true when StartUserActions opens a turn and false in LockIn; while it is true,
    /// StartUserActions skips a repeat of the same round and turn.
    /// </summary>
    [field: SerializeField] public bool IsInputTime { get; private set; }
    /// <summary>
    /// Set by PlaceBets and cleared at the top of CompareState once the room state reports
    /// betsLockedIn.
    /// </summary>
    [field: SerializeField] public bool IsBettingTime { get; private set; }
    /// <summary>
    /// True while an action animation or a stage move plays; CompareState and CompareTurnQueue
    /// return early while it is set.
    /// </summary>
    [field: SerializeField] public bool IsDoingAnimations { get; private set; }
    public bool GameUnfinished => !GameEnded;

    /// <summary>
    /// Logs each player's id and time bank at error level; it reads PlayerSchemas, which is filled
    /// only by OnReceivedInitData.
    /// </summary>
    public void CheckTimebanks()
    {
        foreach (var p in PlayerSchemas)
        {
            Debug.LogError($"{p.Value.id} timebank: {p.Value.timeBank}");
        }
    }

    /// <summary>
    /// Index of the tile the fight is on; it restarts at 0 on each init and goes up by one on each
    /// stage move.
    /// </summary>
    public int LastTile => currentTile;
    public string CurrentTurn => TurnQueue[Turn];

    /// <summary>
    /// Backing list for the static Creatures. Dead creatures of the local team stay in it, while
    /// dead enemies are removed after a stage move.
    /// </summary>
    [SerializeField] private List<CreatureGameData> _creatures;
    /// <summary>
    /// Keyed by server creature id and filled on each init; Dictionary.Add throws if the state
    /// holds the same id twice.
    /// </summary>
    public Dictionary<string, Creature> CreatureSchemas;
    public Dictionary<string, Player> PlayerSchemas;

    public BattleInstance Room { get; private set; }

    private int currentTile = 0;
    /// <summary>
    /// Counts seconds of play while the component is enabled; it is reset in OnEnable and reported
    /// in OnDisable.
    /// </summary>
    private float playedTimeTimer = 0.0f;

    public delegate void ActionEventHandler(ActionPassData actionData);

    public delegate void CombatEventHandler();

    public delegate void CombatEventHandlerInput(AttackDataLogsWrapper roundInput);

    public delegate void EffectRemoved(string uniqueId);


    /// <summary>
    /// Each event starts as an empty delegate, so it can be invoked with no subscribers. Being
    /// static, subscriptions outlive a single CombatManager instance.
    /// </summary>
    public static CombatEventHandler CombatSceneLoaded = delegate { };
    public static CombatEventHandler CombatInit = delegate { };
    public static CombatEventHandler RoundStarted = delegate { };
    /// <summary>
    /// Receives the attack log of the action about to be animated.
    /// </summary>
    public static CombatEventHandlerInput TurnStarted = delegate { };
    public static CombatEventHandler AnimationPhaseStarted = delegate { };
    public static ActionEventHandler ActionInvoked = delegate { };
    public static CombatEventHandler MoveToNextStageStarted = delegate { };
    public static CombatEventHandler MoveToNextStageEnded = delegate { };
    public static EffectRemoved EffectRemove = delegate { };
    /// <summary>
    /// Receives the id of the creature whose turn input is opening.
    /// </summary>
    public static EffectRemoved TurnInputStarted = delegate { };
    /// <summary>
    /// Fired from Update only when the server's currentTurnTime value changes.
    /// </summary>
    public static Action<int> OnTimerChanged = delegate { };
    public static Action<int> OnCoinsChanged = delegate { };


    /// <summary>
    /// Sets Instance first, because every static accessor reads through it. Clearing
    /// CombatFinishData keeps CombatEnded from showing a result left over from an earlier fight.
    /// </summary>
    private void Start()
    {
        Instance = this;
        SessionData.CombatFinishData = null;
        tileManager.EnsureTiles();

        Room = GameManager.Connection.Battle;
        GameManager.PopupCloseAll();

        // If the room already holds two players, init runs now; otherwise a coroutine polls each
        // frame. CombatSceneLoaded fires in both cases, possibly before init data exists.
        if (Room.Current != null && Room.Current.State != null && Room.Current.State.players != null && Room.Current.State.players.Count >= 2)
        {
            RunGame();
        }
        else
        {
            StartCoroutine(WaitForInitData());
        }

        CombatSceneLoaded?.Invoke();
    }

    /// <summary>
    /// Rebuilds the local state, then starts a 1.5-second fade once a 1.5-second delay has passed.
    /// </summary>
    private void RunGame()
    {
        OnReceivedInitData();

        // Show fade over everything
        LeanTween.delayedCall(1.5f, () =>
        {
            Fader.Instance.FadeInView(false, 1.5f);
        });

    }

    private IEnumerator WaitForInitData()
    {
        // WaitUntil re-checks the condition every frame and has no timeout, so init waits for as
        // long as the state lacks two players.
        yield return new WaitUntil(() => { return Room.Current != null && Room.Current.State != null && Room.Current.State.players != null && Room.Current.State.players.Count >= 2; });
        RunGame();
    }

    /// <summary>
    /// Same wait as WaitForInitData, but it finishes through the reconnect path.
    /// </summary>
    private IEnumerator WaitForReconnectData()
    {
        yield return new WaitUntil(() => { return Room.Current != null && Room.Current.State != null && Room.Current.State.players != null && Room.Current.State.players.Count >= 2; });
        ReconnectToGame();
    }

    private void OnEnable()
    {
        playedTimeTimer = 0;
    }

    private void OnDisable()
    {
        // The cast truncates, so 93.8 seconds is reported as 93.
        GameAnalytics.NewDesignEvent("combat_time", (int)playedTimeTimer);
        tileManager.DestroyTiles();
    }
    public void UnsetRoom()
    {
        Room = null;
    }


    /// <summary>
    /// The cached value starts at -1, so the first readable server time fires OnTimerChanged. After
    /// that it fires only on change, not every frame.
    /// </summary>
    private void Update()
    {
        playedTimeTimer += Time.deltaTime;

        if (Room != null && Room.Current != null && Room.Current.State != null)
            if (Room.Current.State.currentTurnTime != turnTimeTimerCachedSeconds)
            {
                turnTimeTimerCachedSeconds = Room.Current.State.currentTurnTime;
                OnTimerChanged.Invoke(turnTimeTimerCachedSeconds);
            }

    }

    private int turnTimeTimerCachedSeconds = -1;

    /// <summary>
    /// Swaps in the given room, then rebuilds all local state through the reconnect path, either at
    /// once or once two players are present.
    /// </summary>
    public void FullStateSync(BattleInstance room)
    {
        Room = room;
        ZeeLogger.LogEditor("FullStateSync");
        if (Room.Current != null && Room.Current.State != null && Room.Current.State.players != null && Room.Current.State.players.Count >= 2)
        {
            ReconnectToGame();
        }
        else
        {
            StartCoroutine(WaitForReconnectData());
        }
    }

    private void ReconnectToGame()
    {
        OnReceivedInitData(true);
    }

    /// <summary>
    /// Rebuilds every local list from the room state, so it can run again on reconnect without
    /// duplicating entries.
    /// </summary>
    public void OnReceivedInitData(bool isReconnect = false)
    {

        Room.LogState();
        // Stops a turn-queue poll left running from before, so it cannot call CompareState against
        // the rebuilt state.
        ClearWaitForTurnQueueRoutine();
        UICombat.Instance.UIIsLocked = false;
        IsDoingAnimations = false;

        IsDungeon = (SessionData.playContext.isDungeon);
        currentTile = 0;
        Dungeon = IsDungeon ? Database.Dungeons.ActiveDungeon.config : null;

        // Fresh lists on every call; the static UserMetadatas is replaced as well.
        UserMetadatas = new List<UserMetadata>();

        users = new List<UserGameData>();
        _creatures = new List<CreatureGameData>();
        PlayerSchemas = new Dictionary<string, Player>();
        CreatureSchemas = new Dictionary<string, Creature>();

        var totalUsers = 0;
        coinsEarned = 0;

        var containsBoss = false;

        Room.Current.State.players.ForEach((string item, Player player) =>
        {
            PlayerSchemas.Add(player.id, player);
            player.creatures.ForEach((creature) => { ZeeLogger.LogCombatMessage("Id: " + creature.id + " hp: " + creature.hp, true); });

            // Currency rewards from every player add to one total, and OnCoinsChanged fires once
            // per player with the running sum: rewards of 5 and 3 give events carrying 5, then 8.
            player.rewards.ForEach((RewardItem rewardItem) =>
            {
                if (Database.Items.GetItemById(rewardItem.itemId.ToString()).IsCurrency )
                {
                    coinsEarned = coinsEarned+rewardItem.amount;
                }
            });
            OnCoinsChanged?.Invoke(coinsEarned);

            totalUsers++;

            player.creatures.OnAdd += CreaturesOnOnAdd;
            player.creatures.OnRemove += CreaturesOnOnRemove;
            player.creatures.OnChange += CreaturesOnOnChange;

            var meta = new UserMetadata(player);
            UserMetadatas.Add(meta);

            // The player whose id matches the local profile becomes TeamA; every other player
            // becomes TeamB.
            var user = new UserGameData(meta.id, false, meta.id == GameManager.Data.profile.id ? TeamType.TeamA : TeamType.TeamB, meta);
            Users.Add(user);

            // index pairs each server creature with the metadata entry at the same position in
            // meta.creatures, so both lists need the same order.
            var index = 0;
            player.creatures.ForEach((creatureItem) =>
            {
                CreatureSchemas.Add(creatureItem.id, creatureItem);
                var creatureData = new CreatureGameData(creatureItem.id, user.TeamType, meta.creatures[index], user, creatureItem);
                Creatures.Add(creatureData);

                // Set when any creature of any player is a boss; it is passed to the dungeon level
                // builder.
                if (Database.Characters.GetCharacter(creatureItem.visual).isBoss)
                {
                    containsBoss = true;
                }

                index++;
            });
        });

        // With no players, it disconnects and returns before tiles or controllers are touched.
        if (totalUsers <= 0)
        {
            Debug.LogError("State Data missing ?!!");
            GameManager.Connection.Disconnect();
            return;
        }

        Round = Room.Current.State.round;
        // -1 can never match a server turn, so the first StartUserActions call is not skipped.
        Turn = -1;
        TurnQueue = new List<string>();
        Stage = Room.Current.State.stage;

        GameEnded = false;

        if (IsDungeon)
        {
            tileManager.ClearTiles();
            tileManager.AddDungeonLevel(containsBoss, LastTile, Stage, Dungeon, SessionData.playContext);

            // The analytics names are 1-based: bracketIndex 0 and dungeonIndex 2 give
            // "difficulty_1" and "dungeon_3".
            var bracket = $"difficulty_{SessionData.playContext.bracketIndex + 1}";
            var dungeonName = $"dungeon_{SessionData.playContext.dungeonIndex + 1}";
            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, bracket, dungeonName);
        }
        else
        {
            tileManager.CreateMultiplayerWorld();
        }

        combatCreatureListController.Reset();

        // For each user, it adds controllers, then lays out that whole team on the current tile. A
        // user whose add returns nothing is logged and skipped.
        for (var i = 0; i < UserMetadatas.Count; i++)
        {
            var userMeta = UserMetadatas[i];
            var added = combatCreatureListController.Add(userMeta.creatures);

            if (added.Count <= 0)
            {
                Debug.LogError("something is wrong !?");
                continue;
            }


            // The team is taken from the first controller added for this user.
            var team = added[0].GameData.Team;


            var subsetofTeamCreatures = CreatureControllers.Where(find => find.GameData.Team == team).ToList();

            combatCreatureListController.Order(subsetofTeamCreatures, tileManager.Tiles[LastTile], IsDungeon, tileManager.positionCurve);
        }

        CombatActionManager.IsSelectingTarget = false;
        CombatInit?.Invoke();

        // Ready, and with it the first CompareState, runs only after models load and a 3-second
        // delay.
        WaitForUserToBeReady();
    }

    /// <summary>
    /// The three creature-collection handlers only log; init subscribes them once per player.
    /// </summary>
    private void CreaturesOnOnChange(int key, Creature value)
    {
        ZeeLogger.LogCombatMessage($"IN Creatures OnChange {key} {value.id} {value.visual}", true);
    }

    private void CreaturesOnOnRemove(int key, Creature value)
    {
        ZeeLogger.LogCombatMessage($"IN Creatures OnRemove {key} {value.id} {value.visual}", true);
    }

    private void CreaturesOnOnAdd(int key, Creature value)
    {
        ZeeLogger.LogCombatMessage($"IN Creatures OnAdd {key} {value.id} {value.visual}", true);
    }


    public void LogPlayers()
    {
        ZeeLogger.LogCombatMessage($"STATE round: {Room.Current.State.round}  stage: {Room.Current.State.stage} turn: {Room.Current.State.currentTurn}", true);

        Room.Current.State.players.ForEach((string item, Player player) => { ZeeLogger.LogCombatMessage($"STATE Connected: {player.name}   id -    {player.id}    connected -   {player.connected}  teamId -  {player.teamId}", true); });
    }


    /// <summary>
    /// Before Ready, it does nothing, because Ready calls CompareState itself.
    /// </summary>
    public void OnGameStarted(GameStartedContract obj)
    {
        if (ClientIsReady)
        {
            CompareState();
        }
    }


    public void SetDecisions(ContractUserActionInput newInputDecisions)
    {
        roundInput = newInputDecisions;
    }

    /// <summary>
    /// Sends the action and target held in roundInput. Clearing IsInputTime means a later
    /// StartUserActions for the same round and turn is no longer skipped.
    /// </summary>
    public void LockIn()
    {
        var contractLockIn = new ContractLockIn
        {
            type = roundInput.actionId,
            targetId = roundInput.targetId
        };
        Room.LockIn(contractLockIn);
        IsInputTime = false;
    }

    /// <summary>
    /// ClientIsReady must be set before CompareState, which returns early while it is false.
    /// </summary>
    public void Ready()
    {
        ClientIsReady = true;
        Room.SetReady();
        CompareState();
    }

    /// <summary>
    /// victoryPopupOpened, shared with CombatEnded, lets the finish window open at most once.
    /// </summary>
    public void OnReceiveGameFinishData(GameResultContract gameFinish)
    {
        GameEnded = true;

        if (victoryPopupOpened == false)
        {
            victoryPopupOpened = true;
            ShowFinishWindow(gameFinish);
        }
    }

    /// <summary>
    /// The flag is set before waiting for models, so CompareState calls made meanwhile return
    /// early; OnTurnEnded clears it once ExecuteAction finishes.
    /// </summary>
    private void StartAnimations(AttackDataLogsWrapper obj)
    {
        IsDoingAnimations = true;
        StartCoroutine(combatCreatureListController.WaitForModels(() =>
        {
            AnimationPhaseStarted.Invoke();
            InvokeAction(obj);
        }));
    }

    private void WaitForUserToBeReady()
    {
        StartCoroutine(combatCreatureListController.WaitForModels(() =>
        {
            LeanTween.delayedCall(3f, Ready);
        }));
    }

    public bool ClientIsReady { get; private set; }


    bool victoryPopupOpened = false;

    /// <summary>
    /// Ending a turn reopens CompareState, which takes the next pending action or starts input.
    /// </summary>
    private void OnTurnEnded()
    {
        IsDoingAnimations = false;
        CompareState();
    }

    /// <summary>
    /// True after a stage move until CompareTurnQueue finds every living creature in the server's
    /// turn queue.
    /// </summary>
    bool waitForTurnQueue = false;
    Coroutine waitForTurnQueueData;

    /// <summary>
    /// The flag is set before CompareState so that call already checks the queue and may clear the
    /// flag. The poll is then restarted so only one runs.
    /// </summary>
    private void WaitForTurnQueueUpdate()
    {
        waitForTurnQueue = true;
        CompareState();
        ClearWaitForTurnQueueRoutine();
        waitForTurnQueueData = StartCoroutine(CheckTurnQueue());
    }

    private void ClearWaitForTurnQueueRoutine()
    {
        if (waitForTurnQueueData != null)
        {
            StopCoroutine(waitForTurnQueueData);
        }
    }

    /// <summary>
    /// Calls CompareState once a second until CompareTurnQueue clears the flag.
    /// </summary>
    private IEnumerator CheckTurnQueue()
    {
        while (waitForTurnQueue)
        {
            yield return new WaitForSeconds(1.0f);
            CompareState();
        }
    }

    /// <summary>
    /// Clears waitForTurnQueue only when every creature with hp above 0, across all players,
    /// appears in the server turn queue; dead creatures are ignored. With a living creature missing
    /// from the queue, the flag stays set and the poll continues.
    /// </summary>
    private void CompareTurnQueue()
    {
        if (IsDoingAnimations)
        {
            return;
        }

        bool isReadyForTurn = true;
        // Check all creatures if they are all added in the turn queue !!??

        if (Room != null && Room.Current != null)
        {
            Room.Current.State.players.ForEach((x, player) =>
            {
                player.creatures.ForEach((creature) =>
                {
                    bool isInTurnQueue = false;
                    Room.Current.State.turnQueue.ForEach((item) =>
                    {
                        if (item == creature.id)
                        {
                            isInTurnQueue = true;
                        }
                    });

                    if (creature.hp > 0)
                    {
                        if (isInTurnQueue == false)
                        {
                            isReadyForTurn = false;
                        }
                    }
                });
            });

        }
        else
        {
            isReadyForTurn = false;
        }

        if (isReadyForTurn)
        {
            waitForTurnQueue = false;
        }
    }


    /// <summary>
    /// Calls run in this order: the betting flag update runs even before Ready, and then the ready,
    /// animation, room and turn-queue gates each return early. At most one pending action is
    /// handled per call; the next call comes when its animation or stage move ends.
    /// </summary>
    public void CompareState()
    {
        if (IsBettingTime && Room != null && Room.Current != null && Room.Current.State.betsLockedIn)
        {
            IsBettingTime = false;
        }

        if (ClientIsReady == false)
        {
            Debug.Log("skip due to warmup");
            return;
        }

        CompareTurnQueue();


        if (IsDoingAnimations)
        {
            return;
        }

        if (Room == null || Room.Current == null)
        {
            Debug.Log("Fail : room destroyed!");
            return;
        }

        if (waitForTurnQueue)
        {
            // While waiting for the turn queue, a game result at the head of the queue is still
            // consumed, so the fight can finish; any other action stays queued.
            if (Room.PendingActions.TryPeek(out var peek))
            {
                if (peek is GameResultContract contract)
                {
                    Room.PendingActions.Dequeue();
                    Debug.Log("Processing : gameResult");
                    OnReceiveGameFinishData(contract);
                }
            }

            Debug.Log("skip due to waiting for turn queue");
            return;
        }

        if (Room.PendingActions.Count > 0)
        {
            var data = Room.PendingActions.Dequeue();
            // A null entry is logged and matches none of the branches below, so this call does
            // nothing more.
            if (data == null)
            {
                Debug.LogError("action is null");
            }

            if (data is GameResultContract contract)
            {
                Debug.Log("Processing : gameResult");
                OnReceiveGameFinishData(contract);
            }
            else if (data is AttackDataLogsWrapper animationData)
            {
                // After the game ends, attack logs and stage moves are dropped by re-entering
                // CompareState to take the next entry, until the queue is empty.
                if (GameEnded)
                {
                    CompareState();
                }
                else
                {
                    StartAnimations(animationData);
                }
            }
            else if (data is MoveToNextStage)
            {
                if (GameEnded)
                {
                    CompareState();
                }
                else
                {
                    OnMoveToNextStage();
                }
            }
        }
        else
        {
            // With nothing pending, dungeons and rooms with bets locked in go to turn input; other
            // rooms open betting.
            if (GameEnded == false)
            {
                if (IsDungeon || Room.Current.State.betsLockedIn)
                {
                    StartUserActions();
                }
                else
                {
                    PlaceBets();
                }
            }
        }
    }

    /// <summary>
    /// Only the first call in a betting phase acts, because IsBettingTime stays set until bets lock
    /// in.
    /// </summary>
    private void PlaceBets()
    {
        if (IsBettingTime == false)
        {
            IsBettingTime = true;
            combatCreatureListController.EnableAllControllers();


            if (IsDungeon == false)
            {
                // Start betting stuff
                UICombat.Instance.StartBetting();
            }
        }
    }

    /// <summary>
    /// Blocks CompareState through IsDoingAnimations until WaitForStageMovement finishes. It
    /// advances the tile, builds the next level and adds living enemies of the non-local player as
    /// TeamB controllers owned by Users[1].
    /// </summary>
    private void OnMoveToNextStage()
    {
        IsDoingAnimations = true;
        SetTurnQueFromServerData();
        UICombat.Instance.turnQueue.RecheckQueue();
        UICombat.Instance.turnQueue.SetCurrentTurn("");
        MoveToNextStageStarted?.Invoke();

        Stage = Room.Current.State.stage;
        currentTile++;

        var containsBoss = false;

        var spawnCreatures = new List<CreatureMetadata>();

        Player pBot = null;

        // pBot ends as the last player found whose id differs from the local profile.
        Room.Current.State.players.ForEach((key, player) =>
        {
            if (player.id != GameManager.Data.profile.id)
            {
                pBot = player;
            }
        });

        var added = new List<CreatureMetadata>();

        pBot.creatures.ForEach(creature =>
        {
            if (creature.hp > 0)
            {
                var metaData = new CreatureMetadata(creature);
                spawnCreatures.Add(metaData);

                if (Database.Characters.GetCharacter(creature.visual).isBoss)
                {
                    containsBoss = true;
                }


                var creatureData = new CreatureGameData(creature.id, TeamType.TeamB, metaData, Users[1], creature);
                Creatures.Add(creatureData);
                added.Add(metaData);
            }
        });

        tileManager.AddDungeonLevel(containsBoss, LastTile, Stage, Dungeon, SessionData.playContext);
        // The wait time returned for the camera move sets when WaitForStageMovement cleans up.
        var waitTime = tileManager.MoveFromStageToStage(LastTile, mainCamera, containsBoss);

        for (var i = 0; i < combatCreatureListController.CombatCreatures.Count; i++)
        {
            var item = combatCreatureListController.CombatCreatures[i];
            // Controllers whose server hp is 0 or less fade out over 1 second.
            if (item.GameData.ServerData.hp <= 0)
            {
                item.Hide(1f, 0f);
            }
        }

        var list = combatCreatureListController.Add(added, false);
        var team = list[0].GameData.Team;
        // Lays out the new enemies' team, counting only controllers whose server hp is not 0.
        combatCreatureListController.Order(CreatureControllers.Where(find => find.GameData.Team == team && find.GameData.ServerData.hp != 0).ToList(), tileManager.Tiles[LastTile], IsDungeon, tileManager.positionCurve);

        for (var i = 0; i < list.Count; i++)
        {
            var item = list[i];
            UICombat.Instance.turnQueue.AddItemToQueue(item.MetaData);
        }


        StartCoroutine(WaitForStageMovement(waitTime));
    }

    /// <summary>
    /// Adds controllers mid-stage for the listed enemy ids, lays out living enemies by local
    /// hitpoints, and refreshes the UI queue and TurnQueue. A null list is logged and ignored.
    /// </summary>
    public void AddNewControllers(List<string> creatures)
    {
        if (creatures == null)
        {
            Debug.LogError("trying to spawn creatures, but there is none");
            return;
        }

        Player pBot = null;

        Room.Current.State.players.ForEach((key, player) =>
        {
            if (player.id != GameManager.Data.profile.id)
            {
                pBot = player;
            }
        });

        var added = new List<CreatureMetadata>();

        pBot.creatures.ForEach(creature =>
        {
            if (creatures.Contains(creature.id))
            {
                var metaData = new CreatureMetadata(creature);
                var creatureData = new CreatureGameData(creature.id, TeamType.TeamB, metaData, Users[1], creature);
                Creatures.Add(creatureData);
                added.Add(metaData);
            }
        });

        var list = combatCreatureListController.Add(added, false);
        var team = list[0].GameData.Team;
        combatCreatureListController.Order(CreatureControllers.Where(find => find.GameData.Team == team && find.GameData.LocalHitpoints > 0).ToList(), tileManager.Tiles[LastTile], IsDungeon, tileManager.positionCurve);

        for (var i = 0; i < list.Count; i++)
        {
            var item = list[i];
            UICombat.Instance.turnQueue.AddItemToQueue(item.MetaData);
        }

        SetTurnQueFromServerData();
        UICombat.Instance.turnQueue.RecheckQueue();
    }

    public CombatManager() { }

    /// <summary>
    /// After the stage move, it destroys every controller object with local hitpoints at or below
    /// 0. It removes dead non-TeamA entries from both lists, while dead TeamA entries stay. It then
    /// unblocks CompareState and starts waiting for the turn queue.
    /// </summary>
    IEnumerator WaitForStageMovement(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        for (int i = 0; i < combatCreatureListController.CombatCreatures.Count; i++)
        {
            if (combatCreatureListController.CombatCreatures[i] != null)
            {
                if (combatCreatureListController.CombatCreatures[i].GameData.LocalHitpoints <= 0)
                {
                    Destroy(combatCreatureListController.CombatCreatures[i].gameObject);
                }
            }
        }

        combatCreatureListController.CombatCreatures.RemoveAll((find) =>
        {
            return find == null || find.GameData == null || (find.GameData.LocalHitpoints <= 0 && find.GameData.Team != TeamType.TeamA);
        });

        Creatures.RemoveAll((find) =>
        {
            return find.LocalHitpoints <= 0 && find.Team != TeamType.TeamA;
        });


        IsDoingAnimations = false;
        MoveToNextStageEnded?.Invoke();
        WaitForTurnQueueUpdate();
    }

    /// <summary>
    /// Copies the values of the server's turn-queue items in the dictionary's value order.
    /// </summary>
    void SetTurnQueFromServerData()
    {
        TurnQueue = Room.Current.State.turnQueue.items.Values.ToList();
    }

    /// <summary>
    /// Returns at once when this round and turn already have input open. Otherwise it syncs Round,
    /// Turn and TurnQueue and finds the acting creature: with TurnQueue ["a","b","c"] and Turn 1,
    /// creature "b" acts, and UserToAct is its owner. First throws if no local creature has that
    /// id.
    /// </summary>
    void StartUserActions()
    {
        if (Round == Room.Current.State.round && Turn == Room.Current.State.currentTurn && IsInputTime)
        {
            return;
        }

        // A new round makes every controller re-check its state before the turn opens.
        if (Round != Room.Current.State.round)
        {
            foreach (var controller in CreatureControllers)
            {
                controller.CheckState();
            }
        }

        Round = Room.Current.State.round;
        Turn = Room.Current.State.currentTurn;
        SetTurnQueFromServerData();

        var currentTurn = CurrentTurn;

        if ((Creatures == null))
        {
            Debug.LogError("creatures null!");
        }

        var actingCreature = Creatures.First((find) => find.Id == currentTurn);
        UserToAct = actingCreature.OwnerId;

        UICombat.Instance.turnQueue.RecheckQueue();


        var currentCreature = GetCreatureById(CurrentTurn);

        SetExecutor();

        // Starts a fresh decision holding only the invoker; the action and target are set later
        // through SetDecisions.
        roundInput = new ContractUserActionInput
        {
            invokerId = CurrentTurn
        };

        TurnInputStarted.Invoke(CurrentTurn);

        RoundStarted?.Invoke();
        IsInputTime = true;

        // The selection sound plays only for the local team's creatures.
        if (currentCreature.Team == TeamType.TeamA)
        {
            // player character on select sound
            var metadata = Database.Characters.GetCharacter(GetCharacterControllerById(currentCreature.Id).MetaData.BodyId);
            metadata.OnSelect?.Play();
        }

        for (var i = 0; i < combatCreatureListController.CombatCreatures.Count; i++)
        {
            var item = combatCreatureListController.CombatCreatures[i];
            // Status bars stay visible only for creatures whose local hitpoints are above 0.
            item.Statusbar.ToggleVisibility(item.GameData.LocalHitpoints > 0, true);
        }
    }

    /// <summary>
    /// Each controller compares CurrentTurn with its own creature to toggle its executor highlight.
    /// </summary>
    protected void SetExecutor()
    {
        foreach (var controller in CreatureControllers)
        {
            if (controller != null)
            {
                controller.ToggleExecutorSelection(CurrentTurn);
            }
        }
    }

    /// <summary>
    /// Fires both events before the timed coroutine, so subscribers start their animations together
    /// with its wait.
    /// </summary>
    public void InvokeAction(AttackDataLogsWrapper data)
    {
        TurnStarted?.Invoke(data);

        var action = Database.Characters.GetCombatAction(data.action);
        var actionPassData = new ActionPassData()
        {
            action = action,
            data = data
        };
        ActionInvoked?.Invoke(actionPassData);
        StartCoroutine(ExecuteAction(actionPassData));
    }

    IEnumerator ExecuteAction(ActionPassData actionPassData)
    {
        var time = actionPassData.action.TotalTime;
        // TotalTime is read as milliseconds, with a 1-second floor: 2500 waits 2.5 seconds, and
        // 400 waits 1 second.
        yield return new WaitForSeconds(Mathf.Max((time / 1000f), 1f));
        ShowRewards(actionPassData);
        yield return new WaitForSeconds(.33f);
        OnTurnEnded();
    }

    /// <summary>
    /// Acts only when the invoker is on the local user's team. Experience is added to each
    /// receiver's receivedExperience and shown as floating text on the target. Currency rewards
    /// need the "dungeon_rewards" section, add to coinsEarned without firing OnCoinsChanged, and
    /// show only for amounts above 0.
    /// </summary>
    private void ShowRewards(ActionPassData action)
    {
        if (GetCreatureById(action.data.invoker).Team == GetContextUser().TeamType)
        {
            for (var i = 0; i < action.data.items.Count; i++)
            {
                var type = action.data.items[i];
                var targetId = type.target;

                if (type.experience != null && type.experience.Count > 0)
                {
                    for (var ei = 0; ei < type.experience.Count; ei++)
                    {
                        var controller = GetCharacterControllerById(targetId);
                        var experienceReceiver = GetCharacterControllerById(type.experience[ei].id);
                        var exp = type.experience[ei].exp;


                        if (experienceReceiver != null)
                        {
                            experienceReceiver.GameData.receivedExperience += exp;
                        }

                        if (experienceReceiver != null && controller != null)
                        {
                            controller.ShowFloatingExp(exp, experienceReceiver);
                        }
                    }
                }

                if (SessionData.CanEnterSection("dungeon_rewards") && type.rewards != null &&
                    type.rewards.Count > 0)
                {
                    for (var ei = 0; ei < type.rewards.Count; ei++)
                    {
                        var controller = GetCharacterControllerById(targetId);
                        if (type.rewards[ei].Data.IsCurrency)
                        {
                            var reward = (type.rewards[ei].amount);
                            Instance.coinsEarned += (reward);
                            if (reward > 0 && controller != null)
                                controller.ShowFloatingSecodaryCurrency(reward, type.rewards[ei].Data.itemType);
                        }


                    }
                }
            }
        }
    }

    /// <summary>
    /// Assigned in Start; every static accessor below reads through it.
    /// </summary>
    public static CombatManager Instance { get; private set; }
    public static List<CombatCreatureController> CreatureControllers => Instance.combatCreatureListController.CombatCreatures;
    public static List<UserGameData> Users => Instance.users;
    public static List<UserMetadata> UserMetadatas { get; private set; }
    public static List<CreatureGameData> Creatures => Instance._creatures;



    /// <summary>
    /// Linear search by id; it returns null if no controller matches.
    /// </summary>
    public static CombatCreatureController GetCharacterControllerById(string id)
    {
        for (var i = 0; i < CreatureControllers.Count; i++)
        {
            if (CreatureControllers[i].GameData.Id == id)
            {
                return CreatureControllers[i];
            }
        }

        return null;
    }

    public bool ContextUserIsToAct => UserToAct == GetContextUser().Id;

    /// <summary>
    /// Returns null if the local profile id is not among Users.
    /// </summary>
    public static UserGameData GetContextUser()
    {
        for (var i = 0; i < Users.Count; i++)
        {
            if (Users[i].Id == GameManager.Data.profile.id)
            {
                return Users[i];
            }

        }

        return null;
    }


    /// <summary>
    /// Linear search by id; it returns null if no creature matches.
    /// </summary>
    public static CreatureGameData GetCreatureById(string id)
    {
        for (var i = 0; i < Creatures.Count; i++)
        {
            if (Creatures[i].Id == id)
            {
                return Creatures[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Returns false for an unknown id as well as for enemies.
    /// </summary>
    public static bool CreatureIsFromLocalTeam(string id)
    {
        for (var i = 0; i < Creatures.Count; i++)
        {
            if (Creatures[i].Id == id)
            {
                return Creatures[i].Team == TeamType.TeamA;
            }
        }

        return false;
    }


    /// <summary>
    /// Any effect other than "damage" or "heal" counts as a state effect, including null.
    /// </summary>
    public static bool IsStateEffect(string effect)
    {
        if (effect == "damage" || effect == "heal")
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// A value that is neither team falls through to TeamA.
    /// </summary>
    public static TeamType OppositeTeam(TeamType teamType)
    {
        switch (teamType)
        {
            case TeamType.TeamA:
                {
                    return TeamType.TeamB;
                }
            case TeamType.TeamB:
                {
                    return TeamType.TeamA;
                }
        }

        return TeamType.TeamA;
    }

    /// <summary>
    /// An abort first forces the room to leave. The window opens only if a result is stored and not
    /// yet shown, so without a result it only locks the UI.
    /// </summary>
    public void CombatEnded(bool aborted = false)
    {
        if (aborted)
        {
            Room.ForceLeave();
        }
        UICombat.Instance.UIIsLocked = true;
        GameEnded = true;
        if (victoryPopupOpened == false && SessionData.CombatFinishData != null)
        {
            victoryPopupOpened = true;
            ShowFinishWindow(SessionData.CombatFinishData, aborted);
        }
    }

    /// <summary>
    /// Stores the result for OnAnimationsDone and CombatEnded. An egg reward with an amount above 0
    /// and no abort goes to the current tile's chest. An abort opens the result popup at once, and
    /// otherwise it opens after 2 seconds.
    /// </summary>
    private void ShowFinishWindow(GameResultContract gameFinish, bool aborted = false)
    {
        SessionData.CombatFinishData = gameFinish;

        var containsEgg = false;

        for (int i = 0; i < gameFinish.rewards.Count; i++)
        {
            if (gameFinish.rewards[i].itemId == Database.Items.GetItemByType(ItemType.ZeeEgg).itemId)
            {
                if (gameFinish.rewards[i].amount > 0)
                {
                    containsEgg = true;
                }
            }
        }

        if (containsEgg && !aborted)
        {
            tileManager.GetTile(this.LastTile).OnOpenChest(gameFinish);
        }
        else if (aborted)
        {
            var data = GameManager.PopupOpen<ControllerCombatResult>();
            data.Initialize(gameFinish);
        }
        else
        {
            LeanTween.delayedCall(2f, () =>
            {
                var data = GameManager.PopupOpen<ControllerCombatResult>();
                data.Initialize(gameFinish);
            });
        }
    }


    /// <summary>
    /// Opens the result popup with the result that ShowFinishWindow stored.
    /// </summary>
    public void OnAnimationsDone()
    {
        var data = GameManager.PopupOpen<ControllerCombatResult>();
        data.Initialize(SessionData.CombatFinishData);
    }
}
