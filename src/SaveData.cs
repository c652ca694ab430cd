/*
 * Holds the player's saved state: profile, selected creature, teams and daily quests. It caches
 * the active team's creature objects through RefreshPrimaryTeam, which SetPrimaryTeam calls.
 * Currency changes raise the static ResourceChanged event and send a GameAnalytics resource event.
 * Energy and dungeon completion are tracked on the profile, and a bracket opens only after the
 * previous bracket's last dungeon is completed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameAnalyticsSDK;
using static ZeeverseContracts;
using UnityEngine;


[Serializable]
public class SaveData
{
    public ProfileItem profile;
    public string selectedCreature;
    public List<TeamData> teams;
    /// <summary>
    /// Filled only by RefreshPrimaryTeam. Until an active team is found it is null, and
    /// CurrentTeamCreatures throws.
    /// </summary>
    private TeamData primaryTeam;
    private List<CreatureMetadata> primaryTeamCreatures;

    public DailyQuestContent dailyQuests;

    public List<CreatureMetadata> Creatures => profile.creatures;

    public List<Item> Inventory => profile.inventory;

    public UserMetadata UserMeta => SessionData.GetUserMetadataInformationById(profile.id);

    // team
    public List<string> CurrentTeamCreatures => primaryTeam.creatures;

    public List<CreatureMetadata> Team => primaryTeamCreatures;

    public void SetPrimaryTeam(string id)
    {
        for (int i = 0; i < teams.Count; i++)
        {
            // Marks the matching team active and all others inactive. If no id matches, every team
            // ends up inactive and the earlier cache is kept.
            teams[i].isActive = teams[i].id == id;
        }

        RefreshPrimaryTeam();
    }

    public void RefreshPrimaryTeam()
    {
        // If several teams are active, the last one in the list ends up cached.
        for (int i = 0; i < teams.Count; i++)
        {
            if (!teams[i].isActive)
            {
                continue;
            }

            primaryTeam = teams[i];
            primaryTeamCreatures = new List<CreatureMetadata>();

            for (int j = 0; j < teams[i].creatures.Count; j++)
            {
                // Follows the team's id order. An id with no owned creature adds null through
                // FirstOrDefault, so Team can hold nulls.
                primaryTeamCreatures.Add(Creatures.Where(find => find.id == teams[i].creatures[j]).FirstOrDefault());
            }
        }
    }

    public delegate void ResourceChangedDelegate(ItemType item, int amount);

    public static ResourceChangedDelegate ResourceChanged;
    public static Action OnTearUsed;
    public static Action OnEnergyRefreshed;

    public void RefreshEnergy(EnergyStructure newData)
    {
        // Adds at most one point per call, and only once the timer has run out below max. A
        // regenerationRate of 300 moves energyRefreshTime on by 300000.
        if (newData.SecondsTillRefresh <= 0 && newData.energy < newData.maxEnergy)
        {
            newData.energy++;
            newData.energyRefreshTime += (newData.regenerationRate * 1000);
        }

        // The passed structure replaces the profile's energy whether or not it changed, and
        // listeners are told every time.
        profile.energy = newData;
        OnEnergyRefreshed?.Invoke();
    }

    public void SpendCurrency(int amount, ItemType currency, string spendType = "unknown", string spendId = "unknown")
    {
        int value = profile.RemoveCurrency(currency, amount);
        // Listeners get whatever RemoveCurrency returns, while analytics gets the amount spent and
        // the lowercase currency name.
        ResourceChanged?.Invoke(currency, value);
        GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, currency.ToString().ToLower(), amount, spendType, spendId);
    }

    public void AddCurrency(int amount, ItemType currency, string receiveType = "unknown", string receiveId = "unknown")
    {
        int value = profile.AddCurrency(currency, amount);
        ResourceChanged?.Invoke(currency, value);
        GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, currency.ToString().ToLower(), amount, receiveType, receiveId);
    }

    public bool EnoughEnergy()
    {
        // Having exactly the cost counts as enough.
        return profile.energy.energy >= Database.Config.config.ENERGY_PER_DUNGEON;
    }

    public void UseEnergy()
    {
        // local code, server will confirm.
        profile.energy.energy -= Database.Config.config.ENERGY_PER_DUNGEON;
        // Fires after the local deduction, so listeners see the reduced energy before the server
        // call.
        OnTearUsed?.Invoke();
        GameManager.Connection.UseEnergy();
    }

    public bool DungeonIsCompleted(int bracket, int dungeon)
    {
        // Creating the list lazily means a profile without dungeon records reports nothing
        // completed.
        if (profile.dungeons == null)
        {
            profile.dungeons = new List<DungeonCompletionData>();
        }

        DungeonCompletionData bracketInformation = profile.dungeons.FirstOrDefault(find => find.difficultyIndex == bracket && find.dungeonIndex == dungeon);

        return bracketInformation != null && bracketInformation.completed;
    }

    public bool BracketIsPlayable(int bracket)
    {
        if (bracket == 0)
        {
            // first bracket, always open.
            return true;
        }

        int checkBracket = bracket - 1;
        // Uses the dungeon count of the last entry in Database.Dungeons. With 5 dungeons the index
        // is 4, so bracket 2 needs record (1, 4) completed.
        int highestDungeonIndex = Database.Dungeons.Dungeons[Database.Dungeons.Dungeons.Count - 1].config.dungeonsList.Count - 1;


        return DungeonIsCompleted(checkBracket, highestDungeonIndex);
    }

    public void CompleteDungeon(int bracket, int dungeon)
    {
        if (profile.dungeons == null)
        {
            profile.dungeons = new List<DungeonCompletionData>();
        }

        DungeonCompletionData bracketInformation = profile.dungeons.FirstOrDefault(find => find.difficultyIndex == bracket && find.dungeonIndex == dungeon);

        // Adds a record only when none exists for this bracket and dungeon pair, so repeat calls
        // never duplicate entries.
        if (bracketInformation == null)
        {
            bracketInformation = new DungeonCompletionData()
            {
                dungeonIndex = dungeon,
                difficultyIndex = bracket,
                completed = true
            };

            profile.dungeons.Add(bracketInformation);
            return;
        }

        bracketInformation.completed = true;

    }

    public CreatureMetadata GetCreatureById(string id)
    {
        // Returns the first creature with this id, or null.
        for (int i = 0; i < profile.creatures.Count; i++)
        {
            if (profile.creatures[i].id == id)
            {
                return profile.creatures[i];
            }
        }

        return null;
    }

    public void RemoveInventoryItem(string id)
    {
        // Removes every item with this id, not just the first.
        profile.inventory.RemoveAll(find => find.id == id);
    }

    public TeamData GetTeamData(string id)
    {
        return teams.Find(i => i.id == id);
    }



    public static void SaveJson(string name, string json)
    {
        // Writes persistentDataPath/name.json, overwriting any existing file.
        File.WriteAllText(Application.persistentDataPath + "/"+name+".json", json);
    }

}
