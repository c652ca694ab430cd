/*
 * Runs the client side of one Colyseus battle room: joining a dungeon or duel, reconnecting with a
 * saved session, and turning server traffic into queued combat actions. PlayDungeon, PlayDuel and
 * PlayFromLoading record SessionData.playContext and call ConnectToRoom, which joins and passes
 * the room to AssignRoom. AssignRoom saves the room and session ids to PlayerPrefs, subscribes to
 * room events, runs OnSuccess and starts a ping coroutine. State changes and ATTACK_DATA or
 * GAME_RESULT messages go into PendingActions, followed by a call to
 * CombatManager.Instance.CompareState. Most unexpected room closes start a soft reconnect through
 * ReconnectToBattleRoom using the saved ids.
 */
using Colyseus;
using Colyseus.Schema;
using Facebook.Unity;
using NativeWebSocket;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static ZeeverseContracts;
using Object = UnityEngine.Object;

/// <summary>
/// A MonoBehaviour so it can run the ping coroutine and follow enable and disable. Current is
/// replaced on every join or reconnect, and the flags below describe only the latest room.
/// </summary>
public class BattleInstance : MonoBehaviour
{
    
    /// <summary>
    /// Set true in AssignRoom and false by Disconnect or DisconnectForced. IsConnected also needs
    /// _stateUpdateReceived.
    /// </summary>
    private bool _isConnected;
    /// <summary>
    /// Set by the first state change and cleared in ClearOldRoom, so each new room must deliver a
    /// state before IsConnected becomes true again.
    /// </summary>
    private bool _stateUpdateReceived;
    /// <summary>
    /// When true, OnSuccess does not load the Combat scene. PlayFromLoading and hard reconnects set
    /// it.
    /// </summary>
    private bool loadFromLoading;
    /// <summary>
    /// Written by ReconnectToBattleRoom just before AssignRoom. OnSuccess reads it once and resets
    /// it.
    /// </summary>
    private bool _softReconnect;
    
    /// <summary>
    /// Decides whether OnSuccess spends energy. Only PlayDungeon sets it true.
    /// </summary>
    private bool _isDungeon;
    private bool isFindingMatch;
    /// <summary>
    /// Extra wait passed to GameManager.LoadScene. OnSceneLoaded resets it to zero.
    /// </summary>
    private float _extraDelay;
    
    /// <summary>
    /// Holds MoveToNextStage, AttackDataLogsWrapper and GameResultContract items in arrival order.
    /// The first state of a room replaces it with an empty queue.
    /// </summary>
    public Queue<CombatManagerAction> PendingActions;
    /// <summary>
    /// Last stage seen from the server, starting at -1, so that MoveToNextStage is queued only when
    /// the stage number changes.
    /// </summary>
    private int localStage= -1;
    /// <summary>
    /// In-memory copy of the PlayerPrefs "ReconnectionData" entry. SaveRoom fills it,
    /// ShouldTryReconnect loads it, and ResetReconnectionData clears it.
    /// </summary>
    private ReconnectionContainer _reconnectionData;
    public ColyseusRoom<BattleState> Current { get; private set; }
    
    /// <summary>
    /// Returns true when connected and has received at least one valid game state
    /// </summary>
    public bool IsConnected => _isConnected && _stateUpdateReceived;
    
    /// <summary>
    /// Last measured ping in milliseconds. It is set to 9999 when a ping gets no pong within the
    /// timeout.
    /// </summary>
    public double RoundTrip;
    /// <summary>
    /// True from sending a ping until OnPong runs. The ping coroutine polls it.
    /// </summary>
    private bool _waitForPong = false;
    /// <summary>
    /// Unix millisecond timestamps of the last ping sent and pong received. Their difference gives
    /// RoundTrip.
    /// </summary>
    private double _lastPing = 0f;
    private double _lastPong = 0f;
    private Coroutine _pingCoroutine;

    /// <summary>
    /// Loading callbacks. AssignRoom clears the success one after calling it, and a failed join
    /// clears the fail one, so each fires at most once.
    /// </summary>
    private Action<ZeeverseAPIResponse> _onLoadingFailResponse;
    private Action _onLoadingSuccessResponse;
    
    
    /// <summary>
    /// Invoked once by a non-soft OnSuccess and then set to null, so subscribers must add
    /// themselves again for each match.
    /// </summary>
    public Action OnMatchFound;

    private void OnEnable()
    {
        GameManager.GameRestarted += GameRestarted;
    }

    private void OnDisable()
    {
        GameManager.GameRestarted -= GameRestarted;
        // Leaving here closes the room whenever the component is disabled or destroyed.
        Disconnect();
    }

    void GameRestarted()
    {
        isFindingMatch = false;
    }
    
    

    /// <summary>
    /// Calls ClearOldRoom before Leave, which removes the OnLeave handler first. Otherwise
    /// CurrentRoomOnOnLeave would treat this deliberate leave as a drop and start a reconnect.
    /// </summary>
    public void Disconnect()
    {
        if (Current != null)
        {
            ZeeLogger.LogEditor($"Performed Current.Leave for battle room!", true);
            ClearOldRoom();
            Current.Leave(clean:false);
            Current = null;
            _isConnected = false;
        }

        if (_pingCoroutine != null) StopCoroutine(_pingCoroutine);
    }
    
    /// <summary>
    /// Same as Disconnect except that Leave is called with clean set to true.
    /// </summary>
    public void DisconnectForced()
    {
        if (Current != null)
        {
            ZeeLogger.LogEditor($"Performed Current.Leave for battle room!", true);
            ClearOldRoom();
            Current.Leave(clean:true);
            Current = null;
            _isConnected = false;
        }
    }
    
    /// <summary>
    /// Detaches the error, leave and state handlers and stops pinging. Every join and reconnect
    /// calls it so that events from an old room do not reach this instance.
    /// </summary>
    private void ClearOldRoom()
    {
        _stateUpdateReceived = false;
        if (Current!=null)
        {
            
            Current.OnError -= CurrentRoomOnOnError;
            Current.OnLeave -= CurrentRoomOnOnLeave;
            Current.OnStateChange -= CurrentRoomOnOnStateChange;
            
            
        }

        if (_pingCoroutine != null) StopCoroutine(_pingCoroutine);
        
    }
    

    /// <summary>
    /// Has none of the guards of PlayDungeon or PlayDuel. It joins with whatever
    /// SessionData.playContext already holds, and loadFromLoading keeps OnSuccess from loading the
    /// scene.
    /// </summary>
    public void PlayFromLoading(Action onSuccess, Action<ZeeverseAPIResponse> onFail)
    {
        _onLoadingFailResponse = onFail;
        _onLoadingSuccessResponse = onSuccess;
        loadFromLoading = true;
        ConnectToRoom();
    }

    public void PlayDungeon(int bracket, int dungeon, float extraDelay = 0f, Action onSuccess = null, Action<ZeeverseAPIResponse> onFail = null)
    {
        
        loadFromLoading = false;
        
        // Only one matchmaking attempt runs at a time. isFindingMatch goes back to false in
        // OnSuccess, OnMatchmakingFail, a failed join or GameRestarted.
        if (isFindingMatch)
        {
            GameManager.AddSystemMessage(GameManager.Localization.GetLocalizedValue("already_looking_for_match"), SystemMessages.MessageType.warning);
            return;
        }

        // Refuses to start while a battle connection already reports a room with a received state.
        if (GameManager.Connection.Battle.IsConnected)
        {
            GameManager.AddSystemMessage(GameManager.Localization.GetLocalizedValue("already_looking_for_match"), SystemMessages.MessageType.warning);
            return;
        }
        // Without the main service connection there is no session token to send, so the attempt is
        // reported as a matchmaking failure.
        if (!GameManager.Connection.Zeeverse.IsConnected)
        {
            OnMatchmakingFail();
            return;
        }
           
        
        isFindingMatch = true;
        _isDungeon = true;
        // ConnectToRoom reads this context to choose the join method, and SaveRoom stores it so a
        // reconnect can restore it.
        SessionData.playContext = new PlayContext()
        {
            isDungeon = true,
            bracketIndex = bracket,
            dungeonIndex = dungeon
        };
        _extraDelay = extraDelay;
        
        
        _onLoadingFailResponse = onFail;
        _onLoadingSuccessResponse = onSuccess;
        ConnectToRoom();
    }

    /// <summary>
    /// Joins an existing duel room by id. The loading callbacks are cleared so ones left over from
    /// an earlier dungeon request cannot fire for this duel.
    /// </summary>
    public void PlayDuel(string roomId)
    {
        loadFromLoading = false;
        
        if (isFindingMatch)
        {
            GameManager.AddSystemMessage(GameManager.Localization.GetLocalizedValue("already_looking_for_match"), SystemMessages.MessageType.warning);
            return;
        }

        if (GameManager.Connection.Battle.IsConnected)
        {
            GameManager.AddSystemMessage(GameManager.Localization.GetLocalizedValue("already_looking_for_match"), SystemMessages.MessageType.warning);
            return;
        }
        
        if (!GameManager.Connection.Zeeverse.IsConnected)
        {
            OnMatchmakingFail();
            return;
        }

        _isDungeon = false;
        isFindingMatch = true;
        
        _onLoadingFailResponse = null;
        _onLoadingSuccessResponse = null;
        
        SessionData.playContext = new PlayContext()
        {
            isDungeon = false,
            roomId = roomId
        };
        _extraDelay = 0f;
        ConnectToRoom();

    }
    
    
    
    /// <summary>
    /// Async void, so callers cannot await it. Every join exception is caught here and reported
    /// through the loading fail callback.
    /// </summary>
    private async void ConnectToRoom()
    {
        ClearOldRoom();
        Dictionary<string, object> options = new Dictionary<string, object>();

        
        bool isDungeon = SessionData.playContext.isDungeon;
        // For a dungeon this string is the room name used by JoinOrCreate. For a duel it is the
        // concrete room id used by JoinById.
        string roomId = isDungeon ? "battle_dungeon" : SessionData.playContext.roomId;

        // Dungeon joins send the bracket and dungeon indexes with autoBattle false. Duel joins
        // send only the token.
        if (isDungeon)
        {
            options.Add("access_token", ZeeverseApi.SessionAccessToken);
            options.Add("bracketIndex", SessionData.playContext.bracketIndex);
            options.Add("dungeonIndex", SessionData.playContext.dungeonIndex);
            options.Add("autoBattle", false);
        }
        else
        {
            options.Add("access_token", ZeeverseApi.SessionAccessToken);
        }

        try
        {
            if (isDungeon)
            {
                ZeeLogger.LogEditor($"Trying to join or create a room battle_dungeon", true);
                Current = await GameManager.Connection._client.JoinOrCreate<BattleState>(roomId, options);
            }
            else
            {
                ZeeLogger.LogEditor($"Trying to JoinById to room :{roomId} using access_token", true);
                Current = await GameManager.Connection._client.JoinById<BattleState>(roomId, options);
            }
        }
        catch (Exception e)
        {
            isFindingMatch = false;
            _onLoadingFailResponse?.Invoke(new ZeeverseAPIResponse()
            {
                text = e.Message,
                error = e.Message
            });
            // The fail callback is cleared so it runs once; matchmaking is free for another try.
            _onLoadingFailResponse = null;
            
            ZeeLogger.LogEditor($"Exception thorwn: {e}", true);
            
            return;
        }
        
        
        // Reached only after a successful join, when Current holds the new room.
        AssignRoom();
    }

    /// <summary>
    /// Clears both the stored copy and the in-memory copy, so ShouldTryReconnect stops offering
    /// this session.
    /// </summary>
    private void ResetReconnectionData()
    {
        PlayerPrefs.SetString("ReconnectionData", "");
        PlayerPrefs.Save();
        
        _reconnectionData = null;
    }

    /// <summary>
    /// soft keeps loadFromLoading false, and OnSuccess then returns early without scene or energy
    /// work. A hard reconnect sets loadFromLoading so OnSuccess skips the scene load. With no saved
    /// data it returns without calling either callback.
    /// </summary>
    public async void ReconnectToBattleRoom(Action onSuccess, Action<ZeeverseAPIResponse> onFail, bool soft)
    {
      

       
        ClearOldRoom();
        if (soft)
        {
            loadFromLoading = false;
        }
        else
        {
            loadFromLoading = true;
        }
        
        
        
        if (_reconnectionData == null)
        {
            return;
        }
        // Restores the saved context before reconnecting, so that SaveRoom inside AssignRoom
        // writes the same context back.
        SessionData.playContext = _reconnectionData.playContext;
        string roomId = _reconnectionData.roomId;
        string sessionId = _reconnectionData.sessionId;
        try
        {
            
            ZeeLogger.LogEditor($"Trying to reconnect to: {roomId} with session {sessionId}", true);
            // Colyseus reconnects to the room id using the session id saved by SaveRoom.
            Current = await GameManager.Connection._client.Reconnect<BattleState>(roomId, sessionId);
            
        }
        catch (Exception e)
        {
            ZeeLogger.LogEditor($"Exception thrown: {e}   room:{roomId}", true);
            
            // A failed reconnect discards the saved session, so later checks do not retry it.
            ResetReconnectionData();
            onFail?.Invoke(new ZeeverseAPIResponse()
            {
                text = e.Message,
                error = e.Message
            });
            return;
        }

        ZeeLogger.LogEditor($"Reconnection successful:  {roomId}", true);
        // onSuccess runs before AssignRoom. Current is already the new room, but its handlers are
        // not attached yet.
        onSuccess?.Invoke();
        
        // Must be set before AssignRoom, because AssignRoom calls OnSuccess, which reads and
        // clears this flag.
        _softReconnect = soft;
        AssignRoom();
        
        
        
        
        SessionData.playContext = _reconnectionData.playContext;

    }
    
    
    
    
    /// <summary>
    /// Called after each successful join or reconnect. SaveRoom runs first so reconnection data
    /// exists before any leave event can arrive.
    /// </summary>
    private void AssignRoom()
    {
        SaveRoom();
        
                
        Current.OnError += CurrentRoomOnOnError;
        Current.OnLeave += CurrentRoomOnOnLeave;
        Current.OnStateChange += CurrentRoomOnOnStateChange;
        
        _isConnected = true;
        
        // The success callback fires once and is cleared, so a later soft reconnect does not
        // repeat it.
        _onLoadingSuccessResponse?.Invoke();
        _onLoadingSuccessResponse = null;
        
        OnSuccess();
        
        // Leaves the lobby room so the player stays in only the battle room.
        if (GameManager.Connection.Lobby.IsConnected)
        {
            GameManager.Connection.Lobby.Leave(); 
        }
        
        // Passes the room in directly so the coroutine keeps pinging that room instance.
        _pingCoroutine = StartCoroutine(RunPingRoutine(Current));
        // Pong is bound to numeric message type 0, as the ZeePong summary describes, not to a
        // string name.
        Current.OnMessage<ZeePong>((byte)0, OnPong);
        
        Current.OnMessage<AttackDataLogsWrapper>("ATTACK_DATA", OnReceivedAttackData);
        Current.OnMessage<GameStartedContract>("GAME_STARTED", OnGameStarted);
        Current.OnMessage<GameResultContract>("GAME_RESULT", OnReceiveGameFinishData);

        Current.OnMessage<LobbyRoomManager.ValueContract>("SHOW_EMOJI", OnShowEmoji);
        // Subscribes to additions in the state's chat collection, not to a room message.
        Current.State.chat.OnAdd+= ChatOnOnAdd;

        
    }

    
    public void SendDevMessage(string command, string message)
    {
       
    }


    /// <summary>
    /// Shows the localized error and frees the matchmaking guard so the player can try again.
    /// </summary>
    private void OnMatchmakingFail()
    {
        string error = GameManager.Localization.GetLocalizedValue("cant_find_match");
        OnFail(new ZeeverseAPIResponse() { text = error});
        
        GameManager.AddSystemMessage(GameManager.Localization.GetLocalizedValue("cant_find_match"), SystemMessages.MessageType.error);


        isFindingMatch = false;
        
    }


    private void OnSuccess()
    {
        // A soft reconnect keeps the scene, the music and the energy already spent.
        bool soft = _softReconnect;
        _softReconnect = false;
        if (soft)
        {
            isFindingMatch = false;
            return;
        }
        // Energy is spent only for dungeons and only on a new match, because soft reconnects
        // returned earlier.
        if (_isDungeon)
        {
            GameManager.Data.UseEnergy();
        }
        OnMatchFound?.Invoke();
        OnMatchFound = null;

        
        
        // Disconnects the lobby connection once a match starts.
        GameManager.Connection.Lobby.Disconnect();
        
        
        // Passing null with false stops the current music and ambience before combat.
        GameManager.Audio.PlayBackgroundMusic((AudioData)null, false);
        GameManager.Audio.PlayAmbience(null, false);
        
        if (!loadFromLoading)
        {
            // The Combat scene loads after _extraDelay. OnSceneLoaded then resets the delay.
            GameManager.LoadScene("Combat", OnSceneLoaded, true, _extraDelay);
        }

        isFindingMatch = false;

    }

    private void OnFail(ZeeverseAPIResponse response)
    {
    }

    /// <summary>
    /// Resets the delay so the next scene load does not inherit it.
    /// </summary>
    void OnSceneLoaded()
    {
        _extraDelay = 0;
    }

    /// <summary>
    /// Called everytime a state is updated
    /// - The first state resets the pending actions
    /// - Later states queue stage changes and trigger a state comparison
    /// </summary>
    /// <param name="state">The state</param>
    /// <param name="isfirststate">Whether or not this is the first state we get</param>
    private void CurrentRoomOnOnStateChange(BattleState state, bool isfirststate)
    {
        // Set before the check below, so the first state after AssignRoom is what makes
        // IsConnected true.
        _stateUpdateReceived = true;
        
        if (!IsConnected)
        {
            return;
        }

        
        if (isfirststate)
        {
            ////Clear combat actions
            PendingActions = new Queue<CombatManagerAction>();
            // Seeding localStage from the first state keeps its stage from queueing a
            // MoveToNextStage.
            localStage = state.stage;
        }

        else
        {
            // Later states are handled only while a CombatManager exists and the game is not
            // "GameFinished". For example, localStage 2 and state.stage 3 queue MoveToNextStage
            // with stage 3. A later state that is still stage 3 queues nothing but still calls
            // CompareState.
            if (CombatManager.Instance != null && state.gameState != "GameFinished"
                )
            {
                if (localStage != state.stage)
                {
                    
                    PendingActions.Enqueue(new MoveToNextStage()
                    {
                        stage = state.stage
                    });
                    localStage = state.stage;
                }
                CombatManager.Instance.CompareState();
            }
        }
    }

    private void OnGameStarted(GameStartedContract obj)
    {
        ZeeLogger.LogCombatMessage($"IN GAME_STARTED", true);

        // Forwards straight to the combat manager without queueing, unlike attack data and
        // results.
        CombatManager.Instance.OnGameStarted(obj);
    }

    /// <summary>
    /// Queues the result behind earlier actions so it is handled after them. Reconnection data is
    /// cleared because a finished game has nothing to rejoin.
    /// </summary>
    public void OnReceiveGameFinishData(GameResultContract gameFinish)
    {
        string json = JsonUtility.ToJson(gameFinish);
        ZeeLogger.LogCombatMessage($"IN GAME_RESULT : {json}", true);
        
        
        PendingActions.Enqueue(gameFinish);
        if (CombatManager.Instance != null)
        {
            CombatManager.Instance.CompareState();
        }
        ResetReconnectionData();
        UICombat.OnDebugGameFinishReceived?.Invoke();
    }

    private void OnReceivedAttackData(AttackDataLogsWrapper obj)
    {
        // Queued only; a later state change or result triggers CompareState.
        PendingActions.Enqueue(obj);
    }

    private void CurrentRoomOnOnLeave(int code)
    {

        // Pinging stops first, since the room is gone whatever the close code.
        if (_pingCoroutine != null) StopCoroutine(_pingCoroutine);

        // Close codes 4700 (inactivity) and 4100 (another login on the account) end the session
        // with a popup and no reconnect attempt.
        if (code == 4700)
        {
            ZeeLogger.LogCombatMessage(
                "LEAVE: Websocket closed with code : " + code + " Disconnected due to inactivity!", false);
            GameManager.PopupOpen<ControllerSessionExpired>().Initialize("title_disconnected", "dc_due_to_inactivity_descr");
            return;
        } 
        
        if (code == 4100)
        {
            ZeeLogger.LogCombatMessage(
                "LEAVE: Websocket closed with code : " + code + " Someone else connected to this account!", false);
            GameManager.PopupOpen<ControllerSessionExpired>().Initialize("title_disconnected", "dc_due_to_device_login_descr");
            return;
        }
        
        
       

        ZeeLogger.LogCombatMessage("LEAVE: Websocket closed with code : " + code, false);
        // Any other close code starts a soft reconnect with the saved session. If it fails,
        // OnReconnectFail ends the connection and forces the loading screen.
        ReconnectToBattleRoom(OnReconnectSuccess, OnReconnectFail, true);
        
        

      
    }

    /// <summary>
    /// Ends all connections and shows the loading screen.
    /// </summary>
    private void OnReconnectFail(ZeeverseAPIResponse obj)
    {
        ZeeLogger.LogEditor("Reconnection failed. Forcing loading screen", true);
        GameManager.Connection.Terminate();
        GameManager.Instance.ForceLoadingScreen();
    }

    /// <summary>
    /// Asks the combat manager to resync from this instance's room and reports that the connection
    /// is back.
    /// </summary>
    private void OnReconnectSuccess()
    {
        ZeeLogger.LogEditor("Reconnection successful", true);
        CombatManager.Instance.FullStateSync(this);
        ConnectionManager.OnReachablilityGained?.Invoke();
    }

    /// <summary>
    /// Ends all connections and forces the loading screen, like OnReconnectFail but without
    /// logging.
    /// </summary>
    void CallbackNegative()
    {
        GameManager.Connection.Terminate();
        GameManager.Instance.ForceLoadingScreen();
    }

    
    /// <summary>
    /// Logs round, stage, turn, game state and player count, or which of Current and its State is
    /// null.
    /// </summary>
    public void LogState()
    {
        if (Current != null && Current.State != null)
        {
            ZeeLogger.LogCombatMessage($"STATE updated: r: {Current.State.round}  s: {Current.State.stage} t: {Current.State.currentTurn} s: {Current.State.gameState} players: {Current.State.players.Count}", true);
        }
        else
        {
            if (Current == null)
            {
                ZeeLogger.LogEditor("Current is null", true);
            }

            if (Current != null && Current.State == null)
            {
                ZeeLogger.LogEditor("Current state is null", true);
            }
        }
    }

    
    
    
    private void CurrentRoomOnOnError(int code, string message)
    {
        // The code is turned into a WebSocketCloseCode only for the log line; no recovery is
        // started here.
        WebSocketCloseCode closeCode = NativeWebSocket.WebSocketHelpers.ParseCloseCodeEnum(code);
        ZeeLogger.LogCombatMessage($"ERROR: {code} | {message} | WebSocketCloseCode: {closeCode}", false);
    }



    public void SetReady()
    {
        // Goes through Send, which does nothing when no room is connected.
        Send("IS_READY", "");
    }

    public void DoneAnimations()
    {
    }

    public void StageMovementDone()
    {
    }
    public void ToggleAutoplay()
    {
        Send("TOGGLE_AUTOPLAY", "");
    }
    
    /// <summary>
    /// The contract is sent as a JsonUtility string under PERFORM_ATTACK.
    /// </summary>
    public void LockIn(ContractLockIn contract)
    {
        string json = JsonUtility.ToJson(contract);
        Send("PERFORM_ATTACK", json);
        
    }

    public void ForceLeave()
    {
        Send("FORCE_LEAVE", "");
    }
    /// <summary>
    /// Stores the room id, session id, profile id and play context in PlayerPrefs and in memory.
    /// The profile id lets ShouldTryReconnect reject data saved by a different account.
    /// </summary>
    private void SaveRoom()
    {
        ReconnectionContainer rc = new ReconnectionContainer()
        {
            roomId = Current.Id,
            sessionId = Current.SessionId,
            userId = GameManager.Data.profile.id,
            playContext = SessionData.playContext
           
        };
        ZeeLogger.LogEditor("Room saved: " + Current.Id +  "  session: " + Current.SessionId, true);
        string json = JsonUtility.ToJson(rc);
        PlayerPrefs.SetString("ReconnectionData", json);
        PlayerPrefs.Save();
        _reconnectionData = rc;
    }

    /// <summary>
    /// Checks the in-memory copy first and falls back to PlayerPrefs. If the stored profile id does
    /// not match the current profile, the data is cleared and false is returned.
    /// </summary>
    public bool ShouldTryReconnect()
    {
        if (_reconnectionData!=null && !string.IsNullOrEmpty(_reconnectionData.roomId))
        {
            return true;
        }
        
        string data = PlayerPrefs.GetString("ReconnectionData", string.Empty);
        _reconnectionData = JsonUtility.FromJson<ReconnectionContainer>(data);
        
        if (_reconnectionData == null)
        {
            return false;
        }

        
        if (GameManager.Data.profile.id != _reconnectionData.userId)
        {
            ResetReconnectionData();
            return false;
        }
        
        return true;
        

    }
    
    
    
     public void ShowEmoji(string message)
    {
        ZeeLogger.LogCombatMessage($"OUT: SHOW_EMOJI  message: {message}", true);
        // Unlike Send, this calls Current directly and sends the raw string rather than JSON.
        Current.Send("SHOW_EMOJI", message);
    }
    public void SendChatMessage(string message)
    {
        ZeeLogger.LogCombatMessage($"OUT: CHAT_MESSAGE  message: {message}", true);
        Current.Send("CHAT_MESSAGE", message);
    }

    public void StakeAmount(int amount)
    {
        // The stake is sent as an integer payload, not as a string.
        Current.Send("STAKE_AMOUNT", amount);
    }

    public void LockInStake()
    {
        // Sent with no payload.
        Current.Send("STAKE_LOCK_IN");
    }
    
    
    
    //Internal Communication
    void Send(string name, string json)
    {
        // With no room the message is dropped silently, and it is logged only after being sent.
        if (Current != null)
        {
            Current.Send(name, json);
            ZeeLogger.LogCombatMessage($"OUT {name} | {json}", true);

        }
    }
    
    
    /// <summary>
    /// Static, so listeners can subscribe without a reference to this instance. It receives the
    /// sender id and emoji value of each SHOW_EMOJI message.
    /// </summary>
    public static LobbyRoomManager.WorldAction NewEmojiMessage;
    public void OnShowEmoji(LobbyRoomManager.ValueContract value)
    {
        string json = JsonUtility.ToJson(value);
        ZeeLogger.LogCombatMessage($"IN SHOW_EMOJI: {json}", true);
        NewEmojiMessage?.Invoke(value.id, value.value);
    }

    /// <summary>
    /// Static event that receives every chat entry added to the room state. The second argument is
    /// always false here.
    /// </summary>
    public static LobbyRoomManager.ChatAction NewChatMessage;
    private void ChatOnOnAdd(int key, ChatMessage data)
    {
        string json = JsonUtility.ToJson(data);
        ZeeLogger.LogCombatMessage($"IN CHAT OnAdd:  {json}", true);
        
        IncomingChatMessageWrapper wrapper = null;

        // An entry without a player id is treated as a system message with no sender metadata.
        if (string.IsNullOrEmpty(data.playerId))
        {
            wrapper = new IncomingChatMessageWrapper()
            {
                message = data.message,
                isSystemMessage = true,

            };
        }
        else
        {
            //double check the player id, if it doesn't match one in a team it will be null, anyhow we can jsut add the name I think
            //then the other alt user ids can be assigned here
            UserMetadata metadata = SessionData.GetUserMetadataInformationById(data.playerId);

            // Keeps the server's sender name and id next to the looked-up metadata, so the sender
            // stays identifiable even without a metadata match.
            wrapper = new IncomingChatMessageWrapper()
            {
                message = data.message,
                isSystemMessage = false,
                sender = metadata,
                originalSenderName = data.meta.name,
                originalSenderId = data.playerId
            };
        }
        NewChatMessage?.Invoke(wrapper, false);
    }


    /// <summary>
    /// Records when the pong arrived and ends the wait in RunPingRoutine.
    /// </summary>
    void OnPong(ZeePong pong)
    {
        _waitForPong = false;
        _lastPong = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }



    /// <summary>
    /// Pings the given room, waits up to five seconds for a pong, records RoundTrip and pauses 0.5
    /// seconds before the next ping. currentRoom is never reassigned, so the loop ends only through
    /// StopCoroutine.
    /// </summary>
    IEnumerator RunPingRoutine(object roomToPing)
    {
       

        ColyseusRoom<BattleState> currentRoom = (ColyseusRoom<BattleState>) roomToPing;

        while(currentRoom != null)
        {
            _waitForPong = true;
            DateTime pingStart = DateTime.UtcNow;

            _lastPing = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            currentRoom.Send("ping");

            //give server 5 seconds to respond
            while (currentRoom!=null && _waitForPong && DateTime.UtcNow.Subtract(pingStart).Seconds < 5f)
            {
                yield return new WaitForSeconds(0.2f);
            }

            if (_waitForPong)
            {
                //didn't receive pong
                RoundTrip = 9999d;

                // Raises the reachability-lost event but keeps pinging the same room.
                ConnectionManager.OnReachablilityLost?.Invoke();
                ZeeLogger.LogCombatMessage("Ping timeout. Looking for reconnect", true);
            }
            else
            {
                // Example: a ping at 1000 ms and a pong at 1085 ms give a RoundTrip of 85. A
                // result of zero or less leaves the previous value.
                double newRT = _lastPong - _lastPing;

                if (newRT > 0)
                {
                    RoundTrip = newRT;
                }
            }
                

            yield return new WaitForSeconds(0.5f);
        }
    }

    
    
}

/// <summary>
/// Written to PlayerPrefs as JsonUtility JSON by SaveRoom and read back by ShouldTryReconnect.
/// </summary>
[Serializable]
public class ReconnectionContainer
{
    public string roomId;
    public string userId;
    public string sessionId;
    public PlayContext playContext;
}


/// <summary>
/// Dungeons use isDungeon with the bracket and dungeon indexes. Duels use roomId with isDungeon
/// false.
/// </summary>
[Serializable]
public class PlayContext
{
    public bool isDungeon;
    public int bracketIndex;
    public int dungeonIndex;
    public string roomId;
}


/// <summary>
/// Used to decode Pong response and stop server from pinging every 2sec
/// This is why op code is populated with 0 since messages should start form 1 for Art Gameserver
/// </summary>
[Serializable]
public class ZeePong
{

}



[Serializable]
public class CombatRoomWrapper
{
}

[Serializable]
public class GameStartedContract
{
    public override string ToString()
    {
        return "GAME_STARTED: ";
    }
}
/// <summary>
/// Derives from CombatManagerAction so it can go into PendingActions behind attack data.
/// </summary>
[Serializable]
public class GameResultContract : CombatManagerAction
{

    public bool didWin;
    public bool gameAborted;
    public List<GameResultCreature> creatures;
    public List<Item> rewards;

}

[Serializable]
public class GameResultCreature
{
    public string id;
    public int expGained;

    public int experience;
    public int level;
    public int evolution;

   
}

[Serializable]
public class TurnData
{
    public string effectId;
    public string target;
    public int hpLeft;
    public bool critical;
    public int value;
    public bool blocked;
    public bool dodge;
    public bool kill;
    public bool strong;
    public bool weak;
    public List <TurnExpData> experience ;
    public List<Item> rewards;
    public List<string> spawnedCreatures;
}

[Serializable]
public class QuickGameModeMetadata
{
    public bool isDungeon;
    public int bracket;
    public int dungeon;
}


[Serializable]
public class ActionPassData
{
    public CombatAction action;
    public AttackDataLogsWrapper data;
}


[Serializable]
public class TurnExpData
{
    public string id;
    public int exp;
}

[Serializable]
public class TurnRewardsData
{
    public string id;
    public int exp;
}

/// <summary>
/// Shared base type for all items in PendingActions.
/// </summary>
public class CombatManagerAction 
{
   
}

[Serializable]
public class MoveToNextStage : CombatManagerAction
{
    public int stage;
}

[Serializable]
public class AttackDataLogsWrapper: CombatManagerAction
{
    public string invoker;
    public string action;
    public List<TurnData> items;

    /// <summary>
    /// Returns the target of the first log item, or an empty string when items is null or empty.
    /// </summary>
    public string GetTargetId()
    {
        if (items == null)
        {
            return "";
        }

        if (items.Count < 1)
        {
            return "";
        }

        return items[0].target;
    } 
    
    public override string ToString()
    {
        return $"ATTACK_DATA: {invoker} | {action}  | items: {items.Count}  ";
    }
    
    /// <summary>
    /// Returns the first item whose target matches, or null when none does.
    /// </summary>
    public TurnData GetLogDataItemByTargetId(string id)
    {
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].target == id)
            {
                return items[i];
            }
        }

        return null;
    }
    
    /// <summary>
    /// Both the target and the effectId must match. Returns the first such item, or null.
    /// </summary>
    public TurnData GetLogDataItemByTargetIdAndType(string id, string effectType)
    {
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].target == id && items[i].effectId == effectType)
            {
                return items[i];
            }
        }

        return null;
    }
    
}

public class ContractLockIn
{
    public string type;
    public string targetId;

}

[Serializable]
public class ContractUserActionInput
{
    public string invokerId;
    public string actionId;
    public string targetId;
    public bool isLockedIn;
}
///<summary>HP bar value stores Creature Hitpoints in high resolution
///HPbarValue is updated only at the end of events and not with every single tick of difference.
///PlayEntities stores Hitpoints as a requier byte = int8 </summary>
[Serializable]
public class CreatureGameData
{
    [SerializeField] private string _id;
    private int _LocalHitpoints = 0;//this is updated according to resource differene between current and previous state in combat room.
    [SerializeField] TeamType _team;
    private CreatureMetadata _metadata; //create metadata instance
    private UserGameData _owner;
    public int receivedExperience;

    public int LocalHitpoints {
        get
        {
            return _LocalHitpoints;
        }
        set
        {
            _LocalHitpoints = value;
        }
    } 
    /// <summary>
    /// Zero or less counts as dead. For example, 0 hit points makes IsAlive false.
    /// </summary>
    public bool IsAlive => LocalHitpoints > 0;
    [field: SerializeField] int MaxHitpoints { get; set; }
    public string OwnerId => _owner.Id;
    public string Id => _id;
    public TeamType Team => _team;
    public UserGameData Owner => _owner;
    /// <summary>
    /// ServerData.turnCost is cast to int, which drops any fraction.
    /// </summary>
    public int turnsAmount => (int)ServerData.turnCost;
    public bool IsBoss => _metadata.IsBoss;
    public CreatureMetadata Metadata => _metadata;
    public Creature ServerData { get; set; } //add a reference to the ServerData creature as we can get experience and other information that is not stored in this class
    public bool IsTaunted { get; set; }
    public bool IsStunned { get; set; }



    /// <summary>
    /// Takes both maximum and local hit points from the server creature. When there is no server
    /// creature, both are 1.
    /// </summary>
    public CreatureGameData (string id, TeamType team, CreatureMetadata meta, UserGameData ownerData, Creature serverData)
    {
        ServerData = serverData;
        _owner = ownerData;
        _metadata = meta;
        _id = id;
        //fall back to 1 hitpoint when there is no server data
        if (serverData == null)
        {
            
            MaxHitpoints = 1;
            LocalHitpoints = 1;
        }
        else
        {
            // The server hp value is cast to int, so any fraction is dropped.
            MaxHitpoints = (int)serverData.hp;
            LocalHitpoints = (int)serverData.hp;
        }
        _team = team;
    }
}
