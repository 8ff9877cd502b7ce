// Stand-in for the JSONObject Unity asset (global-namespace JSONObject); not its code.
// Parses with System.Text.Json into the asset's shape: type, keys/list for containers, str, n/i (number), b (bool).
// Text that is not JSON gives an object of type NULL (the asset logs and does not throw).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL, BAKED }

    public Type type = Type.NULL;
    public List<JSONObject> list;
    public List<string> keys;
    public string str;
    public double n;
    public long i;
    public bool b;
    public bool useInt;

    public float f { get { return (float)n; } }

    public bool IsArray { get { return type == Type.ARRAY; } }
    public int Count { get { return list == null ? 0 : list.Count; } }

    public JSONObject() { }

    public JSONObject(Type t)
    {
        type = t;
        if (t == Type.OBJECT || t == Type.ARRAY)
        {
            list = new List<JSONObject>();
            if (t == Type.OBJECT) keys = new List<string>();
        }
    }

    public JSONObject(bool b) { type = Type.BOOL; this.b = b; }

    public JSONObject(float f) { type = Type.NUMBER; n = f; i = (long)f; }

    public JSONObject(long i) { type = Type.NUMBER; this.i = i; n = i; useInt = true; }

    /// <summary>Parses str; maxDepth, storeExcessLevels and strict are accepted for the asset's signature.</summary>
    public JSONObject(string str, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
    {
        if (string.IsNullOrEmpty(str)) return;
        try
        {
            using (var doc = JsonDocument.Parse(str, new JsonDocumentOptions { AllowTrailingCommas = !strict, CommentHandling = JsonCommentHandling.Skip }))
            {
                Load(doc.RootElement);
            }
        }
        catch (JsonException)
        {
            UnityEngine.Debug.LogWarning("JSONObject: improper JSON formatting: " + str);
            type = Type.NULL;
        }
    }

    void Load(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                type = Type.OBJECT;
                list = new List<JSONObject>();
                keys = new List<string>();
                foreach (var p in e.EnumerateObject())
                {
                    var child = new JSONObject();
                    child.Load(p.Value);
                    keys.Add(p.Name);
                    list.Add(child);
                }
                break;
            case JsonValueKind.Array:
                type = Type.ARRAY;
                list = new List<JSONObject>();
                foreach (var item in e.EnumerateArray())
                {
                    var child = new JSONObject();
                    child.Load(item);
                    list.Add(child);
                }
                break;
            case JsonValueKind.String:
                type = Type.STRING;
                str = e.GetString();
                break;
            case JsonValueKind.Number:
                type = Type.NUMBER;
                n = e.GetDouble();
                long l;
                if (e.TryGetInt64(out l)) { i = l; useInt = true; }
                else i = (long)n;
                break;
            case JsonValueKind.True:
                type = Type.BOOL;
                b = true;
                break;
            case JsonValueKind.False:
                type = Type.BOOL;
                b = false;
                break;
            default:
                type = Type.NULL;
                break;
        }
    }

    public bool HasField(string name)
    {
        return type == Type.OBJECT && keys != null && keys.Contains(name);
    }

    /// <summary>The value of the named field, or null.</summary>
    public JSONObject GetField(string name)
    {
        if (type != Type.OBJECT || keys == null) return null;
        int idx = keys.IndexOf(name);
        return idx < 0 ? null : list[idx];
    }

    public JSONObject this[string name] { get { return GetField(name); } }

    public JSONObject this[int index] { get { return list != null && index >= 0 && index < list.Count ? list[index] : null; } }

    public override string ToString()
    {
        var sb = new StringBuilder();
        Write(sb);
        return sb.ToString();
    }

    void Write(StringBuilder sb)
    {
        switch (type)
        {
            case Type.OBJECT:
                sb.Append('{');
                for (int k = 0; k < list.Count; k++)
                {
                    if (k > 0) sb.Append(',');
                    sb.Append(JsonSerializer.Serialize(keys[k])).Append(':');
                    list[k].Write(sb);
                }
                sb.Append('}');
                break;
            case Type.ARRAY:
                sb.Append('[');
                for (int k = 0; k < list.Count; k++)
                {
                    if (k > 0) sb.Append(',');
                    list[k].Write(sb);
                }
                sb.Append(']');
                break;
            case Type.STRING: sb.Append(JsonSerializer.Serialize(str)); break;
            case Type.NUMBER: sb.Append(useInt ? i.ToString(CultureInfo.InvariantCulture) : n.ToString("R", CultureInfo.InvariantCulture)); break;
            case Type.BOOL: sb.Append(b ? "true" : "false"); break;
            // A BAKED object is written as null here, while the JSONObject asset appends its str
            // as raw, already-serialized text.
            default: sb.Append("null"); break;
        }
    }
}
