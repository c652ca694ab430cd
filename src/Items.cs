/*
 * Asset catalogue of item definitions, looked up by type or by string id, with the first match
 * winning. Each ItemData builds its name and description from localization keys derived from its
 * lowercased item type. Its amount text is read from the player's profile.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "[Database] Items", menuName = "Scriptable objects/[Database] Items", order = 1)]
public class ItemsDatabase : ScriptableObject
{
    public List<ItemData> Items;
    public UIReward rewardPrefab;
    public ItemData GetItemByType(ItemType itemType)
    {
        return Items.FirstOrDefault(find => find.itemType == itemType);
    }

    /// <summary>
    /// The integer is turned into decimal text, so 7 matches the id "7".
    /// </summary>
    public ItemData GetItemById(int itemId)
    {
        return GetItemById(itemId.ToString());
    }

    public ItemData GetItemById(string itemId)
    {
        return Items.FirstOrDefault(find => find.itemId == itemId);
    }

    
}

[System.Serializable]
public class ItemData
{
    public string itemId;
    public ItemType itemType;

    public Sprite Icon;
    public Sprite BackgroundBar;
    public Color textColor;
    public Color backgroundColor;

    public AudioData FloatingAudioStart;
    public AudioData FloatingAudioEnd;

    /// <summary>
    /// Exactly three item types count as currency.
    /// </summary>
    public bool IsCurrency
    {
        get
        {
            ItemType current = itemType;
            return current == ItemType.PrimaryCurrency ||
                   current == ItemType.SecondaryCurrency ||
                   current == ItemType.TemporaryCurrency;
        }
    }

    /// <summary>
    /// Returns the same Icon for any uniqueId.
    /// </summary>
    public Sprite GetIcon(string uniqueId = "")
    {
        return Icon;
    }

    public string GetName()
    {
        // For example, ItemType.Energy gives the key "item_energy".
        return GameManager.Localization.GetLocalizedValue("item_" + itemType.ToString().ToLower());
    }

    public string GetDescription()
    {
        return GameManager.Localization.GetLocalizedValue("item_descr_" + itemType.ToString().ToLower());
    }

    public string GetAmountText()
    {
        if (IsCurrency)
        {
            // A currency shows the profile's balance for this item type.
            return GameManager.Data.profile.GetCurrecy(this.itemType).ToString();
        }
        switch (itemType)
        {
            case ItemType.Energy:
                // Energy shows current over maximum with the current value coloured 80fffc, such
                // as "5/10"; every other non-currency type shows "0".
                return GameTextUtility.GetStringInColor(GameManager.Data.profile.energy.energy.ToString(), "80fffc") + "/" + GameManager.Data.profile.energy.maxEnergy.ToString();
        }

        return "0";
    }
}
