// Stand-in for Unity's Addressables package (UnityEngine.AddressableAssets, UnityEngine.ResourceManagement.AsyncOperations):
// no catalog or bundles. A load completes on the next engine frame with the asset the start registered for that key
// (Addressables.Register, a stand-in helper), else with a blank asset of the asked type (the same blank for every
// later load of that key): a prefab template GameObject, a ScriptableObject instance, or a new object.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed,
    }

    /// <summary>The operation behind the handles: one load, counted references, completion callbacks.</summary>
    internal sealed class AddressableOperation
    {
        readonly List<Action> callbacks = new List<Action>();
        readonly TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();
        internal int RefCount = 1;

        public object Result;
        public AsyncOperationStatus Status = AsyncOperationStatus.None;
        public bool IsDone;
        public bool Released => RefCount <= 0;

        // Each wrapped handler, so that "-=" can find what "+=" added.
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Delegate, Action> wrappers =
            new System.Runtime.CompilerServices.ConditionalWeakTable<Delegate, Action>();

        public void AddHandler(Delegate handler, Action call)
        {
            wrappers.AddOrUpdate(handler, call);
            AddCallback(call);
        }

        public void RemoveHandler(Delegate handler)
        {
            Action a;
            if (wrappers.TryGetValue(handler, out a)) RemoveCallback(a);
        }

        public void AddCallback(Action callback)
        {
            if (IsDone) EngineLoop.Post(callback); // deferred on a finished load, as the engine
            else callbacks.Add(callback);
        }

        public void RemoveCallback(Action callback)
        {
            callbacks.Remove(callback);
        }

        public void Complete(object result, AsyncOperationStatus status)
        {
            Result = result;
            Status = status;
            IsDone = true;
            tcs.TrySetResult(result);
            var list = callbacks.ToArray();
            callbacks.Clear();
            foreach (var cb in list)
            {
                try { cb(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public struct AsyncOperationHandle
    {
        internal readonly AddressableOperation m_Op;

        internal AsyncOperationHandle(AddressableOperation op) { m_Op = op; }

        public bool IsValid() { return m_Op != null && !m_Op.Released; }

        internal AddressableOperation Op
        {
            get
            {
                if (!IsValid()) throw new Exception("Attempting to use an invalid operation handle");
                return m_Op;
            }
        }

        public bool IsDone => IsValid() && m_Op.IsDone;
        public AsyncOperationStatus Status => Op.Status;
        public object Result => Op.Result;
    }

    /// <summary>The typed handle: the plain one's members with the result cast.</summary>
    public struct AsyncOperationHandle<TObject>
    {
        internal readonly AddressableOperation m_Op;

        internal AsyncOperationHandle(AddressableOperation op) { m_Op = op; }

        AsyncOperationHandle Plain => new AsyncOperationHandle(m_Op);

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { var self = this; var h = value; Plain.Op.AddHandler(value, () => h(self)); }
            remove { m_Op?.RemoveHandler(value); }
        }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle)
        {
            return handle.Plain;
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        static readonly object gate = new object();
        static readonly Dictionary<string, object> registered = new Dictionary<string, object>();
        static readonly Dictionary<string, object> blanks = new Dictionary<string, object>();

        static Addressables()
        {
            // Blank assets die with everything else on a reset; make new ones next time.
            EngineLoop.OnReset += () => { lock (gate) blanks.Clear(); };
        }

        /// <summary>Stand-in helper (not engine API): the asset a load of this key gives (e.g. a prefab
        /// template or a ScriptableObject built by the start). The key is an AssetReference's GUID/RuntimeKey
        /// or an address.</summary>
        public static void Register(string key, object asset)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            lock (gate) registered[key] = asset;
        }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            // Each call builds a new operation with a count of one. Addressables instead returns
            // the cached operation for a key that is already loading or loaded and raises that
            // operation's reference count.
            var op = new AddressableOperation();
            string k = KeyString(key);
            EngineLoop.Post(() =>
            {
                object asset;
                Exception error;
                if (Resolve(k, typeof(TObject), out asset, out error)) op.Complete(asset, AsyncOperationStatus.Succeeded);
                else
                {
                    Debug.LogError(error.Message);
                    op.Complete(null, AsyncOperationStatus.Failed);
                }
            });
            return new AsyncOperationHandle<TObject>(op);
        }

        public static void Release(AsyncOperationHandle handle)
        {
            if (!handle.IsValid())
            {
                Debug.LogError("Addressables.Release was called on an invalid operation handle.");
                return;
            }
            // Only the count drops here: nothing is unloaded, and Result still holds the asset.
            // Addressables unloads the asset once its reference count reaches zero.
            handle.m_Op.RefCount--;
        }

        static string KeyString(object key)
        {
            if (key is AssetReference r) return KeyString(r.RuntimeKey);
            return key == null ? "" : key.ToString();
        }

        static bool Resolve(string key, Type type, out object asset, out Exception error)
        {
            error = null;
            object found;
            bool has;
            lock (gate) has = registered.TryGetValue(key, out found);
            if (has)
            {
                asset = found;
                if (found == null || type.IsInstanceOfType(found)) return true;
                if (found is GameObject go && typeof(Component).IsAssignableFrom(type))
                {
                    var c = go.GetComponent(type);
                    if (c != null) { asset = c; return true; }
                }
                asset = null;
                error = new InvalidCastException("Unable to load asset of type " + type.Name + " from key " + key
                    + " (registered asset is " + found.GetType().Name + ").");
                return false;
            }
            // An unregistered key still succeeds here, with a blank asset of the asked type, while
            // Addressables fails such a load with an InvalidKeyException and a Failed status.
            string blankKey = type.FullName + "|" + key;
            lock (gate)
            {
                if (!blanks.TryGetValue(blankKey, out asset))
                {
                    asset = Blank(type, key);
                    blanks[blankKey] = asset;
                }
            }
            return true;
        }

        static object Blank(Type type, string key)
        {
            string name = string.IsNullOrEmpty(key) ? type.Name : key;
            if (type == typeof(GameObject) || type == typeof(Object) || type == typeof(object))
                return GameObject.CreateTemplate(name);
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract) return GameObject.CreateTemplate(name).transform;
                return GameObject.CreateTemplate(name, type).GetComponent(type);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                var so = ScriptableObject.CreateInstance(type);
                so.name = name;
                return so;
            }
            if (type == typeof(string)) return "";
            if (type.IsAbstract || type.IsInterface) return null;
            try
            {
                var o = Activator.CreateInstance(type, true);
                if (o is Object uo) uo.name = name;
                return o;
            }
            catch (MissingMethodException)
            {
                return null;
            }
        }
    }

    /// <summary>A serialized reference to an addressable asset; its key is the asset GUID.</summary>
    [Serializable]
    public class AssetReference
    {
        [SerializeField] string m_AssetGUID = "";
        [SerializeField] string m_SubObjectName;

        AsyncOperationHandle m_Operation;

        public AssetReference() { }

        public AssetReference(string guid)
        {
            m_AssetGUID = guid ?? "";
        }

        public virtual string AssetGUID => m_AssetGUID ?? "";

        public virtual object RuntimeKey
        {
            get
            {
                var guid = m_AssetGUID ?? "";
                return string.IsNullOrEmpty(m_SubObjectName) ? guid : guid + "[" + m_SubObjectName + "]";
            }
        }

        public AsyncOperationHandle OperationHandle => m_Operation;

        public bool IsDone => m_Operation.IsDone;

        public bool IsValid() { return m_Operation.IsValid(); }

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            if (m_Operation.IsValid())
            {
                Debug.LogError("Attempting to load AssetReference that has already been loaded. Handle is exposed through getter OperationHandle");
                return default(AsyncOperationHandle<TObject>);
            }
            var handle = Addressables.LoadAssetAsync<TObject>(RuntimeKey);
            m_Operation = handle;
            return handle;
        }

        public virtual void ReleaseAsset()
        {
            if (!m_Operation.IsValid())
            {
                Debug.LogWarning("Cannot release a null or unloaded asset.");
                return;
            }
            Addressables.Release(m_Operation);
            m_Operation = default(AsyncOperationHandle);
        }

        public override string ToString()
        {
            return "[" + m_AssetGUID + "]";
        }
    }
}
