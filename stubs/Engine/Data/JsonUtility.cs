// Stand-in for the Unity engine's UnityEngine.JsonUtility: the engine serializer's JSON rules on top of Newtonsoft.Json.
// Rules: public fields and [SerializeField] fields (base classes too, [field: SerializeField] backing fields under
// their "<Name>k__BackingField" name), no properties, no static/const/readonly, no [NonSerialized], no dictionaries,
// nested types only when [Serializable], List<T>/T[] of serializable T, enums as numbers, UnityEngine.Object
// references written as {"instanceID":N} and left untouched on read. FromJson("")/null gives default.
// Writing goes through Newtonsoft with a ContractResolver holding these rules; reading walks the parsed JToken tree
// field by field (exact, case-sensitive names; fields the JSON leaves out keep their values; a value that does not
// fit its field is ignored, as the engine does).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

#pragma warning disable SYSLIB0050 // [Serializable]/[NonSerialized] are the engine serializer's markers

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var type = obj.GetType();
            if (type.IsPrimitive || type == typeof(string) || type.IsArray || typeof(IList).IsAssignableFrom(type) || type.IsEnum)
                return "{}";
            var sw = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
            using (var writer = new JsonTextWriter(sw))
            {
                if (prettyPrint)
                {
                    writer.Formatting = Formatting.Indented;
                    writer.Indentation = 4;
                }
                bool was = Writing;
                Writing = true;
                try { Serializer.Serialize(writer, obj); }
                finally { Writing = was; }
            }
            return sw.ToString();
        }

        public static T FromJson<T>(string json)
        {
            object result = FromJson(json, typeof(T));
            return result == null ? default(T) : (T)result;
        }

        public static object FromJson(string json, Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (string.IsNullOrWhiteSpace(json)) return null;
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var token = Parse(json);
            object target = UnitySerialization.CreateInstance(type);
            Populate(token, target);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrWhiteSpace(json)) return;
            Populate(Parse(json), objectToOverwrite);
        }

        static JObject Parse(string json)
        {
            JToken token;
            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    token = JToken.ReadFrom(reader, new JsonLoadSettings
                    {
                        DuplicatePropertyNameHandling = DuplicatePropertyNameHandling.Replace,
                        CommentHandling = CommentHandling.Ignore,
                    });
                    if (reader.Read() && reader.TokenType != JsonToken.Comment)
                        throw new JsonReaderException("Additional text found in JSON string after finishing deserializing object.");
                }
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            var obj = token as JObject;
            if (obj == null) throw new ArgumentException("JSON must represent an object type.");
            return obj;
        }

        static void Populate(JObject token, object target)
        {
            UnityJsonReader.PopulateObject(token, target);
        }

        /// <summary>True while ToJson runs on this thread (null fields are then written blank).</summary>
        [ThreadStatic] internal static bool Writing;

        static readonly JsonSerializer Serializer = CreateSerializer();

        static JsonSerializer CreateSerializer()
        {
            var settings = new JsonSerializerSettings
            {
                ContractResolver = new UnityContractResolver(),
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                NullValueHandling = NullValueHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                DateParseHandling = DateParseHandling.None,
                FloatFormatHandling = FloatFormatHandling.DefaultValue,
                TypeNameHandling = TypeNameHandling.None,
                MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
                Culture = System.Globalization.CultureInfo.InvariantCulture,
            };
            settings.Error = (sender, args) => { args.ErrorContext.Handled = true; };
            return JsonSerializer.Create(settings);
        }
    }

    /// <summary>The engine serializer's type rules, shared by the JSON stand-in.</summary>
    internal static class UnitySerialization
    {
        static readonly ConcurrentDictionary<Type, bool> recursiveCache = new ConcurrentDictionary<Type, bool>();

        public static object CreateInstance(Type type)
        {
            if (type == typeof(string)) return "";
            if (type.IsValueType) return Activator.CreateInstance(type);
            var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null) return ctor.Invoke(null);
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        static bool IsSystemType(Type t)
        {
            return t.Assembly == typeof(object).Assembly || (t.Namespace != null && t.Namespace.StartsWith("System"));
        }

        static bool IsEngineObjectType(Type t)
        {
            return typeof(Object).IsAssignableFrom(t);
        }

        public static bool IsPrimitiveLike(Type t)
        {
            return t.IsPrimitive || t == typeof(string) || t.IsEnum;
        }

        /// <summary>A type that may sit in a list or field (not a list itself).</summary>
        public static bool IsSerializableElement(Type t)
        {
            if (t == null || t.IsPointer || t.IsByRef || t.ContainsGenericParameters) return false;
            if (t == typeof(IntPtr) || t == typeof(UIntPtr)) return false;
            if (IsPrimitiveLike(t)) return true;
            if (IsEngineObjectType(t)) return true;
            if (t.IsArray || IsList(t)) return false;
            if (t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (IsSystemType(t)) return false;
            // The engine's own value types (Vector3, Color, Rect...) are serializable without the attribute.
            if (t.IsValueType && t.Assembly == typeof(Object).Assembly && t.Namespace != null && t.Namespace.StartsWith("UnityEngine"))
                return true;
            return (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        public static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        public static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 ? t.GetElementType() : null;
            if (IsList(t)) return t.GetGenericArguments()[0];
            return null;
        }

        public static bool IsSerializableFieldType(Type t)
        {
            if (t.IsArray || IsList(t))
            {
                var e = ElementType(t);
                return e != null && IsSerializableElement(e);
            }
            return IsSerializableElement(t);
        }

        public static bool HasAttribute(MemberInfo m, string fullName)
        {
            foreach (var a in m.GetCustomAttributes(true))
                if (a.GetType().FullName == fullName) return true;
            return false;
        }

        public static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsLiteral || f.IsInitOnly) return false;
            if (f.IsNotSerialized) return false; // [NonSerialized]
            if (!f.IsPublic && !HasAttribute(f, "UnityEngine.SerializeField") && !HasAttribute(f, "UnityEngine.SerializeReference"))
                return false;
            return IsSerializableFieldType(f.FieldType);
        }

        /// <summary>Serialized fields, base class first, in declaration order; the engine's own
        /// Object/Component/MonoBehaviour bases and System bases add none.</summary>
        public static List<FieldInfo> GetSerializedFields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (IsSystemType(t)) continue;
                if (IsEngineObjectType(t) && t.Assembly == typeof(Object).Assembly) continue;
                chain.Add(t);
            }
            chain.Reverse();
            var byName = new Dictionary<string, int>();
            var result = new List<FieldInfo>();
            foreach (var t in chain)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerializedField(f)) continue;
                    int index;
                    if (byName.TryGetValue(f.Name, out index)) result[index] = f; // a derived field hides the base one
                    else { byName[f.Name] = result.Count; result.Add(f); }
                }
            }
            return result;
        }

        /// <summary>True when a class can reach itself through its serialized class fields (a null one
        /// is then written as null instead of a blank instance, to stop the recursion).</summary>
        public static bool IsRecursive(Type type)
        {
            return recursiveCache.GetOrAdd(type, t => Reaches(t, t, new HashSet<Type>()));
        }

        static bool Reaches(Type from, Type target, HashSet<Type> seen)
        {
            if (!seen.Add(from)) return false;
            foreach (var f in GetSerializedFields(from))
            {
                var ft = ElementType(f.FieldType) ?? f.FieldType;
                if (IsPrimitiveLike(ft) || IsEngineObjectType(ft)) continue;
                if (ft == target) return true;
                if (Reaches(ft, target, seen)) return true;
            }
            return false;
        }
    }

    /// <summary>Reads a parsed JSON object into an object's serialized fields with the engine's rules.</summary>
    internal static class UnityJsonReader
    {
        public static void PopulateObject(JObject json, object target)
        {
            foreach (var field in UnitySerialization.GetSerializedFields(target.GetType()))
            {
                JToken token;
                if (!json.TryGetValue(field.Name, StringComparison.Ordinal, out token)) continue;
                if (token.Type == JTokenType.Null || token.Type == JTokenType.Undefined) continue;
                var fieldType = field.FieldType;
                if (typeof(Object).IsAssignableFrom(fieldType)) continue; // references are never read
                var element = UnitySerialization.ElementType(fieldType);
                if (element != null && typeof(Object).IsAssignableFrom(element)) continue;
                object existing = field.GetValue(target);
                object value;
                if (TryRead(token, fieldType, existing, out value)) field.SetValue(target, value);
            }
            AfterDeserialize(target);
        }

        static void AfterDeserialize(object target)
        {
            var receiver = target.GetType().GetInterface("ISerializationCallbackReceiver");
            if (receiver == null || receiver.Namespace != "UnityEngine") return;
            var after = receiver.GetMethod("OnAfterDeserialize");
            if (after != null) after.Invoke(target, null);
        }

        static bool TryRead(JToken token, Type type, object existing, out object value)
        {
            value = existing;
            try
            {
                if (type.IsArray || UnitySerialization.IsList(type))
                {
                    var array = token as JArray;
                    if (array == null) return false;
                    var elementType = UnitySerialization.ElementType(type);
                    var items = new List<object>();
                    foreach (var item in array)
                    {
                        object blank = UnitySerialization.IsPrimitiveLike(elementType) ? Default(elementType)
                            : UnitySerialization.CreateInstance(elementType);
                        object v;
                        if (item.Type == JTokenType.Null || !TryRead(item, elementType, blank, out v)) v = blank;
                        items.Add(v);
                    }
                    if (type.IsArray)
                    {
                        var result = Array.CreateInstance(elementType, items.Count);
                        for (int i = 0; i < items.Count; i++) result.SetValue(items[i], i);
                        value = result;
                    }
                    else
                    {
                        var list = (IList)Activator.CreateInstance(type);
                        foreach (var v in items) list.Add(v);
                        value = list;
                    }
                    return true;
                }
                if (type == typeof(string))
                {
                    var jv = token as JValue;
                    if (jv == null) return false;
                    value = jv.Type == JTokenType.String ? (string)jv.Value
                        : Convert.ToString(jv.Value, CultureInfo.InvariantCulture);
                    if (jv.Type == JTokenType.Boolean) value = (bool)jv.Value ? "true" : "false";
                    return true;
                }
                if (type.IsEnum) return TryReadEnum(token, type, out value) || Keep(existing, out value);
                if (type.IsPrimitive) return TryReadPrimitive(token, type, out value) || Keep(existing, out value);
                // nested serializable class or struct: fields the JSON leaves out keep their values
                var obj = token as JObject;
                if (obj == null) return false;
                object target = existing ?? UnitySerialization.CreateInstance(type);
                PopulateObject(obj, target);
                value = target;
                return true;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException || e is ArgumentException)
            {
                value = existing;
                return false;
            }
        }

        static bool Keep(object existing, out object value)
        {
            value = existing;
            return false;
        }

        static object Default(Type t)
        {
            if (t == typeof(string)) return "";
            return t.IsValueType ? Activator.CreateInstance(t) : null;
        }

        static bool TryReadEnum(JToken token, Type type, out object value)
        {
            value = null;
            var jv = token as JValue;
            if (jv == null) return false;
            switch (jv.Type)
            {
                case JTokenType.Integer:
                    value = Enum.ToObject(type, Convert.ToInt64(jv.Value, CultureInfo.InvariantCulture));
                    return true;
                case JTokenType.Float:
                    value = Enum.ToObject(type, (long)Convert.ToDouble(jv.Value, CultureInfo.InvariantCulture));
                    return true;
                case JTokenType.String:
                    object parsed;
                    if (Enum.TryParse(type, (string)jv.Value, false, out parsed)) { value = parsed; return true; }
                    return false;
            }
            return false;
        }

        static bool TryReadPrimitive(JToken token, Type type, out object value)
        {
            value = null;
            var jv = token as JValue;
            if (jv == null) return false;
            object raw = jv.Value;
            if (type == typeof(bool))
            {
                if (jv.Type == JTokenType.Boolean) { value = raw; return true; }
                if (jv.Type == JTokenType.Integer) { value = Convert.ToInt64(raw, CultureInfo.InvariantCulture) != 0; return true; }
                if (jv.Type == JTokenType.String)
                {
                    bool b;
                    if (bool.TryParse((string)raw, out b)) { value = b; return true; }
                }
                return false;
            }
            if (type == typeof(char))
            {
                if (jv.Type == JTokenType.String) { var str = (string)raw; if (str.Length == 0) return false; value = str[0]; return true; }
                if (jv.Type == JTokenType.Integer) { value = (char)Convert.ToInt32(raw, CultureInfo.InvariantCulture); return true; }
                return false;
            }
            bool floating = type == typeof(float) || type == typeof(double);
            switch (jv.Type)
            {
                case JTokenType.Integer:
                    value = raw is System.Numerics.BigInteger big
                        ? Convert.ChangeType((double)big, type, CultureInfo.InvariantCulture)
                        : Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);
                    return true;
                case JTokenType.Float:
                    double d = Convert.ToDouble(raw, CultureInfo.InvariantCulture);
                    value = floating ? Convert.ChangeType(d, type, CultureInfo.InvariantCulture)
                        : Convert.ChangeType(Math.Truncate(d), type, CultureInfo.InvariantCulture);
                    return true;
                case JTokenType.Boolean:
                    value = Convert.ChangeType((bool)raw ? 1 : 0, type, CultureInfo.InvariantCulture);
                    return true;
                case JTokenType.String:
                    double parsed;
                    if (!double.TryParse((string)raw, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed)) return false;
                    value = floating ? Convert.ChangeType(parsed, type, CultureInfo.InvariantCulture)
                        : Convert.ChangeType(Math.Truncate(parsed), type, CultureInfo.InvariantCulture);
                    return true;
            }
            return false;
        }
    }

    internal sealed class UnityContractResolver : DefaultContractResolver
    {
        protected override JsonContract CreateContract(Type objectType)
        {
            // Serializable user classes (even ones deriving from a collection) are plain field bags,
            // as are engine objects (MonoBehaviour/ScriptableObject given to FromJsonOverwrite/ToJson).
            bool plain = !UnitySerialization.IsPrimitiveLike(objectType) && !objectType.IsArray
                && !UnitySerialization.IsList(objectType) && !objectType.IsInterface
                && objectType.Assembly != typeof(object).Assembly
                && (objectType.Namespace == null || !objectType.Namespace.StartsWith("System"));
            if (!plain) return base.CreateContract(objectType);
            var contract = CreateObjectContract(objectType);
            var t = objectType;
            contract.DefaultCreator = () => UnitySerialization.CreateInstance(t);
            contract.DefaultCreatorNonPublic = false;
            AddCallbacks(contract, objectType);
            return contract;
        }

        static void AddCallbacks(JsonObjectContract contract, Type type)
        {
            var receiver = type.GetInterface("ISerializationCallbackReceiver");
            if (receiver == null || receiver.Namespace != "UnityEngine") return;
            var before = receiver.GetMethod("OnBeforeSerialize");
            var after = receiver.GetMethod("OnAfterDeserialize");
            if (before != null) contract.OnSerializingCallbacks.Add((o, c) => before.Invoke(o, null));
            if (after != null) contract.OnDeserializedCallbacks.Add((o, c) => after.Invoke(o, null));
        }

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            return UnitySerialization.GetSerializedFields(objectType).ConvertAll(f => (MemberInfo)f);
        }

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            var list = new List<JsonProperty>();
            foreach (var member in GetSerializableMembers(type))
                list.Add(CreateProperty(member, memberSerialization));
            return list;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var field = (FieldInfo)member;
            var p = new JsonProperty
            {
                PropertyType = field.FieldType,
                DeclaringType = field.DeclaringType,
                UnderlyingName = field.Name,
                PropertyName = field.Name,
                ValueProvider = new BlankingValueProvider(field),
                Readable = true,
                Writable = true,
                AttributeProvider = new ReflectionAttributeProvider(field),
            };
            var fieldType = field.FieldType;
            var element = UnitySerialization.ElementType(fieldType);
            if (typeof(Object).IsAssignableFrom(fieldType))
            {
                p.Converter = ObjectReferenceConverter.Instance;
                p.NullValueHandling = NullValueHandling.Include;
                p.ShouldDeserialize = o => false;
            }
            else if (element != null && typeof(Object).IsAssignableFrom(element))
            {
                p.ItemConverter = ObjectReferenceConverter.Instance;
                p.ShouldDeserialize = o => false;
            }
            else if (element == null && !UnitySerialization.IsPrimitiveLike(fieldType))
            {
                // Nested serializable class/struct: FromJsonOverwrite keeps the fields the JSON leaves out.
                p.ObjectCreationHandling = fieldType.IsValueType ? ObjectCreationHandling.Replace : ObjectCreationHandling.Reuse;
            }
            return p;
        }
    }

    /// <summary>Reads fields as the engine writes them: never null (null string = "", null list = [],
    /// null nested class = blank instance); engine object references stay as they are.</summary>
    internal sealed class BlankingValueProvider : IValueProvider
    {
        readonly FieldInfo field;

        public BlankingValueProvider(FieldInfo field) { this.field = field; }

        public void SetValue(object target, object value)
        {
            field.SetValue(target, value);
        }

        public object GetValue(object target)
        {
            var value = field.GetValue(target);
            if (value != null || !JsonUtility.Writing) return value;
            var t = field.FieldType;
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (UnitySerialization.IsList(t)) return Activator.CreateInstance(t);
            if (typeof(Object).IsAssignableFrom(t)) return ObjectReferenceConverter.NoObject;
            if (!t.IsValueType && !UnitySerialization.IsRecursive(t)) return UnitySerialization.CreateInstance(t);
            return null;
        }
    }

    /// <summary>An engine object reference is written as {"instanceID":N} (0 for none) and never read.</summary>
    internal sealed class ObjectReferenceConverter : JsonConverter
    {
        public static readonly ObjectReferenceConverter Instance = new ObjectReferenceConverter();
        /// <summary>Stands for a null reference while writing (Newtonsoft gives converters no nulls).</summary>
        public static readonly object NoObject = new object();

        public override bool CanConvert(Type objectType)
        {
            return typeof(Object).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var o = value as Object;
            writer.WriteStartObject();
            writer.WritePropertyName("instanceID");
            writer.WriteValue(o != null ? o.GetInstanceID() : 0);
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            reader.Skip();
            return existingValue;
        }
    }
}
