// Stand-in for the Unity engine's Instantiate (UnityEngine.Object.Instantiate); not Unity's code.
// Clones a GameObject tree with its components; copies serialized fields (public or [SerializeField],
// not [NonSerialized]; every field of stand-in engine types) and remaps references into the cloned tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.StandIn
{
    internal static class Cloner
    {
        static readonly FieldInfo s_IdField = typeof(Object).GetField("m_InstanceID", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;

        internal static void AssignNewId(Object o)
        {
            s_IdField.SetValue(o, Object.NextInstanceId());
            o.m_Destroyed = false;
        }

        internal static Object Clone(Object original, Transform parent, bool worldSpace, bool setPose, Vector3 position, Quaternion rotation)
        {
            if ((object)original == null || original.m_Destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = original.CloneAsset();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            bool wasLoading = Engine.LoadingScene;
            var root = CreateTree(srcGo, map);
            root.name = srcGo.name + "(Clone)";
            foreach (var kv in map)
                if (kv.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)kv.Value, map);

            var rt = root.transform;
            SetActiveSilently(root, false);
            if (parent != null)
            {
                if (setPose) rt.SetParent(parent, false);
                else rt.SetParent(parent, worldSpace);
            }
            if (setPose) { rt.position = position; rt.rotation = rotation; }
            SetActiveSilently(root, srcGo.activeSelf);

            // lifecycle: attach components in tree order (Awake/OnEnable for active ones)
            foreach (var go in GameObject.Walk(root, true))
                foreach (var c in go.m_Components.ToArray())
                    if (!(c is Transform)) c.OnAttached();

            return map.TryGetValue(original, out var result) ? result : root;
        }

        static GameObject CreateTree(GameObject src, Dictionary<Object, Object> map)
        {
            var dst = new GameObject(src.name);
            if (src.transform is RectTransform) dst.ReplaceTransform(new RectTransform());
            dst.transform.CopyTransformStateFrom(src.transform);
            dst.layer = src.layer;
            dst.tag = src.tag;
            dst.hideFlags = src.hideFlags;
            // inactive until the whole tree is built; activeSelf set without callbacks
            SetActiveSilently(dst, src.activeSelf);
            map[src] = dst;
            map[src.transform] = dst.transform;
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var nc = Engine.CreateComponent(c.GetType());
                nc.m_GameObject = dst;
                dst.m_Components.Add(nc);
                map[c] = nc;
            }
            foreach (var ch in src.transform.m_Children)
            {
                if (ch.m_Destroyed) continue;
                var cc = CreateTree(ch.m_GameObject, map);
                cc.transform.m_Parent = dst.transform;
                dst.transform.m_Children.Add(cc.transform);
            }
            return dst;
        }

        static readonly FieldInfo s_ActiveField = typeof(GameObject).GetField("m_ActiveSelf", BindingFlags.Instance | BindingFlags.NonPublic);
        static void SetActiveSilently(GameObject go, bool value) => s_ActiveField.SetValue(go, value);

        static bool StopAt(Type t) => t == null || t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object) || t == typeof(object);

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            for (var t = src.GetType(); !StopAt(t); t = t.BaseType)
            {
                bool engineType = t.Assembly == s_EngineAssembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f, engineType)) continue;
                    object v = f.GetValue(src);
                    if (!TryCloneValue(v, map, engineType, 0, out var nv)) continue;
                    f.SetValue(dst, nv);
                }
            }
            if (src is Behaviour sb && dst is Behaviour db)
            {
                typeof(Behaviour).GetField("m_Enabled", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(db, sb.enabled);
            }
            dst.hideFlags = src.hideFlags;
        }

        static bool IsSerialized(FieldInfo f, bool engineType)
        {
            if (f.IsStatic || f.IsLiteral || f.IsNotSerialized) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            if (engineType) return true;
            if (f.IsInitOnly) return false;
            // A [SerializeReference] field goes through the same deep copy as any other serialized
            // field, so two such fields that share one object get separate copies in the clone.
            // Unity keeps that sharing for managed references.
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true);
        }

        /// <summary>Clone of a field value; false when the field is not copied (Unity would not serialize it).</summary>
        static bool TryCloneValue(object v, Dictionary<Object, Object> map, bool engineType, int depth, out object result)
        {
            result = v;
            // A null value stays null here. Unity's serializer gives a null [SerializeField] field
            // of a plain serializable class a new default instance when it clones the object.
            if (v == null) return true;
            if (v is Object o) { result = map.TryGetValue(o, out var m) ? m : o; return true; }
            var t = v.GetType();
            // Any struct is copied whole, including its private non-serialized fields, whether or
            // not it is marked [Serializable]. Unity copies only the serialized fields of a
            // [Serializable] struct and leaves fields it does not serialize at their defaults in
            // the clone.
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return true;
            if (v is Delegate) { result = null; return false; }
            if (depth > 7) return engineType;
            if (v is Array arr)
            {
                var na = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++)
                    if (TryCloneValue(arr.GetValue(i), map, true, depth + 1, out var e)) na.SetValue(e, i);
                result = na;
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)v)
                    if (TryCloneValue(item, map, true, depth + 1, out var e)) nl.Add(e);
                result = nl;
                return true;
            }
            if (v is IDictionary dict && engineType && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry de in dict)
                    if (TryCloneValue(de.Value, map, true, depth + 1, out var dv)) nd[de.Key] = dv;
                result = nd;
                return true;
            }
            if (t.IsSerializable && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                && !(v is IDictionary))
            {
                object copy = Activator.CreateInstance(t, true);
                for (var ct = t; ct != null && ct != typeof(object); ct = ct.BaseType)
                {
                    bool eng = ct.Assembly == s_EngineAssembly;
                    foreach (var f in ct.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!IsSerialized(f, eng)) continue;
                        if (TryCloneValue(f.GetValue(v), map, eng, depth + 1, out var fv)) f.SetValue(copy, fv);
                    }
                }
                result = copy;
                return true;
            }
            // not serializable by Unity's rules: engine state is shared, project state keeps its initial value
            return engineType;
        }
    }
}
