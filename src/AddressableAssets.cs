/*
 * Reference-counts Addressables loads per AssetReference, with separate count and waiting-callback
 * tables for characters and world avatars. The first request for a reference starts the load and
 * records a count of 1. Requests that arrive while the load is still running are queued. Once the
 * load completes, the queued callbacks are replayed through LoadAsset, and each is served from the
 * finished handle and adds one to the count. Unload calls decrement the count and release the
 * asset when it reaches zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Object = UnityEngine.Object;

public static class AddressableAssets
{
        #region Fields
        /// <summary>
        /// Holds the number of outstanding loads per character reference. An entry exists from the
        /// first request until the count falls back to zero.
        /// </summary>
        private static Dictionary<AssetReference, int> CharactersLoadRequests { get; set; } = new Dictionary<AssetReference, int>();
        private static Dictionary<AssetReference, Queue<Action<AsyncOperationHandle>>> QueuedCharactersLoadRequests { get; set; } = new Dictionary<AssetReference, Queue<Action<AsyncOperationHandle>>>();
        
        /// <summary>
        /// The same pair of tables for world avatars, kept apart so the two kinds are counted
        /// independently.
        /// </summary>
        private static Dictionary<AssetReference, int> WorldAvatarLoadRequests { get; set; } = new Dictionary<AssetReference, int>();
        private static Dictionary<AssetReference, Queue<Action<AsyncOperationHandle>>> QueuedWorldAvatarLoadRequests { get; set; } = new Dictionary<AssetReference, Queue<Action<AsyncOperationHandle>>>();

        #endregion Fields

        #region Public Methods

        public static void LoadAsset<T>(AssetReference assetReference, Action<AsyncOperationHandle> successfulLoadCallback, Dictionary<AssetReference, int> requestDictionary, Dictionary<AssetReference, Queue<Action<AsyncOperationHandle>>> queuedRequestDictionary)
        {
            if (requestDictionary.ContainsKey(assetReference))
            {
                // IsDone is true only after the first load has completed, so the callback runs at
                // once and the count grows. Otherwise the callback waits in the queue and is not
                // counted yet.
                if (assetReference.IsDone)
                {
                    successfulLoadCallback(assetReference.OperationHandle);
                    requestDictionary[assetReference]++;
                }
                else
                {
                    if (!queuedRequestDictionary.ContainsKey(assetReference))
                    {
                        queuedRequestDictionary[assetReference] = new Queue<Action<AsyncOperationHandle>>();
                    }
                        
                    queuedRequestDictionary[assetReference].Enqueue(successfulLoadCallback);
                }
            }
            else
            {
                requestDictionary.Add(assetReference, 1);
                // The handle is passed to the callback whatever its status; no success check is
                // made here.
                assetReference.LoadAssetAsync<T>().Completed += operationHandle =>
                {
                    successfulLoadCallback(operationHandle);

                    if (queuedRequestDictionary.ContainsKey(assetReference))
                    {
                        // Each replayed request now sees IsDone true, so it runs immediately and
                        // adds to the count. For example, three requests made before completion
                        // end with a count of 3 and an empty queue, which stays in the table.
                        while (queuedRequestDictionary[assetReference].Any())
                        {
                            var action = queuedRequestDictionary[assetReference].Dequeue();
                            LoadAsset<T>(assetReference, action, requestDictionary, queuedRequestDictionary);
                        }
                    }
                };
            }
        }
        
        public static void LoadCharacter(AssetReference assetReference, Action<AsyncOperationHandle> successfulLoadCallback)
        {
            LoadAsset<Body>(assetReference, successfulLoadCallback, CharactersLoadRequests, QueuedCharactersLoadRequests);
        }
        
        public static void LoadWorldAvatar(AssetReference assetReference, Action<AsyncOperationHandle> successfulLoadCallback)
        {
            LoadAsset<GameObject>(assetReference, successfulLoadCallback, WorldAvatarLoadRequests, QueuedWorldAvatarLoadRequests);
        }

        private static void UnloadAsset(AssetReference assetReference, Dictionary<AssetReference, int> dictionary)
        {
            if (dictionary.ContainsKey(assetReference))
            {
                // Unknown references are ignored. With a count of 2, the first unload leaves 1,
                // and the second removes the entry and releases the asset, so the next LoadAsset
                // starts a new load.
                if (--dictionary[assetReference] == 0)
                {
                    dictionary.Remove(assetReference);
                    assetReference.ReleaseAsset();
                }
            }
        }

        public static void UnloadCharacter(AssetReference assetReference)
        {
            UnloadAsset(assetReference, CharactersLoadRequests);
        }

        public static void UnloadWorldAvatar(AssetReference assetReference)
        {
            UnloadAsset(assetReference, WorldAvatarLoadRequests);
        }

        #endregion Public Methods
}
