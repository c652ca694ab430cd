/*
 * Serializable tuning values for the creature economy, levelling and turn timing, plus the id of
 * the dungeon that DungeonsDatabase treats as active. OnValueChange, in play mode only, calls
 * SetSize on every CombatCreatureController in the scene so that edits take effect at once.
 */
using UnityEngine;

[System.Serializable]
public class SandboxSettings
{
    [Tooltip("How much it costs to evolve a creature")]
    public int evolvePrice = 1000;
    [Tooltip("How much it costs to create new creature")]
    public int createPrice = 100;
    [Tooltip("Maximum level at any evolution")]
    public int maxLevel = 99;
    [Tooltip("How many levels you need to get to 2. evolution")]
    public int evolveTarget1 = 30;

    [Tooltip("How many levels you need to get to 3. evolution")]
    public int evolveTarget2 = 50;
    [Tooltip("Formula multiplier to calculate next levelup target experience")]
    public int targetExperienceMultiplier = 1000;
    [Tooltip("experience cap when killing stronger enemy mobs. for example killing lvl 10 mob with 1 lvl mob will give you maximum 10x bonus, not 11x")]
    public float maximumExperienceRatio = 10;
    [Tooltip("experience you get when killing lvl3 creature , with your lvl 3 creature")]
    public int defaultCreatureExperience = 500;

    /// <summary>
    /// Must equal a DungeonConfig.dungeonId for ActiveDungeon to find a dungeon.
    /// </summary>
    public string activeDungeon;

    public int[] ExpRequirement;
    public int[] LevelUpPrince;

    public int warmupTime = 10;
    public int actionTime = 60;
    public int animationTime = 20;

    public void OnValueChange()
    {
        if (Application.isPlaying)
        {
            // FindObjectsOfType skips inactive objects by default, so inactive creatures are not
            // resized.
            foreach (var c in GameObject.FindObjectsOfType<CombatCreatureController>())
            {
                c.SetSize();
            }
        }
    }
}
