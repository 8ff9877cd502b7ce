// Stand-in for the Unity engine API (UnityEngine.Resources); not Unity's code.
// Assets come from the folder Engine.DataRoot/Resources: Load(path) finds a file whose path without extension is
// `path` and returns an object of the type asked for: TextAsset = the file's bytes; Texture2D/Sprite = the decoded
// image (a blank 4x4 white placeholder when the file is not an image); GameObject = a blank placeholder prefab
// (a GameObject named after the file, kept out of the scene); any other type = a blank instance named after the file.
// No file -> null, as Unity answers for a missing asset. Loaded assets are cached per path and type.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class Resources
    {
        static readonly Dictionary<(string, Type), Object> s_Cache = new Dictionary<(string, Type), Object>();
        static readonly string[] s_ImageExt = { ".png", ".jpg", ".jpeg", ".tga", ".bmp", ".psd", ".gif" };

        static string Root => Path.Combine(Engine.DataRoot, "Resources");

        static string FindFile(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string rel = path.Replace('\\', '/').TrimStart('/');
            string dir = Path.GetDirectoryName(Path.Combine(Root, rel));
            string name = Path.GetFileName(rel);
            if (dir == null || !Directory.Exists(dir)) return null;
            foreach (var f in Directory.GetFiles(dir))
                if (Path.GetFileNameWithoutExtension(f) == name && !f.EndsWith(".meta")) return f;
            foreach (var f in Directory.GetFiles(dir))
                if (Path.GetFileName(f) == name) return f;
            return null;
        }

        static bool IsImage(string file) => Array.IndexOf(s_ImageExt, Path.GetExtension(file).ToLowerInvariant()) >= 0;

        static Type DefaultType(string file)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (IsImage(file)) return typeof(Texture2D);
            if (ext == ".prefab") return typeof(GameObject);
            if (ext == ".mat") return typeof(Material);
            if (ext == ".shader") return typeof(Shader);
            if (ext == ".ttf" || ext == ".otf") return typeof(Font);
            if (ext == ".controller") return typeof(RuntimeAnimatorController);
            return typeof(TextAsset);
        }

        static Object Create(string file, Type type)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            if (type == typeof(Object)) type = DefaultType(file);
            // In this stub any file, images and prefabs included, loads as a TextAsset of its raw
            // bytes when one is asked for. Unity gives a TextAsset only for files it imported as
            // text or binary assets.
            if (type == typeof(TextAsset)) return new TextAsset(File.ReadAllBytes(file)) { name = name };
            if (type == typeof(Texture2D) || type == typeof(Texture))
            {
                var t = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = name };
                if (IsImage(file)) t.LoadImage(File.ReadAllBytes(file));
                return t;
            }
            if (type == typeof(Sprite))
            {
                var t = (Texture2D)Create(file, typeof(Texture2D));
                var s = Sprite.Create(t, new Rect(0f, 0f, t.width, t.height), new Vector2(0.5f, 0.5f), 100f);
                s.name = name;
                return s;
            }
            if (type == typeof(GameObject))
            {
                var go = new GameObject(name);
                Engine.UnregisterGameObject(go); // a prefab asset is not part of the scene
                go.m_IsAsset = true;
                return go;
            }
            if (type == typeof(Shader)) return Shader.Find(name);
            if (type == typeof(Material)) return new Material(Shader.Find("Standard")) { name = name };
            if (type == typeof(Font)) return new Font(name);
            if (typeof(Component).IsAssignableFrom(type))
            {
                var go = (GameObject)Create(file, typeof(GameObject));
                return go.AddComponent(type);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                var so = ScriptableObject.CreateInstance(type);
                so.name = name;
                return so;
            }
            if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract)
            {
                try
                {
                    var o = (Object)Activator.CreateInstance(type, true);
                    o.name = name;
                    return o;
                }
                catch (MissingMethodException) { return null; }
            }
            return null;
        }

        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (systemTypeInstance == null) throw new ArgumentNullException(nameof(systemTypeInstance));
            string file = FindFile(path);
            if (file == null) return null;
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue((file, systemTypeInstance), out var cached) && cached) return cached;
                var o = Create(file, systemTypeInstance);
                if (o != null && !systemTypeInstance.IsInstanceOfType(o)) return null;
                s_Cache[(file, systemTypeInstance)] = o;
                return o;
            }
        }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var result = new List<Object>();
            string dir = Path.Combine(Root, (path ?? string.Empty).Replace('\\', '/').TrimStart('/'));
            if (!Directory.Exists(dir))
            {
                var single = Load(path, systemTypeInstance);
                if (single != null) result.Add(single);
                return result.ToArray();
            }
            var files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (var f in files)
            {
                if (f.EndsWith(".meta")) continue;
                string rel = Path.GetRelativePath(Root, f);
                string p = Path.Combine(Path.GetDirectoryName(rel) ?? string.Empty, Path.GetFileNameWithoutExtension(rel)).Replace('\\', '/');
                var o = Load(p, systemTypeInstance);
                if (o != null && systemTypeInstance.IsInstanceOfType(o)) result.Add(o);
            }
            return result.ToArray();
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var all = LoadAll(path, typeof(T));
            var r = new T[all.Length];
            for (int i = 0; i < all.Length; i++) r[i] = (T)all[i];
            return r;
        }

        /// <summary>
        /// This stub unloads nothing and does not clear the per-path cache; it only returns an
        /// operation that is already done. Unity frees the assets that are no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.SetDone();
            return op;
        }

        internal static void ClearCache() { lock (s_Cache) s_Cache.Clear(); }
    }
}
