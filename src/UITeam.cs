using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Strip of creature cards for a team. A click on a card reports the creature id to the select
/// callback, or opens the creature's info without one. Cards mark the creature the player walks
/// the lobby with and the creature selected here.
/// </summary>
public class UITeam : MonoBehaviour
{
    public UICharacterSelect itemTemplate;
    public Transform itemParent;

    private readonly List<UICharacterSelect> _items = new List<UICharacterSelect>();

    /// <summary>
    /// Shows the team. Cards already shown are reused unless forceRebuild is set, which destroys
    /// them and builds fresh ones (after team edits, or for another player's team). Empty team
    /// slots (null) get no card.
    /// </summary>
    public void Init(List<CreatureMetadata> team, bool forceRebuild = false, Action<string> onSelect = null)
    {
        if (forceRebuild)
        {
            Clear();
        }

        _items.RemoveAll(item => item == null);

        int shown = 0;
        if (team != null)
        {
            for (int i = 0; i < team.Count; i++)
            {
                if (team[i] == null)
                {
                    continue;
                }

                UICharacterSelect item;
                if (shown < _items.Count)
                {
                    item = _items[shown];
                }
                else
                {
                    item = Instantiate(itemTemplate, itemParent != null ? itemParent : transform);
                    _items.Add(item);
                }

                item.gameObject.SetActive(true);
                item.gameObject.name = "Team/" + shown;
                item.Init(team[i], onSelect);
                shown++;
            }
        }

        // Cards left over from a bigger team go.
        for (int i = _items.Count - 1; i >= shown; i--)
        {
            Destroy(_items[i].gameObject);
            _items.RemoveAt(i);
        }

        Refresh();
    }

    /// <summary>
    /// Marks the card of the creature the player walks the lobby with.
    /// </summary>
    public void Refresh()
    {
        string activeId = null;
        if (GameManager.Data != null && GameManager.Data.profile != null && GameManager.Data.UserMeta != null && GameManager.Data.UserMeta.creature != null)
        {
            activeId = GameManager.Data.UserMeta.creature.id;
        }

        for (int i = 0; i < _items.Count; i++)
        {
            if (_items[i] != null && _items[i].Data != null)
            {
                _items[i].character.ToggleActiveInLobby(_items[i].Data.id == activeId);
            }
        }
    }

    /// <summary>
    /// Highlights the card of the creature with this id and clears the others.
    /// </summary>
    public void RefreshActiveCreature(string id)
    {
        for (int i = 0; i < _items.Count; i++)
        {
            if (_items[i] != null && _items[i].Data != null)
            {
                _items[i].character.Selection.gameObject.SetActive(_items[i].Data.id == id);
            }
        }
    }

    private void Clear()
    {
        for (int i = 0; i < _items.Count; i++)
        {
            if (_items[i] != null)
            {
                Destroy(_items[i].gameObject);
            }
        }

        _items.Clear();
    }
}
