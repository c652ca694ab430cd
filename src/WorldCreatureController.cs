/*
 * Drives a player's creature in the lobby world. It sets up either a world avatar or a character
 * model with its nav speed, and subscribes to the player's lobby schema. Each schema change syncs
 * the cached user's team, name and lobby avatar, moves the character and adds it to or removes it
 * from the cart. User and LobbySchema both resolve through userId, which InitLobby sets. A trigger
 * dwell timer activates an ActivatableObject once the creature has stayed still inside it for
 * ActivatableObject.acceptTime, and one object can be ignored until the creature leaves it.
 */
using Colyseus.Schema;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
/// <summary>
/// The World avatar is displayed on each patron's individual games or lobbies. When a patron moves around, every client in the game or lobby sees it. 
/// The WorldCreatureController will fetch an array of the patron's current creatures, chose's the active one, and display's it based on the movements processes by the server.
/// </summary>
public class WorldCreatureController : CreatureController
{
    [SerializeField] private WorldObject affectedBy;

    public WorldObject AffectedBy => affectedBy;
    public NavMeshAgentBehaviour navMeshBehaviour;
    public string userId;

    [SerializeField] private bool isCollided;
    [SerializeField] private float timer;
    [SerializeField] private ActivatableObject _object;
    [SerializeField] private ActivatableObject _ignore;
    [SerializeField] private Vector3 lastPos;
    /// <summary>
    /// Stays false until the first schema change is handled, so that first change issues no move.
    /// </summary>
    private bool firstInitDone = false;

    /// <summary>
    /// Null while the user has no entry in UserReferences, e.g. on preview screens that start the
    /// world before the lobby is connected.
    /// </summary>
    public LobbyPlayer LobbySchema
    {
        get
        {
            // TryGetValue leaves entry null when the id is missing, so the property returns null
            // instead of throwing.
            GameManager.LobbyRoomManager.UserReferences.TryGetValue(User.id, out var entry);
            return entry?.schema;
        }
    }
    public UserMetadata User
    {
        get
        {
            return SessionData.GetUserMetadataInformationById(userId);
        }
    }
    [SerializeField] private bool _isLocalCreature;
    public bool IsLocalCreature
    {
        get
        {
            return _isLocalCreature;
        }
    }
    [SerializeField] //just here as a helpful debug
    public bool isUsedByWorldObject = false;

    public override void Init(CreatureMetadata data, string worldAvatarSkin, int statusbarIndex)
    {
        if (data == null)
        {
            Debug.LogError("Data is null when trying to init WorldCreatureController");
            return;
        }


        if (!string.IsNullOrEmpty(worldAvatarSkin))
        {
            // A world avatar skin replaces the character setup and uses a fixed speed of 7;
            // otherwise the speed comes from the character data for data.visual.
            InitWorldAvatar(worldAvatarSkin);

            //added in due to slower speed of pipeline characters when displayed in the lobby.
            navMeshBehaviour.Agent.speed = 7;
        }
        else
        {
            base.Init(data, worldAvatarSkin, statusbarIndex);

            ZeeData character = Database.Characters.GetCharacter(data.visual);
            navMeshBehaviour.Agent.speed = character.Speed;
        }

        // Copies the server's lobby creature id and avatar onto the cached user, so the avatar
        // check in ServerOnOnChange compares against current values.
        if (User != null && LobbySchema != null)
        {
            User.lobbyCreatureId = LobbySchema.lobbyCreatureId;
            User.lobbyAvatar = LobbySchema.lobbyAvatar;
        }
    }

    public void SetAffectObj(WorldObject ob)
    {
        if (ob == null)
        {
            // Clearing the affecting object on the local creature sends its current position to
            // the server.
            if (IsLocalCreature)
            {
                GameManager.Connection.SendPosition(transform.position);
            }
        }
        affectedBy = ob;
    }
    //Bandaid fixes for now
    public void OnUpdate()
    {
        // Runs only while inside an object that is not the ignored one. Any movement resets the
        // countdown to acceptTime, so activation needs the creature to stand still that long. It
        // fires once, because isCollided is then cleared. lastPos starts at the object's position,
        // so the first frame resets the timer unless the creature stands exactly there.
        if (isCollided && _ignore != _object)
        {
            if (lastPos != transform.position)
            {
                lastPos = transform.position;
                timer = ActivatableObject.acceptTime;
            }

            timer -= Time.deltaTime;

            if (timer <= 0)
            {
                isCollided = false;

                _object.OnActivated(this);
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        var touched = other.gameObject.GetComponent<ActivatableObject>();
        // The ignored object neither becomes the target nor gets an enter call.
        if (touched == _ignore)
            return;

        _object = touched;
        if (_object != null)
        {
            isCollided = true;
            timer = ActivatableObject.acceptTime;
            lastPos = _object.transform.position;

            _object.OnTriggerEntered();
        }
    }

    void OnTriggerExit(Collider other)
    {
        var touched = other.gameObject.GetComponent<ActivatableObject>();
        // Leaving the ignored object clears the ignore, so entering it again works normally.
        if (touched == _ignore)
        {
            _ignore = null;
            return;
        }


        if (touched != null)
        {
            touched.OnTriggerExited();
        }

        // Any other exit clears the target and the countdown, even an exit from a collider with no
        // ActivatableObject.
        _object = null;
        isCollided = false;
    }

    public void InitLobby(bool isOwnedByLocalUser, UserMetadata user)
    {
        _isLocalCreature = isOwnedByLocalUser;
        this.userId = user.id;

        // Only the local creature is moved onto the main character layer.
        if (isOwnedByLocalUser)
            gameObject.layer = GameManager.LayerLobbyMainCharacter;

        if(LobbySchema != null) //some preview screens start the world before lobby is connected. This allows the preview to function while we fix the lobby work.
            LobbySchema.OnChange += ServerOnOnChange;
    }

    private void ServerOnOnChange(List<DataChange> changes)
    {
        // Changes apply only while the user is still in the lobby references.
        if (GameManager.LobbyRoomManager.UserReferences.ContainsKey(User.id))
        {
            UserMetadata userRef = SessionData.GetUserMetadataInformationById(User.id);

            if (!IsLocalCreature)
            {
                if (LobbySchema.team != null)
                {
                    bool userRefTeamIsNull = userRef == null || userRef.team == null;
                    // The cached team is refreshed when it is missing, differs in length, or
                    // differs at any index; for example, [a,b] against [a,c] differs at index 1
                    // and calls Refresh.
                    bool userRefTeamCountDiffers = !userRefTeamIsNull && userRef.team.Length != LobbySchema.team.Count;
                    bool userRefTeamIsDifferent = false;
                    if (!userRefTeamIsNull)
                    {
                        for (var i = 0; i < userRef.team.Length; i++)
                        {
                            if (userRef.team[i] != LobbySchema.team[i])
                            {
                                userRefTeamIsDifferent = true;
                                break;
                            }
                        }
                    }
                    if (userRefTeamIsNull || userRefTeamCountDiffers || userRefTeamIsDifferent)
                    {
                        if(userRef != null)
                            userRef.Refresh(LobbySchema);
                    }
                }

                // Cart membership follows isInCart: leaving it removes the creature from its cart,
                // and entering it while nothing affects the creature adds it to the scene's cart.
                if (AffectedBy is Cart cart && !LobbySchema.isInCart)
                {
                    cart.RemoveAffect(this);
                }
                if (this.AffectedBy == null && LobbySchema.isInCart)
                {
                    MainManager.Instance.cartObj.AddAffect(this);
                }


            }

            User.username = LobbySchema.username;

            // Moves go through the lobby manager only after the first change, and only while the
            // creature is not in a cart.
            if (firstInitDone && !LobbySchema.isInCart)
            {
                GameManager.LobbyRoomManager.OnMoveCharacter(User.id, LobbySchema.x, LobbySchema.y, LobbySchema.z);
            }

            // An empty avatar with a changed creature id also counts as a change, so picking a
            // creature without an avatar still swaps the model.
            bool defaultToOriginalLinkCreature = string.IsNullOrEmpty(LobbySchema.lobbyAvatar) && LobbySchema.lobbyCreatureId != User.lobbyCreatureId;
            if (LobbySchema.lobbyAvatar != User.lobbyAvatar || defaultToOriginalLinkCreature)
            {
                User.lobbyCreatureId = LobbySchema.lobbyCreatureId;
                User.lobbyAvatar = LobbySchema.lobbyAvatar;

                // If no creature has the new id, User.creature keeps its current value.
                for (var i = 0; i < User.creatures.Count; ++i)
                {
                    if (User.creatures[i].id == User.lobbyCreatureId)
                    {
                        User.creature = User.creatures[i];
                        break;
                    }
                }

                this.Replace(User.creature, User.lobbyAvatar);
            }

            userRef.username = LobbySchema.username;
            if (ConnectionManager.OnPlayerUpdated != null && User != null)
            {
                ConnectionManager.OnPlayerUpdated(User);
            }
        }

        // Set after every call, even when the user was missing from the references.
        firstInitDone = true;
    }

    public void SetIgnoreObject(ActivatableObject ob)
    {
        _ignore = ob;
    }

    //For debug
    public void CheckAgentStatus()
    {
        var agent = this.GetComponent<NavMeshAgent>();
        if (agent)
            Debug.LogError(agent.pathStatus.ToString());
    }
}
