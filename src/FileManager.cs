/*
 * Loads game data files from the persistent data path into Database assets. Init first awaits
 * LogicFileDownloader for a bucket, then Serialize reads zees, types, abilities, dungeons and
 * config. IsDone is true only after every step has finished. Per-id files are matched to existing
 * database entries, and files with no matching entry are skipped. The nested serializable classes
 * give the JSON shapes, and Export writes such data as JSON under Assets/Resources/Data.
 */
using static FileContracts;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class FileManager : MonoBehaviour
{
    public Database database;
    
    public bool IsDone { get; private set; }

    public const string ZeesDirectory = "zees";
    public const string TypesDirectory = "types";
    public const string AbilitiesDirectory = "abilities";
    public const string StatsDirectory = "stats";
    public const string DungeonsDirectory = "dungeons";
    public const string ConfigDirectory = "config";
    
    /// <summary>
    /// For example, zee files are read from persistentDataPath + "/Files/zees".
    /// </summary>
    public static string RootDirectory => Application.persistentDataPath + "/Files";

    /// <summary>
    /// Init is async void, so callers cannot await it and must poll IsDone. If the download or
    /// serialization throws, IsDone stays false.
    /// </summary>
    public async void Init(string bucket)
    {
        IsDone = false;
        await LogicFileDownloader.Init(bucket);
        Serialize();
        IsDone = true;
    }

    private void Serialize()
    {
        SerializeZees();
        SerializeTypes();
        SerializeAbilities();
        SerializeDungeons();
        SerializeConfig();
    }

    /// <summary>
    /// A missing game.json leaves Database.Config as it was.
    /// </summary>
    private void SerializeConfig()
    {
        string filePath = RootDirectory + $"/{ConfigDirectory}/game.json";

        
        if (File.Exists(filePath))
        {
            ConfigContract dataAsJson = JsonUtility.FromJson<ConfigContract>(File.ReadAllText(filePath));
            Database.Config.AssignConfig(dataAsJson);
            SetDirty(Database.Config);
        }
    }

    /// <summary>
    /// data.json and metadata.json are optional independently. Either one can update its target
    /// without the other.
    /// </summary>
    private void SerializeDungeons()
    {
        string filePath = RootDirectory + $"/{DungeonsDirectory}/data.json";
        
        if (File.Exists(filePath))
        {
            DungeonConfig dataAsJson = JsonUtility.FromJson<DungeonConfig>(File.ReadAllText(filePath));
            Database.Dungeons.ActiveDungeon.config = dataAsJson;
            SetDirty(Database.Dungeons.ActiveDungeon);
        }
        
        filePath = RootDirectory + $"/{DungeonsDirectory}/metadata.json";
        if (File.Exists(filePath))
        {
            var dataAsJson = JsonUtility.FromJson<BracketsContract>(File.ReadAllText(filePath));
            Database.Dungeons.DungeonBrackets = dataAsJson.brackets;
            SetDirty(Database.Dungeons);
        }
    }

    /// <summary>
    /// Each file's id is looked up among the characters. On a match, the whole serverStats object
    /// is replaced.
    /// </summary>
    private void SerializeZees()
    {
        var fileData = GetFiles<ZeeServerData>(RootDirectory+$"/{ZeesDirectory}");
        foreach (var info in fileData)
        {
            var zee = Database.Characters.GetCharacter(info.id);
            if (zee != null)
            {
                zee.serverStats = info;
                SetDirty(zee);
            }
        }
    }

    void ValidateZee(ZeeData zee)
    {
        zee.serverStats.type = zee.serverStats.type.ToLower();
    }

    private void SerializeTypes()
    {
        var fileData = GetFiles<ZeeTypesData>(RootDirectory+$"/{TypesDirectory}");
        foreach (var info in fileData)
        {
            var characterType = Database.Characters.GetCharacterType(info.id);
            if (characterType != null)
            {
                characterType.serverStats = info;
                SetDirty(characterType);
            }
        }
    }
    
    /// <summary>
    /// Target and effect strings are lowercased because the TargetType, Team, EffectValueType and
    /// EffectType switches match only lowercase keys. For example, "Self" becomes "self" and maps
    /// to TargetType.Self.
    /// </summary>
    private void SerializeAbilities()
    {
        var fileData = GetFiles<ZeeAbilityData>(RootDirectory + $"/{AbilitiesDirectory}");
        foreach (var info in fileData)
        {
            var ability = Database.Characters.GetCombatAction(info.id);
            if(ability == null) continue;

            ability.serverData = info;
            ability.serverData.targetTeam = info.targetTeam.ToLower();
            ability.serverData.targetType = info.targetType.ToLower();

            for (int j = 0; j < info.effects.Count; j++)
            {
                // The ?. leaves absent effect strings null, and null falls to each switch's
                // default case.
                ability.serverData.effects[j].effectId = info.effects[j].effectId?.ToLower();
                ability.serverData.effects[j].targetStat = info.effects[j].targetStat?.ToLower();
                ability.serverData.effects[j].format = info.effects[j].format?.ToLower();
            }

            SetDirty(ability);
        }
    }
    
    /// <summary>
    /// Directory.GetFiles runs at once, takes every file without filtering by extension, and throws
    /// if the directory does not exist. Each file is read and parsed as T only when the result is
    /// enumerated.
    /// </summary>
    public IEnumerable<T> GetFiles<T>(string directory)
    {
        return Directory.GetFiles(directory)
            .Select(i=> JsonUtility.FromJson<T>(File.ReadAllText(i)));
    }
    
    private void SetDirty(UnityEngine.Object asset)
    {
    }

    public static void Export(string folder, string filename, string json)
    {
        // The writer opens in append mode, so exporting the same id again adds another JSON
        // document to the existing file.
        var writer = new StreamWriter(GetJsonPath(folder, filename), true);
        writer.WriteLine(json);
        writer.Close();
    }
    
    private static string GetJsonPath(string folder, string fileName)
    {
        // The path is relative to the working directory, and the folder is created if it is
        // missing.
        var path = "Assets/Resources/Data/" + folder;
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        return "Assets/Resources/Data/" + folder + "/" + fileName + ".json";
    }

    /// <summary>
    /// Only clears IsDone and does not unload loaded data.
    /// </summary>
    public void Reset()
    {
        IsDone = false;
    }

    [Serializable]
    public class StateEffect 
    { 
        public string effectId;
        public int maxTriggers;
        public string ability;
        public int healthPercentage;
    }

    [Serializable]
    public class ZeeServerData : ServerDataBase
    {
        public bool distributable;
        public bool isMob;
        public bool isBoss;
        public string type;
        public string[] abilities;
        public List<StateEffect> beforeTurn;
        public List<StateEffect> afterTurn;
        public string[] levels;

        /// <summary>
        /// Each levels entry holds one level's stats as comma-separated values, and the level is
        /// 1-based. For example, levels[0] = "100,20,5" gives GetHp(1)=100, GetDamage(1)=20 and
        /// GetDefense(1)=5.
        /// </summary>
        public int GetHp(int level) => int.Parse(levels[level-1].Split(',')[GetStatIndex("hp")]);
        public int GetDamage(int level) => int.Parse(levels[level-1].Split(',')[GetStatIndex("damage")]);
        public int GetDefense(int level) => int.Parse(levels[level-1].Split(',')[GetStatIndex("defense")]);
        /// <summary>
        /// Any name other than hp, damage or defense maps to -1.
        /// </summary>
        public static int GetStatIndex(string stat) => stat switch
        {
            "hp" => 0,
            "damage" => 1,
            "defense" => 2,
            _ => -1
        };
    }
    
    [Serializable]
    public class ZeeTypesData : ServerDataBase
    {
        public List<string> weakAgainst;
        public List<string> strongAgainst;
    }
    
    [Serializable]
    public class ZeeStatsData : ServerDataBase
    {
        public int damage;
        public int defense;
        public int hitpoints;
    }
    
    [Serializable]
    public class ZeeAbilityData : ServerDataBase
    {
        public string abilityName;
        public int manaCost;
        public string targetType;
        public string targetTeam;
        public List<EffectConstruction> effects;

        /// <summary>
        /// Unknown or null strings fall back to Target, and Team below falls back to Other.
        /// </summary>
        public TargetType Type => targetType switch
        {   
            "self" => TargetType.Self,
            "target" => TargetType.Target,
            "all" => TargetType.All,
            _ => TargetType.Target
        };
        
        public Team Team => targetTeam switch
        {
            "same" => Team.Same,
            "other" => Team.Other,
            _ => Team.Other
        };
    }

    [Serializable]
    public class ServerDataBase
    {
        public string id;
        
        /// <summary>
        /// Writes pretty-printed JSON to the group folder, using id as the file name.
        /// </summary>
        public void Export(string group)
        {
            FileManager.Export(group, id, JsonUtility.ToJson(this, true));
        }

        public virtual void Import()
        {

        }
    }
}

[Serializable]
public class EffectConstruction
{
    public string effectId;
    public int turns = 1;
    public float value;
    public string targetStat;
    public bool stun;
    public bool removeBuffs;
    public bool removeDebuffs;
    public int repeat;
    public string format;
    public List<string> spawnCreatures;
    
    bool HasValue => value > 0;
    bool HasTargetStat => !string.IsNullOrEmpty(targetStat);
    bool HasRepeat => repeat > 0;
    bool HasFormat => !string.IsNullOrEmpty(format);
    /// <summary>
    /// Matches the lowercase strings that SerializeAbilities produces. Anything else counts as a
    /// plain value.
    /// </summary>
    public EffectValueType Format => format switch
    {
        "percentageoftarget" => EffectValueType.PercentageOfTarget,
        "percentageofinvoker" => EffectValueType.PercentageOfInvoker,
        _=> EffectValueType.Value
    };
    
    /// <summary>
    /// Unrecognized or null ids map to EffectType.None.
    /// </summary>
    public EffectType EffectId => effectId switch
    {
        "bless"=> EffectType.Bless,
        "stealth"=> EffectType.Stealth,
        "taunt"=> EffectType.Taunt,
        "deflect"=> EffectType.Deflect,
        "stun"=> EffectType.Stun,
        "curse" => EffectType.Curse,
        "heal" => EffectType.Heal, 
        "damage" => EffectType.Damage, 
        "spawn" => EffectType.Spawn,
        "buff" => EffectType.Buff,
        "debuff" => EffectType.Debuff,
        "shield" => EffectType.Shield,
        "burn" => EffectType.Burn,
        "heal_overtime" => EffectType.HealOverTime,
        "damage_overtime" => EffectType.DamageOverTime,
        "reflect" => EffectType.Reflect,
        "block_shield" => EffectType.BlockShield,
        _=> EffectType.None
    };
}
