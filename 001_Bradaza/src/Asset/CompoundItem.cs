/*
 * Collects the mesh, rig, material and texture items under one game object into guid-keyed
 * dictionaries and drives them as a single unit. GatherItems fills those dictionaries, and most
 * other methods read them. The LOD methods order meshes by polygon count, while the colour and
 * blendshape calls fan out to every mesh item. Awake takes pool references for the AI textures,
 * and OnDestroy releases them and detaches the item from its avatar unless the game is quitting.
 * Rig morphing gathers weights and rig records on the dispatcher, fetches whatever the pool lacks,
 * then loads the result into each rig item through a main-thread dispatch; InitWithAvatar sets the
 * avatar that TermWithAvatar later relies on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bradaza.Serialization;
using Bradaza.Utils;
using WelsaDex.Primitives;
using UnityEngine;
using Debug = UnityEngine.Debug;
using SkinnedMeshRenderer = UnityEngine.SkinnedMeshRenderer;

namespace Bradaza.Asset
{
	/// <summary>
	/// Abstract base whose virtual hooks (GatherItems, the LOD methods, GetMeshesForBlendshapes,
	/// the colour methods) subclasses may override; FigureItem also gets special handling inside
	/// GatherItems itself.
	/// </summary>
	public abstract class CompoundItem : ItemBase, IBradazaMorphableInterface, IColorInterface
	{
		#region Public Accessors
		public delegate void initcompleted(string _guid);
		public event initcompleted InitCompleted;
		/// <summary>
		/// Raises InitCompleted with this item's guid; the null-conditional call makes it a no-op
		/// when nothing is subscribed.
		/// </summary>
		internal void BroadcastInitCompleted()
		{
			InitCompleted?.Invoke(BradazaGuid);
		}

		/// <summary>
		/// Guid-keyed item tables filled by GatherItems, each only with items of the exact runtime
		/// type; Meshes feeds the LOD, blendshape, colour and rig-mapping code below.
		/// </summary>
		public ItemDict Meshes = new ItemDict();
		public ItemDict Rigs = new ItemDict();
		public ItemDict Materials = new ItemDict();
		public ItemDict MaterialVariations = new ItemDict();
		public ItemDict Textures = new ItemDict();
		internal Dictionary<string, IPrimitive> TexturePrimitives = new Dictionary<string, IPrimitive>();

		public SerializableDictionarySS SubmeshToMaterialMap = new SerializableDictionarySS();
		public SerializableDictionarySDecal DecalLoadJobResults = new SerializableDictionarySDecal();

		/// <summary>
		/// ReferenceItems puts these masks into PoolTex2D under AIHeadMaskGuid and AIBodyMaskGuid;
		/// an empty guid keeps its mask out of the pool.
		/// </summary>
		internal Texture2D AIHeadMask;
		internal Texture2D AIBodyMask;
		internal TextureItem AIHeadMaskTexttureItem = null;
		internal TextureItem AIBodyMaskTexttureItem = null;
		internal string AIHeadSubmeshGuid = "";
		internal string AIBodySubmeshGuid = "";
		internal string AIHeadMaskGuid = "";
		internal string AIBodyMaskGuid = "";
		/// <summary>
		/// AITextureGuids maps a pool key to its texture; entries with an empty key or null texture
		/// are skipped both when referencing and when releasing, and OnDestroy clears this map and
		/// AISubmeshTextureMap.
		/// </summary>
		internal SerializableDictionarySTex AISubmeshTextureMap = new SerializableDictionarySTex();
		internal SerializableDictionarySTex AITextureGuids = new SerializableDictionarySTex();

		public LODGroup LODController;

		public List<string> HELRegions = new List<string>();
		/// <summary>
		/// Selects which region list GetHELRegionGroup checks; 0 and any value outside 1 to 9 give
		/// "None".
		/// </summary>
		public int HELZBias = 0; // default, no z bias

		public AvatarItem avatar;

		public bool CullingLOD = false;
		/// <summary>
		/// Screen-relative height below which the last level built by SetUpLODs stops drawing; read
		/// only when CullingLOD is true.
		/// </summary>
		public float CullingThreshhold;

		[SerializeField]
		public bool mappable;

		public List<string> Tags = new List<string>();

		/// <summary>
		/// Only SchematicType.FigureItem lets DriveRigTargets morph rigs; any other value answers
		/// its callback with null at once.
		/// </summary>
		[SerializeField]
		public SchematicType protoType;

		/// <summary>
		/// Returns a String designating which group the HEL belongs to
		/// </summary>
		public string GetHELRegionGroup()
		{
			// Each bias requires every region in its list to be present, and one missing region
			// gives "None": bias 4 with all five torso, shoulder and neck regions gives "Top", but
			// with "NECK" absent gives "None". Biases 5 and 6 both test only "HEAD".
			if (HELZBias == 6)
				return HELRegions.Contains("HEAD") ? "Head" : "None";
			if (HELZBias == 5)
				return HELRegions.Contains("HEAD") ? "Head" : "None";
			if (HELZBias == 4) {
				List<string>top = new List<string> {"UPPER TORSO", "LOWER TORSO", "RIGHT SHOULDER", "LEFT SHOULDER", "NECK"};
				bool valid = true;
				foreach( var region in top ) {
					if( !HELRegions.Contains( region ) ) {
						valid = false;
						break;
					}
				}
				return valid ? "Top" : "None";
			}
			if (HELZBias == 3)
			{
				List<string> arms = new List<string> { "LEFT UPPER ARM", "LEFT ELBOW", "LEFT UPPER FOREARM", "LEFT LOWER FOREARM", "LEFT HAND",
					"RIGHT UPPER ARM", "RIGHT ELBOW", "RIGHT UPPER FOREARM", "RIGHT LOWER FOREARM", "RIGHT HAND" };
				bool valid = true;
				foreach (string region in arms)
				{
					if (!HELRegions.Contains(region))
					{
						valid = false;
						break;
					}
				}
				return valid ? "Arms" : "None";
			}
			if (HELZBias == 2)
			{
				List<string> pants = new List<string> { "HIGH WAIST", "LOW WAIST", "PELVIS", "LEFT UPPER THIGH", "LEFT LOWER THIGH", "LEFT KNEE",
					"LEFT UPPER CALF", "RIGHT UPPER THIGH", "RIGHT LOWER THIGH", "RIGHT KNEE", "RIGHT UPPER CALF", "RIGHT LOWER CALF"};
				bool valid = true;
				foreach (string region in pants)
				{
					if (!HELRegions.Contains(region))
					{
						valid = false;
						break;
					}
				}
				return valid ? "Bottoms" : "None";
			}
			if (HELZBias == 1)
				return (HELRegions.Contains("RIGHT FOOT") && HELRegions.Contains("LEFT FOOT")) ? "Boots" : "None";

			//==Face Regions==//
			if (HELZBias == 7)
				return HELRegions.Contains("EYEBROWS") ? "Eyebrows" : "None";
			// Tests run in a fixed order and the first match wins, so a set holding both eyes,
			// chin, upper lip and nose is "FaceWear" even though it would also pass the later
			// "Nose" and "EyeWear" tests.
			if (HELZBias == 8)
			{
				if (HELRegions.Contains("RIGHT EYE") && HELRegions.Contains("LEFT EYE") && HELRegions.Contains("CHIN") &&
					HELRegions.Contains("UPPER LIP") && HELRegions.Contains("NOSE"))
					return "FaceWear";
				if (HELRegions.Contains("LEFT EAR") && HELRegions.Contains("RIGHT EAR"))
					return "Earrings";
				if (HELRegions.Contains("NOSE"))
					return "Nose";
				if (HELRegions.Contains("CHIN"))
					return "Chin";
				if (HELRegions.Contains("UPPER LIP"))
					return "UpperLip";
				if (HELRegions.Contains("RIGHT EYE") && HELRegions.Contains("LEFT EYE"))
					return "EyeWear";
				return "None";
			}
			// Bias 9 ignores HELRegions entirely.
			if (HELZBias == 9)
				return "Eyelash";
			return "None";
		}
		#endregion //public

		protected CompoundItem()
		{
		}

		#region Unity Internal
		/// <summary>
		/// References are taken here so that each one is matched by a Release in OnDestroy.
		/// </summary>
		protected virtual void Awake()
		{
			ReferenceItems();
		}

		/// <summary>
		/// For each key Reference is called first, and only when it returns zero or less is this
		/// item's own texture inserted under that key; the same key filter as OnDestroy is used so
		/// references and releases pair up.
		/// </summary>
		internal void ReferenceItems()
		{
			if (!string.IsNullOrEmpty(AIHeadMaskGuid))
			{
				int refs = PoolTex2D.Instance.Reference(AIHeadMaskGuid);
				if (refs <= 0)
				{
					PoolTex2D.Instance.Insert(AIHeadMaskGuid, AIHeadMask);
				}
			}
			if (!string.IsNullOrEmpty(AIBodyMaskGuid))
			{
				int refs = PoolTex2D.Instance.Reference(AIBodyMaskGuid);
				if (refs <= 0)
				{
					PoolTex2D.Instance.Insert(AIBodyMaskGuid, AIBodyMask);
				}
			}
			foreach (var guid in AITextureGuids)
			{
				if (!string.IsNullOrEmpty(guid.Key) && guid.Value != null)
				{
					int refs = PoolTex2D.Instance.Reference(guid.Key);
					if (refs <= 0)
					{
						PoolTex2D.Instance.Insert(guid.Key, guid.Value);
					}
				}
			}
		}

		/// <summary>
		/// Releases happen only while PoolTex2D is ready; the mask guids are nulled and the texture
		/// map cleared afterwards, so a repeated call finds nothing left to release.
		/// </summary>
		protected virtual void OnDestroy()
		{
			if (PoolTex2D.Ready)
			{
				if (!string.IsNullOrEmpty(AIHeadMaskGuid))
				{
					PoolTex2D.Instance.Release(AIHeadMaskGuid);
					AIHeadMaskGuid = null;
				}
				if (!string.IsNullOrEmpty(AIBodyMaskGuid))
				{
					PoolTex2D.Instance.Release(AIBodyMaskGuid);
					AIBodyMaskGuid = null;
				}
				// Releases every non-empty key whose texture is set, matching the keys referenced
				// in ReferenceItems.
				foreach (var guid in AITextureGuids)
				{
					if (!string.IsNullOrEmpty(guid.Key) && guid.Value != null)
					{
						PoolTex2D.Instance.Release(guid.Key);
					}
				}
				AITextureGuids.Clear();
				AISubmeshTextureMap.Clear();
			}


			//this keeps us from removing stuff as we are quitting the game (all compound items are destroyed at once so why?)
			if (!BradazaManager.IsQuitting)
			{
				//If CompoundItem is not part of an AvatarItem, the AvatarItem var will be null  
				AvatarItem avit = FindAvatarItem();
				// delete is false because Unity is already destroying this object; the avatar's
				// compound manager only drops its record and recomputes AI.
				if (avit != null)
				{
					avit.CompoundManager.RemoveCompoundItem(this, delete: false, recomputeAI: true);
				}
			}
		}

		[ExecuteInEditMode]
		internal virtual void GatherItems()
		{
			// GetComponentsInChildren includes this object itself and skips inactive children;
			// matches compare exact types, so subclasses of MeshItem, RigItem, MaterialItem or
			// TextureItem are not collected.
			ItemBase[] items = gameObject.GetComponentsInChildren<ItemBase>();
			for (int i = 0; i < items.Length; i++)
			{
				if (items[i].GetType() == typeof(MeshItem))
				{
					// On a FigureItem the eye meshes and the eye materials are left out, and when
					// Eyes is null no meshes or materials are gathered at all.
					if (GetType() == typeof(FigureItem))
					{
						FigureItem fi = (this as FigureItem);
						if (fi.Eyes != null)
						{
							if (fi.Eyes.LeftMesh != items[i] && fi.Eyes.RightMesh != items[i])
								Meshes.Add(items[i].BradazaGuid, items[i]);
						}
					}
					else
					{
						Meshes.Add(items[i].BradazaGuid, items[i]);
					}
				}
				if (items[i].GetType() == typeof(RigItem))
					Rigs.Add(items[i].BradazaGuid, items[i]);
				if (items[i].GetType() == typeof(MaterialItem))
				{
					if (GetType() == typeof(FigureItem))
					{
						FigureItem fi = (this as FigureItem);
						if (fi.Eyes != null)
						{
							if (!fi.Eyes.Materials.ContainsKey(items[i].BradazaGuid))
								Materials.Add(items[i].BradazaGuid, items[i]);
						}
					}
					else
					{
						Materials.Add(items[i].BradazaGuid, items[i]);
					}
				}
				if (items[i].GetType() == typeof(TextureItem))
					Textures.Add(items[i].BradazaGuid, items[i]);
			}
		}
		#endregion

		#region LODs
		/// <summary>
		/// Maps LOD index to a comma-joined string of mesh guid, rig guid and the guids of its
		/// assigned material items. Meshes are keyed by polygon count, so two meshes with equal
		/// counts make SortedDictionary.Add throw. Numbering counts down over ascending counts:
		/// meshes of 100, 500 and 2000 polygons get indices 2, 1 and 0, so the densest is LOD 0.
		/// </summary>
		internal virtual Dictionary<int, string> SerializeLODs()
		{
			Dictionary<int, string> lods = new Dictionary<int, string>();
			SortedDictionary<int, MeshItem> meshesSorted = new SortedDictionary<int, MeshItem>();
			foreach (MeshItem mi in Meshes.Values)
			{
				meshesSorted.Add( BradazaUtils.GetPolyCount( mi.GetMeshComponent() ), mi );
			}
			int count = Meshes.Count - 1;
			//should be in order now from lowest LOD to highest LOD
			foreach (int poly in meshesSorted.Keys)
			{
				MeshItem mi = meshesSorted[poly];
				string materialIds = mi.BradazaGuid + "," + mi.RigGuid;
				var refs = DiscoverMaterialAssignments(mi);
				foreach (string id in refs)
				{
					materialIds += "," + id;
				}
				lods.Add(count, materialIds);
				count -= 1;
			}

			return lods;
		}

		/// <summary>
		/// Returns meshes in ascending polygon count; the indexer overwrites on equal counts, so
		/// only the last mesh with a given count survives and the array can be shorter than Meshes.
		/// </summary>
		internal virtual MeshItem[] SortMeshes()
		{
			SortedDictionary<int, MeshItem> sortedItems = new SortedDictionary<int, MeshItem>();
			foreach (MeshItem meshItem in Meshes.Values)
			{
				sortedItems[BradazaUtils.GetPolyCount( meshItem.GetMeshComponent() )] = meshItem;
			}
			MeshItem[] copyArray = new MeshItem[sortedItems.Count];
			sortedItems.Values.CopyTo(copyArray, 0);
			return copyArray;
		}

		/// <summary>
		/// Builds LODController from the meshes, the densest as LOD 0 (as SerializeLODs numbers
		/// them). Levels hand over at even shares of the screen height; the last stays shown down
		/// to CullingThreshhold when CullingLOD is set, and is never culled otherwise. A single mesh
		/// without culling needs no LOD group.
		/// </summary>
		internal void SetUpLODs()
		{
			MeshItem[] sorted = SortMeshes();
			if (sorted.Length == 0 || (sorted.Length == 1 && !CullingLOD))
			{
				return;
			}
			if (LODController == null)
			{
				LODController = gameObject.GetComponent<LODGroup>();
			}
			if (LODController == null)
			{
				LODController = gameObject.AddComponent<LODGroup>();
			}
			var lods = new LOD[sorted.Length];
			for (int i = 0; i < sorted.Length; i++)
			{
				// i = 0 takes the densest mesh from the end of the ascending array, and heights
				// fall evenly: with three meshes LOD 0 hands over at 2/3 and LOD 1 at 1/3.
				MeshItem mi = sorted[sorted.Length - 1 - i];
				Renderer renderer = mi.SMR != null ? (Renderer)mi.SMR : mi.MR;
				float height = (float)(sorted.Length - 1 - i) / sorted.Length;
				// The last level uses CullingThreshhold, or 0 so it is never culled, capped by the
				// previous level's height to keep heights non-increasing as LODGroup expects; with
				// three meshes and a threshold of 0.5 it becomes min(0.5, 1/3). A lone mesh with
				// culling gets one level at the threshold.
				if (i == sorted.Length - 1)
				{
					height = CullingLOD ? CullingThreshhold : 0f;
					if (i > 0)
					{
						height = Mathf.Min(height, lods[i - 1].screenRelativeTransitionHeight);
					}
				}
				// The skinned renderer is preferred over MR; a mesh with neither still gets its
				// level, with an empty renderer array.
				lods[i] = new LOD(height, renderer != null ? new Renderer[] { renderer } : new Renderer[0]);
			}
			LODController.SetLODs(lods);
		}
		#endregion //lods

		/// <summary>
		/// True as soon as any rig guid of _ci is also in this item's Rigs; false when _ci has no
		/// rigs.
		/// </summary>
		internal bool RigCompatible(CompoundItem _ci)
		{
			foreach (string Rkey in _ci.Rigs.Keys)
			{
				if (Rigs.ContainsKey(Rkey))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Linear search returning the first material item whose UnityMaterial is _mat, or null.
		/// </summary>
		public virtual MaterialItem FindMaterialItemByMaterial(Material _mat)
		{
			foreach (MaterialItem miv in Materials.Values)
			{
				if (_mat == miv.UnityMaterial)
					return miv;
			}
			return null;
		}

		/// <summary>
		/// Visits one slot per SubmeshMap entry and returns guids of known material items; slots
		/// without a material or with an unknown one add nothing, and a material used by two
		/// submeshes appears twice.
		/// </summary>
		public virtual List<string> DiscoverMaterialAssignments(MeshItem _mi)
		{
			List<string> removeList = new List<string>();
			for (int i = 0; i < _mi.SubmeshMap.Count; i++)
			{
				Material mat = _mi.GetMaterialAt(i);
				if (mat != null)
				{
					MaterialItem mati = FindMaterialItemByMaterial(mat);
					if (mati != null)
						removeList.Add(mati.BradazaGuid);
				}
			}
			return removeList;
		}

		/// <summary>
		/// Searches Meshes, Rigs, Materials, MaterialVariations and Textures in that order and uses
		/// the first that holds the guid; null when none do.
		/// </summary>
		public T FindByGuid<T>(string _gid) where T : ItemBase
		{
			if (Meshes.ContainsKey(_gid))
				return Meshes.Get<T>(_gid, false);
			else if (Rigs.ContainsKey(_gid))
				return Rigs.Get<T>(_gid, false);
			else if (Materials.ContainsKey(_gid))
				return Materials.Get<T>(_gid, false);
			else if (MaterialVariations.ContainsKey(_gid))
				return MaterialVariations.Get<T>(_gid, false);
			else if (Textures.ContainsKey(_gid))
				return Textures.Get<T>(_gid, false);
			return null;
		}

		#region Derived from Attachencal
		/// <summary>
		/// Stores the avatar and links every decal load result to each listed mesh found on it; a
		/// guid not found is logged and skipped so the remaining meshes still link.
		/// </summary>
		internal virtual void InitWithAvatar(AvatarItem _avit)
		{
			avatar = _avit;
			foreach (var decal in DecalLoadJobResults)
			{
				var result = decal.Value;
				foreach (var meshItemId in result.meshItemIds)
				{
					var item = avatar.GetItemFromGuid(meshItemId);
					if (item == null)
					{
						Debug.LogWarning("Unable to locate Mesh: " + meshItemId + " on Avatar: " + avatar.BradazaGuid +
										 " for: " + BradazaGuid);
						continue;
					}
					var meshItem = item as MeshItem;
					Debug.Log("Linking decal: " + result.guid + " with mesh: " + meshItem.BradazaGuid);
					result.LinkWithMeshItem(meshItem);
				}
			}
		}

		/// <summary>
		/// Meshes are looked up through the avatar field stored by InitWithAvatar rather than
		/// _avit, so InitWithAvatar must run first. Every DecalItem on a mesh whose guid equals the
		/// decal's guid is destroyed, then the avatar link is cleared.
		/// </summary>
		internal virtual void TermWithAvatar(AvatarItem _avit)
		{
			foreach (var decal in DecalLoadJobResults)
			{
				var result = decal.Value;
				foreach (var meshItemId in result.meshItemIds)
				{
					var meshItem = (MeshItem)avatar.GetItemFromGuid(meshItemId);
					if (meshItem == null)
					{
						Debug.LogWarning("Unable to locate Mesh: " + meshItemId + " on Avatar: " + avatar.BradazaGuid +
										 " for: " + BradazaGuid);
						continue;
					}
					var decalators = meshItem.gameObject.GetComponents<DecalItem>();
					foreach (var decalator in decalators)
					{
						if (decalator.BradazaGuid == result.guid)
						{
							Debug.Log("Unlinking decal: " + result.guid + " with mesh: " + meshItem.BradazaGuid);
							GameObject.Destroy(decalator);
						}
					}
				}
			}
			avatar = null;
		}

		#region Rigs
		/// <summary>
		/// First remaps this item's meshes onto each rig of the figure, then pops each own rig from
		/// Rigs, walking keys from the last. A rig whose parent holds a FigureItem is kept; any
		/// other, including one with no parent, is destroyed.
		/// </summary>
		internal virtual void MapMeshItemsToFigure(FigureItem _fi)
		{
			foreach (RigItem r in _fi.Rigs.Values)
				MapSMRsToTargetRig(r);
			for (int i = Rigs.Keys.Count - 1; i >= 0; i--)
			{
				RigItem tempItem = Rigs.Pop<RigItem>(Rigs.Keys[i]);
				bool destroyRig = true;

				if (tempItem.transform.parent != null)
				{
					FigureItem fi = tempItem.transform.parent.GetComponent<FigureItem>();
					if (fi != null)
					{
						destroyRig = false;
						continue;
					}
				}
				//Delete any unused rigs
				if (destroyRig == true)
				{
					tempItem.DestroyRig();
				}
			}
		}

		/// <summary>
		/// Only meshes whose RigGuid equals the target rig's guid are remapped, and each remapped
		/// mesh then recalculates its bounds.
		/// </summary>
		internal virtual void MapSMRsToTargetRig(RigItem _ri)
		{
			foreach (MeshItem mi in Meshes.Values)
			{
				if (mi.RigGuid == _ri.BradazaGuid)
				{
					mi.MapMeshToNewRig(_ri);
					mi.GetMeshComponent().RecalculateBounds();
				}
			}
		}

		/// <summary>
		/// Concatenates the modifier lists of all meshes in Meshes order; a mesh with a null list
		/// adds nothing.
		/// </summary>
		public List<ItemModifierRecord> GetModifiers()
		{
			List<ItemModifierRecord> outputMorphList = new List<ItemModifierRecord>();

			// Add the morphs from the meshitems
			foreach (MeshItem mi in Meshes.Values)
			{
				if (mi.Modifiers != null)
					outputMorphList.AddRange(mi.Modifiers);
			}

			return outputMorphList;
		}
		#endregion Rigs
		#endregion

		#region Visibility

		/// <summary>
		/// GetComponentsInChildren skips inactive objects, so their renderers are left as they are;
		/// Hide below works the same way.
		/// </summary>
		public void Show()
		{
			Renderer[] renderers = GetComponentsInChildren<Renderer>();
			foreach (Renderer r in renderers)
			{
				r.enabled = true;
			}
		}

		public void Hide()
		{
			Renderer[] renderers = GetComponentsInChildren<Renderer>();
			foreach (Renderer r in renderers)
			{
				r.enabled = false;
			}
		}
		#endregion

		/// <summary>
		/// Clears only the five item tables; TexturePrimitives, SubmeshToMaterialMap and the AI
		/// maps keep their entries.
		/// </summary>
		public virtual void CleanDictionaries()
		{
			Meshes.Clear();
			Rigs.Clear();
			Materials.Clear();
			MaterialVariations.Clear();
			Textures.Clear();
		}

		#region blendShape Driver
		public delegate void OnPostDriveBlendshape(string instanceId);
		/// <summary>
		/// Runs the change directly on the main thread and otherwise queues it on
		/// TALSALIODispatcher; neither path passes a callback.
		/// </summary>
		public virtual void DriveBlendshape(string _bsId, float _value)
		{
			if (BradazaManager.OnMainThread())
			{
				DriveBlendshapeInternal(_bsId, _value, null);
			}
			else
			{
				TALSALIODispatcher.Invoke(() =>
				{
					DriveBlendshapeInternal(_bsId, _value, null);
				}, false);
			}
		}
		/// <summary>
		/// Each mesh with a skinned renderer first gets its sharedMesh set to the mesh component,
		/// so the blendshape index is read from that mesh. An unknown name gives index -1 and only
		/// a warning. Bounds are marked dirty and the callback runs even when the lookup failed or
		/// threw; meshes without a skinned renderer are skipped.
		/// </summary>
		private void DriveBlendshapeInternal(string _bsId, float _value, OnPostDriveBlendshape callback = null)
		{
			var meshes = GetMeshesForBlendshapes();
			foreach (var item in meshes)
			{
				var mi = (MeshItem)item;
				if (mi.SMR != null)
				{
					try
					{
						mi.SMR.sharedMesh = mi.GetMeshComponent();
						int index = mi.GetMeshComponent().GetBlendShapeIndex(_bsId);
						if (index > -1)
						{
							mi.SMR.SetBlendShapeWeight(index, _value);
						}
						else
							Debug.LogWarning(BradazaName + ", index of morph is wrong: " + _bsId);
					}
					catch (Exception e)
					{
						Debug.LogError("Caught exception while driving morphs");
						Debug.LogException(e);
					}
					mi.MarkBoundsDirty();
					if (callback != null)
					{
						callback(_bsId);
					}
				}
			}
		}
		/// <summary>
		/// Overrides must return only MeshItem values, since DriveBlendshapeInternal casts each one
		/// directly.
		/// </summary>
		internal virtual List<ItemBase> GetMeshesForBlendshapes()
		{
			return Meshes.Values;
		}
		#endregion blendShape Driver

		#region Rig Morphing
		public delegate void PostDriveRigTargets( RigManager.MorphedRig morphedRig = null );
		public virtual void DriveRigTargets( PostDriveRigTargets callback = null, int parentJobId = -1 )
		{
			Debug.Log( "DriveRigTargets: " + this.name );
			if( protoType != SchematicType.FigureItem )
			{
				if( null != callback ) callback( null );
				return;
			}

			// Filled inside the dispatched action: weights is keyed by morphable guid, and
			// guidsToFetch holds every rig or morphable guid the pool could not supply.
			Dictionary<string, float> weights = new Dictionary<string, float>();
			List<PrimitiveMorphable> primitiveMorphables = new List<PrimitiveMorphable>();
			List<PrimitiveRig> primitiveRigs = new List<PrimitiveRig>();
			List<string> guidsToFetch = new List<string>();

			TALSALIODispatcher.Invoke(() =>
			{
				var rigItems = GetComponentsInChildren<RigItem>();
				//get morphs required for each rig
				foreach (RigItem ri in rigItems)
				{
					PrimitiveRigContainer rig;
					// A pool hit holding a null container is treated like a miss and fetched
					// again.
					if (!ReferencePool.Peek(ri.BradazaGuid, out rig))
					{
						guidsToFetch.Add(ri.BradazaGuid);
					}
					else
					{
						if (rig != null)
							primitiveRigs.Add(rig.RigData);
						else
						{
							Debug.LogWarning(
								"PrimitiveRigContainer was null and it should not be, your ReferencePool probably got messed up during Assembly Refresh, adding it to the list to fetch");
							guidsToFetch.Add(ri.BradazaGuid);
						}
					}
					// Each enabled morphable on the rig gives its value as a weight (100 is 1), as in
					// the rig's own sync, and its record comes from the pool or is fetched.
					foreach (var kvp in ri.morphableItems)
					{
						var mi = kvp.Value;
						if (!mi.enabled || mi.Value <= 0) continue;
						weights[mi.BradazaGuid] = mi.Value / 100;
						PrimitiveMorphableContainer pmm;
						if (ReferencePool.Peek(mi.BradazaGuid, out pmm) && pmm != null)
							primitiveMorphables.Add(pmm.MorphData);
						else
							guidsToFetch.Add(mi.BradazaGuid);
					}
				}

				// When the pool supplied everything, morphing starts at once; otherwise it waits
				// for the fetch job. On a failed fetch only an error is logged and the callback is
				// not invoked.
				if (guidsToFetch.Count > 0)
				{
					var job = RecordFetcher.Fetch(guidsToFetch, true, false, true, parentJobId);
					job.mainThread = true;
					job.OnJobFinally += a =>
					{
						if (a.wasSuccess != true)
						{
							Debug.LogError("Failed to fetch guids to drive rig");
						}
						else
						{
							// Each fetched rig or morphable joins the working lists and is pushed
							// into ReferencePool, so a later call finds it with Peek; other
							// primitive types are ignored.
							foreach (var primitive in job.primitives)
							{
								var aPrimitive = primitive.Value;
								if (aPrimitive.primitiveType == BradazaPrimitiveType.PrimRig)
								{
									PrimitiveRigContainer rig = (PrimitiveRigContainer)aPrimitive;
									primitiveRigs.Add(rig.RigData);
									ReferencePool.Push(rig.primitiveID, typeof(PrimitiveRigContainer), rig, ReferencePool.PersistMode.Immediate);
									guidsToFetch.Remove(rig.primitiveID);
								}
								else if (aPrimitive.primitiveType == BradazaPrimitiveType.PrimMorphable)
								{
									PrimitiveMorphableContainer pmm = (PrimitiveMorphableContainer)aPrimitive;
									primitiveMorphables.Add(pmm.MorphData);
									ReferencePool.Push(pmm.primitiveID, typeof(PrimitiveMorphableContainer), pmm, ReferencePool.PersistMode.Immediate);
									guidsToFetch.Remove(pmm.primitiveID);
								}
							}

							GenerateNewMorphedRigs(rigItems, weights, primitiveMorphables, primitiveRigs,
								morphedRig =>
								{
									if (null != callback) callback(morphedRig);
								}, parentJobId);
						}
					};
				}
				else
				{
					GenerateNewMorphedRigs(rigItems, weights, primitiveMorphables, primitiveRigs,
						morphedRig =>
						{
							if (null != callback) callback(morphedRig);
						}, parentJobId);
				}
			}, false);
		}

		public delegate void PostGenerateNewMorphedRigs( RigManager.MorphedRig morphedRig );
		/// <summary>
		/// For every rig item with a matching rig record, pairs each rig target aimed at that rig
		/// with the weight of the morphable owning it: a morphable weighted 0.5 with two targets on
		/// the rig adds two targets and two 0.5 weights. Rig items without a record are skipped,
		/// and the callback runs once per loaded rig, not once overall.
		/// </summary>
		protected void GenerateNewMorphedRigs( RigItem[] rigItems,
			Dictionary<string, float> weights,
			List<PrimitiveMorphable> primitiveMorphables,
			List<PrimitiveRig> primitiveRigs,
			PostGenerateNewMorphedRigs callback = null,
			int parentJobId = -1 )
		{
			Debug.LogError( "GenerateNewMorphedRigs, rigcount: " + rigItems.Length
				+ " weights: " + weights.Count
				+ " primtiiveRigs: " + primitiveRigs.Count
			);
			foreach( var rigItem in rigItems )
			{
				foreach( var rig in primitiveRigs )
				{
					if( rig.Id != rigItem.BradazaGuid ) continue;

					List<PrimitiveRigTarget> allMorphs = new List<PrimitiveRigTarget>();
					List<float> allWeight = new List<float>();
					foreach( var weight in weights )
					{
						string instanceId = weight.Key;
						foreach( var morphable in primitiveMorphables )
						{
							if( instanceId != morphable.Info.Id ) continue;

							foreach( var target in morphable.RigTargets )
							{
								if( target.RigId != rigItem.BradazaGuid ) continue;

								allMorphs.Add( target );
								allWeight.Add( weight.Value );
							}
						}
					}

					bool inPlace = true;
					var morphedRig = RigManager.CalculateMorphedRig( rig, allMorphs.ToArray(), allWeight.ToArray(), inPlace );

					//When we get back to main thread, load it into the rigItem
					TALSALIODispatcher.Invoke( () =>
					{
						//// NOTE: relying on a shared mesh within GetComponentsInChildren
						var mi = Meshes.GetItemAtIndex<MeshItem>(0);
						var smr = mi.GetComponent<SkinnedMeshRenderer>();
						var avit = smr.GetComponentInParent<AvatarItem>();
						var _cis = avit.gameObject.GetComponentsInChildren<ClothItem>();
						var hItems = avit.gameObject.GetComponentsInChildren<HairItem>();
						var eItems = avit.gameObject.GetComponentsInChildren<EyeItem>();
						List<SkinnedMeshRenderer> mis = new List<SkinnedMeshRenderer>();
						foreach( var _ci in _cis )
						{
							var meshs = _ci.GetComponentsInChildren<SkinnedMeshRenderer>();
							mis.AddRange( meshs );
						}
						foreach( var hItem in hItems )
						{
							var meshs = hItem.GetComponentsInChildren<SkinnedMeshRenderer>();
							mis.AddRange( meshs );
						}
						foreach( var eItem in eItems )
						{
							var meshs = eItem.GetComponentsInChildren<SkinnedMeshRenderer>();
							mis.AddRange( meshs );
						}

                        rigItem.LoadMorphedRig(morphedRig, smr, mis, mr =>
                        {
                            if (null != callback) callback(mr);
                        }, parentJobId);
                    }, true );
				}
			}
		}
		#endregion Rig Morphing

		#region Color Methods
		/// <summary>
		/// Applies to every mesh item, skipping entries that are not MeshItem, with Keys and Values
		/// read by the same index; true if any mesh succeeded, false when there are no meshes.
		/// </summary>
		public virtual bool ApplyColor(UnityEngine.Color color, int subMaterialSlot = 0, int materialSlot = 0)
		{
			bool atLeastOneSuccess = false;
			
			for( var mi = 0; mi < Meshes.Keys.Count; ++mi )
			{
				string miKey = Meshes.Keys[mi];
				MeshItem meshItem = Meshes.Values[mi] as MeshItem;

				if( meshItem == null)
				{
					continue;
				}
				bool applySucceeded = meshItem.ApplyColor( color, subMaterialSlot, materialSlot );
				if( true == applySucceeded)
				{
					atLeastOneSuccess = applySucceeded;
				}
			}
			return atLeastOneSuccess;
		}

		/// <summary>
		/// Same pattern as ApplyColor, but materialSlot defaults to -1 rather than 0.
		/// </summary>
		public virtual bool ClearColor(int subMaterialSlot = 0, int materialSlot = -1)
		{
			bool atLeastOneSuccess = false;

			for (var mi = 0; mi < Meshes.Keys.Count; ++mi)
			{
				string miKey = Meshes.Keys[mi];
				MeshItem meshItem = Meshes.Values[mi] as MeshItem;

				if (meshItem == null)
				{
					continue;
				}
				bool applySucceeded = meshItem.ClearColor(subMaterialSlot, materialSlot);
				if (true == applySucceeded)
				{
					atLeastOneSuccess = applySucceeded;
				}
			}
			return atLeastOneSuccess;
		}

		/// <summary>
		/// Each mesh overwrites the result, so the last mesh item decides it even when it returns
		/// null: red from the first mesh and blue from the second gives blue. No meshes give null.
		/// </summary>
		public virtual Color? GetColor(int subMaterialSlot, int materialSlot)
		{
			Color? color = null;

			for (var mi = 0; mi < Meshes.Keys.Count; ++mi)
			{
				string miKey = Meshes.Keys[mi];
				MeshItem meshItem = Meshes.Values[mi] as MeshItem;

				if (meshItem == null)
				{
					continue;
				}

				color = meshItem.GetColor(subMaterialSlot, materialSlot);
			}

			return color;
		}

		/// <summary>
		/// As in GetColor, the last mesh item's answer wins; null when there are none.
		/// </summary>
		public virtual List<List<Color>> GetColorPaletteOptions(int subMaterialSlot)
		{
			List<List<Color>> colorOptions = null;
			for (var mi = 0; mi < Meshes.Keys.Count; ++mi)
			{
				string miKey = Meshes.Keys[mi];
				MeshItem meshItem = Meshes.Values[mi] as MeshItem;

				if (meshItem == null)
				{
					continue;
				}

				colorOptions = meshItem.GetColorPaletteOptions(subMaterialSlot);
			}

			return colorOptions;
		}

		/// <summary>
		/// The last mesh item's count wins; 0 with no mesh items.
		/// </summary>
		public virtual int GetColorOptionCount(int subMaterialSlot)
		{
			int colorOptionCount = 0;
			for (var mi = 0; mi < Meshes.Keys.Count; ++mi)
			{
				string miKey = Meshes.Keys[mi];
				MeshItem meshItem = Meshes.Values[mi] as MeshItem;

				if (meshItem == null)
				{
					continue;
				}

				colorOptionCount = meshItem.GetColorOptionCount(subMaterialSlot);
			}

			return colorOptionCount;
		}

		/// <summary>
		/// The last mesh item's material count wins; 0 with no mesh items.
		/// </summary>
		public virtual int GetMaterialCount()
		{
			int materialCount = 0;
			for (var mi = 0; mi < Meshes.Keys.Count; ++mi)
			{
				string miKey = Meshes.Keys[mi];
				MeshItem meshItem = Meshes.Values[mi] as MeshItem;

				if (meshItem == null)
				{
					continue;
				}

				materialCount = meshItem.GetMaterialCount();
			}

			return materialCount;
		}

		/// <summary>
		/// Returns true if at least one mesh has colours for the slots in its materials.
		/// </summary>
		public virtual bool CopyMaterialIntoColorData(int subMaterialSlot = -1, int materialSlot = -1)
		{
			bool atLeastOneSuccess = false;
			for (var mi = 0; mi < Meshes.Keys.Count; ++mi)
			{
				MeshItem meshItem = Meshes.Values[mi] as MeshItem;

				if (meshItem == null)
				{
					continue;
				}
				// Every mesh is processed; a success does not end the loop.
				if (meshItem.CopyMaterialIntoColorData(subMaterialSlot, materialSlot))
				{
					atLeastOneSuccess = true;
				}
			}
			return atLeastOneSuccess;
		}
		#endregion Color Methods
	} //class
} //namespace
