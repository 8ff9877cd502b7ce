/*
 * Defines the avatar editor's item taxonomy: subcategories roll up into top-level categories, each
 * subcategory has a drive type, and each has a display name. Two static tables hold the fixed
 * relationships, and the lookup methods read them, falling back to an Unknown value or an empty
 * list instead of throwing. Name lookups go through GetSubCategoryName in both directions. A
 * string from GetSubCategoryName therefore maps back through GetSubCategoryFromName only while the
 * same localized text is in effect and no lower-valued subcategory shares that text.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BradazaImplementationFramework
{
    public class BradazaImplementationEnums
    {
        /// <summary>
        /// The explicit numbers fix each member's integer value, so reordering members does not
        /// change stored or cast values. Unknown and Export have no entry in
        /// CategoryToSubCategoryList, so they yield an empty subcategory list.
        /// </summary>
        public enum Categories
        {
            Unknown = 0,
            Body = 1,
            Clothing = 2,
            Share = 3,
            Export = 4,
            Makeup = 5,
            Collection = 6,
            Head = 7,
            Hair = 8,
            Tattoo = 9,
            Accessories = 10
        }

        /// <summary>
        /// Values run from 0 to 39 without gaps. GetSubCategoryFromName visits them in ascending
        /// value order, and that order decides which member wins when two share a display name.
        /// </summary>
        public enum SubCategories
        {
            Unknown = 0,
            Physique = 1,
            SkinColor = 2,
            Tattoos = 3,
            Makeup = 4,
            EyeColor = 5,
            Nose = 6,
            Mouth = 7,
            Eyes = 8,
            Ears = 9,
            Head = 10,
            Headwear = 11,
            Facewear = 12,
            Tops = 13,
            Bottoms = 14,
            Arms = 15,
            FacialHair = 16,
            Footwear = 17,
            Background = 18,
            Pose_Animation = 19,
            Hair = 20,
            Eyebrows = 21,
            Accessories = 22,
            Fullface = 23,
            Scars = 24,
            Nailpolish = 25,
            Marks = 26,
            EyeShadow = 27,
            EyeLiner = 28,
            Blush = 29,
            Lips = 30,
            AllCollections = 31,
            Earrings = 32,
            Beards = 33,
            Mustaches = 34,
            FullBodyTattoos = 35,
            EyebrowPiercings = 36,
            NosePiercings = 37,
            CheekPiercings = 38,
            LipPiercings = 39
        }

        /// <summary>
        /// Members have no explicit values, so they take 0 to 9 in declaration order. Inserting a
        /// member in the middle shifts the integer value of every later one.
        /// </summary>
        public enum SubCategoryDriveType
        {
            Unknown,
            Figure,
            Clothing,
            Hair,
            Decal,
            Morph,
            Background,
            AnimationPose,
            EyeColor,
            Collection
        }

        /// <summary>
        /// Explicit values keep a cast or stored integer tied to the same state even if members are
        /// reordered.
        /// </summary>
        public enum ItemState
        {
            Unknown = 0,
            Downloaded = 1,
            IsDownloading = 2,
            NeedsDownload = 3
        }

        /// <summary>
        /// Every SubCategories member except Unknown has exactly one entry here, so
        /// GetSubCategoryDriveType returns Unknown only for Unknown or an out-of-range cast value.
        /// FullBodyTattoos maps to Figure, like SkinColor, while Tattoos maps to Decal. A duplicate
        /// key in this initializer throws during static initialization, which leaves the whole
        /// class unusable.
        /// </summary>
        private static Dictionary<SubCategories, SubCategoryDriveType> SubCategoryDriveTypeList = 
            new Dictionary<SubCategories, SubCategoryDriveType>()
            {
                { SubCategories.Tops, SubCategoryDriveType.Clothing},
                { SubCategories.Bottoms, SubCategoryDriveType.Clothing},
                { SubCategories.Arms, SubCategoryDriveType.Clothing},
                { SubCategories.Footwear, SubCategoryDriveType.Clothing},
                { SubCategories.Headwear, SubCategoryDriveType.Clothing},
                { SubCategories.Facewear, SubCategoryDriveType.Clothing},
                { SubCategories.Hair, SubCategoryDriveType.Hair},
                { SubCategories.Accessories, SubCategoryDriveType.Clothing},
                { SubCategories.FacialHair, SubCategoryDriveType.Hair},
                { SubCategories.Beards, SubCategoryDriveType.Hair},
                { SubCategories.Mustaches, SubCategoryDriveType.Hair},
                { SubCategories.Earrings, SubCategoryDriveType.Clothing},
                { SubCategories.EyebrowPiercings, SubCategoryDriveType.Clothing},
                { SubCategories.NosePiercings, SubCategoryDriveType.Clothing},
                { SubCategories.CheekPiercings, SubCategoryDriveType.Clothing},
                { SubCategories.LipPiercings, SubCategoryDriveType.Clothing},
                { SubCategories.Physique, SubCategoryDriveType.Morph},
                { SubCategories.Mouth, SubCategoryDriveType.Morph},
                { SubCategories.Nose, SubCategoryDriveType.Morph},
                { SubCategories.Eyes, SubCategoryDriveType.Morph},
                { SubCategories.Ears, SubCategoryDriveType.Morph},
                { SubCategories.Head, SubCategoryDriveType.Morph},
                { SubCategories.SkinColor, SubCategoryDriveType.Figure},
                { SubCategories.Makeup, SubCategoryDriveType.Decal},
                { SubCategories.Eyebrows, SubCategoryDriveType.Hair},
                { SubCategories.Tattoos, SubCategoryDriveType.Decal},
                { SubCategories.Fullface, SubCategoryDriveType.Decal},
                { SubCategories.Scars, SubCategoryDriveType.Decal},
                { SubCategories.Nailpolish, SubCategoryDriveType.Decal},
                { SubCategories.Marks, SubCategoryDriveType.Decal},
                { SubCategories.EyeLiner, SubCategoryDriveType.Decal},
                { SubCategories.EyeShadow, SubCategoryDriveType.Decal},
                { SubCategories.Blush, SubCategoryDriveType.Decal},
                { SubCategories.Lips, SubCategoryDriveType.Decal},
                { SubCategories.FullBodyTattoos, SubCategoryDriveType.Figure},
                { SubCategories.Pose_Animation, SubCategoryDriveType.AnimationPose},
                { SubCategories.Background, SubCategoryDriveType.Background},
                { SubCategories.EyeColor, SubCategoryDriveType.EyeColor},
                { SubCategories.AllCollections, SubCategoryDriveType.Collection}
            };

        /// <summary>
        /// Each subcategory appears in at most one list, so GetCategoryTypeFromSubType gets the
        /// same answer whatever order the dictionary enumerates in. The Makeup subcategory,
        /// Background, Earrings and Unknown are in no list and map back to Categories.Unknown. The
        /// lists are mutable and are handed out directly by GetSubCategoryListFromCategory.
        /// </summary>
        private static Dictionary<Categories, List<SubCategories>> CategoryToSubCategoryList =
            new Dictionary<Categories, List<SubCategories>>()
            {
                {Categories.Body, new List<SubCategories>(){SubCategories.Physique, SubCategories.SkinColor, SubCategories.FullBodyTattoos} },
                {Categories.Head, new List<SubCategories>() { SubCategories.Head, SubCategories.Eyes, SubCategories.EyeColor, SubCategories.Nose, SubCategories.Mouth, SubCategories.Ears } },
                {Categories.Hair, new List<SubCategories>(){SubCategories.Hair, SubCategories.Eyebrows, SubCategories.FacialHair, SubCategories.Beards, SubCategories.Mustaches} },
                {Categories.Clothing, new List<SubCategories>(){SubCategories.Headwear, SubCategories.Tops, SubCategories.Arms, SubCategories.Bottoms, SubCategories.Footwear} },
                {Categories.Accessories, new List<SubCategories>(){SubCategories.Facewear, SubCategories.Accessories, SubCategories.LipPiercings, SubCategories.NosePiercings, SubCategories.EyebrowPiercings, SubCategories.CheekPiercings} },
                {Categories.Tattoo, new List<SubCategories>(){SubCategories.Tattoos, SubCategories.Fullface, SubCategories.Scars, SubCategories.Marks} },
                {Categories.Makeup, new List<SubCategories>(){SubCategories.EyeShadow, SubCategories.EyeLiner, SubCategories.Blush, SubCategories.Lips, SubCategories.Nailpolish} },
                {Categories.Share, new List<SubCategories>(){SubCategories.Pose_Animation} },
                {Categories.Collection, new List<SubCategories>()
                    {
                        SubCategories.AllCollections
                    }
                }
            };

        /// <summary>
        /// Uses a ContainsKey check, then the indexer. For example, Beards returns Hair, and
        /// Unknown returns Unknown because it has no entry.
        /// </summary>
        public static SubCategoryDriveType GetSubCategoryDriveType(SubCategories subCategory)
        {
            if (SubCategoryDriveTypeList.ContainsKey(subCategory))
                return SubCategoryDriveTypeList[subCategory];

            return SubCategoryDriveType.Unknown;
        }

        /// <summary>
        /// Does a linear scan over every category's list. For example, Nose returns Head, while
        /// Earrings returns Unknown because no list contains it. If a subcategory were added to two
        /// lists, the result would depend on dictionary enumeration order.
        /// </summary>
        public static Categories GetCategoryTypeFromSubType(SubCategories subCat)
        {
            foreach(var entry in CategoryToSubCategoryList)
            {
                if (entry.Value.Contains(subCat))
                    return entry.Key;
            }

            return Categories.Unknown;
        }

        /// <summary>
        /// Returns the stored list itself, so a caller that adds or removes items changes the table
        /// for every later call. The empty fallback for Unknown or Export is a new list on each
        /// call.
        /// </summary>
        public static List<SubCategories> GetSubCategoryListFromCategory(Categories category)
        {
            if (CategoryToSubCategoryList.ContainsKey(category))
                return CategoryToSubCategoryList[category];

            return new List<SubCategories>();
        }

        /// <summary>
        /// Compares the input against GetSubCategoryName for each value, so it must equal the
        /// current display text exactly, case included, and localized wherever that name is
        /// localized. The first match wins: "Earrings" yields Accessories (22), not Earrings (32),
        /// because 22 is visited first. A string that matches nothing yields Unknown.
        /// </summary>
        public static SubCategories GetSubCategoryFromName(string name)
        {
            foreach(SubCategories subCat in System.Enum.GetValues(typeof(SubCategories)))
            {
                if (GetSubCategoryName(subCat) == name)
                    return subCat;
            }
            return SubCategories.Unknown;
        }

        /// <summary>
        /// Mixes localized text from AppLocalizationManager.LocalContainer with fixed English
        /// strings. The fixed ones, such as Background, Poses and the piercing names, do not change
        /// with the active language. The default branch catches integers cast to SubCategories
        /// outside the declared range.
        /// </summary>
        public static string GetSubCategoryName(SubCategories subcategory)
        {
            switch (subcategory)
            {
                case SubCategories.Unknown:
                    return "Unknown";

                case SubCategories.Physique:
                    return AppLocalizationManager.LocalContainer.Physique;

                case SubCategories.SkinColor:
                    return AppLocalizationManager.LocalContainer.Skin;

                case SubCategories.Tattoos:
                    return AppLocalizationManager.LocalContainer.Tattoos;

                case SubCategories.Makeup:
                    return AppLocalizationManager.LocalContainer.Makeup;

                case SubCategories.EyeColor:
                    return "Eye Style";

                case SubCategories.Nose:
                    return AppLocalizationManager.LocalContainer.Nose;

                case SubCategories.Mouth:
                    return AppLocalizationManager.LocalContainer.Mouth;

                case SubCategories.Eyes:
                    return AppLocalizationManager.LocalContainer.Eyes;

                case SubCategories.Ears:
                    return AppLocalizationManager.LocalContainer.Ears;

                case SubCategories.Head:
                    return AppLocalizationManager.LocalContainer.Head;

                case SubCategories.Headwear:
                    return AppLocalizationManager.LocalContainer.Headwear;

                case SubCategories.Tops:
                    return AppLocalizationManager.LocalContainer.Tops;

                case SubCategories.Bottoms:
                    return AppLocalizationManager.LocalContainer.Bottoms;

                case SubCategories.Arms:
                    return AppLocalizationManager.LocalContainer.Arms;

                case SubCategories.FacialHair:
                    return AppLocalizationManager.LocalContainer.FacialHair;

                case SubCategories.Facewear:
                    return AppLocalizationManager.LocalContainer.Facewear;

                case SubCategories.Footwear:
                    return AppLocalizationManager.LocalContainer.Footwear;

                case SubCategories.Background:
                    return "Background";

                case SubCategories.Pose_Animation:
                    return "Poses";

                case SubCategories.Fullface:
                    return AppLocalizationManager.LocalContainer.FullFace;

                case SubCategories.Scars:
                    return AppLocalizationManager.LocalContainer.Scars;

                case SubCategories.Nailpolish:
                    return AppLocalizationManager.LocalContainer.NailPolish;

                case SubCategories.Marks:
                    return AppLocalizationManager.LocalContainer.Marks;

                case SubCategories.EyeLiner:
                    return AppLocalizationManager.LocalContainer.EyeLiner;

                case SubCategories.EyeShadow:
                    return AppLocalizationManager.LocalContainer.EyeShadow;

                case SubCategories.Blush:
                    return AppLocalizationManager.LocalContainer.Blush;

                case SubCategories.Lips:
                    return AppLocalizationManager.LocalContainer.Lips;

                case SubCategories.Eyebrows:
                    return AppLocalizationManager.LocalContainer.Eyebrows;

                case SubCategories.Hair:
                    return AppLocalizationManager.LocalContainer.Hair;

                case SubCategories.Accessories:
                    return "Earrings";

                case SubCategories.AllCollections:
                    return "All";

                case SubCategories.Earrings:
                    return "Earrings";

                case SubCategories.Beards:
                    return "Beards";

                case SubCategories.Mustaches:
                    return "Mustaches";

                case SubCategories.FullBodyTattoos:
                    return "Skin";

                case SubCategories.EyebrowPiercings:
                    return "Eyebrow";

                case SubCategories.CheekPiercings:
                    return "Cheeks";

                case SubCategories.NosePiercings:
                    return "Nose";

                case SubCategories.LipPiercings:
                    return "Lips";

                default:
                    return "Unknown";
            }
        }
    }
}
