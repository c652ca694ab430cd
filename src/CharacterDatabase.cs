/*
 * Stores character, type, stat, world-avatar and ability data as one asset, with lookups by id.
 * Abilities are copied into an id-keyed dictionary by InitAbilities, and GetCombatAction reads
 * that dictionary, so InitAbilities must run first. It also clears stored selfie images, writes a
 * JSON character list through SaveData.SaveJson, and during play asks PhotoStudio for one photo
 * per character.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.AddressableAssets;



[CreateAssetMenu(fileName = "CharacterDatabase", menuName = "Scriptable objects/Database/Characters", order = 0)]
public class CharacterDatabase : ScriptableObject
{
    public const string DefaultWorldAvatar = "meebit";

    public List<ZeeData> characters;
    public List<CharacterType> characterTypes;
    public List<string> availableStats;
    public List<WorldAvatar> worldAvatars;

    [SerializeField]
    private List<CombatAction> CustomAbilities;
    public List<CombatAction> Abilities => CustomAbilities;

    /// <summary>
    /// Stays null until InitAbilities assigns it, so calling GetCombatAction before that throws a
    /// NullReferenceException.
    /// </summary>
    public Dictionary<string, CombatAction> AbilityActions;

    private void CollectAbilities()
    {
        // Logs how many CombatAction objects are loaded, assets included. Nothing is stored.
        UnityEngine.Object[] objects = Resources.FindObjectsOfTypeAll(typeof(CombatAction));

        Debug.LogError("items : " + objects.Length);
    }

    public void InitAbilities()
    {
        AbilityActions = GetAllAbilities();
    }


    public Dictionary<string, CombatAction> GetAllAbilities()
    {
        Dictionary<string, CombatAction> dic = new Dictionary<string, CombatAction>();

        for (int i = 0; i < CustomAbilities.Count; i++)
        {
            // Keys come from each ability's server id. Dictionary.Add throws ArgumentException on
            // a repeated id, so ids in CustomAbilities must be unique.
            dic.Add(CustomAbilities[i].serverData.id, CustomAbilities[i]);
        }

        return dic;
    }

    public CombatAction GetCombatAction(string id)
    {
        // An unknown id yields null rather than throwing.
        if (AbilityActions.ContainsKey(id))
        {
            return AbilityActions[id];
        }

        return null;
    }

    public ZeeData GetCharacter(string id) 
    {
        // List.Find returns the first match in list order, or null when no entry has this id.
        // GetWorldAvatar and GetCharacterType behave the same way.
        return characters.Find(i => i.id == id);
    }

    public WorldAvatar GetWorldAvatar(string id)
    {
        return worldAvatars.Find(i => i.id == id);
    }

    public CharacterType GetCharacterType(string id)
    {
        return characterTypes.Find(i => i.id == id);
    }

    [Serializable]
    public class WorldAvatar
    {
        public string id;
        public Sprite icon;
        public AssetReference asset;
    }
    
    public Texture2D DeleteAllCharacterSelfies()
    {
        string selfiePath = Application.persistentDataPath + "/Character selfies";
        // Creating the folder when it is missing lets GetFiles below run without a
        // missing-directory exception.
        if (!Directory.Exists(selfiePath))
        {
            Directory.CreateDirectory(selfiePath);
        }

        DirectoryInfo dir = new DirectoryInfo(selfiePath);

        foreach (FileInfo file in dir.GetFiles())
        {
            file.Name.Replace(".png", string.Empty);
            file.Delete();
        }
        // Every file in the selfie folder is gone by this point, and the return value is always
        // null.
        return null;
    }

    /// <summary>
    /// Each character gets an empty attributes array.
    /// </summary>
    private void ExportCharacterAttributeMapping()
    {
        StringBuilder json = new StringBuilder();

        json.Append("{\"characters\":[");

        foreach (var item in characters)
        {
            json.Append("{\"id\":\"" + item.id + "\",");

            json.Append("\"attributes\":[");

            if (json[json.Length - 1] == ',') json.Remove(json.Length - 1, 1);

            json.Append("]},");
        }

        // Drops the comma after the last character object before closing the array. For ids a and
        // b the result is {"characters":[{"id":"a","attributes":[]},{"id":"b","attributes":[]}]}.
        json.Remove(json.Length - 1, 1);
        json.Append("]}");

        // Written as "Character attributes.json" under persistentDataPath, replacing any earlier
        // export.
        SaveData.SaveJson("Character attributes", json.ToString());
    }

    /// <summary>
    /// This allows us to use the photostudio system to create all our new cache textures
    /// </summary>
    public void TakePhotoAtRuntime()
    {
        // Outside play mode no photos are requested.
        if (!Application.isPlaying)
        {
            return;
        }
        for (int i = 0; i < characters.Count; i++)
        {
            // Each request builds a fixed, non-random level 1, evolution 1 creature of this
            // character, under a fresh GUID as its unique id.
            CreatureMetadata md = new CreatureMetadata(new CreatureMetadata.CreatureBuildSettings()
            {
                prefferedLevel = 1,
                prefferedEvolution = 1,
                uniqueId = Guid.NewGuid().ToString(),
                prefferedCreatureId = characters[i].id,
                noRandom = true
            });

            // Requests run asynchronously, and PhotoReady receives each finished texture with its
            // id.
            PhotoStudio.Instance.GetPhotoAsync(md, PhotoReady);
        }
    }

    private void PhotoReady(Texture2D tex, string id)
    {
        Debug.LogError("photo ready!" + id);
    }
}
