// Stand-in for the Unity engine (not Unity's code): JsonUtility, handed on to Newtonsoft.Json but
// keeping the engine's rules. Only public instance fields are read and written (no properties,
// no readonly or [NonSerialized] fields), and only fields of types the engine serializes:
// primitives, strings, enums, the engine's value types, [Serializable] classes and structs, and
// one-dimensional arrays and List<T> of those. A key missing from the JSON leaves its field as the
// constructor set it; a JSON null sets a string or class field to null and leaves a number alone.
// ToJson writes a null string as "", a null array or list as [], and a null class as an object
// of its default values, as the engine does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            DateParseHandling = DateParseHandling.None,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Culture = CultureInfo.InvariantCulture,
        };

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default(T);
            return JsonConvert.DeserializeObject<T>(json, s_settings);
        }

        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            return JsonConvert.SerializeObject(obj, s_settings);
        }

        class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var chain = new List<Type>();
                for (Type t = objectType; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                    chain.Insert(0, t);
                // Base class fields come first, each class in declaration order.
                return chain
                    .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    .Where(f => !f.IsInitOnly && !f.IsNotSerialized && Serialized(f.FieldType))
                    .Cast<MemberInfo>()
                    .ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                Type type = ((FieldInfo)member).FieldType;
                p.Readable = p.Writable = true;
                if (type.IsValueType) p.NullValueHandling = NullValueHandling.Ignore;
                else p.ValueProvider = new EmptyForNull(p.ValueProvider, type);
                return p;
            }
        }

        class EmptyForNull : IValueProvider
        {
            readonly IValueProvider _inner;
            readonly Type _type;

            public EmptyForNull(IValueProvider inner, Type type) { _inner = inner; _type = type; }

            public void SetValue(object target, object value) => _inner.SetValue(target, value);

            public object GetValue(object target) => _inner.GetValue(target) ?? Empty(_type);
        }

        static object Empty(Type t)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            // A class that holds itself, directly or not, is written as null rather than forever.
            if (HoldsItself(t, t, new HashSet<Type>())) return null;
            return t.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : FormatterServices.GetUninitializedObject(t);
        }

        static bool HoldsItself(Type root, Type t, HashSet<Type> seen)
        {
            if (!seen.Add(t)) return false;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                Type ft = f.FieldType;
                if (ft.IsValueType || ft == typeof(string) || ft.IsArray || ft.IsGenericType || !Serialized(ft)) continue;
                if (ft == root || HoldsItself(root, ft, seen)) return true;
            }
            return false;
        }

        static bool Serialized(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Element(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Element(t.GetGenericArguments()[0]);
            return Element(t);
        }

        static bool Element(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (t.IsArray || t.IsAbstract || t.IsInterface || typeof(Object).IsAssignableFrom(t)) return false;
            if (t.Namespace == "UnityEngine") return t.IsValueType;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return (t.Attributes & TypeAttributes.Serializable) != 0;
        }
    }
}
