/*
 * Describes a creature type with server stats, display sprites and int2 stat bounds, and answers
 * matchup questions by scanning the server's strong-against and weak-against id lists.
 */
using UnityEngine;
using Unity.Mathematics;

[CreateAssetMenu(fileName = "Element", menuName = "Scriptable objects/Characters/Type", order = 0)]
public class CharacterType : ScriptableObject
{
    public FileManager.ZeeTypesData serverStats;
    public string id;

    /// <summary>
    /// The colour is looked up by the lowercased id, so ids differing only in case share a colour.
    /// </summary>
    public Color Color => Database.Colors.creatureTypeColors.GetColor(id.ToString().ToLower());

    public Sprite icon;
    public Sprite banner;
    public Sprite background;
    public Sprite iconBackground;

    public int2 hitpointsBounds;
    public int2 damageBounds;
    public int2 speedBounds;
    public int2 karmaBounds;



    public bool IsStrongAgainst(string compareTo)
    {
        // Linear scan with exact, case-sensitive string comparison. An empty list means false.
        for (int i = 0; i < serverStats.strongAgainst.Count; i++)
        {
            if (serverStats.strongAgainst[i] == compareTo)
            {
                return true;
            }
        }

        return false;
    }

    public bool IsWeakAgainst(string compareTo)
    {
        for (int i = 0; i < serverStats.weakAgainst.Count; i++)
        {
            if (serverStats.weakAgainst[i] == compareTo)
            {
                return true;
            }
        }

        return false;
    }

    public bool IsISame(CharacterType compareTo)
    {
        // Reference equality: two distinct assets with the same id are not the same.
        return this == compareTo;
    }
}
