/*
 * Splits a skinned mesh's submeshes into new material slots using per-material color maps, and
 * sends protobuf PrimitiveMesh messages through native mesh routines.
 * RestructureMeshFromMaterialMaps reads the first SkinnedMeshRenderer's shared mesh. It gives each
 * distinct map color, or each node without a map, its own slot, and assigns every triangle to a
 * slot by sampling the map at the triangle's UV center. It then rebuilds the submeshes and clones
 * the materials. GetHash passes the serialized message to the native Wrapper, and the pack, unpack
 * and prepare helpers also parse the returned buffer back into a PrimitiveMesh, throwing on any
 * failure.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Google.Protobuf;
using Google.Protobuf.Collections;
using System.Runtime.InteropServices;
using Bradaza.Core;

using WelsaDex.Primitives;

namespace Bradaza.Asset
{
    /// <summary>
    /// Holds no state; every member is static.
    /// </summary>
    class MeshUtilities
    {
        /// <summary>
        /// Input for one original material: distinct pixel colors in map each become a new slot,
        /// while a newSlot of zero or more sends every triangle of that material to that one slot,
        /// and -1 means no slot is set.
        /// </summary>
        public class MaterialIdNode
        {
            public Texture2D map = null;
            public int newSlot = -1;
        }

        /// <summary>
        /// The keys of nodes are original submesh indices and are also used to index
        /// sharedMaterials when cloning, so each key must be valid in both. The shared mesh is
        /// edited in place, so every renderer using it sees the change.
        /// </summary>
        public static void RestructureMeshFromMaterialMaps(GameObject go, Dictionary<int, MaterialIdNode> nodes)
        {
            SkinnedMeshRenderer skr = go.GetComponentInChildren<SkinnedMeshRenderer>();
            Mesh mesh = skr.sharedMesh;

            int[] triangles = mesh.triangles;
            Vector3[] vertices = mesh.vertices;
            Vector2[] uv = mesh.uv;
            Material[] materials = skr.sharedMaterials;

            // make map for all indices to triangles 
            Dictionary<int, int> indicesToTriangles = new Dictionary<int, int>();
            Dictionary<int, int> trianglesToIndices = new Dictionary<int, int>();
            for (int i = 0; i < triangles.Length; ++i)
            {
                indicesToTriangles[i] = triangles[i];
                trianglesToIndices[triangles[i]] = i;
            }

            // make map from subemesh index
            Dictionary<int, int> triangleSubmeshMap = new Dictionary<int, int>();
            // This counts index positions rather than triangles, so the keys match the position i
            // used later when triangles are walked in steps of three. Example: submesh 0 with 6
            // indices and submesh 1 with 3 indices map positions 0–5 to 0 and positions 6–8 to 1.
            int globalTriId = 0;
            for (int i = 0; i < mesh.subMeshCount; ++i)
            {
                int[] subtris = mesh.GetTriangles(i);
                for (int x = 0; x < subtris.Length; ++x)
                {
                    triangleSubmeshMap[globalTriId + x] = i;
                }
                globalTriId += subtris.Length;
            }

            // stuff to hold all the materials
            Dictionary<int, int> materialIds = new Dictionary<int, int>();
            // This is the next free slot number, so after the node loop it equals the number of
            // slots handed out. It sizes the per-slot triangle lists, the new materials array and
            // the submesh count.
            int maxMaterialId = 0;

            // decide how materials get packed
            Dictionary<Color, int> materialSlotMap = new Dictionary<Color, int>();

            for (int i = 0; i < mesh.subMeshCount; ++i)
            {
            }

            // generate list of all materials, and a id to map to that material
            foreach (var kvp in nodes)
            {
                Texture2D texture = kvp.Value.map;
                int id = kvp.Key;
                if (kvp.Value.newSlot >= 0)
                {
                    materialIds[kvp.Value.newSlot] = id;
                    materialSlotMap[Color.magenta] = kvp.Value.newSlot;
                }
                else if (texture != null)
                {
                    Debug.Log("Texture: " + texture.name);
                    // Every pixel is scanned so that any color a triangle samples later already
                    // has a slot. A color seen before, even in another node's map, keeps its first
                    // slot.
                    for (int y = 0; y < texture.height; ++y)
                    {
                        for (int x = 0; x < texture.width; ++x)
                        {
                            Color col = texture.GetPixel(x, y);
                            if (materialSlotMap.ContainsKey(col))
                                continue;

                            int msid = maxMaterialId++;
                            materialSlotMap[col] = msid;
                            Debug.Log("Color: " + col + " : " + x + "," + y);

                            materialIds[msid] = id;
                        }
                    }
                }
                else
                {
                    materialSlotMap[Color.magenta] = maxMaterialId++;
                    materialIds[maxMaterialId - 1] = id;
                    // The slot is stored on the node so that the triangle pass routes this
                    // material's triangles straight to it without sampling.
                    nodes[kvp.Key].newSlot = maxMaterialId - 1;
                }
            }

            foreach (var kvp in materialIds)
            {
                Debug.Log("New Slot: " + kvp.Key + " => " + kvp.Value);
            }

            // make materials based on count
            Dictionary<int, List<int>> slotTriangles = new Dictionary<int, List<int>>();
            for (int i = 0; i < maxMaterialId; ++i)
            {
                slotTriangles[i] = new List<int>();
            }

            // Each triangle goes whole to one slot, chosen either by its node's fixed slot or by
            // the map color under its UV center.
            for (int i = 0; i < triangles.Length; i += 3) // 3 indices per triangle
            {
                int submesh = triangleSubmeshMap[i];
                Texture2D tex = null;
                int newSlot = -1;
                Color col1 = Color.magenta;

                MaterialIdNode node = null;
                if (nodes.TryGetValue(submesh, out node))
                {
                    tex = node.map;
                }

                if (node.newSlot >= 0)
                {
                    newSlot = node.newSlot;
                }
                else if (tex != null)
                {
                    // get center of triangle
                    Vector2 center = Vector2.zero;
                    for (int j = 0; j < 3; ++j)
                    {
                        Vector2 tcoord = uv[triangles[i + j]];
                        center += tcoord;
                    }
                    // Example: UVs (0.1,0.2), (0.4,0.2) and (0.1,0.5) average to (0.2,0.3).
                    center /= 3f;

                    // Repeat wraps tiled UVs into [0,1), so 1.25 becomes 0.25. With a 64×64 map,
                    // the center (0.2,0.3) samples pixel (12,19).
                    int tx = (int)(Mathf.Repeat(center.x, 1.0f) * tex.width);
                    int ty = (int)(Mathf.Repeat(center.y, 1.0f) * tex.height);
                    col1 = tex.GetPixel(tx, ty);
                    // The lookup relies on an exact color match, which holds because the same
                    // texture's pixels were all registered above.
                    newSlot = materialSlotMap[col1];
                }

                slotTriangles[newSlot].Add(triangles[i]);
                slotTriangles[newSlot].Add(triangles[i + 1]);
                slotTriangles[newSlot].Add(triangles[i + 2]);
            }

            // The old indices are cleared, the submesh count is reset to one submesh per slot, and
            // each slot's index list is then written as its own submesh.
            mesh.triangles = null;
            Material[] newmats = new Material[maxMaterialId];
            mesh.subMeshCount = maxMaterialId;

            foreach (var kvp in slotTriangles)
            {
                int slot = kvp.Key;
                int id = materialIds[slot];

                Debug.Log("Key: " + slot);
                mesh.SetTriangles(kvp.Value, slot);
                Debug.Log("New Slot: " + slot + " => " + id + " mats: " + materials.Length);
                // Each slot gets its own copy of the original material at index id, so slots that
                // share a source can later be changed separately.
                newmats[slot] = new Material(materials[id]);

                // Slots beyond the original material count are named after their source and slot,
                // for example "Slot-1-2".
                if (slot >= materials.Length)
                {
                    newmats[slot].name = "Slot-" + id + "-" + slot;
                }
            }

            skr.sharedMaterials = newmats;
        }

        /// <summary>
        /// The message is serialized and handed with the flags to the native hash, whose result is
        /// returned as is.
        /// </summary>
        public static uint GetHash(PrimitiveMesh pm, bool hashVerts = true, bool hashNorms = true, bool hashUVs = true, bool hashTangents = true, bool hashColors = true)
        {
            ByteString bytes = pm.ToByteString();
            byte[] data = bytes.ToByteArray();
            uint len = (uint)bytes.Length;
            uint res = Core.Wrapper.bradaza_mesh_hash(data, len, hashVerts, hashNorms, hashUVs, hashTangents, hashColors);
            return res;
        }

        public static PrimitiveMesh PackMesh(PrimitiveMesh pmSrc)
        {
            // This starts as a zero pointer and is overwritten by the native call's out parameter.
            IntPtr buf = new IntPtr();

            var buffer = pmSrc.ToByteArray();
            var len = buffer.Length;

            // The native routine takes unmanaged memory, so the serialized message is copied into
            // an HGlobal block of exactly its length.
            var pnt = Marshal.AllocHGlobal(len);
            Marshal.Copy(buffer, 0, pnt, len);

            var res = Wrapper.bradaza_mesh_pack(pnt, (uint)len, out buf);
            // The input block is freed right after the call and before the result is checked, so
            // the error path does not leave it allocated. Any nonzero result is treated as
            // failure.
            Marshal.FreeHGlobal(pnt);
            if (res != 0)
            {
                Debug.LogError("Failed to pack mesh, error: " + res);
                throw new Exception("Invalid mesh pack");
            }

            // The native output is read through Handle. An empty result is rejected before
            // parsing.
            Handle handle = new Handle(buf);
            byte[] outbuf = handle.GetBytes();
            if (outbuf.Length <= 0)
            {
                Debug.LogError("Invalid destination length");
                throw new Exception("Invalid mesh pack");
            }

            // The bytes are parsed as a PrimitiveMeshContainer, and only its MeshData is returned.
            PrimitiveMeshContainer pmContainer = new PrimitiveMeshContainer();
            if (!pmContainer.ReadFromBytes(outbuf))
            {
                Debug.LogError("Failed to read and parse mesh");
                throw new Exception("Invalid mesh pack");
            }

            return pmContainer.MeshData;
        }
        
        /// <summary>
        /// This follows the same serialize, copy, call, free, check and parse sequence as PackMesh,
        /// but calls the native unpack routine; its log text is the same as the pack path.
        /// </summary>
        public static PrimitiveMesh UnpackMesh(PrimitiveMesh pmSrc)
        {
            IntPtr buf = new IntPtr();

            var buffer = pmSrc.ToByteArray();
            var len = buffer.Length;

            var pnt = Marshal.AllocHGlobal(len);
            Marshal.Copy(buffer, 0, pnt, len);

            var res = Wrapper.bradaza_mesh_unpack(pnt, (uint)len, out buf);
            Marshal.FreeHGlobal(pnt);
            if (res != 0)
            {
                Debug.LogError("Failed to pack mesh, error: " + res);
                throw new Exception("Invalid mesh pack");
            }

            Handle handle = new Handle(buf);
            byte[] outbuf = handle.GetBytes();
            if (outbuf.Length <= 0)
            {
                Debug.LogError("Invalid destination length");
                throw new Exception("Invalid mesh pack");
            }

            PrimitiveMeshContainer pmContainer = new PrimitiveMeshContainer();
            if (!pmContainer.ReadFromBytes(outbuf))
            {
                Debug.LogError("Failed to read and parse mesh");
                throw new Exception("Invalid mesh pack");
            }

            return pmContainer.MeshData;
        }
        
        /// <summary>
        /// This follows the same sequence as PackMesh, but calls the native prepare routine and
        /// shares its error messages.
        /// </summary>
        public static PrimitiveMesh PrepareMesh(PrimitiveMesh pmSrc)
        {
            IntPtr buf = new IntPtr();

            var buffer = pmSrc.ToByteArray();
            var len = buffer.Length;

            var pnt = Marshal.AllocHGlobal(len);
            Marshal.Copy(buffer, 0, pnt, len);

            var res = Wrapper.bradaza_mesh_prepare(pnt, (uint)len, out buf);
            Marshal.FreeHGlobal(pnt);
            if (res != 0)
            {
                Debug.LogError("Failed to pack mesh, error: " + res);
                throw new Exception("Invalid mesh pack");
            }

            Handle handle = new Handle(buf);
            byte[] outbuf = handle.GetBytes();
            if (outbuf.Length <= 0)
            {
                Debug.LogError("Invalid destination length");
                throw new Exception("Invalid mesh pack");
            }

            PrimitiveMeshContainer pmContainer = new PrimitiveMeshContainer();
            if (!pmContainer.ReadFromBytes(outbuf))
            {
                Debug.LogError("Failed to read and parse mesh");
                throw new Exception("Invalid mesh pack");
            }

            return pmContainer.MeshData;
        }
    }
}
