using System.Collections.Generic;
using UnityEngine;

using PrimitiveDecalRecord = WelsaDex.Primitives.PrimitiveDecalRecord;

namespace Bradaza.Asset
{
    /// <summary>
    /// Handles loading of the decal,
    /// This is used internally by the main Loader script,
    /// so it shouldn't be invoked directly.
    /// </summary>
    public partial class DecalLoadJob : ApiJobWithResult<DecalLoadJob.DecalLoadResult, Loader.LoadError>
    {
        /// <summary>
        /// Options for the class that are specified
        /// before asset loading.
        /// This is specified when the job is called.
        /// </summary>
        public class DecalLoadOptions
        {
            /// <summary>
            /// The guid of the decal to get.  This is the only
            /// remotely required parameter.
            /// </summary>
            public string guid;

            /// <summary>
            /// Set false by default, determines
            /// whether to automatically remove(true)
            /// conflicting decals or not.
            /// Even if this is true, additive decals won't be deleted.
            /// </summary>
            public bool autoEvict = false;

            /// <summary>
            /// The MeshItem to attach to
            /// (it will find the decal item
            /// and attach to the parent game object)
            /// </summary>
            public MeshItem meshItem;

            /// <summary>
            /// The game object you want to listen for
            /// the Bradaza decal item to be applied.
            /// This is used primarily when your item
            /// doesn't know what decals will be coming in
            /// or doesn't know when.
            /// </summary>
            public GameObject gameObject;
            
            /// <summary>
            /// This option is only available in CMS... for now :)
            /// </summary>
			internal PrimitiveDecalRecord pdr;
		}

        /// <summary>
        /// Options as passed in to the class
        /// </summary>
        private readonly DecalLoadOptions param;

        /// <summary>
        /// A enum specifying the load error (if any)
        /// </summary>
        private Loader.LoadError loadError;

        /// <summary>
        /// The result container - this is what the user ends up ultimately
        /// using. This class does all of the binding to objects down the chain from the
        /// MeshItem (if supplied)
        /// </summary>
        private DecalLoadResult result;

        /// <summary>
        /// Contains all material load jobs so we can wait for all material downloads
        /// to complete before moving on
        /// </summary>
        private List<Job> materialJobs;

        /// <summary>
        /// Create the loader job -- typically you won't call this DIRECTLY,
        /// but will instead call the loader that will do it for you.  It is called within
        /// Loader.LoadItem();
        /// </summary>
        /// <param name="param"></param>
        internal DecalLoadJob(DecalLoadOptions param)
        {
            // The options object is kept by reference, and Execute fills in its gameObject or
            // meshItem from the other, so the caller's instance is changed too.
            this.param = param;
            materialJobs = new List<Job>();
            
            name = "Decal.Load:" + param.guid;
            mainThread = true;
            function = Execute;

            // The record fetch is started first so that its id can parent the post-fetch job,
            // which stays frozen until the fetch callback thaws or aborts it.
            RecordJob fetchJob = RecordFetcher.Fetch(param.guid, true, false, true, this.id);
            Job postFetchJob = new Job();
            postFetchJob.parentId = fetchJob.id;
            postFetchJob.name = "Decal.PostFetch:" + param.guid;
            postFetchJob.function = RunPostFetch;
            postFetchJob.Freeze();

            result = new DecalLoadResult(param.guid, param.autoEvict, param.pdr);

            // This runs whether the fetch succeeded or not. A success that lacks this guid in
            // primitives is treated as a failure, so RunPostFetch never sees a null container.
            fetchJob.OnJobFinally += (Job job) => {
                if (job.wasSuccess == false || !fetchJob.primitives.ContainsKey(param.guid))
                {
                    Debug.LogError("Can't locate decal: " + param.guid);
					// The post-fetch job is aborted as well. Otherwise it would stay frozen and
					// this job, which depends on it, could never finish.
					Abort();
					loadError = Loader.LoadError.Failed;
					postFetchJob.Abort();
				}
				else
				{
                    // The cast to PrimitiveDecalContainer gives null for any other primitive type,
                    // and RunPostFetch would then fail on container.primitiveDecal.
                    result.container = fetchJob.primitives[param.guid] as PrimitiveDecalContainer;

					postFetchJob.Thaw(); // into the main queue
				}
			};

            // Execute runs only after every material load has finished, so LinkWithMeshItem can
            // index uMats by target position.
            this.DependsOn(postFetchJob);
            MainQueue.Instance.Push(postFetchJob);
        }
        /// <summary>
        /// Get last load error
        /// </summary>
        /// <returns></returns>
        public override Loader.LoadError GetError()
        {
            return loadError;
        }

        /// <summary>
        /// Get result
        /// </summary>
        /// <returns></returns>
        public override DecalLoadResult GetResult()
        {
            return result;
        }

        #region [PRIVATE] EZ API Methods
        /// <summary>
        /// Run Post Fetch
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        protected bool? RunPostFetch(Job job)
        {
			// One material load is started per material target, in target order. LinkWithMeshItem
			// later reads uMats[i] and assumes this same order and count.
			foreach (var x in result.container.primitiveDecal.MaterialTargets)
            {
                // find all material records
                var cont = new PrimitiveMaterialContainer
                {
                    MaterialData = x.Material
                };                

				// pull materials
				var opts = new MaterialLoadJob.MaterialLoadOptions
                {
					guid = x.Material.Id,
					container = cont // we have already pre-fetched this material
				};
                // The material data is already in the decal record and is handed over through the
                // container, so the loader is not asked to fetch it again.
                var matJob = Loader.LoadMaterial(opts, job.id);
                materialJobs.Add(matJob);

                matJob.OnJobDoneMain += (sender) => {
                    // check success
                    if (sender.wasSuccess != true)
                    {
                        // One failed material fails the post-fetch job, and loadError is recorded
                        // so GetError reports it.
                        loadError = Loader.LoadError.Failed;
                        job.CompleteWithFailure();
                    }
                    else
                    {
                        // Results are appended as each job finishes. The order of uMats is
                        // therefore the order of completion, which may differ from the order of
                        // MaterialTargets; Execute puts them back into target order.
                        result.uMats.Add((sender as MaterialLoadJob).GetResult());

                        // call complete to cause OnJobSuccess to be called, job count is already taken care of
                        sender.CompleteWithSuccess();
                    }
                };
            }

            // Returning null keeps the job pending until all material jobs have completed. With no
            // targets the list is empty and completion depends only on CompleteAfter.
            job.CompleteAfter(materialJobs);
            return null; // call me again
        }

        /// <summary>
        /// Execute this job.
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        protected bool? Execute(Job job)
        {
            // Rebuild uMats in MaterialTargets order from the material jobs.
            result.uMats.Clear();
            foreach (var m in materialJobs)
                result.uMats.Add((m as MaterialLoadJob).GetResult());

            // The gameObject and meshItem are filled in from each other, so either one is enough.
            // A gameObject without a MeshItem component still leaves meshItem null.
            if (param.gameObject == null && param.meshItem != null)
                param.gameObject = param.meshItem.gameObject;
            if (param.gameObject != null && param.meshItem == null)
                param.meshItem = param.gameObject.GetComponent<MeshItem>();

            // Without a MeshItem there is nothing to bind to. The job still succeeds, and the
            // result keeps a null decalItem.
            if(param.meshItem == null)
            {
                // nothing to do!
                return true;
            }

            // bind decal item onto GO
            result.LinkWithMeshItem(param.meshItem);            

			return true;
        }
        #endregion
    }
}
