/*
 * Serializable item record holding a type id, an instance id and an amount. Its definition comes
 * from the item database, and Collect applies the item to the player's data according to that
 * definition's type.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Item
{
    public string itemId;
    public string id;
    public int amount;

    /// <summary>
    /// Looked up on every access, not cached.
    /// </summary>
    public ItemData Data => Database.Items.GetItemById(itemId);

    /// <summary>
    /// Built from the object's hash code, not from itemId or id, so copies with equal fields
    /// usually get different values.
    /// </summary>
    public string ObjectId => GetHashCode().ToString();

    #region Logic

    public void Collect(string receiveType = "unknown", string receiveId = "unknown")
    {
        // Eggs join the inventory as this object, and currencies go through AddCurrency with the
        // source tags. Energy adds the amount directly, while experience or any other type changes
        // nothing.
        switch (Data.itemType)
        {
            // Items in inventory.
            case ItemType.ZeeEgg:
                if (GameManager.Data.Inventory == null)
                {
                    GameManager.Data.profile.inventory = new List<Item>();
                }
                GameManager.Data.Inventory.Add(this);
                break;

            case ItemType.PrimaryCurrency:
            case ItemType.SecondaryCurrency:
            case ItemType.TemporaryCurrency:
                GameManager.Data.AddCurrency(amount, Data.itemType, receiveType, receiveId);
                break;

            case ItemType.Energy:
                {
                    GameManager.Data.profile.energy.energy += amount;
                    break;
                }

            case ItemType.Experience:
                break;
        }
    }

    #endregion

    #region CONSTRUCTORS

    public Item()
    {
        
    }

    public Item(string itemId, string id, int amount)
    {
        this.itemId = itemId;
        this.id = id;
        this.amount = amount;
    }
    
    public Item(Item item)
    {
        itemId = item.itemId;
        id = item.id;
        amount = item.amount;
    }

    #endregion
    
    private bool ShowUniqueId => Data != null && Data.itemType == ItemType.ZeeEgg;
    private bool ShowAmount => true;
}
