/*
 * Collects relative request paths as string constants, alongside the serializable classes that
 * carry request bodies and response payloads. Paths containing {0} need an id formatted into them
 * before use. Several response shapes nest their payload under a field named item, so the wrapper
 * class is what gets deserialized and its item holds the data. ProfileItem reads and changes its
 * own inventory list in place. EnergyStructure and DailyQuest derive state flags from their raw
 * fields.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ZeeverseContracts
{
    public const string Creature = "account/creature";

    public const string Inventory = "account/inventory";

    public const string CompleteDungeon = "account/completed_dungeon";

    public const string Account = "account";

    public const string Register = "account/register";

    public const string SetActiveCreature = "account/creatures/active";

    public const string Users = "users";

    public const string PostAvatarMask = "account/avatar/mask";

    public const string Masks = "account/assets/masks";

    public const string Avatars = "game/avatars";

    public const string Energy = "account/energy";

    public const string EnergyUse = "account/energy/use";

    public const string GetQuests = "account/quests/daily";

    public const string ClaimQuests = "account/quests/claim";

    /// <summary>
    /// The {0} is a format placeholder for the creature id; the path is incomplete until it is
    /// filled in, for example with string.Format.
    /// </summary>
    public const string UpgradeZee = "account/creatures/{0}/upgrade";

    public const string LobbyAvatar = "account/game/lobby_avatar";

    public const string Withdrawals = "account/withdrawals";

    public const string WithdrawalDelete = "account/withdrawals/{0}";

    /// <summary>
    /// The same string as GetTeams, and DeleteTeam and UpdateTeam are likewise identical, so the
    /// path alone does not tell these requests apart.
    /// </summary>
    public const string CreateTeam = "account/teams";

    public const string GetTeams = "account/teams";

    public const string DeleteTeam = "account/teams/{0}";

    public const string UpdateTeam = "account/teams/{0}";

    public const string ActivateTeam = "account/teams/{0}/active";

    public const string Leaderboard = "top/earners";

    [System.Serializable]
    public class AddWithdrawalContract
    {
        public int amount;
    }

    [System.Serializable]
    public class UpdateAvatar
    {
        public string avatar;

        public string tokenId;
    }

    [System.Serializable]
    public class UpdatePrimary
    {
        public int primaryCurrency;
    }

    [System.Serializable]
    public class UpdateSecondary
    {
        public int secondaryCurrency;
    }

    [System.Serializable]
    public class UpdateEnergy
    {
        public int amount;
    }

    [System.Serializable]
    public class UpdateName
    {
        public string username;
    }

    [System.Serializable]
    public class UpdateLobbyCreatureId
    {
        public string lobbyCreatureId;
    }

    [System.Serializable]
    public class UpdateLobbyAvatar
    {
        public string lobbyAvatar;
    }

    /// <summary>
    /// Serializes under the key id rather than lobbyCreatureId; because the field name is the key,
    /// the two classes produce different bodies.
    /// </summary>
    [System.Serializable]
    public class ZeeverseUpdateLobbyCreatureId
    {
        public string id;
    }

    [System.Serializable]
    public class ZeeverseUpdateLobbyAvatar
    {
        public string avatar;
    }

    [System.Serializable]
    public class UpdateCreature
    {
        public string id;

        public int evolution;

        public int experience;

        public int level;
    }

    [System.Serializable]
    public class ProfileItem
    {
        /// <summary>
        /// Computed from inventory on each read rather than stored; Unity serialization skips
        /// properties, so these are not part of the serialized profile.
        /// </summary>
        public int SecondaryCurrency => GetCurrecy(ItemType.SecondaryCurrency);
        public int PrimaryCurrency => GetCurrecy(ItemType.PrimaryCurrency);

        public bool haveMask;

        public string id;

        public string username;

        public string avatar;

        public long earnings;

        public string lobbyCreatureId;

        public string lobbyAvatar;

        public ZeeverseContracts.EnergyStructure energy;

        public List<CreatureMetadata> creatures;

        public int x;

        public int y;

        public int z;
        public List<Item> inventory;
        public List<ZeeverseContracts.DungeonCompletionData> dungeons;

        /// <summary>
        /// Returns the amount of the first inventory item whose Data.itemType matches, or 0 when
        /// none does, so a missing entry and a zero balance look the same. inventory must not be
        /// null or the loop throws.
        /// </summary>
        public int GetCurrecy(ItemType type)
        {
            for (int i = 0; i < inventory.Count; i++)
            {
                if (inventory[i].Data.itemType == type)
                {
                    return inventory[i].amount;
                }
            }

            return 0;
        }

        /// <summary>
        /// Adds to the first matching item in place and returns its new amount, for example a
        /// balance of 120 plus 30 returns 150. With no match, a new Item is built from the item id
        /// Database.Items gives for the type, an empty string and the amount. It is then appended
        /// and its amount returned. The amount is not checked, so a negative value lowers the
        /// balance.
        /// </summary>
        public int AddCurrency(ItemType type, int amount)
        {
            for (int i = 0; i < inventory.Count; i++)
            {
                if (inventory[i].Data.itemType == type)
                {
                    inventory[i].amount += amount;
                    return inventory[i].amount;
                }
            }
            var item = new Item(Database.Items.GetItemByType(type).itemId, "", amount);
            inventory.Add(item);

            return item.amount;
        }

        /// <summary>
        /// Subtracts from the first matching item with no lower bound, so 30 minus 50 leaves and
        /// returns -20. With no match nothing changes and 0 is returned, the same result as a
        /// balance that has just reached zero.
        /// </summary>
        public int RemoveCurrency(ItemType type, int amount)
        {
            for (int i = 0; i < inventory.Count; i++)
            {
                if (inventory[i].Data.itemType == type)
                {
                    inventory[i].amount -= amount;
                    return inventory[i].amount;
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns the first entry with dungeonStarted set, or null when there is none; later
        /// started entries are ignored, and dungeons must not be null.
        /// </summary>
        public ZeeverseContracts.DungeonCompletionData StartedDungeon
        {
            get
            {
                for (int i = 0; i < dungeons.Count; i++)
                {
                    if (dungeons[i].dungeonStarted)
                    {
                        return dungeons[i];
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The leading space is part of the returned text.
        /// </summary>
        public override string ToString()
        {
            return $" {id} : {username} : {lobbyCreatureId} {x} {y} {z}";
        }
    }

    [System.Serializable]
    public class DungeonCompletionData
    {
        public int difficultyIndex;

        public int dungeonIndex;

        public bool completed;

        public bool dungeonStarted;
    }

    [System.Serializable]
    public class ProfileContract
    {
        public ZeeverseContracts.ProfileItem item;
    }

    [System.Serializable]
    public class AccountLogin
    {
        public string email;

        public string password;
    }

    [System.Serializable]
    public class AccountRefresh
    {
        public string refresh_token;
    }

    [System.Serializable]
    public class ZeeverseAPIResponse
    {
        /// <summary>
        /// Exact, case-sensitive match, so a null status or one such as "success" counts as a
        /// failure.
        /// </summary>
        public bool Success => status == "Success";

        public string status;

        public string text;

        public string error;
    }

    [System.Serializable]
    public class ActivateTeamContract
    {
        public string id;

        public bool isActive;
    }

    /// <summary>
    /// The payload sits under the key item, so this wrapper is the type that matches the response
    /// body; ProfileContract and DailyQuestsWrapper follow the same pattern.
    /// </summary>
    [System.Serializable]
    public class EnergyStructureWrapper
    {
        public ZeeverseContracts.EnergyStructure item;
    }

    [System.Serializable]
    public class EnergyStructure
    {
        /// <summary>
        /// Adds 3 to the raw time, so a refresh time of 1000 gives 1003.
        /// </summary>
        public long EnergyRefresh => energyRefreshTime + 3L;

        /// <summary>
        /// True only when a positive refresh time is set and energy is below maxEnergy; a time of
        /// 0, or energy 5 of 5, gives false.
        /// </summary>
        public bool HasLegitRefreshTime
        {
            get
            {
                if (energyRefreshTime > 0L)
                {
                    return energy < maxEnergy;
                }

                return false;
            }
        }

        /// <summary>
        /// Counts from energyRefreshTime itself, not from the EnergyRefresh value that adds 3.
        /// </summary>
        public long SecondsTillRefresh => TimeUtility.SecondsUntil(energyRefreshTime);

        public int energy;

        public long energyRefreshTime;

        public int regenerationRate;

        public int maxEnergy;
    }

    [System.Serializable]
    public class DailyQuestsWrapper
    {
        public ZeeverseContracts.DailyQuestContent item;
    }

    [System.Serializable]
    public class DailyQuestContent
    {
        public long refreshAt;

        public List<ZeeverseContracts.DailyQuest> quests;
    }

    [System.Serializable]
    public class DailyQuest
    {
        public bool Claimed => claimedAt > 0L;

        /// <summary>
        /// Claimable only when not yet claimed and progress has reached goal: progress 3 of goal 3
        /// with claimedAt 0 is claimable, while the same quest with a positive claimedAt is not.
        /// </summary>
        public bool IsClaimable
        {
            get
            {
                if (Claimed)
                    return false;

                if (progress < goal)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Looks only at progress and ignores the claim state.
        /// </summary>
        public bool Unfinished => progress < goal;

        public string id;

        public string key;

        public int progress;

        public int goal;

        public long claimedAt;

        public List<Item> rewards;
    }

    [System.Serializable]
    public class UpgradeResponseContainer
    {
        public ZeeverseContracts.UpgradeResponseItem item;
    }

    [System.Serializable]
    public class UpgradeResponseItem
    {
        public ZeeverseContracts.UpgradeResponseCreature creature;

        public ZeeverseContracts.UpgradeResponseToken token;
    }

    [System.Serializable]
    public class UpgradeResponseCreature
    {
        public string id;

        public int level;

        public int experience;
    }

    [System.Serializable]
    public class UpgradeResponseToken
    {
        public string id;

        public int itemId;

        public int amount;
    }

    [System.Serializable]
    public class QuestClaimContract
    {
        public string questId;
    }

    [System.Serializable]
    public class QuestClaimContractResponse
    {
        public List<Item> items;
    }


    [System.Serializable]
    public class ChallengeResponseContract
    {
        public string inviteId;

        public string status;
    }

    [System.Serializable]
    public class CreateNewTeamContract
    {
        public List<string> creatures;
    }

    /// <summary>
    /// Also carries the team id alongside the creatures array.
    /// </summary>
    [System.Serializable]
    public class UpdateTeamContract
    {
        public string id;

        public string[] creatures;
    }

    [System.Serializable]
    public class LeaderboardResponse
    {
        public int position;

        public List<LeaderboardListItemModel> list;
    }

    [System.Serializable]
    public class RegisterContract
    {
        public string email;

        public string password;

        public string username;
    }
}
