/*
 * Wraps a skinned or static mesh renderer as a Bradaza item. Init picks the renderer, gives each
 * submesh a GUID and finds the rig, and colours, emission, metal, gloss and material variations
 * are then written into the renderer's shared materials. SyncDecals merges decal components per
 * submesh: it saves a clean copy of each material, gathers decal textures into albedo, normal and
 * metal lists, and queues three main-thread jobs that bake them through ProcessDecalTextureList
 * into decal or fallback slots. Update runs decal sync and bounds recalculation from dirty flags.
 * The submesh map, keyed by GUID with a material slot, links decals, variations, modifiers and
 * clean copies, and OnDestroy hands mesh cleanup to the pool.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using WelsaDex.Primitives;
using UnityEngine;
using Bradaza.Core;
using Bradaza.Utils;
using Bradaza.Utils.ExtensionMethods;
using Bradaza.Serialization;

namespace Bradaza.Asset
{
	/// <summary>
	/// Serializable item component bound to one renderer: SMR is set for skinned meshes, MF and MR
	/// for static ones. Most colour, emission, metal and gloss methods read SMR directly.
	/// </summary>
	[System.Serializable]
	public class MeshItem : ItemBase, IColorInterface
	{
		public SkinnedMeshRenderer SMR;
		public MeshFilter MF;
		public MeshRenderer MR;

		public List<string> ProjectionMapGuids;
		public string RigGuid;

		public Mesh UnityMesh;
		internal string rigTargetGUID;


		/// <summary>
		/// Read only in PostInit, so a change affects items initialised afterwards and not ones
		/// already set up.
		/// </summary>
		static bool _SMRUpdateWhenOffscreen = true;
		public static void ToggleSMRUpdateWhenOffscreen (bool state) {
			_SMRUpdateWhenOffscreen = state;
		}

		public uint VerticesHash;
		public uint NormalsHash;
		public uint UVsHash;
		public uint TangentsHash;
		public uint ColorsHash;
		public uint SkinWeightsHash;
		public uint GeoHash;
		public uint PartialHash;
		public uint CompleteHash;

		internal string meshCopyGuid = null;
		internal bool IsEye = false;
		/// <summary>
		/// Indexed by submesh slot; InsertColorPaletteOptionData pads it with nulls so indices line
		/// up.
		/// </summary>
		internal List<ColorPaletteDataContainer> ColorPalettes = new List<ColorPaletteDataContainer>();
		/// <summary>
		/// Each record pairs a submesh GUID with a display name and a material slot; decals,
		/// variations, modifiers and clean copies are all keyed by that GUID.
		/// </summary>
		internal SubmeshMapContainer SubmeshMap = new SubmeshMapContainer();

		protected RigItem _rigItem = null;

		/// <summary>
		/// Texture properties treated as generated per instance: OnDestroy destroys any texture
		/// found in them and clears the slot.
		/// </summary>
		protected static List<string> _proceduralTextureProperties = new List<string>() { "_AlphaTex", "_DecalTex", "_DecalNormal", "_DecalGlossMap" };

		/// <summary>
		/// Maps a shader name to its sub-material colour property names by slot index; shaders not
		/// listed fall back to a _Color{slot} property in GetSubMaterialColorProperty(Material,
		/// int).
		/// </summary>
		internal static Dictionary<string, Dictionary<int, string>> shaderSubMaterialSlotMap = 
			new Dictionary<string, Dictionary<int, string>> {
				{"Bradaza/Eyes", new Dictionary<int, string>(){{0, "_ColorPrimary"}, {1, "_ColorSecondary"}}},
				{"Bradaza/Hair/Arcade", new Dictionary<int, string>(){ { 0, "_HairColor1" },
					{1, "_HairColor2"}, {2, "_HairColor3"}, {3, "_Highlight1_Tint"},
					{4, "_Highlight2_Tint"}}},
				{"Zendanor/Hair 2", new Dictionary<int, string>(){{0, "_Color"}, {1, "_Color2"}}},
				{"Bradaza/Hair/BeardCards", new Dictionary<int, string>(){{0, "_BaseColor"}}},
				{"Bradaza/StandardColorCustomize", new Dictionary<int, string>(){{0, "_Color0"}, {1, "_Color1"}, {2, "_Color2"}}},
				{"Bradaza/StandardColorCustomizeNoCulling", new Dictionary<int, string>(){{0, "_Color0"}, {1, "_Color1"}, {2, "_Color2"}}},
				{"Bradaza/SkinColorCustomize", new Dictionary<int, string>(){{0, "_Color0"}, {1, "_Color1"}, {2, "_Color2"}}},
				{"Bradaza/Eye_Color_Customize", new Dictionary<int, string>(){{0, "_IrisPrimaryColor"}, {1, "_IrisSecondaryColor"}}},
				{"Bradaza/Skin", new Dictionary<int, string>(){{0, "_Color0"}, {1, "_Color1"}, {2, "_Color2"}}},
				{"Bradaza/DecalColorCustomize", new Dictionary<int, string>(){{0, "_Color0"}, {1, "_Color1"}, {2, "_Color2"}}}
			};


		void OnEnable () {
		}

		/// <summary>
		/// Returns the GUID assigned by the base Init. A SkinnedMeshRenderer wins over a MeshFilter
		/// when both exist, only the skinned case looks for a rig, and having neither throws before
		/// any base setup runs.
		/// </summary>
		internal override string Init () {
			string itemName = "";
			if (gameObject.GetComponent<SkinnedMeshRenderer>() != null) {
				SMR = gameObject.GetComponent<SkinnedMeshRenderer>();
				DiscoverSubmeshes();
				DiscoverRig();
			} else if (gameObject.GetComponent<MeshFilter>() != null) {
				MF = gameObject.GetComponent<MeshFilter>();
				MR = gameObject.GetComponent<MeshRenderer>();
				DiscoverSubmeshes();
			} else {
				throw new System.Exception("Aborting attempt to attach MeshItem. No SkinnedMesh Render or Mesh Filter present.");
			}

			itemName = gameObject.name;
			base.Init(itemName);
			PostInit();
			return BradazaGuid;
		}

		/// <summary>
		/// Same renderer discovery as the parameterless overload, but with a GUID from the caller;
		/// a null or empty name falls back to the GameObject name.
		/// </summary>
		internal override void Init (string _guid, string _name = "") {
			if (gameObject.GetComponent<SkinnedMeshRenderer>() != null) {
				SMR = gameObject.GetComponent<SkinnedMeshRenderer>();
				DiscoverSubmeshes();
				DiscoverRig();
			} else if (gameObject.GetComponent<MeshFilter>() != null) {
				MF = gameObject.GetComponent<MeshFilter>();
				MR = gameObject.GetComponent<MeshRenderer>();
				DiscoverSubmeshes();
			} else {
				throw new System.Exception("Aborting attempt to attach MeshItem. No SkinnedMesh Render or Mesh Filter present.");
			}

			if (string.IsNullOrEmpty(_name))
				_name = gameObject.name;

			base.Init(_guid, _name);
			PostInit();
		}

		/// <summary>
		/// Runs after base initialisation in both Init overloads; static meshes have no setting to
		/// apply.
		/// </summary>
		protected void PostInit () {
			if (SMR != null) {
				SMR.updateWhenOffscreen = _SMRUpdateWhenOffscreen;
			}
		}


		#region Decals
			/// <summary>
			/// Per-channel inputs for one submesh gathered by SyncDecals. Textures and strengths
			/// grow together for each accepted decal layer, mats is filled only for the albedo
			/// channel, and linear marks data that is not colour.
			/// </summary>
			internal class SyncDecalsMeta 
			{
				public List<Texture> textures = new List<Texture>();
				public List<float> strengths = new List<float>();
				public bool linear = false;

				public List<Material> mats = new List<Material>();

				public List<BlendingFunction> blendings = new List<BlendingFunction>();

			}


			// experimental method that allows a meshItem to pull the decal data and orders it...
			public ApiJobNoResult SyncDecals (int parentJobId = -1) {
				// Returns null while the item is being destroyed, so callers such as Update must
				// cope with no job. Otherwise the returned no-op job completes after every
				// per-submesh bake job queued below.
				if (_isBeingDestroyed) {
					return null;
				}

				// Parent job: each submesh's three bake jobs point at its id, and it is pushed
				// last, after CompleteAfter has been given them.
				var submitRequest = new ApiJobNoResult {
					parentId = parentJobId,
					name = ("MeshItem:SyncDecals:" + this.BradazaGuid),
					functionNoOp = true,
				};

				var boost_jobs = new List<Job>();


				// Cleared before the work starts, so a MarkDecalsDirty call made while this sync
				// runs starts another sync on the next Update.
				_decalsIsDirty = false;

				// grab only the decals that are ENABLED on this meshItem
				List<DecalItem> decals = GetComponents<DecalItem>().ToList();
				bool hasDecals = decals.Count > 0;
				// Walks backwards so RemoveAt does not shift entries that are still to be checked.
				for (int i = decals.Count - 1; i >= 0; i--) {
					DecalItem d = decals[i];
					if (!d.enabled) {
						decals.RemoveAt(i);
					}
				}

				// Ascending Layer order sets the order in which layers enter the texture lists;
				// for example, layers 2, 0, 1 are visited as 0, 1, 2.
				decals.Sort((a, b) => a.Layer.CompareTo(b.Layer));

				/// Cache all of our material features into a map
				foreach (var item in SubmeshMap) {
					var slot = item.Slot;
					var guid = item.GUID;
					var mat = GetMaterialAt(slot);
					var feat = DetermineFeaturesOfMaterial(mat);
					// Features are refreshed for every submesh before any is processed, because
					// the second loop reads them from this map by GUID.
					_featuresMap[guid] = feat;
					// The clean copy is taken only the first time a GUID is seen. Later syncs
					// therefore keep the pre-decal material even after decal textures have been
					// written into the live one.
					if (!_lastCleanMaterials.ContainsKey(guid)) {
						_lastCleanMaterials[guid] = new Material(mat);
					}
				}

				foreach (var item in SubmeshMap) {
					SyncDecalsMeta albedos = new SyncDecalsMeta();
					SyncDecalsMeta normals = new SyncDecalsMeta();
					SyncDecalsMeta metals = new SyncDecalsMeta();

					// Normal maps hold vectors rather than colours, so only this channel is
					// combined as linear.
					normals.linear = true;

					var submeshMaterial = GetMaterialAt(item.Slot);
					var submeshMaterialFeatures = _featuresMap[item.GUID];
					// Materials with no decal property are skipped, along with any earlier decal
					// state on them.
					if (!submeshMaterialFeatures.HasDecalFeatures) {
						continue;
					}

					// This first pass only asks whether any enabled decal has a non-null material
					// for this submesh GUID; the loop condition stops at the first hit.
					bool hasDec = false;
					for (int i = 0; i < decals.Count && !hasDec; i++)
					{
						var dec = decals[i];
						foreach (var pair in dec.DecalMaterials)
						{
							var sid = pair.Key;
							if (sid != item.GUID)
							{
								continue;
							}

							var decMat = pair.Value;
							if (decMat == null)
							{
								continue;
							}
							else
							{
								hasDec = true;
								break;
							}
						}
					}

					// With no decal for the submesh, decal slots and strengths are cleared only if
					// a previous sync marked it active. The flag is then dropped, so the clearing
					// happens once.
					if (!hasDec)
					{
						bool decalInEffect = false;
						if (_submeshToDecalActive.TryGetValue(item.GUID, out decalInEffect))
						{
							if (decalInEffect)
							{
								ClearDecalMaterial(submeshMaterial, submeshMaterialFeatures);
								_submeshToDecalActive.RemoveKey(item.GUID);
							}
						}
						continue;
					}
					else
					{
						_submeshToDecalActive[item.GUID] = true;
					}

					// The second pass gathers every contributing decal in layer order; decals with
					// zero or negative strength add nothing.
					for (int i = 0; i < decals.Count; i++)
					{
						var dec = decals[i];
						if (!dec.enabled || dec.Strength <= 0)
						{
							continue;
						}

						foreach (var pair in dec.DecalMaterials)
						{
							var sid = pair.Key;
							if (sid != item.GUID)
							{
								continue;
							}

							var decMat = pair.Value;
							if (decMat == null)
							{
								continue;
							}

							// Uses the first target whose submeshId matches this submesh.
							MaterialTarget materialTarget = null;
							foreach (var m in dec.materialTargets)
							{
								if (m.submeshId == sid)
								{
									materialTarget = m;
									break;
								}
							}

							// Mesh tint mode copies colours 0 to 4 of this slot, read through the
							// decal's MeshItem, into the decal. Each is cleared first, so slots
							// without a mesh colour end up cleared. ApplyColor marks decals dirty
							// for such targets, which is how a colour change reaches them.
							if (materialTarget.materialTintMode == TintMode.Mesh)
							{
								for (int c = 0; c <= 4; c++)
								{
									var curColor = dec.MeshItem.GetColor(c, item.Slot);
									dec.ClearColor(c, item.Slot);
									if (curColor.HasValue)
									{
										dec.ApplyColor(curColor.Value, c, item.Slot);
									}
								}
							}

							// Decal materials are probed on their own property names (_MainTex,
							// _BumpMap, _MetallicGlossMap), not on the _Decal* names of the target
							// material.
							var featDec = DetermineFeaturesOfMaterial(decMat, true);
							if (featDec.HasAlbedoTexture || featDec.BakeMaterialIntoAlbedo)
							{
								var decalAlbedo = decMat.GetTexture("_MainTex");
								// A baked layer pushes a null texture so that strengths and mats
								// stay index-aligned. When the layer's shader is not a known
								// transferable one, ProcessDecalTextureList renders the material
								// and puts that texture in place of the null.
								if (featDec.BakeMaterialIntoAlbedo)
								{
									albedos.textures.Add(null);
									albedos.strengths.Add(dec.Strength);

									var bakeMat = Object.Instantiate(decMat);
									// The customise shader is swapped for its baking variant on an
									// instance, so the decal's own material is unchanged. Without
									// a combined metal/AO texture, occlusion strength is zeroed.
									if (bakeMat.shader.name == "Bradaza/DecalColorCustomize")
									{
										bakeMat.shader = Shader.Find("Bradaza/DecalColorCustomizeBaking");
										if (bakeMat.GetTexture("_MetalSmoothAOEmissiveTex") == null)
										{
											bakeMat.SetFloat("_OcclusionStrength", 0f);
										}
									}
									albedos.mats.Add(bakeMat);
									if (materialTarget != null)
									{
										albedos.blendings.Add(materialTarget.materialBlendingFunction);
									}
								}
								else
								{
									// Non-baked layers with no _MainTex texture are skipped
									// entirely.
									if (decalAlbedo != null)
									{
										albedos.strengths.Add(dec.Strength);
										albedos.textures.Add(decalAlbedo as Texture2D);
										albedos.mats.Add(decMat);
										if (materialTarget != null)
										{
											albedos.blendings.Add(materialTarget.materialBlendingFunction);
										}

									}
								}
							}

							// Normal layers are collected only when feature detection allows decal
							// normals.
							if (featDec.HasNormalTexture && FeatureDetection.GetDecalsUseNormals())
							{
								var decalNormal = decMat.GetTexture("_BumpMap");
								if (decalNormal != null)
								{
									normals.strengths.Add(dec.Strength);
									normals.textures.Add(decalNormal as Texture2D);

									if (materialTarget != null)
									{
										// Inherit takes the albedo blending function; for example,
										// Replace for albedo with Inherit for normals gives
										// Replace.
										if (materialTarget.materialBlendingFunctionNormal == BlendingFunction.Inherit)
										{
											normals.blendings.Add(materialTarget.materialBlendingFunction);
										}
										else
										{
											normals.blendings.Add(materialTarget.materialBlendingFunctionNormal);
										}
									}

								}
							}

							if (featDec.HasMetalTexture)
							{
								metals.textures.Clear();
								metals.strengths.Clear();
								var decalGloss = decMat.GetTexture("_MetallicGlossMap");
								if (decalGloss != null)
								{
									metals.strengths.Add(dec.Strength);
									metals.textures.Add(decalGloss as Texture2D);
								}
							}
						}

					}

					// Normal strengths are summed and clamped: 0.6 and 0.7 give 1, while 0.3 alone
					// gives 0.3.
					if (submeshMaterial.HasProperty("_DecalNormalStrength"))
					{
						float totalNrmStrength = 0f;
						for (int i = 0; i < normals.strengths.Count; i++)
						{
							totalNrmStrength += normals.strengths[i];
						}
						totalNrmStrength = Mathf.Clamp01(totalNrmStrength);
						submeshMaterial.SetFloat("_DecalNormalStrength", totalNrmStrength);
					}

					if (submeshMaterial.HasProperty("_DecalAlbedoStrength"))
					{
						float totalAlbStrength = 0f;
						for (int i = 0; i < albedos.strengths.Count; i++)
						{
							totalAlbStrength += albedos.strengths[i];
						}

						// Albedo strength is only an on/off switch: any positive sum, such as 0.2,
						// becomes 1, and no layers give 0.
						totalAlbStrength = totalAlbStrength <= 0 ? 0 : 1;

						submeshMaterial.SetFloat("_DecalAlbedoStrength", totalAlbStrength);
					}

					/// now that we've got the textures... merge them as necessary and apply.
					var job1 = new Job();
					var job2 = new Job();
					var job3 = new Job();

					// All three jobs run on the main thread under the parent request. Each one
					// captures this iteration's lists, material and record.
					job1.parentId = submitRequest.id;
					job1.mainThread = true;

					job2.parentId = submitRequest.id;
					job2.mainThread = true; 
					
					job3.parentId = submitRequest.id;
					job3.mainThread = true;

					boost_jobs.Add(job1);
					boost_jobs.Add(job2);
					boost_jobs.Add(job3);


					// Albedo and metal layers merge through the decal combiner into _DecalTex or
					// _DecalGlossMap, or into _MainTex or _MetallicGlossMap when the material
					// lacks the decal slot.
					job1.function = (f) => {

						ProcessDecalTextureList(albedos, submeshMaterial, item.GUID, submeshMaterialFeatures.HasAlbedoTexture, "_DecalTex", "_MainTex", "Bradaza/Utility/DecalCombiner");

						return true;
					};
					// Normals pass _Normal as their fallback, which sends ProcessDecalTextureList
					// into its normal-map blending branch.
					job2.function = (f) => {

						ProcessDecalTextureList(normals, submeshMaterial, item.GUID, submeshMaterialFeatures.HasNormalTexture, "_DecalNormal", "_Normal", "Bradaza/Utility/NormalCombiner");
						
						return true;
					};
					job3.function = (f) => {
						
						ProcessDecalTextureList(metals, submeshMaterial, item.GUID, submeshMaterialFeatures.HasMetalTexture, "_DecalGlossMap", "_MetallicGlossMap", "Bradaza/Utility/DecalCombiner");
						
						return true;
					};



					// this will ensure that all three of those jobs above get run as soon as possible...
					MainQueue.Instance.Push(job1);
					MainQueue.Instance.Push(job2);
					MainQueue.Instance.Push(job3);

				}
				// The parent finishes after every queued bake job; when no submesh has decal
				// features, the list is empty.
				submitRequest.CompleteAfter(boost_jobs, true);
				MainQueue.Instance.Push(submitRequest);

				return submitRequest;
			}


			/// <summary>
			/// Decal materials on these shaders have their properties copied onto the combiner
			/// material. Any other shader is rendered to a texture first, which is the slow path.
			/// </summary>
			protected List<string> _knownTransferableDecalShaderNames = new List<string>() {
				"Standard",
				"Bradaza/EasyStandard",
				"Bradaza/EasyStandardCullOff",
				"Bradaza/EasyStandardCullFront"
			};

			protected Dictionary<string, bool> _decalTextureIsRedable = new Dictionary<string, bool>();


			/// <summary>
			/// Serialized per submesh GUID and true while decals were applied at the last sync, so
			/// SyncDecals knows which submeshes need clearing once their decals go away.
			/// </summary>
			[SerializeField]
			protected SerializableDictionarySB _submeshToDecalActive = new SerializableDictionarySB();

			/// <summary>
			/// Bakes one channel of gathered decal layers into a texture and stores it in decalSlot
			/// when the material has one (hasDecalSlot), otherwise in fallbackSlot. With no layers
			/// it restores the clean copy's texture instead, which needs a clean copy already
			/// recorded for submeshId by SyncDecals, StoreMaterials or SyncMaterialVariations.
			/// </summary>
			internal void ProcessDecalTextureList(SyncDecalsMeta meta, Material submeshMaterial, string submeshId, bool hasDecalSlot, string decalSlot, string fallbackSlot, string shaderName = "Bradaza/Utility/DecalCombiner")
			{
				Texture tex = null; // output of this function...


				Shader combiner = Shader.Find(shaderName);
				// A single layer stays in 8-bit ARGB32; several layers blend in the HDR format and
				// are converted back to ARGB32 after the overlay.
				RenderTextureFormat rtFmt = meta.textures.Count <= 1 ? RenderTextureFormat.ARGB32 : RenderTextureFormat.DefaultHDR;

				bool useRuntimeCompress = FeatureDetection.SupportsRuntimeCompression() && FeatureDetection.GetPreferredDynamicTextureCompression();
				bool useDirectUploadOnly = FeatureDetection.SupportsCopyTexture();
				bool fixAspectRatio = false;
				bool fixMips = false;
				bool canReadbackTextures = false;

				TextureFormat fmt = TextureFormat.ARGB32;
				RenderTextureFormat renderFmt = RenderTextureFormat.ARGB32;

				List<RenderTexture> mtl_rts = new List<RenderTexture>();
				List<RenderTexture> tmp_rts = new List<RenderTexture>();

				// Of these three, only blingIsAO is read below. It is true for the normal channel,
				// whose fallback slot is _Normal.
				bool blingIsNormals = fallbackSlot == "_DecalTex";
				bool blingIsAO = fallbackSlot == "_Normal";
				bool blingIsSpecArguable = fallbackSlot == "_DecalGlossMap";

				var ShaderParams = new Dictionary<string, float>
				{
					{ "_BakingMode", 1 },
					{ "_SrcBlend", 1 },
					{ "_DstBlend", 0 },
					{ "_ZWrite", 0 },
					{ "_ZTest", 1 }
				};

				int resolution = FeatureDetection.GetPreferredTextureDecalMaxSize();
				if (resolution == 0)
				{
					resolution = -1;
				}


				useRuntimeCompress = false;
				useDirectUploadOnly = false;


				bool useLDR = !useDirectUploadOnly || useRuntimeCompress;


				bool hasAtleastOnePrior = false;
				float lastStrength = 0;
				float thisStrength = 0;
				bool hadProceduralSlot = false;
				bool isSrgb = false;

				if (meta.textures.Count() > 0)
				{

					// Normal layers are blended by a dedicated normal-map routine rather than by
					// combiner materials. The largest strength among positive Replace layers is
					// kept; for example, Replace layers at 0.4 and 0.8 give 0.8. Without such a
					// layer both values stay 0.
					if (blingIsAO)
					{
						List<Texture> stor1 = new List<Texture>(); // this is a cached list, you might be able to store this 1 time... since meta is disposable every time...
						List<float> stor2 = new List<float>(); // this is a cached list, you might be able to store this 1 time... since meta is disposable every time...

						for (int i = 0; i < meta.textures.Count; i++)
						{
							if (meta.blendings[i] == BlendingFunction.Replace && meta.strengths[i] > 0.0f)
							{
								hasAtleastOnePrior = true;
								lastStrength = Mathf.Max(lastStrength, meta.strengths[i]);
								thisStrength = lastStrength;
							}
							stor1.Add(meta.textures[i]);
							stor2.Add(meta.strengths[i]);
						}

						// The blend comes back as a temporary render texture, which is released
						// right after conversion into a Texture2D.
						RenderTexture original = TextureUtilities.BlendNormalMapsRenderTextureTemp(stor1, stor2);

						Texture2D dest = null;

						// existing destination (for fast overwriting) - this can crash if the destination was generated at runtime (does not yet exist)
						if (hasDecalSlot)
						{
							dest = submeshMaterial.GetTexture(decalSlot) as Texture2D;
							hadProceduralSlot = dest != null;
						}


						dest = TextureUtilities.ConvertFromRenderTexture(original,
							fmt,
							canReadbackTextures,
							fixAspectRatio,
							meta.linear,
							dest);


						if (original != null)
						{
							RenderTexture.ReleaseTemporary(original);
							original = null;
						}

						tex = dest;

					}
					else
					{
						// Other channels build one combiner material per layer, carrying its
						// strength and, when meta.mats has an entry, that decal's properties.
						Material[] mtls = new Material[meta.textures.Count];
						RenderTexture destRT = null;

						for (int i = 0; i < mtls.Length; i++)
						{
							Material newMat = new Material(combiner);
							if (meta.mats.Count > i)
							{
								Material additionalProperties = meta.mats[i];
								if (additionalProperties != null)
								{
									if (!_knownTransferableDecalShaderNames.Contains(additionalProperties.shader.name))
									{
										// spend additional time to bake the material... this is slow.... 
										if (additionalProperties.HasProperty("_BakeMode"))
										{
											additionalProperties.SetFloat("_BakeMode", 1);
										}
										// The prebaked render texture replaces the layer's texture
										// and is tracked in tmp_rts, which is released and
										// destroyed once the overlay is done.
										var prebakedMaterial = TextureUtilities.BlitMaterial(additionalProperties, resolution, resolution, meta.linear);
										newMat.SetTexture("_MainTexture", prebakedMaterial);

										meta.textures[i] = prebakedMaterial;
										tmp_rts.Add(prebakedMaterial);
									}
									else
									{
										newMat.CopyPropertiesFromMaterial(additionalProperties);
									}

									// reset the cutoff value, important: Some mats (like EasyStandard)
									// do not have a cutoff parameter, other shaders will not
									// handle this step.
									if (newMat.HasProperty("_Cutoff"))
									{
										// A near-zero cutoff keeps copied alpha-test settings from
										// discarding decal pixels in the combine pass.
										newMat.SetFloat("_Cutoff", .01f);
									}
								}
							}

							newMat.SetFloat("_Strength", meta.strengths[i]);
							mtls[i] = newMat;
						}

						if (destRT == null)
						{
							destRT = TextureUtilities.OverlayArrayOfTexturesGPU(meta.textures.ToArray(),
								shaderName,
								isSrgb,
								Color.clear,
								rtFmt,
								mtls,
								resolution,
								meta.linear);
						}

						/// Remove the temporary render textures...

						foreach (var tempRT in mtl_rts)
						{
							RenderTexture.ReleaseTemporary(tempRT);
						}

						foreach (var tempRT in tmp_rts)
						{
							tempRT.Release();
							if (Application.isEditor)
							{
								UnityEngine.Object.DestroyImmediate(tempRT);
							}
							else
							{
								Object.Destroy(tempRT);
							}

						}
						mtl_rts.Clear();
						tmp_rts.Clear();


						tex = destRT;
						tex.name += ":rt0";

						// Converts the HDR overlay back to ARGB32 and destroys the HDR target,
						// immediately when outside play mode.
						if (rtFmt != RenderTextureFormat.ARGB32)
						{
							RenderTexture newRT = TextureUtilities.ConvertRenderTextureTo(destRT, RenderTextureFormat.ARGB32, meta.linear);
							destRT.Release();

							if (destRT != null)
							{
								if (Application.isPlaying)
								{
									Object.Destroy(destRT);
								}
								else
								{
									UnityEngine.Object.DestroyImmediate(destRT);
								}
								destRT = null;
							}

							destRT = newRT;
							destRT.name += ":converted";
						}

						tex = destRT;

						// existing destination (for fast overwriting) - this can crash if the destination was generated at runtime (does not yet exist)
						Texture2D dest = null;
						if (hasDecalSlot)
						{
							dest = submeshMaterial.GetTexture(decalSlot) as Texture2D;
							hadProceduralSlot = dest != null;
						}

						// Output of the decal combiner goes through its final pass shader into
						// dest; other channels are converted back directly.
						if (shaderName == "Bradaza/Utility/DecalCombiner")
						{
							dest = TextureUtilities.BlitTextureWithShader(destRT, dest, Shader.Find("Bradaza/Utility/DecalCombinerFinal"), meta.linear);
							
						} else {
							dest = TextureUtilities.ConvertFromRenderTexture(destRT,
								fmt,
								canReadbackTextures,
								fixAspectRatio,
								meta.linear,
								dest);
						}

						// The intermediate render texture is destroyed on both paths; only the
						// resulting texture is kept.
						if (destRT != null)
						{

							destRT.Release();

							if (Application.isPlaying)
							{
								Object.Destroy(destRT);
							}
							else
							{
								UnityEngine.Object.DestroyImmediate(destRT);
							}
							destRT = null;
						}

						tex = dest;

					}

					/// Texture processed, now store it...
					tex.name = "MI:DecalTexture:" + submeshMaterial.name + ":" + shaderName;
					if (useRuntimeCompress)
					{
						// prepare for default formats...
						((Texture2D)tex).Compress(false);
						((Texture2D)tex).Apply(true, true);
					}

				}
				else
				{
					// An empty list undoes decals. With no decal slot, the fallback slot gets the
					// clean copy's texture back; if the clean material lacks that property,
					// nothing is touched at all.
					if (!hasDecalSlot)
					{
						if (_lastCleanMaterials[submeshId].HasProperty(fallbackSlot))
						{
							tex = _lastCleanMaterials[submeshId].GetTexture(fallbackSlot);
						}
						else
						{
							return;
						}

					}
					else
					{
						tex = _lastCleanMaterials[submeshId].GetTexture(decalSlot);
					}

				}

				/// final touches to the submesh material...
				if (blingIsAO)
				{
					// For the normal channel these receive the Replace strengths computed above,
					// and 0 when the list was empty.
					if (submeshMaterial.HasProperty("_DecalBaseNormalInverseStrength"))
					{
						submeshMaterial.SetFloat("_DecalBaseNormalInverseStrength", thisStrength);
					}
					if (submeshMaterial.HasProperty("_DecalBaseOcclusionInverseStrength"))
					{
						submeshMaterial.SetFloat("_DecalBaseOcclusionInverseStrength", lastStrength);
					}
				}

				// hadProceduralSlot is set only when non-empty layers found an existing texture in
				// the decal slot. In that case the new texture is just assigned. Otherwise
				// ResetDecalMaterialSlot destroys whatever differs from the new texture, including
				// a generated one being cleared.
				if (hasDecalSlot)
				{
					if (hadProceduralSlot)
					{
						ReuseDecalMaterialSlot(submeshMaterial, decalSlot, tex);
					}
					else
					{
						ResetDecalMaterialSlot(submeshMaterial, decalSlot, tex);
					}
				}
				else
				{
					if (!submeshMaterial.HasProperty(fallbackSlot))
					{
						Debug.LogWarning("Material: " + submeshMaterial.name + " on MeshItem: " + BradazaGuid + " does not have texture slot: " + fallbackSlot);
					}
					else if (submeshMaterial.GetTexture(fallbackSlot) == _lastCleanMaterials[submeshId].GetTexture(fallbackSlot))
					{
						ReuseDecalMaterialSlot(submeshMaterial, fallbackSlot, tex);
					}
					else
					{
						ResetDecalMaterialSlot(submeshMaterial, fallbackSlot, tex);
					}
				}


			}

			/// <summary>
			/// Assigns texNew and destroys the texture it replaces unless it is the same object.
			/// Destruction is immediate only in the editor outside play mode.
			/// </summary>
			protected void ResetDecalMaterialSlot(Material submeshMaterial, string slot, Texture texNew)
			{
				var oldTex = submeshMaterial.GetTexture(slot);
				if (oldTex != null && oldTex != texNew)
				{
					if (Application.isEditor && !Application.isPlaying)
					{
						GameObject.DestroyImmediate(oldTex);
					}
					else
					{
						GameObject.Destroy(oldTex);
					}
					oldTex = null;
				}

				submeshMaterial.SetTexture(slot, texNew);

			}


			/// <summary>
			/// Empties the decal texture slots the material supports, destroying their textures,
			/// and zeroes the four decal strength floats. Materials without decal features are left
			/// alone.
			/// </summary>
			internal void ClearDecalMaterial (Material submeshMaterial, MaterialFeatures features) {
				if (!features.HasDecalFeatures) {
					return;
				}

				if (features.HasAlbedoTexture)
					ResetDecalMaterialSlot(submeshMaterial, "_DecalTex", null);
				if (features.HasNormalTexture)
					ResetDecalMaterialSlot(submeshMaterial, "_DecalNormal", null);
				if (features.HasMetalTexture)
					ResetDecalMaterialSlot(submeshMaterial, "_DecalGlossMap", null);

				if (submeshMaterial.HasProperty("_DecalBaseNormalInverseStrength")) {
					submeshMaterial.SetFloat("_DecalBaseNormalInverseStrength", 0f);
				}
				if (submeshMaterial.HasProperty("_DecalBaseOcclusionInverseStrength")) {
					submeshMaterial.SetFloat("_DecalBaseOcclusionInverseStrength", 0f);
				}
				if (submeshMaterial.HasProperty("_DecalAlbedoStrength")) {
					submeshMaterial.SetFloat("_DecalAlbedoStrength", 0f);
				}
				if (submeshMaterial.HasProperty("_DecalNormalStrength")) {
					submeshMaterial.SetFloat("_DecalNormalStrength", 0f);
				}
			}

			/// <summary>
			/// Assigns without destroying the previous texture, for callers that must keep the
			/// replaced texture alive.
			/// </summary>
			protected void ReuseDecalMaterialSlot(Material submeshMaterial, string slot, Texture texNew)
			{
				submeshMaterial.SetTexture(slot, texNew);
			}

		#endregion

		#region
			/// <summary>
			/// Keyed by submesh GUID; refreshed by SyncDecals and SyncMaterialVariations before
			/// use.
			/// </summary>
			internal Dictionary<string, MaterialFeatures> _featuresMap = new Dictionary<string, MaterialFeatures>();
			/// <summary>
			/// Property-presence flags for one material, read from property names only; texture
			/// values are never inspected.
			/// </summary>
			internal struct MaterialFeatures
			{
				public bool HasDecalFeatures;
				public bool HasAlbedoTexture;
				public bool HasNormalTexture;
				public bool HasMetalTexture;
				public bool HasAlbedoTint;
				public bool HasSubMaterials;
				public int SubMaterialCount;
				public bool HasSubMaterialColors;
				public bool HasSubMaterialAlbedoTextures;
				public bool HasSubMaterialMetalTextures;
				public bool BakeMaterialIntoAlbedo;
			}

			/// <summary>
			/// Target materials are probed for _Decal* slots and set HasDecalFeatures. Decal
			/// materials use their standard slots and leave HasDecalFeatures false.
			/// SubMaterialCount counts consecutive numbered properties from 0, up to 16, using the
			/// first family present among _Tex, _MetalTex and _Color; for example, _Tex0 to _Tex2
			/// without _Tex3 gives 3.
			/// </summary>
			internal MaterialFeatures DetermineFeaturesOfMaterial (Material mat, bool isDecalMat = false) {
				MaterialFeatures features = default(MaterialFeatures);

				if (!isDecalMat) {
					features.HasAlbedoTexture = mat.HasProperty("_DecalTex");
					features.HasNormalTexture = mat.HasProperty("_DecalNormal");
					features.HasMetalTexture = mat.HasProperty("_DecalGlossMap");
					features.HasAlbedoTint = mat.HasProperty("_DecalTint");
					features.HasDecalFeatures = features.HasAlbedoTexture || features.HasNormalTexture || features.HasMetalTexture || features.HasAlbedoTint;
				} else {
					features.HasAlbedoTexture = mat.HasProperty("_MainTex");
					features.HasNormalTexture = mat.HasProperty("_BumpMap");
					features.HasMetalTexture = mat.HasProperty("_MetallicGlossMap");
					features.HasAlbedoTint = mat.HasProperty("_Color");
				}

				// When all three properties are present, SyncDecals renders the whole material as
				// an albedo layer instead of taking its _MainTex.
				if (mat.HasProperty("_IdTex") && mat.HasProperty("_MainTex") && mat.HasProperty("_BaseTexture")) {
					features.BakeMaterialIntoAlbedo = true;
				}

				features.HasSubMaterials = mat.HasProperty("_IdTex");
				if (features.HasSubMaterials) {
					features.HasSubMaterialAlbedoTextures = mat.HasProperty("_Tex0");
					features.HasSubMaterialMetalTextures = mat.HasProperty("_MetalTex0");
					features.HasSubMaterialColors = mat.HasProperty("_Color0");

					string prefix = null;
					if (features.HasSubMaterialAlbedoTextures) {
						prefix = "_Tex";
					} else if (features.HasSubMaterialMetalTextures) {
						prefix = "_MetalTex";
					} else if (features.HasSubMaterialColors) {
						prefix = "_Color";
					}

					if (prefix != null) {
						int count = 0;
						for (; count < 16; count++) {
							if (!mat.HasProperty(prefix + count)) {
								break;
							}
						}
						features.SubMaterialCount = count;
					} else {
						features.SubMaterialCount = 0;
					}
				}

				return features;
			}


		#endregion

		/// <summary>
		/// Clean material copies per submesh GUID, made before decals or variations change the live
		/// materials. RestoreMaterials puts them back, and decal clearing restores textures from
		/// them.
		/// </summary>
		protected SerializableDictionarySMat _lastCleanMaterials = new SerializableDictionarySMat();

		bool _boundsIsDirty = false;
		bool _decalsIsDirty = false;
		/// <summary>
		/// Reusable vertex lists per renderer instance id, so repeated bounds calls avoid new
		/// allocations.
		/// </summary>
		Dictionary<int, List<Vector3>> _smrVertices = new Dictionary<int, List<Vector3>>();

		/// <summary>
		/// Set from the pool release callback in OnDestroy; SyncDecals returns null once it is
		/// true.
		/// </summary>
		protected bool _isBeingDestroyed = false;


		/// <summary>
		/// Bones referenced through ReferenceBoneItem, each released once in OnDestroy.
		/// </summary>
		protected List<BoneItem> _bones = new List<BoneItem>();


		/// <summary>
		/// Per-submesh index arrays saved by SnapshotTriangles; null means there is no snapshot.
		/// </summary>
		protected List<int[]> _originalTriangles = null;


		/// <summary>
		/// Only the first call captures. Later calls return false until DestroySnapshotTriangles
		/// clears the snapshot, so the saved state is the earliest one.
		/// </summary>
		public bool SnapshotTriangles () {
			if (_originalTriangles == null) {
				var m = GetMeshComponent();
				_originalTriangles = new List<int[]>();
				for (int i = 0; i < m.subMeshCount; i++) {
					_originalTriangles.Add(m.GetTriangles(i));
				}
				Debug.Log("Set new tris: " + m.subMeshCount);
				return true;
			}
			else {
				return false;
			}
		}

		/// <summary>
		/// Writes each saved index array back to its submesh, or returns false when there is no
		/// snapshot.
		/// </summary>
		public bool RestoreTriangles () {
			if (_originalTriangles == null) {
				return false;
			} else {
				var m = GetMeshComponent();
				for (int i = 0; i < _originalTriangles.Count; i++) {
					m.SetTriangles(_originalTriangles[i], i);
				}
				Debug.Log("Restored");
				return true;
			}
		}

		public bool HasSnapshotTriangles () {
			return _originalTriangles != null;
		}
		public void DestroySnapshotTriangles () {
			_originalTriangles = null;
		}

		/// <summary>
		/// Does nothing once the map has records, so a map restored from data keeps its GUIDs.
		/// Otherwise each submesh of the shared mesh gets a fresh GUID, a default name and its own
		/// index as slot; three submeshes give slots 0, 1 and 2.
		/// </summary>
		internal void DiscoverSubmeshes () {
			if (SubmeshMap.Count > 0) return;

			Mesh mesh;
			if (SMR != null) {
				mesh = SMR.sharedMesh;
			} else if (MF != null) {
				mesh = MF.sharedMesh;
			} else {
				return;
			}

			for (int i = 0; i < mesh.subMeshCount; i++)
				SubmeshMap.Add(Utils.BradazaUtils.GenerateGuid(), "Submesh default: " + i, i);
		}

		internal void DebugSubmeshMap () {
			foreach (var record in SubmeshMap) {
				Debug.Log("Record: " + record.GUID + " | " + record.Name + " | " + record.Slot);
			}
		}

		/// <summary>
		/// Reads the owning rig from a bone's BoneItem: the second bone when there are several,
		/// otherwise the first. RigGuid is unchanged when that bone has no BoneItem or no
		/// parentRig, and a renderer with no bones ends in the logged exception.
		/// </summary>
		internal void DiscoverRig () {
			if (SMR == null) return;

			int idx = 0;
			if (SMR.bones.Length > 1) idx = 1;

			try {
				var foundBone = SMR.bones[idx].gameObject;
				var foundBoneItem = foundBone.GetComponent<BoneItem>();

				if ((foundBoneItem != null) && (!string.IsNullOrEmpty(foundBoneItem.parentRig))) RigGuid = foundBoneItem.parentRig;
			} catch (System.Exception e) {
				Debug.LogError("Unable to find a bone in DiscoverRig for SMR: " + SMR.name + " SMR bones: " + SMR.bones.Length + " idx: " + idx);
				Debug.LogException(e);
			}
		}

		public Mesh GetMeshComponent () {
			if (SMR != null)
				return SMR.sharedMesh;
			else if (MF != null)
				return MF.sharedMesh;
			else
				return null;
		}

		/// <summary>
		/// Static meshes read their materials from the MeshRenderer on the filter's GameObject.
		/// </summary>
		public Material[] GetMaterials () {
			if (SMR != null)
				return SMR.sharedMaterials;
			else if (MF != null)
				return MF.gameObject.GetComponent<MeshRenderer>().sharedMaterials;
			else
				return null;
		}

		/// <summary>
		/// Throws for an index outside the renderer's material array.
		/// </summary>
		public Material GetMaterialAt (int _index) {
			if (SMR != null)
				return SMR.sharedMaterials[_index];
			else if (MF != null)
				return MF.gameObject.GetComponent<MeshRenderer>().sharedMaterials[_index];
			else
				return null;
		}

		/// <summary>
		/// Updates only a GUID already in the map, and may move its record to a different slot.
		/// </summary>
		internal void SetSubmeshName ( string _guid, string _name, int _index ) {
			if (SubmeshMap.HasGUID(_guid)) {
				SubmeshMapRecord record = SubmeshMap.FromGUID(_guid);
				if (record != default(SubmeshMapRecord)) {
					record.GUID = _guid;
					record.Name = _name;
					record.Slot = _index;
					SubmeshMap.Upsert(record);
				}
			}
		}

		/// <summary>
		/// Maps each bone's BoneItem GUID to its index in the renderer's bone array. Bones without
		/// a BoneItem share the empty key, and a repeated key keeps its first index because the
		/// failed Add is ignored. Returns null for static meshes.
		/// </summary>
		internal Dictionary<string, int> GetBoneIndexDictionary () {
			if( SMR == null )
				return null;
			else
			{
				Dictionary<string, int> boneIdxDicitonary = new Dictionary<string, int>();
				var bones = SMR.bones;
				for( int i = 0; i < bones.Length; i++ )
				{
					BoneItem bone = bones[i].gameObject.GetComponent<BoneItem>();
					string boneGuid = "";
					if( bone == null )
						boneGuid = "";
					else
						boneGuid = bone.BradazaGuid;

					try {
						boneIdxDicitonary.Add( boneGuid, i );
					}
					catch {

					}
				}
				return boneIdxDicitonary;
			}
		}

		/// <summary>
		/// Rebinds the skinned mesh to another instance of its rig by bone GUID, keeping each
		/// bone's array position. Bones the new rig does not know stay null. Throws if the rig's
		/// GUID differs from RigGuid.
		/// </summary>
		internal void MapMeshToNewRig ( RigItem _ri ) {
			if (_ri.BradazaGuid != RigGuid)
				throw new System.Exception( BradazaName + "'s rig guid (" + RigGuid + ") does not match with that of the rig specified (" + _ri.BradazaGuid + ")" );

			var boneIdxDict = GetBoneIndexDictionary();

			Transform[] newBones = new Transform[SMR.bones.Length];

			foreach( var boneGuid in boneIdxDict.Keys )
			{
				BoneItem newBoneItem = _ri.GetBoneItemByGuid( boneGuid );
				if( newBoneItem != null )
				{
					newBones[ boneIdxDict[boneGuid] ] = newBoneItem.transform;
				}
			}

			SMR.bones = newBones;
			SMR.rootBone = _ri.RootBoneGO.transform;

			AssignRigItem( _ri );
		}

		#region Instance Methods
		public void AssignRigItem( RigItem rigItem )
		{
			_rigItem = rigItem;
		}

		public bool HasMorph (string morphableGUID) {
			int idx = GetMorphBlendshapeIdx(morphableGUID);
			return (idx >= 0);
		}

		/// <summary>
		/// The morphable GUID is used as the blendshape name; -1 means not found, not skinned, or
		/// no mesh.
		/// </summary>
		public int GetMorphBlendshapeIdx (string morphableGUID) {
			if (SMR == null) {
				return -1;

			} else {
				if (SMR.sharedMesh == null) {
					Debug.LogWarning("Asking if has morph but smr has no mesh");
					return -1;
				}
				int idx = SMR.sharedMesh.GetBlendShapeIndex(morphableGUID);
				return idx;
			}
		}

		/// <summary>
		/// Outside play mode bounds are recalculated at once; in play mode Update does it on the
		/// next frame.
		/// </summary>
		public void MarkBoundsDirty()
		{
			_boundsIsDirty = true;

			if (!Application.isPlaying)
			{
				RecalculateBounds();
			}
		}

		public void MarkDecalsDirty () 
		{
			_decalsIsDirty = true;
		}

		/// <summary>
		/// Each frame, recalculates bounds and resyncs decals when their flags are set;
		/// RecalculateBounds and SyncDecals each clear their own flag.
		/// </summary>
		void Update()
		{
			if (_boundsIsDirty)
			{
				RecalculateBounds();
			}
			if (_decalsIsDirty)
			{
				SyncDecals();
			}
		}

		//===========================================================================
		/// <summary>
		/// This will recalculate bounds for this MeshItem's SkinnedMeshRenderer on the next frame, where it will also mark _boundsIsDirty = false
		/// </summary>
		//===========================================================================

		public void RecalculateBoundsNextFrame(bool approximate = false, int parentJobId = -1)
		{
			// Queued as a main-thread coroutine job that completes only after the end-of-frame
			// recalculation.
			var job = new Job();
			job.parentId = parentJobId;
			job.mainThread = true;

			job.functionAlt = _ =>
			{
				return RecalculateBoundsNextFrameCo(_);
			};

			MainQueue.Instance.Push(job);

		}

		//===========================================================================
		/// <summary>
		/// <para>This is run by the job queued in RecalculateBoundsNextFrame().
		/// This is a CoRoutine...  
		/// </para>
		/// </summary>
		//===========================================================================
		IEnumerator RecalculateBoundsNextFrameCo(Job job)
		{

			// Runs after the current frame has rendered, then recalculates from sampled vertices.
			yield return new WaitForEndOfFrame();

			RecalculateBounds(approximate: true);
			job.CompleteWithSuccess();
		}




		//===========================================================================
		/// <summary>
		/// <para>Recalculates bounds based on the baked vertex positions and assigns them to the SkinnedMeshRenderer's shared mesh and local bounds.</para>
		/// <para>This is called in Update() when _boundsIsDirty is true, and by MarkBoundsDirty() outside of play mode.</para>
		/// </summary>
		//===========================================================================
		public void RecalculateBounds(bool approximate = false)
		{
			// Only skinned meshes are handled; static meshes return unchanged.
			if (SMR == null)
			{
				return;
			}

			SkinnedMeshRenderer smr = SMR;

			var bounds = GetCurrentBounds(smr, approximate: approximate, zeroBlendshapes: false, fast: true);

			// The same bounds go to both the shared mesh and the renderer's local bounds.
			smr.sharedMesh.bounds = bounds;
			smr.localBounds = bounds;
			smr.sharedMesh = smr.sharedMesh; // force untiy reload

			_boundsIsDirty = false;
		}

		//===========================================================================
		/// <summary>
		/// <para>Gets the current bounds of the SkinnedMeshRenderer based on its vertex positions.</para>
		/// </summary>
		//===========================================================================
		public Bounds GetCurrentBounds(SkinnedMeshRenderer smr, bool approximate = false, bool zeroBlendshapes = false, bool fast = true)
		{
			Vector3 rootDelta = Vector3.zero;

			// WARNING, if bounds are really far off on a MeshItem... it may be because they
			// don't have an animator on the root.... We're trying to apply Root Delta...
			// this should work if you have the correct parent ancestor set to contain some kind of RigItem.
			var animator = gameObject.GetComponentInParent<Animator>();
			if (animator != null && (Vector3.zero - animator.rootPosition).magnitude > .001f)
			{
				rootDelta = animator.rootPosition;
			}
			else
			{
				// WARNING, if bounds are really far off on a MeshItem... it may be because they
				// don't have an animator on the root.... We're trying to apply transform position...
				// that may not work all the time.	
				var avatarItem = gameObject.GetComponentInParent<AvatarItem>();
				if (avatarItem != null)
				{
					rootDelta = avatarItem.transform.localPosition;
				}
				else
				{
					rootDelta = transform.localPosition;
				}
			}

			var mesh = new Mesh();
			mesh.name = "BoundsMesh";
			float[] weights = null;
			// zeroBlendshapes bakes the rest shape: weights are saved, zeroed for the bake, and
			// restored right after.
			if (zeroBlendshapes)
			{
				weights = new float[smr.sharedMesh.blendShapeCount];
				for (int i = 0; i < weights.Length; i++)
				{
					weights[i] = smr.GetBlendShapeWeight(i);
					smr.SetBlendShapeWeight(i, 0);
				}
			}

			smr.BakeMesh(mesh);
			mesh.RecalculateBounds();

			if (zeroBlendshapes)
			{
				for (int i = 0; i < weights.Length; i++)
				{
					smr.SetBlendShapeWeight(i, weights[i]);
				}
			}

			Transform t = smr.transform;


			float minX = float.PositiveInfinity;
			float minY = float.PositiveInfinity;
			float minZ = float.PositiveInfinity;
			float maxX = float.NegativeInfinity;
			float maxY = float.NegativeInfinity;
			float maxZ = float.NegativeInfinity;

			List<Vector3> verts = null;
			int id = smr.GetInstanceID();
			// The vertex list is cached per renderer, and GetVertices refills it in place.
			if (!_smrVertices.TryGetValue(id, out verts))
			{
				verts = new List<Vector3>(mesh.vertexCount);
				_smrVertices[id] = verts;
			}
			mesh.GetVertices(verts);
			int vertCount = verts.Count;

			// With every scale component positive, each world-space vertex is divided by the
			// transform's lossy scale; for example, scale 2 maps x = 4 to 2. Unit scale skips the
			// step.
			Vector3 lossyInv = t.lossyScale;
			if (lossyInv.x > 0 && lossyInv.y > 0 && lossyInv.z > 0)
			{
				lossyInv.x = 1.0f / lossyInv.x;
				lossyInv.y = 1.0f / lossyInv.y;
				lossyInv.z = 1.0f / lossyInv.z;
			}

			bool mustScale = !Mathf.Approximately((lossyInv - Vector3.one).magnitude, 0);

			// Approximate mode keeps every intplFreq-th vertex: 1000 vertices give a step of 50
			// and 20 samples, while fewer than 40 give a step of 1 and use all of them.
			int intplFreq = Mathf.Max(1, vertCount / 20); // sampling step (if it's 1 every vert is used... if it's 2 every other vert is used)
			for (int i = 0; i < vertCount; i++)
			{
				if (approximate)
				{
					if ((i % intplFreq) != 0)
					{
						continue;
					}
				}

				Vector3 v = verts[i];

				v = t.TransformPoint(v);

				if (mustScale)
				{
					v.Scale(lossyInv);
				}
				if (v.x < minX) minX = v.x;
				if (v.y < minY) minY = v.y;
				if (v.z < minZ) minZ = v.z;
				if (v.x > maxX) maxX = v.x;
				if (v.y > maxY) maxY = v.y;
				if (v.z > maxZ) maxZ = v.z;
			}

			// With no vertices the extremes stay infinite, so center and size are not finite.
			Vector3 center = new Vector3((minX + maxX) / 2, (minY + maxY) / 2, (minZ + maxZ) / 2);
			Vector3 size = new Vector3(maxX - minX, maxY - minY, maxZ - minZ);


			// Account for root bone posiiton and rotation to get local bounds of the mesh.
			if (smr.rootBone != null)
			{
				center = smr.rootBone.InverseTransformPoint(center);
				// Only the size is rotated into root-bone space; its components are then made
				// positive.
				size = Quaternion.Inverse(smr.rootBone.rotation) * size;
				size = new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z));
			}


			// The temporary baked mesh is destroyed, immediately when outside play mode.
			if (Application.isPlaying)
			{
				UnityEngine.Object.Destroy(mesh);
			}
			else
			{
				UnityEngine.Object.DestroyImmediate(mesh);
			}

			Bounds retval = new Bounds(center, size);
			return retval;
		}



		#endregion

		#region Restore and CopyBack materials

		/// <summary>
		/// Puts each submesh's clean copy back into its slot; submeshes without a copy keep their
		/// current material. Skinned meshes only.
		/// </summary>
		public void RestoreMaterials () {

			var mats = SMR.sharedMaterials;
			foreach ( var record in SubmeshMap ) {
				Material dest = null;
				if (_lastCleanMaterials.TryGetValue( record.GUID, out dest)) {
					mats[record.Slot] = dest;
				}
			}
			SMR.sharedMaterials = mats;
		}
		/// <summary>
		/// Records a clean copy per submesh when none exists. refresh destroys existing copies
		/// first, so the current materials become the new clean state.
		/// </summary>
		public void StoreMaterials ( bool refresh = false) {
			
			foreach ( var record in SubmeshMap ) {
				var slot = record.Slot;
				var guid = record.GUID;
				var mat = GetMaterialAt( slot );


				if ( refresh ) {
					if (_lastCleanMaterials.ContainsKey( guid )) {
						Destroy( _lastCleanMaterials[guid] );
						_lastCleanMaterials.RemoveKey( guid );
					}
				}

				if (!_lastCleanMaterials.ContainsKey( guid )) {
					_lastCleanMaterials[guid] = new Material( mat );
				}
			}
			
		}


		/// <summary>
		/// Applies the first MaterialVariationItem holding a material for each submesh GUID. Normal
		/// blending clones the current material and overlays the variation's textures, colours,
		/// tags and keywords, while Replace swaps in the variation material. Other functions, and
		/// submeshes without a variation, change nothing.
		/// </summary>
		public void SyncMaterialVariations () 
		{
			var variations = GetComponents<MaterialVariationItem>().ToList();
			var submeshMats = SMR.sharedMaterials;

			foreach (var record in SubmeshMap) {
				var slot = record.Slot;
				var guid = record.GUID;
				var mat = GetMaterialAt(slot);

				_featuresMap[guid] = DetermineFeaturesOfMaterial(mat);

				if (!_lastCleanMaterials.ContainsKey(guid)) {
					_lastCleanMaterials[guid] = new Material(mat);
				}
			}

			foreach (var record in SubmeshMap) {
				var features = _featuresMap[record.GUID];
				
				Material additionalMat = null;
				Material baseMat = submeshMats[record.Slot];

				PrimitiveMaterialTarget primMaterialTarget = null;
				MaterialVariationItem variationItem = null;

				foreach (var var in variations) {
					if (var.MaterialVariationMaterials.TryGetValue(record.GUID, out additionalMat)) {
						var materialTargetMap = var.MaterialVariationTargetMap[record.GUID];
						primMaterialTarget = var.MaterialVariationData.primitiveMaterialVariation.MaterialTargets[materialTargetMap];
						variationItem = var;
						break;
					}
				}

				Debug.Log("Submesh: " + record.GUID + " => " + ((additionalMat == null ? " null " : additionalMat.name)) + " variation: " + (variationItem != null));

				if (additionalMat == null) {
					continue;
				}

				switch (primMaterialTarget.MaterialBlendingFunction) {
					case BlendingFunction.Normal:
						baseMat = new Material(this.GetMaterialAt(record.Slot));
						
						var textureProps = primMaterialTarget.Material.PropertyTextures;
						foreach ( var texPair in textureProps) {
							var texture = texPair.Value;
							// A texture is copied only for properties the variation declares with
							// a texture id, and only when the variation material actually holds a
							// texture.
							if (texture != null && !string.IsNullOrEmpty(texture.TextureId)) {
								if (baseMat.HasProperty(texPair.Key)) {
									if (additionalMat.GetTexture(texPair.Key) != null) {
										Debug.Log("Using texture: " + texPair.Key);
										baseMat.SetTexture(texPair.Key, additionalMat.GetTexture(texPair.Key));
									}
								}
							}
						}
						foreach (var colorPair in primMaterialTarget.Material.PropertyColors) {
							var color = colorPair.Value;
							if (color != null) {
								if (baseMat.HasProperty(colorPair.Key)) {
									var pC = additionalMat.GetColor(colorPair.Key);
									// A colour with all four channels at zero counts as unset and
									// is not copied.
									if (pC.a > 0 || pC.r > 0 || pC.g > 0 || pC.b > 0) {
										Debug.Log("Using color: " + colorPair.Key);
										baseMat.SetColor(colorPair.Key, additionalMat.GetColor(colorPair.Key));
									}
								}
							}
						}
						foreach (KeyValuePair<string, string> tag in primMaterialTarget.Material.UnityTags) {
							baseMat.SetOverrideTag(tag.Key, tag.Value);
						}
						foreach (string keyword in primMaterialTarget.Material.UnityKeywords) {
							baseMat.EnableKeyword(keyword);
						}
						submeshMats[record.Slot] = baseMat;
						break;
					case BlendingFunction.Replace:
						submeshMats[record.Slot] = additionalMat;
						break;
					default:
						break;
				}
			}
			SMR.sharedMaterials = submeshMats;
		}

		#endregion

		/// <summary>
		/// The pool entry is keyed by rigTargetGUID when set, otherwise by this item's GUID. The
		/// release callback destroys generated textures in the procedural properties, then the
		/// shared mesh, and removes the pool reference. Bone references are released straight away,
		/// whether or not the pool is ready.
		/// </summary>
		void OnDestroy() {

			if (PoolMesh.Ready)
			{
				string relseaseKey = BradazaGuid;

				if (!string.IsNullOrEmpty(rigTargetGUID))
				{
					relseaseKey = rigTargetGUID;
				}

				PoolMesh.Instance.Release(relseaseKey, item =>
				{
					_isBeingDestroyed = true;
					var mats = SMR.sharedMaterials;
					if (mats != null)
					{
						for (int j = 0; j < mats.Length; j++)
						{
							Material m = mats[j];
							if (m == null)
							{
								continue;
							}
							for (int i = 0; i < _proceduralTextureProperties.Count; i++)
							{
								string prop = _proceduralTextureProperties[i];
								if (m.HasProperty(prop))
								{
									var tex = m.GetTexture(prop);
									if (tex != null)
									{
										if (Application.isPlaying)
										{
											GameObject.Destroy(tex);
										}
										else
										{
											GameObject.DestroyImmediate(tex);
										}
									}
									m.SetTexture(prop, null);
								}
							}

						}
					}

					if (SMR.sharedMesh != null)
					{
						if (Application.isPlaying)
						{
							UnityEngine.GameObject.Destroy(SMR.sharedMesh);
						}
						else
						{
							UnityEngine.GameObject.DestroyImmediate(SMR.sharedMesh);
						}
					}

					PoolMesh.Instance.meshItemReference.Remove(relseaseKey);
				});
			}



			ReleaseBoneItemReferences();
			if (_rigItem != null)
			{
				_rigItem.PruneReleasedBones();
			}
		}

		#region IColorInterface methods

		/// <summary>
		/// Returns null for a slot past the material array, an empty material slot, or a shader
		/// with no colour property for the sub-material slot.
		/// </summary>
		public Color? GetColor(int subMaterialSlot, int materialSlot) {
			Material[] matsList = SMR.sharedMaterials;
			if( materialSlot >= matsList.Length )
				return null;

			Material mat = matsList[materialSlot];
			if ( mat == null ) {
				Debug.LogWarning( "Attempting to get the color from an item with no materials.  Did the item fail to load?" );
				return null;
			}

			var colorPropertyName = GetSubMaterialColorProperty( mat, subMaterialSlot);
			if (colorPropertyName == null || !mat.HasProperty(colorPropertyName))
				return null;
			
			var color = mat.GetColor(colorPropertyName);
			return new Color?(color);
		}
		/// <summary>
		/// Writes the colour and enables the sub-materials keyword. If any decal on this object has
		/// a target in mesh tint mode, decals are marked dirty once so SyncDecals copies the new
		/// colour into them.
		/// </summary>
		public bool ApplyColor(Color color, int subMaterialSlot = 0, int materialSlot = 0) {

			var mats = SMR.sharedMaterials;
			if( materialSlot >= mats.Length)
				return false;

			var mat = mats[materialSlot];

			var colorPropertyName = GetSubMaterialColorProperty( mat, subMaterialSlot);
			if (!mat.HasProperty(colorPropertyName))
				return false;
			else {
				mat.SetColor( colorPropertyName, color );
				ToggleSubMaterialsKeyword( mat, true );
				mats[materialSlot] = mat;
				SMR.sharedMaterials = mats;

				var decs = gameObject.GetComponents<DecalItem>();
				bool syncedFirst = false;
				foreach (var dec in decs) {
					if (syncedFirst) {
						break;
					}
					foreach (var mT in dec.materialTargets) {
						if (syncedFirst) {
							break;
						}
						if (mT.materialTintMode == TintMode.Mesh) {
							MarkDecalsDirty();
							syncedFirst = true;
							break;
						}
					}
				}


				return true;
			}
		}


		/// <summary>
		/// Sets the property to Color.clear rather than removing it, and leaves the sub-materials
		/// keyword as it is.
		/// </summary>
		public bool ClearColor(int subMaterialSlot = 0, int materialSlot = 0) {

			var mats = SMR.sharedMaterials;
			if( materialSlot >= mats.Length)
				return false;

			var mat = mats[materialSlot];

			var colorPropertyName = GetSubMaterialColorProperty( mat, subMaterialSlot);
			if (!mat.HasProperty(colorPropertyName))
				return false;
			else {
				mat.SetColor( colorPropertyName, Color.clear );
				mats[materialSlot] = mat;
				SMR.sharedMaterials = mats;
				return true;
			}
		}

		/// <summary>
		/// The first registration for a shader wins; later maps for the same name are ignored.
		/// </summary>
		public static void AddToShaderSubMaterialSlotMap ( string shaderName, Dictionary<int, string> shaderSubMaterialSlotMap ) {
			if( !MeshItem.shaderSubMaterialSlotMap.ContainsKey( shaderName ))
				MeshItem.shaderSubMaterialSlotMap.Add( shaderName, shaderSubMaterialSlotMap );
		}

		/// <summary>
		/// Reverse lookup of the slot for a property name; for example, _ColorSecondary on
		/// Bradaza/Eyes gives 1. Null when the shader is unmapped or the property is not listed,
		/// and the _Color{n} fallback is not applied here.
		/// </summary>
		public static int? GetSubMaterialColorIntFromProperty ( Material material, string property ) {
			var shaderName = material.shader.name;
			int? returnVal = null;

			Dictionary<int, string> matVariables = null;

			if (shaderSubMaterialSlotMap.TryGetValue(shaderName, out matVariables)) {
				foreach (var pair in matVariables) {
					if (pair.Value == property) {
						returnVal = pair.Key;
						break;
					}
				}
			}
			
			return returnVal;
		}

		/// <summary>
		/// <para>Get a <see cref="Dictionary"/> containing the color property names for all submaterial color fields for the given <see cref="Material"/>'s shader. Dictionary structure as follows: [ result_dict.Key -> color_property_index : result_dict.Value -> color_property_name ].</para>
		/// <para>AKA Get the submaterial color fields, ie _Color0, _Color1, _Color2, etc. for all the colors valid on the given material's shader.</para>
		/// </summary>
		/// <param name="shader"></param>
		/// <returns></returns>
		public static Dictionary<int, string> GetSubMaterialColorProperties ( string shader ) {
			var shaderName = shader;
			Dictionary<int, string> matVariables = null;

			if( shaderSubMaterialSlotMap.TryGetValue( shaderName, out matVariables ) )
			{
				return matVariables;
			}

			return null;
		}


		/// <summary>
		/// <para>Get a <see cref="Dictionary"/> containing the color property names for all submaterial color fields for the given <see cref="Material"/>. Dictionary structure as follows: [ result_dict.Key -> color_property_index : result_dict.Value -> color_property_name ].</para>
		/// <para>AKA Get the submaterial color fields, ie _Color0, _Color1, _Color2, etc. for all the colors valid on the given material.</para>
		/// </summary>
		/// <param name="mat"></param>
		/// <returns></returns>
		public static Dictionary<int, string> GetSubMaterialColorProperties ( Material mat ) {
			return GetSubMaterialColorProperties( mat.shader.name );
		}

		/// <summary>
		/// <para>Get the color field name for the submaterial color property, ie (for the Bradaza/Skin shader) Color0 = "_Color0", Color1 = "_Color1"</para>
		/// </summary>
		/// <param name="shader"></param>
		/// <param name="subMaterialSlot"></param>
		public static string GetSubMaterialColorProperty ( string shader, int subMaterialSlot ) {
			// Null when the shader or slot is not in the map; for example, Bradaza/Hair/Arcade
			// slot 3 gives _Highlight1_Tint and slot 5 gives null.
			var shaderName = shader;
			string returnVal = null;

			Dictionary<int, string> shaderSubMaterialColorMap = null;
			if( shaderSubMaterialSlotMap.TryGetValue( shaderName, out shaderSubMaterialColorMap ) )
			{
				if( shaderSubMaterialColorMap.TryGetValue( subMaterialSlot, out returnVal ) )
				{
				}
			}

			return returnVal;
		}

		/// <summary>
		/// <para>Get the color field name for the submaterial color property, ie (for the Bradaza/Skin shader) Color0 = "_Color0", Color1 = "_Color1"</para>
		/// <para>Returns color field as passded in the function call OR if there was no match in the shaderSubMaterialSlotMap, then it assumes a "_Color{int}" name value.</para>
		/// </summary>
		/// <param name="material"></param>
		/// <param name="subMaterialSlot"></param>
		/// <returns></returns>
		public static string GetSubMaterialColorProperty ( Material material, int subMaterialSlot ) {
			// For example, a shader missing from the map that has _Color2 gives _Color2 for slot
			// 2, and null for a slot it lacks.
			string returnVal = GetSubMaterialColorProperty( material.shader.name, subMaterialSlot );

			if( returnVal == null )
			{
				var altName = "_Color" + subMaterialSlot;
				if( material.HasProperty( altName ) )
				{
					returnVal = altName;
				}
			}

			return returnVal;
		}

		/// <summary>
		/// Null when no property name resolves or the material lacks it.
		/// </summary>
		public static Color? GetSubMaterialColor ( Material material, int subMaterialSlot ) {
			Color? result = null;

			var colorName = GetSubMaterialColorProperty( material, subMaterialSlot );
			if (material.HasProperty( colorName ) ) {
				result = material.GetColor( colorName );
			}

			return result;
		}

		/// <summary>
		/// A mesh keeps its colours in its materials, so nothing is copied. Returns whether the
		/// materials hold a colour for the slots: a negative slot means every sub-material slot
		/// 0 to 15, or every material.
		/// </summary>
		public bool CopyMaterialIntoColorData(int subMaterialSlot = -1, int materialSlot = -1) {
			// Falls back to the MeshRenderer, then to no materials. A slot past the array makes
			// endMat smaller than startMat; slot 5 with three materials runs from 5 to 2, so
			// nothing is checked and the result is false.
			Material[] mats = SMR != null ? SMR.sharedMaterials : (MR != null ? MR.sharedMaterials : new Material[0]);
			int startMat = materialSlot < 0 ? 0 : materialSlot;
			int endMat = materialSlot < 0 ? mats.Length - 1 : Mathf.Min(materialSlot, mats.Length - 1);
			int start = subMaterialSlot < 0 ? 0 : subMaterialSlot;
			int end = subMaterialSlot < 0 ? 15 : subMaterialSlot;
			for (int m = startMat; m <= endMat; m++) {
				if (mats[m] == null)
					continue;
				for (int i = start; i <= end; i++) {
					if (GetSubMaterialColor(mats[m], i) != null)
						return true;
				}
			}
			return false;
		}

		#endregion

		#region Additional Functions for Applying Material CustomizationData

		/// <summary>
		/// Property names are the prefix plus the sub-material slot, so slot 1 gives _Emission1.
		/// materialSlot must lie inside the material array, since it is not range-checked here.
		/// </summary>
		public bool ApplyEmission (Color color, int subMaterialSlot = 0, int materialSlot = 0) {

			var mats = SMR.sharedMaterials;
			var mat = mats[materialSlot];

			var emissionPropertyName = "_Emission" + subMaterialSlot;
			if (!mat.HasProperty(emissionPropertyName))
				return false;
			else {
				mat.SetColor(emissionPropertyName, color);
				ToggleSubMaterialsKeyword( mat, true );
				mats[materialSlot] = mat;
				SMR.sharedMaterials = mats;
				return true;
			}
		}

		/// <summary>
		/// Clearing writes Color.clear in place on the shared material, without reassigning the
		/// array or touching the keyword.
		/// </summary>
		public bool ClearEmission (int subMaterialSlot = 0, int materialSlot = 0) {

			var mats = SMR.sharedMaterials;
			var mat = mats[materialSlot];


			var emissionPropertyName = "_Emission" + subMaterialSlot;
			if (!mat.HasProperty(emissionPropertyName))
				return false;
			else {
				mat.SetColor(emissionPropertyName, Color.clear);
				return true;
			}
		}

		public bool ApplyMetal (float metalness, int subMaterialSlot = 0, int materialSlot = 0) {

			var mats = SMR.sharedMaterials;
			var mat = mats[materialSlot];


			var metalPropertyName = "_Metal" + subMaterialSlot;
			if (!mat.HasProperty(metalPropertyName))
				return false;
			else {
				mat.SetFloat(metalPropertyName, metalness);
				ToggleSubMaterialsKeyword( mat, true );
				mats[materialSlot] = mat;
				SMR.sharedMaterials = mats;
				return true;
			}

		}

		/// <summary>
		/// Metal and gloss are cleared by writing -1 rather than zero.
		/// </summary>
		public bool ClearMetal (int subMaterialSlot = 0, int materialSlot = 0) { 

			var mats = SMR.sharedMaterials;
			var mat = mats[materialSlot];

			var metalPropertyName = "_Metal" + subMaterialSlot;
			if (!mat.HasProperty(metalPropertyName))
				return false;
			else {
				mat.SetFloat(metalPropertyName, -1);
				return true;
			}
		}

		public bool ApplyGloss (float glossiness, int subMaterialSlot = 0, int materialSlot = 0) { 

			var mats = SMR.sharedMaterials;
			var mat = mats[materialSlot];

			var glossPropertyName = "_Gloss" + subMaterialSlot;
			if (!mat.HasProperty(glossPropertyName))
				return false;
			else {
				mat.SetFloat(glossPropertyName, glossiness);
				ToggleSubMaterialsKeyword( mat, true );

				mats[materialSlot] = mat;
				SMR.sharedMaterials = mats;
				return true;
			}
		}

		public bool ClearGloss (int subMaterialSlot = 0, int materialSlot = 0) { 

			var mats = SMR.sharedMaterials;
			var mat = mats[materialSlot];

			var glossPropertyName = "_Gloss" + subMaterialSlot;
			if (!mat.HasProperty(glossPropertyName))
				return false;
			else {
				mat.SetFloat(glossPropertyName, -1);
				return true;
			}
		}


		/// <summary>
		/// Every apply method in this class enables BRADAZA_SUB_MATERIALS_ON, and nothing in this
		/// class disables it.
		/// </summary>
		internal static void ToggleSubMaterialsKeyword ( Material mat, bool enable ) {
			if( enable )
			{
				mat.EnableKeyword( "BRADAZA_SUB_MATERIALS_ON" );
			}
			else
			{
				mat.DisableKeyword( "BRADAZA_SUB_MATERIALS_ON" );
			}
		}

		/// <summary>
		/// Resolves the submesh GUID to its slot and writes the record's colours, emissions, metals
		/// and glosses into that slot's shared material through the generic Renderer, so static
		/// meshes work too. Each property written enables the sub-materials keyword, and absent
		/// properties are skipped.
		/// </summary>
		internal void ApplyMaterialModifier ( PrimitiveMaterialModifierRecord mod ) {
			var slot = SubmeshMap.FromGUID(mod.SubmeshId).Slot;
			var sMatRenderer = this.GetComponent<Renderer>();
			var sMats = sMatRenderer.sharedMaterials;
			Material sMat = sMats[slot];

			foreach ( var colorData in mod.Colors ) {
				var color = colorData.Value;
				
				var propertyColor = color.ToColor();

				var colorPropertyName = GetSubMaterialColorProperty( sMat, (int) colorData.Key );

				// fallback to the Primitive assumption
				if( string.IsNullOrEmpty( colorPropertyName )  || !sMat.HasProperty( colorPropertyName ) )
				{
					colorPropertyName = "_Color" + colorData.Key;
				}
				
				if( sMat.HasProperty( colorPropertyName ) )
				{
					sMat.SetColor( colorPropertyName, propertyColor );
					sMat.EnableKeyword( "BRADAZA_SUB_MATERIALS_ON" );
				}
			}

			foreach ( var emissionData in mod.Emissions ) {
				var emission = emissionData.Value;
				
				var propertyEmission = emission.ToColor();
				var emissionPropertyName = "_Emission" + emissionData.Key;
				
				if( sMat.HasProperty( emissionPropertyName ) )
				{
					sMat.SetColor( emissionPropertyName, propertyEmission );
					sMat.EnableKeyword( "BRADAZA_SUB_MATERIALS_ON" );
				}
			}

			foreach ( var metalData in mod.Metals ) {
				var metal = metalData.Value;

				var metalPropertyName = "_Metal" + metalData.Key;

				if( sMat.HasProperty( metalPropertyName ) )
				{
					sMat.SetFloat( metalPropertyName, metal );
					sMat.EnableKeyword( "BRADAZA_SUB_MATERIALS_ON" );
				}
			}

			foreach ( var glossData in mod.Glosses ) {
				var gloss = glossData.Value;
				
				var glossPropertyName = "_Gloss" + glossData.Key;
				
				if( sMat.HasProperty( glossPropertyName ) )
				{
					sMat.SetFloat( glossPropertyName, gloss );
					sMat.EnableKeyword( "BRADAZA_SUB_MATERIALS_ON" );
				}
			}

			sMats[slot] = sMat;
			sMatRenderer.sharedMaterials = sMats;
		}
		#endregion



		/// <summary>
		/// <para>Get the color palette options for this MeshItem submesh during runtime.</para>
		/// </summary>
		/// <param name="subMaterialSlot"></param>
		/// <returns></returns>
		public List< List<Color> > GetColorPaletteOptions (int subMaterialSlot) {
			// Indexes ColorPalettes directly, so the slot must already have been filled by
			// InsertColorPaletteOptionData.
			List< List<Color> > colorOptions = new List<List<Color>>();
			
			foreach ( var colorOption in ColorPalettes[subMaterialSlot].ColorPaletteOptions ) {
				colorOptions.Add( colorOption.ColorOption );
			}

			return colorOptions;
		}

		/// <summary>
		/// <para>Returns the number of color regions for the specified material.</para>
		/// </summary>
		/// <param name="subMaterialSlot">Color region/option for the material.</param>
		/// <returns></returns>
		public int GetColorOptionCount ( int subMaterialSlot ) {
			return ColorPalettes[subMaterialSlot].ColorRegionCount;
		}

		/// <summary>
		/// Only sets the capacity; InsertColorPaletteOptionData grows the list to each slot it fills.
		/// </summary>
		internal void InitializeColorPaletteOptions(int totalSubmeshCount) {
			ColorPalettes = new List<ColorPaletteDataContainer>(totalSubmeshCount);
		}

		/// <summary>
		/// A null container is ignored. Otherwise the list is padded with nulls up to the slot, so
		/// an empty list and slot 2 give null, null, data.
		/// </summary>
		internal void InsertColorPaletteOptionData(int subMeshSlot, Material material, ColorPaletteDataContainer colorPaletteData) {
			if(colorPaletteData != null) {
				while (ColorPalettes.Count <= subMeshSlot)
					ColorPalettes.Add(null);
				ColorPalettes[subMeshSlot] = colorPaletteData;
			}
		}

		/// <summary>
		/// Counts palette entries, null padding included.
		/// </summary>
		public int GetMaterialCount () {
			return ColorPalettes.Count;
		}

		/// <summary>
		/// Each Reference here is matched by one Release in ReleaseBoneItemReferences.
		/// </summary>
		internal void ReferenceBoneItem( BoneItem boneItem ) {
			boneItem.Reference();
			_bones.Add( boneItem );
		}

		internal void ReleaseBoneItemReferences () {
			for( int i = _bones.Count-1; i >= 0; i-- )
			{
				_bones[i].Release();
			}
			_bones.Clear();
		}

		#region make  implicated material variation accessible
		/// <summary>
		/// Keeps only blendshapes whose names match a MorphableItem GUID on the parent avatar. If
		/// none match, or either side is empty, all blendshapes are cleared; if all match, nothing
		/// changes. Otherwise the survivors are rebuilt from their last frame and weighted with the
		/// morph item's value.
		/// </summary>
		internal void CullBlendshapes () {
			int numBlendShared = 0;
			List <string> blendshapNames = GetBlendshapesNameList();
			int sch = blendshapNames.Count;
			Dictionary <string, MorphableItem> morphItems = GetAvatarsMorphableItems();

			if (morphItems.Count != 0 && blendshapNames.Count != 0) {
				for (int i = 0; i < blendshapNames.Count; i++) {
					if (morphItems.ContainsKey(blendshapNames[i]))
						numBlendShared++;
					else {
						// Removing by value and stepping the index back keeps the following name
						// from being skipped.
						blendshapNames.Remove(blendshapNames[i]);
						i--;
					}
				}
			}

			if (blendshapNames.Count == 0 || morphItems.Count == 0) {
				SMR.sharedMesh.ClearBlendShapes();
				return;
			} else if (numBlendShared == sch) {
				return;
			}

			List<BlendShapData> storedBlendshapeData = GetBlendshapData();
			SMR.sharedMesh.ClearBlendShapes();

			foreach (BlendShapData data in storedBlendshapeData) {
				if (blendshapNames.Contains(data.name)) {
					AddBlendShape(data, morphItems[data.name]);
				}
			}
		}

		void AddBlendShape (BlendShapData data, MorphableItem item) {
			SMR.sharedMesh.AddBlendShapeFrame(data.name, data.frameWeight, data.deltaVertices, data.deltaNormals, data.deltaTangents);
			int index = SMR.sharedMesh.GetBlendShapeIndex(data.name);
			SMR.SetBlendShapeWeight(index, item.Value);
		}

		internal struct BlendShapData {
			public string name;
			public float frameWeight;
			public Vector3[] deltaVertices;
			public Vector3[] deltaNormals;
			public Vector3[] deltaTangents;
		}

		/// <summary>
		/// Captures only each shape's last frame with its weight, so multi-frame shapes come back
		/// as a single frame.
		/// </summary>
		internal List<BlendShapData> GetBlendshapData () {
			List<BlendShapData> dataContainer = new List<BlendShapData>();
			for (int i = 0; i < SMR.sharedMesh.blendShapeCount; i++) {

				BlendShapData storageObject;
				storageObject.name = SMR.sharedMesh.GetBlendShapeName(i);
				storageObject.frameWeight = SMR.sharedMesh.GetBlendShapeFrameWeight(i, (SMR.sharedMesh.GetBlendShapeFrameCount(i) - 1));
				storageObject.deltaVertices = new Vector3[SMR.sharedMesh.vertexCount];
				storageObject.deltaNormals = new Vector3[SMR.sharedMesh.vertexCount];
				storageObject.deltaTangents = new Vector3[SMR.sharedMesh.vertexCount];
				SMR.sharedMesh.GetBlendShapeFrameVertices(i, SMR.sharedMesh.GetBlendShapeFrameCount(i) - 1, storageObject.deltaVertices, storageObject.deltaNormals, storageObject.deltaTangents);
				dataContainer.Add(storageObject);
			}
			return dataContainer;
		}

		/// <summary>
		/// Keys are MorphableItem GUIDs, which CullBlendshapes matches against blendshape names.
		/// </summary>
		public Dictionary <string, MorphableItem> GetAvatarsMorphableItems () {
			Dictionary <string, MorphableItem> morphItems = new Dictionary<string, MorphableItem>();
			MorphableItem[] items = new MorphableItem[0];
			AvatarItem parentAvatar = GetComponentInParent<AvatarItem>();
			if (parentAvatar == null) {
				Debug.LogError("Avatar was not found. MeshItem is not a child of an Avatar ");
			}
			items = parentAvatar.GetComponents<MorphableItem>();

			foreach (MorphableItem item in items) {
				morphItems.Add(item.BradazaGuid, item);
			}
			return morphItems;
		}

		List<string> GetBlendshapesNameList () {
			var blendShapeNames = new List<string>(SMR.sharedMesh.blendShapeCount);
			for (int i = 0; i < SMR.sharedMesh.blendShapeCount; i++) {
				blendShapeNames.Add(SMR.sharedMesh.GetBlendShapeName(i));
			}
			return blendShapeNames;
		}
		#endregion

	}
}
