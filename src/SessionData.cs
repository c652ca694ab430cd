/*
 * Static session-wide cache for game settings, the last combat result, play context, per-user
 * metadata and extended profile text keyed by user id, and panels disabled by id. Reset clears
 * only the combat result, so everything else lasts for the whole session.
 */
using System.Collections.Generic;
using static ZeeverseContracts;
using static ZeeverseApi;


public static class SessionData
{
    public static GameSettingsContract gameSettings;
    public static GameResultContract CombatFinishData { get; set; }

    public static PlayContext playContext { get; set; }


    public static Dictionary<string, string> UserExtendedProfiles = new Dictionary<string, string>();


    public static Dictionary<string, UserMetadata> UserMetadatas { get; private set; } = new Dictionary<string, UserMetadata>();


    public static Dictionary<string, bool> DisabledPanels = new Dictionary<string, bool>();

    public static bool debugTexts = false;
    public static bool RunIntroVideo { get; set; }

    public static UserMetadata GetUserMetadataInformationById(string userId)
    {
        // A null or empty id, or an id not stored, gives null.
        if (string.IsNullOrEmpty(userId))
        {
            return null;
        }

        if (UserMetadatas != null && UserMetadatas.ContainsKey(userId))
        {
            return UserMetadatas[userId];
        }

        return null;
    }

    public static void RemoveUserMetadataInformationById(string userId)
    {
        if (string.IsNullOrEmpty(userId))
        {
            return;
        }

        if (UserMetadatas != null && UserMetadatas.ContainsKey(userId))
        {
            UserMetadatas.Remove(userId);
        }
    }

    public static void AddOrUpdateMetadataInformation(UserMetadata metadata, bool ignoreVisualData = false)
    {
        if (UserMetadatas == null)
        {
            UserMetadatas = new Dictionary<string, UserMetadata>();
        }

        // Keeps the stored instance and calls Refresh on it. A new id stores the passed object
        // itself.
        if (UserMetadatas.ContainsKey(metadata.id))
        {
            UserMetadatas[metadata.id].Refresh(metadata, ignoreVisualData);
        }
        else
        {
            UserMetadatas.Add(metadata.id, metadata);
        }
    }

    public static void AddOrUpdateMetadataInformation(ProfileItem item, bool ignoreVisualData = false)
    {
        if (UserMetadatas == null)
        {
            UserMetadatas = new Dictionary<string, UserMetadata>();
        }

        if (UserMetadatas.ContainsKey(item.id))
        {
            UserMetadatas[item.id].Refresh(item, ignoreVisualData);
        }
        else
        {
            // Profiles are wrapped in a new UserMetadata before being stored.
            UserMetadatas.Add(item.id, new UserMetadata(item));
        }
    }

    public static void UpdateExtendedProfile(ProfileContract contract, string text)
    {
        if (UserExtendedProfiles == null)
        {
            UserExtendedProfiles = new Dictionary<string, string>();
        }

        if (UserExtendedProfiles.ContainsKey(contract.item.id))
        {
            // Repeated ids overwrite the earlier text.
            UserExtendedProfiles[contract.item.id] = text;
        }
        else
        {
            UserExtendedProfiles.Add(contract.item.id, text);
        }

        // Users found in the lobby and the local player keep their metadata untouched. Other users
        // get it added or refreshed with visual data ignored.
        if (GameManager.LobbyRoomManager.GetUserById(contract.item.id) != null || GameManager.Data.profile.id == contract.item.id)
        {
            return;
        }


        AddOrUpdateMetadataInformation(contract.item, true);
    }

    public static void RemoveExtendedProfile(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        if (UserExtendedProfiles.ContainsKey(id))
        {
            UserExtendedProfiles.Remove(id);
        }
    }

    public static void Reset()
    {
        // Clears only the combat result. Settings, metadata and disabled panels are kept.
        CombatFinishData = null;
    }

    public static bool CanEnterSection(string id)
    {
        // A null or empty id is always allowed.
        if(string.IsNullOrEmpty(id))
        {
            return true;
        }

        // Blocked only when an entry exists and is true. Absent or false entries allow entry.
        if(DisabledPanels.ContainsKey(id) && DisabledPanels[id])
        {
            return false;
        }

        return true;
    }

}
