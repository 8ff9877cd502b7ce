/*
 * Keeps a rig's skeleton as a Skeleton dictionary of BoneItem components, filled by walking the
 * GameObject tree under RootBoneGO, and deforms that skeleton from the morphable items linked to
 * it. Linking or unlinking a morphable sets _dirty, and Update then calls Sync while the rig is
 * neither frozen nor paused. Sync pushes a job, loads the avatar's T-pose and then runs
 * Recalculate, which blends the original transform graph with each enabled morphable's target
 * graph into morphedRig. LoadMorphedRig then writes those local positions and bindposes onto the
 * body renderer and the renderers that follow it. The class also grafts bones from another rig as
 * supplemental bones, and prunes them again once nothing references them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Bradaza.Serialization;
using Bradaza.Utils;
using WelsaDex;
using WelsaDex.Primitives;

namespace Bradaza.Asset
{
    /// <summary>
    /// A rig component whose Skeleton index order defines the slot order used by the bone arrays
    /// and, through BoneCount, the size of every array in morphedRig.
    /// </summary>
    public class RigItem : ItemBase
    {
        /// <summary>
        /// Called by LoadMorphedRig with the rig it applied, or with null when generating the human
        /// avatar failed.
        /// </summary>
        public delegate void PostLoadMorphedRig(RigManager.MorphedRig morphedRig);

        /// <summary>
        /// Called by Sync once the morphed rig has been loaded, whether loading succeeded or
        /// failed.
        /// </summary>
        public delegate void ImmediateSyncCallback();

        public override BradazaPrimitiveType PrimitiveType
        {
            get {return BradazaPrimitiveType.PrimRig;}
        }
        /// <summary>
        /// Root of the bone walk in GatherBones; both Init overloads set it to this component's own
        /// GameObject.
        /// </summary>
        public GameObject RootBoneGO;
        /// <summary>
        /// Bones keyed by their BradazaGuid. GetIndexByGuid, GetBoneArray and Recalculate's slot
        /// loops all rely on its positional order.
        /// </summary>
        public ItemDict Skeleton = new ItemDict();
        public bool DrawBones = true;
        internal Color RigColor;

        public string SourceRigId = null; //may be null
        /// <summary>
        /// Lookup from bone id to Mecanim id; no shown code reads it.
        /// </summary>
        public SerializableDictionarySS boneIdToMecanimId = null;
        /// <summary>
        /// Lookup from Mecanim name to bone guid, used by GetBoneItemByMecanimName, which returns
        /// null when this map is null.
        /// </summary>
        public SerializableDictionarySS mecanimIdToBoneId = null; //note this may be null
        /// <summary>
        /// Keyed by rig guid; AttachSupplementalRig returns early when the other rig's guid is
        /// already a key.
        /// </summary>
        public SerializableDictionarySRigItem SupplementalRigItems = new SerializableDictionarySRigItem();

        /// <summary>
        /// Shared by all instances and created at most once, by CreateLineMaterial.
        /// </summary>
        private static Material OutlineMaterial;

        /// <summary>
        /// Set when a morphable is linked or unlinked with markDirty, and cleared only when the
        /// Sync job finishes. While it stays true, IsDirty reports true without checking values.
        /// </summary>
        protected bool _dirty = false;

        // This dictionary is maintained by MorphableItems for fast lookup of linked ones
        public SerializableDictionarySMorphableItem morphableItems = new SerializableDictionarySMorphableItem();

        /// <summary>
        /// Working copy of originalTransformMap that Recalculate resets and then shifts by the
        /// morph offsets; OnDestroy drops it.
        /// </summary>
        internal BradazaTransformGraph targetTransformMap = null;
        /// <summary>
        /// Per-bone offset accumulators keyed by bone id. They are created on the first Recalculate
        /// and zeroed, not reallocated, on later calls.
        /// </summary>
        protected Dictionary<string, BoneTarget> boneTargets = null;
        /// <summary>
        /// Output of Recalculate. Sync hands it to LoadMorphedRig, and its arrays have one slot per
        /// bone in Skeleton.
        /// </summary>
        public RigManager.MorphedRig morphedRig = null;

        /// <summary>
        /// Per-bone sum of shift distances and each morphable's share of it, cleared at the start
        /// of every Recalculate.
        /// </summary>
        protected Dictionary<string, BoneShiftWeight> perBoneShifts = null;
        /// <summary>
        /// Renderers whose bindposes are overwritten together with the body mesh; rebuilt by
        /// RebuildDependentSMRs during each Sync.
        /// </summary>
        protected List<SkinnedMeshRenderer> _dependentSMRs = new List<SkinnedMeshRenderer>();

        public int BoneCount
        {
            get
            {
                return Skeleton.Count;
            }
        }

        protected AvatarItem _avatarItem;
        /// <summary>
        /// Resolved lazily from the parent hierarchy the first time it is read while unset. A
        /// missing AvatarItem makes Sync return null.
        /// </summary>
        public AvatarItem avatarItem
        {
            get
            {
                if (_avatarItem == null) {
                    Debug.LogWarning("ai is null, about to fetch");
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
        /// Reads rigTarget.graph, so rigTarget must be set before Recalculate or
        /// GetRootBonePosition runs. Setting it only logs an error and changes nothing.
        /// </summary>
        internal BradazaTransformGraph originalTransformMap
        {
            get {return rigTarget.graph;}
            set 
            {
                Debug.LogError("Not supported");
            }
        }

        public RigTarget rigTarget;

        [System.NonSerialized]
        private bool _run = true;
        /// <summary>
        /// Checked only by Update. A Sync called directly still runs while the rig is frozen.
        /// </summary>
        private bool _frozen = false;

        /// <summary>
        /// Blocks both Update's automatic Sync and any direct Sync call.
        /// </summary>
        private bool _syncPaused = false;
        public bool IsSyncPaused
        {
            get
            {
                return _syncPaused;
            }
        }

        /// <summary>
        /// Guards against overlapping syncs. It is set before the job is pushed and reset in the
        /// job's OnJobDone handler.
        /// </summary>
        protected bool _isSyncing = false;

        /// <summary>
        /// Each morphable's Value as of the last sync, keyed by guid and compared by IsDirty. A -1
        /// entry marks a morphable that has just been seen for the first time.
        /// </summary>
        protected Dictionary<string, float> _lastMorphValues = new Dictionary<string, float>();

        protected object _lock = new object();

        /// <summary>
        /// GatherBones runs after base.Init, so the BradazaGuid it hands to each newly discovered
        /// bone is the one base.Init leaves on this rig.
        /// </summary>
        internal override void Init(string guid, string name)
        {
            Skeleton = new ItemDict();
            RootBoneGO = gameObject;
            base.Init(guid, name);
            GatherBones();
        }

        /// <summary>
        /// Sets the name, then runs the parameterless Init, which resets the skeleton and returns
        /// this rig's guid.
        /// </summary>
        internal override string Init(string name)
        {
            BradazaName = name;
            return Init();
        }

        internal override string Init()
        {
            Skeleton = new ItemDict();
            RootBoneGO = gameObject;
            base.Init();
            GatherBones();
            return BradazaGuid;
        }
        
        void OnApplicationQuit()
        {
            _run = false;
        }

        void OnEnable()
        {
            _run = true;
        }
        void OnDisable()
        {
            _run = false;
        }

        // Use this when you need to affect the rig but dont want sync to undo it while you work
        public void Freeze()
        {
            _frozen = true;
        }

        public void Thaw()
        {
            _frozen = false;
        }

        public void PauseSync()
        {
            _syncPaused = true;
        }

        public void UnpauseSync()
        {
            _syncPaused = false;
        }


        void OnDestroy()
        {
            _run = false;
            if (targetTransformMap != null) {
                targetTransformMap = null;
            }
            morphableItems.Clear();
        }

        /// <summary>
        /// Runs a sync only while neither frozen nor paused and while _dirty is set. Because _dirty
        /// clears only when the job finishes, later frames call Sync again, but those calls return
        /// null because of _isSyncing.
        /// </summary>
        void Update()
        {
            if (_frozen) {
                return;
            }
            if (_syncPaused) {
                return;
            }
            if (_dirty) {
                Sync();
            }
        }

        /// <summary>
        /// Pops bones from the last index down so the remaining keys keep their positions, rebuilds
        /// the indexes, then destroys this GameObject. Destroy is used in play mode and
        /// DestroyImmediate in edit mode, where Unity does not allow Destroy.
        /// </summary>
        internal void DestroyRig()
        {
            for (int i = Skeleton.Count - 1; i >= 0; i--)
            {
                BoneItem bi = Skeleton.Pop<BoneItem>(Skeleton.Keys[i], false);
                bi.DestroyBone();
            }
            
            Skeleton.RebuildIndexes();

            // The explicit check uses Unity's overloaded null test, which also catches a component
            // or object that has already been destroyed.
            if (this != null && gameObject != null) {                
                if (Application.isPlaying) {
                    Destroy(gameObject);
                }
                else {
                    DestroyImmediate(gameObject);
                }
            }
        }

        /// <summary>
        /// Collects the skinned renderers under every cloth, hair, eye and part item of the avatar.
        /// The renderer search under those items skips inactive objects. From mesh items it takes
        /// only renderers whose lowercased names contain "teeth", "mouth" or "tongue", including
        /// inactive ones. Requires avatarItem to resolve.
        /// </summary>
        internal void RebuildDependentSMRs()
        {
            ClothItem[] cis = avatarItem.gameObject.GetComponentsInChildren<ClothItem>(true);
            HairItem[] his = avatarItem.gameObject.GetComponentsInChildren<HairItem>(true);
            EyeItem[] eis = avatarItem.gameObject.GetComponentsInChildren<EyeItem>(true);
            PartItem[] pis = avatarItem.gameObject.GetComponentsInChildren<PartItem>(true);
            MeshItem[] mis = avatarItem.gameObject.GetComponentsInChildren<MeshItem>(true);
            _dependentSMRs.Clear();
            foreach (var ci in cis)
            {
                SkinnedMeshRenderer[] cismrs = ci.GetComponentsInChildren<SkinnedMeshRenderer>();
                _dependentSMRs.AddRange(cismrs);
            }
            foreach (var hi in his)
            {
                SkinnedMeshRenderer[] hismrs = hi.GetComponentsInChildren<SkinnedMeshRenderer>();
                _dependentSMRs.AddRange(hismrs);
            }
            foreach (var ei in eis)
            {
                SkinnedMeshRenderer[] eismrs = ei.GetComponentsInChildren<SkinnedMeshRenderer>();
                _dependentSMRs.AddRange(eismrs);
            }
            foreach (var pi in pis)
            {
                SkinnedMeshRenderer[] pismrs = pi.GetComponentsInChildren<SkinnedMeshRenderer>();
                _dependentSMRs.AddRange(pismrs);
            }
            foreach (var mi in mis)
            {
                SkinnedMeshRenderer[] mismrss = mi.GetComponentsInChildren<SkinnedMeshRenderer>(true);
                foreach (var m in mismrss) {
                    string lm = m.name.ToLower();
                    if (lm.Contains("teeth") || lm.Contains("mouth") || lm.Contains("tongue")) {
                        _dependentSMRs.Add(m);
                    }
                }
            }
        }

        /// <summary>
        /// Adds every bone GameObject found under RootBoneGO to Skeleton in depth-first order. A
        /// GameObject without a BoneItem gets one, bound to this rig and initialised with its
        /// scrubbed name. Existing BoneItems are added as they are, without setting rigItem.
        /// </summary>
        public void GatherBones()
        {
            List<GameObject> ol = GatherBonesRecursive(RootBoneGO);
            foreach (GameObject go in ol)
            {
                BoneItem bi = go.GetComponent<BoneItem>();
                if (bi == null) {
                    bi = go.AddComponent<BoneItem>();
                    bi.rigItem = this;
                    bi.DiscoverInit(BradazaUtils.Scrub(go.name), BradazaGuid);
                }
                Skeleton.Add(bi.BradazaGuid, bi);
            }
        }

        public void AppendBone(BoneItem bi)
        {
            Skeleton.Add(bi.BradazaGuid, bi);
        }

        public void AppendBones(BoneItem[] bis)
        {
            foreach (BoneItem bi in bis)
            {
                Skeleton.Add(bi.BradazaGuid, bi);
            }
        }

        /// <summary>
        /// Depth-first, parent before children. An object carrying a Renderer or MeshFilter is left
        /// out together with its whole subtree. Inactive children are skipped, but the starting
        /// object is included even when inactive. A null start gives an empty list.
        /// </summary>
        protected List<GameObject> GatherBonesRecursive(GameObject _go)
        {
            List<GameObject> ol = new List<GameObject>();
            if (_go != null) {
                if (_go.GetComponent<Renderer>() != null ||
                   _go.GetComponent<MeshFilter>() != null)
                {
                    return ol;
                }
                ol.Add(_go);
                foreach (Transform t in _go.transform)
                {
                    if (t == null || !t.gameObject.activeSelf) {
                        continue;
                    }
                    ol.AddRange(GatherBonesRecursive(t.gameObject));
                }
            }
            return ol;
        }

        public BoneItem GetBoneItemByGuid(string _gid)
        {
            return Skeleton.Get<BoneItem>(_gid, false);
        }

        /// <summary>
        /// Linear scan that returns the first bone whose BradazaName matches exactly, or null.
        /// </summary>
        public BoneItem GetBoneItemByName(string _str)
        {
            foreach (BoneItem i in Skeleton.Values)
            {
                if (i.BradazaName == _str) return i;
            }
            return null;
        }

        /// <summary>
        /// Returns null when the map is missing, when the name is not mapped, or when the mapped
        /// guid is not in Skeleton.
        /// </summary>
        public BoneItem GetBoneItemByMecanimName(string mecanimName)
        {
            BoneItem bi = null;
            string guid = null;
            if (mecanimIdToBoneId != null && mecanimIdToBoneId.TryGetValue(mecanimName, out guid)) {
                bi = GetBoneItemByGuid(guid);
            }
            return bi;
        }

        /// <summary>
        /// Looks up each bone's name among the map's values and stores the matching key as its
        /// MecanimMapping. Bones whose names are not in the map keep their current mapping.
        /// </summary>
        internal void MapGen3BonesToMecanim()
        {
            if (Skeleton.Count < 1) return;
            StringStringDict sd = Gen3ToMecanim.GetMap();
            foreach (BoneItem bi in Skeleton.Values)
            {
                if (sd.ContainsValue(bi.BradazaName) )
                {
                    bi.MecanimMapping = sd.GetKeyByValue(bi.BradazaName);
                }
            }
        }

        /// <summary>
        /// The transform must carry a BoneItem, otherwise reading its guid fails.
        /// </summary>
        public int GetIndexByTransform(Transform _tran)
        {
            BoneItem bi = _tran.gameObject.GetComponent<BoneItem>();
            return Skeleton.GetIndex(bi.BradazaGuid);
        }

        public int GetIndexByName(string boneName)
        {
            BoneItem bi = GetBoneItemByName(boneName);
            if (bi == null) return -1;
            return Skeleton.GetIndex(bi.BradazaGuid);
        }

        public int GetIndexByGuid(string boneGuid)
        {
            return Skeleton.GetIndex(boneGuid);
        }

        /// <summary>
        /// On a miss, index is set to 0 rather than -1, so callers must check the return value
        /// before using index.
        /// </summary>
        public bool TryGetBoneItemAndIndexByGuid(string boneGuid, out BoneItem boneItem, out int index)
        {
            index = Skeleton.GetIndex(boneGuid);
            if (index > -1) {
                boneItem = Skeleton.GetItemAtIndex<BoneItem>(index);
                return true;
            } else {
                boneItem = null;
                index = 0;
                return false;
            }
        }

        /// <summary>
        /// The array follows Skeleton's index order, so entry i is the bone at GetIndexByGuid
        /// position i.
        /// </summary>
        public GameObject[] GetBoneArray()
        {
            if (Skeleton == null) throw new Exception ("Rig skeleton is null");
            GameObject[] goa = new GameObject[Skeleton.Count];
            for (int i = 0; i < Skeleton.Count; i++)
            {
                goa[i] = ((BoneItem)Skeleton.Values[i]).gameObject;
            }
            return goa;
        }

        public Transform[] GetBoneArrayTransforms()
        {
            if (Skeleton == null) throw new Exception ("Rig skeleton is null");
            Transform[] goa = new Transform[Skeleton.Count];
            for (int i = 0; i < Skeleton.Count; i++)
            {
                goa[i] = ((BoneItem)Skeleton.Values[i]).gameObject.transform;
            }
            return goa;
        }

        /// <summary>
        /// Builds the shared material from Unity's internal colored shader with source-alpha
        /// blending and depth writes off. HideAndDontSave keeps it out of saved scenes and away
        /// from scene unloads.
        /// </summary>
        static void CreateLineMaterial()
        {
            if (!OutlineMaterial)
            {
                // Unity has a built-in shader that is useful for drawing
                // simple colored things.
                var shader = Shader.Find("Hidden/Internal-Colored");
                OutlineMaterial = new Material(shader);
                OutlineMaterial.hideFlags = HideFlags.HideAndDontSave;
                OutlineMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                OutlineMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                OutlineMaterial.SetInt("_Cull", 8);
                OutlineMaterial.SetInt("_ZWrite", 0);
            }
        }

        /// <summary>
        /// Draws a red line from each bone to its parent transform, skipping the root, which may
        /// have no bone parent. Nothing is drawn when DrawBones is off.
        /// </summary>
        void OnDrawGizmos()
        {
            if (!DrawBones) {
                return;
            }
            Gizmos.color = Color.red;
            foreach (BoneItem bi in Skeleton.Values)
            {
                if (bi.gameObject == RootBoneGO) {
                    continue;
                }
                Vector3 start = bi.transform.position;
                Vector3 end = bi.transform.parent.position;
                Gizmos.DrawLine(start, end);
            }
        }

        /// <summary>
        /// Unity mesh and transform changes must happen on the main thread. Off the main thread the
        /// work is handed to the dispatcher and this call returns before it has run.
        /// </summary>
        internal void LoadMorphedRig (RigManager.MorphedRig morphedRig, SkinnedMeshRenderer smr, List<SkinnedMeshRenderer> dependentSMRs = null, PostLoadMorphedRig callback = null, int parentJobId = -1)
        {
            if (BradazaManager.OnMainThread()) {
                LoadMorphedRigInternal(morphedRig, smr, dependentSMRs, callback, parentJobId);
            } else {
                TALSALIODispatcher.Invoke(()=>{LoadMorphedRigInternal(morphedRig, smr, dependentSMRs, callback, parentJobId);}, false);
            }
        }

        /// <summary>
        /// Bone i of the renderer receives morphedRig.localPositions[i], so smr.bones must be in
        /// the same slot order and must not be longer than that array. Bindposes are written only
        /// when mustUpdateBindpose is set, and sharedMesh is reassigned so the renderer picks up
        /// the changed mesh.
        /// </summary>
        private void LoadMorphedRigInternal (RigManager.MorphedRig morphedRig, SkinnedMeshRenderer smr, List<SkinnedMeshRenderer> dependentSMRs = null, PostLoadMorphedRig callback = null, int parentJobId = -1)
        {
            Mesh omesh = smr.sharedMesh;
            
            Transform[] transforms = smr.bones;
            for (int i = 0; i < transforms.Length; i++)
            {
                transforms[i].localPosition = morphedRig.localPositions[i];
            }

            if (morphedRig.mustUpdateBindpose)
            {
                omesh.bindposes = morphedRig.bindposes;
            }
            smr.sharedMesh = omesh;

            // When morph state changed, the human avatar is regenerated first, and dependent
            // meshes get the new bindposes only if that succeeds; a failure passes null to the
            // callback. When nothing changed, dependent bindposes are written at once and the
            // callback gets the rig.
            if (IsDirty ())
            {
                avatarItem.AnimationManager.GenerateHumanAvatar((success)=>{
                    if (!success) {
                        Debug.LogWarning("GenerateHumanAvatar failed, did you delete your AvatarItem?");
                        if (callback != null) {
                            callback(null);
                        }
                        return;
                    }
                    if (dependentSMRs != null) {
                        foreach (var dsmr in dependentSMRs)
                        {
                            Mesh dom = dsmr.sharedMesh;
                            dom.bindposes = morphedRig.bindposes;
                            dsmr.sharedMesh = dom;
                        }
                    }
                    if (callback != null) {
                        callback(morphedRig);
                    }
                });
            } else {
                if (dependentSMRs != null) {
                    foreach (var dsmr in dependentSMRs)
                    {
                        Mesh dom = dsmr.sharedMesh;
                        dom.bindposes = morphedRig.bindposes;
                        dsmr.sharedMesh = dom;
                    }
                }
                if (callback != null) {
                    callback(morphedRig);
                }
            }
        }

        /// <summary>
        /// Adding a guid that is already linked changes nothing and does not mark the rig dirty.
        /// </summary>
        internal void LinkMorphableItem (MorphableItem morphableItem, bool markDirty = true)
        {
            if (morphableItems.ContainsKey(morphableItem.BradazaGuid)) {
                // Already there
            } else {
                morphableItems[morphableItem.BradazaGuid] = morphableItem;
                if (markDirty) {
                    _dirty = true;
                }
            }
        }
        /// <summary>
        /// Also forgets the morphable's last recorded value, so a later relink is treated by
        /// IsDirty as a new morphable.
        /// </summary>
        internal void UnlinkMorphableItem (MorphableItem morphableItem, bool markDirty = true)
        {
            if (!morphableItems.ContainsKey(morphableItem.BradazaGuid)) {
            } else {
                morphableItems.RemoveKey (morphableItem.BradazaGuid);
                if (_lastMorphValues.ContainsKey(morphableItem.BradazaGuid)) {
                    _lastMorphValues.Remove(morphableItem.BradazaGuid);
                }
                if (markDirty) {
                    _dirty = true;
                }
            }
        }

        /// <summary>
        /// Points every bone in Skeleton back at this rig, both by guid and by reference.
        /// </summary>
        public void ReparentBoneItems()
        {
            for (int i = 0; i < Skeleton.Count; i++)
            {
                BoneItem bi = (BoneItem)Skeleton.Values[i];
                bi.parentRig = BradazaGuid;
                bi.rigItem = this;
            }
        }

        /// <summary>
        /// Returns null without doing anything while quitting, before native init, while paused,
        /// disabled or without an avatar, or while a sync is already in progress. Otherwise it
        /// returns the parent job, which completes once the morphed rig has been loaded.
        /// </summary>
        public ApiJobNoResult Sync(ImmediateSyncCallback callback = null, int parentJobId = -1)
        {
            if (BradazaManager.IsQuitting || !BradazaManager.IsNativeInitialized()) {
                return null;
            }
            if (_syncPaused) {
                return null;
            }
            if (!_run || avatarItem == null) {
                return null;
            }
            if (_isSyncing) {
                return null;
            }

            _isSyncing = true;

            // A no-op job that acts as the parent of the T-pose load. It stays frozen until the
            // load callback completes it and thaws it.
            ApiJobNoResult job = new ApiJobNoResult();
            job.parentId = parentJobId;
            job.name = "RigItem.Sync:" + BradazaGuid;
            job.functionNoOp = true;
            job.Freeze();
            job.OnJobDone += (Job __) => {
                _isSyncing = false;
                _dirty = false;
            };
            MainQueue.Instance.Push(job);

            // Loads the T-pose under this job's id. Recalculate reads the resulting bone pose, so
            // it must wait for this load.
            var tposeJob = avatarItem.AnimationManager.LoadTPose(false, job.id);

            tposeJob.mainThread = true;

            // Order matters here: Recalculate builds morphedRig first, the dependent renderer list
            // is refreshed next, and only then is the rig loaded onto the body renderer.
            tposeJob.OnJobFinally += (Job ___) =>
            {
                Recalculate();
                RebuildDependentSMRs();
                var smr = avatarItem.BodyManager.BaseFigure.BodyMeshItem.SMR;
                LoadMorphedRig(morphedRig, smr, _dependentSMRs, (mr)=>{
                    if (mr == null) {
                        Debug.LogWarning("Failed to generate morphed rig");
                        job.CompleteWithFailure();
                        job.Thaw();
                        if (callback != null) {
                            callback();
                        }
                        return;
                    }
                    // Height scale is recomputed from the new rig only when scaling is on and is
                    // set to account for morphables.
                    if (avatarItem.BodyManager.HeightScaleEnabled && !avatarItem.BodyManager.HeightScaleIgnoresMorphables) {
                        avatarItem.BodyManager.RecalcHeightScale();
                    }

                    var dsmrs = avatarItem.GetComponentsInChildren<MeshItem>();
                    foreach (var dsmr in dsmrs){
                        // Marks bounds dirty on every mesh item under the avatar, since the bone
                        // positions under their renderers may have moved.
                        dsmr.MarkBoundsDirty();
                    }
                    if (callback != null) {
                        callback();
                    }
                    job.CompleteWithSuccess();
                    job.Thaw();
                }, tposeJob.id);

                // Runs as soon as LoadMorphedRig returns, which can be before its callback has
                // fired.
                UpdateLastValues();
            };

            return job;

        }

        /// <summary>
        /// True when _dirty is set or any linked morphable's Value differs from its recorded one. A
        /// morphable with no record gets -1 stored and counts as dirty once. For example, a
        /// recorded 50 against a current 60 is dirty, while 50 against 50 is not. The loop stops at
        /// the first mismatch.
        /// </summary>
        protected bool IsDirty()
        {
            if (_dirty){
                return true;
            }
            bool ret = false;
            foreach (var kvp in morphableItems)
            {
                float fv = -1;
                if (!_lastMorphValues.TryGetValue(kvp.Value.BradazaGuid, out fv)) {
                    _lastMorphValues[kvp.Value.BradazaGuid] = -1; //first time, never add it so the next frame will always mismatch
                    ret = true; //if we dont have this morphable in our list of lastValues, mark dirty once since it might have been manually enabled
                    break;
                }
                if (!Mathf.Approximately (fv, kvp.Value.Value)) {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Records every linked morphable's current Value so the next IsDirty compares against this
        /// sync.
        /// </summary>
        protected void UpdateLastValues()
        {
            foreach (var kvp in morphableItems)
            {
                _lastMorphValues[kvp.Value.BradazaGuid] = kvp.Value.Value;
            }
        }

        //must sync first before using, otherwise rootbone could be wrong
        public Vector3 GetRootBonePosition()
        {
            // Estimates the root bone's morphed local position with Recalculate's blend, applied
            // to the root alone and following each morphable's own IsRigCoupled flag. Disabled
            // morphables are skipped. Without a mapping, the result is zero.
            if (originalTransformMap == null) {
                Debug.LogWarning("No mapping found for rigItem: "+BradazaGuid+"=>"+BradazaName+":"+name+" assuming root bone is at 0,0,0");
                return Vector3.zero;
            }
            var t = originalTransformMap.root;
            var guid = t.id;
            float totalWeight = 0;
            BoneShiftWeight bw = new BoneShiftWeight();
            BoneTarget bt = new BoneTarget(); 
            bt.offset = Vector3.zero;
            bw.id = guid;
            bw.totalDistance = 0;
            foreach (var kvp in morphableItems)
            {
                var mi = kvp.Value;
                if (!mi.enabled) {
                    continue;
                }
                float srcValue = mi.Value / 100;
                totalWeight += srcValue;
            }
            foreach (var kvp in morphableItems)
            {
                var mi = kvp.Value;
                if (!mi.enabled) {
                    continue;
                }
                // Morphables with an empty or missing target graph take no part in the blend.
                if (mi.rigTarget == null || mi.rigTarget.graph == null || mi.rigTarget.graph.Count <= 0) {
                    continue;
                }
                float srcValue = mi.Value / 100;
                float actualValue = srcValue;
                // An uncoupled morphable's weight is scaled by its share of the summed weights.
                // For example, two Values of 50 give a total of 1.0, so each weight is 0.5 × 0.5 =
                // 0.25.
                if (!mi.IsRigCoupled) 
                {
                    actualValue *= (srcValue / totalWeight);
                }
                var tgraph = mi.rigTarget.graph;
                // Every morphable that has a graph must contain the root guid, otherwise this
                // throws.
                if (!tgraph.ContainsKey(guid)) {
                    Debug.LogError("Unable to locate root bone guid: "+guid+" in graph for gameObject: "+mi.name+" of morphable: "+mi.BradazaName+" of guid: "+mi.BradazaGuid);
                    throw new UnityException("Failed to locate root bone on morphableItem.rigTarget");
                }
                var nt = tgraph[guid];
                var bi = guid;
                var ot = originalTransformMap[bi];
                Vector3 pos = Vector3.LerpUnclamped(ot.localPosition, nt.localPosition, actualValue);
                float distance = (pos - ot.localPosition).magnitude;
                bw.totalDistance += distance;
                bw.targetDistance[mi.BradazaGuid] = distance;
            }
            foreach (var kvp in morphableItems)
            {
                var mi = kvp.Value;
                if (!mi.enabled) {
                    continue;
                }
                if (mi.rigTarget == null || mi.rigTarget.graph == null || mi.rigTarget.graph.Count <= 0) {
                    continue;
                }
                float srcValue = mi.Value / 100;
                var nt = mi.rigTarget.graph[guid];
                var bi = guid;
                var ot = originalTransformMap[bi];
                float actualValue = 0;
                // Coupled morphables use their own Value/100. Uncoupled ones use their share of
                // the total root shift distance times Value/100, and get 0 when the total distance
                // is zero.
                if (!mi.IsRigCoupled) 
                {
                    if (bw.totalDistance > 0) {
                            actualValue = (bw.targetDistance[mi.BradazaGuid] / bw.totalDistance);
                        }
                        actualValue *= srcValue;
                } else {
                    actualValue = srcValue;
                }

                // For example, with an original root at (0,1,0), a target at (0,1.2,0) and Value
                // 50, the lerp gives (0,1.1,0) and the offset gains (0,-0.1,0), so the result is
                // (0,1.1,0).
                bt.offset += ot.localPosition - Vector3.LerpUnclamped(ot.localPosition, nt.localPosition, actualValue);
                
            }
            Vector3 pos2 = originalTransformMap[guid].localPosition - bt.offset;
            return pos2;
        }

        /// <summary>
        /// Rebuilds morphedRig from originalTransformMap plus every enabled morphable with Value
        /// above zero; skipped only when nothing changed and a morphedRig of the current bone count
        /// already exists.
        /// </summary>
        protected void Recalculate()
        {   
            // Skips the rebuild only when nothing is dirty and the existing morphedRig already has
            // one slot per current bone.
            if (!IsDirty() && morphedRig != null && morphedRig.localPositions != null && morphedRig.localPositions.Length == BoneCount) {
                return;
            }

            // Sums Value/100 over enabled morphables with a positive Value. A zero total means
            // that no morph applies.
            float totalWeight = 0;
            foreach (var kvp in morphableItems)
            {
                var mi = kvp.Value;
                if (!mi.enabled || mi.Value <= 0) {
                    continue;
                }
                float srcValue = mi.Value / 100;
                totalWeight += srcValue;
            }
            // Offsets are created once, one per bone in originalTransformMap, and zeroed on later
            // runs so they do not carry over.
            if (boneTargets == null || boneTargets.Count <= 0) {
                boneTargets = new Dictionary<string, BoneTarget>();
                foreach (var ot in originalTransformMap) {
                    BoneTarget bt = new BoneTarget(); 
                    bt.offset = Vector3.zero;
                    boneTargets[ot.id] = bt;
                }
            } else {
                foreach (var kvp in boneTargets)
                {
                    kvp.Value.offset = Vector3.zero;
                }
            }
            // Arrays are sized from BoneCount and reallocated when bones appended later through
            // AppendBones change the count.
            if (morphedRig == null || morphedRig.localPositions == null || morphedRig.localPositions.Length != BoneCount) {
                morphedRig = new RigManager.MorphedRig();
                morphedRig.bindposes = new Matrix4x4[BoneCount];
                morphedRig.localPositions = new Vector3[BoneCount];
                morphedRig.worldOffsets = new Vector3[BoneCount];
                morphedRig.localOffsets = new Vector3[BoneCount];
                morphedRig.localRotations = new Quaternion[BoneCount];
            }
            // Resets every slot to the unmorphed pose. Each bindpose is the inverse of the
            // original bone's world position and rotation at unit scale.
            for (int i = 0; i < BoneCount; i++)
            {
                var ot = originalTransformMap.GetBySlot(i);
                var bi = ot.id;
                morphedRig.localPositions[i] = originalTransformMap[bi].localPosition;
                morphedRig.worldOffsets[i] = Vector3.zero;
                morphedRig.localOffsets[i] = Vector3.zero;
                morphedRig.localRotations[i] = originalTransformMap[bi].localRotation;

                morphedRig.bindposes[i] = Matrix4x4.identity;
                morphedRig.bindposes[i].SetTRS(ot.position, ot.rotation, Vector3.one);
                morphedRig.bindposes[i] = morphedRig.bindposes[i].inverse;
            }

            if (perBoneShifts == null) {
                perBoneShifts = new Dictionary<string, BoneShiftWeight>();
            } else {
                foreach (var kvp in perBoneShifts) {
                    kvp.Value.targetDistance.Clear();
                    kvp.Value.totalDistance = 0;
                }
            }

            // The target graph is cloned once and afterwards overwritten from the original graph,
            // so shifts from earlier runs never stack.
            if (targetTransformMap == null || targetTransformMap.Count <= 0) {
                targetTransformMap = originalTransformMap.Clone();
            } else {
                foreach (var ot in originalTransformMap) {
                    targetTransformMap[ot.id].CopyValues(ot);
                }
            }
            // With no active morphs, morphedRig stays at the original pose and mustUpdateBindpose
            // keeps its previous value.
            if (totalWeight <= Mathf.Epsilon) {
                //no morphs enabled, skip out
                 return;
            } 

            // With rigCoupledMode true, every morphable moves each bone by its own Value/100
            // toward its target, with no normalising across morphables.
            bool rigCoupledMode = true;
            foreach (var kvp in morphableItems)
            {
                var mi = kvp.Value;
                if (!mi.enabled || mi.Value <= 0) {
                    continue;
                }
                if (mi.rigTarget == null || mi.rigTarget.graph == null) {
                    continue;
                }
                float srcValue = mi.Value / 100;
                float actualValue = srcValue;
                if (!rigCoupledMode) 
                {
                    actualValue *= (srcValue / totalWeight);
                }
                // Records, for every bone in this morphable's target graph, how far the morph
                // moves it, both as a per-morphable entry and in the bone's running total.
                foreach (var nt in mi.rigTarget.graph)
                {
                    var ot = originalTransformMap[nt.id];
                    Vector3 pos = Vector3.LerpUnclamped(ot.localPosition, nt.localPosition, actualValue);
                    float distance = (pos - ot.localPosition).magnitude;
                    BoneShiftWeight bw;
                    if (!perBoneShifts.TryGetValue(nt.id, out bw)) {
                        bw = new BoneShiftWeight();
                        bw.id = nt.id;
                        bw.totalDistance = 0;
                        perBoneShifts[nt.id] = bw;
                    }
                    bw.totalDistance += distance;
                    bw.targetDistance[mi.BradazaGuid] = distance;
                    perBoneShifts[nt.id] = bw;
                }
            }

            foreach (var kvp in morphableItems)
            {
                var mi = kvp.Value;
                if (!mi.enabled || mi.Value <= 0) {
                    continue;
                }
                if (mi.rigTarget == null || mi.rigTarget.graph == null) {
                    continue;
                }
                float srcValue = mi.Value / 100;
                foreach (var nt in mi.rigTarget.graph)
                {
                    var bi = nt.id;
                    var ot = originalTransformMap[bi];
                    BoneTarget bt;
                    // Bones present in a target graph but absent from the original set get a new
                    // accumulator here.
                    if (!boneTargets.TryGetValue(bi, out bt)) {
                        bt = new BoneTarget();
                        boneTargets[bi] = bt;
                    }
                    // The first pass added an entry for every bone in this same graph, so this
                    // lookup finds one.
                    var bw = perBoneShifts[bi];
                    float actualValue = 0;
                    if (!rigCoupledMode) 
                    {
                        if (bw.totalDistance > 0) {
                            actualValue = (bw.targetDistance[mi.BradazaGuid] / bw.totalDistance);
                        }
                        actualValue *= srcValue;
                    } else {
                        actualValue = srcValue;
                    }
                    // Accumulates original minus blended position. For example, original (0,1,0)
                    // with target (0,1.2,0) at Value 50 adds (0,-0.1,0), and a second morph at
                    // Value 100 toward (0,0.9,0) adds (0,0.1,0), for a net shift of zero.
                    bt.offset += ot.localPosition - Vector3.LerpUnclamped(ot.localPosition, nt.localPosition, actualValue);
                }
            }
            
            // Subtracting the accumulated offset gives the original position plus the sum of every
            // morph's shift. The result is written into each bone slot in originalTransformMap
            // slot order.
            for (int i = 0; i < BoneCount; i++)
            {
                var ot = originalTransformMap.GetBySlot(i);
                var bi = ot.id;
                var n = Skeleton[bi].name;
                BoneTarget bt;
                if (boneTargets.TryGetValue(bi, out bt)) {
                    targetTransformMap[bi].localPosition -= bt.offset;
                } else {
                    Debug.LogWarning("Can't locate bt for bone: "+bi+" => "+n);
                }
                morphedRig.localPositions[i] = targetTransformMap[bi].localPosition;
            }

            // Rebuilds each bindpose from the target graph's position and the original rotation,
            // then inverts it, matching the form of the reset pass.
            for (int i = 0; i < BoneCount; i++)
            {
                var ot = originalTransformMap.GetBySlot(i);
                var bi = ot.id;
                var nt = targetTransformMap[bi];
                if (!rigCoupledMode) {
                    nt = originalTransformMap[bi];
                }
                morphedRig.bindposes[i].SetTRS(nt.position, ot.rotation, Vector3.one);
                morphedRig.bindposes[i] = morphedRig.bindposes[i].inverse;
            }
            // Tells LoadMorphedRigInternal to write these bindposes onto the mesh.
            morphedRig.mustUpdateBindpose = true;
        }

        /// <summary>
        /// Running position offset for one bone; Recalculate zeroes it at the start of each run.
        /// </summary>
        protected class BoneTarget
        {
            public string guid = "";
            public Vector3 offset = Vector3.zero;
        }

        /// <summary>
        /// One bone's total shift distance and each morphable's part of it, keyed by morphable
        /// guid.
        /// </summary>
        protected class BoneShiftWeight
        {
            public string id = "";
            public float totalDistance = 0;
            public Dictionary<string, float> targetDistance = new Dictionary<string, float>();
        }

        /// <summary>
        /// Grafts onto this rig the bones that CompareRigs lists in NotInSrc. Bones whose guid is
        /// already here are skipped. A bone with the same name as one here is cloned beside it,
        /// under the same parent, only when both parents match by absence, name or guid. Otherwise
        /// the bone is cloned under this rig's counterpart of its original parent, found by guid
        /// and then by name. Each cloned subtree is marked supplemental and appended to Skeleton.
        /// </summary>
        public void AttachSupplementalRig (RigItem other, bool destroyOther = false)
        {
            if (SupplementalRigItems.ContainsKey(other.BradazaGuid)){
                return;
            }
   
            RigUtils.CompareRigsResult result = RigUtils.CompareRigs(this, other);

            Dictionary<BoneItem, BoneItem> bim = new Dictionary<BoneItem, BoneItem>();

            foreach (BoneItem bi in result.NotInSrc) {

                Transform origSrcParentTransform = bi.transform.parent;
                BoneItem origSrcParentBone = (origSrcParentTransform != null) ? origSrcParentTransform.GetComponent<BoneItem>() : null;
                BoneItem toParent = null;
                Transform toTransform = null;

                BoneItem mbi = GetBoneItemByGuid(bi.BradazaGuid);

                if (mbi != null) { //some rigitem has already been merged here someway, link bones up
                    continue; //the bone and its parents are already on this rig
                }

                mbi = GetBoneItemByName(bi.BradazaName);
                
                if (mbi != null) { //this will also return null if not found

                    toTransform = mbi.transform.parent;
                    if (toTransform != null) {
                        toParent = toTransform.GetComponent<BoneItem>();
                    }

                    bool matchingBone = false;
                    //if neither bone has a parent, merge to root
                    if (toParent == null && origSrcParentBone == null) {
                        matchingBone = true;
                    }
                    else if (toParent == null || origSrcParentBone == null) {
                        matchingBone = false;
                    }
                    else if (!matchingBone && toParent.name == origSrcParentBone.name) {
                        matchingBone = true;
                    }
                    else if (!matchingBone && toParent.GetComponent<BoneItem>().BradazaGuid == origSrcParentBone.GetComponent<BoneItem>().BradazaGuid) {
                        matchingBone = true;
                    }
                    
                    if (!matchingBone) {
                        Debug.LogWarning("Failed to find matching parent for this other bone: "+mbi.BradazaName+" => "+mbi.BradazaGuid);
                        continue;
                    }

                    // Instantiate copies the whole subtree of the other bone, so every BoneItem
                    // below it is also marked and appended.
                    BoneItem mbic = Instantiate(bi, toTransform);
                    BoneItem[] mbics = mbic.GetComponentsInChildren<BoneItem>();
                    foreach (BoneItem wbb in mbics) {
                        wbb.IsSupplemental = true;
                    }
                    AppendBones(mbics);

                    continue;
                }

                if (origSrcParentBone == null) {
                    Debug.LogWarning("Other bone: "+bi.BradazaName+" => "+bi.BradazaGuid+" has no parent, can't merge");
                    continue;     
                }

                mbi = GetBoneItemByGuid (origSrcParentBone.BradazaGuid);
                if (mbi == null) {
                    mbi = GetBoneItemByName (origSrcParentBone.BradazaName);
                }

                if (mbi == null) {
                    Debug.LogWarning("Other bone: "+bi.BradazaName+" => "+bi.BradazaGuid+" has no matching parent, can't merge");
                    continue;
                }

                //we have a root bone and a mappable root bone, lets make this bone
                toTransform = mbi.transform;
                BoneItem mbix = Instantiate(bi, toTransform);
                // Resets the name to the source bone's, dropping the suffix Unity adds to
                // instantiated copies, so later name lookups still match.
                mbix.name = bi.name;
                BoneItem[] mbixs = mbix.GetComponentsInChildren<BoneItem>();
                foreach (BoneItem wbb in mbixs) {
                    wbb.IsSupplemental = true;
                }
                AppendBones(mbixs);

            }

            // The other rig's game object goes with its bones. DestroyImmediate is used in the
            // editor even during play mode.
            if (destroyOther) {
                if (Application.isEditor) {
                    GameObject.DestroyImmediate(other.gameObject);
                } else {
                    GameObject.Destroy(other.gameObject);
                }
            }
        }

        //removes bones from a skeleton that are supplemental and have no one linked to them
        public void PruneReleasedBones()
        {
            // Walks from the last index down so RemoveAt does not shift entries that are still to
            // be checked. Keys and Values are edited directly, so the indexes are rebuilt once,
            // and only if something was removed.
            bool required = false;
            for (int i = Skeleton.Values.Count - 1; i >=0 ; i--) {
                BoneItem bi = Skeleton.Values[i] as BoneItem;
                if (bi.IsSupplemental) {
                    // A supplemental bone is released when its ReferenceCount is zero or below.
                    // Its GameObject is destroyed with Destroy in play mode and DestroyImmediate
                    // otherwise.
                    if (bi.ReferenceCount() <= 0) {
                        required = true;
                        if (Application.isPlaying) {
                            GameObject.Destroy(bi.gameObject);
                        } else {
                            GameObject.DestroyImmediate(bi.gameObject);
                        }
                        Skeleton.Keys.RemoveAt(i);
                        Skeleton.Values.RemoveAt(i);
                    }
                }
            }
            if (required) {
                Skeleton.RebuildIndexes();
            }
        }

    }
}
