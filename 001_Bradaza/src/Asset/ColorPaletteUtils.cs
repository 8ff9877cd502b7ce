/*
 * Builds and converts tint palettes, lists of candidate colors for each tintable color region of a
 * material, keyed by a reference that identifies the material. The PopulateColorPaletteContainer
 * overloads read palettes from Unity renderers, single materials, primitive material records or a
 * CompoundItem's meshes, and add reference/palette pairs to a caller-supplied container, creating
 * one only when none is passed. Callers can therefore chain overloads to gather several sources
 * into one container. The converters map colors to and from primitive palette choices channel by
 * channel, and CleanUpColorPalettes trims each option to the region count of its entry.
 */
using Bradaza.Serialization;
using Bradaza.Utils;
using WelsaDex.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Bradaza.Asset
{

    /// <summary>
    /// Palette data for one material: how many tintable color regions it has, and the list of
    /// selectable color options for those regions.
    /// </summary>
    [System.Serializable]
    internal class ColorPaletteDataContainer
    {
        /// <summary>
        /// Used by CleanUpColorPalettes as the number of colors to keep from the front of every
        /// option.
        /// </summary>
        public int ColorRegionCount;
        public List<ColorPaletteItem> ColorPaletteOptions;
        public ColorPaletteDataContainer()
        {
            ColorPaletteOptions = new List<ColorPaletteItem>();
        }
    }

    [System.Serializable]
    internal class ColorPaletteItem
    {
        /// <summary>
        /// One palette option, holding one color per tint region in the order of the material's
        /// color properties.
        /// </summary>
        public List<Color> ColorOption;
        /// <summary>
        /// Fills the list with colorCount default colors with all channels zero; callers that
        /// already have colors pass 0 or replace the list.
        /// </summary>
        public ColorPaletteItem(int colorCount)
        {
            ColorOption = new List<Color>();
            for (int i = 0; i < colorCount; i++)
            {
                ColorOption.Add(new Color());
            }
        }
    }



    /// <summary>
    /// Identifies the material a palette belongs to: Unity sources set material and, where known,
    /// the submesh index and mesh, while primitive sources set materialGuid instead and leave
    /// material null.
    /// </summary>
    [System.Serializable]
    internal class ColorPaletteReferenceObject
    {
        public Material material;
        public int subMeshIndex;
        public Mesh parentMesh;

        public string materialGuid;
        public string materialName;
        public string shaderName;
    }

    /// <summary>
    /// Pairs each material reference with its palette data; entries are added with Add and read
    /// back through Items.
    /// </summary>
    [System.Serializable]
    internal class TupletsMColPaletteContainer : Tuplets<ColorPaletteReferenceObject, ColorPaletteDataContainer> { };

    internal static class ColorPaletteUtils
    {
        /* unity specific */
        public static TupletsMColPaletteContainer PopulateColorPaletteContainer(GameObject _itemGO, TupletsMColPaletteContainer paletteContainer = null)
        {
            TupletsMColPaletteContainer container = paletteContainer;
            if (container == null)
            {
                container = new TupletsMColPaletteContainer();
            }

            // Every renderer under the object contributes one candidate entry per shared material
            // slot.
            Renderer[] allRends = _itemGO.GetComponentsInChildren<Renderer>();
            foreach (Renderer currRend in allRends)
            {
                int currSubMeshIndex = 0;
                foreach (Material currMat in currRend.sharedMaterials)
                {
                    ColorPaletteDataContainer colorPaletteCont = new ColorPaletteDataContainer();

                    // The returned map is read by index 0 to Count-1, so its keys are expected to
                    // run contiguously from 0; a gap would make the indexer throw.
                    Dictionary<int, string> currMatColProperties = MeshItem.GetSubMaterialColorProperties(currMat);
                    if (currMatColProperties == null)
                    {
                        // The counter still advances, so later materials on this renderer keep
                        // their real submesh slot.
                        currSubMeshIndex++;
                        continue;
                    }

                    colorPaletteCont.ColorRegionCount = currMatColProperties.Count;

                    //List of Tintable Options
                    List<Color> tintOptionColors = new List<Color>();
                    int currColIndex;
                    string currColPropName;
                    // The material's current color values become the single palette option, so the
                    // palette starts out describing how the material looks now.
                    for (currColIndex = 0; currColIndex < currMatColProperties.Count; currColIndex++)
                    {
                        currColPropName = currMatColProperties[currColIndex];
                        tintOptionColors.Add(currMat.GetColor(currColPropName));
                    }

                    ColorPaletteItem colorPaletteOption = new ColorPaletteItem(tintOptionColors.Count);
                    colorPaletteOption.ColorOption = tintOptionColors;

                    colorPaletteCont.ColorPaletteOptions.Add(colorPaletteOption);


                    ColorPaletteReferenceObject refObject = new ColorPaletteReferenceObject();
                    refObject.material = currMat;
                    // Matches the material slot, which is the submesh index; for example with
                    // materials [A without tint properties, B], B still gets index 1 because the
                    // counter advances on every path.
                    refObject.subMeshIndex = currSubMeshIndex;
                    refObject.materialName = currMat.name;
                    refObject.shaderName = currMat.shader.name;

                    // Skinned renderers keep their mesh on the renderer itself, while other
                    // renderers are expected to have a MeshFilter on the same object.
                    SkinnedMeshRenderer skinnedRend = (currRend as SkinnedMeshRenderer);
                    if (skinnedRend != null)
                    {
                        refObject.parentMesh = skinnedRend.sharedMesh;
                    }
                    else
                    {
                        MeshFilter meshFilter = currRend.GetComponent<MeshFilter>();
                        if (meshFilter != null)
                        {
                            refObject.parentMesh = meshFilter.sharedMesh;
                        }
                    }
                    // Materials on renderers with no mesh found are dropped, though their slot
                    // still counts toward the index of later materials.
                    if (refObject.parentMesh != null)
                    {
                        container.Add(refObject, colorPaletteCont);
                    }

                    currSubMeshIndex++;
                }
            }
            return container;
        }

        /* unity specific */
        public static TupletsMColPaletteContainer PopulateColorPaletteContainer(Material material, TupletsMColPaletteContainer paletteContainer = null)
        {
            TupletsMColPaletteContainer container = paletteContainer;
            if (container == null)
            {
                container = new TupletsMColPaletteContainer();
            }

            // No mesh or submesh is known for a bare material, so parentMesh stays null and
            // subMeshIndex stays 0.
            ColorPaletteReferenceObject refObject = new ColorPaletteReferenceObject();
            refObject.materialName = material.name;
            refObject.material = material;
            refObject.shaderName = material.shader.name;

            ColorPaletteDataContainer colorPaletteCont = new ColorPaletteDataContainer();

            // As in the GameObject overload, a material without tint color properties adds no entry.
            Dictionary<int, string> currMatColProperties = MeshItem.GetSubMaterialColorProperties(material);
            if (currMatColProperties == null)
            {
                return container;
            }

            colorPaletteCont.ColorRegionCount = currMatColProperties.Count;

            //List of Tintable Options
            List<Color> tintOptionColors = new List<Color>();
            int currColIndex;
            string currColPropName;
            for (currColIndex = 0; currColIndex < currMatColProperties.Count; currColIndex++)
            {
                currColPropName = currMatColProperties[currColIndex];
                tintOptionColors.Add(material.GetColor(currColPropName));
            }

            ColorPaletteItem colorPaletteOption = new ColorPaletteItem(tintOptionColors.Count);
            colorPaletteOption.ColorOption = tintOptionColors;

            colorPaletteCont.ColorPaletteOptions.Add(colorPaletteOption);

            container.Add(refObject, colorPaletteCont);


            return container;
        }

        /// <summary>
        /// The entry is added unconditionally, even when the primitive material has no tintable
        /// choices, in which case its option list is empty.
        /// </summary>
        public static TupletsMColPaletteContainer PopulateColorPaletteContainer(PrimitiveMaterial primMat, TupletsMColPaletteContainer paletteContainer = null)
        {
            TupletsMColPaletteContainer container = paletteContainer;
            if (container == null)
            {
                container = new TupletsMColPaletteContainer();
            }

            ColorPaletteReferenceObject refObject = new ColorPaletteReferenceObject();
            // Primitive materials have no Unity Material, so the id fills materialGuid and
            // material stays null.
            refObject.materialGuid = primMat.Id;
            refObject.materialName = primMat.Name;
            refObject.shaderName = primMat.NodeName;

            ColorPaletteDataContainer colorPaletteCont = ConvertPrimMatToColorPaletteDataCont(primMat);

            container.Add(refObject, colorPaletteCont);


            return container;
        }

        /// <summary>
        /// Threads one container through the per-item overload so all items end up in it; an empty
        /// list returns the supplied container, or a new empty one.
        /// </summary>
        public static TupletsMColPaletteContainer PopulateColorPaletteContainer(List<PrimitiveMaterialContainer> primMatConts, TupletsMColPaletteContainer paletteContainer = null)
        {
            TupletsMColPaletteContainer container = paletteContainer;
            if (container == null)
            {
                container = new TupletsMColPaletteContainer();
            }

            foreach (var primMatCont in primMatConts)
            {
                container = PopulateColorPaletteContainer(primMatCont, container);
            }

            return container;
        }

        public static TupletsMColPaletteContainer PopulateColorPaletteContainer(PrimitiveMaterialContainer primMatCont, TupletsMColPaletteContainer paletteContainer = null)
        {
            TupletsMColPaletteContainer container = paletteContainer;
            if (container == null)
            {
                container = new TupletsMColPaletteContainer();
            }

            ColorPaletteReferenceObject refObject = new ColorPaletteReferenceObject();
            refObject.materialGuid = primMatCont.primitiveID;
            refObject.materialName = primMatCont.primitiveName;
            refObject.shaderName = primMatCont.MaterialData.NodeName;

            ColorPaletteDataContainer colorPaletteCont = ConvertPrimMatToColorPaletteDataCont(primMatCont.MaterialData);

            container.Add(refObject, colorPaletteCont);

            return container;
        }

        /// <summary>
        /// Works in two passes: the first pairs each material slot with the palette stored on the
        /// matching MaterialItem, and the second fills entries that still have no options from the
        /// material's current colors.
        /// </summary>
        public static TupletsMColPaletteContainer PopulateColorPaletteContainer(CompoundItem cItem, TupletsMColPaletteContainer paletteContainer = null)
        {
            TupletsMColPaletteContainer container = paletteContainer;
            if (container == null)
            {
                container = new TupletsMColPaletteContainer();
            }

            // A mesh comes from the skinned renderer if present, otherwise from the MeshFilter;
            // mesh items with neither are skipped.
            foreach (MeshItem meshItem in cItem.Meshes.Values)
            {
                Mesh pMesh = null;


                if (meshItem.SMR != null)
                {
                    pMesh = meshItem.SMR.sharedMesh;
                }
                else if (meshItem.MF != null)
                {
                    pMesh = meshItem.MF.sharedMesh;
                }

                if (pMesh == null)
                {
                    continue;
                }

                for (int i = 0; i < pMesh.subMeshCount; i++)
                {
                    ColorPaletteReferenceObject currRef = new ColorPaletteReferenceObject();
                    currRef.parentMesh = pMesh;


                    if (meshItem.SMR != null)
                    {
                        // Submeshes beyond the renderer's material count are skipped.
                        if (i >= meshItem.SMR.sharedMaterials.Length)
                            continue;
                        currRef.material = meshItem.SMR.sharedMaterials[i];
                    }
                    else if (meshItem.MR != null)
                    {
                        if (i >= meshItem.MR.sharedMaterials.Length)
                            continue;
                        currRef.material = meshItem.MR.sharedMaterials[i];
                    }
                    else
                    {
                        continue;
                    }
                    if (currRef.material == null)
                    {
                        continue;
                    }

                    currRef.subMeshIndex = i;
                    currRef.shaderName = currRef.material.shader.name;

                    currRef.materialName = currRef.material.name;

                    // Slots whose material has no MaterialItem in this compound are left out of
                    // the container entirely.
                    MaterialItem materialItem = cItem.FindMaterialItemByMaterial(currRef.material);
                    if (materialItem != null)
                    {
                        container.Add(currRef, materialItem.ColorPaletteOptions);
                    }
                }
            }


            // This pass walks every entry in the container, including any that came from a
            // supplied paletteContainer, not only the ones added above.
            foreach (var cont in container.Items)
            {
                if (cont.Second.ColorPaletteOptions.Count == 0)
                {
                    // Entries without a Unity material, such as those from primitive sources,
                    // cannot be read back from a shader and are left empty.
                    if (cont.item1.material == null)
                        continue;


                    Dictionary<int, string> currMatColProperties = MeshItem.GetSubMaterialColorProperties(cont.item1.material);
                    if (currMatColProperties == null)
                        continue;

                    //List of Tintable Options
                    List<Color> tintOptionColors = new List<Color>();
                    int currColIndex;
                    string currColPropName;
                    for (currColIndex = 0; currColIndex < currMatColProperties.Count; currColIndex++)
                    {
                        currColPropName = currMatColProperties[currColIndex];
                        tintOptionColors.Add(cont.item1.material.GetColor(currColPropName));
                    }

                    ColorPaletteItem colorPaletteOption = new ColorPaletteItem(tintOptionColors.Count);
                    colorPaletteOption.ColorOption = tintOptionColors;

                    // Only an option list is added here; the entry's ColorRegionCount is left at
                    // whatever value it already had.
                    cont.item2.ColorPaletteOptions.Add(colorPaletteOption);


                }


            }
            return container;
        }

        /// <summary>
        /// Copies the region count and every palette choice; the number of colors per choice is
        /// taken as is and not checked against the region count.
        /// </summary>
        public static ColorPaletteDataContainer ConvertPrimMatToColorPaletteDataCont(PrimitiveMaterial primMat)
        {

            ColorPaletteDataContainer colorPaletteCont = new ColorPaletteDataContainer();

            colorPaletteCont.ColorRegionCount = primMat.TintableRegionsCount;

            foreach (WelsaDex.Primitives.PrimitivePaletteChoice currPalette in primMat.TintablePaletteChoices)
            {
                ColorPaletteItem currColorOption = new ColorPaletteItem(0);

                foreach (WelsaDex.Primitives.PrimitiveColor currColor in currPalette.Colors)
                {
                    // Each channel is copied directly, so primitive colors are expected in the
                    // same 0 to 1 float range that Unity Color uses.
                    Color colContainer = new Color();
                    colContainer.r = currColor.R;
                    colContainer.g = currColor.G;
                    colContainer.b = currColor.B;
                    colContainer.a = currColor.A;
                    currColorOption.ColorOption.Add(colContainer);
                }
                colorPaletteCont.ColorPaletteOptions.Add(currColorOption);
            }

            return colorPaletteCont;
        }

        /// <summary>
        /// Inverse of ConvertPrimitivePaletteChoiceToPaletteItem: each Color becomes a
        /// PrimitiveColor with the same four channels, in the same order.
        /// </summary>
        public static PrimitivePaletteChoice ConvertColorPaletteItemContToPaletteChoice(ColorPaletteItem paletteItem)
        {

            PrimitivePaletteChoice paletteChoice = new PrimitivePaletteChoice();

            foreach (var color in paletteItem.ColorOption)
            {

                PrimitiveColor primCol = new PrimitiveColor();
                primCol.R = color.r;
                primCol.G = color.g;
                primCol.B = color.b;
                primCol.A = color.a;
                paletteChoice.Colors.Add(primCol);
            }
            return paletteChoice;
        }

        public static ColorPaletteItem ConvertPrimitivePaletteChoiceToPaletteItem(PrimitivePaletteChoice primPalette)
        {

            // Starts with an empty color list so only the choice's own colors end up in the item.
            ColorPaletteItem paletteItem = new ColorPaletteItem(0);

            foreach (var currCol in primPalette.Colors)
            {
                Color colContainer = new Color();
                colContainer.r = currCol.R;
                colContainer.g = currCol.G;
                colContainer.b = currCol.B;
                colContainer.a = currCol.A;
                paletteItem.ColorOption.Add(colContainer);
            }
            return paletteItem;
        }

        /// <summary>
        /// Makes every option hold exactly ColorRegionCount colors by keeping the first ones, e.g.
        /// a count of 2 turns [red, green, blue] into [red, green].
        /// </summary>
        public static void CleanUpColorPalettes(TupletsMColPaletteContainer _colorPalettesDict)
        {
            // When no entry has a positive region count, nothing is trimmed at all, so options
            // keep their full lists.
            if (_colorPalettesDict.Items.Any(tuplet => tuplet.item2.ColorRegionCount > 0) == false)
            {
                return;
            }

            // Once trimming runs, it runs for every entry, so an entry whose count is 0 ends up
            // with empty options.
            foreach (var cont in _colorPalettesDict.Items)
            {
                foreach (var palette in cont.item2.ColorPaletteOptions)
                {
                    List<Color> cleanedColors = new List<Color>();
                    // An option holding fewer colors than ColorRegionCount makes the index read
                    // throw ArgumentOutOfRangeException.
                    for (int i = 0; i < cont.item2.ColorRegionCount; i++)
                    {
                        cleanedColors.Add(palette.ColorOption[i]);
                    }
                    palette.ColorOption = cleanedColors;
                }
            }
        }
    }

}
