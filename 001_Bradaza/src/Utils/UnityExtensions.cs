using System.Collections.Generic;
using UnityEngine;

namespace Bradaza.Utils
{
    /// <summary>
    /// Hierarchy and mesh helpers on engine types that the loader, the hammers and the figure export call.
    /// </summary>
    public static class UnityExtensions
    {
        /// <summary>
        /// The transform's ancestors, nearest first, up to <paramref name="top"/> (included only when asked).
        /// </summary>
        public static List<Transform> GetAllParentsUpTo(this Transform t, Transform top, bool includeTop)
        {
            var result = new List<Transform>();
            for (var p = t.parent; p != null; p = p.parent)
            {
                if (p == top)
                {
                    if (includeTop) result.Add(p);
                    break;
                }
                result.Add(p);
            }
            return result;
        }

        /// <summary>
        /// Down each branch below the object, the first component of type T met (the object's own is not counted).
        /// </summary>
        public static List<T> SearchForFirstChildComponents<T>(this GameObject go) where T : Component
        {
            var result = new List<T>();
            foreach (Transform child in go.transform)
            {
                var c = child.GetComponent<T>();
                if (c != null) result.Add(c);
                else result.AddRange(child.gameObject.SearchForFirstChildComponents<T>());
            }
            return result;
        }

        /// <summary>
        /// One submesh as a mesh of its own; <paramref name="subToVert"/> maps each of its vertices to the source vertex.
        /// </summary>
        public static Mesh GetSubmesh(this Mesh mesh, int submesh, out Dictionary<int, int> subToVert)
        {
            subToVert = new Dictionary<int, int>();
            var vertToSub = new Dictionary<int, int>();
            var tris = mesh.GetTriangles(submesh);
            var newTris = new int[tris.Length];
            for (int i = 0; i < tris.Length; i++)
            {
                if (!vertToSub.TryGetValue(tris[i], out var n))
                {
                    n = vertToSub.Count;
                    vertToSub[tris[i]] = n;
                    subToVert[n] = tris[i];
                }
                newTris[i] = n;
            }
            var verts = mesh.vertices; var normals = mesh.normals; var tangents = mesh.tangents;
            var uv = mesh.uv; var weights = mesh.boneWeights;
            int count = subToVert.Count;
            var v = new Vector3[count]; var nrm = new Vector3[normals.Length > 0 ? count : 0];
            var tan = new Vector4[tangents.Length > 0 ? count : 0]; var uvs = new Vector2[uv.Length > 0 ? count : 0];
            var bw = new BoneWeight[weights.Length > 0 ? count : 0];
            for (int i = 0; i < count; i++)
            {
                int src = subToVert[i];
                v[i] = verts[src];
                if (nrm.Length > 0) nrm[i] = normals[src];
                if (tan.Length > 0) tan[i] = tangents[src];
                if (uvs.Length > 0) uvs[i] = uv[src];
                if (bw.Length > 0) bw[i] = weights[src];
            }
            var result = new Mesh { name = mesh.name + "_" + submesh };
            result.vertices = v; result.normals = nrm; result.tangents = tan; result.uv = uvs;
            result.boneWeights = bw; result.bindposes = mesh.bindposes;
            result.triangles = newTris;
            return result;
        }
    }
}
