using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WelsaDex.Primitives;
using Bradaza.Utils;
using Bradaza.Serialization;

namespace Bradaza.Asset
{
	#region Clothing

	/// <summary>
	/// Component that owns one pooled Material instance for an item, plus the texture ids per
	/// shader slot and the color palette options used to rebuild or repack it.
	/// </summary>
	[System.Serializable]
	public class MaterialItem : ItemBase
	{
		public Material UnityMaterial;
		public bool DestroyTexturesOnDestroy = true;
		
		// Serialized version of Material Data
		public SerializableDictionarySS TextureMap = new SerializableDictionarySS(); // keyed by Shader Slot
		internal ColorPaletteDataContainer ColorPaletteOptions = new ColorPaletteDataContainer();

		/// <summary>
		/// Texture properties whose textures are destroyed with the material in the pool release
		/// callback in OnDestroy, rather than released to the texture pool.
		/// </summary>
		protected static List<string> _proceduralTextureProperties = new List<string>() { "_AlphaTex", "_DecalTex", "_DecalNormal", "_DecalGlossMap" };

		internal virtual void Init(Material _mat)
		{
			base.Init();

			UnityMaterial = _mat;
		}

		/// <summary>
		/// The pool key is built from BradazaGuid and the instance id of the copied material, so
		/// base.Init must run and UnityMaterial must be assigned before Insert is called.
		/// </summary>
		internal virtual void Init(string _guid, Material _mat, string _name)
		{
			base.Init(_guid, _name);

			// VERY IMPORTANT: create a unique instance of the Material in our pool

			UnityMaterial = new Material(_mat);
			// Each item inserts its own copy, so two items built from one source material get
			// separate pool entries and can be released on their own.
			PoolMaterial.Instance.Insert(GetUniqueMaterialId(), UnityMaterial);
		}

		internal virtual void LoadFromPrimitiveMaterial(PrimitiveMaterialContainer pmc)
		{
			var material = pmc.CreateMaterial();

            string guid = pmc.primitiveID;
            string name = pmc.primitiveName;

			// Palette and texture ids are read from the container before Init, and Init then
			// stores a copy of the material the container just created.
			StoreColorPaletteData(pmc);

			// Now store the images for each slot (_MainTex, _NormalTex, etc)
			StoreTextureMapData(pmc);

            Init(guid, material, name);
		}

		/// <summary>
		/// Replaces, never appends: existing options are cleared first, so calling this twice gives
		/// the same result.
		/// </summary>
		internal void StoreColorPaletteData(PrimitiveMaterialContainer pmc)
		{
			ColorPaletteOptions.ColorPaletteOptions.Clear();

			ColorPaletteOptions.ColorRegionCount = pmc.MaterialData.TintableRegionsCount;

			foreach (var primPaletteChoice in pmc.MaterialData.TintablePaletteChoices)
			{
				ColorPaletteItem paletteItem = ColorPaletteUtils.ConvertPrimitivePaletteChoiceToPaletteItem(primPaletteChoice);
				ColorPaletteOptions.ColorPaletteOptions.Add(paletteItem);
			}
		}

		/// <summary>
		/// Each entry is copied into a new item with only ColorOption carried over, so later
		/// changes to the passed list do not reach this item.
		/// </summary>
		internal void SetColorPaletteData(int colorOptionCount, List<ColorPaletteItem> colorPalettes)
		{
			ColorPaletteOptions.ColorPaletteOptions.Clear();
			ColorPaletteOptions.ColorRegionCount = colorOptionCount;

			foreach (var colorPalette in colorPalettes)
			{
				ColorPaletteItem _copyOfColorPalette = new ColorPaletteItem(0);
				_copyOfColorPalette.ColorOption = colorPalette.ColorOption;
				ColorPaletteOptions.ColorPaletteOptions.Add(_copyOfColorPalette);
			}
		}

		/// <summary>
		/// Slots are overwritten, not cleared, so slots from an earlier call that the container
		/// lacks keep their old ids; a null texture entry stores a null id.
		/// </summary>
		internal void StoreTextureMapData(PrimitiveMaterialContainer pmc)
		{
			foreach (var kvp in pmc.MaterialData.PropertyTextures) {
				TextureMap[kvp.Key] = ((kvp.Value == null) ? null : kvp.Value.TextureId);
			}
		}

		/// <summary>
		/// Adds one TextureItem component per distinct texture id not already in the dict; slots
		/// with no id are skipped, and an id shared by several slots is packed once.
		/// </summary>
		internal void PackDependenciesToTextureItemDict(ItemDict dict)
		{
			Debug.Log("Packing mats for: " + gameObject.name + " mat: " + name);
			foreach (var kvp in TextureMap) {
				if (string.IsNullOrEmpty(kvp.Value)) {
					Debug.Log("Skipping channel, no texture for slot: " + kvp.Key);
					continue;
				}

				// textures can be reused between materials so
				// this call seems inneffivcient
				if (!dict.ContainsKey(kvp.Value)) {
					Debug.Log("Packing channel texture for slot: " + kvp.Key);
					TextureItem texItem = this.gameObject.AddComponent<TextureItem>();

					texItem.Init(kvp.Value,
										UnityMaterial.name,
										"", kvp.Key);

					dict.Add(kvp.Value, texItem, replace: false);
				}
			}
		}

		/// <summary>
		/// The key depends on the current UnityMaterial instance, so replacing UnityMaterial after
		/// Init makes Release look up a key that was never inserted.
		/// </summary>
		protected string GetUniqueMaterialId()
		{
			return "MI:" + BradazaGuid + ":" + UnityMaterial.GetInstanceID();
		}

		private void OnDestroy()
		{
			// Runs only while the pool still exists, so at teardown the pool's own cleanup handles
			// the material.
			if (Utils.PoolMaterial.Ready && UnityMaterial != null) {

				/*
					Have issue where materials are removed from pool
				 because actual reference count hasn't been decremented
				 as one of the areas where we release the material
				 hasn't been called.

					For instance, EyeColorRuntime will call SetMaterial on new mesh
				 without first releasing old mesh/material...
				
				*/
				Utils.PoolMaterial.Instance.Release(GetUniqueMaterialId(), (Material item) => {
					// When the the Material is about to be destroyed, release
					// any proedural Textures contained in the Material

					for (int i = 0; i < _proceduralTextureProperties.Count; i++) {
						string _propertyId = _proceduralTextureProperties[i];

						if (UnityMaterial.HasProperty(_propertyId)) {

							// Let's make sure HasProperty returns
							// true even if the property is set to null...
							// It actually seem Unity will bind the last texture
							// to the Material if we set it to null and we never use it...

							// Destroy the previous procedural texture before 
							// setting it to NULL.
							Texture tex = UnityMaterial.GetTexture(_propertyId);

							// Null checks here cover slots that exist on the shader but never got
							// a procedural texture.
							if (tex != null) {
								Debug.Log("Mat: " + ((UnityMaterial == null) ? "null" : UnityMaterial.name) + " property: " + ((_propertyId != null) ? _propertyId : "null") + " tex: " + tex.name);

								// Destroy is deferred and only valid in play mode; in the editor
								// DestroyImmediate is required.
								if (Application.isPlaying) {
									Destroy(tex);
								} else {
									DestroyImmediate(tex);
								}


							}


							// The slot is cleared after destroying so the material keeps no
							// reference to a destroyed texture.
							UnityMaterial.SetTexture(_propertyId, null);
						}
					}
				});

				// The memory used to create textures has already been 
				// release at this point, so this is just to remove
				// loaded texture assets and RT textures used for procedureal
				// textures...


			}

			// Each non-empty texture id is released once per slot, so an id used in two slots is
			// released twice, matching one Reference per slot in ReferenceItems.
			if (DestroyTexturesOnDestroy && PoolTex2D.Ready) {
				foreach (var kvp in TextureMap) {
					string texId = kvp.Value;
					if (!string.IsNullOrEmpty(texId)) {
						PoolTex2D.Instance.Release(texId);
					}
				}
			}
		}

		/// <summary>
		/// Adds one reference per material and per texture slot, re-inserting assets that are no
		/// longer pooled, for example after loading or restoring from cache.
		/// </summary>
		public void ReferenceItems()
		{
			// Material dependencies are a problem...
			if (UnityMaterial != null) {
				// We need to, for the "most", insure that the Material is in our Pool (for cases of Load and Save and LoadFromCache)
				Utils.PoolMaterial.Instance.ReferenceOrInsert(GetUniqueMaterialId(), UnityMaterial);
			}
			
			if (TextureMap != null && TextureMap.Count > 0) {
				foreach (var kvp in TextureMap) {
					string texId = kvp.Value;
					if (!string.IsNullOrEmpty(texId)) {
						
						// Unless when saving to "Runtime Object" no one would refrence this asset, 
						// so just insert missing texture assets							
								
						if (PoolTex2D.Instance.Reference(texId) <= 0) {
							if (UnityMaterial != null && UnityMaterial.HasProperty(kvp.Key))
							{
								Texture2D tex = UnityMaterial.GetTexture(kvp.Key) as Texture2D;
								if (tex != null)
								{
									PoolTex2D.Instance.Insert(texId, tex);
								}
							}
						}
					}
				}
			}
		}
	}

	// Takes a PrimitiveMaterialContainer, attaches a MaterialItem and returns the Unity Material
	internal class MaterialItemCreator : TALSALIODispatcher
	{
		/// <summary>
		/// Older synchronous path: returns the new material, or null when matPrim is null or any
		/// step throws; exceptions are logged, never rethrown.
		/// </summary>
		public static Material CreateForUnity(PrimitiveMaterialContainer matPrim, ItemBase currentCI, bool isVariation = false)
		{
			Debug.LogWarning("Legacy: Material.CreateForUnity start");


			Material ret = null;
			try {
				if (matPrim == null) {
					Debug.LogWarning("matPrim must not be null!");
					return null;
				}

				// IsSubclassOf excludes CompoundItem itself, and the eye check is an exact type
				// match, so subclasses of EyeItem are rejected.
				bool isAkCompundItem = (currentCI.GetType().IsSubclassOf(typeof(CompoundItem)));
				bool isEye = (currentCI.GetType() == typeof(EyeItem));

                if (!isAkCompundItem && !isEye)
				{
					throw new Exception("Something went wrong!!! Trying to attach a mesh to not a Compound Item or Eye Item");
				}

                var primMaterial = matPrim.MaterialData;

				ret = matPrim.CreateMaterial();

				var item = currentCI.gameObject.AddComponent<MaterialItem>();

				// Unlike MaterialLoadResult.AttachMaterial, color palette data is not stored on
				// this path.
				item.StoreTextureMapData(matPrim);

				item.Init(primMaterial.Id, ret, primMaterial.Name);
				// Init pools its own copy; that copy is the one returned.
				ret = item.UnityMaterial;

				if (currentCI.GetType().IsSubclassOf(typeof(CompoundItem)))
				{
					var targetDict = (isVariation == false) ? (((CompoundItem)currentCI).Materials) : (((CompoundItem)currentCI).MaterialVariations);
					targetDict.Add(item.BradazaGuid, item);
				}
				else if (currentCI.GetType() == typeof(EyeItem))
				{
					((EyeItem)currentCI).Materials.Add(item.BradazaGuid, item);
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			Debug.LogWarning("Legacy: Material.CreateForUnity complete");
            return ret;
		}

	}
	

	internal class ExtractPrimitiveMaterialTargetTexturesJob : Job
	{
		public HashSet<string> result = new HashSet<string>();
	}

	// New PoolMaterial code
	public class MaterialLoadJob : ApiJobWithResult<MaterialLoadJob.MaterialLoadResult, Loader.LoadError>
	{
		public class MaterialLoadOptions
		{
			public string guid;
			public ItemBase compoundItem;
			internal bool isVariation;
			internal PrimitiveMaterialContainer container;
		}

		public class MaterialLoadResult
		{
			internal PrimitiveMaterialContainer container;
			public Material unityMaterial;
			public MaterialItem materialItem;

			bool isVariation;
			string guidForFetchedMaterial;

			internal MaterialLoadResult(bool isVariation, string guidForFetchedMaterial)
			{
				this.isVariation = isVariation;
				this.guidForFetchedMaterial = guidForFetchedMaterial;
			}

			/// <summary>
			/// Reuses an existing materialItem, so a second call re-inits the same component; Add
			/// on the target dict may then throw on the duplicate BradazaGuid key.
			/// </summary>
			public void AttachMaterial(ItemBase ib)
			{
				if (materialItem == null) {
					materialItem = ib.gameObject.AddComponent<MaterialItem>();
				}

				bool isAkCompundItem = (ib.GetType().IsSubclassOf(typeof(CompoundItem)));
				bool isEye = (ib.GetType() == typeof(EyeItem));

				if (!isAkCompundItem && !isEye)
				{
					throw new Exception("Something went wrong!!! Trying to attach a mesh to not a Compound Item or Eye Item");
				}

				var primMaterial = container.MaterialData;
				
				materialItem.StoreTextureMapData(container);
				materialItem.StoreColorPaletteData(container);
				materialItem.Init(primMaterial.Id, unityMaterial, primMaterial.Name);

				if (ib.GetType().IsSubclassOf(typeof(CompoundItem))) {
					var targetDict = (isVariation == false) ? (((CompoundItem)ib).Materials) : (((CompoundItem)ib).MaterialVariations);
					targetDict.Add(materialItem.BradazaGuid, materialItem);
				}

				// Unreference loaded textures, they are either loaded or cloned
				// with no longer references
				// Also means textures have to go into the LoadJob's result
				foreach (var kvp in container.MaterialData.PropertyTextures) {
					string textureId = (kvp.Value == null) ? null : kvp.Value.TextureId;
					if (string.IsNullOrEmpty(textureId)) {
						continue;
					}

					PoolTex2D.Instance.Release(textureId);
				}

				// Clone Texture, etc,
				PoolMaterial.Instance.Release(guidForFetchedMaterial);
			}
		}

		private readonly MaterialLoadOptions param;
		

		/// <summary>
		/// The job is frozen until its textures are fetched; with no textures it thaws at once,
		/// otherwise Thaw waits for the texture fetch to succeed.
		/// </summary>
		internal MaterialLoadJob(MaterialLoadOptions param)
		{
			this.param = param;

			name = "Material.Load:" + param.guid;
			mainThread = true;			
			function = Execute;
			result = new MaterialLoadResult(param.isVariation, param.guid);
			Freeze();

			if (param.container == null) {

				// If no PrimitiveMaterialContainer has been given, fetch it
				RecordJob materialFetchJob = RecordFetcher.Fetch(param.guid, true, false, true, id);

				DependsOn(materialFetchJob);

				materialFetchJob.OnJobSuccess += (Job job) => {
					// When the Primitive is successfully fetched, store it so
					// the subclass Exector() can get access to it
					result.container = (PrimitiveMaterialContainer) materialFetchJob.primitives[param.guid];

						// Now fetch Textures
						OnFetchTextures(materialFetchJob.id);
				};
				// A record not in the store ends the fetch aborted, and this frozen job with it.
				materialFetchJob.OnJobAborted += (Job job) => {
					loadError = Loader.LoadError.Failed;
					CompleteWithFailure();
				};
			}
			else {
				result.container = param.container;
				
				OnFetchTextures(id);
			}
		}

		Job textureFetchJob;
		protected void OnFetchTextures(int parentJobId = -1)
		{
			// Now we need to fetch textures
			List<string> textureIds = new List<string>();
			foreach (var kvp in result.container.MaterialData.PropertyTextures) {
				if (kvp.Value != null && !string.IsNullOrEmpty(kvp.Value.TextureId)) {
					textureIds.Add(kvp.Value.TextureId);
				}
			}

			// Thaw is called only when no texture fetch is pending, since otherwise
			// OnTextureFetchSuccess calls it.
			if (textureIds.Count > 0) {
				textureFetchJob = PoolTex2D.Instance.Fetch(textureIds, parentJobId);
				textureFetchJob.OnJobSuccess += OnTextureFetchSuccess;
				DependsOn(textureFetchJob);
			}
			else {
				Thaw();
			}
		}

		Loader.LoadError loadError;
		public override Loader.LoadError GetError()
		{
			return loadError;
		}

		MaterialLoadResult result;
		public override MaterialLoadResult GetResult()
		{
			return result;
		}

		protected void OnTextureFetchSuccess(Job job)
		{
			Thaw();
		}
		
		protected bool? Execute(Job job)
		{
			Material mat;
			// The pool will clone the Material when it inserts the prefab Material
			// into our pool.
			if (PoolMaterial.Instance.Get(param.guid, out mat) == false) {
				mat = result.container.CreateMaterial();
				PoolMaterial.Instance.Insert(param.guid, mat, result.container);
			}
			else {
				if (mat == null) {
					// This shouldn't happen... unless we make this a smarter Poo at some point
					Debug.LogWarning("Asked for material from pool and it was located but null, this is a bug in our Pool!");

					// Be stupid here and don't handle the null returned Material from pool
					mat = result.container.CreateMaterial();
					PoolMaterial.Instance.Insert(param.guid, mat, result.container);

				}
			}
			
			result.unityMaterial = mat;

			// Is the Material being attached to an Item automatically?
			if (param.compoundItem != null) {
				// Yep
				result.AttachMaterial(param.compoundItem);
			}
			
			return true;
		}
	}
	#endregion
}
