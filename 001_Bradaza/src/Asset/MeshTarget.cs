/*
 * Turns a morphable target between two forms: the primitive record, whose channels come either as
 * dense lists or as sparse index maps with a declared count, and plain Unity vector arrays. The
 * primitive constructor expands each channel into a full array. ToPrimitiveMeshTarget writes the
 * arrays back as dense lists. InjectBlendshape adds the arrays as a single blendshape frame on the
 * Unity mesh behind a MeshItem.
 */
using System;
using System.Linq;
using UnityEngine;
using WelsaDex.Primitives;

namespace Bradaza.Asset
{
    /// <summary>
    /// Wrapper class to create Bradaza compatible mesh targets from morphable component primitives
    /// </summary>
    [Serializable]
    public class MeshTarget
    {
        /// <summary>
        /// Represents a reference to a morphable component id.
        /// </summary>
        public string morphableId;
        /// <summary>
        /// Represents a reference to a target mesh id.
        /// </summary>
        public string meshId;
        /// <summary>
        /// Represents an array of vertex data.
        /// </summary>
        public Vector3[] vertices;
        /// <summary>
        /// Represents an array of normal vertex data.
        /// </summary>
        public Vector3[] normals;
        /// <summary>
        /// Represents an array of tangent vertex data.
        /// </summary>
        public Vector3[] tangents;
        /// <summary>
        /// Default constructor
        /// </summary>
        public MeshTarget()
        {

        }
        /// <summary>
        /// Parameterized Constructor
        /// </summary>
        /// <param name="deltas">An array of vertices, represents deltas for the target mesh the blendshape is currently loaded into</param>
        /// <param name="norms">Normal vector data</param>
        /// <param name="tans">Tangent vector data</param>
        public MeshTarget(Vector3[] deltas, Vector3[] norms, Vector3[] tans)
        {
            vertices = deltas;
            normals = norms;
            tangents = tans;
        }
        /// <summary>
        /// Primitive Constructor
        /// </summary>
        /// <param name="primitiveMeshTarget"></param>
        public MeshTarget(PrimitiveMeshTarget primitiveMeshTarget)
        {
            
            this.meshId = primitiveMeshTarget.MeshId;

            // A channel is read as sparse only when its dense list is empty and its declared count
            // is positive. A non-empty dense list is used even if a sparse map also exists, and
            // with both empty the array is empty.
            bool useSparse_V = (primitiveMeshTarget.Vertices.Count <= 0 && primitiveMeshTarget.VerticesCount > 0);
            bool useSparse_N = (primitiveMeshTarget.Normals.Count <= 0 && primitiveMeshTarget.NormalsCount > 0);
            bool useSparse_T = (primitiveMeshTarget.Tangents.Count <= 0 && primitiveMeshTarget.TangentsCount > 0);

            // In sparse form the length comes from the declared count, so VerticesCount 4 with no
            // dense entries gives four slots; otherwise it is the dense list's length.
            int verticeCount = useSparse_V ? primitiveMeshTarget.VerticesCount : primitiveMeshTarget.Vertices.Count;
            int normalCount = useSparse_N ? primitiveMeshTarget.NormalsCount : primitiveMeshTarget.Normals.Count;
            int tangentCount = useSparse_T ? primitiveMeshTarget.TangentsCount : primitiveMeshTarget.Tangents.Count;

            this.vertices = new Vector3[verticeCount];
            this.normals = new Vector3[normalCount];
            this.tangents = new Vector3[tangentCount];

            PrimitiveVector3 tmp;

            for (int i = 0; i < verticeCount; i++)
            {
                if (!useSparse_V) tmp = primitiveMeshTarget.Vertices[i];
                else
                {
                    // Indices missing from the sparse map keep the zero vector the new array
                    // starts with, so SparseVertices {1: (0,1,0)} with count 4 yields [0, (0,1,0),
                    // 0, 0].
                    if(!primitiveMeshTarget.SparseVertices.TryGetValue(i, out tmp)) continue;
                }
                
                vertices[i].x = tmp.X;
                vertices[i].y = tmp.Y;
                vertices[i].z = tmp.Z;
            }

            for (int i = 0; i < normalCount; i++)
            {
                if (!useSparse_N) tmp = primitiveMeshTarget.Normals[i];
                else
                {
                    // A missing normal is written as zero explicitly, which matches the vertex and
                    // tangent loops that simply skip the slot.
                    if(!primitiveMeshTarget.SparseNormals.TryGetValue(i, out tmp))
                    {
                        this.normals[i].x = 0;
                        this.normals[i].y = 0;
                        this.normals[i].z = 0;
                        continue;
                    }
                }
                
                this.normals[i].x = tmp.X;
                this.normals[i].y = tmp.Y;
                this.normals[i].z = tmp.Z;
            }

            for (int i = 0; i < tangentCount; i++)
            {
                if (!useSparse_T) tmp = primitiveMeshTarget.Tangents[i];
                else
                {
                    if (!primitiveMeshTarget.SparseTangents.TryGetValue(i, out tmp)) continue;
                }
                
                this.tangents[i].x = tmp.X;
                this.tangents[i].y = tmp.Y;
                this.tangents[i].z = tmp.Z;
            }
        }

        /// <summary>
        /// Converts an Bradaza MeshTarget to a Primitive MeshTarget
        /// </summary>
        /// <returns></returns>
        public PrimitiveMeshTarget ToPrimitiveMeshTarget()
        {
            // The output is always dense: every array element is appended to the lists, so a
            // target built from sparse data comes back with its zero entries filled in.
            PrimitiveMeshTarget target = new PrimitiveMeshTarget();

            target.MeshId = this.meshId;

            int verticeCount = this.vertices.Length;
            int normalCount = this.normals.Length;
            int tangentCount = this.tangents.Length;

            for (int i = 0; i < verticeCount; i++)
            {
                PrimitiveVector3 rec = new PrimitiveVector3();
                rec.X = this.vertices[i].x;
                rec.Y = this.vertices[i].y;
                rec.Z = this.vertices[i].z;
                target.Vertices.Add(rec);
            }

            for (int i = 0; i < normalCount; i++)
            {
                PrimitiveVector3 rec = new PrimitiveVector3();
                rec.X = this.normals[i].x;
                rec.Y = this.normals[i].y;
                rec.Z = this.normals[i].z;
                target.Normals.Add(rec);
            }

            for (int i = 0; i < tangentCount; i++)
            {
                PrimitiveVector3 rec = new PrimitiveVector3();
                rec.X = this.tangents[i].x;
                rec.Y = this.tangents[i].y;
                rec.Z = this.tangents[i].z;
                target.Tangents.Add(rec);
            }
            return target;
        }

        /// <summary>
        /// Injects a blendshape into the target MeshItem
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="batch"></param>
        public int InjectBlendshape(MeshItem mesh, string batch = "", bool driveVertices = true, bool driveNormals = true, bool driveTangents = false)
        {
            // The blendshape name is the batch when one is given, else morphableId. Several
            // targets injected under one batch name therefore collide, and the later ones take the
            // early return below.
            string id_to_use = this.morphableId;
            if (batch.Length > 0)
            {
                id_to_use = batch;
            }

            Mesh m = mesh.GetMeshComponent();

            int GetShapeIndex = m.GetBlendShapeIndex(id_to_use);

            // A new shape lands at the current count, so a mesh with 3 shapes gets index 3 once
            // the frame is added. An existing name returns its index and adds nothing.
            if(GetShapeIndex < 0)
            {
                GetShapeIndex = m.blendShapeCount;
            } else
            {
                Debug.LogWarning("Asked to inject a blendshape when the same blendshape already exists");
                return GetShapeIndex;
            }

            // This check runs even when driveVertices is false, so a target with no vertex data is
            // never injected.
            if(this.vertices.Length <= 0)
            {
                Debug.LogError("Vert count for blendshape is 0, it must not be > 0");
                return -1;
            }

            int mVerts = m.vertexCount;

            // Without driven vertices, a zero-delta array sized to the mesh is used instead. It
            // always passes the length check, while normals or tangents can still be driven.
            Vector3[] deltaVertsToAssign = driveVertices? vertices : new Vector3[mVerts];

            if (!driveVertices)
            {
                for(int i=0;i<deltaVertsToAssign.Length;i++)
                {
                    deltaVertsToAssign[i] = new Vector3(0, 0, 0);
                }
            }

            // Driven deltas need one entry per mesh vertex. A mismatch returns -1 before the mesh
            // is touched.
            if (deltaVertsToAssign.Length != mVerts)
            {
                Debug.LogError("Morphable has: " + deltaVertsToAssign.Length + " but mesh has: " + mVerts);
                return -1;
            }

            // A single frame at weight 100 carries the full deltas. Normals and tangents are
            // passed only when driven and non-empty, otherwise null.
            m.AddBlendShapeFrame(id_to_use, 100f, deltaVertsToAssign, driveNormals && normals.Length > 0 ? normals : null, driveTangents && tangents.Length > 0 ? tangents : null);
            return GetShapeIndex;
        }
    }
}
