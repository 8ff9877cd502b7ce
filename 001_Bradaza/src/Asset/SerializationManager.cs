/*
 * Turns the live avatar into a PrimitiveAvatarSchematic wrapped in a
 * PrimitiveAvatarSchematicContainer for saving. Each Collect method reads one aspect of the avatar
 * (morph values, material overrides on skinned meshes, eye settings or decals) and converts it
 * into protobuf records. SerializeAvatarToPrimitive calls them in turn and adds ids, scale, linked
 * assets, the ReadOnly flag and an optional thumbnail. ReadOnly must be set before serializing to
 * take effect, and serializing can replace the avatar's thumbnail texture with the one returned by
 * TextureUtilities.GetReadableTexture.
 */
using UnityEngine;
using System.Security.Cryptography;
using System.Collections.Generic;
using UnityEngine.Rendering;
using WelsaDex.Primitives;
using Bradaza.Utils;
using Bradaza.Utils.ExtensionMethods;
using Google.Protobuf;
using Bradaza.Serialization;
using Bradaza.Asset;

namespace Bradaza.Asset
{
    /// <summary>   This manager is responsible for serializing avatar data - in other words, consolidating all the avatar data
    ///             at load/save time to produce primitives.
    /// </summary>
    internal class SerializationManager : AvatarManagerBase
    {
        /// <summary>False by default, if true will set readonly state of the bundle when ready for bundle export.</summary>
        internal bool ReadOnly = false;

        /// <summary>   Constructor. </summary>
        ///
        /// <param name="avatarItem">   The avatar item. </param>
        internal SerializationManager(AvatarItem avatarItem) : base(avatarItem)
        {
        }
        
        /// <summary>   Collect morphable records. </summary>
        ///
        /// <returns>   A List of morph records. </returns>
        internal List<PrimitiveMorphRecord> CollectMorphableRecords()
        {
            // One record per morphable item from the morphable manager; Id and MorphId both hold
            // the morphable's guid, and AssetHash always holds the base figure's guid, so every
            // record from one call points at the same figure.
            var results = new List<PrimitiveMorphRecord>();
            var morphables = avatarItem.MorphableManager.GetAllMorphableItems(false, false);

            foreach (var morphable in morphables)
            {
                var record = new PrimitiveMorphRecord();
                record.Id = morphable.BradazaGuid;
                record.AssetHash = avatarItem.BodyManager.BaseFigure.BradazaGuid;
                record.MorphId = morphable.BradazaGuid;
                record.Value = morphable.Value;
                UnityEngine.Debug.Log("CollectMorphableRecords morph record: " + record.MorphId + " => " + record.Value + " name: " + morphable.BradazaName);

                results.Add(record);
            }

            return results;
        }

        /// <summary>   Collect material modifier records. </summary>
        ///
        /// <returns>   A List of MaterialModifierRecord. </returns>
        internal List<PrimitiveMaterialModifierRecord> CollectMaterialModifierRecords()
        {
            // Probes, for every material of every SkinnedMeshRenderer under the avatar, numbered
            // properties such as _Color0 to _Color4, _Emission0, _Metal0 and _Gloss0. A material
            // yields a record only if at least one property holds a usable value, and each record
            // gets a freshly generated Id, so ids differ between saves of the same avatar.
            var results = new List<PrimitiveMaterialModifierRecord>();

            var items = this.avatarItem.GetComponentsInChildren<MeshItem>();
            List<string> propBaseTypes = new List<string> { "Color", "Emission", "Metal", "Gloss" };
            // Sub-material index range probed for each property family: 0 to 4.
            uint MAX_SUBMESHES = 5;

            foreach (MeshItem item in items)
            {
                // MeshItems without a SkinnedMeshRenderer contribute nothing.
                var smr = item.GetComponent<SkinnedMeshRenderer>();

                if (smr != null)
                {
                    // sharedMaterials reads the materials without creating per-renderer copies.
                    var mats = smr.sharedMaterials;

                    for (int matIdx = 0; matIdx < mats.Length; matIdx++)
                    {
                        var matInstance = mats[matIdx];
                        // Update the record if...any property has a change. Only touch the data if it has a valid value
                        bool changesFound = false;
                        // Colors, Emissions, Metals and Glosses are keyed by sub-material index,
                        // so only indices that held a usable value appear.
                        var record = new PrimitiveMaterialModifierRecord();
                        foreach (var propBase in propBaseTypes)
                        {
                            for (uint i = 0; i < MAX_SUBMESHES; i++)
                            {
                                string matProp = "";

                                if (propBase == "Color")
                                {
                                    // Only the color family asks MeshItem for a shader-specific
                                    // name; the other families always use the numbered form.
                                    matProp = MeshItem.GetSubMaterialColorProperty(matInstance, (int)i);

                                    Debug.Log("CollectMaterialModifierRecords color: " + matInstance.shader.name + ", index: " + i + ", matProp: " + matProp);

                                    // Falls back to the "_Color" name form, e.g. slot 1 gives
                                    // "_Color1", when the shader reports no color property or
                                    // the material lacks it.
                                    if (string.IsNullOrEmpty(matProp) ||
                                        !matInstance.HasProperty(matProp))
                                    {
                                        matProp = "_" + propBase + i;
                                    }
                                }
                                else
                                {
                                    matProp = "_" + propBase + i;
                                }

                                // Properties absent from the material are skipped, so a material
                                // with only _Color0 yields at most one color entry.
                                if (matInstance.HasProperty(matProp))
                                {
                                    switch (propBase)
                                    {
                                        case "Color":
                                            {
                                                var color = matInstance.GetColor(matProp);
                                                // Alpha 0 counts as unset: (1,0,0,0) is skipped
                                                // while (1,0,0,0.5) is stored.
                                                if (color.a > 0.0f)
                                                {
                                                    record.Colors[i] = color.FromColor();
                                                    changesFound = true;
                                                }
                                                break;
                                            }

                                        case "Emission":
                                            {
                                                // Emission follows the same alpha rule as Color,
                                                // e.g. black with alpha 1 is still stored.
                                                var color = matInstance.GetColor(matProp);
                                                if (color.a > 0.0f)
                                                {
                                                    record.Emissions[i] = color.FromColor();
                                                    changesFound = true;
                                                }
                                                break;
                                            }

                                        case "Metal":
                                            {
                                                var value = matInstance.GetFloat(matProp);
                                                // Negative floats count as unset, e.g. -1 is skipped
                                                // while 0 is stored.
                                                if (value >= 0.0f)
                                                {
                                                    record.Metals[i] = value;
                                                    changesFound = true;
                                                }
                                                break;
                                            }

                                        case "Gloss":
                                            {
                                                var value = matInstance.GetFloat(matProp);
                                                if (value >= 0.0f)
                                                {
                                                    record.Glosses[i] = value;
                                                    changesFound = true;
                                                }
                                                break;
                                            }
                                    }
                                }
                            }
                        }

                        if (changesFound)
                        {
                            // The material's slot index is mapped to the submesh guid that the
                            // record refers to.
                            var submeshMapRecord = item.SubmeshMap.FromSlot(matIdx);
                            record.Id = BradazaUtils.GenerateGuid();
                            record.MeshId = item.BradazaGuid;
                            record.SubmeshId = submeshMapRecord.GUID;

                            results.Add(record);
                        }
                    }
                }
            }
            return results;
        }

        /// <summary>   Collect eye records. </summary>
        ///
        /// <returns>   A List of EyeModifierRecord. </returns>
        internal List<PrimitiveEyeModifierRecord> CollectEyeRecords()
        {
            // Returns an empty list, not null, when the avatar has no modifier list.
            var results = new List<PrimitiveEyeModifierRecord>();

            if (avatarItem.Modifiers == null)
            {
                return results;
            }

            foreach (var modifier in avatarItem.Modifiers)
            {
                // Exact type match: instances of types derived from EyeModifierRecord are skipped
                // as well as other modifier kinds.
                if (modifier.GetType() != typeof(EyeModifierRecord))
                {
                    continue;
                }
                var record = modifier as EyeModifierRecord;
                var serializedRecord = new PrimitiveEyeModifierRecord();
                serializedRecord.ItemId = record.ModifiedItemGuid;
                serializedRecord.CompoundItemInstanceId = record.ModifiedCompoundItemInstanceId;

                // Unity colors are copied channel by channel into PrimitiveColor for the iris,
                // sclera and glow; the scalar eye settings below are copied unchanged.
                PrimitiveColor primIrisColor = new PrimitiveColor();
                primIrisColor.R = record.IrisColor.r;
                primIrisColor.G = record.IrisColor.g;
                primIrisColor.B = record.IrisColor.b;
                primIrisColor.A = record.IrisColor.a;

                PrimitiveColor primScleraColor = new PrimitiveColor();
                primScleraColor.R = record.ScleraColor.r;
                primScleraColor.G = record.ScleraColor.g;
                primScleraColor.B = record.ScleraColor.b;
                primScleraColor.A = record.ScleraColor.a;

                PrimitiveColor primGlowColor = new PrimitiveColor();
                primGlowColor.R = record.GlowColor.r;
                primGlowColor.G = record.GlowColor.g;
                primGlowColor.B = record.GlowColor.b;
                primGlowColor.A = record.GlowColor.a;

                serializedRecord.IrisColor = primIrisColor;
                serializedRecord.ScleraColor = primScleraColor;
                serializedRecord.GlowColor = primGlowColor;
                serializedRecord.IrisShadow = record.IrisShadow;
                serializedRecord.IrisSize = record.IrisSize;
                serializedRecord.LimbalRing = record.LimbalRing;
                serializedRecord.PupilDilation = record.PupilDilation;
                serializedRecord.ParallaxEffect = record.ParallaxEffect;
                serializedRecord.EyeScleraSize = record.EyeScleraSize;
                serializedRecord.Specular = record.Specular;
                serializedRecord.Smoothness = record.Smoothness;
                serializedRecord.ReflectionTerm = record.ReflectionTerm;
                serializedRecord.OverallBrightness = record.OverallBrightness;
                serializedRecord.ScleraShadow = record.ScleraShadow;

                results.Add(serializedRecord);
            }

            return results;
        }

        /// <summary>   Collect decal records. </summary>
        ///
        /// <returns>   A List of PrimitiveDecalRecord. </returns>
        internal List<PrimitiveDecalRecord> CollectDecalRecords()
        {
            var results = new List<PrimitiveDecalRecord>();

            // Get all the decals parented in the scene
            var decals = this.avatarItem.GetComponentsInChildren<DecalItem>();
            // GetComponentsInChildren without includeInactive leaves out decals on inactive
            // GameObjects; the checks below also drop disabled components and decals without a
            // guid.
            foreach (var decal in decals)
            {
                if (!decal.enabled)
                {
                    continue;
                }

                if (string.IsNullOrEmpty(decal.BradazaGuid))
                {
                    continue;
                }
                
                PrimitiveDecalRecord record = new PrimitiveDecalRecord();
                record.ItemId = decal.BradazaGuid;
                record.Layer = decal.Layer;
                record.Strength = decal.Strength;
                record.MeshId = decal.MeshId;
                // Each color is stored under its key cast to an unsigned index in the record's
                // Colors map.
                foreach (var color in decal.Colors)
                {
                    uint index = (uint)color.Key;

                    record.Colors[index] = color.Value.FromColor();
                }

                results.Add(record);
            }

            return results;
        }

        
        /// <summary>   Serialize avatar to Primitive. </summary>
        ///
        /// <returns>   A Primitive. </returns>
        internal Primitive SerializeAvatarToPrimitive()
        {
            // Runs every Collect method once and copies the results into one schematic; the
            // container, not the bare schematic, is returned.
            var primitiveContainer = new PrimitiveAvatarSchematicContainer();
            var primitive = new PrimitiveAvatarSchematic();

            //ids and meta
            primitive.Id = this.avatarItem.BradazaGuid;
            primitive.Name = this.avatarItem.BradazaName;

            //readonly bundle option
            primitive.ReadOnly = this.ReadOnly;

            // We are saving the XYZ to match how it is stored being a Vector3.
            var scale = new PrimitiveVector3();
            // Each axis gets HeightScale when height scaling is on and 0 otherwise, e.g. 1.1 gives
            // (1.1, 1.1, 1.1); 0 thus stands for scaling off.
            scale.X = avatarItem.BodyManager.HeightScaleEnabled ? avatarItem.BodyManager.HeightScale : 0.0f;
            scale.Y = avatarItem.BodyManager.HeightScaleEnabled ? avatarItem.BodyManager.HeightScale : 0.0f;
            scale.Z = avatarItem.BodyManager.HeightScaleEnabled ? avatarItem.BodyManager.HeightScale : 0.0f;
            // True only when height scaling is enabled and also set to ignore morphables.
            primitive.ScaleIgnoresMorphable = avatarItem.BodyManager.HeightScaleEnabled && avatarItem.BodyManager.HeightScaleIgnoresMorphables;
            primitive.Scale = scale;
            
            // Here we will persist any assets that we need to link to, as well as links we persist
            //load the context objects into primitive.AvatarAssets
            foreach (var kvp in this.avatarItem.CompoundManager.ContentList)
            {
                // Maps each content item's instance id to its guid; MapField.Add throws if two
                // items share an instance id.
                primitive.AvatarAssets.Add(kvp.Value.BradazaInstanceId, kvp.Value.BradazaGuid);
            }

            // Gather all the data into records that we can then serialize and include in the file
            var morphables = CollectMorphableRecords();
            // Morph, material, eye and decal data are gathered in that order, and each Collect
            // call walks the avatar afresh.
            primitive.ActiveMorphs.AddRange(morphables);

            var materialModifiers = CollectMaterialModifierRecords();
            primitive.MaterialModifiers.AddRange(materialModifiers);

            // let's add the eye records from the avatar - originalf ormat was a collection, but we've opted for one set so now reads easier without list 
            var eyeModifiers = CollectEyeRecords();
            // With several eye modifiers only the first collected is stored; with none,
            // EyeModifier is left unset.
            if (eyeModifiers.Count > 0)
                primitive.EyeModifier = eyeModifiers[0];

            // Add the decals from the avatar
            var decals = CollectDecalRecords();
            primitive.DecalRecords.AddRange(decals);

            // temporary addition of thumbnail
            if (avatarItem.Thumbnail != null)
            {
                // Only copy the data if the texture is not already readable in the correct format
                if (avatarItem.Thumbnail.format != TextureFormat.RGBA32 &&
                    avatarItem.Thumbnail.format != TextureFormat.RGB24)
                {
                    // The returned texture replaces avatarItem.Thumbnail itself, so the avatar
                    // keeps the converted texture after serializing.
                    avatarItem.Thumbnail = TextureUtilities.GetReadableTexture(avatarItem.Thumbnail, TextureFormat.RGB24, false, false, true, true);
                }

                PrimitiveThumbnail thumbnail = new PrimitiveThumbnail();
                // Width and height are read after any conversion above.
                thumbnail.Width = avatarItem.Thumbnail.width;
                thumbnail.Height = avatarItem.Thumbnail.height;
                // Format records the texture format after any conversion, while RawData holds
                // JPG-encoded bytes, so the two describe different things.
                thumbnail.Format = (int)avatarItem.Thumbnail.format;
                // The JPG bytes are copied into an immutable ByteString.
                thumbnail.RawData = ByteString.CopyFrom(avatarItem.Thumbnail != null ? avatarItem.Thumbnail.EncodeToJPG() : new byte[] { });

                primitive.ItemThumbnail = thumbnail;
            }

            primitiveContainer.AvatarSchematicData = primitive;
            return primitiveContainer;
        }
    }
}
