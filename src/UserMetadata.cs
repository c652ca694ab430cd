/*
 * Holds one user's lobby or battle profile: identity, position, team, owned creatures, the active
 * creature and a lazily chosen chat color. It can be filled from another UserMetadata, a profile
 * item, a lobby player schema or a combat player. Each path picks the active creature by matching
 * lobbyCreatureId. The schema and player paths fall back to the first creature when that id is
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static ZeeverseContracts;

/// <summary>
/// Stores user information relative to the lobby/battle.
/// </summary>
[Serializable]
public class UserMetadata
{
    public string id;
    public string username;
    public bool isNpc;
    public string avatar;
    public List<CreatureMetadata> creatures;
    public CreatureMetadata creature;
    public string lobbyCreatureId;
    public string lobbyAvatar;
    public string[] team;
    public float x, y, z;
    private bool hasColor;
    private Color color;

    /// <summary>
    /// NPCs show a fixed label instead of their username.
    /// </summary>
    public string FullUsername => isNpc == false ? username : "NPC Dummy";

    public UserMetadata() { }

    public UserMetadata(ProfileItem extendedProfile)
    {
        Refresh(extendedProfile);
    }

    public UserMetadata(UserMetadata metadata)
    {
        Refresh(metadata);
    }

    /// <summary>Refreshes the metadata with fresh user properties.</summary>
    /// <param name="metadata">Latest copy of metadata.</param>
    /// <param name="ignoreVisualData">Ignores visual data when set to true.</param>
    public void Refresh(UserMetadata metadata, bool ignoreVisualData = false)
    {
        // With ignoreVisualData the current lobby creature and avatar ids are kept, but the rest
        // is overwritten.
        this.id = metadata.id;

        if (!ignoreVisualData)
        {
            this.lobbyCreatureId = metadata.lobbyCreatureId;
            this.lobbyAvatar = metadata.lobbyAvatar;
        }
            

        this.username = metadata.username;
        this.x = metadata.x;
        this.y = metadata.y;
        this.z = metadata.z;
        this.isNpc = metadata.isNpc;
        this.team = metadata.team;

        // Creatures are replaced only when the incoming list is non-empty. The list reference is
        // assigned, not copied, so both instances share it. The active creature is matched by the
        // incoming lobbyCreatureId even when visual data is ignored, and becomes null if nothing
        // matches.
        if(metadata.creatures?.Count > 0)
        {
            creatures = metadata.creatures;
            creature = metadata.creatures
                .FirstOrDefault(find => find.id == metadata.lobbyCreatureId);
        }
    }

    public void Refresh(ZeeverseContracts.ProfileItem extendedProfile, bool ignoreVisualData = false)
    {
        this.id = extendedProfile.id;
        
        if (!ignoreVisualData)
        {
            this.lobbyCreatureId = extendedProfile.lobbyCreatureId;
            this.lobbyAvatar = extendedProfile.lobbyAvatar;
        }
            
        this.username = extendedProfile.username;
        this.x = extendedProfile.x;
        this.y = extendedProfile.y;
        this.z = extendedProfile.z;

        // Same creature rule as the UserMetadata overload; isNpc and team are left unchanged here.
        if (extendedProfile.creatures?.Count > 0)
        {
            creatures = extendedProfile.creatures;
            creature = extendedProfile.creatures
                .FirstOrDefault(find => find.id == extendedProfile.lobbyCreatureId);
        }
    }

    /// <summary>
    /// Rebuilds team and creatures from the schema on every call. If lobbyCreatureId is set but
    /// matches no creature, creature keeps its previous value.
    /// </summary>
    public void Refresh(LobbyPlayer schema)
    {
        id = schema.id;
        lobbyCreatureId = schema.lobbyCreatureId;
        lobbyAvatar = schema.lobbyAvatar;
        team = new string[schema.team.items.Count];

        for(int a = 0; a < schema.team.items.Count; a++)
        {
            team[a] = schema.team[a];
        }

        username = schema.username;
        x = schema.x;
        y = schema.y;
        z = schema.z;
        
        creatures = new List<CreatureMetadata>();
        for(int a = 0; a < schema.creatures.Count; a++)
        {
            var c = new CreatureMetadata(schema.creatures[a]);
            if(lobbyCreatureId == c.id)
            {
                this.creature = c;
            }
            this.creatures.Add(c);
        }

        if(string.IsNullOrEmpty(lobbyCreatureId) && creatures.Count > 0)
        {
            creature = creatures[0];
        }
    }

    public UserMetadata(Player combatPlayer)
    {
        this.id = combatPlayer.id;
        this.username = combatPlayer.name;

        this.creatures = new List<CreatureMetadata>();
        for(int a = 0; a < combatPlayer.creatures.Count; a++)
        {
            var c = new CreatureMetadata(combatPlayer.creatures[a]);
            // lobbyCreatureId has not been assigned in this constructor, so this matches only a
            // creature whose id is null; otherwise the fallback below picks the first creature.
            if (lobbyCreatureId == c.id)
            {
                this.creature = c;
            }
            this.creatures.Add(c);
        }

        if (string.IsNullOrEmpty(lobbyCreatureId) && creatures.Count > 0)
        {
            creature = creatures[0];
        }
    }

    public UserMetadata(LobbyPlayer lobbyPlayer)
    {
        this.id = lobbyPlayer.id;
        this.username = lobbyPlayer.username;

        // A blank or whitespace-only name marks an NPC. It gets a fixed HTML color, and hasColor
        // is set so CreateColor never replaces it.
        if(string.IsNullOrEmpty(username) || string.IsNullOrWhiteSpace(username))
        {
            this.isNpc = true;
            ColorUtility.TryParseHtmlString("#D9D9D9", out Color parsedColor);
            this.hasColor = true;
            this.color = parsedColor;
        }

        this.lobbyCreatureId = lobbyPlayer.lobbyCreatureId;
        this.lobbyAvatar = lobbyPlayer.lobbyAvatar;

        creatures = new List<CreatureMetadata>();
        for (int a = 0; a < lobbyPlayer.creatures.Count; a++)
        {
            var c = new CreatureMetadata(lobbyPlayer.creatures[a]);
            if (lobbyCreatureId == c.id)
            {
                this.creature = c;
            }
            this.creatures.Add(c);
        }

        if (string.IsNullOrEmpty(lobbyCreatureId) && creatures.Count > 0)
        {
            creature = creatures[0];
        }
    }

    /// <summary>
    /// Chooses the color once per instance. The user's own profile gets the fixed RGB (207, 226,
    /// 243)/255. Others get a random hue with saturation 0.5–1, value 0–1 and full alpha.
    /// </summary>
    public void CreateColor()
    {
        if (!hasColor)
        {
            this.hasColor = true;

            //if is self use the default color
            if (GameManager.Data.profile.id == id)
            {
                this.color = new Color(207.0f / 255.0f, 226.0f / 255.0f, 243.0f / 255.0f);
            }
            else
            {
                this.color = UnityEngine.Random.ColorHSV(0, 1, 0.5f, 1, 0, 1, 1, 1);
            }
        }

    }
    /// <summary>
    /// The first read creates the color, so a random color stays stable for this instance but
    /// differs between instances.
    /// </summary>
    public Color ChatColor
    {
        get
        {
            this.CreateColor();
            return color;
        }
    }
}
