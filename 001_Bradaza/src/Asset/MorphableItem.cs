/*
 * Applies one morph to an avatar through a single Value that drives three things: blendshape
 * weights on child skinned meshes, a link to a rig, and the strength of decal components. Setting
 * Value marks the item dirty, and Update then calls Sync unless the item is frozen. Sync runs a
 * rig sync whose callback writes the blendshape weights and decal strengths. RefreshComponents
 * rescans meshes and the rig with Discover, can project the morph onto other meshes through queued
 * jobs that fill ChildData, then injects blendshapes, rig and decals before syncing. The enable,
 * disable and destroy hooks save, zero and restore the value, and ChildData and containers are
 * accessed under _lock.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Bradaza.Core;
using Google.Protobuf;
using Bradaza.Serialization;
using Bradaza.Utils.ExtensionMethods;
using WelsaDex.Primitives;

namespace Bradaza.Asset {
    /// <summary>
    /// Serializable source description of a morph. InjectBlendshapes finds the source mesh's target
    /// in MeshTargets by meshId, and InjectDecal walks MaterialTargets to create decals.
    /// </summary>
    [System.Serializable]
    public class MorphableItemData {
        public string Id;
        public string Name;
        public SerializableDictionarySMat Materials = new SerializableDictionarySMat();
        public List<MeshTarget> MeshTargets = new List<MeshTarget>();
        public List<MaterialTarget> MaterialTargets = new List<MaterialTarget>();
        public List<RigTarget> RigTargets = new List<RigTarget>();

    }
    /// <summary>
    /// Per-target-mesh result of projection, keyed in ChildData by the target mesh guid; Project's
    /// callback fills only MeshTarget.
    /// </summary>
    [System.Serializable]
    public class MorphableItemChildData {
        public MeshTarget MeshTarget;
        public MaterialTarget MaterialTarget;
    }

    /// <summary>
    /// Component placed on the morph's GameObject. Its state is split between authored data
    /// (SourceData, the targets, the flags) and runtime caches rebuilt by Discover, Project and
    /// Inject.
    /// </summary>
    public class MorphableItem : ItemBase, IBradazaBaseInterface {
        /// <summary>
        /// Must be non-null before Inject runs with mesh or material targets, since
        /// InjectBlendshapes and InjectDecal read its target lists.
        /// </summary>
        public MorphableItemData SourceData;
        /// <summary>
        /// Found by Discover, relinked in OnEnable, unlinked in OnDisable and Remove. SyncRig
        /// delegates to it when it is set.
        /// </summary>
        internal RigItem rigItem;
        protected AvatarItem _avatarItem;
        /// <summary>
        /// The mesh this morph was authored on: it receives the full Value while other meshes are
        /// scaled by projectionWeight, and it is the only mesh Discover keeps under
        /// ignoreAllProjection.
        /// </summary>
        public string SourceMeshId;
        public string PairedMeshId;    // if MorphableItem is Paired Mesh, we'll store the Source's paired mesh id here
        /// <summary>
        /// Becomes part of the projection cache key and is passed to each projection job; null adds
        /// nothing to the key.
        /// </summary>
        public string SourceMaskId = null;
        [System.Serializable]
        public class MuscleRange {
            public int unityIndex;
            public float minRange = -1;
            public float maxRange = 1;
        }    
        public MuscleRange[] muscleRanges;
        public RigTarget rigTarget;
        /// <summary>
        /// Keyed by target mesh guid. Projection job callbacks write it under _lock, and Project
        /// and InjectBlendshapes read it under the same lock.
        /// </summary>
        public SerializableDictionarySMorphableItemChildData ChildData = new SerializableDictionarySMorphableItemChildData();
        /// <summary>
        /// Keyed by MeshItem.BradazaGuid; Discover replaces it only when HasMeshTargets is set.
        /// </summary>
        public SerializableDictionarySMeshItem meshItems = new SerializableDictionarySMeshItem();
        /// <summary>
        /// Blendshape index per mesh guid, written by SyncBlendshapes. A mesh that loses the shape
        /// keeps its old entry.
        /// </summary>
        public SerializableDictionarySI blendshapeIndexes = new SerializableDictionarySI();
        /// <summary>
        /// Keyed "meshId-submeshId" by InjectDecal. Its count drives InjectedDecals, and Remove
        /// destroys every entry.
        /// </summary>
        public SerializableDictionarySDecalItem decalItems = new SerializableDictionarySDecalItem();
        internal SerializableDictionarySPrimitiveMorphableContainer containers = new SerializableDictionarySPrimitiveMorphableContainer();
        /// <summary>
        /// Guards ChildData and containers, which projection job callbacks update outside the call
        /// that started them.
        /// </summary>
        protected object _lock = new object();

        public bool ignoreEyeProjection = false;    // if true, this will prevent creation of shapes on eyes, re-usable for transparent objects as well
        public bool ignoreMouthPartProjection = false;
        /// <summary>
        /// Makes Discover keep only the source mesh and meshes whose lowered name slice contains
        /// teeth, tongue, mouth or eye.
        /// </summary>
        public bool ignoreIndirectProjection = false;
        /// <summary>
        /// Makes Discover skip every mesh except the one whose guid equals SourceMeshId.
        /// </summary>
        public bool ignoreAllProjection = false;
        /// <summary>
        /// Multiplier applied to Value on every mesh but the source. For example, Value 80 with
        /// weight 0.5 writes 40 on projected meshes and 80 on the source.
        /// </summary>
        public float projectionWeight = 1.0f;
        /// <summary>
        /// Tags; any entry starting with "BRADAZA/MPT/" makes this a paired-tag morphable.
        /// </summary>
        public List<string> CategoriesRegions = new List<string>();
        public bool IsRigCoupled = true;

        /// <summary>
        /// HasRigTargets, HasMeshTargets and HasMaterialTargets decide which of rig, blendshape and
        /// decal work Discover, Inject and the Sync methods perform.
        /// </summary>
        public bool HasRigTargets = false;
        public bool HasMeshTargets = false;
        public bool HasMaterialTargets = false;
        public bool InjectedBlendshape = false;
        public bool InjectedRig = false;
        /// <summary>
        /// Set by the Value setter when the value changes and cleared by Sync; Update polls it.
        /// </summary>
        protected bool _dirty = false;
        protected bool _meshItemsDirty = false;
        /// <summary>
        /// Chooses the project-then-inject path in RefreshComponents. Set by SetProjectionDirty, or
        /// by Discover when a new mesh appears.
        /// </summary>
        protected bool _projectionDirty = false;
        /// <summary>
        /// These three flags are passed to MeshTarget.InjectBlendshape when a blendshape is
        /// synthesized.
        /// </summary>
        public bool DriveVertices = true;
        public bool DriveNormals = true;
        public bool DriveTangents = false;
        [SerializeField]
        protected float _value = 0.0f;
        /// <summary>
        /// A negative value means nothing is saved; OnEnable restores any value of 0 or more and
        /// then resets this to -1.
        /// </summary>
        protected float _savedValue = -1.0f; // used while disabling / enabling components

        private bool _frozen = false; // used to prevent unneeded syncs during intial equipping
        [System.NonSerialized]
        private bool _run = true; // used to stop syncs once the app is destroyed
        protected bool _removed = false; // used to prevent double removal in some critical cases
        public bool allowProjection = true;
        /// <summary>
        /// When true, Project ignores the _projected cache and passes the refresh request on to
        /// each projection job.
        /// </summary>
        public bool Refresh = false;

        protected HashSet<int> _projected = new HashSet<int>(); // for caching purposes (only used to store proj job keys here)

        public override BradazaPrimitiveType PrimitiveType
        {
            get
            {
                return BradazaPrimitiveType.PrimMorphable;
            }
        }

        public override SchematicType SchematicType
        {
            get { return SchematicType.MorphableItem;  }
        }

        /// <summary>
        /// Looked up with GetComponentInParent on first read and cached. If nothing is found it
        /// returns null and searches again on the next read; the setter overrides the cache.
        /// </summary>
        internal AvatarItem avatarItem
        {
            get 
            {
                if(_avatarItem == null)
                {
                    _avatarItem = gameObject.GetComponentInParent<AvatarItem>();
                }
                return _avatarItem;
            }
            set
            {
                _avatarItem = value;
            }
        }
        /// <summary>
        /// Paired when PairedMeshId is non-empty.
        /// </summary>
        public bool IsPairedMorphable { get { return !string.IsNullOrEmpty(PairedMeshId); } }
        /// <summary>
        /// This is a Paired Mesh Morphable. Checks if PairedMesh exist on Avatar.
        /// </summary>
        /// <param name="meshItems">*Optional: cached avatarItem.Meshes</param>
        /// <param name="ai">*Optional: defaults to the avatar item this morphable belongs to.</param>
        public bool PairedMeshExists(MeshItem[] meshItems = null, AvatarItem ai = null)
        {
            // A non-paired morphable answers true, so it passes this check; the warning marks the
            // misuse.
            if(!IsPairedMorphable) {
                Debug.LogWarning("Asking if paired mesh exist but this is NOT a paired mesh morphable, yielding true, change your code!");
                return true;
            }

            // Without a cached list, all MeshItems under the avatar are gathered; Unity's default
            // GetComponentsInChildren leaves out inactive objects.
            if(meshItems == null) 
            {
                if (ai == null)
                {
                    ai = avatarItem;
                }
                if (ai == null)
                {
                    Debug.LogError("Unable to locate existing avatar item, aborting");
                    return false;
                }
                meshItems = ai.GetComponentsInChildren<MeshItem>();
            }

            // A mesh matches either by its own guid or through a Decimation component whose
            // OriginalGUID equals PairedMeshId, so a decimated copy still counts as present.
            foreach(var m in meshItems) {

                if (m.BradazaGuid == PairedMeshId)
                {
                    return true;
                }
                
                // This mesh may be decimated, it will not match Original Mesh, but it is dependant
                var d = m.gameObject.GetComponent<Decimation>();
                if(d != null)
                {
                    if (d.OriginalGUID == PairedMeshId)
                    {
                        return true;
                    }
                }

            }

            return false;
        }
        /// <summary>
        /// True if this morphable carries a paired tag.
        /// </summary>
        public bool IsPairedTagMorphable { 
            // Returns true at the first tag starting with the morphable prefix. A null tag list is
            // logged and counts as not paired.
            get 
            {
                if(CategoriesRegions == null) {
                    Debug.LogError("CategoriesRegion is null and should NOT be for morphable: " + BradazaGuid + " => " + BradazaName);
                    return false;
                }
                foreach(var tag in CategoriesRegions) {
                    // Morphable tags use the MPT prefix, while avatar content uses the SMT prefix.
                    // A match compares the text after the prefix, so "BRADAZA/MPT/Hood" matches a
                    // content tag "BRADAZA/SMT/Hood".
                    if(tag.StartsWith("BRADAZA/MPT/"))
                        return true;
                }
                
                return false;
            }
        }
        /// <summary>
        /// Collects the SMT suffixes from the tags of each non-null compound content item and the
        /// MPT suffixes from this morph's tags, then looks for any shared suffix. A non-paired
        /// morph answers true and a missing avatar answers false. If either suffix list is empty
        /// the result is false, for example when no content carries an SMT tag.
        /// </summary>
        public bool PairedTagExists()
        {
            if (!IsPairedTagMorphable)
            {
                Debug.LogWarning("Asking if paired tag exist but this is NOT a paired tag morphable, yielding true, change your code!");
                return true;
            }
            if (avatarItem == null)
            {
                Debug.LogError("Unable to locate existing avatar item, aborting");
                return false;
            }

            var smartPrefix = "BRADAZA/SMT/";
            var smartTargets = new List<string>();

            foreach(CompoundItem c in avatarItem.CompoundManager.ContentList.Values) {
                if(c == null) continue;
                foreach(var tag in c.Tags) {
                    if(tag.StartsWith(smartPrefix))
                        smartTargets.Add(tag.Remove(0, smartPrefix.Length));
                }
            }
            
            if(smartTargets.Count == 0) return false;

            var prefix = "BRADAZA/MPT/";
            var targets = new List<string>();

            foreach(var f in CategoriesRegions) {
                if(f.StartsWith(prefix))
                    targets.Add(f.Remove(0, prefix.Length));
            }
            
            if(targets.Count == 0) return false;

            foreach(var t in targets) {
                if(smartTargets.Contains(t))
                    return true;
            }
            return false;

        }

        /// <summary>
        /// Derived from the decalItems count, so InjectJobFunc and InjectDecal's own early return
        /// both rely on the same fact.
        /// </summary>
        public bool InjectedDecals
        {
            get
            {
                return decalItems.Count > 0;
            }
        }

        public void SetProjectionDirty()
        {
            _projectionDirty = true;
        }

        /// <summary>
        /// Marks dirty only when the new value differs by more than Mathf.Approximately allows.
        /// Once set, dirty stays set until Sync, so 10→10 stays clean while 10→20→10 still syncs.
        /// </summary>
        public float Value
        {
            get
            {
                return _value;
            }
            set
            {
                _dirty = _dirty || !Mathf.Approximately(_value, value);
                _value = value;
            }
        }


        /// <summary>
        /// While frozen, Update skips Sync; explicit Sync calls still run. Value writes keep
        /// accumulating into _dirty.
        /// </summary>
        public void Freeze() // used so that syncs are delayed and aggregated and do not happen many times on creation
        {

            _frozen = true;
        }
        public void Thaw() // undo freeze, pending syncs run on the next update
        {

            _frozen = false;
        }
        /// <summary>
        /// Polls each frame, so many Value writes within one frame produce at most one Sync.
        /// </summary>
        private void Update()
        {
            if (!_frozen)
            {
                if (_dirty)
                {
                    Sync();
                }
            }
        }

        /// <summary>
        /// After this, Sync returns the already-successful job without doing any work.
        /// </summary>
        private void OnApplicationQuit() {
            // Used to prevent seg-faults when closing while components are functioning
            _run = false;
        }

        /// <summary>
        /// Skipped while the manager is quitting. Re-enables decals, relinks the rig, and restores
        /// and syncs the value saved by OnDisable.
        /// </summary>
        private void OnEnable()
        {
            if (BradazaManager.IsQuitting)
            {
                return;
            }
            foreach (var kv in decalItems)
            {
                var decalItem = kv.Value;
                decalItem.enabled = true;
            }
            if (rigItem != null)
            {
                rigItem.LinkMorphableItem(this);// no need to sync rig here, it's up to the initial creation or onDisable to sync rig
            }
            // Setting Value first makes _dirty reflect the difference from the zero written on
            // disable, so Sync acts.
            if (_savedValue >= 0)
            {
                Value = _savedValue;
                Sync();// Will use this._dirty
                _savedValue = -1;
            }
        }
        /// <summary>
        /// Skipped when there is no avatar or it is being destroyed. Otherwise it disables decals,
        /// unlinks the rig, saves the value and syncs zero, leaving meshes unmorphed. Example:
        /// Value 60 is saved as 60 and the shapes are set to 0; OnEnable later writes 60 back.
        /// </summary>
        private void OnDisable()
        {
            if (avatarItem == null || avatarItem.IsDestroying())
            {
                return;
            }
            foreach (var kv in decalItems)
            {
                var decalItem = kv.Value;
                decalItem.enabled = false; 
            }
            if(rigItem != null) {
                rigItem.UnlinkMorphableItem(this);// no need to sync rig here, it's up to the initial creation or onDisable to sync rig
            }
            // Saving must come before zeroing Value, or the saved value would be 0.
            _savedValue = _value;
            Value = 0.0f;
            Sync();
        }
        /// <summary>
        /// Skipped when the avatar is gone or being destroyed; otherwise Remove runs with a rig
        /// sync.
        /// </summary>
        private void OnDestroy()
        {
            Debug.Log("Destroying MorphableItem. Guid=" + BradazaGuid + " Name=" + BradazaName);
            if (avatarItem == null || avatarItem.IsDestroying())
            {
                return;
            }
            Remove(true); // We will destroy the decals in Remove()
        }

        /// <summary>
        /// Job type returned by Inject, carrying no result.
        /// </summary>
        public class InjectJob : ApiJobNoResult { };

        /// <summary>
        /// Runs once: later calls return the already-successful job. It destroys decal components,
        /// using Destroy in play mode and DestroyImmediate in the editor, unlinks the rig, and
        /// writes zero weights directly. It can return the rig sync job and can destroy this
        /// component.
        /// </summary>
        public ApiJobNoResult Remove(bool syncRig = true, bool destroy = false, int parentJobId = -1) {
            
            if (_removed) {
                return Job.AlreadySuccessfulApiJob;
            }
            _removed = true;
            if (decalItems.Count > 0) {
                foreach (var kv in decalItems) {
                    if (Application.isPlaying) {
                        UnityEngine.Object.Destroy(kv.Value);
                    } else {
                        UnityEngine.Object.DestroyImmediate(kv.Value);
                    }

                }
                decalItems.Clear();
            }
            if (rigItem != null) {
                rigItem.UnlinkMorphableItem(this);
                rigItem = null;
            }
            // Zeroing Value before SyncBlendshapes makes the direct call write weight 0 on every
            // tracked mesh.
            Value = 0.0f;
            var job = Job.AlreadySuccessfulApiJob;
            SyncBlendshapes();
            if (syncRig) {
                job = SyncRig(null, parentJobId: parentJobId);
            }
            if (destroy) {
                UnityEngine.Object.Destroy(this);
            }
            return job;
        }
        
        /// <summary>
        /// To be used by Morphable Manager after data is changed.
        /// Definition => This MorphableItem object contents will remain the same, except CategoryId, *Data, *Blendshape, *Rig and Projection.
        /// Must re-discover GO Components or SMRs, Re-inject Decal, Refresh Blendshapes, Rig and Re-Project without losing GameObject object, any child MorpableItem or child Meshes if they apply.
        /// </summary>
        public ApiJobNoResult RefreshComponents(int parentJobId = -1)
        {
            var job = new ApiJobNoResult();
            job.parentId = parentJobId;
            job.name = "MorphableItem.RefreshComponents:" + BradazaGuid;
            job.functionNoOp = true;

            Discover();  
            if (_projectionDirty)
            {
                var projectJob = this.Project(job.id);
                projectJob.OnJobDoneSide += (Job a) =>
                {
                    if(a.wasSuccess != true)
                    {
                        Debug.LogError("MorphableItem.RefreshComponents failed to project: " + BradazaGuid);
                        job.CompleteWithFailure();
                        return;
                    }

                    var injectJob = Inject(projectJob.id);
                    injectJob.OnJobDoneMain += (Job __) =>
                    {
                        if(__.wasSuccess != true)
                        {
                            Debug.LogError("MorphableItem.RefreshComponents failed to inject: " + BradazaGuid);
                            job.CompleteWithFailure();
                            return;
                        }
                        var syncJob = Sync(true, parentJobId = injectJob.id);
                        job.CompleteAfter(syncJob);
                        
                        
                    };
                };
            }
            else
            {
                var injectJob = Inject(job.id);
                int id = injectJob.id;
                Sync(false, parentJobId: id);
                job.CompleteWithSuccess();
            }
            // The parent is queued after its children are created, so their parent ids already
            // point to it.
            MainQueue.Instance.Push(job);
            return job;
        }

        /// <summary>
        /// inits any components which are missing
        /// </summary>
        protected void Discover()
        {
            var meshItems = gameObject.GetComponentsInChildren<MeshItem>();
            if (HasMeshTargets)
            {
                var newMeshItems = new SerializableDictionarySMeshItem();
                foreach(var meshItem in meshItems)
                {
                    if (ignoreAllProjection)
                    {
                        if (meshItem.BradazaGuid != SourceMeshId)
                        {
                            continue;
                        }
                    }
                    if (ignoreEyeProjection)
                    {
                        if (meshItem.transform.parent != null)
                        {
                            var isEye = meshItem.GetComponentInParent<EyeItem>();
                            if (isEye != null)
                            {
                                continue;
                            }
                        }
                       
                    }
                    if (ignoreIndirectProjection || ignoreEyeProjection || ignoreMouthPartProjection)
                    {
                        var objName = meshItem.name.GetLowerSlice();
                        if (ignoreIndirectProjection)// if this morphable is not a direct one, it will only project on teeth, tongue, eyes and mouth (not a morphable of these body parts but a morphable that would display on face, ex: open mouth expression)
                        {
                            if (!objName.FastContains("teeth") && !objName.FastContains("tongue") && !objName.FastContains("mouth") && !objName.FastContains("eye") && meshItem.BradazaGuid != SourceMeshId)
                            {
                                continue;
                            }
                        }
                        if (ignoreMouthPartProjection)
                        {
                            if (objName.FastContains("teeth") || objName.FastContains("tongue") || objName.FastContains("mouth"))
                            {
                                continue;
                            }
                        }
                    }
                    
                    newMeshItems[meshItem.BradazaGuid] = meshItem;
                }
                _meshItemsDirty = this.meshItems.Count == newMeshItems.Count;
                if(!_meshItemsDirty)
                {
                    foreach(var kv in this.meshItems)
                    {
                        if(newMeshItems.ContainsKey(kv.Key))
                        {
                            _meshItemsDirty = true;
                            break;
                        }
                    }
                }
                // Any guid present now but not tracked before marks the meshes and the projection
                // dirty, so RefreshComponents projects onto the new mesh.
                foreach(var kv in newMeshItems)
                {
                    if(!this.meshItems.ContainsKey(kv.Key))
                    {
                        _meshItemsDirty = true;
                        _projectionDirty = true;
                        break;
                    }
                }
                // Replaced wholesale, so meshes that no longer pass the filters drop out.
                this.meshItems = newMeshItems;
            }
            if (HasRigTargets && rigItem == null)
            {
                rigItem = gameObject.GetComponent<RigItem>();
                if (rigItem == null)
                {
                    var fig = avatarItem.GetComponentInChildren<FigureItem>();
                    if(fig != null)
                    {
                        rigItem = fig.Rigs.GetItemAtIndex<RigItem>(0); // I think this is needed so that blendshapes can find the root/muscles/twists path (for driving)
                    }
                    
                }
                if(rigItem == null)
                {
                    foreach(var meshItem in meshItems)
                    {
                        if(meshItem.SMR != null)
                        {
                            rigItem = meshItem.SMR.rootBone.GetComponent<RigItem>();
                            if(rigItem != null)
                            {
                                break;
                            }
                        }
                    }
                }
                if(rigItem == null)
                {
                    Debug.LogError("Can't locate RigItem for morph: " + BradazaGuid);
                }
            }
            if (HasRigTargets)
            {
                // The pool mesh is cached only when the avatar's MorphableManager reports a rig
                // target.
                var avatar = FindAvatarItem();
                if (avatar.MorphableManager.HasRigTarget())
                    avatar.MorphableManager.CachePoolMesh(avatar);
            }
        }
        /// <summary>
        /// Returns null while quitting, so callers must handle null. It returns the
        /// already-successful job after application quit or when the item is neither dirty nor
        /// refreshing. Otherwise it queues a main-thread no-op job that completes after the rig
        /// sync, whose callback writes blendshapes and decals.
        /// </summary>
        public ApiJobNoResult Sync(bool refresh = false, int parentJobId = -1)
        {
            if (BradazaManager.IsQuitting) {
                return null;
            }

            if (!_run) {
                
                return Job.AlreadySuccessfulApiJob;
            }

            if (!_dirty && !refresh)
            {
                return Job.AlreadySuccessfulApiJob;
            }
            var masterJob = new ApiJobNoResult();
            masterJob.parentId = parentJobId;
            masterJob.mainThread = true;
            masterJob.name = "MorphableItem:Sync:" + BradazaGuid;
            masterJob.functionNoOp = true;
            var rigJob = SyncRig(new RigItem.ImmediateSyncCallback(() =>
            {
                SyncBlendshapes();
                SyncDecal(refresh);
            }), parentJobId: masterJob.id);
            if (rigJob == null)
            {
                masterJob.CompleteWithSuccess();
            }
            else
            {
                masterJob.CompleteAfter(rigJob);
            }
            // Cleared when the job is queued, not when it finishes, so Value writes made during
            // the rig sync trigger a later Sync.
            _dirty = false;
            MainQueue.Instance.Push(masterJob);
            return masterJob;
        }

        /// <summary>
        /// For each tracked mesh with an SMR, it finds the blendshape named after this morph's
        /// guid, caches its index and writes Value. Meshes other than the source get Value times
        /// projectionWeight.
        /// </summary>
        protected void SyncBlendshapes()
        {

            if (!HasMeshTargets)
            {
                return;// nothing to do here, probably a rig-only morph
            }
            int index = -1;
            foreach (var kv in meshItems)
            {
                var meshItem = kv.Value;
                if (meshItem == null)
                {
                    continue;
                }
                if (meshItem.SMR == null)
                {
                    Debug.LogWarning("MeshItem: " + meshItem.BradazaGuid + " => " + meshItem.BradazaName + " has no SMR but asking to drive blendshape");
                    continue;
                }
                // The blendshape carries this morph's BradazaGuid as its name. Meshes without it
                // are skipped and keep their cached index, if any.
                index = meshItem.SMR.sharedMesh.GetBlendShapeIndex(BradazaGuid);
                if (index < 0)
                {
                    continue;
                }
                // save index in cache
                blendshapeIndexes[meshItem.BradazaGuid] = index;
                float val = Value;
                if (meshItem.BradazaGuid != SourceMeshId)
                {
                    val *= projectionWeight;

                }

                meshItem.SMR.SetBlendShapeWeight(index, val);

            }
        }
        /// <summary>
        /// Without rig targets or without a rigItem, the callback runs immediately and the
        /// already-successful job is returned. Otherwise RigItem.Sync receives the callback and
        /// decides when it runs.
        /// </summary>
        protected ApiJobNoResult SyncRig(RigItem.ImmediateSyncCallback callback = null, int parentJobId = -1)
        {
            if (!HasRigTargets)
            {
                if (callback != null)
                {
                    callback();
                }
                return Job.AlreadySuccessfulApiJob;
            }
            if (rigItem != null)
            {
                return rigItem.Sync(callback, parentJobId);
            }

            if (callback != null)
            {
                callback();
            }
            return Job.AlreadySuccessfulApiJob;
        }
        /// <summary>
        /// Strength is Value/100, so 50 gives 0.5. Decals already at that strength are skipped
        /// unless refresh is set; new decals start at -1, so their first sync always writes.
        /// </summary>
        protected void SyncDecal(bool refresh = false)
        {
            if (!HasMaterialTargets)
            {
                return;
            }
            var strength = Value / 100f;
            foreach (var kv in decalItems)
            {
                var decalItem = kv.Value;
                if (!refresh && Mathf.Approximately(decalItem.Strength, strength))
                {
                    continue;
                }
                decalItem.Strength = strength;
                decalItem.Sync();
            }
        }

        /// <summary>
        /// Only queues the main-thread job; the injection happens later when MainQueue runs
        /// InjectJobFunc.
        /// </summary>
        public InjectJob Inject(int parentJobId = -1)
        {
            var job = new InjectJob();
            job.parentId = parentJobId;
            job.name = "MorphableItem.Inject";
            job.mainThread = true;
            job.function = InjectJobFunc;
            MainQueue.Instance.Push(job);
            return job;
        }
        /// <summary>
        /// The rig is injected once, guarded by its flag, and decals only when none exist.
        /// Blendshapes are attempted on every run, but InjectBlendshapes skips meshes that already
        /// carry the shape. The job completes itself and returns null.
        /// </summary>
        protected bool? InjectJobFunc(Job job)
        {
            if (HasRigTargets)
            {
                if (!InjectedRig)
                {
                    InjectRig();
                }
            }
            if (HasMeshTargets)
            {
                InjectBlendshapes();
            }
            if (HasMaterialTargets)
            {
                if (!InjectedDecals)
                {
                    InjectDecal();
                }
            }
            job.CompleteWithSuccess();
            return null;
        }

        /// <summary>
        /// Decides from the first tracked mesh that has an SMR: true when containers holds that
        /// mesh's guid. Returns false when no mesh has an SMR.
        /// </summary>
        protected bool NeedsProjection()
        {
            foreach (var kv in meshItems)
            {
                var meshItem = kv.Value;
                if (meshItem.SMR == null)
                {
                    continue;
                }
                bool projectionRequired = false;
                lock (_lock)
                {
                    projectionRequired = containers.ContainsKey(meshItem.BradazaGuid);
                }
                return projectionRequired;
            }
            return false;
        }

        /// <summary>
        /// The key combines morph, source mesh, target mesh and mask, so a change in any of them
        /// requests a new projection.
        /// </summary>
        protected int GetProjectionKey(string morphId, string sourceMeshId, string targetMeshId, string sourceMaskId)
        {
            var str = morphId + sourceMeshId + targetMeshId;
            str += sourceMaskId == null ? "" : sourceMaskId; // projection in frontend can also apply masks
            return str.GetHashCode();
        }

        /// <summary>
        /// Returns the already-successful job when projection is disallowed. Otherwise it raises
        /// the pre-projection event and starts a MorphableLoadJob.Project for each mesh with an SMR
        /// that is not cached, not excluded as an eye and has no ChildData. The parent job depends
        /// on every started job.
        /// </summary>
        protected Job Project(int parentJobId = -1)
        {
            if (allowProjection == false)
            {
                return Job.AlreadySuccessfulJob;
            }
            if (avatarItem != null)
            {
                avatarItem.MorphableManager.TriggerOnPreMorphableProjection(this);
            }
            var job = new Job();
            job.parentId = parentJobId;
            job.name = "MorphableItem.Project:" + BradazaGuid;
            List<Job> projectJobs = new List<Job>();
            foreach (var kv in meshItems)
            {
                var meshItem = kv.Value;
                if (meshItem.SMR == null)
                {
                    continue;
                }

                var key = GetProjectionKey(BradazaGuid, SourceMeshId, meshItem.BradazaGuid, SourceMaskId);
                if(_projected.Contains(key) && !Refresh) { // cache
                    continue;
                }

                if (ignoreEyeProjection)
                {
                    if (meshItem.transform.parent != null)
                    {
                        var isEye = meshItem.GetComponentInParent<EyeItem>();
                        if (isEye != null)
                        {
                            continue;
                        }
                    }

                }

                   
                    bool childExists = false;
                    lock (_lock)
                    {
                        childExists = ChildData.ContainsKey(meshItem.BradazaGuid);
                    }
                    if (!childExists)
                    {
                        // The key is cached before the job finishes, so a failed projection is not
                        // retried unless Refresh is set.
                        _projected.Add(key);
                        var projectJob = MorphableLoadJob.Project(BradazaGuid, SourceMeshId, meshItem.BradazaGuid, SourceMaskId, Refresh, job.id);
                       
                        projectJob.OnJobDone += (Job a) =>
                        {
                            if (a.wasSuccess != true)
                            {
                                Debug.LogError("MorphableItem.Project failed for: " + BradazaGuid + " => " + meshItem.BradazaGuid);
                                return;
                            }
                            var childData = new MorphableItemChildData();
                            // Takes the first mesh target whose meshId equals the target mesh. If
                            // none matches, ChildData still gets an entry with a null MeshTarget,
                            // which InjectBlendshapes treats as having no data.
                            for (int j = 0; j < projectJob.targetMorphableItemData.MeshTargets.Count; j++)
                            {
                                if (projectJob.targetMorphableItemData.MeshTargets[j].meshId == projectJob.targetMeshId)
                                {
                                    childData.MeshTarget = projectJob.targetMorphableItemData.MeshTargets[j];
                                    break;
                                }
                            }
                            lock (_lock)
                            {
                                ChildData[projectJob.targetMeshId] = childData;
                            }
                        }; 
                        projectJobs.Add(projectJob);
                    }

            }
            job.DependsOn(projectJobs);
            MainQueue.Instance.Push(job);
            return job;
        }
        /// <summary>
        /// Only meshes with an SMR that lack a blendshape named after this morph are processed,
        /// skipping eye meshes when excluded. The source mesh takes its target from SourceData and
        /// other meshes from ChildData. Meshes with no target found are left without the shape.
        /// </summary>
        protected void InjectBlendshapes()
        {


            int count = meshItems.Count;
            for (int i = 0; i < count; ++i)
            {

                var meshItem = meshItems.GetSecondFromSlot(i);
                if (meshItem.SMR == null)
                {
                    continue;
                }
                if (ignoreEyeProjection)
                {
                    if (meshItem.transform.parent != null)
                    {
                        var isEye = meshItem.GetComponentInParent<EyeItem>();
                        if (isEye != null)
                        {
                            continue;
                        }
                    }

                }     
                int index = meshItem.SMR.sharedMesh.GetBlendShapeIndex(BradazaGuid);
                if (index < 0)
                {// No blendshape data available
                    // synthesize blendshape data if needed
                    MorphableItemChildData childData = null;
                    MeshTarget meshTarget = null;

                    bool hasData = false;
                    lock (_lock)
                    {
                        if (meshItem.BradazaGuid == SourceMeshId)
                        {// Source is embedded in the morph
                            for (int j = 0; j < SourceData.MeshTargets.Count; j++)
                            {
                                if (SourceData.MeshTargets[j].meshId == SourceMeshId)
                                {
                                    meshTarget = SourceData.MeshTargets[j];
                                    hasData = true;
                                    break;
                                }
                            }
                        }
                        else
                        {// we need the child data in this one
                            hasData = ChildData.TryGetValue(meshItem.BradazaGuid, out childData);
                            if (hasData)
                            {
                                meshTarget = childData.MeshTarget;
                                hasData = meshTarget != null;
                            }
                            
                        }
                    }
                    if (hasData)
                    {
                        meshTarget.InjectBlendshape(meshItem, BradazaGuid, DriveVertices, DriveNormals, DriveTangents);
                    }
                    var sm = meshItem.SMR.sharedMesh;
                    meshItem.SMR.sharedMesh = sm;// for modifications somehow
                }
            }
        }

        /// <summary>
        /// Only sets the flag, which keeps InjectJobFunc from calling this again.
        /// </summary>
        protected void InjectRig()
        {
           InjectedRig = true;
        }

        /// <summary>
        /// Does nothing if decals exist or there are no material targets. For each material target
        /// and each child MeshItem with a matching guid, including inactive ones, it reuses a
        /// DecalItem with this morph's guid holding that target, or adds and configures a new one.
        /// </summary>
        protected void InjectDecal()
        {

            if (decalItems.Count > 0)
            {
                return; // already done
            }
            if (SourceData.MaterialTargets.Count <= 0)
            {
                return;
            }
            var meshItems = GetComponentsInChildren<MeshItem>(true);
            for (var i = 0; i < SourceData.MaterialTargets.Count; i++)
            {
                var materialTarget = SourceData.MaterialTargets[i];
                foreach (var meshItem in meshItems)
                {
                    if (meshItem.BradazaGuid != materialTarget.meshId)
                    {
                        continue;
                    }
                    // first look for a decal already on this mesh
                    DecalItem decalItem = null;
                    // This local list shadows the field, which is why the registration below uses
                    // this.decalItems.
                    var decalItems = meshItem.gameObject.GetComponents<DecalItem>();
                    foreach (var di in decalItems)
                    {
                        if (di.morphGuid == BradazaGuid && di.materialTargets.Contains(materialTarget))
                        {
                            decalItem = di;
                            break;
                        }
                    }
                    if (decalItem == null)
                    {
                        decalItem = meshItem.gameObject.AddComponent<DecalItem>();
                        decalItem.morphGuid = BradazaGuid;
                        decalItem.BradazaName = BradazaName + "-Decal";
                        decalItem.Layer = 0;
                        decalItem.Strength = -1; // we want to force syncing, so set to an invalud value here
                        decalItem.DecalMaterials[materialTarget.submeshId] = materialTarget.unityMaterial;
                        decalItem.materialTargets.Add(materialTarget);
                        decalItem._dirty = false;
                        decalItem.Init(); // init is not called automatically since we add materials after the fact
                    }

                    // Mesh "m1" with submesh 2 gives key "m1-2"; a later target on the same mesh
                    // and submesh replaces the entry.
                    this.decalItems[materialTarget.meshId + "-" + materialTarget.submeshId] = decalItem;

                }

            }
        }
    }
}
