// Stand-in for UnityEngine.JsonUtility (Unity engine): Unity's field rules on System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;
using UnityEngine.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private const int MaxDepth = 10;

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            WriteObject(sb, obj, obj.GetType(), prettyPrint, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (string.IsNullOrWhiteSpace(json)) return null;
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            object target = CreateInstance(type);
            using (JsonDocument doc = Parse(json))
            {
                ReadObject(doc.RootElement, target, type, 0);
            }
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrWhiteSpace(json)) return;
            using (JsonDocument doc = Parse(json))
            {
                ReadObject(doc.RootElement, objectToOverwrite, objectToOverwrite.GetType(), 0);
            }
        }

        // ── Which fields Unity serializes ──

        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        private static FieldInfo[] SerializedFields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out FieldInfo[] cached)) return cached;
                var chain = new List<Type>();
                // The engine's own base classes (Object, Component, MonoBehaviour...) hold no serialized fields.
                for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                {
                    if (t.Assembly == typeof(JsonUtility).Assembly && typeof(Object).IsAssignableFrom(t)) break;
                    chain.Insert(0, t);
                }
                var list = new List<FieldInfo>();
                foreach (Type t in chain)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                        if (!IsSerializableType(f.FieldType, true)) continue;
                        list.Add(f);
                    }
                }
                FieldInfo[] result = list.ToArray();
                fieldCache[type] = result;
                return result;
            }
        }

        private static bool IsLeaf(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string);
        }

        private static bool IsSerializableType(Type t, bool allowCollection)
        {
            if (t.IsPrimitive) return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (t.IsEnum || t == typeof(string)) return true;
            if (allowCollection)
            {
                Type element = ElementType(t);
                if (element != null) return IsSerializableType(element, false);
            }
            else if (ElementType(t) != null)
            {
                return false;
            }
            // Fields holding a UnityEngine.Object are dropped here on both write and read, whereas
            // Unity's JsonUtility keeps them and writes each such reference as an object carrying
            // its instance ID.
            if (typeof(Object).IsAssignableFrom(t)) return false;
            if (t.IsAbstract || t.IsInterface || t.IsPointer || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsGenericTypeDefinition || t.Namespace == "System" || (t.Namespace != null && t.Namespace.StartsWith("System.", StringComparison.Ordinal))) return false;
            if (t.IsDefined(typeof(SerializableAttribute), false)) return true;
            // Unity's own structs (Vector3, Color, Rect...) are serializable built-ins.
            return t.IsValueType && t.Namespace == "UnityEngine";
        }

        private static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 ? t.GetElementType() : null;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        // [FormerlySerializedAs("old")] lets a renamed field still read its old key.
        private static bool TryOldName(JsonElement e, FieldInfo f, out JsonElement v)
        {
            foreach (FormerlySerializedAsAttribute a in f.GetCustomAttributes<FormerlySerializedAsAttribute>(true))
            {
                if (a.oldName != null && e.TryGetProperty(a.oldName, out v)) return true;
            }
            v = default;
            return false;
        }

        private static object CreateInstance(Type type)
        {
            if (type.IsValueType) return Activator.CreateInstance(type);
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
        }

        // ── Writing ──

        private static void NewLine(StringBuilder sb, bool pretty, int indent)
        {
            if (!pretty) return;
            sb.Append('\n');
            sb.Append(' ', indent * 4);
        }

        private static void WriteObject(StringBuilder sb, object obj, Type type, bool pretty, int depth)
        {
            sb.Append('{');
            bool first = true;
            if (depth <= MaxDepth)
            {
                foreach (FieldInfo f in SerializedFields(type))
                {
                    if (!first) sb.Append(',');
                    first = false;
                    NewLine(sb, pretty, depth + 1);
                    WriteString(sb, f.Name);
                    sb.Append(pretty ? ": " : ":");
                    WriteValue(sb, obj == null ? null : f.GetValue(obj), f.FieldType, pretty, depth + 1);
                }
            }
            if (!first) NewLine(sb, pretty, depth);
            sb.Append('}');
        }

        private static void WriteValue(StringBuilder sb, object value, Type type, bool pretty, int depth)
        {
            if (type == typeof(string))
            {
                WriteString(sb, (string)value ?? "");
            }
            else if (type == typeof(bool))
            {
                sb.Append((bool)value ? "true" : "false");
            }
            else if (type == typeof(float))
            {
                WriteReal(sb, (float)value, ((float)value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (type == typeof(double))
            {
                WriteReal(sb, (double)value, ((double)value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (type == typeof(char))
            {
                sb.Append(((int)(char)value).ToString(CultureInfo.InvariantCulture));
            }
            else if (type.IsEnum)
            {
                sb.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
            }
            else if (type.IsPrimitive)
            {
                sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else if (ElementType(type) is Type element)
            {
                sb.Append('[');
                int n = 0;
                if (value is IList items)
                {
                    foreach (object item in items)
                    {
                        if (n++ > 0) sb.Append(',');
                        NewLine(sb, pretty, depth + 1);
                        WriteValue(sb, item, element, pretty, depth + 1);
                    }
                }
                if (n > 0) NewLine(sb, pretty, depth);
                sb.Append(']');
            }
            else
            {
                // A null nested class is written with its default values, as Unity does.
                if (value == null && depth <= MaxDepth) value = CreateInstance(type);
                WriteObject(sb, value, type, pretty, depth);
            }
        }

        private static void WriteReal(StringBuilder sb, double value, string text)
        {
            if (double.IsNaN(value)) sb.Append("NaN");
            else if (double.IsPositiveInfinity(value)) sb.Append("Infinity");
            else if (double.IsNegativeInfinity(value)) sb.Append("-Infinity");
            else sb.Append(text);
        }

        private static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        // ── Reading ──

        private static JsonDocument Parse(string json)
        {
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            if (doc.RootElement.ValueKind != JsonValueKind.Object)
            {
                doc.Dispose();
                throw new ArgumentException("JSON must represent an object type.");
            }
            return doc;
        }

        private static void ReadObject(JsonElement e, object target, Type type, int depth)
        {
            if (e.ValueKind != JsonValueKind.Object || depth > MaxDepth) return;
            foreach (FieldInfo f in SerializedFields(type))
            {
                if (!e.TryGetProperty(f.Name, out JsonElement v) && !TryOldName(e, f, out v)) continue;
                f.SetValue(target, ReadValue(v, f.FieldType, f.GetValue(target), depth + 1));
            }
        }

        private static object ReadValue(JsonElement v, Type type, object current, int depth)
        {
            if (type == typeof(string))
            {
                switch (v.ValueKind)
                {
                    case JsonValueKind.String: return v.GetString();
                    case JsonValueKind.Null: return null;
                    case JsonValueKind.Number:
                    case JsonValueKind.True:
                    case JsonValueKind.False: return v.GetRawText();
                    default: return current;
                }
            }
            if (type == typeof(bool))
            {
                if (v.ValueKind == JsonValueKind.True) return true;
                if (v.ValueKind == JsonValueKind.False) return false;
                if (v.ValueKind == JsonValueKind.Number) return v.GetDouble() != 0;
                return current;
            }
            if (type.IsPrimitive || type.IsEnum)
                return ReadNumber(v, type, current);

            Type element = ElementType(type);
            if (element != null)
            {
                var items = new List<object>();
                if (v.ValueKind == JsonValueKind.Array)
                {
                    foreach (JsonElement item in v.EnumerateArray())
                        items.Add(ReadValue(item, element, IsLeaf(element) ? DefaultOf(element) : null, depth));
                }
                else if (v.ValueKind != JsonValueKind.Null)
                {
                    return current;
                }
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                    return array;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in items) list.Add(item);
                return list;
            }

            // Nested [Serializable] class or struct: Unity never leaves one null.
            object target = current ?? CreateInstance(type);
            if (v.ValueKind == JsonValueKind.Object) ReadObject(v, target, type, depth);
            return target;
        }

        private static object DefaultOf(Type t)
        {
            return t.IsValueType ? Activator.CreateInstance(t) : null;
        }

        private static object ReadNumber(JsonElement v, Type type, object current)
        {
            Type t = type.IsEnum ? Enum.GetUnderlyingType(type) : type;
            string text;
            if (v.ValueKind == JsonValueKind.Number) text = v.GetRawText();
            else if (v.ValueKind == JsonValueKind.String) text = v.GetString();
            else if (v.ValueKind == JsonValueKind.True) text = "1";
            else if (v.ValueKind == JsonValueKind.False) text = "0";
            else return current ?? DefaultOf(type);
            if (type.IsEnum && v.ValueKind == JsonValueKind.String && Enum.TryParse(type, text, true, out object named))
                return named;

            object result;
            const NumberStyles Float = NumberStyles.Float;
            CultureInfo inv = CultureInfo.InvariantCulture;
            if (t == typeof(float))
            {
                result = float.TryParse(text, Float, inv, out float f) ? f : current;
            }
            else if (t == typeof(double))
            {
                result = double.TryParse(text, Float, inv, out double d) ? d : current;
            }
            else if (t == typeof(ulong))
            {
                result = ulong.TryParse(text, NumberStyles.Integer, inv, out ulong u) ? u
                    : double.TryParse(text, Float, inv, out double d) ? (ulong)d : current;
            }
            else if (t == typeof(char))
            {
                result = long.TryParse(text, NumberStyles.Integer, inv, out long c) ? (char)c : current;
            }
            else
            {
                long l;
                if (!long.TryParse(text, NumberStyles.Integer, inv, out l))
                {
                    if (!double.TryParse(text, Float, inv, out double d)) return current;
                    l = (long)d;
                }
                result = ConvertIntegral(l, t);
            }
            if (result == null) return current;
            return type.IsEnum ? Enum.ToObject(type, result) : result;
        }

        private static object ConvertIntegral(long l, Type t)
        {
            unchecked
            {
                if (t == typeof(long)) return l;
                if (t == typeof(int)) return (int)l;
                if (t == typeof(uint)) return (uint)l;
                if (t == typeof(short)) return (short)l;
                if (t == typeof(ushort)) return (ushort)l;
                if (t == typeof(byte)) return (byte)l;
                if (t == typeof(sbyte)) return (sbyte)l;
            }
            return null;
        }
    }
}
