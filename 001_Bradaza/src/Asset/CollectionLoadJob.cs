/*
 * Loads a collection record, then each item, decal, morph, eye and material record it lists, in
 * chained job phases. The constructor fetches the collection by guid, and the fetch's done handler
 * stores the container in result and starts OnPostCollectionFetch. That phase fetches the listed
 * assets, starts one load job per schematic, and pushes a records job that depends on those loads
 * and runs OnRecordsPhase. OnRecordsPhase starts decal and morph jobs, applies eye and material
 * records at once, and waits on the decal and morph jobs under one more job. That job's done
 * handler completes the records job and calls Thaw, matching the Freeze in the constructor.
 */
using WelsaDex.Primitives;
using Bradaza;
using System.Collections.Generic;
using UnityEngine;

namespace Bradaza.Asset
{
	public class CollectionLoadJob : ApiJobWithResult<CollectionLoadJob.CollectionLoadResult, Loader.LoadError>
	{
		/// <summary>
		/// guid names the collection to load. avatarItem may be null: morph and eye records are
		/// then skipped, and decal and material records find no mesh.
		/// </summary>
		private readonly CollectionLoadOptions param;

		private Loader.LoadError loadError;
		/// <summary>
		/// Filled by the first fetch's handler and read by both later phases, so it is the state
		/// the phases share.
		/// </summary>
		private CollectionLoadResult result;

		internal CollectionLoadJob(CollectionLoadOptions param)
		{
			this.param = param;
			name = "Collection.Load:" + param.guid;
			result = new CollectionLoadResult();

			// This job's id is passed as the parent of the fetch, and the done handler below
			// drives the next phase.
			RecordJob fetchJob = RecordFetcher.Fetch(param.guid, true, false, true, id);
			fetchJob.OnJobDone += (a) =>
			{
				// A missing key and a null value both count as a missing collection, and either
				// one fails the whole load before any later phase starts.
				if( ! fetchJob.primitives.ContainsKey(param.guid)
					|| fetchJob.primitives[param.guid] == null )
				{
					Debug.LogError($"Failed to locate collection: {param.guid}");

					CompleteWithFailure();
					return;
				}
				
				// Stored before the next phase, because OnPostCollectionFetch and OnRecordsPhase
				// read the collection data from result rather than from the fetch.
				result.primitiveCollectionContainer = fetchJob.primitives[param.guid] as PrimitiveCollectionContainer;
				
				OnPostCollectionFetch(fetchJob.id);
			};

			// Execute only returns true. The real work runs in the fetch callbacks, and this
			// Freeze is matched only by the Thaw in the final done handler of OnRecordsPhase.
			function = Execute;
			Freeze();
		}

		public override Loader.LoadError GetError()
		{
			return loadError;
		}

		public override CollectionLoadResult GetResult()
		{
			return result;
		}
		
		/// <summary>
		/// The records job is built first but not queued, so its id can parent the asset fetch. It
		/// is pushed only after each item load job has been made its dependency.
		/// </summary>
		private void OnPostCollectionFetch(int parentJobId = -1)
		{
			Job recordsJob = new Job();
			recordsJob.parentId = parentJobId;
			recordsJob.name = "Collection:RecordsJob:" + param.guid;
			recordsJob.DoesFailedDependencyAbortParent = false;
			recordsJob.mainThread = true;
			recordsJob.function = OnRecordsPhase;

			// Fetch the primitive items associated with this collection
			var collectionData = result.primitiveCollectionContainer.CollectionData;
			
			// All asset ids of the collection are fetched in one call, parented to the records
			// job.
			RecordJob fetchJob = RecordFetcher.Fetch(collectionData.AssetIds, true, false, true, recordsJob.id);
			fetchJob.OnJobDone += (a) =>
			{
				List<Primitive> primitives = new List<Primitive>();
				foreach (var primitiveEntry in fetchJob.primitives)
				{
					// Null entries are logged and dropped, so one missing asset does not stop the
					// others from loading.
					if (primitiveEntry.Value == null)
					{
						Debug.LogWarning($"Failed to load asset: {primitiveEntry.Key}");
						continue;
					}

					primitives.Add(primitiveEntry.Value);
				}

				List<Job> recordFetchJobs = new List<Job>();
				foreach (Primitive primitive in primitives)
				{
					
					// Only schematic primitives get a load job, and other primitive types are
					// passed over. Figure, cloth and hair loads also receive the avatar item,
					// while any other schematic type goes through LoadSchematic without it.
					if (primitive.primitiveType == BradazaPrimitiveType.PrimSchematic)
					{
						PrimitiveSchematicContainer schematic = (PrimitiveSchematicContainer)primitive;
						SchematicType schematicType = schematic.schematicType;
						if (schematicType == SchematicType.FigureItem)
						{
							FigureLoadJob.FigureLoadOptions figureLoadOptions = new FigureLoadJob.FigureLoadOptions()
							{
								guid = primitive.primitiveID,
								avatarItem = param.avatarItem,
								container = schematic
							};
							
							// Each item load job is parented to the asset fetch job and collected
							// as a dependency of the records job.
							FigureLoadJob job = Loader.LoadFigure(figureLoadOptions, fetchJob.id);
							recordFetchJobs.Add(job);
						}
						else if (schematicType == SchematicType.ClothItem)
						{
							ClothLoadJob.ClothLoadOptions clothLoadOptions = new ClothLoadJob.ClothLoadOptions()
							{
								guid = primitive.primitiveID,
								avatarItem = param.avatarItem,
								container = schematic
							};
							ClothLoadJob job = Loader.LoadCloth(clothLoadOptions, fetchJob.id);
							recordFetchJobs.Add(job);
						}
						else if (schematicType == SchematicType.HairItem)
						{
							HairLoadJob.HairLoadOptions hairLoadOptions = new HairLoadJob.HairLoadOptions()
							{
								guid = primitive.primitiveID,
								avatarItem = param.avatarItem,
								container =  schematic
							};
							HairLoadJob job = Loader.LoadHair(hairLoadOptions, fetchJob.id);
							recordFetchJobs.Add(job);
						}
						else
						{
							SchematicLoadJob.SchematicLoadOptions so = new SchematicLoadJob.SchematicLoadOptions
							{
								guid = primitive.primitiveID,
								container = schematic
							};
							SchematicLoadJob job = Loader.LoadSchematic(so, fetchJob.id);
							recordFetchJobs.Add(job);
						}
					}
				}
				
				// With no schematic items the list is empty, and the records job is still pushed.
				recordsJob.DependsOn(recordFetchJobs);
				MainQueue.Instance.Push(recordsJob);
			};
		}

		/// <summary>
		/// Runs as the records job's function and returns null. That job is completed by the
		/// CompleteWithSuccess call in the done handler below, once the decal and morph jobs have
		/// finished.
		/// </summary>
		private bool? OnRecordsPhase(Job job)
		{
			Job schematicsDecalsMorphsJob = new Job();
			schematicsDecalsMorphsJob.parentId = job.id;
			schematicsDecalsMorphsJob.name = "Collection:RecordsPhase:" + param.guid;
			schematicsDecalsMorphsJob.mainThread = true;
			
			List<Job> jobsToRunTogether = new List<Job>();

			// Decals require a secondary lookup
			Dictionary<string, MeshItem> meshItemLookup = new Dictionary<string, MeshItem>();
			if (param.avatarItem != null)
			{
				// GetComponentsInChildren also returns the avatar's own MeshItem. If two meshes
				// share a guid, the later one overwrites the earlier in the lookup.
				var meshItems = param.avatarItem.GetComponentsInChildren<MeshItem>();
				foreach (var meshItem in meshItems)
				{
					meshItemLookup[meshItem.BradazaGuid] = meshItem;
				}
			}
			
			// 1. Load decals
			foreach (PrimitiveDecalRecord pdr in result.primitiveCollectionContainer.CollectionData.DecalRecords)
			{
				DecalLoadJob.DecalLoadOptions dlo = new DecalLoadJob.DecalLoadOptions();
				dlo.guid = pdr.ItemId;
				dlo.pdr = pdr;

				// Decal records name their target mesh by guid. A decal whose mesh is not under
				// the avatar is logged and skipped, and the load does not fail.
				if (meshItemLookup.TryGetValue(pdr.MeshId, out MeshItem meshItem))
				{
					dlo.meshItem = meshItem;
					DecalLoadJob decalLoadJob = Loader.LoadDecal(dlo, schematicsDecalsMorphsJob.id);
					jobsToRunTogether.Add(decalLoadJob);
				}
				else
				{
					Debug.LogWarning($"Failed to locate mesh with guid: {pdr.MeshId} for decal: {pdr.ItemId}");
				}
			}

			// 2. Load morphs
			foreach (PrimitiveMorphRecord pmr in result.primitiveCollectionContainer.CollectionData.MorphRecords)
			{
				if (param.avatarItem == null)
				{
					Debug.LogWarning("Asking to drive a morph but avatarItem is null");
					continue;
				}
					
				// The stored value is scaled before it is set, so a record value of 75 is passed
				// as 0.75.
				float value = pmr.Value * 0.01f;

				// Setting via local API
				ApiJobNoResult morphJob = param.avatarItem.MorphableManager.SetMorph(pmr.MorphId, value, false, parentJobId: schematicsDecalsMorphsJob.id);
				jobsToRunTogether.Add(morphJob);
			}
			
			// 3. Load actions
			foreach (PrimitiveEyeModifierRecord eyeModifierRecord in result.primitiveCollectionContainer.CollectionData.EyeRecords)
			{
				if (param.avatarItem == null)
				{
					Debug.LogWarning("Asking to drive an eye modifier but avatarItem is null");
					continue;
				}
				
				// The list is created on first use, and eye records are appended after any
				// modifiers already there.
				if (param.avatarItem.Modifiers == null)
				{
					param.avatarItem.Modifiers = new List<ItemModifierRecord>();
				}
					
				param.avatarItem.Modifiers.Add(new EyeModifierRecord(eyeModifierRecord));
			}
			
			foreach (PrimitiveMaterialModifierRecord mr in result.primitiveCollectionContainer.CollectionData.MaterialRecords)
			{
				MeshItem aim = null;
				if (!meshItemLookup.TryGetValue(mr.MeshId, out aim))
				{
					Debug.LogWarning($"Failed to locate mesh: {mr.MeshId} for material record: {mr.Id}");
					continue;
				}

				// Material modifiers are applied at once with no job, so nothing waits on them.
				aim.ApplyMaterialModifier(mr);
			}

			if (param.avatarItem != null)
			{
				// Runs once after all eye records are added, and also runs when the collection has
				// no eye records.
				param.avatarItem.ApplyModifiers();
			}

			// Only decal and morph jobs are dependencies, because eye and material records were
			// already applied synchronously above.
			schematicsDecalsMorphsJob.DependsOn(jobsToRunTogether);

			schematicsDecalsMorphsJob.OnJobDone += (j) =>
			{
				// The records job is completed and the outer load is thawed only after every decal
				// and morph job under this job has finished.
				job.CompleteWithSuccess();

				Debug.Log("Collections prep done, firing main job");

				Thaw();
			};
			
			MainQueue.Instance.Push(schematicsDecalsMorphsJob);
			
			return null;
		}

		private bool? Execute(Job job)
		{
			return true;
		}
		
		public class CollectionLoadOptions
		{
			public string guid;
			public AvatarItem avatarItem;
		}

		public class CollectionLoadResult
		{
			internal PrimitiveCollectionContainer primitiveCollectionContainer = null;
		}
	}
}
