/*
 * Static shortcuts that forward to GameElementPool.Instance, so a pool must have run Awake before
 * any of them is called.
 */
using UnityEngine;

public static class Pooling
{
    public static GameElementPool Universal => GameElementPool.Instance;

    public static void ReturnObject(GameObject ob)
    {
        Universal.ReturnWorldObject(ob);
    }

    public static void DestroyItemsWithId(string id)
    {
        Universal.DestroyItemsWithId(id);
    }
    
    public static GameObject GetObject(string id)
    {
        return Universal.GetObject(id);
    }
}
