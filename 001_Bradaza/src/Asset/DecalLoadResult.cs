using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Bradaza.Utils.ExtensionMethods;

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
        /// Defines the result of the DecalLoadJob class operation (api interaction)
        /// </summary>
        public class DecalLoadResult
        {
            /// <summary>
            /// This is the container filled by the job with the net result.
            /// This is the preferred "end result" of the job's work so users
            /// can configure and get results without having to work through the shims.
            /// </summary>
            public DecalItem decalItem;

            /// <summary>
            /// Primitive data that was pulled from the API
            /// </summary>
            internal PrimitiveDecalContainer container;

            /// <summary>
            /// Save the GUID
            /// </summary>
            internal string guid;

            /// <summary>
            /// Specify eviction of decals that conflict based on tags
            /// </summary>
            private bool autoEvict;

            /// <summary>
            /// Optionally specified before result is populated
            /// Used to decorate the instance
            /// </summary>
            private WelsaDex.Primitives.PrimitiveDecalRecord pdr;

            /// <summary>
            /// Contains results for all materials that are returned
            /// </summary>
            internal List<MaterialLoadJob.MaterialLoadResult> uMats
                = new List<MaterialLoadJob.MaterialLoadResult>();

			/// <summary>
			/// pdr may be null. In that case LinkWithMeshItem takes layer and colors from tags and
			/// materials instead of from the record.
			/// </summary>
			internal DecalLoadResult(string guid, bool autoEvict, WelsaDex.Primitives.PrimitiveDecalRecord pdr)
            {
                this.guid = guid;
                this.autoEvict = autoEvict;
                this.pdr = pdr;
            }

            /// <summary>
            /// Use this to access all of the meshItemIds this decal will be affecting
            /// </summary>
            public List<string> meshItemIds
            {
                get
                {
                    List<string> retVal = new List<string>();

					// There is one entry per material target. Duplicate mesh ids are kept, and
					// container must already be set by the fetch.
					foreach (var x in container.primitiveDecal.MaterialTargets)
						retVal.Add(x.MeshId);

					return retVal;
				}
            }

            /// <summary>
            /// This is implemented because of the fact that the load job will
            /// not always be bound to the MeshItem... instead users can call
            /// API shims with a GameObject.  Consequently we will hook it up if we can
            /// Typically using tags and other user supplied information (such as color palette)
            /// </summary>
            /// <param name="mi"></param>
            public void LinkWithMeshItem(MeshItem mi)
            {
                // An existing DecalItem with the same guid on this object is reused, so a second
                // load of one decal does not stack components.
                if (decalItem == null)
                {
                    // mi is dereferenced here, so a null MeshItem (a gameObject with no MeshItem)
                    // throws.
                    DecalItem[] dis = mi.GetComponents<DecalItem>();
                    foreach (var di in dis)
                    {
                        if (di.BradazaGuid == guid)
                        {
                            decalItem = di;
                            break;
                        }
                    }
                }

				if (decalItem == null)
				{
                    // doesn't already exist; create it
                    decalItem = mi.gameObject.AddComponent<DecalItem>();
                }

				// set DecalData
				decalItem.DecalData = container;

				// set DecalTags
				foreach(var x in container.primitiveDecal.CategoriesRegions)
				{
					// Tags are appended without checking for duplicates, so relinking an existing
					// DecalItem adds its categories again.
					decalItem.Tags.Add(x);
				}

                //
                // this is where we need to fill out the color data, 
                // uMaterial, layer, and blend mode
                //

                decalItem.InitializeColorPaletteOptions(1);


                // The index i pairs each target with uMats[i]. If uMats holds fewer entries than
                // there are targets, this throws.
                int i = 0;
				foreach (var x in container.primitiveDecal.MaterialTargets)
				{
                    Material uMat = uMats[i].unityMaterial;
                    string key = x.SubmeshId;
                    // A key is a submesh id, so two targets on the same submesh leave only the
                    // last material.
                    decalItem.DecalMaterials[key] = uMat;

                    //
                    // This is strange - I have to do it here because of a naming error
                    // in MCS-SDK.  
                    //
                    // We want the lib level material id's not the SDK ids
                    //
                    decalItem.materialReferences.Add(x.Material.Id);

                    //
                    // get decal textures for ref
                    //
                    foreach(var y in x.Material.PropertyTextures)
                    {
                        if(!string.IsNullOrEmpty(y.Value.TextureId))
						{
                            decalItem.textureReferences.Add(y.Value.TextureId);
                            // The texture id is recorded in textureReferences before it is
                            // released from the pool, which keeps the id tracked on the decal.
                            Utils.PoolTex2D.Instance.Release(y.Value.TextureId);
						}                        
                    }
                    
                    MaterialTarget mt = new MaterialTarget();
                    mt.meshId = x.MeshId;
                    mt.submeshId = x.SubmeshId;
                    mt.materialBlendingFunction = x.MaterialBlendingFunction;
                    mt.materialBlendingFunctionNormal = x.MaterialBlendingFunctionNormal;
                    mt.materialTintMode = x.MaterialTintMode;
                    mt.materialTintUserChoiceDisabled = x.MaterialTintUserChoiceDisabled;
                    decalItem.materialTargets.Add(mt);

                    var r = new ColorPaletteDataContainer();
                    r.ColorRegionCount = x.Material.TintableRegionsCount;
                    foreach(var y in x.Material.TintablePaletteChoices)
                    {
                        r.ColorPaletteOptions.Add(ColorPaletteUtils.ConvertPrimitivePaletteChoiceToPaletteItem(y));
                    }
                    // Palette data is stored by target index i together with its Unity material.
                    decalItem.InsertColorPaletteOptionData(i, uMat, r);

                    i++;
				}                

                //
                // Starting defaults (shader weaknesses)
                //
                if (container.primitiveDecal.DefaultLayer > 0)
                    decalItem.Layer = container.primitiveDecal.DefaultLayer;
                // Record defaults apply only when positive, so zero leaves the component's current
                // value. The pdr branch below may overwrite them.
                if (container.primitiveDecal.DefaultStrength > 0)
                    decalItem.Strength = container.primitiveDecal.DefaultStrength;

                if(pdr != null)
                {
                    // Saved record values override the defaults without checks. A stored strength
                    // of 0 is caught by the check below.
                    decalItem.Strength = pdr.Strength;
                    decalItem.Layer = pdr.Layer;

                    foreach(var dclr in pdr.Colors)
                    {
                        // The color key is used directly as an index into Colors, so keys must lie
                        // within the palette size.
                        int index = (int)dclr.Key;
                        decalItem.Colors[index] = dclr.Value.ToColor();
                    }
                }
                else
                {
                    // if the layer is 0 and this decal is a detail layer, set it to correct number.
                    float defaultStrength = DecalItem.GetDefaultLayerFromTags(decalItem.Tags);
                    // Without a saved record, the layer always comes from the tags and replaces
                    // any DefaultLayer set above.
                    decalItem.Layer = defaultStrength;
                    decalItem.CopyMaterialIntoColorData();
                }   

                // check for negative strengths (this should never happen!)
                if(decalItem.Strength <= 0)
                {
                    // A strength of zero or less is forced to 1 so the decal stays visible.
                    Debug.LogWarning("decal strength is 0, this is probably a bug, setting to 1");
                    decalItem.Strength = 1; // for safety
                }

                // color handling
                decalItem.SyncColorsIntoMaterial();

                // pump up the volume
                decalItem.Init();

                // Finally, evict previous conflicting decals if set
                if (autoEvict)
                {
                    // Eviction runs last, after Init, so conflicts are judged on the fully set-up
                    // decal.
                    decalItem.RemoveConflictingDecals();
                }
            }
        }
    }
}
