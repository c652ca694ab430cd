/// <summary>
/// Holds the string keys for two settings entries as constants.
/// </summary>
public static class SaveFileName
{
    public const string SimpleUserSettings = "SimpleUserSettings";
    public const string KeyBindingsSettings = "KeyBindingsSettings";
}
