/*
 * Asset listing every dungeon, the level brackets and the spawn points. ActiveDungeon looks up the
 * dungeon whose config id equals Settings.activeDungeon.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "Sandbox Database", menuName = "Scriptable objects/Database/Sandbox", order = 0)]
public class DungeonsDatabase : ScriptableObject
{
    public SandboxSettings Settings;
    public Dungeon ActiveDungeon
    {
        get { return GetDungeonData(Settings.activeDungeon); }
    }

    public List<Dungeon> Dungeons;
    public List<DungeonBracket> DungeonBrackets;
    public List<Vector3> spawnPoints;

    public Dungeon GetDungeonData(string id)
    {
        // Returns the first dungeon with that id, or null when none matches.
        return Dungeons.FirstOrDefault(find => find.config.dungeonId == id);
    }

    public void BracektsToJson()
    {
        // JsonUtility cannot serialize a bare list as the root, so the brackets are wrapped in an
        // object first.
        WrapperForBrackets wrapper = new WrapperForBrackets();
        wrapper.Bracekts = DungeonBrackets;
        Debug.LogError(JsonUtility.ToJson(wrapper));
    }

    [System.Serializable]
    public class WrapperForBrackets
    {
        public List<DungeonBracket> Bracekts;
    }
}
