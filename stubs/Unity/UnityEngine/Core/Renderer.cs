// Stand-in for the Unity engine API (UnityEngine.Renderer, MeshRenderer, MeshFilter, SkinnedMeshRenderer,
// SpriteRenderer); not Unity's code. No drawing; materials, meshes, bones and blend-shape weights are real state.
// SkinnedMeshRenderer.BakeMesh applies blend shapes and linear-blend skinning.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        bool m_Instanced;
        MaterialPropertyBlock m_Block;

        public bool enabled { get; set; } = true;
        public Matrix4x4 localToWorldMatrix => transform.localToWorldMatrix;
        public Matrix4x4 worldToLocalMatrix => transform.worldToLocalMatrix;

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set { m_Materials = (Material[])(value ?? new Material[0]).Clone(); m_Instanced = false; }
        }

        void Instantiate()
        {
            if (m_Instanced) return;
            for (int i = 0; i < m_Materials.Length; i++)
                if (m_Materials[i] != null && !m_Materials[i].name.EndsWith(" (Instance)"))
                {
                    var inst = new Material(m_Materials[i]);
                    inst.name = m_Materials[i].name + " (Instance)";
                    m_Materials[i] = inst;
                }
            m_Instanced = true;
        }

        public Material material
        {
            get { Instantiate(); return sharedMaterial; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get { Instantiate(); return (Material[])m_Materials.Clone(); }
            set { m_Materials = (Material[])(value ?? new Material[0]).Clone(); }
        }

        public void GetMaterials(List<Material> m) { Instantiate(); m.Clear(); m.AddRange(m_Materials); }

        public void GetPropertyBlock(MaterialPropertyBlock dest) { if (m_Block != null) dest.CopyFrom(m_Block); else dest.Clear(); }
        /// <summary>
        /// The material index is ignored in this stub, so every index reads the one renderer-wide
        /// block. Unity keeps a separate property block for each material slot.
        /// </summary>
        public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex) => GetPropertyBlock(dest);

        /// <summary>Mesh-space bounds of what this renderer draws.</summary>
        internal virtual Bounds LocalBoundsInternal => new Bounds();

        public Bounds bounds
        {
            get
            {
                var lb = LocalBoundsInternal;
                var m = transform.localToWorldMatrix;
                var c = lb.center; var e = lb.extents;
                var b = new Bounds(m.MultiplyPoint3x4(c), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    var p = c + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z);
                    b.Encapsulate(m.MultiplyPoint3x4(p));
                }
                return b;
            }
            // Assigning bounds does nothing in this stub, and the getter always recomputes them
            // from the transform. In Unity an assigned value overrides the computed world bounds.
            set { }
        }
    }

    public class MeshFilter : Component
    {
        Mesh m_Mesh;
        bool m_Instanced;

        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; m_Instanced = false; } }

        /// <summary>Like Unity: the first read makes a per-filter copy of the shared mesh.</summary>
        public Mesh mesh
        {
            get
            {
                if (m_Mesh != null && !m_Instanced)
                {
                    var copy = (Mesh)m_Mesh.CloneAsset();
                    copy.name = m_Mesh.name + " Instance";
                    m_Mesh = copy;
                    m_Instanced = true;
                }
                else if (m_Mesh == null)
                {
                    m_Mesh = new Mesh();
                    m_Instanced = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; m_Instanced = true; }
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds LocalBoundsInternal
        {
            get
            {
                var mf = GetComponent<MeshFilter>();
                return mf != null && mf.sharedMesh != null ? mf.sharedMesh.bounds : new Bounds();
            }
        }
    }

    public enum SkinQuality { Auto = 0, Bone1 = 1, Bone2 = 2, Bone4 = 4 }

    public class SkinnedMeshRenderer : Renderer
    {
        Mesh m_Mesh;
        Transform[] m_Bones = new Transform[0];
        readonly List<float> m_Weights = new List<float>();
        Bounds m_LocalBounds;
        bool m_HasLocalBounds;

        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        public Transform[] bones { get => (Transform[])m_Bones.Clone(); set => m_Bones = (Transform[])(value ?? new Transform[0]).Clone(); }
        public Transform rootBone { get; set; }
        public bool updateWhenOffscreen { get; set; }
        public SkinQuality quality { get; set; }

        public Bounds localBounds
        {
            get => m_HasLocalBounds ? m_LocalBounds : (m_Mesh != null ? m_Mesh.bounds : new Bounds());
            set { m_LocalBounds = value; m_HasLocalBounds = true; }
        }

        internal override Bounds LocalBoundsInternal => localBounds;

        public float GetBlendShapeWeight(int index)
        {
            if (index < 0 || m_Mesh == null || index >= m_Mesh.blendShapeCount) return 0f;
            return index < m_Weights.Count ? m_Weights[index] : 0f;
        }

        public void SetBlendShapeWeight(int index, float value)
        {
            if (m_Mesh == null || index < 0 || index >= m_Mesh.blendShapeCount)
            {
                Debug.LogError("SetBlendShapeWeight: Blend shape index out of range (" + index + ")");
                return;
            }
            while (m_Weights.Count <= index) m_Weights.Add(0f);
            m_Weights[index] = value;
        }

        public void BakeMesh(Mesh mesh) => BakeMesh(mesh, false);

        public void BakeMesh(Mesh mesh, bool useScale)
        {
            if (mesh == null) throw new ArgumentNullException(nameof(mesh));
            var src = m_Mesh;
            if (src == null) { mesh.Clear(); return; }
            int n = src.vertexCount;
            var v = src.vertices;
            var nr = src.normals;
            bool hasN = nr.Length == n;
            var dv = new Vector3[n]; var dn = new Vector3[n];
            bool any = false;
            for (int s = 0; s < src.blendShapeCount; s++)
                any |= src.BlendShapeDelta(s, GetBlendShapeWeight(s), dv, dn);
            if (any)
                for (int i = 0; i < n; i++) { v[i] += dv[i]; if (hasN) nr[i] += dn[i]; }

            var bw = src.boneWeights;
            var bp = src.bindposes;
            Matrix4x4 toLocal = transform != null
                ? Matrix4x4.TRS(transform.position, transform.rotation, useScale ? transform.lossyScale : Vector3.one).inverse
                : Matrix4x4.identity;
            if (bw.Length == n && m_Bones.Length > 0 && bp.Length > 0)
            {
                var skin = new Matrix4x4[m_Bones.Length];
                for (int b = 0; b < skin.Length; b++)
                    skin[b] = m_Bones[b] != null && b < bp.Length ? toLocal * m_Bones[b].localToWorldMatrix * bp[b] : toLocal;
                for (int i = 0; i < n; i++)
                {
                    var w = bw[i];
                    Vector3 p = Vector3.zero, q = Vector3.zero;
                    void Add(int bi, float wt)
                    {
                        if (wt == 0f || bi < 0 || bi >= skin.Length) return;
                        p += skin[bi].MultiplyPoint3x4(v[i]) * wt;
                        if (hasN) q += skin[bi].MultiplyVector(nr[i]) * wt;
                    }
                    Add(w.boneIndex0, w.weight0); Add(w.boneIndex1, w.weight1); Add(w.boneIndex2, w.weight2); Add(w.boneIndex3, w.weight3);
                    float total = w.weight0 + w.weight1 + w.weight2 + w.weight3;
                    if (total > 0f)
                    {
                        v[i] = p;
                        if (hasN) nr[i] = q.normalized;
                    }
                }
            }
            else if (useScale && transform != null)
            {
                var s = transform.lossyScale;
                for (int i = 0; i < n; i++) v[i] = Vector3.Scale(v[i], s);
            }
            mesh.Clear();
            mesh.vertices = v;
            if (hasN) mesh.normals = nr;
            mesh.tangents = src.tangents;
            mesh.colors = src.colors;
            mesh.uv = src.uv; mesh.uv2 = src.uv2; mesh.uv3 = src.uv3; mesh.uv4 = src.uv4;
            mesh.subMeshCount = src.subMeshCount;
            for (int s = 0; s < src.subMeshCount; s++) mesh.SetIndices(src.GetIndices(s), src.GetTopology(s), s, false);
            mesh.RecalculateBounds();
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public Vector2 size { get; set; }
    }

}
