/*
 * Serializable dungeon data: name and id, infinity flag, stage count, level bounds, user metadata,
 * an enemy list and one boss.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class DungeonModel
{
    public string id;
    public string name;
    public bool infinity;
    public UserMetadata dungeonUserMeta;
    public int maxStages;
    public int minLevel;
    public int maxLevel;    
    public List<ZeeData> Enemies;
    public ZeeData Boss;

    private bool IsNotInfinity()
    {
        return !infinity;
    }
}
