/*
 * A scene singleton mapping string ids to ObjectTargetItem components. Initialize must run before
 * any other call, because it creates the dictionary. Registering replaces, while unregistering
 * removes an entry only if it still holds that object.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectTargetRegistry : MonoBehaviour
{
    public static ObjectTargetRegistry Instance;

    public Dictionary<string, ObjectTargetItem> AllTargets;


    public void Initialize()
    {
        // Sets the static Instance, which items check before registering.
        Instance = this;
        AllTargets = new Dictionary<string, ObjectTargetItem>();
    }

    public ObjectTargetItem GetTargetObjectById(string id)
    {
        if (!string.IsNullOrEmpty(id) && AllTargets.ContainsKey(id))
        {
            return AllTargets[id];
        }

        return null;
    }

    public void LogItemById(string id)
    {
        if (!string.IsNullOrEmpty(id) && AllTargets.ContainsKey(id))
        {
            Debug.LogError(AllTargets[id].Id + " " + AllTargets[id].transform.name);
        }
        else
        {
            Debug.LogError("item is null");
        }
    }

    public void RegisterElement(string id, ObjectTargetItem ob)
    {
        if (id != null && AllTargets.ContainsKey(id)) AllTargets.Remove(id);
        // A repeated id replaces the earlier item, so the last registration wins. A null id fails
        // in Add with ArgumentNullException.
        AllTargets.Add(id, ob);
    }

    public void UnregisterElement(string id, ObjectTargetItem ob)
    {
        // The ownership check stops a replaced item's OnDestroy from removing the item that
        // replaced it.
        if (!string.IsNullOrEmpty(id) && AllTargets.ContainsKey(id) && AllTargets[id] == ob) AllTargets.Remove(id);
    }
}
