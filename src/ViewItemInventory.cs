/*
 * Inventory popup that lays the player's items out in a scrolling grid and shows details of one
 * selected item on a side panel. Initialize sorts the inventory with currency first, then by item
 * type, packs items into rows that alternate between four and three slots, pads with blank rows up
 * to eight, and selects the first item. OnSelect stores the item in _data, broadcasts its object
 * id through ItemSelected and fills the detail panel. OnHatchEgg then acts on that stored item,
 * removing it and loading the creator scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ViewItemInventory : PopupView
{
    /// <summary>
    /// Static event raised with the ObjectId of each item chosen through OnSelect, so it belongs to
    /// the class rather than to one popup instance.
    /// </summary>
    public static UnityAction<string> ItemSelected;

    [SerializeField] Image ItemVisual;
    [SerializeField] TMP_Text hatchPrice;
    [SerializeField] TMP_Text description;
    [SerializeField] GameObject rightSide;

    [SerializeField] TMP_Text creatureName;
    [SerializeField] Image creatureType;
    [SerializeField] Image evolutionIcon;
    [SerializeField] TMP_Text creatureLevel;

    [SerializeField] List<Image> abilityImages;
    [SerializeField] Slider xpSlider;
    [SerializeField] TMP_Text xpProgress;

    [SerializeField] CharacterGridListAdapter charGridAdapter;

    public TMP_Text EmptyInventory;

    public UIButton HatchEgg;
    public GameObject HatchPriceContainer;

    /// <summary>
    /// Currently selected item; it stays null until Initialize finds at least one item or OnSelect
    /// runs, and OnHatchEgg checks for that.
    /// </summary>
    Item _data;

    public void Initialize(double scrollPosition)
    {
        // Alpha releases hide the hatch button and its price.
        if (GameManager.IsAlphaRelease)
        {
            HatchEgg.gameObject.SetActive(false);
            HatchPriceContainer.gameObject.SetActive(false);
        }
        else
        {
            HatchEgg.gameObject.SetActive(true);
            HatchPriceContainer.gameObject.SetActive(true);
        }

        charGridAdapter.Init();

        // Rows alternate in width: with 7 items, row 0 takes four (wide), and row 1 takes the
        // remaining three, flushed by the last-index check; with 5 items, row 1 holds just one.
        bool isWide = true;
        int row = 0;
        List<Item> rowItems = new List<Item>();
        List<Item> result = GameManager.Data.Inventory.OrderByDescending(o => o.Data.IsCurrency).ThenBy(o => o.Data.itemType).ToList();
        for (int i = 0; i < result.Count; i++)
        {
            rowItems.Add(result[i]);
            if (rowItems.Count >= (isWide ? 4 : 3) || i == result.Count - 1)
            {
                List<CharacterGridListItemData> data = new List<CharacterGridListItemData>();
                CharacterGridListItemData item = new CharacterGridListItemData(rowItems);
                data.Add(item);
                // Appends at the current end of the adapter's data; a null or empty list yields
                // index 0.
                var count = charGridAdapter.Data == null || charGridAdapter.Data.Count == 0 ? 0 : charGridAdapter.Data.Count;
                charGridAdapter.AddItemsAt(count, data);
                row++;
                rowItems = new List<Item>();
                isWide = !isWide;
            }
        }

        // Pads the grid to eight rows with empty row data; with eight or more filled rows the
        // count is zero or negative and the loop does nothing.
        int emptyRows = 8 - row;
        for (int i = 0; i < emptyRows; i++)
        {
            List<CharacterGridListItemData> data = new List<CharacterGridListItemData>();
            CharacterGridListItemData item = new CharacterGridListItemData();
            data.Add(item);
            var count = charGridAdapter.Data == null || charGridAdapter.Data.Count == 0 ? 0 : charGridAdapter.Data.Count;
            charGridAdapter.AddItemsAt(count, data);
            row++;
        }

        if (result.Count > 0)
        {
            OnSelect(result[0]);
            _data = result[0];
        }
        else
        {
            rightSide.SetActive(false);
        }
        // Values below -0.5, for example -1, leave the adapter's default scroll position in place.
        if (scrollPosition >= -0.5) charGridAdapter.SetNormalizedPosition(scrollPosition);
        EmptyInventory.gameObject.SetActive(result.Count <= 0);
    }
    
    void InitSelectedItem()
    {
        ItemData itemDatabase = Database.Items.GetItemById(_data.itemId);
        creatureName.SetText(itemDatabase.GetName().ToString());
        hatchPrice.SetText(Database.Dungeons.Settings.createPrice.ToString());
        description.text = itemDatabase.GetDescription();
        creatureType.sprite = itemDatabase.GetIcon();

        if(itemDatabase.itemType == ItemType.ZeeEgg)
        {
            ItemVisual.sprite = itemDatabase.GetIcon();
        }
        else
        {
            ItemVisual.sprite = itemDatabase.GetIcon();
        }
       
    }

    public void OnSelect(Item meta)
    {
        rightSide.SetActive(true);
        ItemSelected?.Invoke(meta.ObjectId);
        // Must be set before InitSelectedItem, which reads _data.
        _data = meta;
        InitSelectedItem();
    }

    public void OnHatchEgg()
    {
        // Only a selected egg hatches.
        if (_data == null || _data.Data.itemType != ItemType.ZeeEgg)
        {
            return;
        }
        if (GameManager.Data.profile.SecondaryCurrency < Database.Dungeons.Settings.createPrice)
        {
            string currencyName = Database.Items.GetItemByType(ItemType.SecondaryCurrency).GetName();
            GameManager.AddSystemMessage(GameManager.Localization.GetLocalizedValue("not_enough") + " " + currencyName, SystemMessages.MessageType.info);
            return;
        }
        GameManager.Data.RemoveInventoryItem(_data.id);
        GameManager.PopupCloseAll();
        GameManager.LoadScene("Creator", () =>
        {
            CreatorManager.Instance.Create();
        }, false, 0f);
    }

    public override void Back()
    {
        base.Back();
    }
}
