using System;
using System.Collections.Generic;
using System.Linq;
using Bradaza.Asset;
using Bradaza.Utils;
using WelsaDex.Primitives;
using UnityEngine;
using Guid = System.String;

namespace Bradaza
{
	public class Catalog
	{
		public enum CatalogError
		{
			Success,
			Failed
		}

		public enum AvatarRequest
		{
			All,
			App,
			User
		}

		/// <summary>
		/// Rebuilds the Bradaza Catalog
		/// </summary>
		public static ApiJobNoResult Refresh()
		{
			var refreshJob = AssetUtility.SetupRefreshJob();
			var returnJob = ApiJobNoResult.CreateSimpleWrapperJob(refreshJob);
			return returnJob;
		}

		/// <summary>
		/// Searches for Avatar assets.
		/// </summary>
		/// <returns>The avatars.</returns>
		public static SearchCatalogJob GetAvatars(AvatarRequest avatarRequest = AvatarRequest.All)
		{
			var searchRequest = new AssetUtility.SearchAssetRequest();
			searchRequest.types.Add(SchematicType.AvatarItem);

			return SearchForAvatars(searchRequest, avatarRequest);
		}

		/// <summary>
		/// Separate from SearchForAssets because avatar searches also carry an avatar container per
		/// asset and are filtered by app or user origin.
		/// </summary>
		private static SearchCatalogJob SearchForAvatars(AssetUtility.SearchAssetRequest searchRequest, AvatarRequest avatarRequest)
		{
			var returnJob = new SearchCatalogJob();
			var innerJob = AssetUtility.SearchAssets(searchRequest, returnJob.id);

			// set up callbacks
			returnJob.WrapAndQueueJob(innerJob,
									   (job) => {
										   returnJob.catalogItems = new List<CatalogEntry>();
										   // The result lists are read by the same index, so
										   // avatarContainers[i] must line up with assetInfos[i]
										   // and be at least as long.
										   for (int i = 0; i < innerJob.result.assetInfos.Count; i++) 
										   {
												var assetInfo = innerJob.result.assetInfos[i];
												var extras = innerJob.result.avatarContainers [i];
												var item = new CatalogEntry { assetInfo = assetInfo, avatarContainer = extras };
												// App keeps only app avatars, User keeps only
												// non-app ones, and All keeps everything; && binds
												// tighter than ||, so each pair is tested as a unit.
												if (avatarRequest == AvatarRequest.App && !item.IsAppAvatar 
													|| avatarRequest == AvatarRequest.User && item.IsAppAvatar)
												{
													continue;
												}
												returnJob.catalogItems.Add (item);
										   }
									   },
									   (job) => { returnJob.error = CatalogError.Failed; }
			);

			return returnJob;
		}

		/// <summary>
		/// Creates a new CatalogEntry for an AvatarItem that is known to be a correctly
		/// configured app avatar.
		/// </summary>
		/// <returns>The avatar entry.</returns>
		/// <param name="ai">Ai.</param>
		public static CatalogEntry CreateNewAvatarEntry(AvatarItem ai)
		{
			var newEntry = new CatalogEntry();

			// The entry takes both its asset info and its container from the same definition, so
			// the two describe the same schematic data.
			var avatarInfo = new AvatarInfo(ai);
			newEntry.assetInfo = new AvatarAssetInfo(avatarInfo.GetDefinition().AvatarSchematicData);

			newEntry.avatarContainer = avatarInfo.GetDefinition();

			return newEntry;
		}

		/// <summary>
		/// Updates the catalog entry from avatar item.
		/// </summary>
		/// <param name="avatarCatalogEntry">Avatar catalog entry.</param>
		/// <param name="ai">Ai.</param>
		public static void UpdateCatalogEntryFromAvatarItem(CatalogEntry avatarCatalogEntry, AvatarItem ai)
		{
			var avatarInfo = new AvatarInfo(ai);
			// The definition is refreshed from the item before it is read, so the entry picks up
			// the item's current state rather than its state at construction.
			avatarInfo.UpdateAvatarDefinition(ai);
			// The entry must already hold an AvatarAssetInfo; any other asset info gives null here
			// and the next line throws.
			var aai = avatarCatalogEntry.assetInfo as AvatarAssetInfo;
			aai.UpdateFromSchematic(avatarInfo.GetDefinition().AvatarSchematicData);
			avatarCatalogEntry.avatarContainer = avatarInfo.GetDefinition();
		}

		/// <summary>
		/// Searches for all Figure assets compatible with the provided AvatarItem
		/// </summary>
		/// <returns>The figures.</returns>
		/// <param name="avatar">Avatar.</param>
		public static SearchCatalogJob SearchForFigures(AvatarItem avatar)
		{
			return SearchForFigures (avatar.BodyManager.GetRigItem ().BradazaGuid);
		}
		public static SearchCatalogJob SearchForFigures(string rigBradazaGuid)
		{
			var request = new AssetUtility.SearchAssetRequest();
			request.types.Add(SchematicType.FigureItem);
			return SearchForAssets(request, rigBradazaGuid);
		}

		/// <summary>
		/// Searches for compatible Cloth asset items with the supplied clothingRegions.
		/// </summary>
		/// <returns>The clothing.</returns>
		/// <param name="avatar">Avatar.</param>
		/// <param name="clothingRegions">Regions.</param>
		public static SearchCatalogJob SearchForClothing(AvatarItem avatar, List<string> clothingRegions)
		{
			return SearchForRegionalAssets(clothingRegions, avatar.BodyManager.GetRigItem().BradazaGuid,
				new List<SchematicType>() { SchematicType.ClothItem });
		}
		public static SearchCatalogJob SearchForClothing(string rigBradazaGuid, List<string> clothingRegions)
		{
			return SearchForRegionalAssets(clothingRegions, rigBradazaGuid,
				new List<SchematicType>() { SchematicType.ClothItem });
		}

		/// <summary>
		/// Searches for compatible Hair asset items with the supplied hairRegions.
		/// </summary>
		/// <returns>The hair.</returns>
		/// <param name="avatar">Avatar.</param>
		/// <param name="hairRegions">Hair regions.</param>
		public static SearchCatalogJob SearchForHair(AvatarItem avatar, List<string> hairRegions)
		{
			return SearchForHair (avatar.BodyManager.GetRigItem().BradazaGuid, hairRegions);
		}

		public static SearchCatalogJob SearchForHair(string rigBradazaGuid, List<string> hairRegions)
		{
			// can mix and match hairstyles with hats, so search for both.
			return SearchForRegionalAssets(hairRegions, rigBradazaGuid,
				new List<SchematicType>() { SchematicType.ClothItem, SchematicType.HairItem });
		}


		/// <summary>
		/// Searches for compatible Morphable asset items with the supplied avatar
		/// </summary>
		/// <returns>The morphables.</returns>
		/// <param name="avatar">Avatar.</param>
		public static SearchCatalogJob SearchForMorphables(AvatarItem avatar, List<string> regions = null)
		{
			string rigGuid = avatar.BodyManager.GetRigItem().BradazaGuid;
			string meshGuid = GetFigureMesh (avatar).BradazaGuid;
			return SearchForMorphables (rigGuid, meshGuid, regions);
		}

		/// <summary>
		/// Searches for compatible Morphable asset items with the supplied Mesh & Rig
		/// </summary>
		/// <returns>The morphables.</returns>
		public static SearchCatalogJob SearchForMorphables(string rigBradazaGuid, string meshBradazaGuid, List<string> regions = null)
		{
			// With no rig the search is untyped by rig or mesh and ignores both the mesh and the
			// regions.
			if (rigBradazaGuid == null) 
			{
				var request = new AssetUtility.SearchAssetRequest ();
				request.types.Add (SchematicType.MorphableItem);
				return SearchForAssets (request);
			}
			else
			{
				// Always true in this branch, because a null rig returned above; the rig search
				// therefore always runs.
				bool searchRig = rigBradazaGuid != null;
				bool searchMesh = meshBradazaGuid != null;

				// Need to split up morphables by applicability to rig or mesh (or both)
				SearchCatalogJob searchWithRig = null, searchWithMesh = null;
				if (searchRig)
				{
					var request = new AssetUtility.SearchAssetRequest ();
					request.types.Add (SchematicType.MorphableItem); 
					request.rigGuids.Add (rigBradazaGuid);
					if (regions != null)
					{
						request.tags.AddRange (regions);
					}
					searchWithRig = SearchForAssets (request);

					if (!searchMesh)
					{
						return searchWithRig;
					}
				}
				if (searchMesh)
				{
					var request = new AssetUtility.SearchAssetRequest ();
					request.types.Add (SchematicType.MorphableItem); 
					request.meshGuids.Add (meshBradazaGuid);
					if (regions != null)
					{
						request.tags.AddRange (regions);
					}
					searchWithMesh = SearchForAssets (request);

					if (!searchRig)
					{
						return searchWithMesh;
					}
				}

				// Reached only when both a rig and a mesh are given, so both sub-searches exist
				// and their results are merged here.
				var returnJob = new Catalog.SearchCatalogJob();

				var mainJob = new Job();
				mainJob.DependsOn (searchWithRig);
				mainJob.DependsOn (searchWithMesh);
				mainJob.function = job => { 
					returnJob.catalogItems = new List<CatalogEntry> ();
					// Either sub-search failing fails the whole search, and no partial list is
					// returned.
					if (searchWithRig.error == Catalog.CatalogError.Failed || searchWithMesh.error == Catalog.CatalogError.Failed)
					{
						returnJob.error = CatalogError.Failed;
						return false;
					}
					else
					{
						returnJob.error = CatalogError.Success; 
						returnJob.catalogItems.AddRange (searchWithRig.catalogItems);

						// merge lists to eliminate duplicates
						HashSet<string> guidsAdded = new HashSet<string> ();
						foreach (CatalogEntry ce in searchWithRig.catalogItems)
						{
							guidsAdded.Add (ce.Guid);
						}
						// Rig results come first and keep their order; a mesh result whose Guid
						// was already added is skipped, so each Guid appears once.
						foreach (CatalogEntry ce in searchWithMesh.catalogItems)
						{
							if (guidsAdded.Contains (ce.Guid)) { continue; }
							guidsAdded.Add (ce.Guid);
							returnJob.catalogItems.Add (ce);
						}

						returnJob.error = CatalogError.Success; 
						return true; 
					} };

				// we want the return job to not fire its loaded callbacks if we're still waiting on the main job to do that.
				returnJob.functionNoOp = true;
				returnJob.mainThread = true;
				returnJob.CompleteAfter (mainJob);


				// The main job goes on the queue before the return job, which depends on it to
				// complete.
				MainQueue.Instance.Push (mainJob);
				MainQueue.Instance.Push (returnJob);

				return returnJob;
			}
		}

		/// <summary>
		/// Searches for all decals compatible with given avatar.
		/// </summary>
		/// <returns>The decals.</returns>
		/// <param name="avatar">Avatar.</param>
		public static SearchCatalogJob SearchForDecals(AvatarItem avatar, List<string> decalRegions = null)
		{
			MeshItem mesh = GetFigureMesh(avatar);
			return SearchForDecals (mesh.BradazaGuid, decalRegions);
		}

		/// <summary>
		/// Searches for compatible decals.
		/// </summary>
		/// <returns>The decals.</returns>
		/// <param name="meshBradazaGuid">Mesh bradaza GUID.</param>
		public static SearchCatalogJob SearchForDecals(string meshBradazaGuid, List<string> decalRegions = null)
		{
			var request = new AssetUtility.SearchAssetRequest ();
			request.types.Add (SchematicType.DecalItem);			
			if (decalRegions != null)
			{
				// This assigns the caller's list rather than copying it, so the request shares
				// that list with the caller.
				request.tags = decalRegions;
			}
			if (meshBradazaGuid != null)
			{
				request.meshGuids.Add (meshBradazaGuid);
			}

			return SearchForAssets (request);
		}

		/// <summary>
		/// Searches for compatible collection items.
		/// </summary>
		/// <returns>The collection items.</returns>
		/// <param name="avatar">Avatar.</param>
		public static SearchCatalogJob SearchForCollectionItems(AvatarItem avatar)
		{
			return SearchForCollectionItems (avatar.BodyManager.GetRigItem ().BradazaGuid);
		}
		public static SearchCatalogJob SearchForCollectionItems(string rigBradazaGuid)
		{
			var request = new AssetUtility.SearchAssetRequest();
			request.types.Add(SchematicType.CollectionItem);
			return SearchForAssets(request, rigBradazaGuid);
		}
            
		#region General Searches

		/// <summary>
		/// Find a specific asset by its GUID
		/// </summary>
		/// <param name="guid">The Bradaza ID of the asset</param>
		public static SearchCatalogJob FindAssetByGuid(Guid guid)
		{
			// Avatars are not among the searched types, so an avatar Guid finds nothing here.
			var request = new AssetUtility.SearchAssetRequest();

			request.types.Add(SchematicType.ClothItem);
			request.types.Add(SchematicType.HairItem);
			request.types.Add(SchematicType.DecalItem);
			request.types.Add(SchematicType.FigureItem);
			request.types.Add(SchematicType.MorphableItem);
			request.types.Add(SchematicType.CollectionItem);

			request.assetGuids.Add(guid);

			return SearchForAssets(request);
		}

		/// <summary>
		/// Option structure to pass to FindAssets
		/// </summary>
		public class CatalogSearchOptions
		{
			public enum InstalledType
			{
				// Searches any Item
				All,
				// Searches for Installed Items
				Installed,
				// Searches for not Installed Items
				NotInstalled
			}

            public enum ConditionLogicType
            {
                // If a condition has more than one entry, a logical comparison of all entries uses a logical condition.
                And,

                // If a condition has more than one entry, a logical comparison of all entries uses a logical condition.
                Or
            }

            public enum SearchType
            {
                // The search parameters will be considered exact values.
                Exact,

                // The search parameters will be considered a substring of the values being compared.
                Contains,

                // The values will be considered a prefix of the values being compared.
                StartsWith,

                // The values will be considered a suffix of the values being compared.
                EndsWith,

                // The values will be considered to not be a substring of the values being compared.
                NotContains,

                // The values will be considered to not be a prefix of the values being compared.
                NotStartsWith,

                // The values will be considered to not be a suffix of the values being compared.
                NotEndsWith
            }

            public enum SortColumn
            {
                None,

                // The Bradaza Asset Id of the asset.
                Id,

                // The friendly name of the asset
                AssetName,

                // The installation status of the asset.
                Installed,
            }

            public enum SortDirection
            {
                // Ascending sort direction.
                Ascending,

                // Descending sort direction.
                Descending
            }

            // The list of types that should be returned.
            public List<SchematicType> types = new List<SchematicType>();

            // Should the name search be case sensitive or not. 
            public bool caseSensitive = false;

            // The item name to use in the search
            public string name = String.Empty;

            // This list of rigs that the returned items must support.
            public List<Guid> rigGuids = new List<Guid>();

            // This list of meshes that the returned items must support.
            public List<Guid> meshGuids = new List<Guid>();

            // The list of asset ids to return in the search.
            public List<Guid> assetGuids = new List<Guid>();

            // List of tags to return in the search.
            public List<string> tags = new List<string>();

            // This search should return installed assets or not installed assets. 
            public InstalledType installedType = InstalledType.All;

            // This search should be logical AND or logical OR condition between all search logic
            public ConditionLogicType conditionLogic = ConditionLogicType.And;

            // This search should return items based on name
            public SearchType searchType = SearchType.Contains;

            // The column to sort the results by(only used for BradazaAssetRefreshData)
            public SortColumn sortColumn = SortColumn.None;

            // The direction to sort the results by(only used for BradazaAssetRefreshData)
            public SortDirection sortDirection = SortDirection.Ascending;
		}

        // ReSharper disable once ClassNeverInstantiated.Global
        public class SearchCatalogJob : ApiJobWithResult<List<CatalogEntry>, CatalogError>
        {
            internal CatalogError error;
            internal List<CatalogEntry> catalogItems;

            public override CatalogError GetError() { return error; }
            public override List<CatalogEntry> GetResult() { return catalogItems; }
        }

		/// <summary>
		/// Search the Bradaza Catalog
		/// </summary>
		/// <param name="searchOptions">A structure with settings for the search.</param>
		/// <returns>i. On success, return a list of items that match the search criteria.
		/// ii. Failed</returns>
		public static SearchCatalogJob FindAssets(CatalogSearchOptions searchOptions)
		{
			var request = new AssetUtility.SearchAssetRequest();

			//if search options were passed in, build the request object
			request.types.AddRange(searchOptions.types);
			request.caseSensitive = searchOptions.caseSensitive;
			request.name = searchOptions.name;
			request.rigGuids.AddRange(searchOptions.rigGuids);
			request.meshGuids.AddRange(searchOptions.meshGuids);
			request.assetGuids.AddRange(searchOptions.assetGuids);
			request.tags.AddRange(searchOptions.tags);

            // these enums have to match the client-sdk enums
			request.installedType = (AssetSearchInstalledType)searchOptions.installedType;
            request.conditionLogic = (AssetSearchConditionLogicType)searchOptions.conditionLogic;
            request.searchType = (AssetSearchType)searchOptions.searchType;
            request.sortColumn = (AssetSearchSortColumn)searchOptions.sortColumn;
            request.sortDirection = (AssetSearchSortDirection)searchOptions.sortDirection;

			return SearchForAssets(request);
		}

		/// <summary>
		/// Search for assets in the catalog using regions.
		/// </summary>
		/// <returns>The regional assets.</returns>
		/// <param name="regions">Regions.</param>
		/// <param name="rigBradazaGuid">Rig bradaza GUID.</param>
		/// <param name="schematicTypes">Schematic types.</param>
		private static SearchCatalogJob SearchForRegionalAssets(List<string> regions, string rigBradazaGuid, List<SchematicType> schematicTypes)
		{
			var request = new AssetUtility.SearchAssetRequest();
			request.types.AddRange(schematicTypes);
			if (regions != null)
			{
				// As in SearchForDecals, the regions list is shared with the request rather than
				// copied.
				request.tags = regions;
			}

			return SearchForAssets(request, rigBradazaGuid);
		}

		/// <summary>
		/// Search for assets in the catalog.
		/// </summary>
		/// <returns>The assets.</returns>
		/// <param name="request">Request.</param>
		/// <param name="rigId">Rig identifier.</param>
		private static SearchCatalogJob SearchForAssets(AssetUtility.SearchAssetRequest request, Guid rigId = null)
		{
			// A null rig adds no rig filter, so the search matches assets for any rig.
			if (rigId != null)
			{
				request.rigGuids.Add(rigId);
			}

			var returnJob = new SearchCatalogJob();
			var innerJob = AssetUtility.SearchAssets(request, returnJob.id);

			// set up callbacks
			returnJob.WrapAndQueueJob(innerJob,
									   (job) =>
									   {
										   returnJob.catalogItems = new List<CatalogEntry>();
										   foreach (var assetInfo in innerJob.result.assetInfos)
										   {
											   // Entries built here have no avatar container, so
											   // avatar searches go through SearchForAvatars
											   // instead.
											   var item = new CatalogEntry { assetInfo = assetInfo };
											   returnJob.catalogItems.Add(item);
										   }
									   },
									   (job) => { returnJob.error = CatalogError.Failed; }
			);

			return returnJob;
		}
		#endregion

		#region Deletion

		public static void DeleteAvatar(string guid)
		{
			var op = new Bradaza.Legacy.OutfitOperations();
			// NetOutfitDelete waits for its callback: off the caller's (the player loop's) thread.
			System.Threading.Tasks.Task.Run(() => op.NetOutfitDelete (guid));
		}
		#endregion

		#region Utilities

		private static MeshItem GetFigureMesh(AvatarItem avatar)
		{
			// Returns null when there is no avatar, no base figure, or a figure without meshes;
			// callers that read BradazaGuid from the result will throw in those cases.
			if (avatar != null && avatar.BodyManager.BaseFigure != null)
			{
				var fi = avatar.BodyManager.BaseFigure;
				if (fi.Meshes.Count > 0)
				{
					// Only the first mesh of the base figure is used as the figure's mesh.
					return fi.Meshes.GetItemAtIndex<MeshItem>(0);
				}
			}
			return null;
		}

		/// <summary>
		/// Generate a GUID that identifies a new Asset in the BradazaTM environment. This Guid should be used
		/// when creating new Asset files. The Guid is globally unique between all Users on all Applications.
		/// </summary>
		/// <returns>A new GUID that is globally unique.</returns>
		public static Guid GenerateBradazaGuid()
		{
			return BradazaUtils.GenerateGuid();
		}

		/// <summary>
		/// Syncs assets between the catalog and on-disk.
		/// In particular, if installMissing is set, then we'll 
		/// download and install any assets in the catalog that
		/// have noted that we had installed but are not
		/// present on disk.
		/// </summary>
		/// <param name="installMissing"></param>
		/// <returns></returns>
		public static SyncAssetsJob SyncAssets(bool installMissing = false)
		{
			return AssetUtility.SyncAssets (installMissing);
		}

		/// <summary>
		/// Downloads all assets of the given type.
		/// </summary>
		/// <returns>The all assets of type.</returns>
		/// <param name="type">Type.</param>
		/// <param name="tags">Tag list to search against -- actual search uses "starts with" option, so Cape should capture Caped, Caped_Big, Caped_Small, etc..</param>
		public static ApiJobNoResult DownloadAllAssetsOfType(SchematicType type, List<string> tags = null)
		{
			var job = new ApiJobNoResult();
			job.function = (_job) =>
			{
				var request = new AssetUtility.SearchAssetRequest();
				request.types.Add(type);
				if (tags != null)
				{
					// The tags are matched by prefix, so "Cape" also selects "Caped" and
					// "Caped_Big".
					request.searchType = AssetSearchType.StartsWith;
					request.tags.AddRange(tags);
				}
				// Only the basic search result is requested, since only the Guids and installed
				// flags are read below.
				request.justBasic = true;

				var searchJob = AssetUtility.SearchAssets(request, job.id);

				searchJob.OnJobDoneMain += (_sj) =>
				{
					if (_sj.wasSuccess != true)
					{
						Debug.LogError("Failed to find assets of type: " + type);
						// A failed search is logged and the job completes with failure.
						job.CompleteWithFailure();
					}
					else
					{
						var guidsToDownload = new List<string>();
						for (int i = 0; i < searchJob.result.guids.Count; ++i)
						{
							// installed is read by the same index as guids, so the two lists must
							// run in parallel.
							if (searchJob.result.installed[i] == false)
							{
								guidsToDownload.Add(searchJob.result.guids[i]);
							}
						}
						if (guidsToDownload.Count > 0)
						{
							var j = AssetUtility.DownloadAssets (guidsToDownload);
							j.mainThread = true;
							// The outer job reports the download job's progress as its own.
							j.OnJobProgress += (_dj) => {
								job.stepsTotal = _dj.stepsTotal;
								job.stepsCurrent = _dj.stepsCurrent;
							};
							j.OnJobDone += (_dj) => {
								if (_dj.wasSuccess != true)
								{
									Debug.LogError("Failed to download assets of type: " + type);
									// A failed download is also logged and completed with failure.
									job.CompleteWithFailure();
								}
								else
									job.CompleteWithSuccess();
							};
						}
						else
							job.CompleteWithSuccess();
					}
				};

				// The function returns null and the job completes later from the callbacks, not
				// when this function returns.
				return null;
			};
			MainQueue.Instance.Push (job);

			return job;
		}

		/// <summary>
		/// Returns the asset Guids the avatar refers to; the entry must carry an avatar container.
		/// </summary>
		public static List<string> GetAllAssetsForAvatar(CatalogEntry avatarCatalogEntry)
		{
			string[] arr = avatarCatalogEntry.avatarContainer.AvatarSchematicData.AvatarAssets.Values.ToArray();
			return new List<string>(arr);
		}

		/// <summary>
		/// Downloads all assets (clothing/hair/decals) requested by the avatar.
		/// </summary>
		/// <returns>The all assets for avatar.</returns>
		/// <param name="avatarCatalogEntry">Avatar catalog entry.</param>
		public static ApiJobNoResult DownloadAllAssetsForAvatar(CatalogEntry avatarCatalogEntry)
		{
			var job = new ApiJobNoResult();
			job.function = (_job) =>
			{
				var guids = avatarCatalogEntry.avatarContainer.AvatarSchematicData.AvatarAssets.Values.ToArray();

				// With no assets stepsTotal is 0, no sub-job runs, and the job completes at once.
				job.stepsTotal = guids.Length;
				job.stepsCurrent = 0;
				if (job.stepsTotal == 0) job.CompleteWithSuccess();
				for (int i = 0; i < job.stepsTotal; ++i)
				{
					var subJob = Catalog.DownloadAsset (guids [i]);
					subJob.OnJobSuccess += (__) => {
						// Each success adds one step, and the job succeeds once every asset has
						// succeeded; any single failure fails the whole job.
						job.stepsCurrent++;
						if (job.stepsCurrent == job.stepsTotal) job.CompleteWithSuccess();
					};
					subJob.OnJobFailed += (__) => {
						job.CompleteWithFailure ();
					};
				}
				return null;
			};
			MainQueue.Instance.Push (job);

			return job;
		}

		public static ApiJobNoResult DownloadAssets (List<string> guids)
		{
			var job = new ApiJobNoResult();
			job.function = (_job) =>
			{
				// As with avatar downloads, an empty list completes the job at once.
				job.stepsTotal = guids.Count;
				job.stepsCurrent = 0;
				if (job.stepsTotal == 0) job.CompleteWithSuccess();
				for (int i = 0; i < job.stepsTotal; ++i)
				{
					var subJob = Catalog.DownloadAsset (guids [i]);
					subJob.OnJobSuccess += (__) => {
						job.stepsCurrent++;
						if (job.stepsCurrent == job.stepsTotal) job.CompleteWithSuccess();
					};
					subJob.OnJobFailed += (__) => {
						job.CompleteWithFailure ();
					};
				}
				return null;
			};
			MainQueue.Instance.Push (job);

			return job;
		}

		/// <summary>
		/// Downloads one asset by wrapping a single-item batch download.
		/// </summary>
		public static ApiJobNoResult DownloadAsset (Guid guid)
		{
			var guids = new List<string>() { guid };
			var job = AssetUtility.DownloadAssets (guids);

			var returnJob = ApiJobNoResult.CreateSimpleWrapperJob(job);
			return returnJob;
		}
		#endregion
	}
}
