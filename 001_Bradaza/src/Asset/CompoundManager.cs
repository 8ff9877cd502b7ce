using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Bradaza.Utils;
using Bradaza.Core;
using Bradaza.Eviction;
using WelsaDex.Primitives;
using Bradaza.Serialization;

namespace Bradaza.Asset
{
	/// <summary>
	/// Owns the avatar's attached compound items, keyed by instance id, and keeps the hiding graph,
	/// shape adjustments and hiding masks in step with every add and remove.
	/// </summary>
	public class CompoundManager : AvatarManagerBase
	{
		#region variables
		internal ItemDict ContentList = new ItemDict();
		#endregion 

		/**********************************************************
		 * INTERNAL INITIALIZATION FUNCTIONS
		 */
		internal CompoundManager(AvatarItem avatarItem) : base(avatarItem)
		{ }

		/**********************************************************
		 * COMPOUND ITEMS 
		 * these calls deliver individual assets to and from the avatar to
		 * enable shape, color and texture adjustments beyond the avatar itself 
		 * 
		 * CompoundItem are a grouping of rigmorphs, morphs and colors that enable
		 * a complete reconstruction of an assets properties, including: 
		 * hierarchy, color, texture; itemized selection, as well as the required attachments:
		 * the mesh, material, rig and weightmaps 
		 */
		/// <summary>
		/// Searches the avataritem ContentList for the indicated compoundItem by BradazaGuid
		/// </summary>
		/// <param name="guid"></param>
		/// <returns>CompoundItem or null</returns>
		public CompoundItem GetCompoundItem(string guid)
		{
			//// does not need item list update
			foreach(CompoundItem ci in ContentList.Values)
			{
				if (ci.BradazaGuid == guid)
				{
					return ci;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns all the compound items in the contentList as a List
		/// </summary>
		/// <returns>List of CompoundItems</returns>
		public List<CompoundItem> GetAllCompoundItems()
		{
			return new List<CompoundItem>(ContentList.Values.Cast<CompoundItem>());
		}

		/// <summary>
		/// Adds a compound asset to the avatar AND connect it to the avatar base figure. 
		/// When an item is connected, it becomes an integral part of the avatar and no longer
		/// a separate mesh
		/// </summary>
		/// <param name="_it">Compound Item</param>
		/// <param name="parentJobId">id of the parent job</param>
		internal Job AddCompoundItem(CompoundItem _it, int parentJobId = -1)
		{
			// The content list is keyed by instance id, so adding the same instance twice throws
			// before anything is attached or destroyed.
			if (ContentList.ContainsKey(_it.BradazaInstanceId))
				throw new Exception(_it.BradazaName + "'s hash " + _it.BradazaInstanceId + " already exists in this Avatar's content List.");


			// Exact type comparison: subclasses of ClothItem or HairItem skip the figure
			// compatibility check.
			if (_it.GetType() == typeof(ClothItem) ||
				_it.GetType() == typeof(HairItem))
			{
				if (!CheckFigureCompatability(_it))
				{
					string failedCompoundName = _it.BradazaName;
					string baseFigureName = avatarItem.BodyManager.BaseFigure.BradazaName;
					UnityEngine.Debug.LogError("Compound Item: " + _it.BradazaGuid + " => " + failedCompoundName + " is not compatible");


					// Destroy is deferred to the end of the frame and is the call for play mode;
					// edit mode needs DestroyImmediate. The item is destroyed before the
					// exception, so callers must not touch it after a compatibility failure.
					if (Application.isPlaying)
					{
						UnityEngine.Object.Destroy(_it.gameObject);
					}
					else
					{
						UnityEngine.Object.DestroyImmediate(_it.gameObject);
					}
					throw new Exception(failedCompoundName + " is incompatible with " + baseFigureName);
				}
			}

			if (!ALEManager.Authenticate(avatarItem.BradazaGuid, _it.BradazaGuid))
			{
				string errstr = "There was an authentication issue between " + avatarItem.BradazaName + " and " + _it.BradazaName;
				throw new System.Exception(errstr);
			}

			// The eviction list is computed before the new item enters the content list, but the
			// evicted items are only removed once shape adjustments finish (or immediately when no
			// job is needed).
			List<CompoundItem> evictionlist = ALEManager.CheckForEviction(avatarItem, _it);

			// Added before the graph is rebuilt so the new item takes part in it; the HelGraph
			// check below depends on this order.
			ContentList.Add(_it.BradazaInstanceId, _it, false);
			ALEManager.GenerateHELGraph(avatarItem);

			_it.transform.SetParent(avatarItem.transform);
			_it.InitWithAvatar(avatarItem);

			Job morphJob = null;
			// Skinned mesh renderers are rebuilt after InitWithAvatar so the new item's meshes are
			// bound to the rig before any morph generation runs.
			avatarItem.BodyManager.GetRigItem().RebuildDependentSMRs();
			// Only items present in the rebuilt graph need figure morphs; others are shown
			// straight away and the call returns an already successful job.
			if (avatarItem.HelGraph.Contains(_it.BradazaInstanceId))
				morphJob = RequestFigureMorphGenerationForItem(_it, false, parentJobId);


			if (morphJob != null)
			{
				// The success handler destroys objects and recomputes masks, so it runs on the
				// main thread.
				morphJob.mainThread = true;
				morphJob.OnJobSuccess += delegate (Job a)
				{
					// have to remove these before we call computeAIs, because those dont
					// include the AIs from items in the same chain. Evicting after
					// computing causes the new item (our incoming item) to not be
					// factored into the AI calc for the sake of the already connected items
					RemoveCompoundItems(evictionlist);

                    // This needs to happen after the RemoveComoundItems because it uses
					// model bounds.
                    foreach(MeshItem mi in _it.Meshes.Values)
                    {
						mi.RecalculateBounds(false);
                    }


					avatarItem.AlphaMaskManager.ComputeAIMasks(false);

					_it.Show();
				};
			}
			else
			{
				RemoveCompoundItems(evictionlist);
				avatarItem.AlphaMaskManager.ComputeAIMasks(false);
				_it.Show();
			}
			// Callers always get a chainable job, never null.
			return morphJob != null ? morphJob : Job.AlreadySuccessfulJob;

		}

		public CompoundItem RemoveCompoundItem(string guid, bool delete = true, bool recomputeAI = true)
		{
			Debug.Log("AvatarItem.RemoveCompoundItem by guid: " + guid);
			CompoundItem _ci = GetCompoundItem(guid);

			// A lookup by BradazaGuid can miss an item that is only keyed by the passed id, so
			// the list is popped by that key as a fallback.
			if (_ci == null)
            {
				// Could be an uninitialized aux-item
				_ci = ContentList.Pop<CompoundItem>(guid, true);
				if(_ci == null)
                {
					Debug.LogWarning("Asked to remove a compound item: " + guid + " but it doesn't exist in our ContentList");
					return null;
                }
            }
			else
				ContentList.Remove(_ci.BradazaInstanceId, true);
			
			// Detached from the avatar and unparented before the graph rebuild, so the rebuilt
			// graph and masks no longer see it.
			_ci.TermWithAvatar(avatarItem);

			_ci.transform.SetParent(null);
			
			ALEManager.GenerateHELGraph(avatarItem);

			// Callers removing several items pass false and recompute masks once afterwards.
			if (recomputeAI)
			{
				avatarItem.AlphaMaskManager.ComputeAIMasks(false);
			}

			if (delete)
			{
				if (Application.isPlaying)
				{
					UnityEngine.Object.Destroy(_ci.gameObject);
				}
				else
				{
					UnityEngine.Object.DestroyImmediate(_ci.gameObject);
				}
				// Returns null when deleted, otherwise the detached, unparented item for reuse.
				_ci = null;
				
			}//end if delete

			// Removing an item can leave paired morphs without their partner mesh or tag; those
			// are destroyed here.
			RemoveObsoletePairedMeshMorphablesInternal();

			return _ci;
		}

		internal CompoundItem RemoveCompoundItem(CompoundItem _ci, bool delete = true, bool recomputeAI = true)
		{
			return RemoveCompoundItem(_ci.BradazaInstanceId, delete, recomputeAI);
		}

		/// <summary>
		/// Each removal skips the mask recompute; the rig's renderers are rebuilt once after the
		/// whole batch.
		/// </summary>
		private void RemoveCompoundItems(List<CompoundItem> items)
		{
			foreach (CompoundItem item in items)
			{
				RemoveCompoundItem(item, true, false);
			}
			RigItem rig = avatarItem.BodyManager.GetRigItem();
			if (rig != null)
			{
				rig.RebuildDependentSMRs();
			}
		}

		private void RemoveCompoundItems(List<string> ids)
		{
			foreach (string guid in ids)
			{
				RemoveCompoundItem(guid, true, false);
			}
			RigItem rig = avatarItem.BodyManager.GetRigItem();
			if (rig != null)
			{
				rig.RebuildDependentSMRs();
			}
		}

		private void RemoveObsoletePairedMeshMorphablesInternal()
        {
			MorphableItem[] morphs = avatarItem.GetComponentsInChildren<MorphableItem>();
			// Iterated backwards so destroying components while walking the array is unaffected.
			for (int i = morphs.Length - 1; i >= 0; --i)
			{
				MorphableItem morph = morphs[i];
				bool delete = false;
				if (morph.IsPairedMorphable)
				{
					if (!morph.PairedMeshExists(null, null))
						delete = true;
				}
				else if (morph.IsPairedTagMorphable)
				{
					if (!morph.PairedTagExists())
						delete = true;
				}

				if (delete)
				{
					if (Application.isPlaying)
						UnityEngine.Object.Destroy(morph);
					else
						UnityEngine.Object.DestroyImmediate(morph);
				}
			}
		}

		/// <summary>
		/// Compatible when the item shares at least one rig with the base figure; with no base
		/// figure everything is accepted. An item with no rigs is rejected.
		/// </summary>
		private bool CheckFigureCompatability(CompoundItem _ci)
		{
			FigureItem figure = avatarItem.BodyManager.BaseFigure;
			if (figure == null) return true;
			foreach (string rigGuid in _ci.Rigs.Keys)
			{
				if (figure.Rigs.ContainsKey(rigGuid)) return true;
			}
			return false;
		}

		/// <summary>
		/// Searches from the end so the most recently added item wins when several share a
		/// BradazaGuid.
		/// </summary>
		private CompoundItem GetCompoundItemFromGuidReverse(string guid)
		{
			for (int i = ContentList.Values.Count - 1; i >= 0; i--)
			{
				var item = ContentList.Values[i] as CompoundItem;
				if (item == null)
				{
					continue;
				}
				if (item.BradazaGuid == guid) return item;
			}
			return null;
		}


		public bool HasCompoundItem(string guid)
		{
			//// does not need item list update
			foreach (CompoundItem ci in ContentList.Values)
			{
				if (ci.BradazaGuid == guid) return true;
			}
			return false;
		}

		internal HashSet<string> GetContentlistGuids()
		{
			HashSet<string> guids = new HashSet<string>();
			foreach (ItemBase i in ContentList.Values)
			{
				if (!guids.Contains(i.BradazaGuid))
					guids.Add(i.BradazaGuid);
			}
			return guids;
		}


		/// <summary>
		/// generate the morphs for items in q that we need to generate
		/// </summary>
		/// <param name="_ci">the compoundItem to add/remove</param>
		/// <param name="_finished">true if AddCompoundItem, false if RemoveCompoundItem</param>
		/// <param name="parentJobId">id of the parent job</param>
		/// <returns>Job that can be chained to</returns>
		internal Job RequestFigureMorphGenerationForItem(CompoundItem _ci = null, bool _finished = false, int parentJobId = -1)
		{
			List<MorphableItem> morphableItems = avatarItem.MorphableManager.GetAllMorphableItems(false, false);

			var job = new Job();
			job.parentId = parentJobId;
			List<Job> jobs = new List<Job>();
			if (morphableItems.Count > 0)
			{
				bool hasRigTargets = false;
				RigItem rigItem = avatarItem.BodyManager.GetRigItem();
				bool wasPaused = rigItem.IsSyncPaused;
				if (!wasPaused)
				{
					avatarItem.BodyManager.GetRigItem().PauseSync();
				}
				foreach (MorphableItem mi in morphableItems)
				{
					if (mi.HasRigTargets)
					{
						hasRigTargets = true;
					}
					ApiJobNoResult tjoe = mi.RefreshComponents(job.id);
					jobs.Add(tjoe);
				}
				if (!wasPaused)
				{
					avatarItem.BodyManager.GetRigItem().UnpauseSync();
				}
				if (!hasRigTargets)
				{
					avatarItem.BodyManager.GetRigItem().Sync(null, job.id);
				}
			}
			// The paired-mesh scan always runs, even with no morphable items, and the returned job
			// completes after it and all refresh jobs.
			var s = ScanForPairedMeshMorphables(null, true, null, true, job.id);
			jobs.Add(s);

			job.CompleteAfter(jobs, true);

			MainQueue.Instance.Push(job, null);
			return job;
		}

		// Scans for paired meshes based on compound items in the AvatarItem
		internal Job ScanForPairedMeshMorphables(List<MeshItem> filterMeshItems = null, bool autoApply = false, MeshItem[] unattachedMeshItems = null, bool cullObsolete = true, int parentJobId = -1)
        {
			var job = new Job();
			job.name = "AvatarItem:ScanForPairedMeshMorphables:" + avatarItem.BradazaGuid;
			job.functionNoOp = true;
			job.parentId = parentJobId;

            List<MeshItem> foundMeshes;
			var children = avatarItem.GetComponentsInChildren<MeshItem>();
            if (unattachedMeshItems == null || unattachedMeshItems.Length <= 0)
            {
				foundMeshes = children.ToList();
            }
            else
            {
				foundMeshes = children.ToList();
				foundMeshes.AddRange(unattachedMeshItems.ToList());
			}

			if(filterMeshItems != null && filterMeshItems.Count > 0)
            {
                foreach (MeshItem mi in filterMeshItems)
                {
                    if (foundMeshes.Contains(mi)) foundMeshes.Remove(mi);
                }
            }

            FindPairedMorphablesRequestInterOpEventArgs req = new FindPairedMorphablesRequestInterOpEventArgs();

            foreach (MeshItem mi in foundMeshes)
                req.AddMeshGuid(mi.BradazaGuid);

			// Tags are sent with the prefix stripped, e.g. "BRADAZA/SMT/abc" becomes "abc".
			var smtPrefix = "BRADAZA/SMT/";
			foreach (CompoundItem ci in ContentList.Values)
            {
				if(ci == null)
                {
					continue;
                }
				foreach (string tag in ci.Tags)
				{
					if (tag.StartsWith(smtPrefix, StringComparison.Ordinal))
						req.AddTag(tag.Remove(0, smtPrefix.Length));
				}				
			}

			req.CallBack = delegate (FindPairedMorphablesRequestInterOpEventArgs args)
			{
				if (args.GetMorphables().Count > 0)
				{
					if (autoApply)
					{
						var applyJob = new Job();
						applyJob.parentId = job.parentId;
						applyJob.name = "AvatarItem:ScanForPairedMeshMorphables:ApplyJob:" + avatarItem.BradazaGuid;
						applyJob.mainThread = true;
						applyJob.function = delegate (Job _)
						{
							var jobs = new List<Job>();
							foreach (PrimitiveMorphableContainer container in args.GetMorphables())
							{
								if (container == null)
								{
									Debug.LogWarning("Morph is null in result set, this should never occur");
									continue;
								}
								if (string.IsNullOrEmpty(container.Info.CompoundItemId))
								{
									Debug.LogWarning("CompoundItem is emtpy for morph: " + container.primitiveID);
									continue;
								}
								var ci = GetCompoundItemFromGuidReverse(container.Info.CompoundItemId);
								if (ci == null)
								{
									Debug.LogWarning("CompoundItem was not found for morph: " + container.primitiveID + " compound item id: " + container.Info.CompoundItemId);
									continue;
								}
								var loadOptions = new MorphableLoadJob.MorphableLoadOptions
								{
									guid = container.primitiveID,
									container = container,
									amount = 100.0f,
									gameObject = ci.gameObject,
									rigItem = avatarItem.BodyManager.GetRigItem()
								};
								var loader = Loader.LoadMorphable(loadOptions, job.id);
								jobs.Add(loader);
							}
							// The outer job completes only after every loader job; skipped results
							// add nothing to the list.
							job.CompleteAfter(jobs, true);
							return true;
						};
						MainQueue.Instance.Push(applyJob, null);
					}
					else
						job.CompleteWithSuccess();
				}
				else
					job.CompleteWithSuccess();
			};
			SingletonSimple<InterOpQueueManager>.Instance.RequestTask(req, job.id);
			MainQueue.Instance.Push(job, null);
			return job;
		}

		/// <summary>
		/// Items not carrying the base figure's first rig are removed and destroyed; the rest are
		/// re-initialised if mappable. Throws if the base figure is null or has no rigs.
		/// </summary>
		internal void MapItemsToFigure()
        {
			List<CompoundItem> toRemove = new List<CompoundItem>();
			// Check the rigs in the items to make sure they are still valid: connected
			// to the current figure
			foreach (CompoundItem ci in ContentList.Values)
			{
				if (!ci.Rigs.ContainsKey(avatarItem.BodyManager.BaseFigure.Rigs.GetItemAtIndex<RigItem>(0).BradazaGuid))
				{
					toRemove.Add(ci);
				}
				else
				{
					if (ci.mappable)
						ci.InitWithAvatar(avatarItem);						
				}
			}

			// remove the items that aren't mappable that we collected
			for (int i = 0; i < toRemove.Count; ++i)
			{
				CompoundItem ci = toRemove[i];
				ContentList.Remove(ci.BradazaInstanceId, true);
				Debug.Log("MapItemsToFigure removing: " + ci.BradazaGuid + " => " + ci.BradazaName);
				if (Application.isPlaying)
				{
					UnityEngine.Object.Destroy(ci.gameObject);
				}
				else
				{
					UnityEngine.Object.DestroyImmediate(ci.gameObject);
				}
			}
		}

	} //end class
} //end namespace
