/// <summary>
/// Fixed combat rules shared by the combat scripts.
/// </summary>
public static class CombatSettings
{
    /// <summary>
    /// The local player's team, the one that walks from tile to tile.
    /// </summary>
    public static TeamType MainTeam = TeamType.TeamA;
}
