using System.Collections.Generic;

using UnityEngine;

namespace Bradaza.Asset
{
    /// <summary>
	/// Handles loading of the eyes,
	/// This is used internally by the main Loader script,
	/// so it shouldn't be invoked directly.
	/// </summary>
	public class EyeLoadJob : ApiJobWithResult<EyeLoadJob.EyeLoadResult, Loader.LoadError>
    {
        #region [PUBLIC] Load Options, Result
        /// <summary>
        /// Options for the class that are specified
        /// before asset loading
        /// </summary>
        public class EyeLoadOptions
        {
            /// <summary>
            /// The GUID of the eye
            /// </summary>
            public string guid;

            /// <summary>
            /// The figure item to attach to
            /// (will only be attached if not null)
            /// </summary>
            public FigureItem figureItem;

            /// <summary>
            /// The game object you want to listen for
            /// the Bradaza eye item to be applied.
            /// This is used primarily when your item
            /// doesn't know what will be coming in
            /// or doesn't know when.
            /// </summary>
            public GameObject gameObject;

            /// <summary>
            /// This property allows you to optionally set the rig
            /// at the time of download.
            /// </summary>
            public RigItem rigItem;
            
            /// <summary>
            /// This is internal only -- it is passed to
            /// us in the CMS container class.
            /// 
            /// By default the eye load job does a fetch
            /// from the API to get data.
            /// 
            /// Sending this in overrides it.
            /// </summary>
            internal PrimitiveEyeContainer container;
        }

        /// <summary>
        /// Defines the result of the eye load class operation (api interaction)
        /// </summary>
        public class EyeLoadResult
        {
            /// <summary>
            /// This is the eye item that is filled out by the job.
            /// It is the preferred interface into Bradaza for the end user
            /// vs. touching the containers directly, which will always
            /// be less safe.
            /// </summary>
            public EyeItem eyeItem;

            /// <summary>
            /// A unity game object that was either passed in from the user
            /// or is automatically constructed, it is parent to all renderer game objects
            /// </summary>
            public GameObject gameObject;

            /// <summary>
            /// Primitive data that was pulled from the API
            /// </summary>
            internal PrimitiveEyeContainer container;
        }
        #endregion

        #region [PRIVATE] Members
        /// <summary>
        /// Options as passed in to the class
        /// </summary>
        private readonly EyeLoadOptions param;
        /// <summary>
        /// A enum specifying the load error (if any)
        /// </summary>
        private Loader.LoadError loadError;
        /// <summary>
        /// The result container - this is what the user ends up ultimately
        /// using. This class does all of the binding to objects down the chain from the
        /// MeshItem (if supplied)
        /// </summary>
        private EyeLoadResult result;
        /// <summary>
        /// Contains the mesh results actually loaded by the class
        /// </summary>
        private MeshLoadJob.MeshLoadResult meshLeft;
        /// <summary>
        /// Both mesh results stay null until their load succeeds. Execute assumes both are set.
        /// </summary>
        private MeshLoadJob.MeshLoadResult meshRight;
        /// <summary>
        /// A dictionary of findable materials -
        /// the container's MaterialGuids is asked which materials
        /// we need to fetch from the API and this will be the container for them (when done)
        /// </summary>
        protected Dictionary<string, MaterialLoadJob.MaterialLoadResult> _materials;

        #endregion

        #region Constructor
        /// <summary>
        /// Create the loader job -- typically you won't call this DIRECTLY,
        /// but will instead call the loader that will do it for you.  It is called within
        /// Loader.LoadItem();
        /// </summary>
        /// <param name="param"></param>
        internal EyeLoadJob(EyeLoadJob.EyeLoadOptions param)
        {
            this.param = param;
            _materials = new Dictionary<string, MaterialLoadJob.MaterialLoadResult>();

            name = "Eyes.Load:" + param.guid;
            mainThread = true;
            function = Execute;

            // setup api fetch mechanism + prep job
            RecordJob fetchJob = RecordFetcher.Fetch(param.guid, true, false, true, this.id);
            // The prep job is frozen until the fetch callback thaws it. A failed fetch aborts only
            // this job, never prepJob.
            Job prepJob = new Job();
            prepJob.parentId = fetchJob.id;
            prepJob.Freeze();

            // set this job as waiting for preJob -- this job
            // does the parent/child setup for the async callbacks
            prepJob.DependsOn(fetchJob);

            // preare result container instance
            result = new EyeLoadResult();
            result.gameObject = param.gameObject;
            // A container passed in here is overwritten when the fetch succeeds, because the fetch
            // always runs.
            result.container = param.container; // might be null

            // post fetch callback - set result container & queue up prep job

			fetchJob.OnJobFinally += (Job job) => {
                if (job.wasSuccess != true)
                {
                    Debug.LogError("Failed to find eyes, aborting");
					Abort();
				}
				else
				{
                    // The cast gives null for a missing key or the wrong type, and prepJob would
                    // then fail reading EyeData.
                    result.container = fetchJob.primitives[param.guid] as PrimitiveEyeContainer;

					prepJob.Thaw(); // into the main queue
				}
			};

            // prepJob callback - load mesh and set to thawed if there is nothing else to do
            prepJob.function = (Job job) => {
                List<Job> jobs = new List<Job>();

                foreach(string materialGuid in result.container.EyeData.MaterialGuids)
                {
                    // The material guid key is captured per iteration, so each callback stores its
                    // own result.
                    var ms = Loader.LoadMaterial(materialGuid, prepJob.id);
                    ms.OnJobDoneMain += (Job __) => {
                        if (__.wasSuccess != true)
                        {
                            // A failed material fails the prep job, but loadError is left unset,
                            // so GetError does not report it.
                            prepJob.CompleteWithFailure();
                        }
                        else
                        {
                            _materials[materialGuid] = (__ as MaterialLoadJob).GetResult();
                            __.CompleteWithSuccess();
                        }
                    };
                    jobs.Add(ms);
                }

                MeshLoadJob leftMeshJob = Loader.LoadMesh(result.container.EyeData.LeftEye, prepJob.id);
                leftMeshJob.OnJobSuccess += (Job __) => {
                    // Only success assigns the mesh. If a mesh fails, the field stays null and
                    // Execute would throw on use.
                    this.meshLeft = (__ as MeshLoadJob).GetResult();
				};
                jobs.Add(leftMeshJob);

                MeshLoadJob rightMeshJob = Loader.LoadMesh(result.container.EyeData.RightEye, prepJob.id);
                rightMeshJob.OnJobSuccess += (Job __) => {
                    this.meshRight = (__ as MeshLoadJob).GetResult();
				};
                jobs.Add(rightMeshJob);

                // prepJob completes only after all materials and both meshes. Returning null keeps
                // it pending until then.
                prepJob.CompleteAfter(jobs);

                return null; // call again
            };

            MainQueue.Instance.Push(prepJob);
            // Pushing before declaring the dependency is fine because prepJob stays frozen until
            // the fetch thaws it.
            this.DependsOn(prepJob);
        }
        #endregion

        #region [PUBLIC] Shim Methods
        /// <summary>
        /// Return any errors in an eye load job
        /// </summary>
        /// <returns></returns>
        public override Loader.LoadError GetError()
        {
            return loadError;
        }
        /// <summary>
        /// Return the eye load result
        /// </summary>
        /// <returns></returns>
        public override EyeLoadResult GetResult()
        {
            return result;
        }
        #endregion

        #region [PRIVATE] Internal EZ API Method
        /// <summary>
        /// This method effectively subordinates the load job object.
        /// It has access to everything, even the privates.  This is done by design
        /// so that the loader is setting error codes on the loader object, but actually
        /// doing the work on the job level as it semi-independently publishes its results and errors.
        /// 
        /// This is called by the defined load job supplied to that constructor
        /// 
        /// Be very careful with what you do here because it effectively runs in a
        /// parent->child relationship (loader as parent sends data to job)
        /// </summary>
        /// <returns></returns>
        private bool? Execute(Job job)
        {
            //
            // Rig linking
            //
            // Arguably, for simplicity's sake, this should happen for the face
            // rig load code, but for completeness we are doing it here because of timing.
            // The user may have already determined their rig/figure/etc., or they may
            // be in the middle of loading it.  By doing it here we can accomodate both cases.
            if(param.rigItem != null)
            {
                // Linking happens before parenting so that a rig supplied at load time is attached
                // whether or not the figure has finished loading.
                meshLeft.LinkWithRig(param.rigItem);
                meshRight.LinkWithRig(param.rigItem);
            }

            // Figure out results container
            if (result.gameObject == null)
            {
                // The new holder object is parented to the figure only if one was given. Otherwise
                // it stays at the scene root.
                result.gameObject = new GameObject();
                result.gameObject.name = result.container.primitiveName;

                if(param.figureItem != null)
                    result.gameObject.transform.parent = param.figureItem.transform;
            }

            // set sub-parenting
            meshLeft.gameObject.transform.parent = result.gameObject.transform;
            meshRight.gameObject.transform.parent = result.gameObject.transform;

			// set eyes! (create if nec)
			if (result.eyeItem == null)
			{
				result.eyeItem = result.gameObject.AddComponent<EyeItem>();
				// Init runs only for a new component. A reused eyeItem keeps its guid and name.
				result.eyeItem.Init(param.guid, result.container.primitiveName);
			}

            // set submesh maps --

            // mesh item 'pairing'
            result.eyeItem.LeftMesh = meshLeft.meshItem;
            result.eyeItem.RightMesh = meshRight.meshItem;
            result.eyeItem.LeftMesh.IsEye = true;
            result.eyeItem.RightMesh.IsEye = true;

            // Dictionary.Add throws on a duplicate key, so both eyes must use different mesh
            // guids, and Execute must not run twice on the same item.
            result.eyeItem.Meshes.Add(meshLeft.meshItem.BradazaGuid, meshLeft.meshItem);
            result.eyeItem.Meshes.Add(meshRight.meshItem.BradazaGuid, meshRight.meshItem);

            // material mapping copy
            foreach(var subMapping in result.container.EyeData.SubmeshToMaterialMapping)
            {
                result.eyeItem.SubmeshToMaterialMap[subMapping.Key] = subMapping.Value;
            }

            // load materials
            foreach (var mat in _materials)
            {
                // Materials are attached before the meshes link to them, so LinkWithMaterials can
                // resolve them through SubmeshToMaterialMap.
                mat.Value.AttachMaterial(result.eyeItem);
            }

            meshLeft.LinkWithMaterials(result.eyeItem);
            meshRight.LinkWithMaterials(result.eyeItem);

            // head attachments
            if(param.figureItem != null)
            {
                // save eyes
                param.figureItem.Eyes = result.eyeItem;
            }

			// This runs last because it reads the left mesh's material, which exists only after
			// linking.
			result.eyeItem.FixFancyEyeTextures();

            return true;
        }
        #endregion
    }
}
