// Stand-in for the Unity engine API (UnityEngine.JsonUtility, ISerializationCallbackReceiver); not Unity's code.
// Unity's field rules: public fields and [SerializeField] non-public fields of the object and of nested
// [Serializable] classes/structs; no properties, no dictionaries, no static/const/readonly fields, [NonSerialized]
// skipped; arrays and List<T> of supported types; enums as numbers; UnityEngine.Object references as {"instanceID":n};
// ISerializationCallbackReceiver called around (de)serialization; keys absent from the JSON keep the initial values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public static class JsonUtility
    {
        const int MaxDepth = 10;

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return string.Empty;
            var t = obj.GetType();
            if (t.IsPrimitive || obj is string || t.IsArray || t.IsEnum)
                return string.Empty;
            var sb = new StringBuilder();
            WriteObject(sb, obj, prettyPrint, 0, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (typeof(MonoBehaviour).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            if (type.IsAbstract || type.IsInterface) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            object obj = Activator.CreateInstance(type, true);
            using (var doc = Parse(json))
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                obj = ReadObject(doc.RootElement, obj, type, 0);
            }
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrEmpty(json)) return;
            using (var doc = Parse(json))
                ReadObject(doc.RootElement, objectToOverwrite, objectToOverwrite.GetType(), 0);
        }

        static JsonDocument Parse(string json)
        {
            try
            {
                return JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        // ---------------- field rules ----------------

        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out var f)) return f;
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour)
                     && t != typeof(Component) && t != typeof(ScriptableObject) && t != typeof(ValueType); t = t.BaseType)
                    chain.Insert(0, t);
                var list = new List<FieldInfo>();
                var names = new HashSet<string>();
                foreach (var t in chain)
                    foreach (var fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (fi.IsStatic || fi.IsLiteral || fi.IsInitOnly || fi.IsNotSerialized) continue;
                        if (!fi.IsPublic && !fi.IsDefined(typeof(SerializeField), true) && !fi.IsDefined(typeof(SerializeReference), true)) continue;
                        if (!IsSupported(fi.FieldType, 0)) continue;
                        if (!names.Add(fi.Name)) continue;
                        list.Add(fi);
                    }
                f = list.ToArray();
                s_Fields[type] = f;
                return f;
            }
        }

        static bool IsListType(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];

        static bool IsSupported(Type t, int depth)
        {
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum || t == typeof(decimal)) return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && !IsListType(t.GetElementType()) && IsSupported(t.GetElementType(), depth);
            if (IsListType(t)) { var e = t.GetGenericArguments()[0]; return !e.IsArray && !IsListType(e) && IsSupported(e, depth); }
            if (t == typeof(object)) return false;
            if (t.IsGenericType && t.GetGenericTypeDefinition() != typeof(List<>) && (!t.IsSerializable || (t.Namespace ?? "").StartsWith("System"))) return false;
            if (t.Assembly == typeof(Object).Assembly && t.IsValueType) return true;           // Vector3, Color, Rect, ...
            if (t == typeof(AnimationCurve)) return true;
            if (typeof(IDictionary).IsAssignableFrom(t)) return false;
            if (t.IsAbstract || t.IsInterface) return false;
            return t.IsSerializable;
        }

        // ---------------- writing ----------------

        static void Indent(StringBuilder sb, bool pretty, int level)
        {
            if (!pretty) return;
            sb.Append('\n');
            sb.Append(' ', level * 4);
        }

        static void WriteObject(StringBuilder sb, object obj, bool pretty, int level, int depth)
        {
            if (obj is ISerializationCallbackReceiver r) r.OnBeforeSerialize();
            var fields = obj is AnimationCurve ? null : SerializedFields(obj.GetType());
            sb.Append('{');
            bool first = true;
            if (obj is AnimationCurve curve)
            {
                Indent(sb, pretty, level + 1);
                sb.Append("\"m_Curve\":").Append(pretty ? " " : "");
                WriteValue(sb, curve.keys, typeof(Keyframe[]), pretty, level + 1, depth + 1);
                sb.Append(',');
                Indent(sb, pretty, level + 1);
                sb.Append("\"m_PreInfinity\":").Append(pretty ? " " : "").Append((int)curve.preWrapMode).Append(',');
                Indent(sb, pretty, level + 1);
                sb.Append("\"m_PostInfinity\":").Append(pretty ? " " : "").Append((int)curve.postWrapMode);
                Indent(sb, pretty, level);
                sb.Append('}');
                return;
            }
            if (obj.GetType().Assembly == typeof(Object).Assembly && obj.GetType().IsValueType)
            {
                // engine value types: their public fields or, lacking those, their public settable properties
                var t = obj.GetType();
                var pf = t.GetFields(BindingFlags.Instance | BindingFlags.Public);
                if (pf.Length > 0)
                    foreach (var f in pf) { WriteMember(sb, f.Name, f.GetValue(obj), f.FieldType, pretty, level, depth, ref first); }
                else
                    foreach (var p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                        if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0) WriteMember(sb, p.Name, p.GetValue(obj), p.PropertyType, pretty, level, depth, ref first);
            }
            else
            {
                foreach (var f in fields) WriteMember(sb, f.Name, f.GetValue(obj), f.FieldType, pretty, level, depth, ref first);
            }
            if (!first) Indent(sb, pretty, level);
            sb.Append('}');
        }

        static void WriteMember(StringBuilder sb, string name, object value, Type type, bool pretty, int level, int depth, ref bool first)
        {
            if (!first) sb.Append(',');
            first = false;
            Indent(sb, pretty, level + 1);
            WriteString(sb, name);
            sb.Append(':');
            if (pretty) sb.Append(' ');
            WriteValue(sb, value, type, pretty, level + 1, depth + 1);
        }

        static void WriteValue(StringBuilder sb, object value, Type type, bool pretty, int level, int depth)
        {
            var ci = CultureInfo.InvariantCulture;
            if (type == typeof(string)) { WriteString(sb, (string)value ?? string.Empty); return; }
            if (type == typeof(bool)) { sb.Append((bool)value ? "true" : "false"); return; }
            if (type == typeof(float)) { sb.Append(FormatFloat((float)value)); return; }
            if (type == typeof(double)) { sb.Append(FormatDouble((double)value)); return; }
            if (type == typeof(char)) { sb.Append((int)(char)value); return; }
            if (type.IsEnum) { sb.Append(Convert.ToInt64(value, ci).ToString(ci)); return; }
            if (type.IsPrimitive || type == typeof(decimal)) { sb.Append(Convert.ToString(value, ci)); return; }
            if (typeof(Object).IsAssignableFrom(type))
            {
                var o = value as Object;
                sb.Append("{\"instanceID\":").Append(o ? o.GetInstanceID() : 0).Append('}');
                return;
            }
            if (type.IsArray || IsListType(type))
            {
                var et = ElementType(type);
                var list = value as IList;
                sb.Append('[');
                if (list != null)
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (i > 0) sb.Append(',');
                        Indent(sb, pretty, level + 1);
                        WriteValue(sb, list[i], et, pretty, level + 1, depth);
                    }
                if (list != null && list.Count > 0) Indent(sb, pretty, level);
                sb.Append(']');
                return;
            }
            if (depth > MaxDepth) { sb.Append("{}"); return; }
            if (value == null)
            {
                // Unity serializes a null nested class as an instance with default values
                try { value = Activator.CreateInstance(type, true); } catch (MissingMethodException) { sb.Append("{}"); return; }
            }
            WriteObject(sb, value, pretty, level, depth);
        }

        static string FormatFloat(float f)
        {
            if (float.IsNaN(f)) return "NaN";
            if (float.IsPositiveInfinity(f)) return "Infinity";
            if (float.IsNegativeInfinity(f)) return "-Infinity";
            string s = f.ToString("R", CultureInfo.InvariantCulture);
            if (s.IndexOf('.') < 0 && s.IndexOf('E') < 0) s += ".0";
            return s;
        }

        static string FormatDouble(double d)
        {
            if (double.IsNaN(d)) return "NaN";
            if (double.IsPositiveInfinity(d)) return "Infinity";
            if (double.IsNegativeInfinity(d)) return "-Infinity";
            string s = d.ToString("R", CultureInfo.InvariantCulture);
            if (s.IndexOf('.') < 0 && s.IndexOf('E') < 0) s += ".0";
            return s;
        }

        static void WriteString(StringBuilder sb, string s)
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

        // ---------------- reading ----------------

        static object ReadObject(JsonElement e, object target, Type type, int depth)
        {
            if (target is AnimationCurve curve)
            {
                if (e.TryGetProperty("m_Curve", out var keys)) curve.keys = (Keyframe[])ReadValue(keys, typeof(Keyframe[]), null, depth + 1);
                if (e.TryGetProperty("m_PreInfinity", out var pre) && pre.ValueKind == JsonValueKind.Number) curve.preWrapMode = (WrapMode)pre.GetInt32();
                if (e.TryGetProperty("m_PostInfinity", out var post) && post.ValueKind == JsonValueKind.Number) curve.postWrapMode = (WrapMode)post.GetInt32();
                return curve;
            }
            if (type.Assembly == typeof(Object).Assembly && type.IsValueType)
            {
                var pf = type.GetFields(BindingFlags.Instance | BindingFlags.Public);
                if (pf.Length > 0)
                {
                    foreach (var f in pf)
                        if (e.TryGetProperty(f.Name, out var v)) f.SetValue(target, ReadValue(v, f.FieldType, f.GetValue(target), depth + 1));
                }
                else
                {
                    foreach (var p in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                        if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && e.TryGetProperty(p.Name, out var v))
                            p.SetValue(target, ReadValue(v, p.PropertyType, p.GetValue(target), depth + 1));
                }
                return target;
            }
            foreach (var f in SerializedFields(type))
            {
                if (!e.TryGetProperty(f.Name, out var v)) continue;
                f.SetValue(target, ReadValue(v, f.FieldType, f.GetValue(target), depth + 1));
            }
            if (target is ISerializationCallbackReceiver r) r.OnAfterDeserialize();
            return target;
        }

        static object ReadValue(JsonElement v, Type type, object current, int depth)
        {
            var ci = CultureInfo.InvariantCulture;
            try
            {
                if (type == typeof(string))
                    return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ValueKind == JsonValueKind.Null ? current : v.GetRawText();
                if (type == typeof(bool))
                {
                    if (v.ValueKind == JsonValueKind.True) return true;
                    if (v.ValueKind == JsonValueKind.False) return false;
                    if (v.ValueKind == JsonValueKind.Number) return v.GetDouble() != 0;
                    return current ?? false;
                }
                if (type.IsEnum)
                {
                    if (v.ValueKind == JsonValueKind.Number) return Enum.ToObject(type, v.GetInt64());
                    if (v.ValueKind == JsonValueKind.String && Enum.TryParse(type, v.GetString(), true, out var ev)) return ev;
                    return current;
                }
                if (type.IsPrimitive || type == typeof(decimal))
                {
                    if (v.ValueKind == JsonValueKind.Number)
                    {
                        if (type == typeof(float)) return (float)v.GetDouble();
                        if (type == typeof(double)) return v.GetDouble();
                        if (type == typeof(char)) return (char)v.GetInt32();
                        if (v.TryGetInt64(out long l)) return Convert.ChangeType(l, type, ci);
                        return Convert.ChangeType(Math.Truncate(v.GetDouble()), type, ci);
                    }
                    if (v.ValueKind == JsonValueKind.String)
                    {
                        string s = v.GetString();
                        if (type == typeof(float) || type == typeof(double))
                        {
                            double d = s == "Infinity" ? double.PositiveInfinity : s == "-Infinity" ? double.NegativeInfinity : s == "NaN" ? double.NaN : double.Parse(s, ci);
                            return type == typeof(float) ? (object)(float)d : d;
                        }
                        return Convert.ChangeType(s, type, ci);
                    }
                    return current ?? Activator.CreateInstance(type);
                }
                if (typeof(Object).IsAssignableFrom(type))
                    return current; // references to engine objects are not restored from JSON (instance ids are per run)
                if (type.IsArray || IsListType(type))
                {
                    if (v.ValueKind != JsonValueKind.Array) return current;
                    var et = ElementType(type);
                    var items = new List<object>();
                    foreach (var item in v.EnumerateArray()) items.Add(ReadValue(item, et, DefaultOf(et), depth + 1));
                    if (type.IsArray)
                    {
                        var arr = Array.CreateInstance(et, items.Count);
                        for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                        return arr;
                    }
                    var list = (IList)Activator.CreateInstance(type);
                    foreach (var it in items) list.Add(it);
                    return list;
                }
                if (v.ValueKind != JsonValueKind.Object) return current;
                if (depth > MaxDepth) return current;
                object target = current ?? Activator.CreateInstance(type, true);
                return ReadObject(v, target, type, depth);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is InvalidCastException || ex is InvalidOperationException)
            {
                return current;
            }
        }

        static object DefaultOf(Type t)
        {
            if (t == typeof(string)) return null;
            if (t.IsValueType) return Activator.CreateInstance(t);
            return null;
        }
    }
}
