/*
 * Manages an avatar's morphs, held as MorphableItem components on the avatar's GameObject.
 * SetMorph scales the caller's 0-1 amount by 100 and loads the morph through a MorphableLoadJob on
 * the main thread. When called off the main thread, it first queues a main-thread job to do so.
 * RemoveMorph and RemoveAllMorphs run each item's Remove job and resync the rig between Freeze and
 * Thaw once no morphs are left. Other members clear or cull blend shapes and register the avatar's
 * meshes in the shared PoolMesh. AttachJob adds two events that run handlers added after the job
 * is done right away or on the queue for the needed thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Bradaza.Asset;
using Bradaza.Core;
using Bradaza.Utils;

namespace Bradaza.Asset
{ 
    /// <summary>
    /// Handlers added before the job reaches DONE are stored and run by CompletAttached or
    /// CompleteDriven. Handlers added after DONE are never stored and are dispatched once,
    /// immediately.
    /// </summary>
    public class AttachJob : Job
    {
        public delegate void Attached(AttachJob job);
        public delegate void Driven(AttachJob job);

        protected event Attached _OnAttached;
        protected event Driven _OnDriven;


        /// <summary>
        /// The stored handlers are not removed after running, so each call invokes all of them
        /// again.
        /// </summary>
        public void CompletAttached()
        {

            if (this._OnAttached != null)
            {
                this._OnAttached(this);
            }
        }

        public void CompleteDriven()
        {

            if (this._OnDriven != null)
            {
                this._OnDriven(this);
            }
        }

        public event AttachJob.Attached OnAttached
        {
            add
            {
                if (value == null) return;

                // A late subscriber is run once now. It goes through the main-thread queue if the
                // job needs the main thread and this is not it, through the thread queue if the
                // job needs a side thread and this is not one, and synchronously otherwise.
                if (this.state == State.DONE)
                {
                    bool? needsMain = null;
                    if(NeedsAndIsntMainThread(needsMain))
                    {
                        MainQueue.Instance.EnqueueMainThreadEvent(() => value(this));
                    }
                    else
                    {
                        needsMain = null;
                        if (NeedsAndIsntSideThread(needsMain))
                        {
                            MainQueue.Instance.EnqueueThreadEvent(() => value(this));
                        }
                        else
                        {
                            value(this);
                        }
                    }
                    
                }
                else
                {
                    this._OnAttached += value;
                }
            }

            remove
            {
                this._OnAttached -= value;
            }
        }

        public event AttachJob.Driven OnDriven
        {
            add
            {
                if (value == null) return;

                // Late subscribers are dispatched the same way as for OnAttached: main queue,
                // thread queue or a direct call.
                if (this.state == State.DONE)
                {
                    bool? needsMain = null;
                    if (NeedsAndIsntMainThread(needsMain))
                    {
                        MainQueue.Instance.EnqueueMainThreadEvent(() => value(this));
                    }
                    else
                    {
                        needsMain = null;
                        if (NeedsAndIsntSideThread(needsMain))
                        {
                            MainQueue.Instance.EnqueueThreadEvent(() => value(this));
                        }
                        else
                        {
                            value(this);
                        }
                    }

                }
                else
                {
                    this._OnDriven += value;
                }
            }

            remove
            {
                this._OnDriven -= value;
            }
        }
    }

    public class MorphableManager : AvatarManagerBase
    {
        public String DefaultMaskGUID = null;
        /// <summary>
        /// Replaced with a fresh random Guid each time CachePoolMesh runs.
        /// </summary>
        public Guid cachedMorphableGUID;

        public delegate void PreMorphableProjection(MorphableItem morphableItem);


        internal MorphableManager(AvatarItem avatarItem)
            : base(avatarItem)
        {
            // Pool meshes are cached at construction only if at least one directly attached morph
            // has rig targets. One call covers all meshes, so the loop stops at the first match.
            foreach (MorphableItem mi in this.GetAllMorphableItems())
            {
                if (mi.HasRigTargets)
                {
                    this.CachePoolMesh(avatarItem);
                    break;
                }
            }
        }


        internal void RemoveAllBlendshapes()
        {

            // Each weight is zeroed and then all blend shapes are removed from the shared mesh,
            // which affects every renderer using that mesh.
            SkinnedMeshRenderer[] meshRenderers = this.avatarItem.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (SkinnedMeshRenderer mr in meshRenderers)
            {
                Mesh mesh = mr.sharedMesh;
                int blendShapesCount = mesh.blendShapeCount;
                for (int i = 0; i < blendShapesCount; ++i)
                {
                    mr.SetBlendShapeWeight(i, 0);
                }

                mesh.ClearBlendShapes();


            }
            
        }


        internal void CullAllBlendshapes()
        {
            // All pooled mesh items are visited, and every one under any AvatarItem is culled, not
            // just those under this manager's avatar.
            foreach(MeshItem mi in Bradaza.Utils.PoolMesh.Instance.meshItemReference.Values)
            {
                if(mi.GetComponentInParent<AvatarItem>() != null)
                {
                    mi.CullBlendshapes();
                }
                
            }
        }


        internal void CullMeshBlendshapes(string meshGUID)
        {
            // An unknown mesh guid is ignored without a warning.
            if(Bradaza.Utils.PoolMesh.Instance.meshItemReference.ContainsKey(meshGUID))
            {
                Bradaza.Utils.PoolMesh.Instance.meshItemReference[meshGUID].CullBlendshapes();
            }
        }


        /// <summary>
        /// Destroys all morphs, and refreshes all of their states
        /// </summary>
        internal void ResyncAllMorphables( int parentJobId = -1)
        {
            // Blend shapes are removed before any refresh starts. The refresh jobs are not
            // awaited, and nothing is returned to wait on.
            RemoveAllBlendshapes();

            List<MorphableItem> morphs = this.GetAllMorphableItems();
            foreach(MorphableItem mi in morphs)
            {
                mi.RefreshComponents(parentJobId);
            }
        }



        /// <summary>
        /// Retrieves a MorphableItem with a specified guid
        /// </summary>
        /// <param name="guid">GUID to lookup</param>
        /// <returns>A matching MorphableItem or null if there were none</returns>
        public MorphableItem GetMorphableItem(String guid)
        {
            // Unlike most lookups here, this one includes MorphableItems on child objects. The
            // first item whose guid matches is returned.
            List<MorphableItem> morphableItems = this.GetAllMorphableItems(false, true);

            foreach (MorphableItem morphableItem in morphableItems)
            {
                if (morphableItem.BradazaGuid == guid)
                {
                    return morphableItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a current list of all morphable items
        /// </summary>
        /// <returns>A list of all MorphableItems</returns>
        public List<MorphableItem> GetAllMorphableItems(bool refresh = false, bool includeChildren = false)
        {
            // includeChildren switches between GetComponentsInChildren, which covers this
            // GameObject and its descendants, and GetComponents, which covers this GameObject
            // alone.
            if (includeChildren)
                return this.avatarItem.GetComponentsInChildren<MorphableItem>().ToList<MorphableItem>();
            else
                return this.avatarItem.GetComponents<MorphableItem>().ToList<MorphableItem>();
        }

        public bool HasRigTarget()
        {
            foreach (MorphableItem mi in this.GetAllMorphableItems()) 
            {
                if (mi.HasRigTargets) 
                {
                    return true;
                }
            }
            return false;
        }

        public ApiJobNoResult SetMorph(String morphGUID, float amount, bool delay = false, String maskGUID = null, int parentJobId = -1)
        {
            // The 0-1 input is scaled to 0-100, so 0.25 becomes 25. An input above 10 only logs a
            // warning and is still scaled, so 50 becomes 5000.
            float normalizedAmount = 100 * amount;

            if (amount > 10.0)
            {
                UnityEngine.Debug.LogWarning("SetMorph is being called with a value greater than 10.  This is likely being used with values from 0-100.  The value needs to be 0-1");
            }

            // On the main thread the load job is created right away. Otherwise a queued
            // main-thread job creates it and completes after it. Either way the caller gets a
            // wrapper.
            if (BradazaManager.OnMainThread())
            {
                Job job = this.SetMorphInternal(morphGUID, normalizedAmount, delay, maskGUID, parentJobId);
                return ApiJobNoResult.CreateSimpleWrapperJob(job);
            }
            else
            {
                Job innerJob = new Job();
                innerJob.parentId = parentJobId;
                innerJob.mainThread = true;
                innerJob.function = (Job _mainJob) =>
                {
                    Job setMorphMain = this.SetMorphInternal(morphGUID, normalizedAmount, delay, maskGUID, innerJob.id);
                    innerJob.CompleteAfter(setMorphMain);
                    return null;
                };
                MainQueue.Instance.Push(innerJob);

                return ApiJobNoResult.CreateSimpleWrapperJob(innerJob);
            }

            
        }


        private Job SetMorphInternal(String morphGUID, float amount, bool delay, String maskGUID = null, int parentJobId = -1)
        {
            MorphableLoadJob.MorphableLoadOptions options = new MorphableLoadJob.MorphableLoadOptions
            {
                guid = morphGUID,
                gameObject = this.avatarItem.gameObject,
                amount = amount,
                maskGuid = (!String.IsNullOrEmpty(maskGUID)) ? maskGUID : this.DefaultMaskGUID,
            };

            MorphableLoadJob job = Loader.LoadMorphable(options, parentJobId);

          
            return job;
        }

        public event PreMorphableProjection OnPreMorphableProjection;

        internal void TriggerOnPreMorphableProjection(MorphableItem morphableItem)
        {
            if(this.OnPreMorphableProjection != null)
            {
                this.OnPreMorphableProjection(morphableItem);
            }
        }

        public ApiJobNoResult RemoveMorph(String morphGUID)
        {
            String morph = morphGUID;
            // The item is looked up when RemoveMorph is called, not when the queued job runs.
            MorphableItem morphableItem = this.GetMorphableItem(morph);
            Job job = new Job();
            job.name = "AvatarItem.RemoveMorph:" + morphGUID;
            job.mainThread = true;
            job.function = (Job _mainJob) =>
                {


                    // Removing a morph that does not exist only logs a warning and still counts as
                    // success.
                    if (morphableItem == null)
                    {
                        UnityEngine.Debug.LogWarning("Asked to remove morph: " + morph + " but it's not found");
                        job.CompleteWithSuccess();
                    }
                    else
                    {
                        ApiJobNoResult jobRemove = morphableItem.Remove(true, true, job.id);
                        jobRemove.mainThread = true;

                        jobRemove.OnJobFinally += (Job __) =>
                            {
                                List<MorphableItem> morphableItems = this.GetAllMorphableItems();
                                // Only after the last directly attached morph is gone is the rig
                                // frozen and synced. The job completes in the sync's finally
                                // handler, right after the rig is thawed.
                                if (morphableItems.Count <= 0)
                                {
                                    RigItem rigItem = this.avatarItem.BodyManager.GetRigItem();
                                    if (rigItem != null)
                                    {
                                        rigItem.Freeze();
                                        Job rigReset = rigItem.Sync(parentJobId: jobRemove.id);


                                        rigReset.OnJobFinally += (Job ___) =>
                                        {
                                            rigItem.Thaw();
                                            job.CompleteWithSuccess();
                                        };
                                    }
                                    else
                                    {
                                        job.CompleteWithSuccess();
                                    }
                                }
                                else
                                {
                                    job.CompleteWithSuccess();
                                }
                            };
                    }

                    return null;
                };
           
            MainQueue.Instance.Push(job);
     
            return ApiJobNoResult.CreateSimpleWrapperJob(job);
        }


        public ApiJobNoResult RemoveAllMorphs()
        {
            List<MorphableItem> morphableItems = this.GetAllMorphableItems();
            // With no morphs, the wrapper returned below wraps a job that has already succeeded.
            Job job = Job.AlreadySuccessfulJob;

            if (morphableItems.Count > 0)
            {
                RigItem rigItem = this.avatarItem.BodyManager.GetRigItem();

                if (rigItem != null)
                {
                    rigItem.Freeze();
                }
                List<Job> removeMorphableItemJobs = new List<Job>();
                // Items are removed from last to first. The wrapper returned below follows the rig
                // sync when a rig exists.
                for (int i = morphableItems.Count - 1; i >= 0; i--)
                {
                    MorphableItem mi = morphableItems[i];

                    ApiJobNoResult morphRemove = mi.Remove(false, true);
                    removeMorphableItemJobs.Add(morphRemove);

                }

                if (rigItem != null)
                {
                    job = rigItem.Sync();
                    job.OnJobFinally += (Job __) =>
                    {
                        rigItem.Thaw();
                    };
                }
            }


            return ApiJobNoResult.CreateSimpleWrapperJob(job);
        }

        /// <summary>
        /// A new random cachedMorphableGUID is made on each call, and each MeshItem under the
        /// avatar is registered in PoolMesh under its BradazaGuid.
        /// </summary>
        internal void CachePoolMesh(AvatarItem avatarItem)
        {
            MeshItem[] meshItems = avatarItem.GetComponentsInChildren<MeshItem>();
            cachedMorphableGUID = Guid.NewGuid();

            for (int i = 0; i < meshItems.Length; i++)
            {
                PoolMesh.Instance.CacheAvatarMeshs(meshItems[i].BradazaGuid, meshItems[i]);
            }

        }
    }
}
