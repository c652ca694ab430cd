/*
 * Tooltip listing the player's creatures that are not in a given team, grouped into water, fire
 * and grass sections. Open filters the creatures, creates one selectable item per creature under
 * the matching section and passes each the selection callback. OnClose destroys those instances.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UICreatureInvneotryTooltip : UITooltip
{
    public RectTransform waterRect;
    public RectTransform fireRect;
    public RectTransform grassRect;
    public UICharacterSelect scrollItem;
    
    private System.Action<string> _onSelect;
    private List<GameObject> _items;

    private List<CreatureMetadata> _filteredCreatureData;
    
    public void Open(string teamId, System.Action<string> onSelect)
    {
        base.Open();
        
        _onSelect = onSelect;

        TeamData selectedTeam = GameManager.Data.GetTeamData(teamId);
        
        // Creatures whose id is already in the team's list are left out.
        _filteredCreatureData = GameManager.Data.Creatures.FindAll(i => !selectedTeam.creatures.Contains(i.id)).ToList();

        _items = new List<GameObject>();
        
        CreateItemsOfType("water", waterRect);
        CreateItemsOfType("fire", fireRect);
        CreateItemsOfType("grass", grassRect);
    }

    private void CreateItemsOfType(string type, RectTransform parentRect)
    {
        List<CreatureMetadata> items = _filteredCreatureData.FindAll(i => i.type == type);

        foreach (CreatureMetadata creatureData in items)
        {
            var item = Instantiate(scrollItem, parentRect);
            item.Init(creatureData, _onSelect);
            _items.Add(item.gameObject);
        }

        // A section with no creatures of its type is hidden.
        parentRect.gameObject.SetActive(items.Count > 0);
    }

    public override void OnClose()
    {
        base.OnClose();
        
        foreach (var go in _items)
        {
            Destroy(go);
        }
        
        _items.Clear();
    }
}
