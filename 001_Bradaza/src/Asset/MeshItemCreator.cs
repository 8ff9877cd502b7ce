/*
 * Builds a Unity GameObject that renders one mesh from a primitive mesh container, parents it
 * under a given object and registers it with the owning compound or eye item. CreateForUnity first
 * checks the item type and adds either a SkinnedMeshRenderer or a MeshFilter/MeshRenderer pair. It
 * then fills vertex, normal, tangent, UV and triangle arrays, using arrays already on the
 * container and converting from MeshData only where they are null. Skinned meshes get a rig from
 * the item, bind poses, per-vertex bone weights and a root bone. Submeshes receive their triangles
 * and materials through the item's submesh-to-material map, and the MeshItem component is stored
 * on the compound's Meshes or on the eye's left or right slot.
 */
using System;
using System.Linq;
using Google.Protobuf.Collections;
using WelsaDex.Primitives;
using Bradaza.Utils;
using UnityEngine;
using System.Collections.Generic;

namespace Bradaza.Asset
{
    internal class MeshItemCreator : TALSALIODispatcher
    {
        public MeshItemCreator() : base()
        {
        }

        /// <summary>
        /// Preconditions: currentItem must be a strict subclass of CompoundItem (CompoundItem
        /// itself fails IsSubclassOf) or exactly EyeItem. scaleFactor affects only vertices
        /// converted here, not a precomputed vertex array. _side matters only for eye items and
        /// must be left or right, otherwise the method throws at the very end, after the GameObject
        /// has already been created and parented.
        /// </summary>
        public static void CreateForUnity(PrimitiveMeshContainer meshPrim, GameObject parentGO, ItemBase currentItem, float scaleFactor, SIDE _side = SIDE.none)
        {
            // The current item is either a compound or an eye, if its not then we should raise an exception
            bool isCompoundItem = currentItem.GetType().IsSubclassOf(typeof(CompoundItem));
            // Exact type comparison, so a type derived from EyeItem is rejected by the check
            // below.
            bool eyeItem = currentItem.GetType() == typeof(EyeItem);
            if (!isCompoundItem && !eyeItem)
            {
                // Thrown before any GameObject exists, so a rejected item leaves nothing behind in
                // the scene.
                throw new Exception("Something went wrong!!! Trying to attach a mesh to not a Compound Item or Eye Item");
            }



            var mesh = meshPrim.MeshData;

            GameObject meshObject = new GameObject();
            meshObject.name = mesh.Name + "_GameObject";

            var meshItem = meshObject.AddComponent<MeshItem>();
            if (eyeItem)
            {
                meshItem.IsEye = true;
            }

            // Parenting happens before any mesh data is set; the renderer choice below depends
            // only on MeshData.IsSkinned, and later GetComponent calls rely on that same choice.
            meshObject.transform.SetParent(parentGO.transform);

            // Embedded meshes can be skinned (the mesh data could include the skeletal data) in which case we will
            // use a SkinnedMeshRenderer even though the mesh is embedded, which is fine

            if (meshPrim.MeshData.IsSkinned)
                meshObject.AddComponent<SkinnedMeshRenderer>();
            else
            {
                meshObject.AddComponent<MeshFilter>();
                meshObject.AddComponent<MeshRenderer>();
            }
            var unityMesh = new Mesh();
            unityMesh.name = mesh.Name;

            //
            // Convert MCS Primitive mesh data to unity friendly data
            //
            Vector3 unityVector;
            Vector4 unityVectorW;
            PrimitiveVector3 vector3;
            PrimitiveVector4 vector4;
            // Arrays already present on the container win; each block below fills its array from
            // MeshData only when the container's array is null.
            Vector3[] vertexArray = meshPrim.vertices;
            Vector3[] normalArray = meshPrim.normals;
            Vector4[] tangentArray = meshPrim.tangents;
            var uvList = meshPrim.uvList;
            int[] triangleArray = meshPrim.triangles;

            // Vertices
            if (vertexArray == null)
            {
                // Sized from MeshData's vertex count and scaled per axis, e.g. scaleFactor 0.01
                // and X = 150 gives x = 1.5.
                vertexArray = new Vector3[mesh.Vertices.Count];
            
                for (int i = 0; i < vertexArray.Length; i++)
                {
                    unityVector = vertexArray[i];
                    vector3 = mesh.Vertices [i];
                    unityVector.x = scaleFactor * vector3.X;
                    unityVector.y = scaleFactor * vector3.Y;
                    unityVector.z = scaleFactor * vector3.Z;
                    vertexArray[i] = unityVector;
                }
            }

            // Normals
            if (normalArray == null)
            {
                // Sized by the vertex array, which may be the precomputed one, so MeshData must
                // hold at least that many normals when it has any; with none, every normal stays a
                // zero vector.
                normalArray = new Vector3[vertexArray.Length];
                // When the normals are empty they are left as zero vectors, this is baked into newer meshes however
                if (mesh.Normals.Count > 0)
                {
                    for (int i = 0; i < normalArray.Length; i++)
                    {
                        unityVector = normalArray [i];
                        vector3 = mesh.Normals [i];
                        unityVector.x = vector3.X;
                        unityVector.y = vector3.Y;
                        unityVector.z = vector3.Z;
                        normalArray[i] = unityVector;
                    }
                }
                else
                {
                    for (int i = 0; i < normalArray.Length; i++)
                    {
                        normalArray[i] = Vector3.zero;
                    }
                }
            }

            // Tangents
            if (tangentArray == null)
            {
                // Length follows MeshData's tangent count when it has tangents, else the vertex
                // count, so the default tangents line up one per vertex.
                tangentArray = new Vector4[mesh.Tangents.Count > 0 ? mesh.Tangents.Count : vertexArray.Length];
                // When the tangents are empty we fill in default tangents, this is baked into newer meshes however
                if (mesh.Tangents.Count > 0)
                {
                    for (int i = 0; i < tangentArray.Length; i++)
                    {
                        unityVectorW = tangentArray[i];
                        vector4 = mesh.Tangents[i];
                        unityVectorW.x = vector4.X;
                        unityVectorW.y = vector4.Y;
                        unityVectorW.z = vector4.Z;
                        unityVectorW.w = vector4.W;
                        tangentArray[i] = unityVectorW;
                    }
                }
                else
                {
                    //
                    // Resolves the shader issue with metallics
                    //
                    for (int i = 0; i < tangentArray.Length; i++)
                    {
                        unityVectorW = tangentArray[i];
                        // x, y and z stay zero from the fresh array; only w, which Unity reads as
                        // the tangent handedness sign, is set to 1.
                        unityVectorW.w = 1f;
                        tangentArray[i] = unityVectorW;
                    }
                }
            }

            // UVs
            if (uvList == null)
            {
                // At most four UV sets are taken, in the order the Uvs map yields them; any
                // further sets are skipped. Each entry of UvIndices points into UvCordinates,
                // giving one UV per index.
                uvList = new List<Vector2[]>();
                foreach (var uv in mesh.Uvs.Values)
                {
                    if (uvList.Count < 4)
                    {
                        Vector2[] tempUVs = new Vector2[uv.UvIndices.Count];
                        for (int i = 0; i < tempUVs.Length; i++)
                        {
                            try
                            {
                                // A failed lookup is logged and leaves that UV at (0, 0), so one
                                // bad index does not stop the rest of the set.
                                tempUVs [i] [0] = (float)uv.UvCordinates [uv.UvIndices [i]].X;
                                tempUVs [i] [1] = (float)uv.UvCordinates [uv.UvIndices [i]].Y;
                            }
                            catch (Exception)
                            {
                                Utils.ConsoleDebug.Log("Failed to get UV : " + uv.UvIndices [i]);
                            }
                        }
                        uvList.Add(tempUVs);
                    }
                }
            }

            // Triangles
            if (triangleArray == null)
            {
                triangleArray = new int[mesh.Triangles.Count];
                for (int i = 0; i < triangleArray.Length; i++)
                {
                    triangleArray [i] = mesh.Triangles [i];
                }
            }

            //
            // Set the initial data to the unity mesh
            //
            unityMesh.vertices = vertexArray;
            unityMesh.normals = normalArray;
            // Vertices are assigned before triangles because Unity checks triangle indices against
            // the current vertex count; ToArray hands Unity a copy of the array.
            unityMesh.triangles = triangleArray.ToArray();
            unityMesh.tangents = tangentArray;
            // Channels are filled in order uv, uv2, uv3, uv4 for one to four sets; with zero sets
            // no UVs are assigned.
            if (uvList.Count == 1)
                unityMesh.uv = uvList[0];
            if (uvList.Count == 2)
            {
                unityMesh.uv = uvList[0];
                unityMesh.uv2 = uvList[1];
            }
            if (uvList.Count == 3)
            {
                unityMesh.uv = uvList[0];
                unityMesh.uv2 = uvList[1];
                unityMesh.uv3 = uvList[2];
            }
            if (uvList.Count == 4)
            {
                unityMesh.uv = uvList[0];
                unityMesh.uv2 = uvList[1];
                unityMesh.uv3 = uvList[2];
                unityMesh.uv4 = uvList[3];
            }
            // If the mesh is a skinned mesh, we need to setup the data
            if (meshPrim.MeshData.IsSkinned)
            {
                // Compound items look the rig up by the mesh's Rig id; eye items carry their rig
                // directly. If none is found, skinning data is skipped and the mesh is still
                // rendered.
                RigItem activeRigItem = null;
                // Get the appropriate rig for this mesh, it should reside on the compound item, unless this is an eye
                if (currentItem.GetType().IsSubclassOf(typeof(CompoundItem)))
                {
                    var rigId = meshPrim.MeshData.Rig;
                    var activeCompoundItem = currentItem as CompoundItem;
                    if (!activeCompoundItem.Rigs.ContainsKey(rigId))
                        UnityEngine.Debug.LogError("Expected a rig id: " + rigId + " to be in compound item rigs dict but it is not ci: " + activeCompoundItem.BradazaGuid + " " + activeCompoundItem.name);
                    else
                        activeRigItem = activeCompoundItem.Rigs.Get(rigId) as RigItem;
                }
                else if (currentItem.GetType() == typeof(EyeItem))
                    activeRigItem = (currentItem as EyeItem).Rig;
                
                if (activeRigItem != null)
                {
                    //
                    // Bones/bindposes/boneWeights
                    //
                    Transform[] boneTransforms = activeRigItem.GetBoneArrayTransforms();
                    // Each bind pose is the bone's worldToLocalMatrix at call time, so the rig's
                    // pose when this runs becomes the bind pose.
                    Matrix4x4[] skeletonBindPoses = new Matrix4x4[boneTransforms.Length];
                    BoneWeight[] unityBoneWeights = new BoneWeight[vertexArray.Length];
                    BoneWeight unityBoneWeight;
                    PrimitiveBoneWeight primBoneWeightA, primBoneWeightB, primBoneWeightC, primBoneWeightD;

                    // Bone indices are positions in Skeleton.Keys, so that key order must match
                    // the order of GetBoneArrayTransforms for the weights to hit the right bones.
                    var activeRigSkeletonMap = new Dictionary<string, int>();
                    for (int i = 0; i < activeRigItem.Skeleton.Keys.Count; i++)
                    {
                        string bradazaGuid = activeRigItem.Skeleton.Keys[i];
                        activeRigSkeletonMap[bradazaGuid] = i;
                    }


                    for (int i = 0; i < boneTransforms.Length; i++)
                    {
                        skeletonBindPoses[i] = boneTransforms [i].worldToLocalMatrix;
                    }

                    for (int i = 0; i < vertexArray.Length; i++)
                    {
                        // BoneWeights is a flat list with four entries per vertex: vertex 2 reads
                        // entries 8, 9, 10 and 11. It must hold four times the vertex count, and a
                        // BoneId missing from the map throws.
                        primBoneWeightA = mesh.BoneWeights[i * 4];
                        primBoneWeightB = mesh.BoneWeights[i * 4 + 1];
                        primBoneWeightC = mesh.BoneWeights[i * 4 + 2];
                        primBoneWeightD = mesh.BoneWeights[i * 4 + 3];
                        // BoneWeight is a struct, so it is copied out, filled and written back
                        // into the array.
                        unityBoneWeight = unityBoneWeights[i];
                        unityBoneWeight.boneIndex0 = activeRigSkeletonMap[primBoneWeightA.BoneId];
                        unityBoneWeight.boneIndex1 = activeRigSkeletonMap[primBoneWeightB.BoneId];
                        unityBoneWeight.boneIndex2 = activeRigSkeletonMap[primBoneWeightC.BoneId];
                        unityBoneWeight.boneIndex3 = activeRigSkeletonMap[primBoneWeightD.BoneId];

                        unityBoneWeight.weight0 = (float)primBoneWeightA.Weight;
                        unityBoneWeight.weight1 = (float)primBoneWeightB.Weight;
                        unityBoneWeight.weight2 = (float)primBoneWeightC.Weight;
                        unityBoneWeight.weight3 = (float)primBoneWeightD.Weight;
                        unityBoneWeights [i] = unityBoneWeight;
                    }

                    unityMesh.boneWeights = unityBoneWeights;
                    unityMesh.bindposes = skeletonBindPoses;

                    // The SkinnedMeshRenderer exists here because this branch runs only when
                    // IsSkinned was true when the renderer was chosen.
                    meshObject.GetComponent<SkinnedMeshRenderer>().bones = boneTransforms;
                }
            }

            //
            // Get the materials for this mesh
            //
            List<Material> mats = new List<Material>();
            if (mesh.Submeshes.Count > 0)
            {
                // The map's enumeration order fixes each submesh's index i, which is also recorded
                // in SubmeshMap together with the submesh id and name.
                var submeshKvps = mesh.Submeshes.ToArray();
                unityMesh.subMeshCount = submeshKvps.Length;
                for (int i = 0; i < submeshKvps.Length; i++)
                {
                    // SetTriangles gives submesh i its own index list after subMeshCount has been
                    // set to the number of submeshes.
                    unityMesh.SetTriangles(submeshKvps[i].Value.Indices.ToArray(), i);

                    meshItem.SubmeshMap.Add(submeshKvps[i].Value.Id, submeshKvps[i].Value.Name, i);
                    // This is a list of actual unity materials, not an bradaza materials list (One to one mapping)
                    if (currentItem.GetType().IsSubclassOf(typeof(CompoundItem)))
                    {
                        var activeCompoundItem = currentItem as CompoundItem;
                        string matBradazaGuid = null;
                        // A submesh with no map entry, or whose material is missing, adds nothing
                        // to mats, so later materials shift onto earlier submesh slots.
                        if (!activeCompoundItem.SubmeshToMaterialMap.TryGetValue(submeshKvps[i].Key, out matBradazaGuid))
                        {
                            UnityEngine.Debug.LogError("No submesh key: " + submeshKvps[i].Key + " exists in submesh map");
                        }
                        else if (activeCompoundItem.Materials.ContainsKey(matBradazaGuid))
                        {
                            var matItem = activeCompoundItem.Materials.Get(matBradazaGuid) as MaterialItem;
                            mats.Add(matItem.UnityMaterial);
                        }
                    }
                    else if (currentItem.GetType() == typeof(EyeItem))
                    {
                        var activeEyeItem = currentItem as EyeItem;
                        string matBradazaGuid = null;
                        if (!activeEyeItem.SubmeshToMaterialMap.TryGetValue(submeshKvps[i].Key, out matBradazaGuid))
                        {
                            UnityEngine.Debug.LogError("No eye submesh key: " + submeshKvps[i].Key + " exists in submesh map");
                        }
                        else if (activeEyeItem.Materials.ContainsKey(matBradazaGuid))
                        {
                            var matItem = activeEyeItem.Materials.Get(matBradazaGuid) as MaterialItem;
                            mats.Add(matItem.UnityMaterial);
                        }
                    }
                }
            }

            //
            // Setup classic 
            //
            if (meshPrim.MeshData.IsSkinned)
            {
                // Mesh and materials are assigned as shared objects; the materials array pairs
                // with submeshes by position.
                meshObject.GetComponent<SkinnedMeshRenderer>().sharedMesh = unityMesh;
                meshObject.GetComponent<SkinnedMeshRenderer>().sharedMaterials = mats.ToArray();

                // Setup the root bone
                RigItem rigItem = null;
                Transform defaultRootBoneTransform = null;
                // The root bone comes from the rig's RootBoneGO for compound items and from the
                // renderer's first bone for eyes, which has no bones if no rig was found during
                // skinning.
                if (currentItem.GetType().IsSubclassOf(typeof(CompoundItem)))
                {
                    var compoundItem = (CompoundItem)currentItem;
                    if (compoundItem.Rigs.ContainsKey(meshPrim.MeshData.Rig))
                    {
                        rigItem = compoundItem.Rigs.Get(meshPrim.MeshData.Rig) as RigItem;
                        defaultRootBoneTransform = rigItem.RootBoneGO.transform;
                    }
                    else
                    {
                        UnityEngine.Debug.LogError("Expected to find a rigItem for: " + meshPrim.MeshData.Rig + " but none found, ci: " + compoundItem.BradazaGuid + " " + compoundItem.name);
                    }
                }
                else if (currentItem.GetType() == typeof(EyeItem))
                {
                    rigItem = (currentItem as EyeItem).Rig;
                    var skinnedMeshRenderer = meshObject.GetComponent<SkinnedMeshRenderer>();
                    if (skinnedMeshRenderer.bones.Length > 0)
                        defaultRootBoneTransform = skinnedMeshRenderer.bones[0];
                }

                // The root bone is set only when both a rig and a root transform were found;
                // otherwise the renderer keeps its default.
                if (rigItem != null && defaultRootBoneTransform != null)
                {
                    //HACK TO PLAY ANIMATIONS
                    meshObject.GetComponent<SkinnedMeshRenderer>().rootBone = defaultRootBoneTransform;
                }
            }
            else
            {
                // Non-skinned path: the MeshFilter and MeshRenderer added earlier receive the mesh
                // and materials.
                meshObject.GetComponent<MeshFilter>().mesh = unityMesh;
                meshObject.GetComponent<MeshRenderer>().sharedMaterials = mats.ToArray();
            }

                

            if (meshItem != null)
            {
                // Gives the MeshItem the mesh's id and name and records which rig the mesh was
                // skinned against.
                meshItem.Init(mesh.Id, mesh.Name);
                meshItem.RigGuid = mesh.Rig;
            }
            
            // Compound items keep the MeshItem in their Meshes collection under its BradazaGuid.
            if (currentItem.GetType().IsSubclassOf(typeof(CompoundItem)))
                (currentItem as CompoundItem).Meshes.Add(meshItem.BradazaGuid, meshItem, false);
            else
            {
                if (currentItem.GetType() == typeof(EyeItem))
                {
                    // An eye mesh must name its side; SIDE.none or any other value throws here,
                    // after the GameObject has already been built and parented.
                    switch (_side)
                    {
                        case SIDE.left:
                            (currentItem as EyeItem).LeftMesh = meshItem;
                            break;
                        case SIDE.right:
                            (currentItem as EyeItem).RightMesh = meshItem;
                            break;
                        default:
                            throw new Exception("A side of left or right should be specified for an eye meshitem");
                    }
                }
            }
        }
    }
}
