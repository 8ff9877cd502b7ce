// Stand-in for the Unity engine API (UnityEngine.Canvas, Light, LODGroup, ParticleSystem, AudioListener,
// Gizmos, GUI, GUIStyle, GUIStyleState, QualitySettings, SystemInfo, Random); not Unity's code.
// Rendering, audio, particles and GUI are inert; Random is seedable (System.Random based).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public int targetDisplay { get; set; }
        public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public Color color { get; set; } = Color.white;
        public LightShadows shadows { get; set; }
        public int cullingMask { get; set; } = -1;
        public Texture cookie { get; set; }
    }

    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public struct LOD
    {
        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers) { this.screenRelativeTransitionHeight = screenRelativeTransitionHeight; this.renderers = renderers; }
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;
    }

    public class LODGroup : Component
    {
        LOD[] m_LODs = new LOD[0];
        public bool enabled { get; set; } = true;
        public float size { get; set; } = 1f;
        public void SetLODs(LOD[] lods) => m_LODs = (LOD[])(lods ?? new LOD[0]).Clone();
        /// <summary>
        /// Does nothing in this stub, so size keeps its value, whereas Unity recomputes the group's
        /// size from its renderers.
        /// </summary>
        public void RecalculateBounds() { }
    }

    public sealed class ParticleSystem : Component
    {
        bool m_Playing;
        public bool isPlaying => m_Playing;
        public bool isPaused => false;
        public float time { get; set; }
        public void Play() => Play(true);
        /// <summary>
        /// withChildren is ignored here, so child systems are not started, and time never advances
        /// while playing.
        /// </summary>
        public void Play(bool withChildren) { m_Playing = true; }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { m_Playing = false; }
        /// <summary>
        /// This only clears the playing flag, and isPaused stays false; in Unity, a paused system
        /// reports isPaused as true.
        /// </summary>
        public void Pause() { m_Playing = false; }
        public void Clear() { }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawRay(Ray r) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireMesh(Mesh mesh) { }
        public static void DrawWireMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale) { }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            // Copies only normal, alignment, fontSize and font, and hover and active start blank;
            // Unity's copy constructor copies the whole style.
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
            alignment = other.alignment; fontSize = other.fontSize; font = other.font;
        }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public Font font { get; set; }
        public static GUIStyle none => new GUIStyle();
    }

    public class GUIContent
    {
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
        public string text { get; set; } = string.Empty;
        public Texture image { get; set; }
        public string tooltip { get; set; } = string.Empty;
    }

    public class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
        public GUIStyle box { get; set; } = new GUIStyle();
        public Font font { get; set; }
    }

    /// <summary>Immediate-mode GUI: draws nothing; buttons report not pressed.</summary>
    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static GUISkin skin { get; set; }
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, GUIContent content) { }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { }
        public static void Label(Rect position, Texture image) { }
        public static void Box(Rect position, string text) { }
        public static void Box(Rect position, string text, GUIStyle style) { }
        public static bool Button(Rect position, string text) => false;
        public static bool Button(Rect position, string text, GUIStyle style) => false;
        /// <summary>
        /// Returns the value unchanged because no click ever happens; in Unity, a clicked toggle
        /// returns the flipped value.
        /// </summary>
        public static bool Toggle(Rect position, bool value, string text) => value;
    }

    public static class QualitySettings
    {
        static int s_Level = 2;
        public static string[] names { get; set; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static ColorSpace activeColorSpace { get; set; } = ColorSpace.Linear;
        public static int antiAliasing { get; set; }
        public static int GetQualityLevel() => s_Level;
        public static void SetQualityLevel(int index) => SetQualityLevel(index, true);
        /// <summary>
        /// applyExpensiveChanges is ignored in this stub.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { if (index >= 0 && index < names.Length) s_Level = index; }
    }

    /// <summary>Device facts: the machine's processor count and name; a GPU of no particular make that supports the uncompressed formats.</summary>
    public static class SystemInfo
    {
        public static string deviceName { get; set; } = Environment.MachineName;
        public static int processorCount => Environment.ProcessorCount;
        public static int processorFrequency { get; set; } = 2400;
        public static string processorType { get; set; } = System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
        public static int graphicsMemorySize { get; set; } = 2048;
        public static string graphicsDeviceName { get; set; } = "Stand-in GPU";
        public static GraphicsDeviceType graphicsDeviceType { get; set; } = GraphicsDeviceType.OpenGLCore;
        public static int maxTextureSize { get; set; } = 16384;
        public static CopyTextureSupport copyTextureSupport { get; set; } = CopyTextureSupport.Basic | CopyTextureSupport.Copy3D | CopyTextureSupport.DifferentTypes | CopyTextureSupport.TextureToRT | CopyTextureSupport.RTToTexture;

        /// <summary>Uncompressed formats, DXT and BC: yes; mobile formats (PVRTC, ETC, ASTC): no — as a desktop GPU.</summary>
        public static bool SupportsTextureFormat(TextureFormat format)
        {
            string n = format.ToString();
            return !(n.StartsWith("PVRTC") || n.StartsWith("ETC") || n.StartsWith("EAC") || n.StartsWith("ASTC"));
        }

        /// <summary>
        /// Always true here, whereas Unity answers from the graphics device.
        /// </summary>
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
    }

    /// <summary>Seedable random numbers (System.Random under the hood); same seed, same sequence.</summary>
    public static class Random
    {
        /// <summary>
        /// Built on System.Random, so a given seed gives a different sequence from Unity's
        /// generator.
        /// </summary>
        static System.Random s_Random = new System.Random(0);
        static readonly object s_Lock = new object();
        static int s_Seed;

        public struct State { internal int seed; internal int draws; }
        static int s_Draws;

        public static void InitState(int seed) { lock (s_Lock) { s_Seed = seed; s_Random = new System.Random(seed); s_Draws = 0; } }

        [Obsolete] public static int seed { get => s_Seed; set => InitState(value); }

        public static State state
        {
            get { lock (s_Lock) return new State { seed = s_Seed, draws = s_Draws }; }
            // Unlike Unity's opaque state, this holds a seed and a draw count. Assigning it
            // reseeds and discards that many values, so with draws 3 the next value is the fourth
            // one after the seed.
            set { lock (s_Lock) { s_Seed = value.seed; s_Random = new System.Random(value.seed); for (int i = 0; i < value.draws; i++) s_Random.NextDouble(); s_Draws = value.draws; } }
        }

        static double Next() { lock (s_Lock) { s_Draws++; return s_Random.NextDouble(); } }

        /// <summary>Float in [min, max] (max inclusive, like Unity).</summary>
        public static float Range(float min, float max)
        {
            float t = (float)Next();
            return min + (max - min) * t;
        }

        /// <summary>Int in [min, max) (max exclusive; min when max &lt;= min, like Unity).</summary>
        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            return min + (int)Math.Floor(Next() * ((long)max - min));
        }

        public static float value => (float)Next();
        public static Quaternion rotation => Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f));
    }
}
