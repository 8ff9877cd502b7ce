/*
 * Loads a pose by guid and attaches it to a rig as a PoseItem. The constructor takes the rig from
 * the options or from the avatar's body, fetches the pose record unless a container was passed in,
 * and then freezes the job. Once the pose is available, PoseFetched queues a main-thread
 * conversion job, chained after a rig load when no rig was known. That conversion builds the
 * PoseTarget and thaws this job, and Execute then links or creates the PoseItem and fills the
 * result. A failed fetch, rig load or conversion completes the job with LoadError.Failed.
 */
using System;                       // for Nullable
using System.Collections;           // for collections
using UnityEngine;                  // for GameObject
using Bradaza.Utils;                  // for our Profiler stuffs
using Bradaza.Utils.ExtensionMethods; // for vector conversions
using WelsaDex.Primitives;          // for Primitive
using UObject = UnityEngine.Object;

namespace Bradaza.Asset {
    public class PoseLoadJob : ApiJobWithResult<PoseLoadJob.PoseLoadResult, Loader.LoadError> {
        public class PoseLoadOptions {
            public string guid;
            public AvatarItem avatarItem;
            /// <summary>
            /// When this is set, the record fetch is skipped and this container is used directly.
            /// </summary>
            internal PrimitivePoseContainer container; // created if we had to fetch the pose 
            public RigItem rigItem = null;
            public bool activate = false;
        };

        public class PoseLoadResult {
            public PoseItem poseItem;               // pick up the freshly created PoseItem
            public GameObject gameObject;
        }

        readonly PoseLoadOptions param;
        PrimitivePoseContainer container;
        RigItem rigItem = null;
        PoseItem poseItem;
        PoseTarget poseData = null;
        Loader.LoadError loadError;
        PoseLoadResult result;

        internal PoseLoadJob(PoseLoadOptions _param) {
            param = _param;
            name = string.Format("Pose.LoadJob:{0}", param.guid);
            mainThread = true;
            function = Execute;

            // our rigItem is already specified, OK
            if (param.rigItem != null) { 
                rigItem = param.rigItem;
            } else  if (param.avatarItem != null) { 
                // Without an explicit rig, the avatar's first rig is used. It may still be null,
                // and in that case PoseFetched loads the rig named by the pose.
                rigItem = param.avatarItem.BodyManager.GetRigItem();
            }
            if (param.container == null) {
                // The fetch is parented to this job's id. Its done callback runs on the main
                // thread and fails the job if the returned primitives lack this guid.
                RecordJob job = RecordFetcher.Fetch(param.guid, true, false, true, id);
                job.OnJobDoneMain += delegate(Job _job) {
                    RecordJob recordJob = (RecordJob)_job;

                    if (!recordJob.primitives.ContainsKey(param.guid)) {
                        UnityEngine.Debug.LogError("Unable to locate pose: " + param.guid);
                        loadError = Loader.LoadError.Failed;
                        CompleteWithFailure();
                    } else {
                        container = (PrimitivePoseContainer)recordJob.primitives[param.guid];
                        PoseFetched();
                    }
                };
            } else {
                container = param.container;
                PoseFetched();
            } 

            // we have to do what we have to do, sync dependency chaining is not truth
            Freeze();

        }

        public override Loader.LoadError GetError() {
            return loadError;
        }

        public override PoseLoadResult GetResult() {
            return result;
        }

        /// <summary>
        /// Runs after the thaw, when the rig and poseData are ready; result.poseItem holds the linked
        /// PoseItem.
        /// </summary>
        Nullable<bool> Execute(Job job) {

            LinkWithRigItem (rigItem);

            result = new PoseLoadResult { poseItem = this.poseItem, gameObject = rigItem.gameObject };
            return true;
        }
            
        void PoseFetched() {
            RigLoadJob rigJob = null;

            if (rigItem == null) {
                // Reached only when no rig was resolved. The rig id comes from the pose data
                // itself, and the loaded rig fills the null field before conversion runs.
                rigJob = Loader.LoadRig (container.PoseData.RigId, id);
                rigJob.OnJobDoneMain += delegate(Job __job) {
                    if (__job.wasSuccess != true) {
                        UnityEngine.Debug.LogError ("Failed to load rig: " + container.PoseData.RigId);
                        loadError = Loader.LoadError.Failed;
                        CompleteWithFailure ();
                    } else {
                        RigLoadJob __rigJob = (RigLoadJob)(__job);
                        RigLoadJob.RigLoadResult result = __rigJob.GetResult ();
                        rigItem = result.rigItem;
                    }
                };
            }

           // when OK - convert our PoseData object
            Job cpp = new Job { parentId = id, name = "Pose:ConvertPrimitivePose:" + param.guid, mainThread = true, function = ConvertPrimitivePose };
            cpp.OnJobFailed += delegate(Job __job) {
                loadError = Loader.LoadError.Failed;
                CompleteWithFailure();
            };
            // Conversion reads rigItem to get bone slots, so it must wait for the rig load when
            // one was started.
            if (rigJob != null)
                cpp.DependsOn (rigJob);
            MainQueue.Instance.Push (cpp);
        }
        // returns success or failure on if we can complete
        bool LinkWithRigItem(RigItem rItem) {
            if (rItem == null) {
                UnityEngine.Debug.LogError ("Failed to link, RigItem must not be null");
                return false;
            }

            // BradazaGuid should be set but not our name
            PoseItem[] pi = rItem.GetComponents<PoseItem> ();
            foreach (PoseItem __poseItem in pi) {
                // A PoseItem already on the rig with the same guid is reused, so loading a pose
                // twice updates it instead of adding another component.
                if (__poseItem.BradazaGuid == param.guid) {
                    poseItem = __poseItem;
                    break;
                }
            }
            if (poseItem == null) {
                // On an active GameObject, Unity runs Awake inside AddComponent, so the new
                // PoseItem snapshots the current bones before the target below is assigned.
                poseItem = rItem.gameObject.AddComponent<PoseItem> ();
            }
            poseItem.PoseDataTarget = poseData;
            poseItem.BradazaGuid = container.primitiveID;
            poseItem.BradazaName = container.primitiveName;
            if (param.activate) {
                poseItem.Activate ();
            }
            return true;
        }

        Nullable<bool> ConvertPrimitivePose(Job job) {

            // Create highlevel PoseData object these data are resolution independent
            poseData = new PoseTarget {
                id = container.PoseData.Id,
                name = container.PoseData.Name,
                rigId = container.PoseData.RigId,
                poseType = container.PoseData.PoseType
            };

            // map these in
            foreach (var item in container.PoseData.LocalPositions) {
                var poseBoneTarget = new PoseBoneTarget {
                    boneId = item.Key,
                    boneSlot = rigItem.rigTarget.graph.GetSlotFromId(item.Key),
                    localPosition = item.Value.ToVector3(),
                    localRotation = container.PoseData.LocalRotations[item.Key].ToQuaternion()
                };
                poseData.bones.Add(poseBoneTarget);
            }
            // Sorting by slot puts the bones in rig order, the same order Snapshot uses.
            poseData.bones.Sort(delegate (PoseBoneTarget a, PoseBoneTarget b) {return a.boneSlot.CompareTo(b.boneSlot);});

            // Thawing here releases the freeze set in the constructor, so Execute can run once
            // poseData is ready.
            Thaw(false);
            return true;
        }
    }
}
