/*
 * Loads a morph onto a GameObject as a MorphableItem component, or reuses an item already there
 * with the same guid. The constructor picks the path. For an existing item it sets the item's
 * value and completes after a component refresh. For a new item with no supplied container, it
 * adds a record fetch as a dependency, and the fetch callback stores the fetched container in the
 * shared result. Execute runs on the main thread, converts the container into item data against
 * the rig, then builds and configures the component in the conversion's callback. Project queues a
 * separate job that requests a projection onto one target mesh and converts the returned morph.
 */
using Google.Protobuf.Collections;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Bradaza.Core;
using Bradaza.Utils;


namespace Bradaza.Asset
{
    public class MorphableLoadJob : ApiJobWithResult<MorphableLoadJob.MorphableLoadResult, Loader.LoadError>
    {
        /// <summary>
        /// Inputs for one load. guid selects the morph and amount is written to the item's Value. A
        /// preset container lets the constructor skip the record fetch.
        /// </summary>
        public class MorphableLoadOptions
        {
            public String guid;
            public float amount = 0;
            public GameObject gameObject;
            public bool allowProjection = true;
            public String maskGuid;
            public RigItem rigItem = null;
            public bool refresh = false;


            internal PrimitiveMorphableContainer container;
        }

        /// <summary>
        /// Result shared by the constructor, the fetch callback and Execute. gameObject, container
        /// and rigItem start as copies of the options, and morphableItem is filled once an item is
        /// found or created.
        /// </summary>
        public class MorphableLoadResult
        {
            public GameObject gameObject;
            public MorphableItem morphableItem;
            public RigItem rigItem = null;


            internal PrimitiveMorphableContainer container;
        }

        private readonly MorphableLoadOptions param;
        private Loader.LoadError loadError;
        private MorphableLoadResult result;
        /// <summary>
        /// Set when the GameObject already carries a MorphableItem for this guid. Execute then
        /// returns at once without converting anything.
        /// </summary>
        private bool alreadyHasMorphableItem = false;
        internal Dictionary<string, PrimitiveMorphableContainer> containers = new Dictionary<string, PrimitiveMorphableContainer>();


        internal MorphableLoadJob(MorphableLoadOptions param)
        {
            this.param = param;

            this.result = new MorphableLoadResult
            {
                gameObject = param.gameObject,
                container = param.container,
                rigItem = param.rigItem,
            };


            // Only components directly on the GameObject are searched, not its children, and the
            // first item whose guid matches is used.
            if (this.result.gameObject != null)
            {
                MorphableItem[] existingMorphs = this.result.gameObject.GetComponents<MorphableItem>();
                foreach(MorphableItem existingMorph in existingMorphs)
                {
                    if(existingMorph.BradazaGuid == param.guid)
                    {
                        this.result.morphableItem = existingMorph;
                        break;
                    }
                }

                if (this.result.morphableItem != null)
                {
                    // A reused item only gets its Value updated; mask, projection, refresh and rig
                    // options are not reapplied. The refresh job is both a dependency and the
                    // condition this job completes after.
                    this.result.morphableItem.Value = this.param.amount;
                    ApiJobNoResult refreshJob = this.result.morphableItem.RefreshComponents(this.id);
                    DependsOn(refreshJob);
                    CompleteAfter(refreshJob);
                    this.alreadyHasMorphableItem = true;
                }
            }


            // Execute adds components and sets fields on Unity objects, so the job is flagged to
            // run on the main thread.
            name = "Morphable.Load:" + this.param.guid;
            mainThread = true;
            function = Execute;




            // A fetch is needed only when a new item must be built and the caller supplied no
            // container.
            if (!this.alreadyHasMorphableItem)
            {
                if (this.result.container == null)
                {
                    RecordJob fetchJob = RecordFetcher.Fetch(this.param.guid, popFromCache: true, debug: false, failIfMissingAsset: true, parentJobId: this.id);
                    fetchJob.OnJobFinally += (Job a) =>
                    {
                        // The guid must map to a primitive in the fetched record. A failed job, a
                        // null primitives map or a missing or null entry aborts this job, so Execute
                        // never sees a null container from this path.
                        if (a.wasSuccess == false || fetchJob.primitives == null || !fetchJob.primitives.TryGetValue(this.param.guid, out var fetched) || fetched == null)
                        {
                            UnityEngine.Debug.LogError("Failed to fetch morph: " + this.param.guid);
                            this.Abort();
                            return;
                        }

                        // The cast throws if the fetched primitive is not a
                        // PrimitiveMorphableContainer.
                        this.result.container = (PrimitiveMorphableContainer)fetchJob.primitives[this.param.guid];
                    };

                    // Execute reads result.container directly, so it relies on this fetch having
                    // run its callback first.
                    DependsOn(fetchJob);

                }
            }





        }

        public override Loader.LoadError GetError()
        {
            return this.loadError;
        }

        public override MorphableLoadResult GetResult()
        {
            return this.result;
        }


        /// <summary>
        /// Returns null on every path. When a GameObject is present, the conversion callback calls
        /// CompleteAfter on the component refresh, linking this job's finish to that refresh.
        /// </summary>
        protected bool? Execute(Job job)
        {
            if (this.alreadyHasMorphableItem)
            {
                return null;
            }


            // When no rig was supplied, the first RigItem found under the GameObject is used.
            // When no rig exists, the conversion runs without a rig target.
            if(this.result.rigItem == null && this.result.gameObject != null)
            {
                this.result.rigItem = this.result.gameObject.GetComponentInChildren<RigItem>();
            }
          
                    
            // The rig's rigTarget is passed when a rig was supplied or found, otherwise null. The
            // conversion is parented to this job.
            PrimitiveMorphableContainer.ConverMorphableJob dataJob = this.result.container.ConvertToMorphableItemData(this.result.rigItem != null ? this.result.rigItem.rigTarget : null, parentJobId: job.id);



            // With no GameObject there is nothing to attach to. The conversion job is marked
            // successful directly, no component is created, and result.morphableItem stays null.
            if (this.result.gameObject != null)
            {
                dataJob.OnJobDoneMain += (Job __) =>
                    {
                        MorphableItemData morphableItemData = dataJob.MorphableItemData;
                        

                    

                        this.result.morphableItem = this.result.gameObject.AddComponent<MorphableItem>();
                        this.result.morphableItem.SourceData = morphableItemData;
                        this.result.morphableItem.allowProjection = this.param.allowProjection;
                        // The item is frozen before its fields are filled in. It is thawed only in
                        // the OnJobDone handler of the refresh started at the end of this
                        // callback.
                        this.result.morphableItem.Freeze();
                        this.result.morphableItem.rigItem = this.result.rigItem;
                        this.result.morphableItem.BradazaGuid = this.param.guid;
                        this.result.morphableItem.BradazaName = this.result.container.primitiveName;

                        this.result.morphableItem.SourceMaskId = this.param.maskGuid;
                        this.result.morphableItem.Value = this.param.amount;
                        this.result.morphableItem.Refresh = this.param.refresh;


                        // Rig coupling and the projection flags below are copied from the
                        // container's MorphData.Info.
                        this.result.morphableItem.IsRigCoupled = this.result.container.MorphData.Info.RigCoupled;

                      



                        this.result.morphableItem.ignoreEyeProjection = result.container.MorphData.Info.IgnoreEyeProjection;
                        this.result.morphableItem.ignoreMouthPartProjection = result.container.MorphData.Info.IgnoreMouthPartProjection;
                        this.result.morphableItem.ignoreIndirectProjection = result.container.MorphData.Info.IgnoreIndirectProjection;


                        this.result.morphableItem.ignoreAllProjection = result.container.MorphData.Info.IgnoreAllProjection;
                        this.result.morphableItem.PairedMeshId = result.container.MorphData.Info.PairedMeshId;


                        // The Has flags come from the converted SourceData counts. For example,
                        // zero mesh targets sets HasMeshTargets to false and SourceMeshId to null.
                        this.result.morphableItem.HasMeshTargets = this.result.morphableItem.SourceData.MeshTargets.Count > 0;
                        this.result.morphableItem.HasRigTargets = this.result.morphableItem.SourceData.RigTargets.Count > 0;
                        this.result.morphableItem.HasMaterialTargets = this.result.morphableItem.SourceData.MaterialTargets.Count > 0;

                        // Index 0 of the container's mesh targets is read only when the converted
                        // data reports at least one mesh target.
                        this.result.morphableItem.SourceMeshId = (this.result.morphableItem.HasMeshTargets) ? this.result.container.MorphData.MeshTargets[0].MeshId : null;



                        // The name is lower-cased so the keyword checks below ignore case. For
                        // example, "Body_Heavy" becomes "body_heavy" and matches "heavy".
                        string lower = result.container.primitiveName.ToLower();

                        // Cleared before AddRange, so the item's regions end up equal to the
                        // container's list instead of accumulating.
                        this.result.morphableItem.CategoriesRegions.Clear();
                        this.result.morphableItem.CategoriesRegions.AddRange(result.container.MorphData.Info.CategoriesRegions);

                        // A rig target is built from the container's first rig target only when
                        // the morph has rig targets and a rig was found. The item is then linked
                        // into that rig.
                        if(this.result.morphableItem.HasRigTargets && this.result.rigItem != null)
                        {
                            this.result.morphableItem.rigTarget = new RigTarget(this.result.rigItem.rigTarget, this.result.container.MorphData.RigTargets[0]);
                            this.result.rigItem.LinkMorphableItem(this.result.morphableItem);
                        }

                        // A name containing "heavy" gets two muscle ranges, at Unity indices 39
                        // and 48, each with a minRange of -0.4.
                        if(lower.Contains("heavy"))
                        {
                            this.result.morphableItem.muscleRanges = new MorphableItem.MuscleRange[2];
                            this.result.morphableItem.muscleRanges[0] = new MorphableItem.MuscleRange();
                            this.result.morphableItem.muscleRanges[0].unityIndex = 39;
                            this.result.morphableItem.muscleRanges[0].minRange = -0.4f;

                            this.result.morphableItem.muscleRanges[1] = new MorphableItem.MuscleRange();
                            this.result.morphableItem.muscleRanges[1].unityIndex = 48;
                            this.result.morphableItem.muscleRanges[1].minRange = -0.4f;
                        }


                        // One specific guid gets the same two muscle ranges whatever its name. If
                        // both this and the "heavy" check match, the array is replaced with
                        // identical values.
                        if (this.param.guid.Equals("da2ceda2-90a4-42a3-ba23-d983749fc584"))
                        {
                            UnityEngine.Debug.Log("Applying muscle restriction for BRARIBEX figure morph");

                            this.result.morphableItem.muscleRanges = new MorphableItem.MuscleRange[2];
                            this.result.morphableItem.muscleRanges[0] = new MorphableItem.MuscleRange();
                            this.result.morphableItem.muscleRanges[0].unityIndex = 39;
                            this.result.morphableItem.muscleRanges[0].minRange = -0.4f;

                            this.result.morphableItem.muscleRanges[1] = new MorphableItem.MuscleRange();
                            this.result.morphableItem.muscleRanges[1].unityIndex = 48;
                            this.result.morphableItem.muscleRanges[1].minRange = -0.4f;
                        }


                        List<string> ignoreEyeProjectionKeyWords = new List<string>
                        {
                            "_eye"
                        };

                        List<string> ignoreRigProjectionKeyWords = new List<string>
                        {
                        };

                        // A name containing "_eye" sets ignoreIndirectProjection to true,
                        // overriding the value copied from Info above. The loop stops at the first
                        // matching keyword.
                        foreach(string keyWord in ignoreEyeProjectionKeyWords)
                        {
                            if(lower.Contains(keyWord))
                            {
                                UnityEngine.Debug.Log("Applying ignoreEyeProjection because we found a keyword: '" + keyWord + "'");
                                this.result.morphableItem.ignoreIndirectProjection = true;
                                break;
                            }
                        }

                        // A matching keyword clears the rig targets held in the container's
                        // MorphData, and the loop stops at the first match.
                        foreach (string keyWord in ignoreRigProjectionKeyWords)
                        {
                            if (lower.Contains(keyWord))
                            {
                                UnityEngine.Debug.Log("Clearing rig targets because we found a keyword: '" + keyWord + "'");
                                result.container.MorphData.RigTargets.Clear();
                                break;
                            }
                        }

                        // The refresh is parented to the conversion job. This load job completes
                        // after it, and the item is thawed in its OnJobDone handler.
                        ApiJobNoResult refresh = this.result.morphableItem.RefreshComponents(dataJob.id);
                        refresh.OnJobDone += (Job ___) =>
                            {
                                this.result.morphableItem.Thaw();
                            };
                        CompleteAfter(refresh);


                    };
            }
            else
            {
                dataJob.CompleteWithSuccess();
            }

            return null;
        }
        




        /// <summary>
        /// Sends a request to facs-api for the morph to be projected onto a target mesh, converts
        /// that morph into a full fledged morph in the Bradaza system and returns the image of that 
        /// morph with a projection job
        /// </summary>
        /// <param name="morphId">ideally the guid of a morph, but if there is no morph in Bradaza, the id of a PrimitiveMorph</param>
        /// <param name="sourceMeshId">a mesh guid or,  if the mesh is in the system, an asset id</param>
        /// <param name="targetMeshId">the name of the mesh to be projected onto.  neutral is the default</param>
        /// <param name="sourceMaskId">the name of a predefined mask, like 'face' or 'skin', etc.</param>
        /// <param name="refresh">
        /// directs facs-api to rebuild all aspects of the template record based on the source fields that are included, except the Mesh
        /// </param>
        /// <param name="parentJobId">default is -1, can be used for chaining jobs in the system.  This does not state one job to be dependent on another job's completion, just that it is a child of another job</param>
        /// <returns></returns>
        public static ProjectionJob Project (String morphId, String sourceMeshId, String targetMeshId, String sourceMaskId = null, bool refresh = false, int parentJobId = -1 )
        {
            // The job has no function of its own (functionNoOp). It finishes only from the interop
            // callback or the conversion started inside it.
            ProjectionJob projectionJob = new ProjectionJob();
            projectionJob.parentId = parentJobId;
            projectionJob.name = "Project:" + morphId + "," + sourceMeshId + "," + targetMeshId + "," + (sourceMaskId != null ? sourceMaskId: "");
            projectionJob.targetMeshId = targetMeshId;
            GenerateMorphableRequestInterOpEventArgs e = new GenerateMorphableRequestInterOpEventArgs();
            e.SourceMeshGuid = sourceMeshId;
            e.SourceMorphableGuid = morphId;
            e.SourceMeshMasksWeightsId = sourceMaskId;
            // Exactly one target mesh is requested, and the callback reads GeneratedMorphs under
            // that same id.
            e.TargetMeshGuids.Add(targetMeshId);
            e.Refresh = refresh;
            e.CallBack = delegate (GenerateMorphableRequestInterOpEventArgs args)
            {
                if (args.Status == OperationStatus.Completed)
                {
                    projectionJob.targetMorphableContainer = args.GeneratedMorphs[targetMeshId];
                    PrimitiveMorphableContainer.ConverMorphableJob convertJob = projectionJob.targetMorphableContainer.ConvertToMorphableItemData(null, null, true, projectionJob.id);
                    convertJob.OnJobDone += delegate (Job __)
                    {
                        bool? wasSuccess = __.wasSuccess;
                        // wasSuccess is nullable, so both null and false count as failure.
                        // targetMorphableItemData is set only on success.
                        if (wasSuccess != true)
                        {
                            projectionJob.CompleteWithFailure();
                        }
                        else
                        {
                            projectionJob.targetMorphableItemData = convertJob.MorphableItemData;
                            projectionJob.CompleteWithSuccess();
                        }
                    };
                }
                else
                {
                    UnityEngine.Debug.LogError("Failed to finish morph projection");
                    projectionJob.CompleteWithFailure();
                }
            };
            projectionJob.functionNoOp = true;
            // The job is queued before the request is sent, and its id is passed along with the
            // request.
            MainQueue.Instance.Push(projectionJob);
            SingletonSimple<InterOpQueueManager>.Instance.RequestTask(e, projectionJob.id);
            return projectionJob;
        }
    }


    /// <summary>
    /// Carries the projection's output. targetMorphableItemData is filled only when the conversion
    /// succeeded.
    /// </summary>
    public class ProjectionJob : ApiJobNoResult
    {
        internal PrimitiveMorphableContainer targetMorphableContainer;
        public MorphableItemData targetMorphableItemData;
        public string targetMeshId;
    }

}
