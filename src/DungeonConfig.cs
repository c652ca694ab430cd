/*
 * Serializable data classes that describe dungeons. A config lists dungeon infos, each an ordered
 * list of predefined tiles, and each tile names its enemies and boss by character id. Tile
 * properties resolve those ids through Database.Characters on every read, so they reflect the
 * character database at that moment.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class DungeonStage
{
    public List<CreatureMetadata> creatures;
    public void AddCreature()
    {
        // Creates the list lazily, and each new creature gets a fresh GUID string so that no two
        // share a uniqueId.
        if (creatures == null)
        {
            creatures = new List<CreatureMetadata>();
        }
        CreatureMetadata.CreatureBuildSettings creatureBuildSettings = new CreatureMetadata.CreatureBuildSettings();
        creatureBuildSettings.uniqueId = System.Guid.NewGuid().ToString();
        creatures.Add(new CreatureMetadata(creatureBuildSettings));
    }
}

[System.Serializable]
public class DungeonConfig
{
    public string dungeonId;
    public string dungeonName;

    public List<DungeonInfo> dungeonsList;
    public List<string> enemies;
}

[System.Serializable]
public class DungeonInfo
{
    public List<DungeonInfoPredefined> predefinedTiles;
    public int TotalTiles { get { return predefinedTiles.Count; } }

    /// <summary>
    /// Returns null for a missing list or an index past the end; callers must pass a non-negative
    /// index, since only the upper bound is checked.
    /// </summary>
    public DungeonInfoPredefined GetTile(int stageIndex)
    {
        if (predefinedTiles == null)
        {
            return null;
        }

        if (stageIndex >= predefinedTiles.Count)
        {
            return null;
        }

        return predefinedTiles[stageIndex];
    }

    public bool ContainsBoss()
    {
        // Stops at the first tile with a non-empty boss id.
        for (int i = 0; i < predefinedTiles.Count; i++)
        {
            if (!string.IsNullOrEmpty(predefinedTiles[i].boss))
            {
                return true;
            }
        }

        return false;
    }

    public string FirstTileVisual()
    {
        // Requires at least one tile.
        return predefinedTiles[0].tileVisual;
    }
}

[System.Serializable]
public class DungeonEnemyMeta
{
    public ZeeData zee;
    /// <summary>
    /// The Range attributes limit these Inspector sliders to 0 through 1.
    /// </summary>
    [Range(0f, 1f)] public float startStageIndex;
    [Range(0f, 1f)] public float startTileIndex;
}


[System.Serializable]
public class DungeonInfoPredefined
{
    public int minEnemies;
    public int maxEnemies;
    public string tileVisual;

    public string customEnemies;
    public ZeeData[] CustomEnemies
    {
        // Splits the comma-separated ids and drops empty pieces, so "a,,b" resolves "a" and "b"; a
        // new array is built on each access.
        get { return customEnemies
                .Split(",")
                .Where(find => !string.IsNullOrEmpty(find))
                .Select(find => Database.Characters.GetCharacter(find))
                .ToArray(); }
    }

    public string boss;
    public List<int> bracketLevels;
    public ZeeData Boss { get { return Database.Characters.GetCharacter(boss); } }
}

[System.Serializable]
public class DungeonBracket
{
    public int minLevel;
    public int maxLevel;
    public int[] exp;
    public int[] secondary;
}
