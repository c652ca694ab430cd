/*
 * Fills one attribute row with a localized name, a "+amount" value coloured by rarity, and the
 * icon for the attribute's stat.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIAttribute : MonoBehaviour 
{
    public TMP_Text name;
    public TMP_Text value;
    public Image icon;

    // Methods
    public void Init(CreatureMetadata.Attribute data, string nameKey) 
    {
        // The literal "Attribute " is removed from the localized text before it is displayed.
        string localizedName = GameManager.Localization.GetLocalizedValue(nameKey).Replace("Attribute ", "");
        string displayName = "";
        // Names longer than one character are capitalized and get the stat in parentheses. A name
        // of one or zero characters is shown as it is.
        if (localizedName.Length > 1)
        {
            displayName = char.ToUpper(localizedName[0]) + localizedName.Substring(1);
            displayName += " (" + data.stat + ")";
        }
        else
        {
            displayName = localizedName;
        }
            
        name.SetText(displayName);
        value.text = "+" + data.Amount.ToString();
        value.color = Database.Colors.rarities.GetColor(data.rarity);
        icon.sprite = Database.Sprites.stats.GetSpriteById(data.stat);
    }
}
