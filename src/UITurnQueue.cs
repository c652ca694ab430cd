/*
 * Keeps a UI list of combatants under QueueParent ordered by speed. Init creates the list or
 * destroys and clears the existing entries. AddItemToQueue clones the prefab for a creature and
 * places it first. RecheckQueue removes entries whose creature is dead and reorders the rest by
 * speed. SetCurrentTurn, ResetTurns and RefreshDeadState update flags on each entry. The list
 * starts null, and only RecheckQueue creates it itself, so Init must run before the other methods.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
// Purpose:  Represents a queue holder for both User and NPC speed management
/// </summary>

public class UITurnQueue : MonoBehaviour
{
    public UICharacterInQueue QueuePrefab;
    public Transform QueueParent;
    List<UICharacterInQueue> queue;
    public RectTransform LayoutGroup;

    public void Init() {
        if (queue == null) {
            queue = new List<UICharacterInQueue>();
        }
        else {
            for (int i = 0; i < queue.Count; i++) {
                Destroy(queue[i].gameObject);
            }

            queue.Clear();
        }
    }
    public void RecheckQueue()
    {
        if (queue == null)
        {
            Init();
        }
        
        // Dead entries are gathered into a separate list first, because removing from the queue
        // while enumerating it would break the enumeration.
        var deadCharacters = queue.Where(find => !(CombatManager.GetCreatureById(find.Data.id)).IsAlive).ToList();
        for (int i = 0; i < deadCharacters.Count; i++)
        {
            RemoveItemFromQueue(deadCharacters[i]);
        }

        // Entries are sorted fastest first, and each is then moved to the first sibling in turn,
        // so the fastest ends up last. For speeds 9, 5 and 2 the sibling order becomes 2, 5, 9.
        var characters = queue.OrderByDescending(find => find.Data.GetSpeed(null)).ToList();
        //re-sort queue based on speed
        for (int i = 0; i < characters.Count; i++)
        {
            characters[i].transform.SetAsFirstSibling();
        }
    }
    public void AddItemToQueue(CreatureMetadata meta)
    {
        UICharacterInQueue clone = Instantiate(QueuePrefab, QueueParent);
        // A new entry goes to the front until the next RecheckQueue sorts it into place.
        clone.transform.SetAsFirstSibling();

        clone.Init(meta);
        queue.Add(clone);

        LayoutRebuilder.ForceRebuildLayoutImmediate(LayoutGroup);
    }
    void RemoveItemFromQueue(UICharacterInQueue queueItem)
    {
        queue.Remove(queueItem);
        Destroy(queueItem.gameObject);
    }

    public void ResetTurns()
    {
        //reset all queue items
        foreach (var item in queue)
        {
            item.SetTurn(false);
        }
    }

    public void SetCurrentTurn(string queueItemId)
    {
        //reset all queue items
        foreach (var item in queue)
        {
            // Only the entries whose id matches get the turn; if no entry has that id, every entry
            // is cleared.
            item.SetTurn(item.Data.id == queueItemId);
        }
    }

    public void RefreshDeadState()
    {
        foreach (var item in queue)
        {
            CreatureGameData creature = CombatManager.GetCreatureById(item.Data.id);
            // Each entry's dead flag follows the creature's current IsAlive state, but the entry
            // stays in the queue until RecheckQueue runs.
            item.SetDead(!creature.IsAlive);
        }
    }
}
