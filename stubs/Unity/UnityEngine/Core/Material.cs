// Stand-in for the Unity engine API (UnityEngine.Material, Shader, MaterialPropertyBlock); not Unity's code.
// Materials keep real property storage (colors, floats, ints, vectors, matrices, textures with offset/scale,
// keywords, tags). Shader.Find returns a shader object of that name. A material "has" a property when its shader
// declares it (built-in lists for Standard, Unlit/*, Hidden/Internal-Colored; Shader.DeclareProperties for others,
// e.g. the project's own shaders, whose sources are not in the tree) or when it was set on the material.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly List<string> s_Names = new List<string>();

        internal readonly Dictionary<string, object> m_Declared = new Dictionary<string, object>();

        Shader(string name)
        {
            this.name = name;
            switch (name)
            {
                case "Standard":
                case "Standard (Specular setup)":
                    Declare(("_Color", Color.white), ("_MainTex", null), ("_Cutoff", 0.5f), ("_Glossiness", 0.5f), ("_GlossMapScale", 1f),
                        ("_SmoothnessTextureChannel", 0f), ("_Metallic", 0f), ("_MetallicGlossMap", null), ("_SpecularHighlights", 1f),
                        ("_GlossyReflections", 1f), ("_BumpScale", 1f), ("_BumpMap", null), ("_Parallax", 0.02f), ("_ParallaxMap", null),
                        ("_OcclusionStrength", 1f), ("_OcclusionMap", null), ("_EmissionColor", Color.black), ("_EmissionMap", null),
                        ("_DetailMask", null), ("_DetailAlbedoMap", null), ("_DetailNormalMapScale", 1f), ("_DetailNormalMap", null),
                        ("_UVSec", 0f), ("_Mode", 0f), ("_SrcBlend", 1f), ("_DstBlend", 0f), ("_ZWrite", 1f));
                    if (name != "Standard") Declare(("_SpecColor", new Color(0.2f, 0.2f, 0.2f, 1f)), ("_SpecGlossMap", null));
                    break;
                case "Unlit/Texture":
                case "Unlit/Transparent":
                    Declare(("_MainTex", null));
                    break;
                case "Unlit/Color":
                    Declare(("_Color", Color.white));
                    break;
                case "Hidden/Internal-Colored":
                    Declare(("_Color", Color.white), ("_SrcBlend", 5f), ("_DstBlend", 10f), ("_ZWrite", 1f), ("_ZTest", 4f), ("_Cull", 2f), ("_ZBias", 0f));
                    break;
            }
        }

        void Declare(params (string name, object def)[] props)
        {
            foreach (var p in props) m_Declared[p.name] = p.def;
        }

        /// <summary>Stand-in: declares properties of a shader whose source is not available (value default 0 / null).</summary>
        public static void DeclareProperties(string shaderName, params string[] propertyNames)
        {
            var s = Find(shaderName);
            if (s == null) return;
            lock (s.m_Declared) foreach (var n in propertyNames) if (!s.m_Declared.ContainsKey(n)) s.m_Declared[n] = null;
        }

        internal bool Declares(string property) { lock (m_Declared) return m_Declared.ContainsKey(property); }
        internal object DefaultOf(string property) { lock (m_Declared) return m_Declared.TryGetValue(property, out var v) ? v : null; }

        /// <summary>Shader names Shader.Find does not know (null, as in a build without that shader). Empty by default: every name is found.</summary>
        public static readonly HashSet<string> MissingShaders = new HashSet<string>();

        /// <summary>
        /// Any name not added to MissingShaders yields a shader here, created on first request and
        /// cached, unlike Unity, which returns null for a shader name it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (name == null || MissingShaders.Contains(name)) return null;
            lock (s_Shaders)
            {
                if (!s_Shaders.TryGetValue(name, out var s) || !s) s_Shaders[name] = s = new Shader(name);
                return s;
            }
        }

        internal static Shader Default => Find("Standard");

        /// <summary>
        /// Every shader reports 2000 here and the value can be set, unlike Unity, where
        /// Shader.renderQueue is read-only and comes from the shader's own Queue tag.
        /// </summary>
        public int renderQueue { get; set; } = 2000;

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out int id)) { id = s_Names.Count + 1; s_Ids[name] = id; s_Names.Add(name); }
                return id;
            }
        }

        internal static string IdToName(int id)
        {
            lock (s_Ids) return id >= 1 && id <= s_Names.Count ? s_Names[id - 1] : "_" + id;
        }

        /// <summary>
        /// Both bodies are empty, so no global keyword state is kept, unlike Unity, where these
        /// turn a keyword on or off for all shaders.
        /// </summary>
        public static void EnableKeyword(string keyword) { }
        public static void DisableKeyword(string keyword) { }
    }

    public class Material : Object
    {
        Shader m_Shader;
        Dictionary<string, object> m_Props = new Dictionary<string, object>();
        Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();
        Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();
        List<string> m_Keywords = new List<string>();
        Dictionary<string, string> m_Tags = new Dictionary<string, string>();

        public Material(Shader shader)
        {
            m_Shader = shader;
            name = string.Empty;
        }

        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            m_Shader = source.m_Shader;
            CopyPropertiesFromMaterial(source);
            renderQueue = source.renderQueue;
            name = source.name;
        }

        public Material(string contents) { m_Shader = Shader.Default; }

        internal override Object CloneAsset()
        {
            var copy = (Material)base.CloneAsset();
            copy.m_Props = new Dictionary<string, object>(m_Props);
            copy.m_Offsets = new Dictionary<string, Vector2>(m_Offsets);
            copy.m_Scales = new Dictionary<string, Vector2>(m_Scales);
            copy.m_Keywords = new List<string>(m_Keywords);
            copy.m_Tags = new Dictionary<string, string>(m_Tags);
            return copy;
        }

        public Shader shader { get => m_Shader; set => m_Shader = value; }
        /// <summary>
        /// This stays -1 until it is set, unlike Unity, whose getter returns the shader's queue
        /// when the material does not override it.
        /// </summary>
        public int renderQueue { get; set; } = -1;

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public string[] shaderKeywords { get => m_Keywords.ToArray(); set => m_Keywords = new List<string>(value ?? new string[0]); }
        public void EnableKeyword(string keyword) { if (!m_Keywords.Contains(keyword)) m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);

        /// <summary>True when the shader declares the property or it was set on this material.</summary>
        public bool HasProperty(string name) => name != null && (m_Props.ContainsKey(name) || m_Offsets.ContainsKey(name) || m_Scales.ContainsKey(name) || (m_Shader != null && m_Shader.Declares(name)));

        object Value(string name) => m_Props.TryGetValue(name, out var v) ? v : m_Shader?.DefaultOf(name);
        public bool HasProperty(int nameID) => HasProperty(Shader.IdToName(nameID));

        T Get<T>(string name, T def) => m_Props.TryGetValue(name, out var v) && v is T t ? t : def;

        public void SetColor(string name, Color value) => m_Props[name] = value;
        public void SetColor(int nameID, Color value) => SetColor(Shader.IdToName(nameID), value);
        public Color GetColor(string name) { var v = Value(name); return v is Color c ? c : v is Vector4 x ? (Color)x : Color.clear; }
        public Color GetColor(int nameID) => GetColor(Shader.IdToName(nameID));
        public void SetFloat(string name, float value) => m_Props[name] = value;
        public void SetFloat(int nameID, float value) => SetFloat(Shader.IdToName(nameID), value);
        public float GetFloat(string name) { var v = Value(name); return v is float f ? f : v is int i ? i : 0f; }
        public float GetFloat(int nameID) => GetFloat(Shader.IdToName(nameID));
        public void SetInt(string name, int value) => m_Props[name] = (float)value;
        public void SetInt(int nameID, int value) => SetInt(Shader.IdToName(nameID), value);
        public int GetInt(string name) => (int)GetFloat(name);
        public int GetInt(int nameID) => GetInt(Shader.IdToName(nameID));
        public void SetVector(string name, Vector4 value) => m_Props[name] = value;
        public void SetVector(int nameID, Vector4 value) => SetVector(Shader.IdToName(nameID), value);
        public Vector4 GetVector(string name) { var v = Value(name); return v is Vector4 x ? x : v is Color c ? (Vector4)c : Vector4.zero; }
        public Vector4 GetVector(int nameID) => GetVector(Shader.IdToName(nameID));
        public void SetMatrix(string name, Matrix4x4 value) => m_Props[name] = value;
        public void SetMatrix(int nameID, Matrix4x4 value) => SetMatrix(Shader.IdToName(nameID), value);
        public void SetTexture(string name, Texture value) => m_Props[name] = value;
        public void SetTexture(int nameID, Texture value) => SetTexture(Shader.IdToName(nameID), value);
        public Texture GetTexture(string name) => Value(name) as Texture;
        public Texture GetTexture(int nameID) => GetTexture(Shader.IdToName(nameID));
        public void SetTextureOffset(string name, Vector2 value) => m_Offsets[name] = value;
        public void SetTextureOffset(int nameID, Vector2 value) => SetTextureOffset(Shader.IdToName(nameID), value);
        public Vector2 GetTextureOffset(string name) => m_Offsets.TryGetValue(name, out var v) ? v : Vector2.zero;
        public void SetTextureScale(string name, Vector2 value) => m_Scales[name] = value;
        public void SetTextureScale(int nameID, Vector2 value) => SetTextureScale(Shader.IdToName(nameID), value);
        public Vector2 GetTextureScale(string name) => m_Scales.TryGetValue(name, out var v) ? v : Vector2.one;

        public void SetOverrideTag(string tag, string val) => m_Tags[tag] = val;
        public string GetTag(string tag, bool searchFallbacks) => GetTag(tag, searchFallbacks, string.Empty);
        /// <summary>
        /// Only tags set with SetOverrideTag are found and searchFallbacks is ignored, unlike
        /// Unity, which also looks up the tags declared by the shader itself.
        /// </summary>
        public string GetTag(string tag, bool searchFallbacks, string defaultValue) => m_Tags.TryGetValue(tag, out var v) ? v : defaultValue;

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) throw new ArgumentNullException(nameof(mat));
            m_Props = new Dictionary<string, object>(mat.m_Props);
            m_Offsets = new Dictionary<string, Vector2>(mat.m_Offsets);
            m_Scales = new Dictionary<string, Vector2>(mat.m_Scales);
            m_Keywords = new List<string>(mat.m_Keywords);
            m_Tags = new Dictionary<string, string>(mat.m_Tags);
        }

        public void Lerp(Material start, Material end, float t)
        {
            foreach (var kv in start.m_Props)
            {
                if (!end.m_Props.TryGetValue(kv.Key, out var e)) continue;
                if (kv.Value is float a && e is float b) m_Props[kv.Key] = Mathf.Lerp(a, b, t);
                else if (kv.Value is Color ca && e is Color cb) m_Props[kv.Key] = Color.Lerp(ca, cb, t);
            }
        }
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();
        public bool isEmpty => m_Props.Count == 0;
        public void Clear() => m_Props.Clear();
        public void SetFloat(string name, float value) => m_Props[name] = value;
        public void SetFloat(int nameID, float value) => m_Props[Shader.IdToName(nameID)] = value;
        public void SetColor(string name, Color value) => m_Props[name] = value;
        public void SetColor(int nameID, Color value) => m_Props[Shader.IdToName(nameID)] = value;
        public void SetVector(string name, Vector4 value) => m_Props[name] = value;
        public void SetTexture(string name, Texture value) => m_Props[name] = value;
        public void SetMatrix(string name, Matrix4x4 value) => m_Props[name] = value;
        public float GetFloat(string name) => m_Props.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public Color GetColor(string name) => m_Props.TryGetValue(name, out var v) && v is Color c ? c : Color.clear;
        public Vector4 GetVector(string name) => m_Props.TryGetValue(name, out var v) && v is Vector4 c ? c : Vector4.zero;
        public Texture GetTexture(string name) => m_Props.TryGetValue(name, out var v) ? v as Texture : null;
        internal void CopyFrom(MaterialPropertyBlock other) { m_Props.Clear(); foreach (var kv in other.m_Props) m_Props[kv.Key] = kv.Value; }
    }
}
