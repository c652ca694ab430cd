/*
 * Asset holding one dungeon's config; ToJson writes that config as JSON at error log level.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Dungeon", menuName = "Scriptable objects/Dungeon Construction", order = 1)]
public class Dungeon : ScriptableObject
{
    public DungeonConfig config;

    public void ToJson()
    {
        Debug.LogError(JsonUtility.ToJson(config));
    }
}
