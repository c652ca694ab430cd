/*
 * Shows one stat row: a translated abbreviation chosen by statType, the stat value, and an info
 * tooltip on request. With no selection, Init shows the plain stat. Otherwise it compares the stat
 * computed with all four flags false against the total for the selection, and shows any gain in
 * green.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using StatType = global::ViewCharacterInfo.StatType;

public class UIStat : MonoBehaviour
{
    // Fields
    public StatType statType;
    public TMP_Text name;
    public TMP_Text value;
    public Slider slider;
    public Image statIcon;
    
    // Methods
    public void Init(bool[] selected, CreatureMetadata meta) 
    {
        switch (statType)
        {
            case StatType.Hitpoints:
                name.Translate("stat_abbr_hp");
                break;
            case StatType.Damage:
                name.Translate("stat_abbr_dmg");
                break;
            case StatType.Defense:
                name.Translate("stat_abbr_def");
                break;
            case StatType.Karma:
                name.Translate("stat_abbr_karma");
                break;
            case StatType.Speed:
                name.Translate("stat_abbr_speed");
                break;
            default:
                name.Translate("stat_abbr_stat");
                break;
        }

        // A null selection is passed straight to GetStat, and no bonus is shown.
        if (selected == null)
        {
            value.SetText(meta.GetStat(statType, null));
            return;
        }
        
        // All four flags false gives the base value that the selected total is compared against.
        int original = meta.GetStat(statType, new bool[4] {false, false, false, false});
        int total = meta.GetStat(statType, selected);
        
        value.SetText(total);

        if (original == total)
        {
            value.SetText(total);
        }
        else
        {
            // With a base of 50 and a total of 62 this shows "62 (+12)", with the 12 in green.
            value.SetText($"{total} (+{(total-original).ToString().GetStringInColor("72db2e")})");
        }
    }

    public void OnStatInfo()
    {
        // The tooltip key is built from the enum name, so Speed looks up "info_Speed".
        var info = GameManager.Localization.GetLocalizedValue("info_" + statType.ToString());
        GameManager.CommonUI.GetTooltip<UIBasicInfoTooltip>().Initialize(info).Open();
    }
}
