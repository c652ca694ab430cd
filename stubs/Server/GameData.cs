// Stand-in for the game's servers: reads the game data it also serves in the file bucket
// (zees, types, abilities, dungeons, config) so battles use the same numbers as the client.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace StandInServer
{
    public class ZeeFile
    {
        public string id;
        public bool distributable;
        public bool isMob;
        public bool isBoss;
        public string type;
        public string[] abilities;
        public string[] levels;
    }

    public class TypeFile
    {
        public string id;
        public List<string> weakAgainst;
        public List<string> strongAgainst;
    }

    public class EffectFile
    {
        public string effectId;
        public int turns = 1;
        public float value;
        public string targetStat;
        public int repeat;
        public string format;
    }

    public class AbilityFile
    {
        public string id;
        public int manaCost;
        public string targetType;
        public string targetTeam;
        public List<EffectFile> effects;
    }

    public class TileFile
    {
        public int minEnemies;
        public int maxEnemies;
        public string tileVisual;
        public string customEnemies;
        public string boss;
        public List<int> bracketLevels;
    }

    public class DungeonInfoFile
    {
        public List<TileFile> predefinedTiles;
    }

    public class DungeonFile
    {
        public string dungeonId;
        public string dungeonName;
        public List<DungeonInfoFile> dungeonsList;
        public List<string> enemies;
    }

    public class BracketFile
    {
        public int minLevel;
        public int maxLevel;
        public int[] exp;
        public int[] secondary;
    }

    public class BracketsFile
    {
        public List<BracketFile> brackets;
    }

    public class ConfigFile
    {
        public int MAX_ENERGY = 100;
        public int ENERGY_PER_DUNGEON = 10;
        public int UPGRADE_PRICE_CURRENCY_ID = 2;
        public int DUNGEON_REWARDS_CURRENCY_ID = 2;
        public int PVP_STAKING_CURRENCY = 6;
    }

    internal class GameData
    {
        public string Root;
        public Dictionary<string, ZeeFile> Zees = new Dictionary<string, ZeeFile>();
        public Dictionary<string, TypeFile> Types = new Dictionary<string, TypeFile>();
        public Dictionary<string, AbilityFile> Abilities = new Dictionary<string, AbilityFile>();
        public DungeonFile Dungeon;
        public List<BracketFile> Brackets = new List<BracketFile>();
        public ConfigFile Config = new ConfigFile();

        public static GameData Load(string root)
        {
            var d = new GameData { Root = root };
            foreach (var z in ReadAll<ZeeFile>(root, "zees")) if (!string.IsNullOrEmpty(z.id)) d.Zees[z.id] = z;
            foreach (var t in ReadAll<TypeFile>(root, "types")) if (!string.IsNullOrEmpty(t.id)) d.Types[t.id.ToLowerInvariant()] = t;
            foreach (var a in ReadAll<AbilityFile>(root, "abilities")) if (!string.IsNullOrEmpty(a.id)) d.Abilities[a.id] = a;
            d.Dungeon = J.ReadFile<DungeonFile>(Path.Combine(root, "dungeons", "data.json"));
            var brackets = J.ReadFile<BracketsFile>(Path.Combine(root, "dungeons", "metadata.json"));
            if (brackets != null && brackets.brackets != null) d.Brackets = brackets.brackets;
            d.Config = J.ReadFile<ConfigFile>(Path.Combine(root, "config", "game.json")) ?? new ConfigFile();
            if (!d.Abilities.ContainsKey("direct_attack"))
            {
                d.Abilities["direct_attack"] = new AbilityFile
                {
                    id = "direct_attack", targetType = "target", targetTeam = "other",
                    effects = new List<EffectFile> { new EffectFile { effectId = "damage", value = 1, format = "percentageofinvoker" } }
                };
            }
            return d;
        }

        static IEnumerable<T> ReadAll<T>(string root, string folder) where T : class
        {
            var dir = Path.Combine(root, folder);
            if (!Directory.Exists(dir)) yield break;
            foreach (var f in Directory.GetFiles(dir, "*.json").OrderBy(x => x, StringComparer.Ordinal))
            {
                var item = J.ReadFile<T>(f);
                if (item != null) yield return item;
            }
        }

        public ZeeFile Zee(string id)
        {
            ZeeFile z;
            if (id != null && Zees.TryGetValue(id, out z)) return z;
            return new ZeeFile { id = id, type = "", abilities = new string[0], levels = new[] { "60,12,5" } };
        }

        /// <summary>Base hp, damage, defense at a 1-based level; levels past the table use the last row.</summary>
        public int[] BaseStats(string zeeId, int level)
        {
            var z = Zee(zeeId);
            var rows = z.levels != null && z.levels.Length > 0 ? z.levels : new[] { "60,12,5" };
            var row = rows[Math.Clamp(level - 1, 0, rows.Length - 1)].Split(',');
            var r = new int[3];
            for (int i = 0; i < 3; i++) r[i] = i < row.Length && int.TryParse(row[i].Trim(), out var v) ? v : 1;
            return r;
        }

        /// <summary>The ability a creature uses at an evolution (1-based), as the client picks it.</summary>
        public string AbilityFor(string zeeId, int evolution)
        {
            var z = Zee(zeeId);
            if (z.abilities == null || z.abilities.Length == 0) return "direct_attack";
            int i = evolution - 1;
            if (i < 0 || i >= z.abilities.Length) i = 0;
            return z.abilities[i];
        }

        /// <summary>Type advantage of an attacker's type over a target's: 1 strong, -1 weak, 0 neutral.</summary>
        public int Advantage(string attackerType, string targetType)
        {
            TypeFile t;
            if (attackerType == null || targetType == null || !Types.TryGetValue(attackerType.ToLowerInvariant(), out t)) return 0;
            var target = targetType.ToLowerInvariant();
            if (t.strongAgainst != null && t.strongAgainst.Any(x => string.Equals(x, target, StringComparison.OrdinalIgnoreCase))) return 1;
            if (t.weakAgainst != null && t.weakAgainst.Any(x => string.Equals(x, target, StringComparison.OrdinalIgnoreCase))) return -1;
            return 0;
        }

        public List<string> PlayableZees()
        {
            var list = Zees.Values.Where(z => z.distributable && !z.isMob && !z.isBoss).Select(z => z.id).ToList();
            if (list.Count == 0) list = Zees.Keys.ToList();
            if (list.Count == 0) list.Add("zee_fire");
            return list;
        }

        public int DungeonCount { get { return Dungeon != null && Dungeon.dungeonsList != null ? Dungeon.dungeonsList.Count : 0; } }

        public List<TileFile> Tiles(int dungeonIndex)
        {
            if (DungeonCount == 0) return new List<TileFile> { new TileFile { minEnemies = 1, maxEnemies = 2, customEnemies = "", boss = "" } };
            var info = Dungeon.dungeonsList[Math.Clamp(dungeonIndex, 0, DungeonCount - 1)];
            return info.predefinedTiles != null && info.predefinedTiles.Count > 0 ? info.predefinedTiles : new List<TileFile> { new TileFile { minEnemies = 1, maxEnemies = 2 } };
        }

        public BracketFile Bracket(int index)
        {
            if (Brackets.Count == 0) return new BracketFile { minLevel = 1, maxLevel = 99, exp = new[] { 50 }, secondary = new[] { 30 } };
            return Brackets[Math.Clamp(index, 0, Brackets.Count - 1)];
        }
    }
}
