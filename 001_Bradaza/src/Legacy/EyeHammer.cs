/*
 * Turns an eye object's two eye renderers, its rig and its materials into serialized primitives
 * and writes them to a resource file under the streaming assets folder. The setup methods are
 * meant to run in the order `Discover` calls them. `FindItem` picks the left and right renderers
 * and `GatherMesh` gives each one a `MeshItem`. `GatherRig` attaches the rig, `GatherMaterials`
 * rebuilds the material set, and `MapSubmeshToMateials` links submeshes to materials. `Serialize`
 * then collects, in order, the rig, mesh, material and texture, eye and compatibility primitives
 * from the `Register…` methods. All of these steps read and write state on the shared `EyeItem`
 * held in `ei`.
 */
using Bradaza.Asset;
using Bradaza.Core;
using Bradaza.Serialization;
using Bradaza.Utils;
using WelsaDex.Primitives;

using System;
using System.IO;
using System.Collections.Generic;

using UnityEditor;
using UnityEngine;

namespace Bradaza.Legacy
{
    [ExecuteInEditMode]
    [Obsolete]
    public class EyeHammer : MonoBehaviour
    {
        /// <summary>
        /// The `EyeItem` on this same game object; it is set by `FindItem` and read by every other
        /// method, which dereference it without a null check (only
        /// `RegisterMaterialsAndTexturesWithDataStore` calls `FindItem` when it is null).
        /// </summary>
        public EyeItem ei;
        /// <summary>
        /// Slot 0 backs `LeftSMR` and slot 1 backs `RightSMR`; `GatherMesh` uses the same indices
        /// when it fills `ei._eyes`.
        /// </summary>
        SkinnedMeshRenderer[] _eyes = new SkinnedMeshRenderer[2];

        MeshItem LeftMesh
        {
            get { return ei.LeftMesh;}
            set { ei.LeftMesh = value; }
        }

        MeshItem RightMesh
        {
            get { return ei.RightMesh; }
            set { ei.RightMesh = value; }
        }

        public RigItem Rig
        {
            get { return ei.Rig; }
            set { ei.Rig = value; }
        }

        public SkinnedMeshRenderer LeftSMR
        {
            get { return _eyes[0]; }
            set { _eyes[0] = value; }
        }

        public SkinnedMeshRenderer RightSMR
        {
            get { return _eyes[1]; }
            set { _eyes[1] = value; }
        }
        

        /// <summary>
        /// Finds the `EyeItem`, then sorts its child skinned renderers into left and right by
        /// substrings of their lowercased names, so "LEye_Mesh" and "eyeL" both count as left.
        /// </summary>
        [ExecuteInEditMode]
        public void FindItem()
        {
            ei = gameObject.GetComponent<EyeItem>();
            if (ei == null)
            {
                Debug.LogWarning("NO EyeItem FOUND, THIS HAMMER WON'T WORK");
                return;
            }

            SkinnedMeshRenderer[] smr = ei.GetComponentsInChildren<SkinnedMeshRenderer>();

            foreach (SkinnedMeshRenderer s in smr)
            {
                string uName = s.name.ToLower();

                // The left test runs first, so a name such as "left_right_eye" is assigned to the
                // left slot and never reaches the right test.
                if (uName.Contains("leye") ||
                    uName.Contains("left") ||
                    uName.Contains("eyel"))
                {
                    // Only an empty slot is filled, so the first matching renderer in child order
                    // wins and later matches are ignored.
                    if (LeftSMR == null)
                    {
                        LeftSMR = s;
                    }
                }
                else if (
                    uName.Contains("reye") ||
                    uName.Contains("right") ||
                    uName.Contains("eyer"))
                {
                    if (RightSMR == null)
                    {
                        RightSMR = s;
                    }
                }
            }
        }

        [ExecuteInEditMode]
        public void GatherRig()
        {
            //only proceed if we don't have a rigItem yet.
            if (Rig != null)
                return;

            //try to find root bone of rig.
            List<GameObject> rootbones = BradazaUtils.FindAllRootBoneGOs(gameObject);

            if (rootbones.Count < 1)
            {
                Debug.LogError("Failed to find a root bone");
                return;
            }

            // When several root bones are found, only the first one returned is used.
            GameObject goroot = rootbones[0];

            // Reuses an existing `RigItem` on the root bone; a newly added one is initialised
            // before it is assigned.
            RigItem ri = goroot.GetComponent<RigItem>();
            if (ri == null)
            {
                //no RigItem found at root path
                ri = goroot.AddComponent<RigItem>();
                ri.Init();
            }
            try
            {
                Rig = ri;
            }
            catch (Exception e)
            {
                Debug.LogWarning("Exception thrown while gather Rigs: " + e.ToString());
            }
        }

        /// <summary>
        /// Walks both renderer slots; each renderer's game object gets a `MeshItem`, created and
        /// initialised if missing, stored at the same index in `ei._eyes`. Both slots must already
        /// hold renderers, which `FindItem` provides.
        /// </summary>
        [ExecuteInEditMode]
        public void GatherMesh()
        {
            for (int i = 0; i < _eyes.Length; i++)
            {
                MeshItem mi = _eyes[i].gameObject.GetComponent<MeshItem>();
                if (mi == null)
                {
                    mi = _eyes[i].gameObject.AddComponent<MeshItem>();
                    mi.Init();
                }

                try
                {
                    ei._eyes[i] = mi;
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Exception thrown while gather SMRs: " + e.ToString());
                }
                
            }
        }

        /// <summary>
        /// The order matters: renderers must be found before their `MeshItem`s are gathered, and
        /// materials must be rebuilt before submeshes are mapped to them, because `GatherMaterials`
        /// clears `SubmeshToMaterialMap`.
        /// </summary>
        public void Discover()
        {
             FindItem();
             GatherMesh();
             GatherRig();
             GatherMaterials();
             MapSubmeshToMateials();
        }


        /*  ===============================================================
         *  SERIALIZER FUNCTIONALITY ======================================
         *  =============================================================== */
        #region Serializer
        internal List<Primitive> RegisterMeshesWithDataStore()
        {
            // Builds one mesh container per eye `MeshItem`, reading geometry from the skinned
            // renderer when there is one and from the mesh filter otherwise. It also refreshes
            // `ei.SubmeshToMaterialMap` for each submesh as a side effect.
            List<Primitive> _outputPrimitives = new List<Primitive>();

            foreach (MeshItem mi in ei._eyes)
            {
                PrimitiveMeshContainer pmc = new PrimitiveMeshContainer();
                PrimitiveMesh _pmesh = new PrimitiveMesh();

                _pmesh.Id = mi.BradazaGuid.ToString();
                // A mesh counts as skinned exactly when its `MeshItem` has a skinned renderer;
                // this choice selects the name source, the mesh source and whether bone weights
                // are written.
                _pmesh.IsSkinned = mi.SMR != null;

                _pmesh.Name = !_pmesh.IsSkinned ? mi.MF.gameObject.name : mi.SMR.gameObject.name;

                Mesh m = !_pmesh.IsSkinned ? mi.MF.sharedMesh : mi.SMR.sharedMesh;

                // vertex ////////////////////////
                Vector3[] vertices = m.vertices;
                foreach (Vector3 v in vertices)
                {
                    // Vertices are stored in world space, so the eye's position, rotation and
                    // scale are baked into the exported points.
                    var vertex = mi.transform.TransformPoint(v);
                    _pmesh.Vertices.Add(new PrimitiveVector3() { X = vertex[0], Y = vertex[1], Z = vertex[2] });
                }

                // triangles //////////////////////
                _pmesh.Triangles.Add(m.triangles);

                // normals ////////////////////////
                Vector3[] normals = m.normals;
                foreach (Vector3 v in normals)
                {
                    // `TransformDirection` applies rotation only, so normals stay unit length
                    // regardless of the object's scale.
                    var normal = mi.transform.TransformDirection(v);
                    _pmesh.Normals.Add(new PrimitiveVector3() { X = normal[0], Y = normal[1], Z = normal[2] });
                }

                // tangents //////////////////////
                Vector4[] tangents = m.tangents;
                foreach (Vector4 v in tangents)
                {
                    var tangent = mi.transform.TransformDirection(v);
                    // Only xyz of the tangent is rotated; W, the handedness sign, is copied
                    // unchanged from the source tangent.
                    _pmesh.Tangents.Add(new PrimitiveVector4() { X = tangent[0], Y = tangent[1], Z = tangent[2], W = v[3] });
                }

                foreach (SubmeshMapRecord sm in mi.SubmeshMap)
                {
                    var psm = new PrimitiveSubmesh();

                    // Each submesh record exports the index list of its own slot; these indices
                    // are in addition to the full triangle list added above.
                    int[] indices = m.GetTriangles(sm.Slot);

                    psm.Topology = WelsaDex.Primitives.Topology.Triangles;
                    psm.Id = sm.GUID;
                    psm.Name = sm.Name;

                    for (int j = 0; j < indices.Length; j++)
                    {
                        psm.Indices.Add(indices[j]);
                    }

                    Debug.LogError("Packing eye submesh id: " + psm.Id);

                    // Submeshes are keyed by their record GUID, so two records sharing a GUID
                    // would collide here.
                    _pmesh.Submeshes.Add(psm.Id, psm);
                }

                // UV channels are exported only when present and are keyed "1" to "4"; a mesh with
                // only a primary UV set produces a single "1" entry.
                if (m.uv.Length > 0)
                {
                    _pmesh.Uvs.Add("1", SerializeUVToPrimitive(m.uv));
                }

                if (m.uv2.Length > 0)
                {
                    _pmesh.Uvs.Add("2", SerializeUVToPrimitive(m.uv2));
                }
                if (m.uv3.Length > 0)
                {
                    _pmesh.Uvs.Add("3", SerializeUVToPrimitive(m.uv3));
                }
                if (m.uv4.Length > 0)
                {
                    _pmesh.Uvs.Add("4", SerializeUVToPrimitive(m.uv4));
                }//brackets for grep

                //skinned mesh has rigging information and needs boneweights and rig
                if (_pmesh.IsSkinned)
                {
                    // The mesh's recorded rig is discovered first when missing, so the comparison
                    // below has a value to check.
                    if (string.IsNullOrEmpty(mi.RigGuid))
                        mi.DiscoverRig();
                    _pmesh.Rig = Rig.BradazaGuid;

                    var boneWeights = new List<PrimitiveBoneWeight>();

                    var rig = this.ei.Rig;
                    var forceCleanRig = false;

                    //check to see if the current skin bone reference rigs is our assigned rig
                    if (mi.RigGuid != Rig.BradazaGuid)
                    {
                        // The skin's bones were bound to another rig, so bone ids must be resolved
                        // by name against the assigned rig rather than by transform.
                        forceCleanRig = true;
                    }

                    // Exactly four weight entries are emitted per vertex, so the list length is 4
                    // × vertexCount; a 500-vertex mesh yields 2000 entries, unused influences
                    // included.
                    for (int i = 0; i < m.vertexCount; i++)
                    {
                        BoneWeight b = m.boneWeights[i];
                        var pw = new[] {
                            new PrimitiveBoneWeight(),
                            new PrimitiveBoneWeight(),
                            new PrimitiveBoneWeight(),
                            new PrimitiveBoneWeight()
                        };

                        // Each influence maps skin bone index → bone transform → rig skeleton
                        // index → skeleton key, so the stored id is the rig's bone key rather than
                        // the mesh-local index.
                        if (forceCleanRig)
                        {
                            //try to find the new bone's indices using bone names
                            pw[0].BoneId = Rig.Skeleton.Keys[Rig.GetIndexByName(mi.SMR.bones[b.boneIndex0].name)];
                            pw[1].BoneId = Rig.Skeleton.Keys[Rig.GetIndexByName(mi.SMR.bones[b.boneIndex1].name)];
                            pw[2].BoneId = Rig.Skeleton.Keys[Rig.GetIndexByName(mi.SMR.bones[b.boneIndex2].name)];
                            pw[3].BoneId = Rig.Skeleton.Keys[Rig.GetIndexByName(mi.SMR.bones[b.boneIndex3].name)];
                        }
                        else
                        {
                            //use previous indicides
                            pw[0].BoneId = rig.Skeleton.Keys[rig.GetIndexByTransform(mi.SMR.bones[b.boneIndex0])];
                            pw[1].BoneId = rig.Skeleton.Keys[rig.GetIndexByTransform(mi.SMR.bones[b.boneIndex1])];
                            pw[2].BoneId = rig.Skeleton.Keys[rig.GetIndexByTransform(mi.SMR.bones[b.boneIndex2])];
                            pw[3].BoneId = rig.Skeleton.Keys[rig.GetIndexByTransform(mi.SMR.bones[b.boneIndex3])];
                        }


                        pw[0].Weight = b.weight0;
                        pw[1].Weight = b.weight1;
                        pw[2].Weight = b.weight2;
                        pw[3].Weight = b.weight3;

                        boneWeights.AddRange(pw);
                    }

                    //repack the bone bindings to the reference rig, so skin
                    //bone references will always match the rig. 
                    mi.RigGuid = Rig.BradazaGuid;
                    // The rig GUID was recorded on the mesh just before this line, so a later
                    // export of this mesh takes the transform-based branch.
                    _pmesh.BoneWeights.Add(boneWeights);
                }

                //serialize the submesh mapping
                foreach (SubmeshMapRecord sm in mi.SubmeshMap)
                {
                    // The same name-based submesh-to-material matching as `MapSubmeshToMateials`,
                    // run again during export.
                    int submeshSlot = sm.Slot;

                    foreach (MaterialItem mat in ei.Materials.Values)
                    {
                        Material submeshMaterial = mi.GetMaterialAt(submeshSlot);
                        if (submeshMaterial == null)
                            continue;

                        // A submesh gets a material only when the material's object name equals
                        // the MaterialItem's BradazaName; if several materials match, the last one
                        // checked wins.
                        if (submeshMaterial.name == mat.BradazaName)
                        {
                            if (!ei.SubmeshToMaterialMap.ContainsKey(sm.GUID))
                                ei.SubmeshToMaterialMap.Add(sm.GUID, mat.BradazaGuid);
                            else
                                ei.SubmeshToMaterialMap[sm.GUID] = mat.BradazaGuid;
                        }
                    }

                }

                pmc.MeshData = _pmesh;
                _outputPrimitives.Add(pmc);
            }

            return _outputPrimitives;
        }


        /// <summary>
        /// Deduplicates UV values into a shared coordinate list plus one index per vertex. For
        /// example, input (0,0),(1,0),(0,0) gives coordinates (0,0),(1,0) and indices 0,1,0. Two
        /// UVs share an entry only when they are equal as `Vector2` dictionary keys.
        /// </summary>
        public PrimitiveUV SerializeUVToPrimitive(Vector2[] _invec)
        {
            var _uv = new PrimitiveUV();
            var _dict = new Dictionary<Vector2, int>();

            var _uvIndex = 0;

            for (int i = 0; i < _invec.Length; i++)
            {
                var _uvInner = -1;

                // A first occurrence takes the next free index and appends its coordinate; a
                // repeat reuses the stored index and appends nothing to the coordinate list.
                if (!_dict.TryGetValue(_invec[i], out _uvInner))
                {
                    _dict.Add(_invec[i], _uvIndex);

                    _uv.UvIndices.Add(_uvIndex);
                    _uv.UvCordinates.Add(new PrimitiveVector2() { X = _invec[i][0], Y = _invec[i][1] });

                    _uvIndex++;
                }
                else
                {
                    _uv.UvIndices.Add(_uvInner);
                }
            }

            return _uv;
        }

        /// <summary>
        /// Produces at most one rig container, and an empty list when no rig is assigned.
        /// </summary>
        internal List<Primitive> RegisterRigsWithDataStore()
        {
            // Incremented only after the single rig is built, so the fallback name is always "Rig
            // 0".
            var _index = 0;

            var _outputprimitives = new List<Primitive>();

            if (Rig != null)
            {
                var prc = new PrimitiveRigContainer();
                var _prig = new PrimitiveRig();

                _prig.Id = Rig.BradazaGuid.ToString();

                if (!string.IsNullOrEmpty(Rig.BradazaName))
                    _prig.Name = Rig.BradazaName;
                else
                    _prig.Name = "Rig " + _index;

                // The root bone's game object must carry a `BoneItem`, or this line throws.
                _prig.RootBone = Rig.RootBoneGO.GetComponent<BoneItem>().BradazaGuid.ToString();

                foreach (BoneItem b in Rig.Skeleton.Values)
                {
                    //serialize a bone
                    var pb = new PrimitiveBone();
                    pb.Id = b.BradazaGuid.ToString();
                    pb.Name = b.BradazaName;
                    // The bone's Mecanim mapping string is converted through `BradazaUtils` and
                    // stored as text.
                    pb.Meta = BradazaUtils.BoneStringToMeta(b.MecanimMapping).ToString();

                    pb.LocalScaling.Add(b.transform.localScale[0]);
                    pb.LocalScaling.Add(b.transform.localScale[1]);
                    pb.LocalScaling.Add(b.transform.localScale[2]);

                    pb.LocalRotation.Add(b.transform.localRotation[0]);
                    pb.LocalRotation.Add(b.transform.localRotation[1]);
                    pb.LocalRotation.Add(b.transform.localRotation[2]);
                    pb.LocalRotation.Add(b.transform.localRotation[3]);

                    pb.LocalTranslation.Add(b.transform.transform.position[0]);
                    pb.LocalTranslation.Add(b.transform.transform.position[1]);
                    pb.LocalTranslation.Add(b.transform.transform.position[2]);

                    _prig.BoneList.Add(pb);

                    //skip hierarchy for root bone
                    if (b.gameObject == Rig.RootBoneGO)
                    {
                        // The root is listed in `BoneList` but gets no parent entry, so the
                        // hierarchy has one fewer entry than the bone list.
                        continue;
                    }

                    // The hierarchy maps each bone GUID to its parent GUID; when `Add` throws, the
                    // catch logs the new pair and the entry already stored under that key.
                    try
                    {
                        //should throw and do some debugging if thrown
                        _prig.BoneHierarchy.Add(b.BradazaGuid.ToString(), b.ParentGuid().ToString());
                    }
                    catch
                    {
                        Debug.Log(b.BradazaGuid.ToString() + " -> " + b.ParentGuid());
                        Debug.Log(b.BradazaGuid.ToString() + " -> " + _prig.BoneHierarchy[b.BradazaGuid.ToString()]);
                        Debug.Log("+++++");
                    }
                }

                Debug.Log("Hierarchy Count: " + _prig.BoneHierarchy.Count);

                prc.RigData = _prig;
                _outputprimitives.Add(prc);

                _index++;
            }

            return _outputprimitives;
        }

        /// <summary>
        /// Emits each material container followed directly by the texture containers it depends on,
        /// so every texture sits next to its material in the output.
        /// </summary>
        internal List<Primitive> RegisterMaterialsAndTexturesWithDataStore(ItemDict materials = null)
        {
            if (ei == null)
                FindItem();

            // Without an explicit dictionary, the materials gathered onto the `EyeItem` are
            // exported.
            materials = materials != null ? materials : ei.Materials;
            var _outputPrimitives = new List<Primitive>();

            foreach (ItemBase mat in materials.Values)
            {
                var pm = new PrimitiveMaterialContainer();
                // Every entry must be a `MaterialItem`, or the cast throws.
                MaterialItem matItem = (MaterialItem)mat;

                var umat = matItem.UnityMaterial;
                var texMap = matItem.TextureMap;

                //convert materialitem into serializable primitivematerial
                pm.MaterialData = MaterialUtils.ConvertUnityMaterialToPrimitiveMaterial(umat, texMap);
                pm.MaterialData.Id = matItem.BradazaGuid;
                pm.MaterialData.Name = matItem.BradazaName;

                _outputPrimitives.Add(pm);

                //discover texture requests for serialization
                var _depTexs = pm.GetDependentTextureIds();

                // Textures are taken from `ReferencePool`; an id that is not there is logged and
                // skipped, leaving the material without that texture in the output.
                foreach (var ptcId in _depTexs)
                {
                    PrimitiveTextureContainer ptc;

                    //pop is a new pool function to see if the object has been guided to existence
                    if (!ReferencePool.Pop<PrimitiveTextureContainer>(ptcId, out ptc))
                    {
                        Debug.LogWarning("Can't find expected PTC: " + ptcId);
                        continue;
                    }

                    _outputPrimitives.Add(ptc);
                }
            }

            return _outputPrimitives;
        }

        /// <summary>
        /// Rebuilds the eye's material dictionary from the materials actually used by both eye
        /// renderers, reusing `MaterialItem`s found in children. Unmatched materials get new
        /// components on this object. Texture dependencies are packed into `ei.Textures`, which is
        /// not cleared here.
        /// </summary>
        public void GatherMaterials()
        {
            // Both maps are replaced, which discards any earlier submesh-to-material links until
            // `MapSubmeshToMateials` runs again.
            ei.Materials = new ItemDict();
            ei.SubmeshToMaterialMap = new SerializableDictionarySS();

            MaterialItem[] mis = gameObject.GetComponentsInChildren<MaterialItem>();

            HashSet<Material> containedMatSet = new HashSet<Material>();
            
            /**
             * two phases for this method
             * 
             * Phase One - Find User Selected Materials (mapped to user selected submeshes)
             * 
             */

            foreach (MeshItem mi in ei._eyes)
            {
                List<Material> mats = new List<Material>();

                // Materials from both a skinned renderer and a plain renderer are combined when a
                // mesh has both; the set removes duplicates across both eyes.
                if (mi.SMR != null) mats.AddRange(mi.SMR.sharedMaterials);
                if (mi.MR != null) mats.AddRange(mi.MR.sharedMaterials);

                for (int i = 0; i < mats.Count; i++)
                {
                    if (!containedMatSet.Contains(mats[i]))
                    {
                        containedMatSet.Add(mats[i]);
                    }
                }

            }


            // A child `MaterialItem` whose material is in use is registered once by GUID and
            // removed from the set, so only materials with no item remain for phase two.
            foreach (MaterialItem mat in mis)
            {
                if (containedMatSet.Contains(mat.UnityMaterial))
                {
                    containedMatSet.Remove(mat.UnityMaterial);

                    if (!ei.Materials.Keys.Contains(mat.BradazaGuid))
                    {
                        ei.Materials.Add(mat.BradazaGuid, mat);
                        mat.PackDependenciesToTextureItemDict(ei.Textures);
                    }

                }
            }


            /**
             * Phase Two - Embed undiscovered materials into EyeItem
             */

            foreach (Material undisMat in containedMatSet)
            {
                // Null entries can enter the set from empty renderer material slots and are
                // skipped.
                if (undisMat != null)
                {
                    Debug.Log("CompoundHammer - Adding MaterialItem");
                    // Each leftover material gets its own new `MaterialItem` on this game object,
                    // loaded from a primitive conversion of that material.
                    MaterialItem newmi = gameObject.AddComponent<MaterialItem>();
                    var _pm = MaterialUtils.ConvertUnityMaterialToPrimitiveMaterial(undisMat);
                    var _pmc = new PrimitiveMaterialContainer();

                    _pmc.MaterialData = _pm;
                    newmi.LoadFromPrimitiveMaterial(_pmc);

                    //add new material to dictionary of mats
                    ei.Materials.Add(newmi.BradazaGuid, newmi);

                    //embed textures from new material.
                    newmi.PackDependenciesToTextureItemDict(ei.Textures);
                }
            }

        }

        //LATER NOTE: This is not flexible. This must stay submesh id to material ORDER
        public void MapSubmeshToMateials()
        {
            // Links each submesh record to a `MaterialItem` whose `BradazaName` equals the name of
            // the material in that submesh's slot, overwriting earlier links; when several items
            // match, the last one iterated wins.
            if (ei._eyes.Length < 1)
                return;

            foreach (MeshItem mi in ei._eyes)
            {
                Debug.LogError("Item has: " + mi.SubmeshMap.Count + " submesh records");

                foreach (SubmeshMapRecord sm in mi.SubmeshMap)
                {
                    int submeshSlot = sm.Slot;

                    // The slot's material does not depend on `mat`, so it is looked up again on
                    // every pass of this loop with the same result.
                    foreach (MaterialItem mat in ei.Materials.Values)
                    {
                        Debug.LogError("Looking at mat item: " + mat.BradazaName + " matId: " + mat.BradazaGuid + " submesh: " + submeshSlot + " submesh id: " + sm.GUID);

                        // A slot with no material is skipped.
                        Material submeshMaterial = mi.GetMaterialAt(submeshSlot);
                        if (submeshMaterial == null)
                            continue;

                        Debug.Log("SubmeshMat is: " + submeshMaterial.name);

                        if (submeshMaterial.name == mat.BradazaName)
                        {
                            Debug.LogError("SubmeshRecord: " + sm.Slot + " id: " + sm.GUID + " label: " + sm.Name + " mat: " + mat.BradazaGuid);

                            if (!ei.SubmeshToMaterialMap.ContainsKey(sm.GUID))
                                ei.SubmeshToMaterialMap.Add(sm.GUID, mat.BradazaGuid);
                            else
                                ei.SubmeshToMaterialMap[sm.GUID] = mat.BradazaGuid;

                            Debug.LogError("Entry Added : " + sm + " ==> " + ei.SubmeshToMaterialMap[sm.GUID]);
                        }

                    }

                }
            }

        }       

        /// <summary>
        /// Builds the eye primitive: its graph maps each dependency GUID (both meshes, the rig,
        /// every material and texture) to the eye's own id, and separate fields list the left and
        /// right mesh, the rig, and the material and texture GUIDs.
        /// </summary>
        internal virtual Primitive RegisterItemWithDataStore()
        {
           

            var pec = new PrimitiveEyeContainer();
            var _pm = new PrimitiveEye();

            _pm.Id = ei.BradazaGuid;
            _pm.Name = !string.IsNullOrEmpty(ei.BradazaName) ? ei.BradazaName : "default";

            // `LeftMesh`, `RightMesh` and `Rig` must all be set, or these lines throw.
            _pm.Graph.Add(ei.LeftMesh.BradazaGuid, _pm.Id);
            _pm.Graph.Add(ei.RightMesh.BradazaGuid, _pm.Id);
            _pm.LeftEye = ei.LeftMesh.BradazaGuid;
            _pm.RightEye = ei.RightMesh.BradazaGuid;

            _pm.Graph.Add(ei.Rig.BradazaGuid, _pm.Id);
            _pm.Rig = ei.Rig.BradazaGuid;

            foreach (MaterialItem m in ei.Materials.Values)
            {
                _pm.Graph.Add(m.BradazaGuid, _pm.Id);
                _pm.MaterialGuids.Add(m.BradazaGuid);
            }

            //textures must be present before other dependent types (such as shader/material)
            foreach (TextureItem t in ei.Textures.Values)
            {
                _pm.Graph.Add(t.BradazaGuid, _pm.Id);
                _pm.TextureGuids.Add(t.BradazaGuid);
            }

            // The submesh map is added as it stands, so it reflects the last
            // `MapSubmeshToMateials` or mesh export run.
            _pm.SubmeshToMaterialMapping.Add(ei.SubmeshToMaterialMap);

            _pm.LinearScale = 1.0f;

            Debug.Log(_pm.ToString());
            pec.EyeData = _pm;

            return pec;
        }
        /// <summary>
        /// Records which rig the eye is compatible with; only the assigned rig is listed.
        /// </summary>
        internal PrimitiveCompatibilityContainer SerializeCompatibilityToPrimitives()
        {
            PrimitiveCompatibilityContainer pcc = new PrimitiveCompatibilityContainer();
            PrimitiveCompatibility pc = new PrimitiveCompatibility();

            // A fresh GUID is generated on every call, so repeated serializations produce
            // different compatibility ids.
            pc.Id = BradazaUtils.GenerateGuid();
            pc.ItemId = ei.BradazaGuid;
            pc.ItemName = ei.BradazaName;
            // The item type is left unknown for eyes.
            pc.ItemType = SchematicType.Unknown;

            pc.RigGuids.Add(ei.Rig.BradazaGuid);

            pcc.CompatibilityData = pc;

            return pcc;
        }
        /// <summary>
        /// Collects every primitive in dependency order, then writes them as one resource file. Any
        /// exception along the way is logged and swallowed, so a failure writes no file and nothing
        /// is rethrown.
        /// </summary>
        public virtual void Serialize()
        {
            /*
             * if we are serializing eyeItem on 
             * its own we still have to implement the embedded RigItem, Meshes, Materials, and Textures
             */

            var _outputPrimitives = new List<Primitive>();

            try
            {
                //rig must be serialized first
                _outputPrimitives
                    .AddRange(
                        RegisterRigsWithDataStore()
                    );

                //meshes must be serialized second
                _outputPrimitives
                    .AddRange(
                    RegisterMeshesWithDataStore()
                    );

                //textures and materials need to load before shader, follow
                //suite by serializing this type family
                _outputPrimitives
                    .AddRange(
                        RegisterMaterialsAndTexturesWithDataStore()
                    );

                //item must be serialized after its dependencies
                _outputPrimitives.Add(
                    RegisterItemWithDataStore()
                );

                //rips compatibility information from item
                _outputPrimitives
                    .Add(
                        SerializeCompatibilityToPrimitives()
                    );


                List<Bradaza.Core.UnityWrapper.ResourceEntry> _outputResourceEntries = new List<Bradaza.Core.UnityWrapper.ResourceEntry>();
                // The file is named after the eye, or "default_eye" when it has no name.
                string _fileName = !string.IsNullOrEmpty(ei.BradazaName) ? ei.BradazaName : "default_eye";

                //set file path
                string _filePath = Path.Combine(Application.streamingAssetsPath, _fileName + ".mr");

                string _baseName = _fileName;
                int count = 1;
                // Existing files are never overwritten: with "eye.mr" present, the loop tries
                // "eye1.mr", then "eye2.mr", until a free name is found.
                while (File.Exists(_filePath))
                {
                    _fileName = _baseName + (count).ToString();
                    _filePath = Path.Combine(Application.streamingAssetsPath, _fileName + ".mr");
                    count++;
                }

                // Backslashes are normalised to forward slashes before the path is handed to the
                // resource writer.
                _filePath = _filePath.Replace("\\", "/");

                //open resource file
                Resource _res = new Resource();
                _res.path = _filePath;

                //for each primitive in the list of new primitives
                foreach (Primitive p in _outputPrimitives)
                {
                    Bradaza.Core.UnityWrapper.ResourceEntry re = default(Bradaza.Core.UnityWrapper.ResourceEntry);
                    re.sub_header = p.primitiveHeader;
                    // Each entry pairs the primitive's header with its protobuf-encoded body, kept
                    // in the same order as the primitive list.
                    re.body = p.ProtobufToBytes();

                    if (p.primitiveType == BradazaPrimitiveType.PrimSchematic)
                    {
                        // Schematic bodies are parsed back from the encoded bytes and their id
                        // logged, as a round-trip check.
                        PrimitiveSchematic _sanityCheckPs = PrimitiveSchematic.Parser.ParseFrom(re.body);
                        Debug.Log(_sanityCheckPs.Id);
                    }

                    _outputResourceEntries.Add(re);
                }

                //write out file in one go
                if (!_res.CreateWithData(_outputResourceEntries))
                {
                    Debug.Log("Failed to create a file. ");
                }

                _res.Close();
            }
            catch (Exception e)
            {
                // The exception is logged twice: once as a message and once with its stack trace.
                Debug.LogWarning("Failed to serialize compound item." + e.Message);
                Debug.LogException (e);
            }
            
        }
        #endregion
    }
}
