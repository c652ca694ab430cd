/*
 * Creates and evolves creatures on the displayed CreatureController and charges secondary currency
 * for each. Instance points to the most recent object to run Awake. Create builds new metadata
 * with a fresh GUID, adds it to the player's creatures and pays createPrice. Evolve raises the
 * evolution and the rarity of one random attribute, then pays evolvePrice. Both refresh the
 * creator UI and the coin display afterwards.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;


public class CreatorManager : MonoBehaviour
{
    public static CreatorManager Instance { get; private set; }

    [FormerlySerializedAs("character")]
    public CreatureController creature;

    void Awake()
    {
        Instance = this;
    } 
    
    /// <summary>
    /// Build settings allow any type at evolution 1 and level 1, with no dungeon mobs. The GUID
    /// makes each created creature's id unique.
    /// </summary>
    public void Create() 
    {
        var buildSettings = new CreatureMetadata.CreatureBuildSettings()
        {
            onlyDistributables = false,
            includeDungeonMobs = false,
            prefferedEvolution = 1,
            prefferedLevel = 1,
            prefferedType = "",
            uniqueId = Guid.NewGuid().ToString()
        };
        
        var data = new CreatureMetadata(buildSettings);
        
        creature.Init(data, string.Empty, 0);
        
        GameManager.Data.Creatures.Add(data);
        GameManager.Data.SpendCurrency(Database.Dungeons.Settings.createPrice, ItemType.SecondaryCurrency, "unknown", "unknown");
        UICreator.Instance.InitForCreate(data);
        UIMain.Instance.ZeeCoins.Refresh();
    }

    public void Evolve(CreatureMetadata data)
    {
        // The message below uses the new value, so evolving from 1 reports "evolution 2".
        data.evolution++;
        // Range with int arguments excludes its upper bound, so any attribute can be picked.
        data.attributes[UnityEngine.Random.Range(0, data.attributes.Length)].rarity += 1;

        GameManager.Data.SpendCurrency(Database.Dungeons.Settings.evolvePrice, ItemType.SecondaryCurrency, "unknown", "unknown");        
        creature.Init(data, string.Empty, 0);
        UICreator.Instance.InitForEvolve(data);
        UIMain.Instance.ZeeCoins.Refresh();
        GameManager.AddSystemMessage($"Zee evolved to evolution {data.evolution}!", SystemMessages.MessageType.success);
    }

}
