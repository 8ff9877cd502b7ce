/*
 * Holds one set of eye shader settings in a serializable form, keyed to the eye item and the
 * compound-item instance it modifies. It can be built empty, from the two ids alone, or from a
 * primitive record whose values are copied field by field. EyeItem.GetEyeModifier fills it from a
 * material, and EyeItem.ApplyEyeModifier writes it back.
 */
using System;
using UnityEngine;

namespace Bradaza.Asset
{
    [Serializable]
    public class EyeModifierRecord : ItemModifierRecord
    {
        //Assignment order = R,G,B,A

        public Color ScleraColor;
        public Color IrisColor;
        public Color GlowColor;
        public float PupilDilation;
        public float IrisSize;
        public float ParallaxEffect;
        public float EyeScleraSize;
        public float LimbalRing;
        public float Specular;
        public float Smoothness;
        public float ReflectionTerm;
        public float OverallBrightness;
        public float ScleraShadow;
        public float IrisShadow;
        
        /// <summary>
        /// Leaves every color and float at its default of zero.
        /// </summary>
        public EyeModifierRecord()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="_itemguid">This is the Guid of the EyeItem that this will modify</param>
        /// <param name="_compounditemisntance">This is the CompoundItemInstance Guid of the EyeItem that this will modify</param>
        public EyeModifierRecord(string _itemguid, string _compounditemisntance)
        {
            ModifiedItemGuid = _itemguid;
            ModifiedCompoundItemInstanceId = _compounditemisntance;
        }

        /// <summary>
        /// Converts a primitive record; the two ids come from ItemId and CompoundItemInstanceId.
        /// </summary>
        internal EyeModifierRecord(WelsaDex.Primitives.PrimitiveEyeModifierRecord _pemr)
        {
            ModifiedItemGuid = _pemr.ItemId;
            ModifiedCompoundItemInstanceId = _pemr.CompoundItemInstanceId;

            var _tempColor = new Color();
            // IrisColor is read directly; the sclera and glow colors below are read only when
            // present.
            _tempColor.r = _pemr.IrisColor.R;
            _tempColor.g = _pemr.IrisColor.G;
            _tempColor.b = _pemr.IrisColor.B;
            _tempColor.a = _pemr.IrisColor.A;
            IrisColor = _tempColor;

            var _tempColor2 = new Color();
            // A missing sclera color leaves the default Color with zero alpha, which
            // ApplyEyeModifier then skips on the advanced shader.
            if (_pemr.ScleraColor != null)
            {
                _tempColor2.r = _pemr.ScleraColor.R;
                _tempColor2.g = _pemr.ScleraColor.G;
                _tempColor2.b = _pemr.ScleraColor.B;
                _tempColor2.a = _pemr.ScleraColor.A;
            }
            ScleraColor = _tempColor2;

            var _tempColor3 = new Color();
            // Same fallback for a missing glow color: zero alpha, so it is not applied.
            if (_pemr.GlowColor != null)
            {
                _tempColor3.r = _pemr.GlowColor.R;
                _tempColor3.g = _pemr.GlowColor.G;
                _tempColor3.b = _pemr.GlowColor.B;
                _tempColor3.a = _pemr.GlowColor.A;
            }
            GlowColor = _tempColor3;

            // Floats are copied as given; any that are zero are later ignored by ApplyEyeModifier
            // on the advanced shader.
            PupilDilation = _pemr.PupilDilation;
            ParallaxEffect = _pemr.ParallaxEffect;
            EyeScleraSize = _pemr.EyeScleraSize;
            Specular = _pemr.Specular;
            Smoothness = _pemr.Smoothness;
            ReflectionTerm = _pemr.ReflectionTerm;
            OverallBrightness = _pemr.OverallBrightness;
            ScleraShadow = _pemr.ScleraShadow;
            IrisShadow = _pemr.IrisShadow;
            IrisSize = _pemr.IrisSize;
            LimbalRing = _pemr.LimbalRing;
        }
    }
}
