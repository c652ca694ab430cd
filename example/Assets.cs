// The start: loads the data assets (ScriptableObjects) from the JSON files in src/Data through
// JsonUtility.FromJsonOverwrite, as the engine reads an asset file. Art is blank (the scene filler's blanks).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;

public static class Assets
{
    public static string DataDir = Path.Combine(AppContext.BaseDirectory, "Data");

    public static ConnectionProfile Profile;
    public static Database Database;
    public static GamePoolingData Pooling;
    public static List<WorldTileSettings> TileSettings = new List<WorldTileSettings>();
    public static TextAsset DefaultLanguage;

    /// <summary>Loads every data asset; fields that hold art get blanks; the body models are registered with Addressables.</summary>
    public static void LoadAll()
    {
        Profile = Load<ConnectionProfile>("ConnectionProfile.json");
        Database = Load<Database>("Database.json");
        Pooling = Load<GamePoolingData>("GamePoolingData.json");
        TileSettings = LoadList<WorldTileSettings>("WorldTileSettings.json");
        DefaultLanguage = new TextAsset(File.ReadAllText(Path.Combine(DataDir, "en.json")));

        foreach (var so in new ScriptableObject[] { Database.characterDatabase, Database.audioDatabase, Database.spritesDatabase,
                     Database.colorDatabase, Database.prefabDatabase, Database.dungeonsDatabase, Database.materialsDatabase,
                     Database.itemsDatabase, Database.configDatabase, Pooling })
            SceneFiller.Fill(so);
        foreach (var t in TileSettings) SceneFiller.Fill(t);
        foreach (var a in Database.characterDatabase.Abilities) SceneFiller.Fill(a);
        foreach (var c in Database.characterDatabase.characters) SceneFiller.Fill(c);
        foreach (var c in Database.characterDatabase.characterTypes) SceneFiller.Fill(c);
        BlankClips(Database.audioDatabase);
        foreach (var t in TileSettings) BlankClips(t);
        foreach (var c in Database.characterDatabase.characters) BlankClips(c);

        RegisterModels();
        MakePoolPrefabs();

        // effect prefabs listed by key only: blank effects
        var spin = Database.prefabDatabase.DungeonSpinFxes;
        foreach (var key in new List<string>(spin.Keys))
            if (spin[key] == null) spin[key] = SceneFiller.NewTemplate("SpinFx_" + key);
        // the abilities' effects are art: each ability without one gets a blank effect for its first effect id
        // (the basic attack a run-in, the others a spark on the targets lasting 1 s)
        var spark = SceneFiller.NewTemplate("Spark", typeof(ParticleSystem));
        foreach (var a in Database.characterDatabase.Abilities)
        {
            if (a.abilityEffects == null) a.abilityEffects = new SerializableDictionary<string, ZeeVfxSystem>();
            if (a.abilityEffects.Count > 0) continue;
            var fx = SceneFiller.NewTemplate("Fx_" + a.name, typeof(ZeeVfxSystem)).GetComponent<ZeeVfxSystem>();
            fx.FxList = new List<ZeeVfxSystem.ZeeVfxSequenceItem> { new ZeeVfxSystem.ZeeVfxSequenceItem
            {
                vfxType = a.name == "direct_attack" ? ZeeVfxSystem.ZeeVfxType.Move : ZeeVfxSystem.ZeeVfxType.Effect,
                effectPrefab = spark, hasOnHitAnimation = true, continuationType = ZeeVfxSystem.ZeeVfxContinuationType.staticTime, timeOffset = 1f,
            } };
            a.abilityEffects[a.Effects != null && a.Effects.Count > 0 ? a.Effects[0].effectId : "damage"] = fx;
        }
    }

    /// <summary>Sounds are art: a sound asset without clips gets blank ones named after it (a loop one of 2 min, others
    /// three of 1 s, so that a pick can skip the last one played). Its optional mixer override is its own group (the
    /// scene filler would give it a blank one).</summary>
    static void BlankClips(ScriptableObject so)
    {
        foreach (var f in so.GetType().GetFields())
            if (f.GetValue(so) is AudioData a && (a.clips == null || a.clips.Count == 0))
            {
                var db = Database.audioDatabase;
                a.customMixer = a.group == AudioGroup.Background ? db.BackgroundGroup : a.group == AudioGroup.Ambiance ? db.AmbianceGroup : db.EffectsGroup;
                a.clips = new List<AudioClip>();
                for (int i = 1; i <= (a.loop ? 1 : 3); i++)
                    a.clips.Add(AudioClip.Create(a.loop ? a.name : a.name + "_" + i, 44100 * (a.loop ? 120 : 1), 1, 44100, false));
            }
    }

    /// <summary>Pool entries name their prefab by id: "tile_X" is a world tile using the tile settings named X.</summary>
    static void MakePoolPrefabs()
    {
        for (int i = 0; i < Pooling.Objects.Length; i++)
        {
            var entry = Pooling.Objects[i];
            if (entry.Prefab != null) continue;
            if (entry.genericId.StartsWith("tile_"))
            {
                var tpl = SceneFiller.NewTemplate(entry.genericId, typeof(WorldTile));
                var tile = tpl.GetComponent<WorldTile>();
                tile.settings = TileSettings.Find(t => t.name == entry.genericId.Substring(5));
                SceneFiller.Fill(tpl);
                entry.Prefab = tpl;
            }
            else
            {
                entry.Prefab = SceneFiller.NewTemplate(entry.genericId);
            }
            Pooling.Objects[i] = entry;
        }
    }

    public static T Load<T>(string file) where T : ScriptableObject
    {
        var json = JObject.Parse(File.ReadAllText(Path.Combine(DataDir, file)));
        return (T)FromJson(typeof(T), json, Path.GetFileNameWithoutExtension(file));
    }

    /// <summary>A file holding {"items":[...]} with one asset per entry.</summary>
    public static List<T> LoadList<T>(string file) where T : ScriptableObject
    {
        var json = JObject.Parse(File.ReadAllText(Path.Combine(DataDir, file)));
        var list = new List<T>();
        foreach (var item in (JArray)json["items"]) list.Add((T)FromJson(typeof(T), (JObject)item, typeof(T).Name));
        return list;
    }

    /// <summary>
    /// Creates the asset and overwrites it from the JSON. A field that holds other ScriptableObjects (one, a list or
    /// an array) can't be read by JsonUtility (it keeps instance ids): its JSON objects become new assets here.
    /// </summary>
    static ScriptableObject FromJson(Type type, JObject json, string name)
    {
        var so = ScriptableObject.CreateInstance(type);
        so.name = (string)json["name"] ?? name;
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (var t = type; t != null && t != typeof(ScriptableObject); t = t.BaseType)
            foreach (var f in t.GetFields(flags))
            {
                var prop = json.Property(f.Name);
                if (prop == null) continue;
                var ft = f.FieldType;
                if (typeof(ScriptableObject).IsAssignableFrom(ft))
                {
                    if (prop.Value is JObject o) f.SetValue(so, FromJson(ft, o, f.Name));
                    prop.Remove();
                    continue;
                }
                var elem = ft.IsArray ? ft.GetElementType() : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
                if (elem == null || !typeof(ScriptableObject).IsAssignableFrom(elem)) continue;
                var items = new List<object>();
                foreach (var item in (JArray)prop.Value) items.Add(FromJson(elem, (JObject)item, elem.Name));
                IList list = ft.IsArray ? (IList)Array.CreateInstance(elem, items.Count) : (IList)Activator.CreateInstance(ft);
                for (int i = 0; i < items.Count; i++)
                {
                    if (ft.IsArray) list[i] = items[i];
                    else list.Add(items[i]);
                }
                f.SetValue(so, list);
                prop.Remove();
            }
        JsonUtility.FromJsonOverwrite(json.ToString(), so);
        return so;
    }

    /// <summary>
    /// The creature bodies and world avatars are addressable prefabs in the game: each AssetReference key named in
    /// the database gets a blank model (a template with a BodyBehaviour) that loads give back.
    /// </summary>
    static void RegisterModels()
    {
        foreach (var zee in Database.characterDatabase.characters)
        {
            if (zee.bodyAssets == null) zee.bodyAssets = new List<AssetReference>();
            if (zee.bodyAssets.Count == 0) zee.bodyAssets.Add(new AssetReference("body_" + zee.id));
            foreach (var r in zee.bodyAssets)
            {
                var body = ScriptableObject.CreateInstance<Body>();
                body.name = r.AssetGUID;
                body.prefab = Model(r.AssetGUID);
                // per attribute slot one visual per stat, each with a blank mesh per rarity
                for (int i = 0; i < body.attributes.Length; i++)
                {
                    body.attributes[i] = new Body.AttributeType { items = new List<Body.Attribute>() };
                    foreach (var stat in Database.characterDatabase.availableStats)
                    {
                        var attribute = new Body.Attribute { id = stat };
                        for (int rarity = 0; rarity < attribute.mesh.Length; rarity++)
                            attribute.mesh[rarity] = new Mesh { name = stat + "_" + rarity };
                        body.attributes[i].items.Add(attribute);
                    }
                }
                Addressables.Register(r.AssetGUID, body);
            }
        }
        foreach (var avatar in Database.characterDatabase.worldAvatars)
        {
            if (avatar.asset == null || string.IsNullOrEmpty(avatar.asset.AssetGUID)) avatar.asset = new AssetReference("avatar_" + avatar.id);
            Addressables.Register(avatar.asset.AssetGUID, Model(avatar.asset.AssetGUID));
        }
    }

    /// <summary>A blank model: BodyBehaviour with its animator and four attribute renderers, the rest from the scene filler.</summary>
    static GameObject Model(string name)
    {
        var tpl = SceneFiller.NewTemplate(name, typeof(BodyBehaviour), typeof(Animator));
        var body = tpl.GetComponent<BodyBehaviour>();
        for (int i = 0; i < body.attributes.Length; i++)
        {
            var part = new GameObject("attribute" + i, typeof(SkinnedMeshRenderer));
            part.transform.SetParent(tpl.transform, false);
            body.attributes[i] = part.GetComponent<SkinnedMeshRenderer>();
        }
        body.mainMesh = new GameObject("mainMesh", typeof(SkinnedMeshRenderer)).GetComponent<SkinnedMeshRenderer>();
        body.mainMesh.transform.SetParent(tpl.transform, false);
        SceneFiller.Fill(tpl);
        return tpl;
    }
}
