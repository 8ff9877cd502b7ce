using System.Collections.Generic;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif


namespace Bradaza.Asset
{
    /// <summary>
    /// Astralid Figure MonoBehaviour.
    /// </summary>
    public class FigureItem : CompoundItem, IColorInterface
    {

        /// <summary>
        /// Primary <see cref="MeshItem">MeshItem</see> component attached to the FigureItem, used
        /// for texturing.
        /// </summary>
        private MeshItem _bodyMeshItem = null;


        /// <summary>
        /// Determines which slots across a materials are skin.
        /// </summary>
        protected int[] _skinMaterialSlots = null;

        /// <summary>
        /// Eye component attached to FigureItem, used apply different textures
        /// to the eye diffusion map for different eye colors. 
        /// </summary>
        public EyeItem Eyes;

        /// <summary>
        /// Gets body <see cref="MeshItem">MeshItem</see>. Assumes
        /// this FigureItem has already called <see cref="Initialize()">Intialize()</see>.
        /// </summary>
        public MeshItem BodyMeshItem
        {
            get
            {
                _bodyMeshItem = Meshes.GetItemAtIndex<MeshItem>(0);
                return _bodyMeshItem;
            }
            internal set { _bodyMeshItem = value; }
        }


        /// <summary>
        /// Called first on MonoBehaviours before anything else.
        /// </summary>
        protected override void Awake()
        {
            // Tell parent we're a FigureItem.
            this.protoType = WelsaDex.Primitives.SchematicType.FigureItem;
        }


        /// <summary>
        ///          Called second on MonoBehaviours before anything rendering, physics, etc. 
        /// is called.     Unity 4.6.3 docs <http://docs.unity3d.com/ScriptReference/MonoBehaviour.html>
        /// </summary>
        protected void Start()
        {
            // Figures do not need to be mapped
            this.mappable = false;

            // Default the bias to 0.
            this.HELZBias = 0;

            // HEL17 Shuffle regions replace.
            this.HELRegions = Bradaza.Eviction.ALEManager.Regions();
        }


        /// <summary>
        /// A local Post Load/Dispawn/Swap. Links this figure to its owning avatar.
        /// </summary>
        /// <param name="_avit"><see cref="Bradaza.Asset.AvatarItem">AvatarItem</see> this figure is attached to.</param>
        /// <seealso cref="TermWithAvatar(AvatarItem)"><superclass attribute for this method</seealso>
        internal override void InitWithAvatar(AvatarItem _avit)
        {
            base.InitWithAvatar(_avit);
            _avit.BodyManager.BaseFigure = this;
            _avit.CompoundManager.MapItemsToFigure();
        }


        /// <summary>
        /// Inverse of <see cref="InitWithAvatar(AvatarItem)">InitWithAvatar()</see>
        /// </summary>
        /// <param name="_avit">AvatarItem this figure is attached to.</param>
        internal override void TermWithAvatar(AvatarItem _avit)
        {
            base.TermWithAvatar(_avit);
            _avit.BodyManager.BaseFigure = null;
        }


        /// <summary>
        /// Searches all <see cref="RigItem">RigItems</see> attached to this figure. Can be used to
        /// update rig's transform.
        /// </summary>
        /// <returns>Bone with the input Guid, or <c>null</c> if no bone within the
        /// figure matches the input.</returns>
        /// <param name="_gid">The Astralid Guid of the bone.</param>
        public BoneItem FindBoneInRigsByGuid(string _gid)
        {
            BoneItem bi = null;

            foreach (RigItem ri in this.Rigs.Values)
            {
                bi = ri.GetBoneItemByGuid(_gid);
                if (bi != null)
                    return bi;
            }
            return bi;
        }


        /// <summary>
        /// Map the eyes to this figure.
        /// </summary>
        internal void MapEyesToFigure()
        {
            if (!(this.Eyes == null))
            {
                if (!this.Eyes.Mapped)
                {
                    this.Eyes.MapMeshItemsToFigure(this);
                }
            }
        }


        /// <summary>
        /// Directly load an <see cref="EyeItem">EyeItem</see> into this figure.
        /// </summary>
        /// <param name="_ei">Already loaded <see cref="EyeItem">EyeItem</see>.</param>
        public void AddEyes(EyeItem _ei)
        {
            this.Eyes = _ei;
            this.Eyes.transform.SetParent(this.gameObject.transform);
            this.MapEyesToFigure();
        }


        /// <summary>
        /// Add an EyeItem loaded via an EyeLoadJob.
        /// </summary>
        /// <param name="_args">Args.</param>
        internal void AddEyes(EyeItemCreationEventArgs _args)
        {
            if ((_args.status == OperationStatus.Completed)
                && (_args.itemCreated != null))
            {
                this.Eyes = _args.itemCreated;
                this.MapEyesToFigure();
            }
        }


        /// <summary>
        /// Autodetects Body or Head texture swapping guids if they
        /// are not already set on the FigureItem.
        /// </summary>
        internal void AutoDiscoverSubmeshGuids()
        {
            // no need to auto guess
            if (!string.IsNullOrEmpty(this.AIBodySubmeshGuid) &&
                !string.IsNullOrEmpty(this.AIHeadSubmeshGuid))
            {
                // already set
                return;
            }

            if (this.Meshes == null || this.Meshes.Count == 0)
            {
                Debug.LogWarning("AutoDiscoverSubmeshGuids is being called with a null mesh or no meshes");
                return;
            }

            MeshItem meshItem = (MeshItem)this.Meshes.GetItemAtIndex<MeshItem>(0);
            Material[] mats = meshItem.SMR.sharedMaterials;
 
            Bradaza.Serialization.SubmeshMapRecord record;

            foreach (var item in meshItem.SubmeshMap)
            {
                record = (Bradaza.Serialization.SubmeshMapRecord)item;
                if (record.Slot + 1 > mats.Length)
                {
                    Debug.LogWarning("Exceeding index of mats");
                    continue;
                }

                // worlflow is inaccurate, just default to the material name.
                string matName = mats[record.Slot].name.ToLower();

                // it is possible for these guids to be set above
                if (string.IsNullOrEmpty(this.AIBodySubmeshGuid) &&
                    matName.Contains("body"))
                {
                    this.AIBodySubmeshGuid = record.GUID;
                }
                else if (string.IsNullOrEmpty(this.AIHeadSubmeshGuid) &&
                         matName.Contains("head"))
                {
                    this.AIHeadSubmeshGuid = record.GUID;
                }
            }
        }


        /// <summary>
        /// Returns the material in the figure that corresponds to the head. This
        /// will return null if no valid head material was found or the FigureItem
        /// wasn't initialized properlty.
        /// </summary>
        /// <returns>head Material.</returns>
        internal Material GetHeadMaterial()
        {
            this.AutoDiscoverSubmeshGuids();

            Material headMat = null;

            MeshItem mi = (MeshItem)this.Meshes.GetItemAtIndex<MeshItem>(0);
            if (this.AIHeadSubmeshGuid.Length > 0 && mi != null)
            {
                headMat = mi.SMR.sharedMaterials[mi.SubmeshMap.FromGUID(this.AIHeadSubmeshGuid).Slot];
            }

            return headMat;
        }


        /// <summary>
        /// Returns the material in the figure that corresponds to the body. This
        /// will return null if no valid body material was found or the FigureItem
        /// wasn't initialized properlty.
        /// </summary>
        /// <returns>body Material.</returns>
        internal Material GetBodyMaterial()
        {
            this.AutoDiscoverSubmeshGuids();

            Material bodyMat = null;

            MeshItem mi = (MeshItem)this.Meshes.GetItemAtIndex<MeshItem>(0);
            if (this.AIBodySubmeshGuid.Length > 0 && mi != null)
            {
                bodyMat = mi.SMR.sharedMaterials[mi.SubmeshMap.FromGUID(this.AIBodySubmeshGuid).Slot];
            }

            return bodyMat;
        }


        /// <summary>
        /// Returns a material given a submesh Id. This Id should correspond to an AIHEL mask 
        /// that is being deleted. Since we don't store a reference to submeshid->Material mapping
        /// on the item, we have to iterate over all meshes and get the materials from the MeshItem
        /// so we can extract the material from queried submesh guid.
        /// </summary>
        /// <returns>The material at submesh Guid specified submeshId.</returns>
        /// <param name="submeshId">The Guid of the submesh whose material we want to retreive.</param>
        public Material GetMaterialAtSubmeshId(string submeshId)
        {
            Material retVal = null;
            MeshItem mi;
            for (int meshItemIdx = 0; meshItemIdx < this.Meshes.Count; meshItemIdx++)
            {
                mi = (MeshItem)this.Meshes.GetItemAtIndex<MeshItem>(meshItemIdx);

                if (mi == null)
                {
                    continue;
                }

                if (!mi.SubmeshMap.HasGUID(submeshId))
                {
                    continue;
                }

                int slot = mi.SubmeshMap.FromGUID(submeshId).Slot;

                Material[] mats = mi.SMR.sharedMaterials;
                if (slot >= mats.Length)
                {
                    Debug.LogError("Slot: " + slot + " is out side the range of mats: " + mats.Length);
                    continue;
                }
                 
                retVal = mats[slot];
                break;
            }

            if (retVal == null)
            {
                // its okay for this to be null. Due to decal preview functionality, we need to
                // decal primitives that are not resident on the current live figure.
                Debug.LogWarning("Unable to locate material for submesh: " + submeshId + " on FigureItem: " + this.gameObject.name);
            }
            return retVal;
        }


        /// <summary>
        /// Gets a MaterialPropertyBlock at given Submesh ID
        /// </summary>
        /// <returns>The property block at submesh identifier.</returns>
        /// <param name="submeshId">Submesh identifier.</param>
        /// <remarks>This method is not yet used since the editor no longer uses property blocks for
        /// AIHELs in the scene.</remarks>
        internal MaterialPropertyBlock GetPropertyBlockAtSubmeshId(string submeshId)
        {

            MaterialPropertyBlock retVal = new MaterialPropertyBlock();

            MeshItem mi = (MeshItem)this.Meshes.GetItemAtIndex<MeshItem>(0);
            if (mi != null)
                mi.SMR.GetPropertyBlock(retVal,
                                        mi.SubmeshMap.FromGUID(submeshId).Slot);
            return retVal;
        }


        /// <summary>
        /// Creates a list of mesh items that should be applied during blendshape morphing.
        /// </summary>
        /// <returns>The meshes for blendshapes.</returns>
        internal override List<ItemBase> GetMeshesForBlendshapes()
        {
            List<ItemBase> retVal = new List<ItemBase>(this.Meshes.Values);
            if (this.Eyes != null)
            {
                retVal.AddRange(this.Eyes._eyes);
            }
            return retVal;
        }


        /// <summary>
        /// Asynchronously swap this Figure to the Figure with the specified Guid
        /// </summary>
        /// <param name="newFigureId">Guid of the target Figure</param>
        /// <param name="callback">Callback to fire when Swap is complete. This is useful since scene loading works in an async manner</param>
        /// <param name="parentJobId">If swap is being called from within an outer job, this can be used to parent the swap job to that outer job</param>
        public ApiJobNoResult Swap(string newFigureId, PostSwap callback = null, int parentJobId = -1)
        {
            // we need two jobs
            // 1) a job to swap the data
            // 2) inside the previous job. a second job to fetch the data.
            ApiJobNoResult swapJob = new ApiJobNoResult();
            swapJob.parentId = parentJobId;
            swapJob.name = "FigureItem.Swap:" + newFigureId;
            swapJob.functionNoOp = true;

            // create the child job that fetches the data
            FigureLoadJob loadJob = Loader.LoadFigure(newFigureId, swapJob.id);

            // when the data load comes in, unload the old one
            loadJob.OnJobFinally += delegate (Job job)
            {
                // the job failed
                if (job.wasSuccess != true)
                {
                    Debug.LogError("FigureItem.Swap:" + newFigureId + " failed to locate figure");
                    if (callback != null)
                    {
                        callback(false);
                    }
                    swapJob.CompleteWithFailure();
                    return;
                }

                // complete the swap job
                swapJob.CompleteAfter(this.Swap(loadJob.GetResult().figureItem, callback));
            };

            swapJob.DependsOn(loadJob);
            MainQueue.Instance.Push(swapJob);
            return swapJob;
        }


        /// <summary>
        /// Swap the geometry on this FigureItem to the supplied FigureItem The target Figure must be loaded already
        /// </summary>
        /// <param name="newFigureItem">FigureItem to swap from</param>
        /// <param name="callback">Callback to fire when Swap is complete. This is useful since scene loading works in an async manner</param>
        /// <param name="destroyFigureItem">Whether or not you want to call Destroy() on the newFigureItem after swapping material data</param>
        /// <param name="parentJobId">If swap is being called from within an outer job, this can be used to parent the swap job to that outer job</param>
        public ApiJobNoResult Swap(FigureItem newFigureItem, PostSwap callback = null, bool destroyFigureItem = true, int parentJobId = -1)
        {
            ApiJobNoResult swapJob = new ApiJobNoResult();
            swapJob.parentId = parentJobId;
            swapJob.name = "FigureItem.Swap:" + this.BradazaGuid + " => " + (newFigureItem != null ? newFigureItem.BradazaGuid : "null");
            swapJob.functionNoOp = true;

            try
            {
                if (newFigureItem == null)
                {
                    Debug.LogError("FigureItem must not be null");
                    if (callback != null)
                    {
                        callback(false);
                    }

                    swapJob.CompleteWithFailure();
                    return swapJob;
                }

                // ensure the target submeshes have been populated
                this.AutoDiscoverSubmeshGuids();

                // ensure the new submeshes have been populated
                newFigureItem.AutoDiscoverSubmeshGuids();

                // migrate the guids
                this.BradazaGuid = newFigureItem.BradazaGuid;

                this.BradazaName = newFigureItem.BradazaName;

                // destory old materials
                this.Materials.Clear();

                // migrate the materials
                for (int i = 0; i < newFigureItem.Materials.Keys.Count; i++)
                {
                    string key = newFigureItem.Materials.Keys[i];
                    ItemBase value = newFigureItem.Materials.Values[i];

                    this.Materials.Keys.Add(key);
                    this.Materials.Values.Add(value);
                }

                MeshItem target, source;
                target = (MeshItem)this.Meshes.GetItemAtIndex<MeshItem>(0);
                source = (MeshItem)newFigureItem.Meshes.GetItemAtIndex<MeshItem>(0);

                HashSet<string> removeMatItems = new HashSet<string>();

                var figureMaterials  = this.gameObject.GetComponents<MaterialItem>();
                var newFigureMaterials = newFigureItem.GetComponentsInChildren<MaterialItem>();
                var AIHeadGuid = this.AIHeadSubmeshGuid;
                var AIBodyGuid = this.AIBodySubmeshGuid;

                // dictionary used to store material mappings for the newFigureItem (AKA this swaps body/head materials
                var currentToTargetMats = new Dictionary<Material, Material>();

                // dictionary used to store new material mappings for the newFigureItem (AKA this swaps body/head materials
                var targetToCloneMats = new Dictionary<Material, Material>();

                // get all of the current materials
                Material[] currentMats = target.SMR.sharedMaterials;

                //AIHEL17 - backward compatability when heads an bodies were different submesh guids
                bool oldAsset = false;
                if (!string.IsNullOrEmpty(AIHeadGuid) && !string.IsNullOrEmpty(AIBodyGuid))
                {
                    oldAsset = true;
                }
                if (oldAsset.Equals(true))
                {
                    //this id an AIHEL17 asset handle accordingly
                    Debug.LogWarning("Old method for swapping is no longer supported");
                }

                var IdToSource = target.SubmeshMap;
                var IdFromTarget = source.SubmeshMap;
                foreach (var IdToSrc in IdToSource)
                {
                    int idx = IdToSrc.Slot;
                    var IdFromTgt = IdFromTarget.FromGUID(IdToSrc.GUID);

                    Material targetMat = target.GetMaterialAt(IdToSrc.Slot);
                    Material sourceMat = source.GetMaterialAt(IdFromTgt.Slot);
                    if (sourceMat == null) { Debug.LogWarning("Couldn't find newMat at slot: " + IdToSrc.Slot + " for newMI: " + source.gameObject.name); }
                    if (targetMat == null) { Debug.LogWarning("Couldn't find oldMat at slot: " + IdFromTgt.Slot + " for oldMI: " + target.gameObject.name); }
                    if (sourceMat == null || targetMat == null) { continue; }

                    // these  maps keep track of the material updates. This is done since we need to
                    // perform two swaps at the same time in order to not delete a material item
                    // records
                    currentToTargetMats[targetMat] = sourceMat;
                    currentToTargetMats[sourceMat] = targetMat;

                    // clone the material
                    Material cloned = new Material(sourceMat);
                    targetToCloneMats[sourceMat] = cloned;

                    currentMats[idx] = cloned;                     
                }

                // material instances aren't resolved unless the renderer's setter is called
                target.SMR.sharedMaterials = currentMats;

                // ensure some alpha masking is setup
                AvatarItem ai = base.GetComponentInParent<AvatarItem>();
                if (ai != null)
                {
                    ai.AlphaMaskManager.ComputeAIMasks();
                }  

                foreach (MaterialItem oldMaterial in newFigureMaterials)
                {
                    Material newMat = null;

                    if (oldMaterial.UnityMaterial == null) 
                    {
                        Debug.LogWarning("UnityMaterial for: " + oldMaterial.gameObject.name + " is null");
                        continue; 
                    }

                    // find out what the mat item was being swapped to.
                    if (false == targetToCloneMats.TryGetValue(oldMaterial.UnityMaterial, out newMat))
                    {
                        Debug.LogWarning("Unable to locate new mat in newToCloneMat: " + oldMaterial.BradazaName + " this needs to be fixed in the future or things like teeth won't swap");
                        continue;
                    }

                    removeMatItems.Add(oldMaterial.BradazaGuid);

                    // turns out we can just add instances of this sort of stuff and unity will update
                    // references??? crazy (AKA the Unity Matrix)
                    MaterialItem mi        = this.gameObject.AddComponent<MaterialItem>();
                    mi.UnityMaterial       = newMat;
                    mi.TextureMap          = oldMaterial.TextureMap;
                    mi.BradazaGuid           = oldMaterial.BradazaGuid;
                    mi.BradazaName = oldMaterial.BradazaName;
                    mi.ReferenceItems();
                }

                if (ai != null)
                {
                    // Decals may want to resync
                    DecalItem[] newItems = ai.GetComponentsInChildren<DecalItem>();
                    foreach (DecalItem item in newItems)
                    {
                        item.Sync();
                    }
                }

                // delete the old mat items.
                for (int i = figureMaterials.Length - 1; i >= 0; i--)
                {
                    MaterialItem mi = figureMaterials[i];
                    if (!removeMatItems.Contains(mi.BradazaGuid))
                    {
                        continue;
                    }
                    GameObject.Destroy(mi);
                }

                if (destroyFigureItem)
                {
                    newFigureItem.ReferenceItems();
                    GameObject.Destroy(newFigureItem.gameObject);
                }
            }
            catch (System.Exception e)
            {
				Debug.LogError("Caught exception while swapping figures");
                Debug.LogException(e);
                swapJob.CompleteWithFailure();
                if (callback != null)
                {
                    callback(false);
                }
                return swapJob;
            }


            swapJob.CompleteWithSuccess();
            if (callback != null)
            {
                callback(true);
            }
            return swapJob;
        }

        /// <summary>
        /// The skinMaterialSlots parameter is intended for testing purposes only.
        /// Do not change them in the normal course of development!
        /// </summary>
        internal int[] SkinMaterialSlots
        {
            get
            {
                if (_skinMaterialSlots == null)
                {
                    if (this.BodyMeshItem == null)
                    {
                        Debug.LogWarning("Asking for skin material slots before a Body mesh is applied will not work");
                    }
                    else
                    {
                        Material[] allMeshMaterials = this.BodyMeshItem.GetMaterials();
                        if (allMeshMaterials == null)
                        {
                            Debug.LogWarning("No materials found on Body mesh?");
                        }
                        else
                        {
                            List<int> skinMaterialSlotsList = new List<int>();
                            for (int i = 0; i < allMeshMaterials.Length; i++)
                            {
                                string shaderName = allMeshMaterials[i].shader.name.ToLower();
                                if (shaderName.Contains("skin"))
                                {
                                    skinMaterialSlotsList.Add(i);
                                }
                            }
                            _skinMaterialSlots = skinMaterialSlotsList.ToArray();
                        }
                    }

                }
                return _skinMaterialSlots;
            }
            set
            {
                _skinMaterialSlots = value;
            }
        }


        /// <summary>
        /// Sets the color on this item
        /// </summary>
        /// <param name="color"></param>
        /// <param name="materialSlot"></param>
        /// <param name="subMaterialSlot"></param>
        /// <returns></returns>
        public override bool ApplyColor(Color color, int subMaterialSlot = 0, int materialSlot = -1)
        {
            bool success = false;

            if (this.SkinMaterialSlots == null)
            {
                // Stop here if there are somehow no skin slots defined.
                // We don't expect this to be the case normally.
                return success;
            }

            success = true;
            for (int skinMaterialSlotIndex = 0; skinMaterialSlotIndex < this.SkinMaterialSlots.Length; skinMaterialSlotIndex++)
            {
                materialSlot = this.SkinMaterialSlots[skinMaterialSlotIndex];
                if (!this.BodyMeshItem.ApplyColor(color, subMaterialSlot, materialSlot))
                {
                    success = false;
                }
            }

            return success;
        }


        /// <summary>
        /// Clears the color on this item
        /// </summary>
        /// <param name="subMaterialSlot"></param>
        /// <param name="materialSlot"></param>
        /// <returns></returns>
        public override bool ClearColor(int subMaterialSlot = 0, int materialSlot = -1)
        {
            return this.BodyMeshItem.ClearColor(subMaterialSlot, materialSlot);
        }


        /// <summary>
        /// Gets the color on this item
        /// </summary>
        /// <returns></returns>
        /// <param name="materialSlot"></param>
        /// <param name="subMaterialSlot"></param>
        public override Color? GetColor(int subMaterialSlot, int materialSlot)
        {
            return this.BodyMeshItem.GetColor(subMaterialSlot, materialSlot);
        }


        /// <summary>
        /// Gets the number of color options on this item
        /// </summary>
        /// <param name="materialSlot"></param>
        /// <returns></returns>
        public override int GetColorOptionCount(int materialSlot)
        {
            return this.BodyMeshItem.GetColorOptionCount(materialSlot);
        }


        /// <summary>
        /// Gets two dimeensional list representing palette options
        /// </summary>
        /// <returns>The color palette options.</returns>
        /// <param name="materialSlot">Material slot.</param>
        public override List<List<Color>> GetColorPaletteOptions(int materialSlot)
        {
            return this.BodyMeshItem.GetColorPaletteOptions(materialSlot);
        }


        /// <summary>
        /// Gets the number of materials on this item
        /// </summary>
        /// <returns></returns>
        public override int GetMaterialCount()
        {
            return this.BodyMeshItem.GetMaterialCount();
        }


        /// <summary>
        /// A basic callback for FigureItem.Swap
        /// </summary>
        /// <param name="success">Whether or not the swap operation was completed successfully </param>
        public delegate void PostSwap(bool success);
    }


    /// <summary>
    /// Load job that can load an <see cref="FigureItem">FigureItem</see>
    /// </summary>
    public class FigureLoadJob : ApiJobWithResult<FigureLoadJob.FigureLoadResult, Loader.LoadError>
    {

        /// <summary>
        /// Options defined by user, these options will ultimately configure
        /// how the FigureItem will get loaded.
        /// </summary>
        private readonly FigureLoadOptions param;


        /// <summary>
        /// Catchall for any load error that may occur.
        /// </summary>
        private Loader.LoadError loadError;


        /// <summary>
        /// Result of the figure load job.
        /// </summary>
        private FigureLoadResult result;


        /// <summary>
        /// Result from loading the schematic primitive
        /// </summary>
        private SchematicLoadJob.SchematicLoadResult schematicLoadResult;


        /// <summary>
        /// Primitive CH.Schematic stored within the schematic container.
        /// </summary>
        private WelsaDex.Primitives.PrimitiveSchematic _primitiveSchematic;


        /// <summary>
        /// Constructor that allows us to specify friendlyName and an action
        /// </summary>
        internal FigureLoadJob(FigureLoadOptions param)
        {
            this.param = param;
            name = "Figure.Load:" + param.guid;

            function = Execute;
            mainThread = true;

            this.result = new FigureLoadResult();
            //load the schematic json

            this.result.gameObject = param.gameObject;
            this.result.rigItem = param.rigItem;

            var loadOptions = new SchematicLoadJob.SchematicLoadOptions()
            {
                guid = param.guid,
                container = param.container
            };

            SchematicLoadJob schematicJob = Loader.LoadSchematic(loadOptions, this.id);

            // when the schematic load comes in, keep its result
            schematicJob.OnJobSuccess += delegate (Job job)
            {
                this.schematicLoadResult = schematicJob.GetResult();
            };

            this.DependsOn(schematicJob);
        }


        /// <summary>
        /// Catchall for any load errors that may occur.
        /// </summary>
        /// <returns>LoadError enum corresponding to loadError value.</returns>
        /// <see cref="Bradaza.Asset.Loader.LoadError">Loader.LoadError</see>
        public override Loader.LoadError GetError()
        {
            return loadError;
        }


        /// <summary>
        /// Result from loading a FigureItem.
        /// </summary>
        /// <returns>FigureLoadResult that contains FigureItem.</returns>
        public override FigureLoadResult GetResult()
        {
            return result;
        }


        /// <summary>
        /// Internal method that loads the schematic primitive first,
        /// then loads the mesh and material primitives.
        ///         <br/><br/>
        /// This method performs the work that loads a new FigureItem from
        /// a schematic and mesh primitive.
        /// </summary>
        /// <returns>JobReturn.[Fail|Success] Function Status</returns>
        /// <param name="job">Job calling this function.</param>
        /// <see cref="ApiJobWithResult{T, K}.function">Job.function</see>
        private bool? Execute(Job job)
        {
            this._primitiveSchematic = this.schematicLoadResult.container.SchematicData;

            // set result to be from schematic
            this.result.gameObject = this.schematicLoadResult.gameObject;
            this.result.figureItem = this.schematicLoadResult.figureItem;
            this.result.rigItem = this.schematicLoadResult.rigItem;

            List<Job> jobs = new List<Job>();

            // do dress primitive
            bool shouldDress = false;
            if (this.param.avatarItem != null)
            {
                if (this.param.swap)
                {
                    // this function will check to see if this_rig == new_rig and then swap
                    // if this is false, it will return failure which will cause a remove/load operation
                    if (this.param.avatarItem.BodyManager.BaseFigure)
                    {
                        RigItem currentRigItem = this.param.avatarItem.BodyManager.GetRigItem();
                        if (currentRigItem != null)
                        {
                            // if the rigIds are the same, swap away
                            string newRigItemId = this.result.rigItem.BradazaGuid;
                            if (currentRigItem.BradazaGuid == newRigItemId)
                            {
                                Job swapJob = this.param.avatarItem.BodyManager.BaseFigure.Swap(this.result.figureItem, null, true, job.id);
                                jobs.Add(swapJob);
                                shouldDress = true;
                            }
                        }
                    }
                }

                if (!shouldDress)
                {
                    // dress the body
                    this.result.gameObject.transform.SetParent(this.param.avatarItem.transform, false);
                    this.result.figureItem.InitWithAvatar(this.param.avatarItem);
                    this.param.avatarItem.CompoundManager.AddCompoundItem(this.result.figureItem, job.id);
                }

                // perform the actual loads, but block on UMA until RigItem is completely finished loading
                // the t pose
                AnimationManager.GetTPoseJob tPoseJob = this.param.avatarItem.AnimationManager.LoadTPose(false, job.id);
                jobs.Add(tPoseJob);
            }

            // attempt to set the Culling LOD on the FigureItem
            if (!shouldDress && this._primitiveSchematic.Meta != null)
            {
                JSONObject json = new JSONObject(this._primitiveSchematic.Meta, -2, false, false);
                if (json.HasField("cullingLOD"))
                {
                    this.result.figureItem.CullingLOD = json.GetField("cullingLOD").b;
                }
                else
                {
                    this.result.figureItem.CullingLOD = false;
                }

                if (json.HasField("cullingThreshhold"))
                {
                    this.result.figureItem.CullingThreshhold = json.GetField("cullingThreshhold").f;
                }
                else
                {
                    this.result.figureItem.CullingThreshhold = 0;
                }

                this.result.figureItem.SetUpLODs();
            }

            // do eyes primitive
            if (!shouldDress && !string.IsNullOrEmpty(this._primitiveSchematic.EyeGuid))
            {
                EyeLoadJob.EyeLoadOptions eyeOptions = new EyeLoadJob.EyeLoadOptions()
                {
                    guid = this._primitiveSchematic.EyeGuid,
                    rigItem = this.result.rigItem,
                    figureItem = this.result.figureItem
                };

                EyeLoadJob eyeLoadJob = Loader.LoadEyes(eyeOptions, job.id);
                jobs.Add(eyeLoadJob);
            }


            // let the base container know we've been added to some special sauce. ;)
            job.CompleteAfter(jobs, true);

            return null;
        }


        /// <summary>
        /// Options that are used by FigureLoadJob to configure how the
        /// FigureItem is loaded via the given options.
        /// </summary>
        public class FigureLoadOptions
        {
            /// <summary>
            /// The FigureItem's Guid to load through schematic primitive.
            /// </summary>
            public string guid;

            /// <summary>
            /// An empty game object to attach additional loaded
            /// components, this game object will be extracted from
            /// the loaded primitive.
            /// </summary>
            public GameObject gameObject;


            /// <summary>
            /// Optional argument to define what AvatarItem this FigureItem will
            /// get loaded into. If this option is not defined, the only argument that
            /// will be used will be <see cref="FigureLoadJob.gameobject">gameObject</see>.
            /// </summary>
            public AvatarItem avatarItem;


            /// <summary>
            /// This is an optional argument. If this is defined as null, this rig
            /// will be loaded from schematic primitive.
            /// </summary>
            public RigItem rigItem;

            /// <summary>
            /// A flag to define whether to swap or not
            /// </summary>
            public bool swap = true;


            /// <summary>
            /// Contains primitives cached and loaded by a setup scene. This optimization is done
            /// so that duplicate loads do not occur when a scene is loaded. If containers is specified
            /// when constructing this object, no additional disk IO will be performed.
            /// </summary>
            internal PrimitiveSchematicContainer container = null;
        }


        /// <summary>
        /// Contains information for the result of loading a FigureItem.
        /// </summary>
        public class FigureLoadResult
        {
            /// <summary>
            /// Game object that the figure item is attached to.
            /// </summary>
            public GameObject gameObject;

            /// <summary>
            /// The rig that the figure was loaded with.
            /// </summary>
            public RigItem rigItem;

            /// <summary>
            /// The FigureItem that was loaded with the FigureLoadJob.
            /// </summary>
            public FigureItem figureItem;
        }
    }
}
