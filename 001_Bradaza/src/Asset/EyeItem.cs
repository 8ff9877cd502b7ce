/*
 * Groups a left and right eye mesh into one compound eye item that reports itself as an eye
 * primitive, and reads and writes the eye shader's settings. Shaders whose name contains
 * "EyeAdvanced_LOD0" expose the full set of iris, sclera and lighting parameters. Shaders named
 * "Bradaza/Eyes" expose only a primary color. All material reads and writes go through the left
 * mesh's renderer. ApplyColor and ClearColor find the "Bradaza/Eyes" slot when no slot is given,
 * then hand the work to the left MeshItem.
 */
using System;
using UnityEngine;

using Bradaza.Utils;

namespace Bradaza.Asset
{
    /// <summary>
    /// This class represents an individual Eye Item in Bradaza.
    /// </summary>
    public class EyeItem : CompoundItem, IBradazaItemCompatabilityInterface, IColorInterface
    {
        /// <summary>
        /// Fixed type marker, so callers treat this compound item as an eye primitive whatever its
        /// contents.
        /// </summary>
        public override WelsaDex.Primitives.BradazaPrimitiveType PrimitiveType
        {
            get 
            {
                return WelsaDex.Primitives.BradazaPrimitiveType.PrimEye;
            }
        }

        /// <summary>
        /// Eyes carry no schematic classification, so this always reports Unknown.
        /// </summary>
        public override WelsaDex.Primitives.SchematicType SchematicType
        {
            get
            {
                return WelsaDex.Primitives.SchematicType.Unknown;
            }
        }

        /// <summary>
        /// Exactly two slots: index 0 holds the left eye and index 1 the right. LeftMesh and
        /// RightMesh read and write these slots, and Unity serializes the array with the component.
        /// </summary>
        [SerializeField]
        internal MeshItem[] _eyes = new MeshItem[2];
        public MeshItem LeftMesh
        {
            get { return _eyes[0]; }
            set { _eyes[0] = value; }
        }
        public MeshItem RightMesh
        {
            get { return _eyes[1]; }
            set { _eyes[1] = value; }
        }

        /// <summary>
        /// Optional rig this eye pair is bound to; Mapped is derived from whether it is set.
        /// </summary>
        [SerializeField]
        internal RigItem Rig;
        internal bool Mapped
        {
            get
            {
                // True exactly when no Rig is assigned, false once one is.
                return Rig == null ? true : false;
            }
        }
        /// <summary>
        /// Plain flag with no logic attached here; callers set and read it through DirtyMorph.
        /// </summary>
        private bool _dirtymorph;
        public bool DirtyMorph
        {
            get { return _dirtymorph; }
            set { _dirtymorph = value; }
        }

        public bool Compatible(CompoundItem _ci)
        {
            // Compatibility with another compound item rests only on the inherited rig check.
            if (RigCompatible(_ci))
                return true;
            else
                return false;
        }

        public bool Compatible(string _guid)
        {
            // A guid is compatible when it is a key of either the Rigs or the Meshes dictionary.
            // Rigs are searched first, and each loop stops at the first match.
            foreach (string _g in Rigs.Keys)
                if (_g == _guid)
                    return true;
            foreach (string _g in Meshes.Keys)
                if (_g == _guid)
                    return true;
            return false;
        }

        #region Fields, Base Class Overrides
        /// <summary>
        /// Eyes drive no rig targets here; the body is empty.
        /// </summary>
        public override void DriveRigTargets(PostDriveRigTargets callback = null, int parentJobId = -1)
        {
        }
        #endregion Fields, Base Class Overrides

        /// <summary>
        /// Sets the TextureWrapMode of the main texture on a FancyEye model
        /// to Clamp and applies the change
        /// </summary>
        internal void FixFancyEyeTextures()
        {
            //We're only using the first renderer, because it should be the only renderer in the model
            Material mat = LeftMesh.SMR.sharedMaterials[0];
            // Only advanced-eye shaders are changed; any other shader on slot 0 leaves the texture
            // as it was.
            if (mat.shader.name.Contains("EyeAdvanced_LOD0"))
            {
                Texture2D ucoloredRT = (Texture2D)mat.mainTexture;
                if (ucoloredRT != null)
                {
                    // Clamp stops the main texture from repeating past the edges of its UV range.
                    ucoloredRT.wrapMode = TextureWrapMode.Clamp;
                    ucoloredRT.Apply();
                }
            }
        }

        /// <summary>
        /// Applies an EyeModifier to the EyeItem
        /// </summary>
        /// <param name="_modifier"></param>
        internal void ApplyEyeModifier(EyeModifierRecord _modifier)
        {
            //We're only using the first renderer, because it should be the only renderer in the model
            Material mat = LeftMesh.SMR.sharedMaterials[0];
            // Each setting below is written only when it is above zero, or, for colors, when alpha
            // is above zero. A modifier with zeroed fields therefore leaves those shader values as
            // they were; for example, IrisSize 0 keeps the material's current _irisSize.
            if (mat.shader.name.Contains("EyeAdvanced_LOD0"))
            {
                if(_modifier.ScleraColor.a > 0)
                {
                    mat.SetColor("_scleraColor",_modifier.ScleraColor);
                }
                if (_modifier.IrisColor.a > 0)
                {
                    mat.SetColor("_irisColor", _modifier.IrisColor);
                }
                if (_modifier.GlowColor.a > 0)
                {
                    mat.SetColor("_illumColor", _modifier.GlowColor);
                }
                if (_modifier.IrisShadow > 0)
                {
                    mat.SetFloat("_irisShadowAmt", _modifier.IrisShadow);
                }
                if (_modifier.IrisSize > 0)
                {
                    mat.SetFloat("_irisSize", _modifier.IrisSize);
                }
                if (_modifier.LimbalRing > 0)
                {
                    mat.SetFloat("_limbus", _modifier.LimbalRing);
                }
                if (_modifier.PupilDilation > 0)
                {
                    mat.SetFloat("_pupilSize", _modifier.PupilDilation);
                }
                if (_modifier.ParallaxEffect > 0)
                {
                    mat.SetFloat("_parallax", _modifier.ParallaxEffect);
                }
                if (_modifier.EyeScleraSize > 0)
                {
                    mat.SetFloat("_scleraSize", _modifier.EyeScleraSize);
                }
                if(_modifier.Specular > 0)
                {
                    mat.SetFloat("_specsize", _modifier.Specular);
                }
                if (_modifier.Smoothness > 0)
                {
                    mat.SetFloat("_smoothness", _modifier.Smoothness);
                }
                if (_modifier.ReflectionTerm > 0)
                {
                    mat.SetFloat("_reflectTerm", _modifier.ReflectionTerm);
                }
                if (_modifier.OverallBrightness > 0)
                {
                    mat.SetFloat("_brightShift", _modifier.OverallBrightness);
                }
                if (_modifier.ScleraShadow > 0)
                {
                    mat.SetFloat("_scleraShadowAmt", _modifier.ScleraShadow);
                }
            }
            else if(mat.shader.name.Contains("Bradaza/Eyes"))
            {
                // This shader family takes only a primary color, so the iris color is written
                // unconditionally, even with zero alpha.
                mat.SetColor("_ColorPrimary", _modifier.IrisColor);
            }
        }

        /// <summary>
        /// Gets an EyeModifier based on the current EyeItems properties
        /// </summary>
        /// <returns></returns>
        public EyeModifierRecord GetEyeModifier()
        {
            // Stays null until a supported shader is found; null is also returned when none of the
            // left eye's materials match.
            EyeModifierRecord _result = null;

            foreach (var rend in LeftMesh.SMR.sharedMaterials)
            {
                // Matches by substring, so any shader whose name contains this text counts. Every
                // advanced property is copied, including zero values.
                if (rend.shader.name.Contains("EyeAdvanced_LOD0"))
                {
                    _result = new EyeModifierRecord(this.BradazaGuid, BradazaInstanceId);

                    _result.IrisColor = rend.GetColor("_irisColor");
                    _result.IrisShadow = rend.GetFloat("_irisShadowAmt");
                    _result.IrisSize = rend.GetFloat("_irisSize");
                    _result.LimbalRing = rend.GetFloat("_limbus");
                    _result.ScleraColor = rend.GetColor("_scleraColor");
                    _result.GlowColor = rend.GetColor("_illumColor");
                    _result.PupilDilation = rend.GetFloat("_pupilSize");
                    _result.ParallaxEffect = rend.GetFloat("_parallax");
                    _result.EyeScleraSize = rend.GetFloat("_scleraSize");
                    _result.Specular = rend.GetFloat("_specsize");
                    _result.Smoothness = rend.GetFloat("_smoothness");
                    _result.ReflectionTerm = rend.GetFloat("_reflectTerm");
                    _result.OverallBrightness = rend.GetFloat("_brightShift");
                    _result.ScleraShadow = rend.GetFloat("_scleraShadowAmt");
                }
                else if(rend.shader.name.Equals("Bradaza/Eyes"))
                {
                    _result = new EyeModifierRecord(this.BradazaGuid, BradazaInstanceId);
                    _result.IrisColor = rend.GetColor("_ColorPrimary");
                }
                // Returns on the first matching material in slot order, so later materials are
                // never read.
                if (_result != null)
                    return _result;
            }
            return null;
        }

        /// <summary>
        /// Internal call to locate the correct material slot using the Bradaza/Eyes shader name
        /// </summary>
        /// <returns></returns>
        protected int FindEyesMaterialSlot()
        {
            // The value is -1 when no left-eye material uses the exact "Bradaza/Eyes" shader.
            int foundMaterialSlot = -1;
            var sharedMaterials = LeftMesh.SMR.sharedMaterials;
            // Example: with left-eye shaders [skin, Bradaza/Eyes, Bradaza/Eyes], the loop stops at
            // slot 1 and returns 1.
            for (int currentMaterialSlot = 0; currentMaterialSlot < sharedMaterials.Length; ++currentMaterialSlot)
            {
                if (sharedMaterials[currentMaterialSlot].shader.name.Equals("Bradaza/Eyes"))
                {
                    foundMaterialSlot = currentMaterialSlot;
                    break;
                }
            }
            return foundMaterialSlot;
        }


        /// <summary>
        /// Looks for the material with Bradaza/Eyes shaders on left eye
        /// </summary>
        /// <param name="color"></param>
        /// <param name="subMaterialSlot"></param>
        /// <param name="materialSlot"></param>
        /// <returns></returns>
        public override bool ApplyColor(Color color, int subMaterialSlot = 0, int materialSlot = -1)
        {
			// -1, the default, means "look it up"; any other value is used as an explicit slot.
			if (materialSlot == -1)
            {
                materialSlot = FindEyesMaterialSlot();
            }
            if (materialSlot < 0)
            {
                // No exact "Bradaza/Eyes" material was found, so nothing is colored and false is
                // returned.
                return false;
            }

			// Only the left mesh is colored; this call does not touch the right mesh.
			var r = LeftMesh.ApplyColor(color, subMaterialSlot, materialSlot);
            return r;
        }

		/// <summary>
		/// Looks for the material with Bradaza/Eyes shaders on left eye
		/// </summary>
		/// <param name="subMaterialSlot"></param>
		/// <param name="materialSlot"></param>
		/// <returns></returns>
		public override bool ClearColor(int subMaterialSlot = 0, int materialSlot = -1)
		{
			if (materialSlot == -1)
			{
				// Same slot lookup as ApplyColor, but without the early return, so the looked-up
				// value goes straight to the left mesh.
				materialSlot = FindEyesMaterialSlot();
			}

			// Only the left mesh is cleared, and its result is returned unchanged.
			var r = LeftMesh.ClearColor(subMaterialSlot, materialSlot);
			return r;
		}
	}
}
