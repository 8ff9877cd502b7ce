using System.Collections.Generic;
using UnityEngine;
using BradazaImplementationFramework;

namespace CollapsibleUI
{
    /// <summary>
    /// A tool shown under the selected item of the SelectionPanelManager. HelperBasePrefabs maps the
    /// helper's type to the prefab it is built from.
    /// </summary>
    public abstract class UIHelperBase
    {
        public string ID;
        public GameObject HelperObject { get; protected set; }

        /// <summary>Builds the helper from its prefab under prefabs.SelectionPanelContent; false when there
        /// is no prefab for it.</summary>
        public virtual bool Show(HelperBasePrefabs prefabs)
        {
            GameObject prefab = prefabs != null ? prefabs.GetHelperObject(this) : null;
            if (prefab == null)
            {
                return false;
            }
            HelperObject = Object.Instantiate(prefab, prefabs.SelectionPanelContent);
            HelperObject.SetActive(true);
            return true;
        }

        public virtual void Close()
        {
            if (HelperObject != null)
            {
                Object.Destroy(HelperObject);
                HelperObject = null;
            }
        }
    }

    /// <summary>
    /// Where one colour slot of the picker lands on the item: the sub-material slot and the material.
    /// </summary>
    public class UIColorItemMaterialIndex
    {
        public int SlotIndex;
        public int MaterialIndex;

        public UIColorItemMaterialIndex(int slotIndex, int materialIndex)
        {
            SlotIndex = slotIndex;
            MaterialIndex = materialIndex;
        }
    }

    /// <summary>
    /// The colour tint of one item ("None" = the eyes, "None_Physique" and physique ids = the skin):
    /// a ColorPickerController whose slots are the item's colour slots over all its materials, with
    /// the palettes from the web colour sets, ColorData or the item itself. A changed slot goes to
    /// FigureCheck.SetColorsWithId and is kept in FigureCheck.SavedColors.
    /// </summary>
    public class UIColorHelper : UIHelperBase
    {
        public Dictionary<int, UIColorItemMaterialIndex> Slots = new Dictionary<int, UIColorItemMaterialIndex>();
        public List<List<Color>> Palettes = new List<List<Color>>();
        public ColorPickerController Picker { get; private set; }

        /// <summary>Null when the item has no colour slot.</summary>
        public static UIColorHelper Create(string id)
        {
            var figureCheck = FigureCheck._instance;
            figureCheck.SetStoredInterface(id);
            var helper = new UIColorHelper { ID = id };
            var itemPalettes = new List<List<Color?>>();
            bool skin = id == "None_Physique" || BaseFigure._instance.GetGuidSubCat(id) == BradazaImplementationEnums.SubCategories.Physique || BaseFigure._instance.GetGuidSubCat(id) == BradazaImplementationEnums.SubCategories.SkinColor;
            if (id == "None")
            {
                // The eyes: EyeOverride's two iris colours.
                for (int i = 0; i < EyeOverride._instance.GetColors().Count; i++)
                    helper.Slots[i] = new UIColorItemMaterialIndex(i, EyeOverride._instance.MatIndex);
            }
            else
            {
                int materials = figureCheck.GetColorInterfaceMaterialCount();
                int first = skin ? BradazaAppManager.GetMaterialIndexOfSkin(id) : 0;
                int last = skin ? first + 1 : materials;
                for (int m = first; m < last && m < materials; m++)
                {
                    var sets = figureCheck.GetColorSetsForItem(m);
                    int offset = helper.Slots.Count;
                    for (int s = 0; s < sets.item1; s++)
                        helper.Slots[helper.Slots.Count] = new UIColorItemMaterialIndex(s, m);
                    if (sets.item2 != null)
                        foreach (var set in sets.item2)
                            itemPalettes.Add(Spread(set, offset));
                }
            }
            if (helper.Slots.Count == 0)
            {
                return null;
            }

            figureCheck.ApplySavedColorsIfAble(id, helper.Slots.Count, helper.Slots);
            var current = figureCheck.GetCurrentColorsWithId(id, helper.Slots.Count, helper.Slots);

            var web = BradazaColorManager.Instance().GetColors(id);
            if (web != null && web.Count > 0)
            {
                helper.Palettes.AddRange(web);
            }
            else if (ColorData.ContainsColor(id))
            {
                foreach (var set in ColorData.GetColor(id))
                {
                    var colors = new List<Color>();
                    foreach (var hex in set)
                        colors.Add(ColorUtility.TryParseHtmlString("#" + hex, out var c) ? c : Color.clear);
                    helper.Palettes.Add(colors);
                }
            }
            else
            {
                // Item palettes cover their own material's slots; the other slots keep their colour.
                foreach (var set in itemPalettes)
                {
                    var full = new List<Color>(current);
                    for (int i = 0; i < set.Count && i < full.Count; i++)
                        if (set[i] is Color c) full[i] = c;
                    helper.Palettes.Add(full);
                }
            }
            if (helper.Palettes.Count == 0)
            {
                helper.Palettes.Add(new List<Color>(current));
            }
            helper.StartColors = current;
            return helper;
        }

        List<Color> StartColors;

        static List<Color?> Spread(List<Color> set, int offset)
        {
            var spread = new List<Color?>();
            for (int i = 0; i < offset; i++) spread.Add(null);
            foreach (var c in set) spread.Add(c);
            return spread;
        }

        public override bool Show(HelperBasePrefabs prefabs)
        {
            if (!base.Show(prefabs))
            {
                return false;
            }
            Picker = HelperObject.GetComponentInChildren<ColorPickerController>();
            if (Picker.ColorChanged == null)
            {
                Picker.ColorChanged = new ColorChangedEvent();
            }
            Picker.SetupColorOptions(Palettes, StartColors);
            // Listened to after the setup, so showing the picker does not repaint the item.
            Picker.ColorChanged.AddListener(SlotChanged);
            return true;
        }

        void SlotChanged(int slot, Color color)
        {
            if (!Slots.TryGetValue(slot, out var target))
            {
                return;
            }
            FigureCheck._instance.SetStoredInterface(ID);
            FigureCheck._instance.SetColorsWithId(ID, target.SlotIndex, color, target.MaterialIndex);
            FigureCheck._instance.SetSavedColors(ID, Picker.GetCurrentColors());
        }
    }
}
