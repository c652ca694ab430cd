// Stand-in for the Unity engine's UnityEngine.ScriptableObject: data assets created with CreateInstance (Awake and
// OnEnable are called like the engine does); live instances are tracked for FindObjectsOfType.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        static readonly List<WeakReference<ScriptableObject>> s_Live = new List<WeakReference<ScriptableObject>>();
        static readonly object s_Lock = new object();

        /// <summary>
        /// Calling this constructor directly with new works silently in this stub and skips
        /// Lifecycle.ScriptableObjectCreated. Unity logs a warning that CreateInstance must be
        /// used.
        /// </summary>
        public ScriptableObject()
        {
            lock (s_Lock) s_Live.Add(new WeakReference<ScriptableObject>(this));
        }

        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Lifecycle.ScriptableObjectCreated(so);
            return so;
        }

        internal static List<ScriptableObject> LiveInstances()
        {
            var list = new List<ScriptableObject>();
            lock (s_Lock)
            {
                for (int i = s_Live.Count - 1; i >= 0; i--)
                {
                    if (s_Live[i].TryGetTarget(out var so) && IsAlive(so)) list.Add(so);
                    else s_Live.RemoveAt(i);
                }
            }
            list.Reverse();
            return list;
        }
    }
}
