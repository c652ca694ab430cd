/*
 * Keeps one scene-persistent pool of reusable GameObjects built from a GamePoolingData table. The
 * first instance to run Awake becomes Instance and prewarms one queue per genericId. Each
 * prewarmed object is parked far away, made inactive and tagged with a PrefabId holding the
 * entry's Id. GetObject and ReturnWorldObject look queues up by that Id. GetObject takes a queued
 * object or instantiates a new one, and ReturnWorldObject puts an object back into its queue and
 * deactivates it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GameElementPool : MonoBehaviour
{
    /// <summary>
    /// When true, returned objects are left exactly as they are: they are neither queued nor
    /// deactivated.
    /// </summary>
    [SerializeField] private bool ignorePooling;
    
    public static GameElementPool Instance;

    public GamePoolingData _database;

    public Dictionary<string, Queue<GameObject>> PoolDictionary { get; set; }

    void Awake()
    {
        if (Instance == null)
        {
            // Later instances fall through to the Destroy below, so only the first pool survives
            // scene loads.
            Instance = this;
            DontDestroyOnLoad(gameObject);

            PoolDictionary = new Dictionary<string, Queue<GameObject>>();

            for (int i = 0; i < _database.Objects.Length; i++)
            {
                // Entries that share a genericId fill one shared queue.
                if (!PoolDictionary.Keys.Contains(_database.Objects[i].genericId))
                {
                    PoolDictionary.Add(_database.Objects[i].genericId, new());
                }

                var queue = PoolDictionary[_database.Objects[i].genericId]; 
                for (int j = 0; j < _database.Objects[i].initialAmount; j++)
                {
                    var go = Instantiate(_database.Objects[i].Prefab.gameObject);
                    var prefabId = go.GetComponent<PrefabId>();
                    if (prefabId == null)
                    {
                        prefabId = go.AddComponent<PrefabId>();
                    }
                    go.transform.SetParent(transform);
                    
                    // Objects are parked at 10000 on every axis and made inactive until GetObject
                    // hands them out.
                    go.transform.position = new Vector3(10000, 10000, 10000);
                    go.SetActive(false);

                    prefabId.AsignId(_database.Objects[i].Id);
                    // The name joins the instance id and the prefab name, for example
                    // "[12345]Enemy".
                    go.name = $"[{go.GetInstanceID()}]{_database.Objects[i].Prefab.name}";
                    
                    queue.Enqueue(go);
                }
            }
            return;
        }
        
        Destroy(gameObject);
    }

    public void DestroyItemsWithId(string id)
    {
        // Only idle, queued objects are destroyed. Objects already handed out stay alive.
        if (PoolDictionary.ContainsKey(id))
        {
            var queue = PoolDictionary[id];
            while (queue.Count > 0)
            {
                Destroy(queue.Dequeue());
            }
            queue.Clear();
        }
    }

    public void ReturnWorldObject(GameObject ob)
    {
        var prefabId = ob != null ? ob.GetComponent<PrefabId>() : null;

        // Objects without a PrefabId are ignored and left active where they are.
        if (prefabId == null || ob == null || ob.transform == null || gameObject == null || gameObject.transform == null)
        {
            return;
        }
        
        if (ignorePooling)
        {
            return;
        }

        // An object with an empty Id is not queued, but it is still reparented and deactivated
        // below.
        if (prefabId != null && !string.IsNullOrEmpty(prefabId.Id))
        {
            PoolDictionary[prefabId.Id].Enqueue(ob);
        }
        
        ob.transform.SetParent (gameObject.transform);
        ob.gameObject.SetActive(false);
    }

    public GameObject GetObject(string id)
    {
        if (PoolDictionary.TryGetValue(id, out var queue) && queue.Count > 0)
        {
            var prefabToReturn = PoolDictionary[id].Dequeue();
            prefabToReturn.gameObject.SetActive(true);
            return prefabToReturn;
        }

        // When the queue is empty or missing, a new object is built from the table, and the result
        // is null if the id is not listed.
        var created = CreateNewPoolObject(id);
        if (created == null)
        {
            return null;
        }

        created.gameObject.SetActive(true);
        return created;
    }

    /// <summary>
    /// Uses the first table entry whose Id matches. The new object is inactive under the pool and
    /// enters a queue only once it is returned.
    /// </summary>
    private GameObject CreateNewPoolObject(string id)
    {
        for (int i = 0; i < _database.Objects.Length; i++)
        {
            if (_database.Objects[i].Id == id)
            {
                var go = Instantiate(_database.Objects[i].Prefab);
                var prefabId = go.GetComponent<PrefabId>();
                if (prefabId == null)
                {
                    prefabId = go.AddComponent<PrefabId>();
                }

                if (prefabId != null)
                {
                    prefabId.gameObject.SetActive(false);
                    prefabId.transform.SetParent(transform);
                    var newId = _database.Objects[i].Id;
                    prefabId.AsignId(newId);
                    return go;
                }
            }
        }

        return null; 
    }
}
