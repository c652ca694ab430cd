/*
 * Keeps JSON settings as files named after settingsName with a .json suffix, in a FileSaveManager
 * folder under persistentDataPath. The load overloads read a file back as text or deserialize it
 * with JsonUtility, and saving replaces any existing file.
 */
using System.IO;
using UnityEngine;

public static class FileSaveManager
{
    private static bool FileExists(string fileName)
    {
        return File.Exists(fileName);
    }
    
    public static T LoadSettings<T>(string settingsName)
    {
        return JsonUtility.FromJson<T>(LoadSettings(settingsName));
    }

    public static string LoadSettings(string settingsName)
    {
        var dataPath = $"{dataDir}{settingsName}.json";
        // Creating the folder first means neither loading nor saving fails on a first run; a
        // missing file yields an empty string.
        Directory.CreateDirectory(dataDir);
        if (!FileExists(dataPath))
        {
            return string.Empty;
        }

        return File.ReadAllText(dataPath);
    }

    public static void SaveSettings(string json, string settingsName)
    {
        var dataPath = $"{dataDir}{settingsName}.json";
        Directory.CreateDirectory(dataDir);
        if (FileExists(dataPath))
        {
            File.Delete(dataPath);
        }
        File.WriteAllText(dataPath, json);
    }
    
    /// <summary>
    /// Ends with a slash, so appending a name directly gives a path inside the folder.
    /// </summary>
    public static string dataDir => Application.persistentDataPath + "/FileSaveManager/";
}
