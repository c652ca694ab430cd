/*
 * Asset wrapping one ability's server data. Most properties read straight from serverData, while
 * Name and Description come from localization keys built from the ability id plus a suffix.
 * Description fills bracketed placeholders of the form [effectId:field] by reading that public
 * field from the matching effect through reflection.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

[CreateAssetMenu(fileName = "CombatAction", menuName = "Scriptable objects/Combat/Action", order = 0)]
public class CombatAction : ScriptableObject
{
    public FileManager.ZeeAbilityData serverData;
    public List<EffectConstruction> Effects { get { return serverData.effects; } }
    public string Name { get { return LocalizationManager.Instance.GetLocalizedValue(serverData.id + "_name"); } }

    public TargetType TargetType { get { return serverData.Type; } }
    public Team TargetTeam { get { return serverData.Team; } }
    /// <summary>
    /// freeTurns is static, so setting it makes every action cost 1 at once.
    /// </summary>
    public int TurnsCost { get { return freeTurns ? 1 : serverData.manaCost; } }
    public int TotalTime = 2500;

    public string Description
    {
        get
        {
            string description = GameManager.Localization.GetLocalizedValue(serverData.id+"_description");
            // The lookbehind and lookahead capture only the text inside each pair of brackets, so
            // "[burn:value]" yields "burn:value".
            MatchCollection matches = Regex.Matches(description, @"(?<=\[)(.*?)(?=\])");
            foreach (var item in matches)
            {
                string[] effectValue = item.ToString().Split(':');
                EffectConstruction effect = serverData.effects.Find(i => i.effectId == effectValue[0]);
                // The field name comes from the localized text; if no effect has that id, value is
                // null.
                string value = effect?.GetType().GetField(effectValue[1]).GetValue(effect).ToString();
                // Fractions below 1 become percentages, so 0.25 is shown as "25%".
                if (effectValue[1] == "value" && float.TryParse(value, out float number) && number < 1)
                {
                    value = string.Format("{0}%", number * 100);
                }
                // For a buff placeholder the field value is itself a localization key.
                if (effectValue[0] == "buff")
                {
                    value = GameManager.Localization.GetLocalizedValue(value);
                }
                description = description.Replace(("[" + item + "]"), value);
            }
            return description;
        }
    }
    public UnityEngine.Sprite icon;
    public SerializableDictionary<string, ZeeVfxSystem> abilityEffects;
    public static bool freeTurns = false;
    public ZeeVfxSystem GetEffect(string key)
    {
        // An unknown key returns null without indexing the dictionary.
        if (!abilityEffects.ContainsKey(key))
        {
            return null;
        }
        return abilityEffects[key];
    }

    public bool IsSelectable()
    {
        return TargetType == TargetType.Target;
    }
}
