// Stand-in for the Unity engine: JsonUtility with Unity's rules (public and [SerializeField] fields, no properties).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static JsonSerializerSettings Settings(bool pretty)
        {
            return new JsonSerializerSettings {
                ContractResolver = new UnityContractResolver { instanceIds = true },
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                Formatting = pretty ? Formatting.Indented : Formatting.None
            };
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonConvert.SerializeObject(obj, Settings(prettyPrint));
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        /// <summary>
        /// No check on the target type in this stub; Unity's FromJson throws an ArgumentException
        /// for MonoBehaviour and ScriptableObject types, which it can only fill through
        /// FromJsonOverwrite.
        /// </summary>
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            return JsonConvert.DeserializeObject(json, type, Settings(false));
        }

        // A reference to an engine object is written as its instance id, as Unity does; it reads back as null.
        internal sealed class InstanceIdConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                reader.Skip();
                return null;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(((Object)value) ? ((Object)value).GetInstanceID() : 0);
                writer.WriteEndObject();
            }
        }
    }

    // stand-in: Unity's serialization rules for Newtonsoft.Json (also used by the prefab loader)
    internal sealed class UnityContractResolver : DefaultContractResolver
    {
        internal bool instanceIds; // write engine object references as {"instanceID": n}

        static bool EngineValue(Type t) { return t.IsValueType && t.Assembly == typeof(Object).Assembly; }

        /// <summary>
        /// Fields are kept whatever their type, so a public Dictionary field is written by
        /// Newtonsoft as a JSON object; Unity's serializer skips dictionary fields.
        /// </summary>
        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            if (EngineValue(objectType)) return base.GetSerializableMembers(objectType);
            List<MemberInfo> list = new List<MemberInfo>();
            List<Type> chain = new List<Type>();
            for (Type t = objectType; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType) chain.Insert(0, t);
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                        && !typeof(Delegate).IsAssignableFrom(f.FieldType)) list.Add(f);
            return list;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty p = base.CreateProperty(member, memberSerialization);
            if (member is FieldInfo) {
                p.Readable = true;
                p.Writable = true;
                p.ValueProvider = new NullAsEmpty(p.ValueProvider, p.PropertyType);
                Type t = p.PropertyType, e = t.IsArray ? t.GetElementType() : t.IsGenericType ? t.GetGenericArguments()[0] : null;
                if (instanceIds && typeof(Object).IsAssignableFrom(t)) p.Converter = new JsonUtility.InstanceIdConverter();
                if (instanceIds && e != null && typeof(Object).IsAssignableFrom(e)) p.ItemConverter = new JsonUtility.InstanceIdConverter();
            }
            return p;
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            JsonObjectContract c = base.CreateObjectContract(objectType);
            if (EngineValue(objectType)) return c;
            ConstructorInfo ctor = objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (!objectType.IsAbstract && !objectType.IsInterface)
                c.DefaultCreator = ctor != null ? () => ctor.Invoke(null) : () => RuntimeHelpers.GetUninitializedObject(objectType);
            c.DefaultCreatorNonPublic = false;
            if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType)) {
                c.OnSerializingCallbacks.Add((o, ctx) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                c.OnDeserializedCallbacks.Add((o, ctx) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
            }
            return c;
        }

        // Unity writes a null string as "", a null list or array as [].
        sealed class NullAsEmpty : IValueProvider
        {
            IValueProvider inner;
            Type type;

            public NullAsEmpty(IValueProvider inner, Type type) { this.inner = inner; this.type = type; }

            public void SetValue(object target, object value) { inner.SetValue(target, value); }

            public object GetValue(object target)
            {
                object v = inner.GetValue(target);
                if (v != null) return v;
                if (type == typeof(string)) return "";
                if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
                // Any other null, such as a [Serializable] class field, is written as null here;
                // Unity's serializer has no null for such fields and writes a default instance.
                return null;
            }
        }
    }
}
