/*
 * Root asset that groups the separate database assets and offers a static shortcut to each. Every
 * shortcut walks DatabaseInstance.Instance.data on each call, so it works only once that instance
 * and its data are assigned. A sub-database field left unassigned comes back as null.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Database", menuName = "Scriptable objects/Database", order = 0)]
public class Database : ScriptableObject
{
    public CharacterDatabase characterDatabase;
    public AudioDatabase audioDatabase;
    public SpritesDatabase spritesDatabase;
    public ColorDatabase colorDatabase;
    public PrefabDatabase prefabDatabase;
    public DungeonsDatabase dungeonsDatabase;
    public MaterialsDatabase materialsDatabase;
    public ItemsDatabase itemsDatabase;
    public ConfigDatabase configDatabase;

    /// <summary>
    /// Every other static property goes through this one.
    /// </summary>
    public static Database Instance { get { return DatabaseInstance.Instance.data; } }
    public static AudioDatabase Audio { get { return Instance.audioDatabase; } }
    public static SpritesDatabase Sprites { get { return Instance.spritesDatabase; } }
    public static ColorDatabase Colors { get { return Instance.colorDatabase; } }
    public static CharacterDatabase Characters { get { return Instance.characterDatabase; } }
    public static PrefabDatabase Prefabs { get { return Instance.prefabDatabase; } }
    public static DungeonsDatabase Dungeons { get { return Instance.dungeonsDatabase; } }
    public static MaterialsDatabase Materials { get { return Instance.materialsDatabase; } }
    public static ItemsDatabase Items { get { return Instance.itemsDatabase; } }
    public static ConfigDatabase Config { get { return Instance.configDatabase; } }
}
