using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Nodes;
using UnityEngine;

namespace Bradaza.Utils
{
    /// <summary>
    /// Small helpers shared by the core: ids, name scrubbing, hashes and scene-graph lookups.
    /// </summary>
    public static class BradazaUtils
    {
        /// <summary>
        /// A new random guid in the usual 36-character form, through Utils.GUID.
        /// </summary>
        public static string GenerateGuid()
        {
            return new GUID().ToString();
        }

        /// <summary>
        /// The id of one item instance in a scene; a fresh guid, so two instances of the same
        /// asset never share one.
        /// </summary>
        public static string GenerateBradazaInstanceId()
        {
            return GenerateGuid();
        }

        /// <summary>
        /// Cleans a name or id for use as a key: Unity's "(Clone)" suffixes are removed and the
        /// result is trimmed, so "hip (Clone)" and "hip" give the same key. Null stays null.
        /// </summary>
        public static string Scrub(string s)
        {
            if (s == null)
                return null;

            return s.Replace("(Clone)", "").Trim();
        }

        /// <summary>
        /// The 32-character lowercase hex MD5 of the UTF-8 bytes (GUIDHelper.MD5).
        /// </summary>
        public static string MD5(string s)
        {
            return GUIDHelper.MD5(s);
        }

        /// <summary>
        /// Number of triangles over all submeshes; 0 for a missing mesh.
        /// </summary>
        public static int GetPolyCount(Mesh mesh)
        {
            if (mesh == null)
                return 0;

            int[] triangles = mesh.triangles;
            return triangles == null ? 0 : triangles.Length / 3;
        }

        /// <summary>
        /// The distinct skeleton roots used by the skinned meshes under go (inactive ones
        /// included), in the order they are first met.
        /// </summary>
        public static List<GameObject> FindAllRootBoneGOs(GameObject go)
        {
            var roots = new List<GameObject>();
            if (go == null)
                return roots;

            foreach (SkinnedMeshRenderer smr in go.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                if (smr.rootBone == null)
                    continue;

                GameObject root = GetRoot(smr.rootBone.gameObject);
                if (root != null && !roots.Contains(root))
                    roots.Add(root);
            }

            return roots;
        }

        /// <summary>
        /// The top bone of the skeleton that holds bone: walks up the parents until the next one
        /// is not a bone, that is, it renders something itself or holds a rendering object as a
        /// direct child (the figure object beside its meshes), or there is no parent.
        /// </summary>
        public static GameObject GetRoot(GameObject bone)
        {
            if (bone == null)
                return null;

            Transform current = bone.transform;
            while (current.parent != null && !HoldsRenderers(current.parent))
            {
                current = current.parent;
            }

            return current.gameObject;
        }

        private static bool HoldsRenderers(Transform t)
        {
            if (t.GetComponent<Renderer>() != null || t.GetComponent<MeshFilter>() != null)
                return true;

            for (int i = 0; i < t.childCount; i++)
            {
                if (t.GetChild(i).GetComponent<Renderer>() != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The names from the scene root down to go, joined with '/', e.g. "Figure/hip/abdomen".
        /// </summary>
        public static string GetObjectPath(GameObject go)
        {
            if (go == null)
                return "";

            string path = go.name;
            Transform parent = go.transform.parent;
            while (parent != null)
            {
                path = parent.name + "/" + path;
                parent = parent.parent;
            }

            return path;
        }

        /// <summary>
        /// The JSON text kept in a PrimitiveBone's Meta: {"mecanimMapping":"Hips"}, or {} when the
        /// bone has no Mecanim slot.
        /// </summary>
        public static string BoneStringToMeta(string mecanimMapping)
        {
            var meta = new JsonObject();
            if (!string.IsNullOrEmpty(mecanimMapping))
                meta["mecanimMapping"] = mecanimMapping;

            return meta.ToJsonString();
        }

        /// <summary>
        /// The JSON text kept in a PrimitiveSchematic's Meta, with the two keys the figure loader
        /// reads back (FigureItem: "cullingLOD" and "cullingThreshhold").
        /// </summary>
        public static string LODSettingsToMeta(bool cullingLOD, float threshold)
        {
            return "{\"cullingLOD\":" + (cullingLOD ? "true" : "false")
                + ",\"cullingThreshhold\":" + threshold.ToString("R", CultureInfo.InvariantCulture) + "}";
        }
    }
}
