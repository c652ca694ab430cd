/*
 * Keeps the client's connection to the Colyseus lobby room and wraps the messages sent to it.
 * Connect stores one-shot success and failure callbacks, then CreateRoom joins or creates the
 * "lobby" room with the session access token. On success it subscribes to room events, closes any
 * open battle connection and hands the room to the lobby room manager. Leaving, disabling the
 * component or a server close clears the user references. Unexpected closes and room errors send
 * the UI back to the loading screen. The send methods expect Current to hold a joined room.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Colyseus.Schema;
using static ZeeverseContracts;
using Colyseus;

public class LobbyInstance : MonoBehaviour
{

    #region Getters/Setters

    [SerializeField]
    public ColyseusRoom<LobbyState> Current;

    /// <summary>
    /// Set when the first full state arrives from the server and cleared again in Leave.
    /// </summary>
    public bool FirstStateReceived;
    public bool IsConnected { get; set; }

    /// <summary>
    /// Last response saved temporary that is send after websockets connected.
    /// </summary>
    private Action<ZeeverseAPIResponse> _onLoadingErrorResponse;
    /// <summary>
    /// Invoked at most once after a successful join, then cleared.
    /// </summary>
    private Action _onLoadingSuccessResponse;

    #endregion

    #region Connection Functions
    /// <summary>
    /// Disabling the component leaves the room, so a deactivated object keeps no live connection.
    /// </summary>
    private void OnDisable()
    {
        Disconnect();
    }
    public void Disconnect()
    {
        Leave();
    }
    /// <summary>
    /// If the user had joined, their session position is copied into the profile before leaving so
    /// it survives the disconnect. Handlers are removed before Leave(true), so this deliberate
    /// leave does not trigger the popups or loading screen in CurrentOnOnLeave.
    /// </summary>
    public void Leave()
    {
        if (Current != null)
        {
            if(GameManager.LobbyRoomManager != null && GameManager.LobbyRoomManager.ContextUserHasJoined)
            {
                var own = SessionData.GetUserMetadataInformationById(GameManager.Data.profile.id);
                GameManager.Data.profile.x = (int)own.x;
                GameManager.Data.profile.y = (int)own.y;
                GameManager.Data.profile.z = (int)own.z;
            }

            if (GameManager.LobbyRoomManager != null && GameManager.LobbyRoomManager.UserReferences != null)
                GameManager.LobbyRoomManager.UserReferences.Clear();

            Current.OnError -= CurrentOnOnError;
            Current.OnLeave -= CurrentOnOnLeave;
            Current.State.OnChange -= StateOnOnChange;
            Current.Leave(true);
            Current = null;
            FirstStateReceived = false;
        }

        // Cleared even when no room existed.
        IsConnected = false;
    }

    public void Connect(Action onSuccess, Action<ZeeverseAPIResponse> onFail)
    {
        this._onLoadingErrorResponse = onFail;
        this._onLoadingSuccessResponse = onSuccess;

        this.CreateRoom();
    }

    /// <summary>
    /// Rejoins with whatever callbacks remain. Both are cleared after first use, so a rejoin after
    /// a completed Connect reports through neither.
    /// </summary>
    public void ReJoinLobby()
    {
        this.CreateRoom();
    }

    /// <summary>
    /// async void: callers return before the join finishes and learn the outcome only through the
    /// callbacks, IsConnected and the handlers.
    /// </summary>
    private async void CreateRoom()
    {
        var options = new Dictionary<string, object>
        {
            { "access_token", ZeeverseApi.SessionAccessToken }
        };

        try
        {
            Current = await GameManager.Connection._client.JoinOrCreate<LobbyState>("lobby", options);
        }
        catch(Exception e)
        {
            // The error callback is empty once an earlier failure used it, or when it was never set.
            this._onLoadingErrorResponse?.Invoke(new ZeeverseAPIResponse()
            {
                text = e.Message,
                error = e.Message
            });
            this._onLoadingErrorResponse = null;

            // Passes true so the fader view is faded back in along with the loading-screen
            // recovery.
            OnError(true);

            return;
        }

        Current.OnError += CurrentOnOnError;
        Current.OnLeave += CurrentOnOnLeave;
        Current.State.OnChange += StateOnOnChange;

        IsConnected = true;

        Current.OnStateChange += CurrentOnOnStateChange;

        _onLoadingSuccessResponse?.Invoke();
        _onLoadingSuccessResponse = null;

        // The lobby and a battle room are not kept open together: a successful lobby join forces
        // the battle connection closed.
        if (GameManager.Connection.Battle.IsConnected)
        {
            GameManager.Connection.Battle.DisconnectForced();
        }

        GameManager.LobbyRoomManager.InjectRoom(Current);
    }

    private void CurrentOnOnStateChange(LobbyState state, bool isFirstState)
    {
        if (isFirstState)
        {
            FirstStateReceived = true;
        }
    }

    /// <summary>
    /// Every state patch re-applies the server's cart position, but only while a MainManager
    /// instance exists.
    /// </summary>
    private void StateOnOnChange(List<DataChange> changes)
    {
        if (MainManager.Instance != null)
        {
            MainManager.Instance.SetCartPositionFromServer(Current.State.cartPosition, false);
        }
    }

    /// <summary>
    /// Close code 4700 (inactivity) and 4100 (another login on the account) show a session-expired
    /// popup. Any other code goes to OnError without the fader.
    /// </summary>
    private void CurrentOnOnLeave(int code)
    {
        if (GameManager.LobbyRoomManager.UserReferences != null)
            GameManager.LobbyRoomManager.UserReferences.Clear();

        if (code == 4700)
        {
            ZeeLogger.LogLobbyMessage("LEAVE: Websocket closed with code : " + code + " Disconnected due to inactivity!", false);
            GameManager.PopupOpen<ControllerSessionExpired>().Initialize("title_disconnected", "dc_due_to_inactivity_descr");

        }
        else if (code == 4100)
        {
            ZeeLogger.LogLobbyMessage("LEAVE: Websocket closed with code : " + code + " Someone else connected to this account!", false);
            GameManager.PopupOpen<ControllerSessionExpired>().Initialize("title_disconnected", "dc_due_to_device_login_descr");
        }
        else
        {
            ZeeLogger.LogLobbyMessage("LEAVE: Websocket closed with code : " + code, false);
            OnError(false);
        }
    }
    /// <summary>
    /// Does nothing without a MainManager. Otherwise it optionally fades the view in, closes all
    /// popups and forces the loading screen.
    /// </summary>
    private void OnError(bool removeFader = false)
    {
        if (MainManager.Instance != null)
        {
            if (removeFader)
            {
                Fader.Instance.FadeInView(false, 0.5f);
            }

            GameManager.PopupCloseAll();
            GameManager.Instance.ForceLoadingScreen();
        }
    }
    /// <summary>
    /// Room errors are logged and take the same recovery path as an unexpected leave.
    /// </summary>
    private void CurrentOnOnError(int code, string message)
    {
        Debug.LogError($"{code} {message}");

        OnError();
    }
    #endregion

    #region Send and Receive methods. Map these to actual websocket endpoints.
    /// <summary>
    /// Position is sent as a float contract object, while the profile and challenge messages below
    /// send JSON strings built with JsonUtility.
    /// </summary>
    public void SetPosition(Vector3 position)
    {
        Current.Send("ON_MOVE", new ZeeverseInstance.PositionContractFloats { x = position.x, y = position.y, z = position.z });
    }

    public void EnterCart()
    {
        ZeeLogger.LogLobbyMessage("OUT ON_ENTER_CART", true);

        Current.Send("ON_ENTER_CART");
    }
    
    public void LeaveCart()
    {
        ZeeLogger.LogLobbyMessage("OUT ON_LEAVE_CART", true);

        Current.Send("ON_LEAVE_CART");
    }

    public void ChallengePlayer(string playerId)
    {
        ZeeLogger.LogLobbyMessage("OUT: CHALLENGE_PLAYER   message: " + playerId, true);

        Current.Send("CHALLENGE_PLAYER", playerId);
    }

    /// <summary>
    /// The response is serialized to JSON first and sent as a string payload.
    /// </summary>
    public void RespondChallenge(string inviteId, string message)
    {
        var data = new ChallengeResponseContract
        {
            inviteId = inviteId,
            status = message
        };

        var dataJson = JsonUtility.ToJson(data);

        ZeeLogger.LogLobbyMessage("OUT RESPOND_CHALLENGE:   message: " + dataJson, true);

        Current.Send("RESPOND_CHALLENGE", dataJson);
    }

    public void SendChatMessage(string message)
    {
        ZeeLogger.LogLobbyMessage("OUT: CHAT_MESSAGE  message: " + (message), true);

        Current.Send("CHAT_MESSAGE", message);
    }

    public void ShowEmoji(string message)
    {
        ZeeLogger.LogLobbyMessage("OUT: SHOW_EMOJI  message: " + message, true);

        Current.Send("SHOW_EMOJI", message);
    }

    public void ShowAnimation(string message)
    {
        ZeeLogger.LogLobbyMessage("OUT: SHOW_ANIMATION   message: " + message, true);

        Current.Send("SHOW_ANIMATION", message);
    }

    /// <summary>
    /// Username and active creature changes share the UPDATE_PROFILE message type and differ only
    /// in the field set in the JSON.
    /// </summary>
    public void ChangeUsername(string username)
    {
        var data = new UpdateName
        {
            username = username
        };

        ZeeLogger.LogLobbyMessage("OUT: UPDATE_PROFILE   message: " + JsonUtility.ToJson(data), true);
        Current.Send("UPDATE_PROFILE", JsonUtility.ToJson(data));
    }

    public void ChangeActiveCreature(string creatureId)
    {
        var data = new UpdateLobbyCreatureId()
        {
            lobbyCreatureId = creatureId
        };

        var json = JsonUtility.ToJson(data);
        ZeeLogger.LogLobbyMessage("OUT: UPDATE_PROFILE   message: " + json, true);
        Current.Send("UPDATE_PROFILE", JsonUtility.ToJson(data));
    }

    /// <summary>
    /// This is the only send that checks IsConnected; while disconnected the team update is dropped
    /// without a message.
    /// </summary>
    public void TeamDataUpdated(string[] creatures)
    {
        if (IsConnected)
        {
            Current.Send("TEAM_DATA_UPDATED", creatures);
            ZeeLogger.LogLobbyMessage("OUT: TEAM_DATA_UPDATED", true);
        }
    }

    public void UpdateLobbyAvatar(string lobbyAvatar)
    {
        var data = new UpdateLobbyAvatar()
        {
            lobbyAvatar = lobbyAvatar
        };

        var json = JsonUtility.ToJson(data);
        ZeeLogger.LogLobbyMessage("OUT: UPDATE_PROFILE   message: " + json, true);
        Current.Send("UPDATE_LOBBY_AVATAR", JsonUtility.ToJson(data));
    }

    public void SendDevMessage(string command, string message)
    {
    }
    #endregion

    #region Debugging

    /// <summary>
    /// Debug dumps written through Debug.LogError; they need a joined room whose state has arrived.
    /// </summary>
    public void LogPlayers()
    {
        Debug.LogError("log start");
        Current.State.players.ForEach((item, player) =>
        {
            Debug.LogError($"{player.username} : {player.x} {player.y} {player.z}  {player.lobbyCreatureId}");
        });
    }

    public void LogChatItems()
    {
        Debug.LogError("total items: " + GameManager.Connection.Lobby.Current.State.chat.items.Count);
    }

    #endregion
}
