/*
 * Keeps one visual per effect id and counts repeats. Add keeps the first visual for an id, and
 * later adds with the same id only raise the count and destroy their own visual. Remove destroys
 * the kept visual when the count reaches zero, and RemoveAll destroys every tracked visual at
 * once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages what visuals are presented currently from ServerTime CreateId.
/// </summary>
public class ActiveEffectsController : MonoBehaviour
{

    [Serializable]
    public class EffectToId
    {
        public string id;
        public GameObject visual;
        public int count;
    }

    private List<EffectToId> _effects = new List<EffectToId>();

    public void Add(string id, GameObject visual)
    {
        // Null or empty ids are ignored, so the passed visual is neither tracked nor destroyed.
        if (String.IsNullOrEmpty(id))
        {
            return;
        }
        
        var match = _effects.Find((i) => i.id == id);
        if (match != null)
        {
            match.count++;
            
            // drop creation.
            Destroy(visual.gameObject);
            return;
        }
        
        _effects.Add(new EffectToId()
        {
            id = id,
            visual = visual,
            count = 1
        });
    }

    public void Remove(string id)
    {
        var match = _effects.Find((i) => i.id == id);
        if (match != null)
        {
            // Pre-decrement: a count of 1 becomes 0, which destroys the visual and removes the
            // entry, while higher counts only drop by one.
            if (--match.count <= 0)
            {
                Destroy(match.visual);
                _effects.RemoveAll((i) => i.id == id);
            }
        }
    }

    public void RemoveAll()
    {
        foreach (var effect in _effects)
        {
            Destroy(effect.visual);
        }
        
        _effects.Clear();
    }
}
