using UnityEngine;

public static class ZeeLogger
{
    /// <summary>
    /// Used for printing messages about Combat logic issues
    /// </summary>
    private static bool LogCombat = true;
    /// <summary>
    /// Used for printing messages about Lobby logic issues
    /// </summary>
    private static bool LogLobby = true;
    /// <summary>
    /// Used for printing messages about Zeeverse API calls and responses
    /// </summary>
    private static bool LogZeeverse = true;
    /// <summary>
    /// Used for printing messages about Loading logic issues
    /// </summary>
    private static bool LogLoading = true;
    /// <summary>
    /// Used for printing messages about miscellaneous logic issues in the editor
    /// </summary>
    private static bool LogInEditor = true;

    public static void LogCombatMessage(string value, bool positive = true)
    {
#if UNITY_EDITOR
        if (LogCombat)
        {
            Debug.Log(GameTextUtility.GetStringInColor($"Combat: {value}", positive ? Color.white : Color.magenta));
        }
#endif
    }

    public static void LogLobbyMessage(string value, bool positive = true)
    {
#if UNITY_EDITOR
        if (LogLobby)
        {
            Debug.Log(GameTextUtility.GetStringInColor($"Lobby: {value}", positive ? Color.white : Color.red));
        }
#endif
    }

    public static void LogZeeverseApi(string value, bool positive = true)
    {
#if UNITY_EDITOR
        if (LogZeeverse)
        {
            Debug.Log(GameTextUtility.GetStringInColor($"Zeeverse: {value}", positive ? Color.white : Color.blue));
        }
#endif
    }
    
    public static void LogLoadingMessage(string value, bool positive = true)
    {
#if UNITY_EDITOR
        if (LogLoading)
        {
            Debug.Log(GameTextUtility.GetStringInColor($"Loading: {value}", positive ? Color.white : Color.yellow));
        }
#endif
    }

    public static void LogEditor(string value, bool positive = true)
    {
#if UNITY_EDITOR
        if (LogInEditor)
        {
            Debug.Log(GameTextUtility.GetStringInColor($"Editor: {value}", positive ? Color.white : Color.cyan));
        }
#endif
    }
}
