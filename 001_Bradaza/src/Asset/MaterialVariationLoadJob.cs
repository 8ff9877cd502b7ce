using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bradaza.Asset {
	public class MaterialVariationLoadJob : ApiJobWithResult<MaterialVariationLoadJob.MaterialVariationLoadResult, Loader.LoadError> {
		
		public class MaterialVariationLoadOptions {
			public string guid;
			internal PrimitiveMaterialVariationContainer container;
		}
		
		public class MaterialVariationLoadResult {
			public MaterialVariationItem materialVariationItem;
			internal PrimitiveMaterialVariationContainer container;

			internal List<MaterialLoadJob.MaterialLoadResult> uMats = new List<MaterialLoadJob.MaterialLoadResult>();
			
			/// <summary>
			/// Reuses or adds the MaterialVariationItem on the mesh's GameObject and fills its
			/// per-submesh maps.
			/// </summary>
			public void LinkWithMeshItem(MeshItem mi) {
				Debug.Log("Linking with mi: " + mi.name
				                              + " container is null? : " + (container != null ? "no" : "yes"));
				if (materialVariationItem == null) {
					materialVariationItem = mi.gameObject.GetComponent<MaterialVariationItem>();
				}
				if (materialVariationItem == null) {
					materialVariationItem = mi.gameObject.AddComponent<MaterialVariationItem>();
				}

				materialVariationItem.MaterialVariationData = container;
				materialVariationItem.MaterialVariationMaterials.Clear();
				
				int n = 0;
				int m = 0;
				foreach (var mt in container.primitiveMaterialVariation.MaterialTargets) {
					// uMats holds one material per target that has one, in target order (Execute);
					// a target without a material was not loaded and gets no entry.
					if (mt.Material == null) { ++n; continue; }
					var mat = uMats[m++].unityMaterial;
					string smId = mt.SubmeshId;
					materialVariationItem.MaterialVariationMaterials[smId] = mat;
					materialVariationItem.MaterialVariationTargetMap[smId] = n;
					++n;	
				}
				
				materialVariationItem.enabled = true;

				materialVariationItem.Init();
			}
		};

		private List<Job> _materialJobs = new List<Job>();
		private readonly MaterialVariationLoadOptions param;
		private Loader.LoadError loadError;
		private MaterialVariationLoadResult result;

		internal MaterialVariationLoadJob(MaterialVariationLoadOptions param) {
			this.param = param;
			
			name = "MaterialVariation.Load:" + this.param.guid;
			mainThread = true;
			function = Execute;

			// Fetches the variation record first; its targets decide which materials to load.
			RecordJob fetchJob = RecordFetcher.Fetch(this.param.guid, true,false,true,id);

 			Job postFetchJob = new Job {
	            parentId = fetchJob.id
	        };
	        postFetchJob.name = "MaterialVariation.postFetchJob:" + this.param.guid;
	        postFetchJob.function = RunPostFetch;
	        // Frozen until the fetch succeeds; the fetch handler thaws it once the container has
	        // been assigned.
	        postFetchJob.Freeze();

	        /*
	         * 1. this must FIRST complete this job
	         * 2. Next run postFetchJob which will bring in all the MaterialsJobs and requery their Textures needed
	         * 3. Complete this job
	         */
			result = new MaterialVariationLoadResult();

	        fetchJob.OnJobFinally += job => {
	            Debug.Log("Job back: " + job.wasSuccess);
	            // A record not in the store ends the fetch aborted, so anything but success fails.
	            if (job.wasSuccess != true) {
		            Debug.LogError("Can't locate MaterialVariation: "+this.param.guid);
		            loadError = Loader.LoadError.Failed;
		            CompleteWithFailure();
		            postFetchJob.Abort();
	            } else {
		            Debug.Log("Assigning");
		            try {
			            result.container = (PrimitiveMaterialVariationContainer)fetchJob.primitives[this.param.guid];
		            } catch (System.Exception e) {
			            Debug.LogException(e);
			            // A record of another kind fails this job; postFetchJob is never run.
			            loadError = Loader.LoadError.Failed;
			            CompleteWithFailure();
			            postFetchJob.Abort();
			            return;
		            }

		            Debug.Log("Thawing");
		            postFetchJob.Thaw();
	            }
	        };

	        // This job completes only after postFetchJob, which waits on all the material loads.
	        DependsOn(postFetchJob);
	        MainQueue.Instance.Push(postFetchJob);
		}
		
		public override Loader.LoadError GetError() {
			return loadError;
		}
		
		public override MaterialVariationLoadResult GetResult() {
			return result;
		}
		
		protected bool? RunPostFetch(Job job) {

			/* now that we know about all the material targets we can requests the materials for the material target (aka submesh)
			 */
			Debug.Log("MaterialVariation.RunPostFetch:"+result.container.primitiveMaterialVariation.MaterialTargets.Count);
			foreach (var primitiveMaterialTarget in result.container.primitiveMaterialVariation.MaterialTargets) {
				// Targets with no material are skipped, which leaves uMats shorter than the target
				// list; LinkWithMeshItem skips them too.
				if (primitiveMaterialTarget.Material == null) {
					Debug.LogError("Material in target is null, it should not be");
					continue;
				}

				Debug.Log("MT: " + primitiveMaterialTarget.Material.Id +" name: "+primitiveMaterialTarget.Material.Name);
				PrimitiveMaterialContainer pmc = new PrimitiveMaterialContainer {
					MaterialData = primitiveMaterialTarget.Material
				};
				
				MaterialLoadJob.MaterialLoadOptions param = new MaterialLoadJob.MaterialLoadOptions {
					guid = primitiveMaterialTarget.Material.Id,
					container = pmc
				};

				var mMaterialLoadJob = Loader.LoadMaterial(param, job.id);
				mMaterialLoadJob.OnJobDoneMain += _ => {
					if (_.wasSuccess != true) {
						// Any failed material load fails the post-fetch step, and the error is
						// reported as Failed.
						loadError = Loader.LoadError.Failed;
						job.CompleteWithFailure();
					} else {
						result.uMats.Add(mMaterialLoadJob.GetResult());
						_.CompleteWithSuccess();
					}
				};
				
				_materialJobs.Add(mMaterialLoadJob);
			}

			// Finishes once every material job is done; returning null leaves completion to those
			// jobs.
			job.CompleteAfter(_materialJobs, true);
			return null;
		}

		protected bool? Execute(Job job) {
			Debug.Log("MaterialVariation.RunMain");
			// Rebuild uMats in MaterialTargets order from the material jobs.
			result.uMats.Clear();
			foreach (var m in _materialJobs)
				result.uMats.Add((m as MaterialLoadJob).GetResult());
			return true;
		}
	}
}
