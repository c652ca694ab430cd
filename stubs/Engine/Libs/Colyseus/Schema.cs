// Stand-in for the Colyseus Unity SDK's Colyseus.Schema (Schema, [Type], DataChange, ArraySchema<T>, MapSchema<T>):
// the room state arrives as JSON (see the header of stubs/Server/Rooms.cs) and is written into the existing schema objects by C# field name.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace Colyseus.Schema
{
    /// <summary>Marks a synchronised field: wire index and wire type ("ref", "array", "map", "string", "uint8", ...).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class TypeAttribute : Attribute
    {
        /// <summary>
        /// Imitates Colyseus Schema decoding: each state frame is a full JSON object matched to
        /// fields by C# name, and each collection is diffed against its previous contents, whereas
        /// the SDK applies binary patches addressed by field index.
        /// </summary>
        public int Index;
        public string FieldType;

        /// <summary>
        /// childType and childPrimitiveType are accepted but ignored here; the SDK keeps them to
        /// build collection children, while in this stub children come from the collection's
        /// generic type argument.
        /// </summary>
        public TypeAttribute(int index, string type, System.Type childType = null, string childPrimitiveType = null)
        {
            Index = index;
            FieldType = type;
        }
    }

    /// <summary>One changed field of a schema instance.</summary>
    public class DataChange
    {
        /// <summary>
        /// Holds only the field name; the SDK's DataChange also carries the new value and the
        /// previous value.
        /// </summary>
        public string Field;
    }

    /// <summary>Base of every synchronised state class. OnChange lists the fields that changed in one state frame
    /// (every field present on the first frame / when the instance was created). A ref/array/map field counts as
    /// changed when its contents changed.</summary>
    public class Schema
    {
        public event Action<List<DataChange>> OnChange;

        internal void RaiseOnChange(List<DataChange> changes)
        {
            SchemaDecoder.Safe(() => OnChange?.Invoke(changes));
        }
    }

    /// <summary>Implemented by ArraySchema/MapSchema so the decoder can fill them.</summary>
    internal interface ISchemaCollectionInternal
    {
        bool Apply(JToken token, bool all, List<Action> callbacks);
    }

    /// <summary>Synchronised array: items keyed by index (0..Count-1, kept in order).</summary>
    public class ArraySchema<T> : ISchemaCollectionInternal
    {
        public Dictionary<int, T> items = new Dictionary<int, T>();

        public event Action<int, T> OnAdd;
        public event Action<int, T> OnRemove;
        public event Action<int, T> OnChange;

        public int Count { get { return items.Count; } }

        /// <summary>Missing indices give default(T).</summary>
        public T this[int index]
        {
            get { T value; items.TryGetValue(index, out value); return value; }
        }

        public void ForEach(Action<T> action)
        {
            foreach (var value in new List<T>(items.Values)) action(value);
        }

        /// <summary>
        /// Rebuilds the whole array from one full JSON array, dropping null entries and closing the
        /// gaps; the SDK instead applies add, replace and delete operations for single indexes.
        /// </summary>
        bool ISchemaCollectionInternal.Apply(JToken token, bool all, List<Action> callbacks)
        {
            var array = token as JArray;
            var newTokens = new List<JToken>();
            if (array != null)
            {
                foreach (var t in array) if (t != null && t.Type != JTokenType.Null) newTokens.Add(t);
            }

            var old = new List<T>();
            for (int i = 0; i < items.Count; i++) old.Add(items[i]);

            bool changed = false;
            var result = new List<T>();
            var added = new List<int>();
            var changedIdx = new List<int>();
            var removed = new List<KeyValuePair<int, T>>();

            if (typeof(Schema).IsAssignableFrom(typeof(T)))
            {
                string keyField = SchemaDecoder.IdentityField(typeof(T));
                bool byKey = keyField != null && SchemaDecoder.KeysUsable(newTokens, old, keyField);
                var oldByKey = new Dictionary<string, int>();
                if (byKey)
                {
                    for (int i = 0; i < old.Count; i++) oldByKey[SchemaDecoder.KeyOf(old[i], keyField)] = i;
                }
                var reused = new HashSet<int>();
                for (int j = 0; j < newTokens.Count; j++)
                {
                    int oldIndex = -1;
                    if (byKey)
                    {
                        int found;
                        if (oldByKey.TryGetValue((string)newTokens[j][keyField], out found)) oldIndex = found;
                    }
                    else if (j < old.Count) oldIndex = j;

                    var obj = newTokens[j] as JObject ?? new JObject();
                    if (oldIndex >= 0 && old[oldIndex] != null)
                    {
                        reused.Add(oldIndex);
                        T item = old[oldIndex];
                        bool itemChanged = SchemaDecoder.ApplySchema((Schema)(object)item, obj, all, callbacks);
                        result.Add(item);
                        if (itemChanged || oldIndex != j) changedIdx.Add(j);
                    }
                    else
                    {
                        T item = (T)SchemaDecoder.Create(typeof(T));
                        SchemaDecoder.ApplySchema((Schema)(object)item, obj, true, callbacks);
                        result.Add(item);
                        added.Add(j);
                    }
                }
                for (int i = 0; i < old.Count; i++)
                {
                    if (!reused.Contains(i)) removed.Add(new KeyValuePair<int, T>(i, old[i]));
                }
            }
            else
            {
                for (int j = 0; j < newTokens.Count; j++)
                {
                    T value = SchemaDecoder.ConvertPrimitive<T>(newTokens[j]);
                    result.Add(value);
                    if (j >= old.Count) added.Add(j);
                    else if (!Equals(old[j], value)) changedIdx.Add(j);
                }
                for (int i = newTokens.Count; i < old.Count; i++) removed.Add(new KeyValuePair<int, T>(i, old[i]));
            }

            items.Clear();
            for (int i = 0; i < result.Count; i++) items.Add(i, result[i]);

            foreach (var r in removed)
            {
                var pair = r;
                callbacks.Add(() => SchemaDecoder.Safe(() => OnRemove?.Invoke(pair.Key, pair.Value)));
            }
            for (int j = 0; j < result.Count; j++)
            {
                int index = j;
                T value = result[j];
                if (added.Contains(j)) callbacks.Add(() => SchemaDecoder.Safe(() => OnAdd?.Invoke(index, value)));
                else if (changedIdx.Contains(j)) callbacks.Add(() => SchemaDecoder.Safe(() => OnChange?.Invoke(index, value)));
            }
            changed = removed.Count > 0 || added.Count > 0 || changedIdx.Count > 0;
            return changed;
        }
    }

    /// <summary>Synchronised map keyed by string, items kept in the server's order.</summary>
    public class MapSchema<T> : ISchemaCollectionInternal
    {
        public Dictionary<string, T> items = new Dictionary<string, T>();

        public event Action<string, T> OnAdd;
        public event Action<string, T> OnRemove;
        public event Action<string, T> OnChange;

        public int Count { get { return items.Count; } }

        public void ForEach(Action<string, T> action)
        {
            foreach (var pair in new List<KeyValuePair<string, T>>(items)) action(pair.Key, pair.Value);
        }

        bool ISchemaCollectionInternal.Apply(JToken token, bool all, List<Action> callbacks)
        {
            var obj = token as JObject ?? new JObject();
            var old = new Dictionary<string, T>(items);
            var result = new List<KeyValuePair<string, T>>();
            var events = new List<Action>();
            bool isSchema = typeof(Schema).IsAssignableFrom(typeof(T));
            bool changed = false;

            foreach (var prop in obj.Properties())
            {
                if (prop.Value == null || prop.Value.Type == JTokenType.Null) continue;
                string key = prop.Name;
                T existing;
                bool had = old.TryGetValue(key, out existing) && existing != null;
                T value;
                if (isSchema)
                {
                    var childJson = prop.Value as JObject ?? new JObject();
                    if (had)
                    {
                        value = existing;
                        if (SchemaDecoder.ApplySchema((Schema)(object)value, childJson, all, callbacks))
                        {
                            T v = value;
                            events.Add(() => SchemaDecoder.Safe(() => OnChange?.Invoke(key, v)));
                        }
                    }
                    else
                    {
                        value = (T)SchemaDecoder.Create(typeof(T));
                        // as the SDK: the new item's own first OnChange follows the map's OnAdd (handlers added there get it)
                        var own = new List<Action>();
                        SchemaDecoder.ApplySchema((Schema)(object)value, childJson, true, own);
                        T v = value;
                        events.Add(() => SchemaDecoder.Safe(() => OnAdd?.Invoke(key, v)));
                        events.AddRange(own);
                    }
                }
                else
                {
                    value = SchemaDecoder.ConvertPrimitive<T>(prop.Value);
                    T v = value;
                    if (!had) events.Add(() => SchemaDecoder.Safe(() => OnAdd?.Invoke(key, v)));
                    else if (!Equals(existing, value)) events.Add(() => SchemaDecoder.Safe(() => OnChange?.Invoke(key, v)));
                }
                result.Add(new KeyValuePair<string, T>(key, value));
            }

            var removed = new List<Action>();
            foreach (var pair in old)
            {
                if (obj[pair.Key] == null || obj[pair.Key].Type == JTokenType.Null)
                {
                    var p = pair;
                    removed.Add(() => SchemaDecoder.Safe(() => OnRemove?.Invoke(p.Key, p.Value)));
                }
            }

            items.Clear();
            foreach (var pair in result) items.Add(pair.Key, pair.Value);

            callbacks.AddRange(removed);
            callbacks.AddRange(events);
            changed = removed.Count > 0 || events.Count > 0;
            return changed;
        }
    }

    /// <summary>Writes state JSON into schema objects and collects the callbacks to raise afterwards.</summary>
    internal static class SchemaDecoder
    {
        private static readonly Dictionary<System.Type, List<KeyValuePair<FieldInfo, TypeAttribute>>> FieldCache =
            new Dictionary<System.Type, List<KeyValuePair<FieldInfo, TypeAttribute>>>();

        internal static List<KeyValuePair<FieldInfo, TypeAttribute>> FieldsOf(System.Type type)
        {
            lock (FieldCache)
            {
                List<KeyValuePair<FieldInfo, TypeAttribute>> list;
                if (FieldCache.TryGetValue(type, out list)) return list;
                list = new List<KeyValuePair<FieldInfo, TypeAttribute>>();
                foreach (var f in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                {
                    var attr = f.GetCustomAttribute<TypeAttribute>(true);
                    if (attr != null) list.Add(new KeyValuePair<FieldInfo, TypeAttribute>(f, attr));
                }
                // Index only orders the fields here, since values are looked up by C# field name,
                // unlike the SDK, which reads each field by this index.
                list.Sort((a, b) => a.Value.Index.CompareTo(b.Value.Index));
                FieldCache[type] = list;
                return list;
            }
        }

        internal static object Create(System.Type type)
        {
            return Activator.CreateInstance(type);
        }

        /// <summary>Applies one JSON object to a schema instance. Returns true when any field (or nested content)
        /// changed; queues this instance's OnChange after its children's callbacks.</summary>
        internal static bool ApplySchema(Schema target, JObject json, bool all, List<Action> callbacks)
        {
            var changes = new List<DataChange>();
            foreach (var pair in FieldsOf(target.GetType()))
            {
                FieldInfo field = pair.Key;
                TypeAttribute attr = pair.Value;
                JToken token;
                if (!json.TryGetValue(field.Name, out token)) continue;
                object previous = field.GetValue(target);
                string kind = attr.FieldType ?? "";

                if (kind == "ref" || kind == "array" || kind == "map")
                {
                    if (token == null || token.Type == JTokenType.Null)
                    {
                        if (previous != null || all)
                        {
                            field.SetValue(target, null);
                            changes.Add(new DataChange { Field = field.Name });
                        }
                        continue;
                    }
                    object child = previous;
                    bool created = false;
                    if (child == null)
                    {
                        child = Create(field.FieldType);
                        field.SetValue(target, child);
                        created = true;
                    }
                    bool childChanged;
                    if (kind == "ref")
                    {
                        childChanged = ApplySchema((Schema)child, token as JObject ?? new JObject(), all || created, callbacks);
                    }
                    else
                    {
                        childChanged = ((ISchemaCollectionInternal)child).Apply(token, all || created, callbacks);
                    }
                    if (all || created || childChanged)
                    {
                        changes.Add(new DataChange { Field = field.Name });
                    }
                }
                else
                {
                    object value = ConvertPrimitive(token, field.FieldType);
                    if (all || !Equals(previous, value))
                    {
                        field.SetValue(target, value);
                        changes.Add(new DataChange { Field = field.Name });
                    }
                }
            }
            if (changes.Count > 0)
            {
                callbacks.Add(() => target.RaiseOnChange(changes));
                return true;
            }
            return false;
        }

        internal static T ConvertPrimitive<T>(JToken token)
        {
            return (T)ConvertPrimitive(token, typeof(T));
        }

        internal static object ConvertPrimitive(JToken token, System.Type type)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type == typeof(string))
            {
                return token.Type == JTokenType.String ? (string)token : token.ToString(Newtonsoft.Json.Formatting.None);
            }
            if (type == typeof(bool))
            {
                if (token.Type == JTokenType.Boolean) return (bool)token;
                if (token.Type == JTokenType.Integer || token.Type == JTokenType.Float) return (double)token != 0;
                return string.Equals((string)token, "true", StringComparison.OrdinalIgnoreCase);
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                double d;
                if (token.Type == JTokenType.Boolean) d = (bool)token ? 1 : 0;
                else d = Convert.ToDouble(((JValue)token).Value, System.Globalization.CultureInfo.InvariantCulture);
                if (type == typeof(float)) return (float)d;
                if (type == typeof(double)) return d;
                // integer wire types: wrap like the fixed-width encodings do
                long l = (long)Math.Round(d);
                if (type == typeof(byte)) return unchecked((byte)l);
                if (type == typeof(sbyte)) return unchecked((sbyte)l);
                if (type == typeof(short)) return unchecked((short)l);
                if (type == typeof(ushort)) return unchecked((ushort)l);
                if (type == typeof(int)) return unchecked((int)l);
                if (type == typeof(uint)) return unchecked((uint)l);
                if (type == typeof(long)) return l;
                if (type == typeof(ulong)) return unchecked((ulong)l);
                return Convert.ChangeType(d, type, System.Globalization.CultureInfo.InvariantCulture);
            }
            return token.ToObject(type);
        }

        /// <summary>Schema arrays are matched by "uniqueId" or "id" when every item has a distinct one, so removing
        /// from the middle raises OnRemove for the right item; otherwise by index.</summary>
        internal static string IdentityField(System.Type type)
        {
            foreach (var name in new[] { "uniqueId", "id" })
            {
                foreach (var pair in FieldsOf(type))
                {
                    if (pair.Key.Name == name && pair.Key.FieldType == typeof(string)) return name;
                }
            }
            return null;
        }

        internal static string KeyOf(object item, string keyField)
        {
            if (item == null) return null;
            var f = item.GetType().GetField(keyField, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            return f == null ? null : f.GetValue(item) as string;
        }

        internal static bool KeysUsable<T>(List<JToken> newTokens, List<T> old, string keyField)
        {
            var seen = new HashSet<string>();
            foreach (var t in newTokens)
            {
                var obj = t as JObject;
                if (obj == null) return false;
                var k = obj[keyField];
                if (k == null || k.Type != JTokenType.String) return false;
                var s = (string)k;
                if (string.IsNullOrEmpty(s) || !seen.Add(s)) return false;
            }
            seen.Clear();
            foreach (var item in old)
            {
                var s = KeyOf(item, keyField);
                if (string.IsNullOrEmpty(s) || !seen.Add(s)) return false;
            }
            return true;
        }

        internal static void Safe(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
    }
}
