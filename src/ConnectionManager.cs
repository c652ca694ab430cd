/*
 * Connects a player in stages and then sends game actions to whichever connections are open.
 * Connect stores one success and one failure callback, resolves the server address and connects
 * Zeeverse. When that succeeds, TryToEstablishBattleRoomConenction builds a ColyseusClient and
 * tries to reconnect a battle if Battle asks for it. If no reconnect is needed, or the reconnect
 * fails, CheckForCorrectRoomToJoin resumes a saved dungeon battle or else joins the lobby. The
 * stored callbacks are cleared after they fire, so each runs at most once per Connect. Other
 * methods forward chat, profile, currency, energy and creature changes to Zeeverse, Lobby or
 * Battle.
 */
using System;
using System.Collections.Generic;
using Colyseus;
using UnityEngine;
using Random = UnityEngine.Random;

public class ConnectionManager : MonoBehaviour
{
    [field: SerializeField]
    public ZeeverseInstance Zeeverse { get; private set; }
    
    [field: SerializeField]
    public BattleInstance Battle { get; private set; }

    [field: SerializeField]
    public LobbyInstance Lobby { get; private set; }

    public ColyseusClient _client;
    public string _server { get; private set; }
    /// <summary>
    /// Counts only the Battle and Lobby rooms, so a player connected to Zeeverse alone reports
    /// false.
    /// </summary>
    public bool ConnectedToAnyRoom => Battle.IsConnected || Lobby.IsConnected;

    /// <summary>
    /// Holds the avatar from before an optimistic UpdateAvatar, so OnAvatarUpdated can restore it
    /// if the server rejects the change.
    /// </summary>
    private string exAvatar;
    
    /// <summary>
    /// Set by Connect and read later by the asynchronous callbacks. Each is set to null once it has
    /// been invoked.
    /// </summary>
    private Action _loadingCallbackSuccess;
    private Action<ZeeverseContracts.ZeeverseAPIResponse> _loadingCallbackFail;

    /// <summary>
    /// These static events are shared by every instance. Of them, only ContextUserNameChaned and
    /// OnPlayerUpdated are raised in this class, in ChangeUsername.
    /// </summary>
    public static Action<UserMetadata> OnPlayerUpdated;
    public static Action<string> ContextUserNameChaned;
    public static Action OnReachablilityGained;
    public static Action OnReachablilityLost;
    public static Action StartedToLookForDungeon;

    /// <summary>
    /// Disconnects every assigned instance whether or not it reports being connected, and drops the
    /// cached profile. CheckForCorrectRoomToJoin reads that profile, so it must be loaded again
    /// before the next Connect.
    /// </summary>
    public void Terminate()
    {
        if (Zeeverse != null)
            Zeeverse.Disconnect();

        if (Lobby != null)
            Lobby.Disconnect();

        if (Battle != null)
            Battle.Disconnect();

        GameManager.Data.profile = null;
    }

    /// <summary>
    /// Unlike Terminate, this touches only connections that report being connected and keeps
    /// GameManager.Data.profile.
    /// </summary>
    public void Disconnect()
    {
        if(Lobby.IsConnected)
            Lobby.Disconnect();
        
        if(Battle.IsConnected)
            Battle.Disconnect();

        if (Zeeverse.IsConnected)
            Zeeverse.Disconnect();
    }

    //When connecting this connection manager will first connect to zeeverse, then to a possible battle room, and worst case scenario to the lobby
    public void Connect(Action onSuccess, Action<ZeeverseContracts.ZeeverseAPIResponse> onFail)
    {
        _loadingCallbackSuccess = onSuccess;
        _loadingCallbackFail = onFail;
        // The address is resolved again on each Connect. TryToEstablishBattleRoomConenction later
        // builds the client from it.
        _server = GameManager.Instance.connectionProfile.GetGameServer(ZeeverseApi.TargetServer);

        // When Zeeverse is already connected, the callbacks are still stored but neither of them
        // is invoked.
        if (!Zeeverse.IsConnected)
            Zeeverse.Connect(SuccessCallbackFromZeeverse, FailCallbackFromZeeverse);
        else
            Debug.LogError($"Error - trying to connect but is already connected");
    }

    /// <summary>
    /// A failure at the Zeeverse stage ends the chain. Only the failure callback is cleared, and
    /// the success callback stays stored.
    /// </summary>
    private void FailCallbackFromZeeverse(ZeeverseContracts.ZeeverseAPIResponse obj)
    {
        _loadingCallbackFail?.Invoke(obj);
        _loadingCallbackFail = null;
    }

    private void SuccessCallbackFromZeeverse()
    {
        TryToEstablishBattleRoomConenction();
    }

    public void TryToEstablishBattleRoomConenction()
    {
        // Each call replaces _client with a new client for the current _server.
        _client = new ColyseusClient(_server);
        
        //Check if recconction is needed
        if (Battle.ShouldTryReconnect())
        {
            // If the reconnect fails, OnFailToLoadBattleRoom falls back to
            // CheckForCorrectRoomToJoin, so a failed reconnect still ends in a dungeon or the
            // lobby.
            Battle.Disconnect();
            Battle.ReconnectToBattleRoom(OnContinueWithBattleRoom, OnFailToLoadBattleRoom, false);
            return;
        }
        
        CheckForCorrectRoomToJoin();
    }

    private void OnContinueWithBattleRoom()
    {
        SuccessCallbackFromRoom();
    }

    /// <summary>
    /// The failure response is ignored here. Only the room fallback runs.
    /// </summary>
    private void OnFailToLoadBattleRoom(ZeeverseContracts.ZeeverseAPIResponse response)
    {
        CheckForCorrectRoomToJoin();
    }

    /// <summary>
    /// This needs GameManager.Data.profile to be non-null. Terminate clears it.
    /// </summary>
    private void CheckForCorrectRoomToJoin()
    {
        var dungeonData = GameManager.Data.profile.StartedDungeon;

        if (dungeonData != null && dungeonData.dungeonStarted)
        {
            ZeeLogger.LogEditor("Trying to connect to saved room ");
            // The saved difficultyIndex becomes bracketIndex. For example, dungeonIndex 2 with
            // difficultyIndex 1 gives a dungeon context with dungeonIndex 2 and bracketIndex 1.
            SessionData.playContext = new PlayContext()
            {
                isDungeon = true,
                dungeonIndex = dungeonData.dungeonIndex,
                bracketIndex = dungeonData.difficultyIndex
            };
            
            Battle.PlayFromLoading(SuccessCallbackFromRoom, FailCallbackFromRoom);
        }
        else
        {
            ZeeLogger.LogEditor("Trying to connect to lobby");
            Lobby.Connect(SuccessCallbackFromRoom, FailCallbackFromRoom);
        }
    }

    private void FailCallbackFromRoom(ZeeverseContracts.ZeeverseAPIResponse obj)
    {
        _loadingCallbackFail?.Invoke(obj);
        _loadingCallbackFail = null;
    }

    private void SuccessCallbackFromRoom()
    {
        _loadingCallbackSuccess?.Invoke();
        _loadingCallbackSuccess = null;
    }

    public void ReturnToLobby()
    {
        Lobby.ReJoinLobby();
    }

    /// <summary>
    /// userId is not forwarded. If both rooms are connected, the message goes to both.
    /// </summary>
    public void SendChatMessage(string userId, string message)
    {
        if (Lobby.IsConnected) 
            Lobby.SendChatMessage(message);
        
        if (Battle.IsConnected)
            Battle.SendChatMessage(message);
    } 
    
    public void SendEmoji(string message)
    {
        if (Lobby.IsConnected) 
            Lobby.ShowEmoji(message);
        
        if (Battle.IsConnected)
            Battle.ShowEmoji(message);
    } 
    
    public void SendAnimation(string message)
    {
        // Animations go only to the lobby, and Battle is never sent one.
        if (!Lobby.IsConnected) return;
        
        Lobby.ShowAnimation(message);
    }

    public void SendDevMessage(string command, string message)
    {
        if (Lobby.IsConnected)
            Lobby.SendDevMessage(command, message);

        if (Battle.IsConnected)
            Battle.SendDevMessage(command, message);
    }

    public void SendPosition(Vector3 position)
    {
        if (Lobby.IsConnected)
        {
            Lobby.SetPosition(position);
            // The cached UserMeta position is updated only while the lobby is connected, so it
            // always matches the last position sent to the lobby.
            GameManager.Data.UserMeta.x = position.x;
            GameManager.Data.UserMeta.y = position.y;
            GameManager.Data.UserMeta.z = position.z;
        } 
    }

    public void UpdateSecondaryCurrency(int amount)
    {
        Zeeverse.SendUpdateSecondaryProfile(amount);
    }

    public void UpdatePrimaryCurrency(int amount)
    {
        Zeeverse.SendUpdatePrimaryProfile(amount);
    }

    /// <summary>
    /// Updates the profile and the UI before the server answers. OnAvatarUpdated restores the old
    /// value if the request fails.
    /// </summary>
    public void UpdateAvatar(string token, string avatar, bool isMask)
    {
        exAvatar = GameManager.Data.profile.avatar;
        GameManager.Data.profile.avatar = avatar;
        UIMain.AvatarChanged?.Invoke(avatar);
        Zeeverse.SendUpdateAvatarProfile(token, avatar, isMask, OnAvatarUpdated);
        
    }

    private void OnAvatarUpdated(ZeeverseContracts.ZeeverseAPIResponse api)
    {
        // On success exAvatar keeps the old value. On failure it is restored and then cleared.
        if (!api.Success) {
            GameManager.Data.profile.avatar = exAvatar;
            UIMain.AvatarChanged?.Invoke(exAvatar);
            exAvatar = "";
        }
    }

    public void GetEnergy()
    {
        Zeeverse.GetEnergy(OnEnergyGet);
    }

    public void GetProfile(string account, Action<ZeeverseContracts.ZeeverseAPIResponse> response)
    {
        // On a cache hit, the caller gets a response built from the cached text with status
        // "Success", and Zeeverse is not called.
        if (SessionData.UserExtendedProfiles.ContainsKey(account))
        {
            var content = SessionData.UserExtendedProfiles[account];
            var res = new ZeeverseContracts.ZeeverseAPIResponse()
            {
                text = content,
                status = "Success"
            };
            response?.Invoke(res);
            return;
        }
        
        // On a miss, the caller's callback and OnProfile both go to Zeeverse. OnProfile stores a
        // successful result in SessionData, so the next call for this account is served from the
        // cache.
        var acts = new List<Action<ZeeverseContracts.ZeeverseAPIResponse>>
        {
            response,
            OnProfile
        };
        
        Zeeverse.GetProfile(account, acts);
    }

    public void UpgradeZee(string zeeId, Action<ZeeverseContracts.ZeeverseAPIResponse> response)
    {
        Zeeverse.UpgradeZee(zeeId, response);
    }

    private void OnProfile(ZeeverseContracts.ZeeverseAPIResponse api)
    {
        if (api.Success)
        {
            SessionData.UpdateExtendedProfile(JsonUtility.FromJson<ZeeverseContracts.ProfileContract>(api.text), api.text);
        }
    }

    public void GetDailyQuests(Action<ZeeverseContracts.ZeeverseAPIResponse> api)
    {
        Zeeverse.GetDailyQuests(api);
    }

    /// <summary>
    /// Shared by GetEnergy and UseEnergy. A failed response leaves the local energy unchanged.
    /// </summary>
    private void OnEnergyGet(ZeeverseContracts.ZeeverseAPIResponse api)
    {
        if (api.Success)
        {
            var wrapper = JsonUtility.FromJson<ZeeverseContracts.EnergyStructureWrapper>(api.text);
            GameManager.Data.RefreshEnergy(wrapper.item);
        }
    } 
    
    public void UseEnergy()
    {
        Zeeverse.UseEnergy(OnEnergyGet);
    }

    /// <summary>
    /// Local data and listeners change first, then Zeeverse and Lobby are told. Unlike
    /// ChangeActiveCreature, neither call here checks IsConnected.
    /// </summary>
    public void ChangeUsername(string newUsername)
    {
        GameManager.Data.profile.username = newUsername;
        GameManager.Data.UserMeta.username = newUsername;
        ContextUserNameChaned.Invoke(GameManager.Data.UserMeta.username);
        OnPlayerUpdated.Invoke(GameManager.Data.UserMeta);
        
        Zeeverse.ChangeUsername(newUsername);
        Lobby.ChangeUsername(newUsername);
    }

    public void ChangeActiveCreature(string creatureId)
    {
        if (Zeeverse.IsConnected)
            Zeeverse.ChangeActiveCreature(creatureId);
        
        if (Lobby.IsConnected)
            Lobby.ChangeActiveCreature(creatureId);
    }

    public void UpdateLobbyAvatar(string lobbyAvatar)
    {
        if(Zeeverse.IsConnected)
            Zeeverse.ChangeActiveAvatar(lobbyAvatar);
               
        if (Lobby.IsConnected)
            Lobby.UpdateLobbyAvatar(lobbyAvatar);
    }

    public void ChallengePlayer(string playerId)
    {
        Lobby.ChallengePlayer(playerId);
    }

    public void RespondToChallenge(string inviteId, bool accept)
    {
        // The bool is sent to the lobby as the string "accept" or "decline".
        Lobby.RespondChallenge(inviteId, accept ? "accept" : "decline");
    }

    public void CompleteDungeon(int bracketIndex, int dungeonIndex)
    {
        // The check keeps a dungeon that is already done from being completed again. Only local
        // data changes, and no connection is used.
        if(!GameManager.Data.DungeonIsCompleted(bracketIndex, dungeonIndex))
            GameManager.Data.CompleteDungeon(bracketIndex, dungeonIndex);
    }

    public void SendUpdateCreature(string id, int exp, int level, int evo)
    {
        Zeeverse.UpdateCreature(id, exp, level, evo);
    }
    
    public void RequestLoadMainLobby()
    {
        // The main scene is loaded first, then the lobby is rejoined, popups are closed and the
        // last combat result is cleared.
        GameManager.LoadScene("Main", null, true, 0f);
        GameManager.Connection.ReturnToLobby();
        GameManager.PopupCloseAll();
        SessionData.CombatFinishData = null;
    }
}
