using Bradaza.Serialization;
using Bradaza.Utils;
using WelsaDex.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Bradaza.Asset
{
    
    /// <summary>
    /// Bradaza's mesh loading job, this will load a mesh and build its MeshItem
    /// </summary>
    public class MeshLoadJob : ApiJobWithResult<MeshLoadJob.MeshLoadResult, Loader.LoadError>
    {
        /// <summary>
        /// Options for one mesh load; guid selects the record, hidden disables the renderer on
        /// creation.
        /// </summary>
        public class MeshLoadOptions
        {
            public string guid;
            public bool hidden = false;
        }

        /// <summary>
        /// Result handed back once the job finishes; gameObject and meshItem are only filled by
        /// Execute, so they stay null after a failed load.
        /// </summary>
        public class MeshLoadResult
        {
            public GameObject gameObject;
            public MeshItem meshItem;

            private PrimitiveMeshContainer container;

            /// <summary>
            /// This is an internal container for all our MeshResult data
            /// </summary>
            /// <param name="container"></param>
            internal MeshLoadResult(PrimitiveMeshContainer container)
            {
                this.container = container;
            }

            /// <summary>
            /// This will link a given mesh with a rig item, this resets the transform of the rig's bind space
            /// root to 0,0,0, 0,0,0 and a scale cancelling its world scale before updating bindposes,
            /// right before resetting the root back to its original values
            /// 
            /// bindposes are taken from the rig item's original transforms, so a morphed rig
            /// does not leak into the bind space
            /// </summary>
            /// <param name="rigItem"></param>
            /// <param name="zeroOut"></param>
            public void LinkWithRig(RigItem rigItem, bool zeroOut = true)
            {
                //fetch some references
                SkinnedMeshRenderer smr = this.meshItem.SMR;
                Mesh mesh = this.meshItem.UnityMesh;

                //no skinned mesh renderer found, log warning and return
                if(smr == null)
                {
                    Debug.LogWarning("Attempting to LinkWithRig: " + rigItem.BradazaGuid + " but there is no SMR for: " + meshItem.BradazaGuid);
                    return;
                }

                //build bone remap table
                Dictionary<int, int> boneRemap = new Dictionary<int, int>();

                //build from guids and set indices
                if (rigItem.BradazaGuid != container.rigContainer.primitiveID)
                {
                    Dictionary<string, int> rigBoneMap = new Dictionary<string, int>();
                    Dictionary<int, string> rigBoneReverseMap = new Dictionary<int, string>();

                    Dictionary<int, int> indexByGuid = new Dictionary<int, int>();

                    for (int i=0;i< container.rigContainer.RigData.BoneList.Count; i++)
                    {
                        PrimitiveBone primitiveBone = container.rigContainer.RigData.BoneList[i];
                        rigBoneMap[primitiveBone.Id] = i;
                        rigBoneReverseMap[i] = primitiveBone.Id;

                        int index = -1;
                        BoneItem tryBoneItem = null;
                        if(rigItem.TryGetBoneItemAndIndexByGuid(primitiveBone.Id, out tryBoneItem, out index))
                        {
                            boneRemap[i] = index;
                            indexByGuid[index] = i;
                            meshItem.ReferenceBoneItem(tryBoneItem);
                        }   
                    }
                }
                else
                {
                    //build from indices set indices (an unpacked mesh has no buffer: its slots are the rig's indices already)
                    if(container.MeshData.MeshBuffer?.BoneSlotToGuid != null)
                    {
                        for(int b=0;b<container.MeshData.MeshBuffer.BoneSlotToGuid.Count;b++)
                        {
                            string bid = container.MeshData.MeshBuffer.BoneSlotToGuid[b];
                            int index = rigItem.GetIndexByGuid(bid);
                            if (index < 0)
                            {
                                Debug.LogError("Mesh is using Bone that cannot be found in rig: " + bid);
                            }
                            else if (b != index)
                            {
                                for (int b2 = 0; b2 < container.MeshData.MeshBuffer.BoneSlotToGuid.Count; b2++)
                                {
                                    bid = container.MeshData.MeshBuffer.BoneSlotToGuid[b2];
                                    BoneItem tryBoneItem = null;
                                    if (rigItem.TryGetBoneItemAndIndexByGuid(bid, out tryBoneItem, out index))
                                    {
                                        boneRemap[b2] = index;
                                        meshItem.ReferenceBoneItem(tryBoneItem);
                                    }
                                    else
                                    {
                                        // Unmatched bones map to themselves so every slot has an
                                        // entry; weights on them then point at whatever rig bone
                                        // shares that index.
                                        Debug.LogWarning("Unable to locate the bone on the source rig, this asset is likely to break: " + container.MeshData.Name + " bone: " + b2 + " => " + bid);
                                        boneRemap[b2] = b2;
                                    }
                                }
                                break;
                            }
                        }
                    }
                    
                }

                //remap all bone weights to the correct values
                BoneWeight[] boneWeights = null;
                // The remap maps the record's bone slots, so it is applied to a copy of the record's
                // weights, not to the mesh's: a pooled mesh already linked by an earlier load keeps
                // the same weights. The copy takes effect once assigned back further down.
                if(boneRemap.Count > 0)
                {
                    //get bone weight references
                    boneWeights = (BoneWeight[])container.boneWeights.Clone();
                    for(int i=0;i<boneWeights.Length;i++)
                    {
                        //copy and save bws to patch indices
                        BoneWeight bw = boneWeights[i];

                        int bi0;
                        int bi1;
                        int bi2;
                        int bi3;

                        // Indices with no remap entry pass through unchanged, e.g. remap {0→3}
                        // turns (0,1,..) into (3,1,..).
                        if (!boneRemap.TryGetValue(bw.boneIndex0, out bi0))
                        {
                            bi0 = bw.boneIndex0;
                        }
                        if (!boneRemap.TryGetValue(bw.boneIndex1, out bi1))
                        {
                            bi1 = bw.boneIndex1;
                        }
                        if (!boneRemap.TryGetValue(bw.boneIndex2, out bi2))
                        {
                            bi2 = bw.boneIndex2;
                        }
                        if (!boneRemap.TryGetValue(bw.boneIndex3, out bi3))
                        {
                            bi3 = bw.boneIndex3;
                        }

                        bw.boneIndex0 = bi0;
                        bw.boneIndex1 = bi1;
                        bw.boneIndex2 = bi2;
                        bw.boneIndex3 = bi3;

                        boneWeights[i] = bw;
                    }
                }
                
                // Animation is paused and reset to default so bone transforms sit in their rest
                // pose while bind space is captured; it is resumed afterwards only if this call
                // paused it.
                AvatarItem ai = rigItem.GetComponentInParent<AvatarItem>();
                bool paused = false;
                if(ai != null)
                {
                    paused = ai.AnimationManager.PauseAnimationResetToDefault();
                }

                //backup 
                Transform bindSpaceTransform = rigItem.transform.parent != null ? rigItem.transform.parent : rigItem.transform;
                Vector3 position = bindSpaceTransform.position;
                Quaternion rotation = bindSpaceTransform.rotation;
                Vector3 localScale = bindSpaceTransform.localScale;
                Vector3 lossyScale = bindSpaceTransform.lossyScale;

                //if zero out is enabled, reset bind space root
                if (zeroOut)
                {
                    // Setting localScale to the inverse of lossyScale cancels world scale, e.g.
                    // lossy (2,2,2) gives local (0.5,0.5,0.5). A zero lossy component yields
                    // infinity.
                    Vector3 normalized = new Vector3(1/lossyScale.x, 1/lossyScale.y, 1/lossyScale.z);

                    bindSpaceTransform.position = Vector3.zero;
                    bindSpaceTransform.rotation = Quaternion.identity;
                    bindSpaceTransform.localScale = normalized;
                }


                //allocate matrix array for setting bindposes
                Transform[] bones = rigItem.GetBoneArrayTransforms();
                Matrix4x4[] bindposes = new Matrix4x4[bones.Length];
                Quaternion[] restoreRotations = new Quaternion[bones.Length];
                Quaternion[] targetRestoreRotations = new Quaternion[bones.Length];

                //set bindposes
                for (int b=0;b<bones.Length;b++)
                {
                    Transform bonet = bones[b];
                    BoneItem bi = bonet.GetComponent<BoneItem>();
                    string guid = bi.BradazaGuid;

                    if(rigItem != null)
                    {
                        restoreRotations[b] = bonet.localRotation;
                        targetRestoreRotations[b] = rigItem.originalTransformMap[guid].rotation;
                    }

                    // Bindposes are written at the rig bone index, so the bindpose array lines up
                    // with the rig bone order used by the remapped weights.
                    int true_index = b;

                    if (rigItem.morphedRig != null && rigItem.morphedRig.bindposes.Length > true_index)
                    {
                        bindposes[true_index] = rigItem.morphedRig.bindposes[true_index];
                    }
                    else
                    {
                        bindposes[true_index] = bones[true_index].worldToLocalMatrix;
                    }
                    // This overwrites both branches above; bindposes always come from the rig's
                    // original transforms, so a morphed rig never leaks into bind space.
                    bindposes[true_index] = rigItem.originalTransformMap[guid].worldToLocalMatrix;
                }

                //assign bind poses
                mesh.bindposes = bindposes;

                //disable the renderer while the bones are swapped
                bool enabled = smr.enabled;
                // The renderer stays off while bones, weights and root are swapped so no frame
                // renders with a mismatched set; its previous enabled state is restored
                // afterwards.
                smr.enabled = false;

                //assign smr bones
                smr.bones = bones;

                if(boneWeights != null)
                {
                    mesh.boneWeights = boneWeights;
                }

                //assign root bone
                smr.rootBone = rigItem.RootBoneGO.transform;

                smr.enabled = enabled;

                //reset the bind space root back to how it was before we changed it
                if (zeroOut)
                {
                    // Restore must happen after the bindposes are captured, otherwise they would
                    // include the root's real position and scale.
                    bindSpaceTransform.position = position;
                    bindSpaceTransform.rotation = rotation;
                    bindSpaceTransform.localScale = localScale;
                }

                if(ai != null)
                {
                    if(paused)
                    {
                        ai.AnimationManager.ResumeAnimationFromDefault();
                    }
                }

                //mark bounds dirty
                this.meshItem.MarkBoundsDirty();
                this.meshItem.AssignRigItem(rigItem);

                // The mesh is assigned again once bindposes and weights are final.
                smr.sharedMesh = mesh;
            }

            public void LinkWithMaterials(CompoundItem ci)
            {
                //fetch renderer
                Renderer r = gameObject.GetComponent<Renderer>();
                // Palette slots are sized from the renderer's current material count before the
                // new array replaces it.
                meshItem.InitializeColorPaletteOptions(r.sharedMaterials.Count());

                Material[] mats;
                // Material array length follows the submesh source used in Execute: the
                // container's triangle list when present, otherwise the record's submesh table.
                if (container.submeshTriangles != null) mats = new Material[meshItem.UnityMesh.subMeshCount]; else mats = new Material[container.MeshData.Submeshes.Count];

                foreach (SubmeshMapRecord r2 in (this.meshItem.SubmeshMap))
                {
                    string matGuid = null;
                    if (!ci.SubmeshToMaterialMap.TryGetValue(r2.GUID, out matGuid))
                    {
                        Debug.LogWarning("Can't find map record for: " + r2.GUID);
                        continue;
                    }

                    MaterialItem mi = ci.Materials.Get<MaterialItem>(matGuid, false);
                    if (mi == null)
                    {
                        Debug.LogWarning("Material wasn't found for: " + matGuid + " on compound: " + ci.BradazaName);
                    }
                    else
                    {
                        // r2.Slot is the submesh index given in Execute, so it falls within the
                        // array sized above.
                        mats[r2.Slot] = mi.UnityMaterial;

                        // do color palette setup
                        meshItem.InsertColorPaletteOptionData(r2.Slot, mi.UnityMaterial, mi.ColorPaletteOptions);
                    }
                }

                // Slots with no map record or no material are left null in the array.
                r.materials = mats;
            }

            public void LinkWithMaterials(EyeItem ci)
            {
                SkinnedMeshRenderer smr = this.meshItem.SMR;
                MeshRenderer mr = this.meshItem.MR;
                MeshFilter mf = this.meshItem.MF;

                Mesh mesh = this.meshItem.UnityMesh;
                Material[] mats;
                if (container.submeshTriangles != null) mats = new Material[meshItem.UnityMesh.subMeshCount]; else mats = new Material[container.MeshData.Submeshes.Count];

                // The mesh is attached here as well (Execute has attached it already).
                if (container.MeshData.IsSkinned)
                {
                    smr.sharedMesh = mesh;
                }
                else
                {
                    mf.sharedMesh = mesh;
                }

                //fetch renderer
                Renderer r = gameObject.GetComponent<Renderer>();
                meshItem.InitializeColorPaletteOptions(r.sharedMaterials.Count());

                foreach (SubmeshMapRecord r2 in (this.meshItem.SubmeshMap))
                {
                    string matGuid = null;
                    if (!ci.SubmeshToMaterialMap.TryGetValue(r2.GUID, out matGuid))
                    {
                        Debug.LogWarning("Can't find map record for: " + r2.GUID);
                        continue;
                    }
                    MaterialItem mi = ci.Materials.Get<MaterialItem>(matGuid, false);
                    // As in the compound overload, a missing material leaves the slot null.
                    if (mi == null)
                    {
                        Debug.LogWarning("Material wasn't found for: " + matGuid);
                        continue;
                    }
                    mats[r2.Slot] = mi.UnityMaterial;

                    // do color palette setup
                    meshItem.InsertColorPaletteOptionData(r2.Slot, mi.UnityMaterial, mi.ColorPaletteOptions);
                }

                r.materials = mats;
                
            }
        }

        private readonly MeshLoadOptions param;
        private PrimitiveMeshContainer container;

        /// <summary>
        /// Runs on the main thread because Execute creates GameObjects and Meshes. The job starts
        /// frozen and only thaws once the mesh record, and any rig it names, has been fetched.
        /// </summary>
        internal MeshLoadJob(MeshLoadOptions param)
        {
            this.name = $"Mesh.LoadJob:{param.guid}";
            this.param = param;
            this.mainThread = true;
            this.function = Execute;
            // Frozen before the fetch, whose success handler thaws this job.
            this.Freeze();

            RecordJob fetchJob = RecordFetcher.Fetch(param.guid, true, false, true, this.id);

            // A record not in the store ends the fetch aborted (its request failed), not failed.
            fetchJob.OnJobAborted += j =>
            {
                loadError = Loader.LoadError.Failed;
                this.CompleteWithFailure();
            };
            fetchJob.OnJobSuccess += j=>
            {
                // The record is converted to Unity arrays before Execute runs, since Execute reads
                // only the converted fields.
                this.container = (PrimitiveMeshContainer)fetchJob.primitives[param.guid];
                container.ConvertToUnityData();

                //fetch the linked rig, if there is one
                if(!string.IsNullOrEmpty(container.MeshData.Rig))
                {
                    RecordJob rigJob = RecordFetcher.Fetch(container.MeshData.Rig, false, false, true, fetchJob.id);
                    rigJob.OnJobSuccess += __ => {
                        this.container.rigContainer = (PrimitiveRigContainer)rigJob.primitives[container.MeshData.Rig];
                        container.ConvertRigToUnityData();
                    };
                    // The rig fetch becomes a dependency, so rigContainer is set before this job
                    // executes. LinkWithRig reads it without a null check.
                    DependsOn(rigJob);
                    Thaw(false);
                } else
                {
                    Debug.LogWarning("Mesh: " + param.guid + " has no rig assignment");
                    Thaw(false);
                }
            };
        }

        private Loader.LoadError loadError;
        public override Loader.LoadError GetError()
        {
            return this.loadError;
        }

        private MeshLoadResult result;
        public override MeshLoadResult GetResult()
        {
            return result;
        }


        private Nullable<bool> Execute(Job job)
        {
            //create new game object
            GameObject res = new GameObject();
            res.name = container.primitiveName;
            
            //attach render components
            MeshItem mi = res.AddComponent<MeshItem>();
            SkinnedMeshRenderer smr = null;
            MeshRenderer mr = null;
            MeshFilter mf = null;

            //references
            Mesh mesh = null;
            Material[] mats = null;

            //set mesh info
            mi.BradazaGuid = param.guid;
            mi.BradazaName = container.MeshData.Name;
            mi.RigGuid = container.MeshData.Rig;

            //load hashes
            mi.VerticesHash = container.MeshData.VerticesHash;
            mi.NormalsHash = container.MeshData.NormalsHash;
            mi.UVsHash = container.MeshData.UvsHash;
            mi.TangentsHash = container.MeshData.TangentsHash;
            mi.ColorsHash = container.MeshData.ColorsHash;
            mi.SkinWeightsHash = container.MeshData.SkinWeightsHash;
            mi.GeoHash = container.MeshData.GeoHash;
            mi.PartialHash = container.MeshData.PartialHash;
            mi.CompleteHash = container.MeshData.CompleteHash;

            if (container.MeshData.IsSkinned)
            {
                smr = res.GetComponent<SkinnedMeshRenderer>();
                if(smr == null)
                {
                    smr = res.AddComponent<SkinnedMeshRenderer>();
                }
                smr.enabled = !param.hidden;

                mi.SMR = smr;
            } else
            {
                mr = res.GetComponent<MeshRenderer>();
                mf = res.GetComponent<MeshFilter>();

                if(mr == null)
                {
                    mr = res.AddComponent<MeshRenderer>();
                }
                if (mf == null)
                {
                    mf = res.AddComponent<MeshFilter>();
                }
                mr.enabled = !param.hidden;

                mi.MF = mf;
                mi.MR = mr;
            }


            //generate mesh
            if (!PoolMesh.Instance.Get(param.guid, out mesh))
            {
                mesh = new Mesh();
                mesh.name = container.MeshData.Name;

                //set core channels
                mesh.vertices = container.vertices;
                mesh.normals = container.normals;
                mesh.tangents = container.tangents;
                mesh.colors = container.colors;

                //set uvs
                for (int i=0;i<=4;i++)
                {
                    if(i+1 > container.uvList.Count)
                    {
                        break;
                    }

                    if(container.uvList[i] != null && container.uvList[i].Length > 0)
                    {
                        if(i == 0)
                        {
                            mesh.uv = container.uvList[i];
                        } else if(i == 1)
                        {
                            mesh.uv2 = container.uvList[i];
                        } else if(i == 2)
                        {
                            mesh.uv3 = container.uvList[i];
                        } else if(i == 3)
                        {
                            mesh.uv4 = container.uvList[i];
                        }
                    }
                }

                //set bone weights
                if (container.MeshData.IsSkinned)
                {
                    mesh.boneWeights = container.boneWeights;
                }
            }

            //set triangles
            if(container.submeshTriangles != null)
            {
                mesh.subMeshCount = container.submeshTriangles.Count;
                mats = new Material[mesh.subMeshCount];
                for (int i = 0; i < container.submeshTriangles.Count; i++)
                {
                    PrimitiveMeshContainer.SubmeshData sd = container.submeshTriangles[i];
                    mesh.SetTriangles(sd.triangles, i);

                    mi.SubmeshMap.Add(sd.id, sd.name, i);
                }
            } else
            {
                if (container.MeshData.Submeshes.Count > 0)
                {
                    mesh.subMeshCount = container.MeshData.Submeshes.Count;
                    mats = new Material[container.MeshData.Submeshes.Count];
                    int i = 0;
                    foreach (KeyValuePair<string, PrimitiveSubmesh> kvp in container.MeshData.Submeshes)
                    {
                        mesh.SetTriangles(kvp.Value.Indices.ToArray(), i);
                        mi.SubmeshMap.Add(kvp.Value.Id, kvp.Value.Name, i);
                        i++;
                    }
                }
            }

            
            if(container.MeshData.IsSkinned)            
            {
                // A pooled mesh already carries the bindposes of its first link; LinkWithRig
                // scripts them again for this rig.
                smr.sharedMesh = mesh;
            } else
            {
                mf.sharedMesh = mesh;
            }

            mi.UnityMesh = mesh;

            //attempt to insert mesh master; a mesh already pooled gets a reference for this item,
            //which its MeshItem.OnDestroy releases
            if (!PoolMesh.Instance.Exists(param.guid))
                PoolMesh.Instance.Insert(mi.BradazaGuid, mi);
            else
                PoolMesh.Instance.Reference(param.guid);

            
            result = new MeshLoadResult(container);
            result.gameObject = res;
            result.meshItem = mi;
            return true;
        }

        
    }
}
