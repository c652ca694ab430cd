/*
 * Tracks the players in the networked lobby room and their spawned world creatures, keyed by
 * player id. InjectRoom subscribes to the room's player and chat collections and to server
 * messages for animations, emojis and duel challenges. From then on, the callbacks keep
 * UserReferences and session metadata in sync and raise the static events that other code listens
 * to. A creature is spawned when a player joins while the lobby scene is active, or later by
 * OnSceneReady for entries that still lack a controller. Update drives each spawned controller and
 * its navigation every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class LobbyRoomManager : MonoBehaviour
{
    public WorldCreatureController ControllerPrefab;

    /// <summary>
    /// One entry per player id. The controller stays null until that player's creature is spawned.
    /// </summary>
    public Dictionary<string, LobbyUserReferences> UserReferences = new Dictionary<string, LobbyUserReferences>();

    private Colyseus.ColyseusRoom<LobbyState> _lobbyRoom;

    public delegate void ChatAction(IncomingChatMessageWrapper data, bool fromHistory = false);

    public delegate void ChatRoomAction(UserMetadata owner);

    public delegate void WorldAction(string user, string action);

    /// <summary>
    /// Challenges holds invites received from other players. OutgoingChallenges holds ids of
    /// players this client challenged and is still waiting on. Both stay null until InjectRoom
    /// runs.
    /// </summary>
    public Queue<ChallengeContract> Challenges;
    public List<string> OutgoingChallenges;

    public static ChatAction NewChatMessage;
    public static WorldAction NewEmojiMessage;
    public static ChatRoomAction JoinedWorldChatRoom;
    public static ChatRoomAction LeftWorldChatRoom;

    /// <summary>
    /// True only once the local player's entry exists and its creature is spawned. MainManager
    /// waits on this before fading the lobby in.
    /// </summary>
    public bool ContextUserHasJoined =>
        UserReferences.ContainsKey(GameManager.Data.profile.id) &&
        UserReferences[GameManager.Data.profile.id].controller != null;

    /// <summary>
    /// Indexes directly, so it throws if the local player has no entry yet. Check
    /// ContextUserHasJoined first.
    /// </summary>
    public LobbyUserReferences ContextUser => UserReferences[GameManager.Data.profile.id];

    public static System.Action<ChallengeContract> DuelInvite, DuelInviteSent;
    public static System.Action<ChallengeResponseContract> DuelResponse;

    public void LogContextUser()
    {
        Debug.LogError($"ContextUserHasJoined: {ContextUserHasJoined}");
        Debug.LogError("profile key: " + GameManager.Data.profile.id);
        Debug.LogError("has key? : " + UserReferences.ContainsKey(GameManager.Data.profile.id));
        Debug.LogError("has controler: " + (UserReferences[GameManager.Data.profile.id].controller != null));
    }

    private void Awake()
    {
        UserReferences = new Dictionary<string, LobbyUserReferences>();
    }

    private void Update()
    {
        // Entries without a spawned controller are skipped. The creature's own update runs before
        // its navigation update.
        foreach (var entry in UserReferences)
        {
            if (entry.Value != null)
            {
                var lobbyUser = entry.Value;
                if (lobbyUser.controller != null)
                {
                    var c = lobbyUser.controller;
                    c.OnUpdate();
                    c.navMeshBehaviour.OnUpdate();
                }
            }
        }
    }

    /// <summary>
    /// Stores the room and hooks every lobby callback. Both challenge collections are recreated,
    /// discarding any pending state.
    /// </summary>
    public void InjectRoom(Colyseus.ColyseusRoom<LobbyState> lobby)
    {
        _lobbyRoom = lobby;

        _lobbyRoom.State.players.OnAdd += OnUserJoinLobby;
        _lobbyRoom.State.players.OnChange += PlayersOnOnChange;
        _lobbyRoom.State.players.OnRemove += OnUserLeftLobby;

        _lobbyRoom.OnMessage<ValueContract>("SHOW_ANIMATION", OnShowAnimation);

        _lobbyRoom.OnMessage<ChallengeContract>("CHALLENGE_INVITE", OnInvitedToDuel);
        _lobbyRoom.OnMessage<ChallengeResponseContract>("CHALLENGE_RESPONSE", OnChallengeResponse);
        _lobbyRoom.OnMessage<ValueContract>("SHOW_EMOJI", OnShowEmoji);

        _lobbyRoom.State.chat.OnAdd += ChatOnOnAdd;

        OutgoingChallenges = new List<string>();
        Challenges = new Queue<ChallengeContract>();
    }

    /// <summary>
    /// A player can be challenged only while present in the lobby and not already challenged. A
    /// null list counts as no pending challenges.
    /// </summary>
    public bool CanChallenge(string playerId)
    {
        if (!UserReferences.ContainsKey(playerId))
        {
            return false;
        }

        if (OutgoingChallenges == null)
        {
            return true;
        }

        return !OutgoingChallenges.Contains(playerId);
    }

    /// <summary>
    /// The id is recorded before the request is sent, so a second call for the same player is
    /// refused until a response or RemoveRequest clears it.
    /// </summary>
    public void ChallengePlayer(string playerId)
    {
        if (!CanChallenge(playerId))
        {
            GameManager.AddSystemMessage("challenge_request_already_exists");
            return;
        }

        if (OutgoingChallenges == null)
        {
            OutgoingChallenges = new List<string>();
        }

        OutgoingChallenges.Add(playerId);
        GameManager.Connection.ChallengePlayer(playerId);
    }

    public void RemoveRequest(string id)
    {
        // Removes every occurrence of the id. It does nothing when the list is null.
        OutgoingChallenges?.RemoveAll(x => x == id);
    }

    [System.Serializable]
    public class ValueContract
    {
        public string id;
        public string value;
    }

    [System.Serializable]
    public class ChallengeContract
    {
        public string id;

        public string from;
        public string to;
    }

    [System.Serializable]
    public class ChallengeResponseContract
    {
        public string id;

        public string status;
        /// <summary>
        /// Only the exact status string "accept" counts as accepted. Any other value is treated as
        /// declined.
        /// </summary>
        public bool Accepted => status == "accept";

        public string playerId;
        public string roomId;
    }

    /// <summary>
    /// Listeners get DuelResponse before local state changes. The responder's pending entry is
    /// always removed. On acceptance, all pending and received challenges are cleared and the duel
    /// starts in the room id from the response.
    /// </summary>
    private void OnChallengeResponse(ChallengeResponseContract obj)
    {
        ZeeLogger.LogLobbyMessage("IN CHALLENGE_RESPONSE: " + JsonUtility.ToJson(obj));

        DuelResponse?.Invoke(obj);

        //clear the challenge no matter what
        OutgoingChallenges?.RemoveAll(x => x == obj.playerId);
        if (obj.Accepted)
        {
            OutgoingChallenges.Clear();
            Challenges.Clear();
        }

        if (obj.Accepted)
        {
            GameManager.AddSystemMessage(GameManager.Localization.GetLocalizedValue("duel_invitation_accepted"));
            GameManager.Connection.Battle.PlayDuel(obj.roomId);
        }
        else
        {
            GameManager.AddSystemMessage(GameManager.Localization.GetLocalizedValue("duel_invitation_declined"));
        }
    }

    private void OnInvitedToDuel(ChallengeContract obj)
    {
        // Invites from other players are queued and announced through DuelInvite. An invite whose
        // sender is the local player only raises DuelInviteSent and is not queued.
        if (obj.from != GameManager.Data.profile.id)
        {
            Challenges.Enqueue(obj);
            DuelInvite?.Invoke(obj);
        }
        else
        {
            DuelInviteSent?.Invoke(obj);
        }

        ZeeLogger.LogLobbyMessage("IN CHALLENGE_INVITE: " + JsonUtility.ToJson(obj));
    }

    private void OnApplicationQuit()
    {
        if (_lobbyRoom != null)
        {
            // Leaves the room on quit so the server drops this player.
            _lobbyRoom.Leave();
        }

        _lobbyRoom = null;
    }

    public void OnShowEmoji(ValueContract value)
    {
        ZeeLogger.LogLobbyMessage("IN SHOW_EMOJI: " + JsonUtility.ToJson(value));
        NewEmojiMessage?.Invoke(value.id, value.value);
    }

    private void ChatOnOnAdd(int key, ChatMessage data)
    {
        ZeeLogger.LogLobbyMessage("IN CHAT OnAdd:  " + JsonUtility.ToJson(data));
        // Chat entries added before the lobby's first full state arrives are dropped without being
        // forwarded.
        if (!GameManager.Connection.Lobby.FirstStateReceived)
        {
            return;
        }

        //check if its system message
        var sender = SessionData.GetUserMetadataInformationById(data.playerId);

        var wrapper = new IncomingChatMessageWrapper
        {
            message = data.message,
            isSystemMessage = sender == null,
            sender = sender
        };

        NewChatMessage?.Invoke(wrapper);
    }

    private void OnUserLeftLobby(string key, LobbyPlayer data)
    {
        // A removal of the local player's own id is treated as the account being used on another
        // device. A message is shown and the local entry is kept.
        if (data.id == GameManager.Data.profile.id)
        {
            GameManager.AddSystemMessage(GameManager.Localization.GetLocalizedValue("logged_in_from_different_device"));

            ZeeLogger.LogEditor("Edge case when logged in from another account! Should keep the player");
            return;
        }

        ZeeLogger.LogLobbyMessage("IN: Player left  id:" + data.id + "  name:" + data.username);
        if (!UserReferences.ContainsKey(data.id))
        {
            Debug.LogError("trying remove non existing user!");
            return;
        }

        // For other players, the entry is removed and, if spawned, the creature is destroyed and
        // LeftWorldChatRoom is raised with the controller's user.
        var userLobby = UserReferences[data.id];

        UserReferences.Remove(data.id);
        if (userLobby.controller != null)
        {
            Destroy(userLobby.controller.gameObject);
            LeftWorldChatRoom?.Invoke(userLobby.controller.User);
        }
    }

    private void PlayersOnOnChange(string key, LobbyPlayer data)
    {
        ZeeLogger.LogLobbyMessage($"IN: Player changed  id:" + data.id + "  name:" + data.username + "!");

        // Metadata is updated only for players that already have a lobby entry. Positions are not
        // applied here.
        UserReferences.TryGetValue(data.id, out var userLobby);
        var userMeta = SessionData.GetUserMetadataInformationById(data.id);

        if (userLobby != null)
        {
            userMeta.lobbyCreatureId = data.lobbyCreatureId;
            userMeta.lobbyAvatar = data.lobbyAvatar;

            // Picks the owned creature whose id matches lobbyCreatureId. An empty id keeps the
            // previously selected creature.
            if (!string.IsNullOrEmpty(data.lobbyCreatureId))
            {
                for (int i = 0; i < userMeta.creatures.Count; i++)
                {
                    if (userMeta.creatures[i].id == data.lobbyCreatureId)
                    {
                        userMeta.creature = userMeta.creatures[i];
                    }
                }
            }

            userMeta.username = data.username;
        }
    }

    private void OnUserJoinLobby(string key, LobbyPlayer data)
    {
        ZeeLogger.LogLobbyMessage($"IN: Player join  id: {data.id}  name: {data.username} {data.x} {data.y} {data.z} lobby avatar:{data.lobbyAvatar}");

        // Entries without an id are ignored.
        if (string.IsNullOrEmpty(data.id))
        {
            return;
        }

        // Creates metadata for first-time players and refreshes it for known ones, so lookups by
        // id always succeed afterwards.
        var userMeta = SessionData.GetUserMetadataInformationById(data.id);
        if (userMeta == null)
        {
            userMeta = new UserMetadata(data);
            SessionData.AddOrUpdateMetadataInformation(userMeta);
        }
        else
        {
            userMeta.Refresh(data);
        }

        if (UserReferences == null)
        {
            UserReferences = new Dictionary<string, LobbyUserReferences>();
        }

        // A rejoin only replaces the schema and keeps any controller already spawned.
        if (!UserReferences.ContainsKey(data.id))
        {
            UserReferences.Add(data.id, new LobbyUserReferences
            {
                schema = data
            });
        }
        else
        {
            UserReferences[data.id].schema = data;
        }

        // Outside the lobby scene, spawning is deferred until OnSceneReady.
        if (MainManager.Instance != null && GameManager.Instance.UserIsInLobby)
            CreateWorldCreature(userMeta.creature, userMeta);
    }

    public void Logout()
    {
        if (UserReferences != null)
        {
            UserReferences.Clear();
        }
    }

    /// <summary>
    /// Spawns creatures for every entry still without a controller, for example players who joined
    /// while another scene was active.
    /// </summary>
    public void OnSceneReady()
    {
        //reinit all spawned players
        foreach (var entry in UserReferences)
        {
            if (entry.Value.controller == null)
            {
                var userMeta = SessionData.GetUserMetadataInformationById(entry.Key);
                CreateWorldCreature(userMeta.creature, userMeta);
            }
        }
    }

    public void OnSceneShown()
    {
    }

    /// <summary>
    /// Requires an entry for the user. If a controller already exists, it does nothing.
    /// </summary>
    public void CreateWorldCreature(CreatureMetadata meta, UserMetadata user)
    {
        if (!UserReferences.ContainsKey(user.id))
        {
            Debug.LogError("error!");
            return;
        }

        var lobbyUser = UserReferences[user.id];
        if (lobbyUser.controller == null)
        {
            var controller = Instantiate(ControllerPrefab);
            // Random.Range with ints excludes the upper bound, so the yaw falls between 125 and
            // 134 degrees.
            controller.transform.eulerAngles = new Vector3(0, 135 + Random.Range(-10, 10), 0);

            // The load callback is registered before Init so it is in place when the model asset
            // loads.
            controller.AddLoadedCallback(OnModelAssetLoaded);

            controller.Init(meta, lobbyUser.schema.lobbyAvatar, 0);
            // The boolean marks whether this creature belongs to the local player.
            controller.InitLobby(user.id == GameManager.Data.profile.id, user);

            if (lobbyUser.controller == null)
            {
                lobbyUser.controller = controller;
            }

            var position = new Vector3(lobbyUser.schema.x, lobbyUser.schema.y, lobbyUser.schema.z);
            // Spawns at the position from the server schema, telling the navigation manager
            // whether this is the local player.
            MainManager.Instance.navigationManager.Spawn(controller, position, user.id == GameManager.Data.profile.id);
            JoinedWorldChatRoom?.Invoke(user);
        }
    }

    /// <summary>
    /// Sets the layer on the model root and its direct children only. Deeper descendants keep their
    /// own layers.
    /// </summary>
    private void OnModelAssetLoaded(GameObject ob)
    {
        ob.layer = GameManager.LayerLobbyCharacter;
        for (int i = 0; i < ob.transform.childCount; i++)
        {
            ob.transform.GetChild(i).gameObject.layer = GameManager.LayerLobbyCharacter;
        }
    }

    /// <summary>
    /// Ignored outside the lobby scene and for unknown ids. Otherwise the server position goes to
    /// that creature's navigation.
    /// </summary>
    public void OnMoveCharacter(string userId, float x, float y, float z)
    {
        if (!GameManager.Instance.UserIsInLobby)
        {
            return;
        }

        if (UserReferences.ContainsKey(userId))
        {
            UserReferences[userId].controller.navMeshBehaviour.OnReceivedPositionFromServer(x, y, z);
        }
    }

    private void OnShowAnimation(ValueContract value)
    {
        ZeeLogger.LogLobbyMessage($"IN: Player animation id: {value.id}  value:{value.value}");
        // An animation is played only for players whose creature is spawned.
        if (UserReferences.ContainsKey(value.id) && UserReferences[value.id].controller != null)
        {
            UserReferences[value.id].controller.Body.TriggerAnimation(value.value);
        }
    }

    /// <summary>
    /// Returns null for an unknown id instead of throwing.
    /// </summary>
    public LobbyUserReferences GetUserById(string id)
    {
        if (UserReferences.ContainsKey(id))
        {
            return UserReferences[id];
        }

        return null;
    }

    [System.Serializable]
    public class LobbyUserReferences
    {
        public WorldCreatureController controller;
        public LobbyPlayer schema;
    }
}
