// The start: the prefab parts of the team, creature and item popups that the scene filler can't make (slot lists,
// grid rows, the five stats, the attribute lines) and the lobby HUD's team button.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ListType = CharacterGridItemSubItem.CharacterListType;

public static partial class Scenes
{
    /// <summary>Before the filler runs over a popup view prefab: its grid, stats, attribute lines or team card.</summary>
    static void InventoryParts(PopupView view)
    {
        var t = view.transform;
        if (view is ViewCharacterInventory) Grid(view, ListType.Inventory, 5);
        if (view is ViewItemInventory items)
        {
            Grid(view, ListType.ItemInventory, 5);
            items.HatchPriceContainer = Kit.Ui("HatchPriceContainer", t);
            Kit.Set(view, "hatchPrice", Kit.Text("hatchPrice", items.HatchPriceContainer.transform));
        }
        if (view is ViewCreaturePicker) Grid(view, ListType.CreaturePicker, 4);
        if (view is ViewCharacterInventory || view is ViewCharacterInfo) Kit.Set(view, "stats", Stats(t));
        if (view is ViewCharacterInfo)
        {
            var parts = new UIAttributePart[4];
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = Kit.Ui<UIAttributePart>("Attribute" + i, t);
                parts[i].statValue = Kit.Text("Attribute" + i + "Value", parts[i].transform);
                parts[i].gameObject.AddComponent<Button>();
                Kit.Wire(parts[i].gameObject, parts[i], "OnSelect");
            }
            Kit.Set(view, "parts", parts);
        }
        if (view is UIViewTeamInventory team)
        {
            var card = Kit.Template("TeamCard", typeof(RectTransform)).AddComponent<UITeamInventoryItem>();
            // made before the slots, which the filler would otherwise bind these fields to
            foreach (var f in new[] { "selectButton", "editButton", "removeButton", "setPrimaryButton" })
                Kit.Set(card, f, Kit.Ui<UIButton>(f, card.transform));
            for (int i = 0; i < UITeamInventoryItem.SlotCount; i++)
            {
                card.slotButtons[i] = Kit.Ui<UIButton>("TeamSlot" + i, card.transform);
                card.slotCharacters[i] = Kit.Ui<UICharacter>("Character", card.slotButtons[i].transform);
            }
            SceneFiller.Fill(card.gameObject);
            team.scrollItem = card;
        }
    }

    /// <summary>The grid list: rows named "Row N" (by the list) of slots "Slot0".. that report their clicks.</summary>
    static void Grid(PopupView view, ListType type, int slots)
    {
        var adapter = Kit.Ui<CharacterGridListAdapter>("charGridAdapter", view.transform);
        ((RectTransform)adapter.transform).sizeDelta = new Vector2(0f, 300f);
        var row = Kit.Template("Row", typeof(RectTransform)).AddComponent<CharacterGridItem>();
        row.contentOffset = (RectTransform)Kit.Ui("contentOffset", row.transform).transform;
        row.SubItems = new List<CharacterGridItemSubItem>();
        for (int i = 0; i < slots; i++)
        {
            var slot = Kit.Ui<CharacterGridItemSubItem>("Slot" + i, row.transform);
            slot.type = type;
            slot.gameObject.AddComponent<Button>();
            Kit.Wire(slot.gameObject, slot, "OnClick");
            row.SubItems.Add(slot);
        }
        SceneFiller.Fill(row.gameObject);
        adapter.Parameters.ItemPrefab = (RectTransform)row.transform;
        Kit.Set(view, "charGridAdapter", adapter);
    }

    /// <summary>The five stat lines; each shows its value as "HitpointsValue: 120".</summary>
    static UIStats Stats(Transform parent)
    {
        var stats = Kit.Ui<UIStats>("stats", parent);
        var fields = new[] { "health", "damage", "defense", "karma", "speed" }; // StatType order
        for (int i = 0; i < fields.Length; i++)
        {
            var stat = Kit.Ui<UIStat>(fields[i], stats.transform);
            stat.statType = (ViewCharacterInfo.StatType)i;
            stat.value = Kit.Text(stat.statType + "Value", stat.transform);
            Kit.Set(stats, fields[i], stat);
        }
        return stats;
    }
}

/// <summary>The lobby HUD's team button: an editor On Click entry that opens the team list.</summary>
public class TeamsButton : MonoBehaviour
{
    public void Open() { GameManager.PopupOpen<UIControllerTeamInventory>(); }
}
