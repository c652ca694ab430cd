using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// Holds the strings of the current language, read from the downloaded
/// localization/&lt;iso&gt;.json files under FileManager.RootDirectory, or from the default language
/// file shipped with the game while that language is not downloaded. A missing key is shown as itself.
/// </summary>
public class LocalizationManager : MonoBehaviour
{
    public const string LocalizationDirectory = "localization";
    public const string DefaultLanguage = "en";

    /// <summary>
    /// File layout: {"items":[{"key":"k","value":"v"}, ...]}.
    /// </summary>
    [Serializable]
    public class LocalizationFile
    {
        public List<LocalizationItem> items;
    }

    [Serializable]
    public class LocalizationItem
    {
        public string key;
        public string value;
    }

    public static LocalizationManager Instance { get; set; }

    /// <summary>
    /// ISO code of the loaded language, e.g. "en"; also the target language for chat translation.
    /// </summary>
    public static string Language { get; private set; } = DefaultLanguage;

    /// <summary>
    /// The default language's file as shipped with the game, for the texts shown before the download.
    /// </summary>
    [SerializeField] private TextAsset defaultLanguageFile;

    private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

    /// <summary>
    /// Starts with the saved language, without saving the settings.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }

        var settings = FileSaveManager.LoadSettings<SimpleUserSettingsClass>("SimpleUserSettings");
        Load(settings == null ? DefaultLanguage : settings.language);
    }

    /// <summary>
    /// A key missing from the language gives the key itself. With arguments the value is used as a
    /// format string, e.g. "level {0}" with 3 gives "level 3".
    /// </summary>
    public string GetLocalizedValue(string key, params object[] args)
    {
        if (string.IsNullOrEmpty(key))
        {
            return string.Empty;
        }

        string value;
        if (!_values.TryGetValue(key, out value) || value == null)
        {
            value = key;
        }

        if (args == null || args.Length == 0)
        {
            return value;
        }

        return string.Format(value, args);
    }

    /// <summary>
    /// Loads the strings of the language and saves it as the user's choice. A language without a
    /// file falls back to English; texts already on screen keep their old strings until set again.
    /// </summary>
    public void ChangeLanguage(string iso)
    {
        if (string.IsNullOrEmpty(iso))
        {
            iso = DefaultLanguage;
        }

        if (!File.Exists(GetLanguageFilePath(iso)) && iso != DefaultLanguage)
        {
            Debug.LogWarning($"Localization file for '{iso}' not found, using '{DefaultLanguage}'");
            ChangeLanguage(DefaultLanguage);
            return;
        }

        Load(iso);

        var settings = FileSaveManager.LoadSettings<SimpleUserSettingsClass>("SimpleUserSettings");
        if (settings == null)
        {
            settings = new SimpleUserSettingsClass();
        }

        settings.language = iso;
        settings.Save();
    }

    /// <summary>
    /// Loads the language's downloaded file; a language not downloaded gives the shipped default.
    /// </summary>
    private void Load(string iso)
    {
        var path = GetLanguageFilePath(iso);
        var downloaded = File.Exists(path);

        _values.Clear();
        var file = JsonUtility.FromJson<LocalizationFile>(downloaded ? File.ReadAllText(path) : defaultLanguageFile.text);
        if (file != null && file.items != null)
        {
            // A repeated key keeps its last value.
            for (int i = 0; i < file.items.Count; i++)
            {
                if (file.items[i] != null && !string.IsNullOrEmpty(file.items[i].key))
                {
                    _values[file.items[i].key] = file.items[i].value;
                }
            }
        }

        Language = downloaded ? iso : DefaultLanguage;
    }

    public static string GetLanguageFilePath(string iso)
    {
        return FileManager.RootDirectory + "/" + LocalizationDirectory + "/" + iso + ".json";
    }

    /// <summary>
    /// The language's own name for itself, capitalised, e.g. "en" gives "English" and "de" gives
    /// "Deutsch". An unknown code is returned as given.
    /// </summary>
    public static string ISOToLanguage(string iso)
    {
        if (string.IsNullOrEmpty(iso))
        {
            return string.Empty;
        }

        try
        {
            var culture = CultureInfo.GetCultureInfo(iso);
            var name = culture.NativeName;
            if (string.IsNullOrEmpty(name) || culture.Equals(CultureInfo.InvariantCulture) || name.StartsWith("Invariant", StringComparison.Ordinal))
            {
                return iso;
            }

            // Drop a region or script part, e.g. "English (United States)" gives "English".
            int bracket = name.IndexOf(" (", StringComparison.Ordinal);
            if (bracket > 0)
            {
                name = name.Substring(0, bracket);
            }

            return char.ToUpper(name[0], culture) + name.Substring(1);
        }
        catch (CultureNotFoundException)
        {
            return iso;
        }
    }
}
