// Stand-in for Unity's JsonUtility, handed on to Newtonsoft.Json with Unity's field rules: public fields and
// [SerializeField] non-public fields (no properties, no static/readonly/[NonSerialized] fields, no dictionaries,
// custom types only when [Serializable]); null strings and lists are written as "" and [].
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    // Unity's rules for which fields it serializes (used by JsonUtility and Instantiate)
    static class SerializationRules
    {
        public static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
            return SerializableType(f.FieldType, true);
        }
        static bool SerializableType(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && SerializableType(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return allowCollection && SerializableType(t.GetGenericArguments()[0], false);
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
            if ((t.Namespace ?? "").StartsWith("System")) return false;
            return t.IsSerializable;
        }
        // as Unity: the parameterless constructor when there is one, else an object with no constructor run
        public static object NewInstance(Type t)
        {
            var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
        }
    }

    public static class JsonUtility
    {
        class UnityFieldsResolver : DefaultContractResolver
        {
            public UnityFieldsResolver() { IgnoreSerializableInterface = true; }
            public List<MemberInfo> SerializedFields(Type objectType) { return GetSerializableMembers(objectType); }
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var list = new List<MemberInfo>();
                var chain = new List<Type>();
                for (var t = objectType; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType) chain.Insert(0, t);
                foreach (var t in chain)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (SerializationRules.IsSerializedField(f)) list.Add(f);
                    }
                return list;
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                var f = (FieldInfo)member;
                bool list = f.FieldType.IsArray || (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>));
                // Only string and list fields get an empty value on writing. A null field of a
                // [Serializable] class is written as null here, where Unity writes an object
                // holding that class's default field values.
                if (list || f.FieldType == typeof(string)) p.ValueProvider = new NullAsEmpty(f);
                // as Unity: a list read from JSON replaces the old one; a nested object is filled in place
                p.ObjectCreationHandling = list ? ObjectCreationHandling.Replace : ObjectCreationHandling.Reuse;
                return p;
            }
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                // Unity fills an object without calling a constructor that takes arguments
                if (c.DefaultCreator == null && !objectType.IsAbstract)
                {
                    c.DefaultCreator = () => SerializationRules.NewInstance(objectType);
                    c.DefaultCreatorNonPublic = false;
                }
                return c;
            }
        }

        class NullAsEmpty : IValueProvider
        {
            readonly FieldInfo m_Field;
            public NullAsEmpty(FieldInfo f) { m_Field = f; }
            public void SetValue(object target, object value) { m_Field.SetValue(target, value); }
            public object GetValue(object target)
            {
                var v = m_Field.GetValue(target);
                if (v != null) return v;
                var t = m_Field.FieldType;
                if (t == typeof(string)) return "";
                if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
                return Activator.CreateInstance(t);
            }
        }

        // Unity writes object references of engine objects as their instance id
        class ObjectRefConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }
            public override bool CanRead { get { return true; } }
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(value == null || !(Object)value ? 0 : ((Object)value).GetInstanceID());
                writer.WriteEndObject();
            }
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                Newtonsoft.Json.Linq.JToken.Load(reader);
                return existingValue;
            }
        }

        static readonly UnityFieldsResolver s_Resolver = new UnityFieldsResolver();
        /// <summary>
        /// A [Serializable] object that leads back to itself loses the repeating reference to
        /// Newtonsoft's loop handling. Unity instead keeps nesting down to its fixed serialization
        /// depth limit.
        /// </summary>
        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = s_Resolver,
            Converters = { new ObjectRefConverter() },
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
        };

        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var formatting = prettyPrint ? Formatting.Indented : Formatting.None;
            if (!(obj is Object)) return JsonConvert.SerializeObject(obj, formatting, s_Settings);
            // a root engine object (MonoBehaviour, ScriptableObject) writes its own fields; objects it refers to are ids
            var serializer = JsonSerializer.Create(s_Settings);
            var root = new Newtonsoft.Json.Linq.JObject();
            foreach (FieldInfo f in s_Resolver.SerializedFields(obj.GetType()))
            {
                var v = f.GetValue(obj);
                // Fields are read here directly, not through NullAsEmpty. So a null string or list
                // field on a MonoBehaviour or ScriptableObject is written as null, where Unity
                // writes "" or [].
                root[f.Name] = v == null ? Newtonsoft.Json.Linq.JValue.CreateNull() : Newtonsoft.Json.Linq.JToken.FromObject(v, serializer);
            }
            return root.ToString(formatting);
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            try { return JsonConvert.DeserializeObject(json, type, s_Settings); }
            catch (JsonException ex) { throw new ArgumentException("JSON parse error: " + ex.Message, ex); }
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            try { JsonConvert.PopulateObject(json, objectToOverwrite, s_Settings); }
            catch (JsonException ex) { throw new ArgumentException("JSON parse error: " + ex.Message, ex); }
        }
    }
}
