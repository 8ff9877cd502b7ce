/*
 * Sets up vertex picking and coloring for a mesh in the editor. Start adds a MeshCollider over the
 * MeshFilter's shared mesh and spawns one VertexCollider per vertex under a new root parented
 * beside this object. It then clears every vertex color to black. OnDestroy removes that root, and
 * OnDrawGizmos draws the mesh as a wireframe.
 */
using System;
using UnityEngine;
using Bradaza.Asset;

namespace Bradaza.Core
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(MeshItem))]
    [Obsolete]
    public class DecimationPainter : MonoBehaviour
    {
        public MeshCollider m_collider;
        public Mesh m_target;
        public GameObject m_target_go;

        public float m_radius = 0.0125f;
        public float m_intensity = 0.2f;
        public float m_thickness = 0.005f;
        public bool m_surface_only = false;

        private GameObject m_vertex_root;

        private static Color m_defaultColor = new Color(0.0f, 0.0f, 0.0f);
        public static Color DefaultColor { get { return m_defaultColor; } }

        void Awake()
        {

        }

        // Use this for initialization
        void Start()
        {
            MeshFilter meshFilter = GetComponent<MeshFilter>();
            m_collider = gameObject.AddComponent<MeshCollider>();
            m_target = meshFilter.sharedMesh;
            m_target_go = meshFilter.gameObject;
            m_collider.sharedMesh = m_target;

            m_vertex_root = new GameObject("VertexColliderRoot");
            m_vertex_root.transform.parent = transform.parent;
            for (int i = 0; i < m_target.vertexCount; ++i)
            {
                GameObject vertex_go = new GameObject("VertexCollider");
                VertexCollider vertex_comp = vertex_go.AddComponent<VertexCollider>();
                // Each collider records the index of the vertex it sits on.
                vertex_comp.index = i;
                vertex_comp.transform.parent = m_vertex_root.transform;
                vertex_comp.transform.localPosition = m_target.vertices[i];
            }

            ClearMeshColor();
        }

        public void ClearMeshColor()
        {
            SetMeshColor(m_target, DefaultColor);
        }

        /// <summary>
        /// Replaces the whole color array with one color per vertex. Because m_target is the shared
        /// mesh, the change affects every user of that mesh.
        /// </summary>
        public void SetMeshColor(Mesh mesh, Color color)
        {
            Color[] colors = new Color[mesh.vertexCount];
            for (int i = 0; i < mesh.vertexCount; ++i)
            {
                colors[i] = color;
            }
            mesh.colors = colors;
        }

        void OnDrawGizmos()
        {
            Gizmos.DrawWireMesh(GetComponent<MeshFilter>().sharedMesh);
        }

        void OnDestroy()
        {
            // The class also runs in edit mode, where DestroyImmediate works and Destroy does not.
            DestroyImmediate(m_vertex_root);
        }
    }
}
