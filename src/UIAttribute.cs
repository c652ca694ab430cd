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
        string temp = GameManager.Localization.GetLocalizedValue(nameKey).Replace("Attribute ", "");
        string tempName = "";
        if (temp.Length > 1)
        {
            tempName = char.ToUpper(temp[0]) + temp.Substring(1);
            tempName += " (" + data.stat + ")";
        }
        else
        {
            tempName = temp;
        }
            
        name.SetText(tempName);
        value.text = "+" + data.Amount.ToString();
        value.color = Database.Colors.rarities.GetColor(data.rarity);
        icon.sprite = Database.Sprites.stats.GetSpriteById(data.stat);
    }
}
