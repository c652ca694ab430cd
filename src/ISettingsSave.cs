/*
 * Defines two serializable settings records that write themselves as JSON through FileSaveManager,
 * under the names SimpleUserSettings and KeyBindingsSettings.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class SimpleUserSettingsClass
{
    public int musicLevel;
    public int soundLevel;
    public int ambianceLevel;
    public int qualityLevel;
    public int fpsLevel;
    public int lobbyMovement;
    
    public bool watchedIntro;

    public string language;

    public const int defaultMusicLevel = 100;
    public const int defaultSoundLevel = 100;
    public const int defaultAmbianceLevel = 100;
    public const int defaultQualityLevel = 1;
    public const int defaultFps = 1;
    public const int defaultLobbyMovement = 0;

    /// <summary>
    /// Sets every level to its default and the language to en; watchedIntro keeps its false
    /// default.
    /// </summary>
    public SimpleUserSettingsClass()
    {
        musicLevel      = defaultMusicLevel;
        soundLevel      = defaultSoundLevel;
        ambianceLevel   = defaultAmbianceLevel;
        fpsLevel        = defaultFps;
        qualityLevel    = defaultQualityLevel;
        lobbyMovement   = defaultLobbyMovement;
      
        language = "en";
    }

    public void Save()
    {
        var json = JsonUtility.ToJson(this);
        FileSaveManager.SaveSettings(json, "SimpleUserSettings");
    }
}

[System.Serializable]
public class KeyBindingsSettingsClass
{
    /// <summary>
    /// Bindings are kept as a list of key and value pairs, since JsonUtility does not serialize
    /// dictionaries.
    /// </summary>
    [System.Serializable]
    public class KeyBindingsSettingsClassItem
    {
        public string key;
        public string binding;
    }

    /// <summary>
    /// Returns the binding of the first item with that key, or null when none matches.
    /// </summary>
    public string GetBinding(string key)
    {
        return bindings.FirstOrDefault(find => find.key == key)?.binding;
    }

    /// <summary>
    /// Recreates the list if it was set to null, then updates the first item with the key or
    /// appends a new one. Later duplicates of the same key are left as they are.
    /// </summary>
    public void AddOrOverride(string key, string value)
    {
        if (bindings == null)
        {
            bindings = new List<KeyBindingsSettingsClassItem>();
        }

        var item = bindings.FirstOrDefault(find => find.key == key);

        if (item == null)
        {
            item = new KeyBindingsSettingsClassItem();
            bindings.Add(item);
        }

        item.key = key;
        item.binding = value;
    }

    public List <KeyBindingsSettingsClassItem> bindings = new List<KeyBindingsSettingsClassItem>();
    
    public void Save()
    {
        var json = JsonUtility.ToJson(this);
        FileSaveManager.SaveSettings(json, "KeyBindingsSettings");
    }
}
