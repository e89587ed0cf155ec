// Stands in for Unity's UnityEngine.JsonUtility, for running the game's scripts without the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    // Writes and reads what Unity serializes: public fields and [SerializeField] non-public fields
    // (not static, readonly or [NonSerialized]) of primitive, string, enum, engine value, [Serializable]
    // class or struct types, and arrays and List<T> of those. Properties and dictionaries are left out.
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions compact = MakeOptions(false);
        private static readonly JsonSerializerOptions pretty = MakeOptions(true);

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            return JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : compact);
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return default(T);
            }
            try
            {
                return JsonSerializer.Deserialize<T>(json, compact);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            catch (InvalidOperationException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        private static JsonSerializerOptions MakeOptions(bool indented)
        {
            DefaultJsonTypeInfoResolver resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(UseSerializedFields);
            JsonSerializerOptions options = new JsonSerializerOptions
            {
                TypeInfoResolver = resolver,
                WriteIndented = indented,
                AllowTrailingCommas = true,
            };
            if (indented)
            {
                options.IndentSize = 4;
            }
            return options;
        }

        private static void UseSerializedFields(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object)
            {
                return;
            }
            info.Properties.Clear();
            List<Type> chain = new List<Type>();
            for (Type t = info.Type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                chain.Insert(0, t);
            }
            HashSet<string> seen = new HashSet<string>();
            foreach (Type t in chain)
            {
                BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                foreach (FieldInfo field in t.GetFields(flags))
                {
                    if (!IsSerializedField(field) || !seen.Add(field.Name))
                    {
                        continue;
                    }
                    JsonPropertyInfo property = info.CreateJsonPropertyInfo(field.FieldType, field.Name);
                    property.Get = owner => ValueForWriting(field.FieldType, field.GetValue(owner));
                    property.Set = (owner, value) => field.SetValue(owner, value);
                    info.Properties.Add(property);
                }
            }
        }

#pragma warning disable SYSLIB0050 // Unity's own serialization marks, read here as markers only.
        private static bool IsSerializedField(FieldInfo field)
        {
            if (field.IsStatic || field.IsInitOnly || field.IsLiteral || field.IsNotSerialized)
            {
                return false;
            }
            if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), true))
            {
                return false;
            }
            return IsSerializableType(field.FieldType, true);
        }

        private static bool IsSerializableType(Type type, bool allowCollection)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal))
            {
                return true;
            }
            // Fields that reference engine objects are left out of the JSON here. Unity's
            // JsonUtility writes them as instance IDs.
            if (typeof(Object).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type))
            {
                return false;
            }
            if (type.IsArray)
            {
                return allowCollection && type.GetArrayRank() == 1 && IsSerializableType(type.GetElementType(), false);
            }
            if (type.IsGenericType)
            {
                return allowCollection && type.GetGenericTypeDefinition() == typeof(List<>)
                    && IsSerializableType(type.GetGenericArguments()[0], false);
            }
            // Only public or [SerializeField] fields of these types are written. So this stub's
            // Quaternion and Rect, whose fields are internal or private, come out as {}. Unity
            // writes x, y, z, w for a Quaternion and x, y, width, height for a Rect.
            if (type.IsValueType && type.Namespace != null && type.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal))
            {
                return true;
            }
            return (type.Attributes & TypeAttributes.Serializable) != 0 && !type.IsAbstract && !type.IsInterface;
        }
#pragma warning restore SYSLIB0050

        // Unity writes "" for a null string, [] for a null list and a default object for a null class.
        private static object ValueForWriting(Type type, object value)
        {
            if (value != null)
            {
                return value;
            }
            if (type == typeof(string))
            {
                return "";
            }
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (typeof(IList).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) != null)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }
    }
}
