// Stand-in for UnityEngine.JsonUtility, handed on to Newtonsoft.Json with Unity's serialization
// rules: public and [SerializeField] fields only (no properties, no readonly, no [NonSerialized],
// no dictionaries or delegates), lists replaced rather than appended, enums as numbers.
// A field holding an engine asset (ScriptableObject, Sprite...) is read as its Resources path.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Include,
            Converters = { new AssetReferenceConverter() },
        };

        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var formatting = prettyPrint ? Formatting.Indented : Formatting.None;
            if (!(obj is Object)) return JsonConvert.SerializeObject(obj, formatting, s_settings);
            // An engine object itself is written field by field; references to others inside it stay references.
            var serializer = JsonSerializer.Create(s_settings);
            var json = new Newtonsoft.Json.Linq.JObject();
            foreach (var field in Object.SerializedFields(obj.GetType()).Reverse())
            {
                var value = field.GetValue(obj);
                json[field.Name] = value == null ? Newtonsoft.Json.Linq.JValue.CreateNull() : Newtonsoft.Json.Linq.JToken.FromObject(value, serializer);
            }
            return json.ToString(formatting);
        }
        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            return JsonConvert.DeserializeObject(json, type, s_settings);
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            JsonConvert.PopulateObject(json, objectToOverwrite, s_settings);
        }

        class UnityContractResolver : DefaultContractResolver
        {
            protected override System.Collections.Generic.List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return Object.SerializedFields(objectType).Reverse()
                    .Where(f => (!typeof(IDictionary).IsAssignableFrom(f.FieldType) || typeof(ISerializationCallbackReceiver).IsAssignableFrom(f.FieldType)) && !f.IsDefined(typeof(CompilerGeneratedAttribute), false))
                    .Cast<MemberInfo>().ToList();
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                // A dictionary that serializes itself through its own fields is written as an object.
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType)) return CreateObjectContract(objectType);
                return base.CreateContract(objectType);
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                if (contract.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface)
                    contract.DefaultCreator = () => objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                        ? Activator.CreateInstance(objectType, true)
                        : RuntimeHelpers.GetUninitializedObject(objectType);
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    contract.OnSerializingCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    contract.OnDeserializedCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return contract;
            }
        }

        /// <summary>Engine assets inside data are written as their Resources path and loaded from it.</summary>
        class AssetReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // A string is loaded as a Resources path of the requested type; Unity's
                // JsonUtility does not look up references by path.
                if (reader.TokenType == JsonToken.String) return Resources.Load((string)reader.Value, objectType);
                if (reader.TokenType != JsonToken.Null) reader.Skip();
                return null;
            }
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                // Every engine object reference is written as null here. Unity's JsonUtility
                // writes such a field as an object holding its instance ID, so this stub's output
                // never contains the path string that ReadJson loads.
                writer.WriteNull();
            }
        }
    }
}
