/*
 * Collects the Unity content under a CompoundItem into that item's dictionaries, turns it into
 * WelsaDex primitives and writes them as resource entries to an .mr file. The content covers
 * renderers as MeshItems, root bones as RigItems, materials with their textures, AI mask textures
 * and child CompoundItems. Discover runs the gather steps in a fixed order and then calls Pack;
 * Serialize calls Pack for this hammer and, if asked, for child hammers, then writes the result.
 * The ci field is the shared state: nearly every method reads or writes its Meshes, Rigs,
 * Materials, Textures and SubmeshToMaterialMap, so it must be resolved first. Material conversion
 * stores textures in PoolTex2D, and material serialization reads them back from there, so
 * conversion has to run before that lookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;

using UnityEngine;


using Bradaza.Asset;
using Bradaza.Utils;
using Bradaza.Serialization;
using Bradaza.Utils.ExtensionMethods;
using static Bradaza.Core.UnityWrapper;
using Bradaza.Core;

using WelsaDex.Primitives;


namespace Bradaza.Legacy
{
	/// <summary>
	/// The hammer only works beside a CompoundItem on the same GameObject; FindItem looks at this
	/// object alone, not at parents or children.
	/// </summary>
	[System.Obsolete]
	public class CompoundHammer : MonoBehaviour
	{
		/// <summary>
		/// Target item whose dictionaries are filled and read. Start, Update, Discover and
		/// SerializeMaterialsAndTexturesToPrimitives call FindItem while it is null.
		/// </summary>
		public CompoundItem ci;

		/// <summary>
		/// Copied as is into the schematic's DecalGuids by SerializeItemToPrimitive; nothing in
		/// this class adds to it.
		/// </summary>
		public List<string> DecalGuids = new List<string>();

		/// <summary>
		/// When false, SerializeMeshesToPrimitives sets every mesh's ProjectionOptions to null.
		/// When true, the next three fields are copied into a new PrimitiveProjectionOptions for
		/// each mesh.
		/// </summary>
		public bool ProjectionCustom = false;
		public ProjectionCorrelationType ProjectionCorrelation = ProjectionCorrelationType.ProjectionCorrelationVertex;
		/// <summary>
		/// Both tolerances are passed through unchanged; no range is checked here.
		/// </summary>
		public float ProjectionTolerance = 0.00001f;
		public float ProjectionAdaptiveTolerance = 0.001f;

		/// <summary>
		/// Not saved by Unity, so it is false again after a reload and must be set before each
		/// Discover. When true, eye and part meshes and eye materials are skipped, and
		/// sub-schematics are searched from the parent with ci treated as a FigureItem.
		/// </summary>
		[System.NonSerialized]
		public bool ProcessingFigure = false;

		/// <summary>
		/// Rebuilt from scratch by GatherSubSchematics; only the guids of these items reach the
		/// schematic's SchematicGuids.
		/// </summary>
		public List<CompoundItem> subSchematics = new List<CompoundItem>();

		/// <summary>
		/// These read through ci on every access, so each one throws if ci is null; CleanItem and
		/// InjectColorPaletteData use them.
		/// </summary>
		private ItemDict Meshes { get { return ci.Meshes; } }
		private ItemDict Rigs { get { return ci.Rigs; } }
		private ItemDict Materials { get { return ci.Materials; } }
		private ItemDict MaterialVariations { get { return ci.MaterialVariations; } }
		private ItemDict Textures { get { return ci.Textures; } }

		/// <summary>
		/// Resolves ci when the component starts; Update keeps retrying each frame for as long as
		/// it stays null.
		/// </summary>
		private void Start()
		{
			FindItem();
		}

		private void Update()
		{
			if (ci == null)
				FindItem();
		}

		/// <summary>
		/// Searches only this GameObject, so a CompoundItem on a parent or child is not found.
		/// </summary>
		[ExecuteInEditMode]
		public virtual void FindItem()
		{
			ci = gameObject.GetComponent<CompoundItem>();
			if (ci == null)
				Debug.LogWarning("NO CompoundItem FOUND, THIS HAMMER WON'T WORK");
			Debug.Log("CI is: " + ci.name);
		}

		/// <summary>
		/// Every Renderer found gets a MeshItem on its own GameObject; one is added and initialised
		/// if it is missing. The item is then stored in ci.Meshes under its guid. Any exception
		/// from the figure checks or from Add is logged as a warning, and only that renderer is
		/// left out.
		/// </summary>
		[ExecuteInEditMode]
		public void GatherMeshes(bool findInChildren = true)
		{
			Renderer[] Rs;

			// GetComponentsInChildren includes this object itself and, by default, only active
			// descendants.
			if (findInChildren)
			{
				Rs = gameObject.GetComponentsInChildren<Renderer>();
			}
			else
			{
				Rs = gameObject.GetComponents<Renderer>();
			}

			Debug.Log("GatherMesh: " + gameObject.name + (gameObject.transform.parent != null ? " parent: " + gameObject.transform.parent.name : "") + " => " + Rs.Length);

			// this covers both SMR and MR
			foreach (Renderer r in Rs)
			{

				Debug.Log("R: " + r.name + " => " + (r.transform.parent != null ? r.transform.parent.name : ""));

				MeshItem mi = r.gameObject.GetComponent<MeshItem>() as MeshItem;
				if (mi == null)
				{
					mi = r.gameObject.AddComponent<MeshItem>();
					mi.Init();
				}

				try
				{
					// In figure mode, renderers whose parent holds an EyeItem are left to the eye,
					// and renderers on or directly under a PartItem are left to that part. A
					// renderer with no parent makes the parent lookup throw; the catch below logs
					// it and the renderer is not added.
					if (ProcessingFigure)
					{
						if (mi.transform.parent.GetComponent<EyeItem>() != null)
							// We are processing eye mesh item so continue
							continue;
						else if (mi.GetComponent<PartItem>() != null || mi.transform.parent.GetComponent<PartItem>() != null)
							// We are processing a figure and want to parent components correctly
							continue;
					}

					ci.Meshes.Add(mi.BradazaGuid, mi);
				}
				catch (Exception e)
				{
					Debug.LogWarning("Exception thrown while gather SMRs: " + e.ToString());
				}
			}
		}

		/// <summary>
		/// Builds one PrimitiveMeshContainer per MeshItem, in the order ci.Meshes yields them.
		/// ConvertFromUnityData does the geometry work, with ci passed in as context.
		/// </summary>
		internal List<Primitive> SerializeMeshesToPrimitives()
		{
			List<Primitive> packedPrimitives = new List<Primitive>();
			foreach (MeshItem mi in ci.Meshes.Values)
			{
				PrimitiveMeshContainer pmc = new PrimitiveMeshContainer();
				pmc.ConvertFromUnityData(mi, ci);

				// Set projection options
				if (ProjectionCustom)
				{
					PrimitiveProjectionOptions primitiveProjectionOptions = new PrimitiveProjectionOptions();

					primitiveProjectionOptions.CorrelationType = ProjectionCorrelation;
					primitiveProjectionOptions.Tolerance = ProjectionTolerance;
					primitiveProjectionOptions.AdaptiveTolerance = ProjectionAdaptiveTolerance;

					pmc.MeshData.ProjectionOptions = primitiveProjectionOptions;
				}
				else
				{
					pmc.MeshData.ProjectionOptions = null;
				}

				packedPrimitives.Add(pmc);
			}
			return packedPrimitives;
		}

		/// <summary>
		/// Links submeshes to materials by name: a Unity material counts as matching when its name
		/// equals a MaterialItem's BradazaName. It returns at once when no meshes were gathered. A
		/// mesh with neither renderer is logged as an error but its records are still walked.
		/// </summary>
		public void MapSubmeshToMateials()
		{
			// Iterates through the mesh items' submesh records and maps each submesh to the
			// material item whose name matches the material in that slot

			Debug.Log("MapSubmeshToMaterials Start");
			if (ci.Meshes.Count < 1)
				return;

			foreach (MeshItem mi in ci.Meshes.Values)
			{
				if (mi.SMR == null && mi.MR == null)
				{
					Debug.LogError("no smr or mr found on mi...");
				}

				Debug.Log("Item has: " + mi.SubmeshMap.Count + " submesh records");

				foreach (SubmeshMapRecord smr in mi.SubmeshMap)
				{
					int sIdx = smr.Slot;

					foreach (MaterialItem mat in ci.Materials.Values)
					{
						Debug.Log("Looking at mat item: " + mat.BradazaName + " matId: " + mat.BradazaGuid + " submesh: " + sIdx + " submesh id: " + smr.GUID);
						// A slot with no material is skipped.
						Material targetMatForSubmesh = mi.GetMaterialAt(sIdx);
						if (targetMatForSubmesh == null)
							continue;

						Debug.Log("SubmeshMat is: " + targetMatForSubmesh.name);
						if (targetMatForSubmesh.name == mat.BradazaName)
						{

							Debug.Log("SubmeshRecord: " + smr.Slot + " id: " + smr.GUID + " label: " + smr.Name + " mat: " + mat.BradazaGuid);

							// Add-or-overwrite means the last matching item wins: if two
							// MaterialItems are both named "Skin", the submesh ends up mapped to
							// whichever comes later in ci.Materials.
							if (!ci.SubmeshToMaterialMap.ContainsKey(smr.GUID))
								ci.SubmeshToMaterialMap.Add(smr.GUID, mat.BradazaGuid);
							else
								ci.SubmeshToMaterialMap[smr.GUID] = mat.BradazaGuid;

							Debug.Log("Entry Added : " + smr + " ==> " + ci.SubmeshToMaterialMap[smr.GUID]);
						}
					}
				}
			}
			Debug.Log("MapSubmeshToMaterials Stop");
		}

		/// <summary>
		/// Root bone objects come from FindAllRootBoneGOs. When none are found, it falls back to
		/// the SkinnedMeshRenderer on this object and walks its rootBone up with GetRoot. That
		/// fallback needs rootBone to be set, and it sits outside the try block.
		/// </summary>
		[ExecuteInEditMode]
		public void GatherRigs()
		{
			List<GameObject> RootBones = BradazaUtils.FindAllRootBoneGOs(gameObject);

			if (RootBones.Count <= 0)
			{
				SkinnedMeshRenderer smr = gameObject.GetComponent<SkinnedMeshRenderer>();
				if (smr != null)
				{
					GameObject rb = BradazaUtils.GetRoot(smr.rootBone.gameObject);
					if (rb != null)
					{
						RootBones.Add(rb);
					}
				}
			}

			Debug.LogWarning("GatherRigs: " + gameObject.name + " => " + RootBones.Count);

			foreach (GameObject root in RootBones)
			{
				// Each root gets a RigItem, added and initialised when missing. Add failures are
				// logged together with whether ci exists, and the loop goes on.
				RigItem ri = root.GetComponent<RigItem>();
				if (ri == null)
				{
					ri = root.AddComponent<RigItem>();
					ri.Init();
				}

				try
				{
					ci.Rigs.Add(ri.BradazaGuid, ri);
				}
				catch (Exception e)
				{
					Debug.LogWarning("Exception thrown while gather Rigs: " + e.ToString());
					Debug.LogWarning("Target Compound Item Exists: " + (ci != null));
				}

			}
		}

		/// <summary>
		/// Emits one PrimitiveRigContainer per RigItem. An unnamed rig is named by its position in
		/// the loop: for example, an unnamed third rig becomes "Rig 2", because rigParseCount
		/// starts at 0 and rises after every rig, named or not.
		/// </summary>
		internal List<Primitive> SerializeRigsToPrimitives()
		{
			int rigParseCount = 0;
			Debug.Log("Rig Count: " + ci.Rigs.Count);

			List<Primitive> packedPrimitives = new List<Primitive>();

			foreach (RigItem target in ci.Rigs.Values)
			{
				PrimitiveRigContainer parContainer = new PrimitiveRigContainer();

				PrimitiveRig pr = new PrimitiveRig();
				pr.Id = target.BradazaGuid.ToString();
				if (!String.IsNullOrEmpty(target.BradazaName))
					pr.Name = target.BradazaName;
				else
					pr.Name = "Rig " + rigParseCount.ToString();

				// The root bone object must carry a BoneItem; otherwise GetComponent returns null
				// and the guid lookup throws.
				pr.RootBone = target.RootBoneGO.GetComponent<BoneItem>().BradazaGuid.ToString();

				// serialize the bones
				foreach (BoneItem bone in target.Skeleton.Values)
				{
					PrimitiveBone pb = new PrimitiveBone();
					pb.Id = bone.BradazaGuid.ToString();
					pb.Name = bone.BradazaName;
					// Meta is taken from the bone's MecanimMapping string through
					// BoneStringToMeta.
					pb.Meta = BradazaUtils.BoneStringToMeta(bone.MecanimMapping).ToString();
					pb.LocalScaling.Add(bone.transform.localScale[0]);
					pb.LocalScaling.Add(bone.transform.localScale[1]);
					pb.LocalScaling.Add(bone.transform.localScale[2]);

					// The Quaternion indexer yields x, y, z, w for indices 0 to 3, so the rotation
					// is stored in that order.
					pb.LocalRotation.Add(bone.transform.localRotation[0]);
					pb.LocalRotation.Add(bone.transform.localRotation[1]);
					pb.LocalRotation.Add(bone.transform.localRotation[2]);
					pb.LocalRotation.Add(bone.transform.localRotation[3]);

					pb.LocalTranslation.Add(bone.transform.transform.position[0]);
					pb.LocalTranslation.Add(bone.transform.transform.position[1]);
					pb.LocalTranslation.Add(bone.transform.transform.position[2]);

					// populate protobuf message
					pr.BoneList.Add(pb);

					// next, get parent & populate hierarchy, we don't want to add root's parent
					if (bone.gameObject == target.RootBoneGO)
						continue;
					// Each non-root bone maps its own guid to its parent's guid. If the Add
					// throws, the logs show the guid, the parent it tried to store and the entry
					// already held for that guid, and the first entry is kept.
					try
					{
						pr.BoneHierarchy.Add(bone.BradazaGuid.ToString(), bone.ParentGuid().ToString());
					}
					catch
					{
						Debug.Log(bone.BradazaGuid.ToString() + " -> " + bone.ParentGuid());
						Debug.Log(bone.BradazaGuid.ToString() + " -> " + pr.BoneHierarchy[bone.BradazaGuid.ToString()]);

						Debug.Log("+++++");
					}
				}
				Debug.Log("Hierarchy Count: " + pr.BoneHierarchy.Count);

				// add remaining helper data
				if (target.boneIdToMecanimId != null && target.boneIdToMecanimId.Count > 0)
				{
					foreach (var kvp in target.boneIdToMecanimId)
					{
						string value = ((kvp.Value == null) ? "" : kvp.Value);
						pr.UnityBoneIdToMecanim[kvp.Key] = value;
					}
				}

				parContainer.RigData = pr;
				packedPrimitives.Add(parContainer);

				//adjust counter
				rigParseCount += 1;
			}

			return packedPrimitives;
		}

		/// <summary>
		/// Collects every distinct Unity material on the gathered renderers, then registers
		/// existing MaterialItems that point at one of them. Materials still left over get a new
		/// MaterialItem built by conversion. It reads ci.Meshes, so GatherMeshes must run first.
		/// Example: two meshes share material M and a MaterialItem A holds M. The set is {M}, A is
		/// registered, the set empties, and nothing new is created.
		/// </summary>
		[ExecuteInEditMode]
		public void GatherMaterials(bool findInChildren = true)
		{
			MaterialItem[] vMaterialItems;
			if (findInChildren)
			{
				vMaterialItems = gameObject.GetComponentsInChildren<MaterialItem>();
			}
			else
			{
				vMaterialItems = gameObject.GetComponents<MaterialItem>();
			}

			Debug.Log("GatherMaterials(" + findInChildren + ") for: " + BradazaUtils.GetObjectPath(this.gameObject) + " count: " + vMaterialItems.Length);

			HashSet<Material> vMaterialsInMeshItems = new HashSet<Material>();
			foreach (string guid in ci.Meshes.Keys)
			{
				MeshItem mi = (MeshItem)ci.Meshes.Get<MeshItem>(guid);
				// In figure mode, materials on eye meshes are not collected here; the eye's own
				// MaterialItem is handled after the loops.
				if (ProcessingFigure)
				{
					if (mi.transform.parent.GetComponent<EyeItem>() != null)
					{
						// We are processing left/right eyes and don't want to process their material
						continue;
					}
				}
				List<Material> vMaterials = new List<Material>();
				if (mi.SMR != null) vMaterials.AddRange(mi.SMR.sharedMaterials);
				if (mi.MR != null) vMaterials.AddRange(mi.MR.sharedMaterials);

				for (int i = 0; i < vMaterials.Count; i++)
				{
					if (!vMaterialsInMeshItems.Contains(vMaterials[i]))
					{
						vMaterialsInMeshItems.Add(vMaterials[i]);
					}
				}
			}

			foreach (MaterialItem vMaterialItem in vMaterialItems)
			{
				// The material is removed from the set before registering, so when two
				// MaterialItems hold the same Unity material, only the first one found is
				// registered; the second no longer finds it in the set.
				if (vMaterialsInMeshItems.Contains(vMaterialItem.UnityMaterial))
				{
					vMaterialsInMeshItems.Remove(vMaterialItem.UnityMaterial);
					// An item whose guid is already a key is not registered again, and its
					// textures are not packed a second time.
					if (!ci.Materials.Keys.Contains(vMaterialItem.BradazaGuid))
					{
						ci.Materials.Add(vMaterialItem.BradazaGuid, vMaterialItem);
						vMaterialItem.PackDependenciesToTextureItemDict(ci.Textures);
					}
				}
			}

			foreach (Material vRemainingMaterial in vMaterialsInMeshItems)
			{
				// Empty material slots show up as null entries in sharedMaterials and are skipped.
				if (vRemainingMaterial != null)
				{
					// New items are added to this GameObject, not to the renderer's object; the
					// conversion below throws for any shader other than
					// Bradaza/StandardColorCustomize.
					MaterialItem vNewMaterialItem = gameObject.AddComponent<MaterialItem>() as MaterialItem;

					Debug.Log("About to ConvertUnityMaterialToPrimitiveMaterial for: " + vRemainingMaterial.name + " of: " + vNewMaterialItem.gameObject.name);
					// Passing a null slot map gives every texture a fresh guid, and the conversion
					// also stores each texture in PoolTex2D.
					PrimitiveMaterial p_mat = ConvertUnityMaterialToPrimitiveMaterial(vRemainingMaterial, null, true);
					PrimitiveMaterialContainer pmc = new PrimitiveMaterialContainer();
					pmc.MaterialData = p_mat;
					vNewMaterialItem.LoadFromPrimitiveMaterial(pmc);
					Debug.Log("Created material item from discovery: " + vRemainingMaterial.name + " => " + vNewMaterialItem.gameObject.name);
					ci.Materials.Add(vNewMaterialItem.BradazaGuid, vNewMaterialItem);
					vNewMaterialItem.PackDependenciesToTextureItemDict(ci.Textures);
				}
			}


			if (ProcessingFigure)
			{
				// Even though eye materials were excluded above, the textures of the eye's
				// MaterialItem still go into ci.Textures. The eye object is expected to carry a
				// MaterialItem, since the GetComponent result is not checked.
				EyeItem eyeItem = gameObject.GetComponentInChildren<EyeItem>();
				if (eyeItem != null)
				{
					Debug.Log("Found eye: " + eyeItem.gameObject.name);
					MaterialItem eyeMatItem = eyeItem.GetComponent<MaterialItem>();
					eyeMatItem.PackDependenciesToTextureItemDict(ci.Textures);
				}
			}

			Debug.Log("Found, Textures: " + ci.Textures.Count + " Materials: " + ci.Materials.Count);

			// The list returned by GatherAIMasks is dropped here; the mask items it creates are
			// stored on ci.
			GatherAIMasks();
		}

		/// <summary>
		/// Destroys every TextureItem under this object, then every MaterialItem except, in figure
		/// mode, those on an object that also holds an EyeItem. ci.Materials is left as it is, so
		/// its entries point at destroyed components until it is gathered again.
		/// </summary>
		public void PrepForReplacement()
		{
			//first delete and all unity leftovers
			TextureItem[] leftovers = base.GetComponentsInChildren<TextureItem>();
			foreach (var item in leftovers)
			{
				UnityEngine.Object.DestroyImmediate(item);
			}
			//Finally nuke and replace all material items
			MaterialItem[] oldmats = base.GetComponentsInChildren<MaterialItem>();
			foreach (MaterialItem delMat in oldmats)
			{
				if (ProcessingFigure)
				{
					// Skip eye materials
					if (delMat.gameObject.GetComponent<EyeItem>() != null)
					{
						continue;
					}
				}
				Debug.Log("Destroying: " + delMat.UnityMaterial.name + " on: " + delMat.gameObject.name);

				// Don't delete the material, since that will dirty the asset
				delMat.UnityMaterial = null;
				// Clearing UnityMaterial and DestroyTexturesOnDestroy before DestroyImmediate
				// keeps the MaterialItem's own teardown away from the shared material asset and
				// its textures.
				delMat.DestroyTexturesOnDestroy = false;
				UnityEngine.Object.DestroyImmediate(delMat);
			}
		}

		/// <summary>
		/// Unlike PrepForReplacement, it empties ci.Materials, destroys eye MaterialItems too, and
		/// leaves UnityMaterial and DestroyTexturesOnDestroy set when destroying. ci.Textures is
		/// not reset.
		/// </summary>
		public void CleanMaterialsAndTextures()
		{
			ci.Materials = new ItemDict();
			//this function is used for depricated legacy hammers mostly.
			//first delete and all unity leftovers
			TextureItem[] leftovers = base.GetComponentsInChildren<TextureItem>();
			foreach (var item in leftovers)
			{
				UnityEngine.Object.DestroyImmediate(item);
			}
			//first nuke all old mat items
			MaterialItem[] oldmats = base.GetComponentsInChildren<MaterialItem>();
			foreach (MaterialItem delMat in oldmats)
			{
				UnityEngine.Object.DestroyImmediate(delMat);
			}
		}

		/// <summary>
		/// Rebuilds SubmeshToMaterialMap from an empty map by comparing Unity material references,
		/// not names as MapSubmeshToMateials does. A submesh whose slot matches no registered
		/// MaterialItem gets no entry. GatherMaterials adds to ci.Materials rather than replacing
		/// it, so items registered earlier stay.
		/// </summary>
		public void RefreshMaterialsAndTextures()
		{
			GatherMaterials();

			// gen a new slot to guid mapping
			ci.SubmeshToMaterialMap = new SerializableDictionarySS();
			foreach (MeshItem scene_mi in ci.Meshes.Values)
			{
				foreach (SubmeshMapRecord sm in scene_mi.SubmeshMap)
				{
					int g_id = sm.Slot;
					foreach (MaterialItem scene_mat in ci.Materials.Values)
					{
						if (scene_mi.GetMaterialAt(g_id) == scene_mat.UnityMaterial)
						{
							if (!ci.SubmeshToMaterialMap.ContainsKey(sm.GUID))
								ci.SubmeshToMaterialMap.Add(sm.GUID, scene_mat.BradazaGuid);
							else
								ci.SubmeshToMaterialMap[sm.GUID] = scene_mat.BradazaGuid;

							Debug.Log("Entry Added : " + sm + " ==> " + ci.SubmeshToMaterialMap[sm.GUID]);
						}
					}
				}
			}
		}

		private void makeAndAddTextureItemFromTexturePrimitive(PrimitiveTexture tex)
		{
			TextureItem textureItem = base.gameObject.AddComponent<TextureItem>();
			// The display name is simply reference and channel joined: a reference "body" with
			// channel "Albedo" gives "bodyAlbedo".
			string smartName = tex.TextureReference + tex.Channel;
			textureItem.Init(tex.Id, smartName, tex.TextureReference, tex.Channel);
			ci.Textures.Add(textureItem.BradazaGuid, textureItem);
		}

		/// <summary>
		/// Turns each MaterialItem into a PrimitiveMaterialContainer and appends, for each one: any
		/// AI mask textures, then the material, then the textures it depends on. When materials is
		/// null it falls back to ci.Materials, which also happens when MaterialVariations is null.
		/// </summary>
		internal List<Primitive> SerializeMaterialsAndTexturesToPrimitives(ItemDict materials = null)
		{
			if (ci == null) FindItem();
			materials = (materials != null) ? materials : ci.Materials;
			Debug.LogWarning("SerializeMaterialsAndTexturesToPrimitives: " + ((materials != null) ? materials.Count.ToString() : "null"));
			List<Primitive> serializedMaterialPrimitives = new List<Primitive>();
			foreach (ItemBase vItem in materials.Values)
			{
				PrimitiveMaterialContainer pmc = new PrimitiveMaterialContainer();

				// Every value must be a MaterialItem, or the cast throws InvalidCastException.
				MaterialItem vMaterialItem = (MaterialItem)vItem;

				Material vMaterial = vMaterialItem.UnityMaterial;
				SerializableDictionarySS vTextureMap = vMaterialItem.TextureMap;

				// Passing the item's TextureMap keeps the texture guids already recorded for each
				// slot. The conversion stores those textures in PoolTex2D, where the loop at the
				// end of this iteration finds them.
				pmc.MaterialData = ConvertUnityMaterialToPrimitiveMaterial(vMaterial, vTextureMap, true);

				int colorRegionsCount = vMaterialItem.ColorPaletteOptions.ColorRegionCount;
				pmc.MaterialData.TintableRegionsCount = colorRegionsCount;
				foreach (ColorPaletteItem cpi in vMaterialItem.ColorPaletteOptions.ColorPaletteOptions)
				{
					pmc.MaterialData.TintablePaletteChoices.Add(ColorPaletteUtils.ConvertColorPaletteItemContToPaletteChoice(cpi));
				}
			
				Debug.Log("Material Item: " + vMaterialItem.BradazaGuid + " name: " + vMaterialItem.BradazaName + " textures: " + pmc.MaterialData.PropertyTextures.Count);
				// overwrite the generated uuid with our existing bradaza guid
				pmc.MaterialData.Id = vMaterialItem.BradazaGuid;

				pmc.MaterialData.Name = vMaterialItem.BradazaName;
				// Normally we pack the textures that the material uses, but in the case of the
				// AI mask textures, we do not have materials that reference those, and still need
				// them as textures to be referenced.  So we need to pack them into the file here.

				PrimitiveTextureContainer primitiveMaskTexA;
				if ( ci.AIBodyMaskTexttureItem != null )
				{
					primitiveMaskTexA = MaterialUtils.SerializeTextureItem(ci.AIBodyMaskTexttureItem);
					serializedMaterialPrimitives.Add(primitiveMaskTexA);
				}

				PrimitiveTextureContainer primitiveMaskTexB;
				if ( ci.AIHeadMaskTexttureItem != null )
				{
					primitiveMaskTexB = MaterialUtils.SerializeTextureItem(ci.AIHeadMaskTexttureItem);
					serializedMaterialPrimitives.Add(primitiveMaskTexB);
				}

				HashSet<string> textureIds = new HashSet<string>();

				// Turn the Texture2D MaterialItems to their IDs, then serialize them
				TextureItem[] textureItems = ci.gameObject.GetComponentsInChildren<TextureItem>();
				// Keyed by the Texture2D's instance id, so a mask texture is found by object
				// identity. If two TextureItems hold the same texture, the one found later wins.
				Dictionary<int, TextureItem> textureItemById = new Dictionary<int, TextureItem>();
				foreach (TextureItem texItem in textureItems)
				{
					if (texItem.ItemTexture != null)
					{
						textureItemById[texItem.ItemTexture.GetInstanceID()] = texItem;
					}
				}


				foreach (KeyValuePair<string, Texture2D> submeshMap in ci.AISubmeshTextureMap)
				{
					if (string.IsNullOrEmpty(submeshMap.Key) || submeshMap.Value == null)
					{
						continue;
					}
					TextureItem ti = null;
					// Mask textures with no TextureItem under ci are logged and skipped;
					// GatherAIMasks is what creates those items.
					if (!textureItemById.TryGetValue(submeshMap.Value.GetInstanceID(), out ti))
					{
						Debug.LogError("Unable to locate texture item id for: " + submeshMap.Value.name);
						continue;
					}
					PrimitiveTextureContainer primitiveMaskTexC = MaterialUtils.SerializeTextureItem(ti);
					serializedMaterialPrimitives.Add(primitiveMaskTexC);
				}

				// We'll serialize the material last so it can contain its references.
				serializedMaterialPrimitives.Add(pmc);

				// Collect the material's dependent textures in a set to avoid duplicating writes of the same texture
				HashSet<string> spatialTexIds = pmc.GetDependentTextureIds();
				foreach(string spatialTexId in spatialTexIds)
				{
					textureIds.Add(spatialTexId);
				}
				Debug.Log("Material: " + pmc.primitiveName + " has: " + spatialTexIds.Count + " textures in use, total textures: " + textureIds.Count);

				// Write every needed texture in this set once after the material
				foreach(string textureId in textureIds)
				{
					Texture2D tex;
					Primitive spr_;
					// A texture id missing from the pool is logged and skipped, so the material
					// may refer to a texture whose container is not in the list.
					if(!PoolTex2D.Instance.Get(textureId, out tex, out spr_))
					{
						Debug.LogWarning("Can't find expected PTC: " + textureId);
						continue;
					}
					PrimitiveTextureContainer ptcref = spr_ as PrimitiveTextureContainer;
					serializedMaterialPrimitives.Add(ptcref);
				}
			}
			return serializedMaterialPrimitives;
		}

		//Gather Body, Head, and Sub masks 
		public List<TextureItem> GatherAIMasks()
		{
			List<TextureItem> aiTextureItems = new List<TextureItem>();

			// ci.AIBodyMask is tested with Unity's object truth check, which is false for null and
			// for destroyed objects.
			if (ci.AIBodyMaskTexttureItem == null && ci.AIBodyMask)
			{
				TextureItem aiBodyTextItem = ci.gameObject.AddComponent<TextureItem>();
				ci.AIBodyMaskTexttureItem = aiBodyTextItem;
				aiBodyTextItem.Init(BradazaUtils.GenerateGuid(), "BodyMask", "none", "BodyMask");
				aiBodyTextItem.ItemTexture = ci.AIBodyMask;
				aiTextureItems.Add(aiBodyTextItem);
			}


			if (ci.AIHeadMaskTexttureItem == null && ci.AIHeadMask)
			{
				TextureItem aiHeadTextItem = ci.gameObject.AddComponent<TextureItem>();
				ci.AIHeadMaskTexttureItem = aiHeadTextItem;
				aiHeadTextItem.Init(BradazaUtils.GenerateGuid(), "HeadMask", "none", "HeadMask");
				aiHeadTextItem.ItemTexture = ci.AIHeadMask;
				aiTextureItems.Add(aiHeadTextItem);
			}
			// Submesh masks
			foreach (var meshmaskpair in ci.AISubmeshTextureMap)
			{
				if (meshmaskpair.Key == null || meshmaskpair.Value == null)
				{
					continue;
				}
				// Only TextureItems on ci's own GameObject are checked, not those on children.
				if (ci.gameObject.GetComponents<TextureItem>().Any(t => t.ItemTexture == meshmaskpair.Value))
				{
					continue;
				}
				TextureItem aiSubTextItem = ci.gameObject.AddComponent<TextureItem>();
				aiSubTextItem.Init(BradazaUtils.GenerateGuid(), meshmaskpair.Value.name, "none", "AIMask");
				Texture2D texToSet = meshmaskpair.Value;
				aiSubTextItem.ItemTexture = texToSet;
				aiTextureItems.Add(aiSubTextItem);
			}

			Debug.Log("Found: " + aiTextureItems.Count + " ai masks");
			return aiTextureItems;
		}

		private void GatherMaterialVariations()
		{

		}

		internal List<Primitive> SerializeMaterialVariationsToPrimitives()
		{
			// Uses the same path as materials, so variations get the same mask and texture output
			// after each one.
			return SerializeMaterialsAndTexturesToPrimitives(ci.MaterialVariations);
		}

		// needs to repopulate the CI node with Guids from visible vMeshItems.. etc
		// CI node has no type or data, just cross references so we need to go through the objects
		// and via the GUIDs for each one, add to the CI object and map against the loaded GUID so it
		// doesn't die on the floor. This is player limited resource because it needs to track everything
		// in one place
		internal virtual Primitive SerializeItemToPrimitive()
		{
			PrimitiveSchematicContainer schemContainer = new PrimitiveSchematicContainer();
			PrimitiveSchematic vSchematic = new PrimitiveSchematic();

			vSchematic.Id = ci.BradazaGuid;
			vSchematic.Name = (!string.IsNullOrEmpty(ci.BradazaName)) ? ci.BradazaName : "default";
			vSchematic.SchematicForType = ci.protoType;

			//add mesh and rig info first
			foreach (MeshItem scene_mi in ci.Meshes.Values)
			{
				vSchematic.Graph.Add(scene_mi.BradazaGuid, vSchematic.Id);
				vSchematic.MeshGuids.Add(scene_mi.BradazaGuid);
			}

			foreach (RigItem scene_rig in ci.Rigs.Values)
			{
				vSchematic.Graph.Add(scene_rig.BradazaGuid, vSchematic.Id);
				vSchematic.RigGuids.Add(scene_rig.BradazaGuid);
			}

			foreach (MaterialItem scene_mat in ci.Materials.Values)
			{
				vSchematic.Graph.Add(scene_mat.BradazaGuid, vSchematic.Id);
				vSchematic.MaterialGuids.Add(scene_mat.BradazaGuid);
			}

			foreach (TextureItem scene_text in ci.Textures.Values)
			{
				vSchematic.Graph.Add(scene_text.BradazaGuid, vSchematic.Id);
				vSchematic.TextureGuids.Add(scene_text.BradazaGuid);
			}

			foreach (string decalId in DecalGuids)
			{
				vSchematic.DecalGuids.Add(decalId);
			}


			if (ci.AIBodyMaskTexttureItem != null)
			{
				vSchematic.Graph.Add(ci.AIBodyMaskTexttureItem.BradazaGuid, vSchematic.Id);
				vSchematic.AiBodyMaskId = ci.AIBodyMaskTexttureItem.BradazaGuid;
			}

			if (ci.AIHeadMaskTexttureItem != null)
			{
				vSchematic.Graph.Add(ci.AIHeadMaskTexttureItem.BradazaGuid, vSchematic.Id);
				vSchematic.AiHeadMaskId = ci.AIHeadMaskTexttureItem.BradazaGuid;
			}

			// Empty guids leave the schematic's submesh fields at their defaults.
			if (ci.AIBodySubmeshGuid.Length > 0)
			{
				vSchematic.AiBodySubmeshGuid = ci.AIBodySubmeshGuid;
			}

			if (ci.AIHeadSubmeshGuid.Length > 0)
			{
				vSchematic.AiHeadSubmeshGuid = ci.AIHeadSubmeshGuid;
			}

			// We can no longer rely on the non-guid style source texture names, we will need to
			// crosswalk the submesh guids, as they will be unique and preserved by the meshes and schematics.
			// Attempt to write the submesh -> mask guids first, then revert to simpler naming
			if (!String.IsNullOrEmpty(ci.AIHeadMaskGuid) && ci.AIHeadMaskTexttureItem != null )
			{
				vSchematic.SubmeshToAiMasks[ci.AIHeadMaskGuid] = ci.AIHeadMaskTexttureItem.BradazaGuid;
			}

			if (!string.IsNullOrEmpty(ci.AIBodyMaskGuid) && ci.AIBodyMaskTexttureItem != null)
			{
				vSchematic.SubmeshToAiMasks[ci.AIBodyMaskGuid] = ci.AIBodyMaskTexttureItem.BradazaGuid;
			}

			// Turn the Texture2D MaterialItems to their IDs, then serialize them
			TextureItem[] textureItems = ci.gameObject.GetComponentsInChildren<TextureItem>();
			Dictionary<int, string> textureItemById = new Dictionary<int, string>();
			foreach (TextureItem texItem in textureItems)
			{
				if (texItem.ItemTexture != null)
				{
					textureItemById[texItem.ItemTexture.GetInstanceID()] = texItem.BradazaGuid;
				}
			}
			// These entries are written with the indexer, so a submesh key also used for the head
			// or body mask above replaces that mapping with this texture's guid.
			foreach (KeyValuePair<string, Texture2D> submeshMap in ci.AISubmeshTextureMap)
			{
				if (string.IsNullOrEmpty(submeshMap.Key) || submeshMap.Value == null)
				{
					continue;
				}
				string guid = null;
				if (!textureItemById.TryGetValue(submeshMap.Value.GetInstanceID(), out guid))
				{
					Debug.LogError("Unable to locate texture item id for: " + submeshMap.Value.name);
					continue;
				}
				vSchematic.TextureGuids.Add(guid);
				vSchematic.SubmeshToAiMasks[submeshMap.Key] = guid;
				vSchematic.Graph.Add(guid, vSchematic.Id);
			}

			if (subSchematics != null)
			{
				// Inside this loop ci names the sub item, not the field, because the foreach
				// variable hides it.
				foreach (CompoundItem ci in subSchematics)
				{
					vSchematic.SchematicGuids.Add(ci.BradazaGuid);
				}
			}

			// An exact type check, so a subclass of PartItem is not matched. The enum cast keeps
			// the numeric value, so the two enums' values must line up.
			if (ci.GetType() == typeof(PartItem))
			{
				PartItem asP = ci as PartItem;
				vSchematic.SchematicSubType = (WelsaDex.Primitives.SchematicSubType)asP.Type;

			}

			// finally, we've added skins and eyes onto the figure parts as sub-schematics, so we want to add dependencies back in in the correct way
			if (ci.GetType() == typeof(FigureItem))
			{
				FigureItem asF = ci as FigureItem;
				if (asF.Eyes != null)
				{
					EyeItem eyeItem = asF.Eyes;
					Debug.Log("Adding Eye: " + eyeItem.BradazaGuid + " => " + vSchematic.Id);
					vSchematic.Graph.Add(eyeItem.BradazaGuid, vSchematic.Id);
					vSchematic.EyeGuid = eyeItem.BradazaGuid;
					Debug.Log("Adding lEye: " + eyeItem.LeftMesh.BradazaGuid + " => " + eyeItem.BradazaGuid);
					vSchematic.Graph.Add(eyeItem.LeftMesh.BradazaGuid, eyeItem.BradazaGuid);
					Debug.Log("Adding rEye: " + eyeItem.RightMesh.BradazaGuid + " => " + eyeItem.BradazaGuid);
					vSchematic.Graph.Add(eyeItem.RightMesh.BradazaGuid, eyeItem.BradazaGuid);

					foreach (MaterialItem eyeMatItem in eyeItem.Materials.Values)
					{
						vSchematic.Graph.Add(eyeMatItem.BradazaGuid, eyeItem.BradazaGuid);
					}

					foreach (string eyeTexId in eyeItem.Textures.Keys)
					{
						vSchematic.Graph.Add(eyeTexId, eyeItem.BradazaGuid);
					}
				}
			}

			// The transform gets a new guid on each call, so serializing twice gives different
			// transform ids for the same item.
			vSchematic.Transform = new PrimitiveTransform();
			vSchematic.Transform.Id = BradazaUtils.GenerateGuid();
			vSchematic.Transform.Name = ci.transform.name;
			vSchematic.Transform.LocalPosition = ci.transform.localPosition.FromVector3();
			vSchematic.Transform.LocalScale = ci.transform.localScale.FromVector3();
			vSchematic.Transform.LocalRotation = ci.transform.localRotation.FromQuaternion();

			Debug.Log("SubmeshToMaterialMap has: " + ci.SubmeshToMaterialMap.Count());
			// Copy over the submesh->material map
			vSchematic.SubmeshToMaterialMapping.Clear();
			// The schematic map is cleared first and then receives a copy of every entry in
			// ci.SubmeshToMaterialMap.
			foreach (var chunk in ci.SubmeshToMaterialMap)
			{
				vSchematic.SubmeshToMaterialMapping[chunk.Key] = chunk.Value;
			}

			// hardcoded linear unit for now
			vSchematic.LinearUnit = 1.0f;
			vSchematic.HelZBias = ci.HELZBias;
			foreach (string helRegion in ci.HELRegions)
			{
				vSchematic.HelRegions.Add(helRegion);
			}
			foreach (string tag in ci.Tags)
			{
				vSchematic.Tags.Add(tag);
			}

			// The meta is a comma separated list of key-value pairs.
			vSchematic.Meta = BradazaUtils.LODSettingsToMeta(ci.CullingLOD, ci.CullingThreshhold).ToString();

			// Debug dump of generated schematic
			Debug.Log(vSchematic.ToString());

			schemContainer.SchematicData = vSchematic;

			return schemContainer;
		}

		/// <summary>
		/// Builds a compatibility record with a new id on each call. Figure, cloth, hair and part
		/// items list their rigs, morphable items list meshes and rigs, and other types list
		/// neither.
		/// </summary>
		internal PrimitiveCompatibilityContainer SerializeCompatibilityToPrimitives()
		{
			PrimitiveCompatibilityContainer pcc = new PrimitiveCompatibilityContainer();
			PrimitiveCompatibility pc = new PrimitiveCompatibility();

			pc.Id = BradazaUtils.GenerateGuid();
			pc.ItemId = ci.BradazaGuid;
			pc.ItemName = ci.BradazaName;
			pc.ItemType = ci.protoType;

			switch (ci.protoType)
			{
				case SchematicType.Unknown:
					// undefined type -> unsupported context for now
					break;
				case SchematicType.FigureItem:
				case SchematicType.ClothItem:
				case SchematicType.HairItem:
				case SchematicType.PartItem:
					foreach (RigItem rig in ci.Rigs.Values)
					{
						pc.RigGuids.Add(rig.BradazaGuid);
					}
					break;
				case SchematicType.PropItem:
					// single item like a chair, hat or object which is uses a singe location in the world
					break;
				case SchematicType.MaterialItem:
					// MI's are the children of the CIs
					break;
				case SchematicType.AvatarItem:
					break;
				case SchematicType.MorphableItem:
					foreach (MeshItem mesh in ci.Meshes.Values)
					{
						pc.MeshGuids.Add(mesh.BradazaGuid);
					}

					foreach (RigItem rig in ci.Rigs.Values)
					{
						pc.RigGuids.Add(rig.BradazaGuid);
					}
					break;
			}
			// HEL regions and tags go into the same Tags list, regions first. Nothing here removes
			// duplicates, so a tag equal to a region appears twice.
			foreach (string helRegion in ci.HELRegions)
			{
				pc.Tags.Add(helRegion);
			}

			foreach (string tag in ci.Tags)
			{
				pc.Tags.Add(tag);
			}

			pcc.CompatibilityData = pc;

			return pcc;
		}

		/// <summary>
		/// The order matters. Materials need the meshes from GatherMeshes, and MapSubmeshToMateials
		/// needs both meshes and materials. With clear false, entries already in ci's dictionaries
		/// are kept and new ones added. Pack's return value is not kept; nothing is written until
		/// Serialize runs.
		/// </summary>
		public void Discover(bool clear = true, bool findInChildren = true)
		{
			if (ci == null)
				FindItem();

			if (clear)
			{
				ci.CleanDictionaries();
			}

			Debug.Log("GatherMeshes(" + findInChildren + ")");
			GatherMeshes(findInChildren);
			Debug.Log("GatherMeshes(" + findInChildren + "): " + ci.Meshes.Count);

			Debug.Log("GatherRigs");
			GatherRigs();
			Debug.Log("GatherRigs: " + ci.Rigs.Count);

			Debug.Log("GatherMaterials(" + findInChildren + ")");
			GatherMaterials(findInChildren);
			Debug.Log("GatherMaterials(" + findInChildren + "): " + ci.Materials.Count);

			GatherMaterialVariations();

			ci.SetUpLODs();

			GatherSubSchematics();

			MapSubmeshToMateials();

			// Pack data
			Pack(this);
		}

		/// <summary>
		/// Rebuilds subSchematics from the CompoundItems found below ci, excluding ci itself by
		/// instance id. In figure mode with a parent, the search starts at ci's parent through
		/// SearchForFirstChildComponents, and ci must be a FigureItem, since the cast result is
		/// used without a null check.
		/// </summary>
		public void GatherSubSchematics()
		{
			subSchematics.Clear();
			Transform tRoot = ci.transform;

			CompoundItem[] relatedComponents;
			if (ProcessingFigure && tRoot.parent != null)
			{
				tRoot = tRoot.parent;
				relatedComponents = tRoot.gameObject.SearchForFirstChildComponents<CompoundItem>().ToArray();
			}
			else
			{
				// GetComponentsInChildren includes ci itself, which is why the instance id check
				// below is needed.
				relatedComponents = tRoot.GetComponentsInChildren<CompoundItem>();
			}

			foreach (CompoundItem childItem in relatedComponents)
			{
				Debug.Log("Found child in sub: " + childItem.name);
				if (ci != null && childItem.GetInstanceID() != ci.GetInstanceID())
				{
					if (ProcessingFigure)
					{
						// Eyes of a figure are not added as subs
						FigureItem fci = ci as FigureItem;
						if (fci.Eyes != null && fci.Eyes.GetInstanceID() == childItem.GetInstanceID())
						{
							continue;
						}
					}

					subSchematics.Add(childItem);
				}
			}
		}

		public virtual void Deserialize(string path)
		{
			if (File.Exists(path))
			{
				try
				{
				}
				catch (Exception)
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Handles packing Compounditem Scene into a list of primitives in preperation for serialization.
		/// </summary>
		/// <param name="hammer">The compoundhammer that's providing the pack function</param>
		/// <param name="compat">Whether or not to calculate compatibility, default: true</param>
		/// <returns>List os primities ready to be serialized</returns>
		internal virtual List<Primitive> Pack(CompoundHammer hammer, bool compat = true)
		{
			// Discover should already be called

			// Serialize unity scene into serializable primitive tructutures
			List<Primitive> packedPrimitives = new List<Primitive>();
			packedPrimitives.AddRange(hammer.SerializeRigsToPrimitives());
			packedPrimitives.AddRange(hammer.SerializeMeshesToPrimitives());
			packedPrimitives.AddRange(hammer.SerializeMaterialsAndTexturesToPrimitives());
			packedPrimitives.AddRange(hammer.SerializeMaterialVariationsToPrimitives());
			packedPrimitives.Add(hammer.SerializeItemToPrimitive());
			if (compat)
			{
				packedPrimitives.Add(hammer.SerializeCompatibilityToPrimitives());
			}
			Debug.Log("Packed: " + packedPrimitives.Count);
			foreach (Primitive pp in packedPrimitives)
			{
				Debug.Log("Packed item: " + pp.primitiveType + " => " + pp.primitiveName);
			}

			return packedPrimitives;
		}

		/// <summary>
		/// Serializes the current CompoundHammer to a file.
		/// </summary>
		/// <param name="filePath">optional file path if you don't desire the standard path convention of streamingAssets/{ci.BradazaName}{version}.mr</param>
		/// <param name="packSubHammers">Whether or not to search the heirarchy for other compound hammers and add their contents to the root file.</param>
		public virtual void Serialize(string filePath = null, bool packSubHammers = false)
		{
			// Any exception is logged and not rethrown, so the caller cannot tell from this call
			// whether a file was written.
			try
			{
				// Pack up this hammer into Primitives
				List<Primitive> packedPrimitives = Pack(this);
				// Include any sub hammers requested
				if (packSubHammers)
				{
					// GetComponentsInChildren also returns this hammer, hence the check below.
					// Child hammers are packed without a compatibility record.
					CompoundHammer[] childHammers = this.gameObject.GetComponentsInChildren<CompoundHammer>();
					foreach (CompoundHammer childHammer in childHammers)
					{
						// Ignore self
						if (childHammer != this)
							packedPrimitives.AddRange(Pack(childHammer, false));
					}
				}

				List<ResourceEntry> vpckgList = new List<ResourceEntry>();

				string baseName, outputFile;

				// Set default naming convention if not provided
				if (string.IsNullOrEmpty(filePath))
				{
					// Setup factory path
					baseName = (!string.IsNullOrEmpty(ci.BradazaName)) ? ci.BradazaName : "default";
					// The default output goes to streamingAssets under the item's name, or
					// "default". Example: if Hat.mr, Hat1.mr and Hat3.mr exist, the highest number
					// is 3 and the file becomes Hat4.mr. If only Hat.mr exists, it becomes
					// Hat1.mr.
					outputFile = Path.Combine(Application.streamingAssetsPath, baseName + ".mr");

					// Check for existing version and iterate as required
					int version = 0;
					// The wildcard also matches longer names that share the prefix (e.g. "Hat"
					// matches "HatBlue2.mr"); only files whose name without trailing digits equals
					// baseName's are counted.
					var existingVersions = Directory.GetFiles(Application.streamingAssetsPath, baseName + "*.mr");
					// Trip off trailing integers so we can increment accordingly
					Regex rgxTrailingInt = new Regex(@"\d+$");
					// The stem drops the name's own trailing digits. For example, a name "Hat2"
					// with Hat2.mr on disk gives stem "Hat" and version 2, so the file becomes
					// Hat3.mr rather than Hat21.mr.
					string baseStem = rgxTrailingInt.Replace(baseName, "");
					foreach (string file in existingVersions)
					{
						string fileWO = Path.GetFileNameWithoutExtension(file);
						Match match = rgxTrailingInt.Match(fileWO);
						if (match.Success && string.Equals(rgxTrailingInt.Replace(fileWO, ""), baseStem, StringComparison.OrdinalIgnoreCase))
						{
							Debug.Log("Match: " + match.Value);
							// A digit run too long for int makes int.Parse throw; the outer catch
							// logs it and nothing is written.
							int curVer = int.Parse(match.Value);
							// If current version is greater than previous found version, update the file name to remove trailind ingeters.
							// This is mostly a sanity precaution.
							if (curVer > version)
							{
								// baseName takes the name of the highest-numbered match with its
								// digits removed.
								baseName = rgxTrailingInt.Replace(fileWO, "");
							}
							version = Mathf.Max(version, curVer);
						}
					}

					if (version == 0)
					{
						// Check if the file without any index exists, if it exists we want to add index 1, otherwise no appended number
						if (File.Exists(outputFile))
						{
							version = 1;
						}
					}
					else
					{
						// Increment version for new file name
						version++;
					}

					if (version > 0)
					{
						baseName += version.ToString();
					}

					outputFile = Path.Combine(Application.streamingAssetsPath, baseName + ".mr");
					// Backslashes are changed to forward slashes only in the generated path; a
					// path the caller passes in is used as given.
					filePath = outputFile.Replace("\\", "/");
				}

				//Build and write the output file as a resource

				Resource vPck = new Resource(null);

				vPck.path = filePath;

				Debug.Log("Output file: " + filePath);

				// Write out as resource entries
				foreach (Primitive prim in packedPrimitives)
				{
					ResourceEntry entry = new ResourceEntry();
					entry.sub_header = prim.primitiveHeader;
					entry.body = prim.ProtobufToBytes();

					// Debug if we're writting an invalid schematic
					if (prim.primitiveType == BradazaPrimitiveType.PrimSchematic)
					{
						// Each schematic body is parsed back right after encoding. An exception
						// while parsing reaches the outer catch before CreateWithData, so no file
						// is written.
						PrimitiveSchematic vSchem = PrimitiveSchematic.Parser.ParseFrom(entry.body);
						if (vSchem == null)
						{
							Debug.Log("Failed to parse item");
						}
					}

					vpckgList.Add(entry);
				}

				// A failed create is only logged; Close runs in both cases.
				if (!vPck.CreateWithData(vpckgList))
				{
					Debug.Log("Failed to create a file. ");
				}
				vPck.Close();
			}
			catch (Exception e)
			{
				Debug.LogError("Failed to serialize compound item." + e.Message);
				Debug.LogException(e);
			}
		}

		/// <summary>
		/// Empties the mesh, rig and material dictionaries, but not textures, and removes every
		/// ItemBase under this object except ci. Object.Destroy only acts after the current frame's
		/// update, so the components still exist for the rest of this frame.
		/// </summary>
		[ExecuteInEditMode]
		public void CleanItem()
		{
			Meshes.Clear();
			Rigs.Clear();
			Materials.Clear();

			ItemBase[] Items = gameObject.GetComponentsInChildren<ItemBase>();
			for (int i = 0; i < Items.Length; i++)
			{
				if (Items[i] == ci)
				{
					continue;
				}
				Destroy(Items[i]);
			}
		}

		/// <summary>
		/// This private overload is the one chosen for the calls in CleanItem and forwards to
		/// Object.Destroy.
		/// </summary>
		private void Destroy(MonoBehaviour mb)
		{
			UnityEngine.Object.Destroy(mb);
		}


		private class ShaderPropertyInfo
		{
			public string Name { get; set; }
			public PropertyType Type { get; set; }
			/// <summary>
			/// Set only for _BumpMap; it is passed to ConvertFromTexture2D as the texture's linear
			/// flag.
			/// </summary>
			public bool Linear { get; set; }

			public enum PropertyType
			{
				Color,
				Float,
				TexEnv,
				Vector,
			};
		};

		//Intended to be used as a hammer to allow player-side serialization 
		//of runtime generated content and materials into the pipeline
		public static PrimitiveMaterial ConvertUnityMaterialToPrimitiveMaterial(Material mat, SerializableDictionary<string, string> textureSlotToGuid = null, bool convertTexturesToSourcePNG = true)
		{
			Shader shader = mat.shader;

			List<ShaderPropertyInfo> shaderPropertySet = new List<ShaderPropertyInfo>();
			//have to manually build from shader code
			if (shader.name == "Bradaza/StandardColorCustomize")
			{
				//float
				shaderPropertySet.Add(new ShaderPropertyInfo { Name = "_Cutoff", Type = ShaderPropertyInfo.PropertyType.Float });

				//texture
				shaderPropertySet.Add(new ShaderPropertyInfo { Name = "_BaseTexture", Type = ShaderPropertyInfo.PropertyType.TexEnv });
				shaderPropertySet.Add(new ShaderPropertyInfo { Name = "_MainTex", Type = ShaderPropertyInfo.PropertyType.TexEnv });
				shaderPropertySet.Add(new ShaderPropertyInfo { Name = "_BumpMap", Type = ShaderPropertyInfo.PropertyType.TexEnv, Linear = true });
				shaderPropertySet.Add(new ShaderPropertyInfo { Name = "_IdTex", Type = ShaderPropertyInfo.PropertyType.TexEnv });
				shaderPropertySet.Add(new ShaderPropertyInfo { Name = "_MetalSmoothAOEmissiveTex", Type = ShaderPropertyInfo.PropertyType.TexEnv });

				//color
				shaderPropertySet.Add(new ShaderPropertyInfo { Name = "_Color0", Type = ShaderPropertyInfo.PropertyType.Color });
				shaderPropertySet.Add(new ShaderPropertyInfo { Name = "_Color1", Type = ShaderPropertyInfo.PropertyType.Color });
				shaderPropertySet.Add(new ShaderPropertyInfo { Name = "_Color2", Type = ShaderPropertyInfo.PropertyType.Color });
				shaderPropertySet.Add(new ShaderPropertyInfo { Name = "_EmissionColor", Type = ShaderPropertyInfo.PropertyType.Color });

				shaderPropertySet.Add(new ShaderPropertyInfo { Name = "_SmoothnessMin", Type = ShaderPropertyInfo.PropertyType.Float });
				shaderPropertySet.Add(new ShaderPropertyInfo { Name = "_Smoothnessmax", Type = ShaderPropertyInfo.PropertyType.Float });
				shaderPropertySet.Add(new ShaderPropertyInfo { Name = "_texcoord", Type = ShaderPropertyInfo.PropertyType.TexEnv });
				shaderPropertySet.Add(new ShaderPropertyInfo { Name = "__dirty", Type = ShaderPropertyInfo.PropertyType.Float });

			}
			else
			{
				Debug.LogError(string.Format("ConvertUnityMaterialToPrimitiveMaterial - Shader:{0} is support with runtime authoring", shader.name));
				throw new Exception("ConvertUnityMaterialToPrimitiveMaterial failed");
			}

			PrimitiveMaterial pmat = new PrimitiveMaterial
			{
				Id = BradazaUtils.GenerateGuid(),
				Name = mat.name,
				NodeName = mat.shader.name,
			};


			int count = shaderPropertySet.Count;
			for (int i = 0; i < count; i++)
			{
				var prop = shaderPropertySet[i];
				string name = prop.Name;
				switch (prop.Type)
				{
					case ShaderPropertyInfo.PropertyType.Color:
						PrimitiveColor pc = new PrimitiveColor();
						Color col = mat.GetColor(name);
						pc.R = col.r;
						pc.G = col.g;
						pc.B = col.b;
						pc.A = col.a;
						pmat.PropertyColors.Add(name, pc);
						break;
					case ShaderPropertyInfo.PropertyType.Float:
						pmat.PropertyFloats.Add(name, mat.GetFloat(name));
						break;
					case ShaderPropertyInfo.PropertyType.TexEnv:
						PrimitiveMaterialTexture pmt = new PrimitiveMaterialTexture();

						// A texture that is not a Texture2D, such as a cubemap, comes back null
						// and is treated like an empty slot.
						Texture2D tex2d = mat.GetTexture(name) as Texture2D;

						Vector2 sc = mat.GetTextureScale(name);
						Vector2 of = mat.GetTextureOffset(name);
						PrimitiveVector2 vsc = new PrimitiveVector2();
						PrimitiveVector2 vof = new PrimitiveVector2();
						vsc.X = sc.x;
						vsc.Y = sc.y;
						vof.X = of.x;
						vof.Y = of.y;

						pmt.Scale = vsc;
						pmt.Offset = vof;

						PrimitiveTextureContainer ptc = new PrimitiveTextureContainer();
						// An empty slot still gets a PropertyTextures entry holding scale and
						// offset but no TextureId.
						if (tex2d != null)
						{
							string texId = null;
							// With a slot map, the slot's recorded guid is reused, and a slot
							// missing from the map gets a new one with a warning. Without a map,
							// every texture gets a new guid.
							if (textureSlotToGuid != null)
							{
								if (!textureSlotToGuid.TryGetValue(name, out texId))
								{
									Debug.LogWarning("Requested name is missing from map, generating new one instead");
									texId = BradazaUtils.GenerateGuid();
								}
							}
							else
								texId = BradazaUtils.GenerateGuid();
							ptc.ConvertFromTexture2D(tex2d, texId, convertTexturesToSourcePNG, prop.Linear);
							PoolTex2D.Instance.Insert(texId, tex2d, ptc);
							// The stored id is read back from the converted container, not taken
							// from texId.
							pmt.TextureId = ptc.TextureData.Id;

							Debug.LogWarning("Created ptc from: " + tex2d.name + " => " + texId);
						}
						pmat.PropertyTextures.Add(name, pmt);
						break;
					case ShaderPropertyInfo.PropertyType.Vector:
						PrimitiveVector4 pv = new PrimitiveVector4();
						Vector4 vec = mat.GetVector(name);
						pv.X = vec.x;
						pv.Y = vec.y;
						pv.Z = vec.z;
						pv.W = vec.w;
						pmat.PropetryVectors.Add(name, pv);
						break;
					default:
						break;
				}
			};

			string[] keywords = mat.shaderKeywords;
			foreach (string keyword in keywords) pmat.UnityKeywords.Add(keyword);

			string[] tagsToLook = new string[] { "Queue", "RenderType", "DisableBatching", "ForceNoShadowCasting", "IgnoreProjector", "CanUseSpriteAtlas", "PreviewType", "LightMode", "PassFlags", "RequireOptions" };
			foreach (string tag in tagsToLook)
			{
				// The sentinel default marks a tag the shader lacks. Any tag whose real value
				// equals the sentinel is dropped too.
				string value = mat.GetTag(tag, true, "NotFoundInShader");
				if (value != "NotFoundInShader") pmat.UnityTags.Add(tag, value);
			}

			return pmat;
		}

		/// <summary>
		/// Applies authored palettes to MaterialItems. It first maps each mesh asset to its submesh
		/// index and material guid, using the SubmeshMap records and ci.SubmeshToMaterialMap. Then
		/// it looks up every palette by its mesh and submesh index. Two MeshItems sharing one Mesh
		/// asset collapse into a single entry, with the later one winning.
		/// </summary>
		internal void InjectColorPaletteData(TupletsMColPaletteContainer data)
		{
			// Create dictionary mapping meshes' material to submesh
			Dictionary<Mesh, Dictionary<int, string>> meshSubmeshMap = new Dictionary<Mesh, Dictionary<int, string>>();
			foreach (MeshItem mesh in Meshes.Values)
			{
				Mesh actualMesh = null;
				if (mesh.SMR != null)
				{
					actualMesh = mesh.SMR.sharedMesh;
				}
				else if (mesh.MF != null)
				{
					actualMesh = mesh.MF.sharedMesh;
				}

				if (actualMesh == null)
				{
					continue;
				}

				Dictionary<int, string> submeshMaterialIds = new Dictionary<int, string>();
				foreach (Tuplet<string, string, int> submesh in mesh.SubmeshMap.Items)
				{
					string submeshId = submesh.First;
					// Every submesh must already have an entry in SubmeshToMaterialMap, from
					// MapSubmeshToMateials or RefreshMaterialsAndTextures; the indexer throws
					// KeyNotFoundException otherwise.
					string materialId = ci.SubmeshToMaterialMap[submeshId];

					submeshMaterialIds[submesh.Third] = materialId;
				}
				meshSubmeshMap[actualMesh] = submeshMaterialIds;
			}

			// Find authored color palettes
			foreach (Tuplet<ColorPaletteReferenceObject, ColorPaletteDataContainer> paletteTuplet in data.Items)
			{
				ColorPaletteReferenceObject refObj = paletteTuplet.item1;
				ColorPaletteDataContainer colors = paletteTuplet.item2;

				// Palettes whose mesh is not among the gathered meshes are skipped.
				if (!meshSubmeshMap.ContainsKey(refObj.parentMesh))
				{
					continue;
				}
				Dictionary<int, string> submeshMaterialIds = meshSubmeshMap[refObj.parentMesh];

				// The palette's submesh index must be one of the mesh's recorded slots, or this
				// indexer throws.
				string materialId = submeshMaterialIds[refObj.subMeshIndex];
				Debug.LogError("guid: " + materialId);
				MaterialItem mat = ci.Materials.Values.Where(item => (item.BradazaGuid == materialId)).FirstOrDefault() as MaterialItem;
				// A guid with no matching MaterialItem in ci.Materials is skipped.
				if (mat == null)
				{
					continue;
				}
				mat.SetColorPaletteData(colors.ColorRegionCount, colors.ColorPaletteOptions);
			}
		}
	}
}
