/*
 * Sets up one shared Json.NET configuration for game data and wraps serialize, deserialize and
 * populate calls around it. The contract resolver picks fields by Unity-style rules, adds
 * write-only properties marked with DataUpgraderAttribute, and trims leading underscore prefixes
 * from names. The converters read Unity objects and Type values as null and accept JToken values
 * written either inline or as a string. Each public call sets DefaultValueHandling on the shared
 * settings before using them, and failures are logged with the input and rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// Derived converters claim a type only by checking objectType with Is against TTarget.
    /// </summary>
    public abstract class GameJsonConverter<TTarget> : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType.Is(typeof(TTarget));
        }
    }

    /// <summary>
    /// When reading, a marked property is given the JSON value stored under name, and it is never
    /// written out, so a key can be read into a setter without being saved again.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DataUpgraderAttribute : Attribute
    {
        public string name;
        public DataUpgraderAttribute (string name)
        {
            this.name = name;
        }
    }

	public class GameJsonUtility {
        public class GameDataContractResolver : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(System.Type type, MemberSerialization memberSerialization)
            {
                // Properties from the type and its bases that carry the attribute become extra
                // entries that are only read from JSON.
                var upgraderProperties = GetPropertiesIncludingBaseTypes(type)
                    .Where(x => Attribute.IsDefined(x, typeof(DataUpgraderAttribute)))
                    .Cast<MemberInfo>()
                    .Select(x =>
                    {
                        // OptOut lets the property be created even though nothing else marks it;
                        // Writable true lets the setter receive the value, and Readable false
                        // keeps it out of serialized output.
                        var jp = CreateProperty(x, MemberSerialization.OptOut);
                        jp.Writable = true;
                        jp.Readable = false;
                        // This replaces the name that CreateProperty resolved, so the attribute's
                        // key is used as written, without prefix trimming.
                        jp.PropertyName = x.GetCustomAttribute<DataUpgraderAttribute>().name;
                        return jp;
                    });


                // Only fields passing IsSerializableField become JSON members; ordinary properties
                // are left out unless they carry the attribute.
                var fields = GetSerializableFields(type)
                    .Cast<MemberInfo>()
                    .Select(x => CreateProperty(x, MemberSerialization.Fields));

                return fields.Concat(upgraderProperties).ToList();
            }

            protected override string ResolvePropertyName(string propertyName)
            {
                // Both prefixes are tried in order, so "_hp" and "m_hp" become "hp", and "_m_hp"
                // also becomes "hp".
                propertyName =SubStringIfStartWith(propertyName,"_");
                propertyName =SubStringIfStartWith(propertyName,"m_");
                return base.ResolvePropertyName(propertyName);
            }

            private string SubStringIfStartWith(string str,string startWith)
            {
                if (str.StartsWith(startWith)) str =str.Substring(startWith.Length);
                return str;
            }
        }

        /// <summary>
        /// Null members are left out when writing. Replace makes reading build fresh objects and
        /// collections instead of merging into existing ones, and Auto writes $type only where the
        /// runtime type differs from the declared one.
        /// </summary>
        private static JsonSerializerSettings settings = new JsonSerializerSettings()
        {
            NullValueHandling = NullValueHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            TypeNameHandling = TypeNameHandling.Auto,
            ContractResolver = new GameDataContractResolver(),
            SerializationBinder = new TypeBinder(),
            Converters = new JsonConverter[] {new UnityObjectConverter(), new JTokenConverter(), new TypeConverter()},
        };

        public class UnityObjectConverter : GameJsonConverter<UnityEngine.Object>
        {

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                return null;
            }

            /// <summary>
            /// With CanWrite false, Json.NET does not call WriteJson and writes such values with
            /// its default handling.
            /// </summary>
            public override bool CanWrite
            {
                get { return false; }
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }

        public class JTokenConverter : GameJsonConverter<JToken>
        {
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // A token saved as a JSON string is parsed from that text, so "{\"a\":1}" and
                // {"a":1} give the same object.
                if (reader.TokenType == JsonToken.String) return JToken.Parse(reader.Value as string);
                else return JToken.Load(reader);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var token = value as JToken;
                // Copies the token's structure into the output rather than writing its string
                // form.
                writer.WriteToken(token.CreateReader());
            }
        }

        public class TypeConverter : GameJsonConverter<Type>
        {
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                return null;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
            }
        }

        /// <summary>
        /// A type name found in $type resolves as the default binder does, from the assembly and
        /// type names written with it.
        /// </summary>
        public class TypeBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                return base.BindToType(assemblyName, typeName);
            }
        }

        /// <summary>
        /// Static initializers run in textual order, so settings is already built when this
        /// serializer is created.
        /// </summary>
        public static JsonSerializer serializer = JsonSerializer.Create(settings);

        /// <summary>
        /// Public and non-public fields, each level's own ones, so an inherited field is yielded
        /// once and a private [SerializeField] field is found too.
        /// </summary>
        private static IEnumerable<FieldInfo> GetFieldsIncludingBaseTypes(Type type)
        {
            // Static fields are gathered too and are then filtered by the same rules as instance
            // fields.
            var tFields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly);
            foreach (var field in tFields) yield return field;

            var pType = type.BaseType;
            if (pType != null)
            {
                foreach (var field in GetFieldsIncludingBaseTypes(pType))
                    yield return field;
            }
        }

        private static IEnumerable<PropertyInfo> GetPropertiesIncludingBaseTypes(Type type)
        {
            var properties = type.GetProperties();
            foreach (var property in properties) yield return property;

            var pType = type.BaseType;
            if (pType != null)
            {
                foreach (var property in GetPropertiesIncludingBaseTypes(pType))
                    yield return property;
            }
        }

        public static IEnumerable<FieldInfo> GetSerializableFields(Type objectType)
        {
            return GetFieldsIncludingBaseTypes(objectType).Where(IsSerializableField);
        }

        public static bool IsSerializableField(FieldInfo field)
        {
            // A field qualifies when it is public or marked [SerializeField], is not marked
            // [NonSerialized], and is not of a type that passes Is against UnityEngine.Object.
            return (field.IsPublic || field.GetCustomAttribute<SerializeField>() != null) &&
                   field.GetCustomAttribute<NonSerializedAttribute>() == null &&
                   !field.FieldType.Is(typeof (UnityEngine.Object));
        }

        public static string ToJsonIgnoreDefaultValueAndNonIndented(object obj)
        {
            return ToJson(obj, true, false);
        }
        public static string ToJsonIgnoreDefaultValue(object obj)
        {
            return ToJson(obj, true, true);
        }

        public static string ToJson(object obj)
        {
            return ToJson(obj, false, true);
        }

        public static string ToJson(object obj, bool ignoreDefaultValue, bool indented)
        {
            // A null object yields null, not the text "null".
            if (object.ReferenceEquals(obj, null)) return null;

            // Ignore omits members equal to their type's default, such as an int of 0 or a bool of
            // false.
            settings.DefaultValueHandling = ignoreDefaultValue ? DefaultValueHandling.Ignore : DefaultValueHandling.Include;
            Formatting formatting = indented? Formatting.Indented:Formatting.None;

            try
            {
                return JsonConvert.SerializeObject(obj, formatting, settings);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("Failed to serialize '{0}' to json  ", obj);
                throw e;
            }

        }

        public static void FromJsonOverwrite(string json, object target)
        {
            try
            {
                // Include is reset here so that an earlier ignoring ToJson call cannot make a JSON
                // value equal to the default, such as 0, be skipped instead of overwriting target.
                settings.DefaultValueHandling = DefaultValueHandling.Include;
                // Only members present in the JSON are assigned; all others keep target's current
                // values.
                JsonConvert.PopulateObject(json, target, settings);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("Failed to load json  (at '{0}') \n{1} ", target, json);
                throw e;
            }
        }

        public static object FromJson(string json, Type type)
        {
            try
            {
                settings.DefaultValueHandling = DefaultValueHandling.Include;
                return JsonConvert.DeserializeObject(json, type, settings);
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("Failed to load json for type '{0}', \n{1}' ", type, json);
                throw e;
            }
        }

        public static T FromJson<T>(string json)
        {
         
            var obj = FromJson(json, typeof(T));
            // A null result or a value of another type gives default(T), so the JSON text null
            // yields null or 0.
            if (!(obj is T)) return default(T);
            return (T)obj;
        }

        public static void FromJsonOverwrite(Newtonsoft.Json.Linq.JToken json, object target)
        {
            // A null token leaves target untouched; otherwise the token is turned back into text
            // and parsed again.
            if (json == null) return;
            FromJsonOverwrite(json.ToString(), target);
        }
    }
}
