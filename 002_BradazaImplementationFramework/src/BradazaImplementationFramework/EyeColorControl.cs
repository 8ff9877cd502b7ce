using System.Collections.Generic;
using Bradaza.Asset;
using UnityEngine;

namespace BradazaImplementationFramework
{
    /// <summary>
    /// The eye styles of the Eye Style sub-category. Each figure's eyes as first loaded are its
    /// default style: GetDefaultEyeMod reads them from the current avatar's eyes the first time and
    /// keeps that record, by the eye item's guid, for later resets.
    /// </summary>
    public static class EyeColorControl
    {
        static readonly Dictionary<string, EyeModifierRecord> defaultEyeMods = new Dictionary<string, EyeModifierRecord>();

        /// <summary>Guids of the eye items whose style is known.</summary>
        public static List<string> GetEyeRecordGuids()
        {
            return new List<string>(defaultEyeMods.Keys);
        }

        /// <summary>Null when the current avatar has no eyes with a known eye shader.</summary>
        public static EyeModifierRecord GetDefaultEyeMod()
        {
            var avatar = BradazaAppManager.GetCurrentAvatarItem();
            var eyes = avatar != null && avatar.BodyManager.BaseFigure != null ? avatar.BodyManager.BaseFigure.Eyes : null;
            if (eyes == null)
            {
                return null;
            }
            if (!defaultEyeMods.TryGetValue(eyes.BradazaGuid, out var record))
            {
                record = eyes.GetEyeModifier();
                if (record != null)
                {
                    defaultEyeMods[eyes.BradazaGuid] = record;
                }
            }
            return record;
        }

        public static Sprite GetEyeColorIcon(string guid)
        {
            return BradazaAppManager.EyeIcon;
        }
    }
}
