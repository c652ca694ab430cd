using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Row of the effects on a combat creature's status bar: one icon per effect with the turns it
/// has left, kept in step with the effects the server adds, changes and removes.
/// </summary>
public class UIEffectVisualContainer : MonoBehaviour
{
    /// <summary>
    /// Entry template: the icon image, with a text below it for the turns left.
    /// </summary>
    public Image entryTemplate;
    public Transform entryParent;

    private readonly Dictionary<string, Image> _entries = new Dictionary<string, Image>();

    /// <summary>
    /// Adding an effect that is already shown only updates it.
    /// </summary>
    public void Add(Effect effect)
    {
        if (_entries.ContainsKey(effect.uniqueId))
        {
            Change(effect);
            return;
        }

        var entry = Instantiate(entryTemplate, entryParent != null ? entryParent : transform);
        entry.gameObject.name = "Effect/" + effect.effectId;
        entry.gameObject.SetActive(true);
        entry.sprite = Database.Sprites.effectIcons.GetSpriteById(effect.effectId);
        _entries.Add(effect.uniqueId, entry);

        Change(effect);
    }

    public void Change(Effect effect)
    {
        Image entry;
        if (!_entries.TryGetValue(effect.uniqueId, out entry) || entry == null)
        {
            return;
        }

        var turns = entry.GetComponentInChildren<TMP_Text>(true);
        if (turns != null)
        {
            turns.SetText(effect.turns.ToString());
        }
    }

    public void Remove(string uniqueId)
    {
        Image entry;
        if (!_entries.TryGetValue(uniqueId, out entry))
        {
            return;
        }

        _entries.Remove(uniqueId);
        if (entry != null)
        {
            Destroy(entry.gameObject);
        }
    }
}
