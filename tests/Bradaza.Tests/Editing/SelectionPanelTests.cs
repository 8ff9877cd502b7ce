using System.Collections.Generic;
using System.Linq;
using BradazaImplementationFramework;
using CollapsibleUI;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Bradaza.Tests.Editing
{
    // Issue 11: the item browser as the edit screen drives it. The scene holds the objects the
    // browser works with (BaseFigure with catalogue data, FigureCheck, GenderButtons,
    // CollapsibleUIBridge and its colour-picker camera); CollapsibleUIBridge.ApplyGuids fills the
    // SelectionPanelManager from catalogue paths, and a picked card reaches FigureCheck (its blocker
    // goes up as UpdateFigureWithItem starts the change). No avatar is loaded here, so the core's
    // part of the change is not looked at.
    [Collection("Unity engine")]
    public class SelectionPanelTests : System.IDisposable
    {
        readonly List<GameObject> created = new List<GameObject>();

        GameObject Make(string name, params System.Type[] components)
        {
            var go = new GameObject(name, components);
            created.Add(go);
            return go;
        }

        Button MakeButton(string name) => Make(name, typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Button>();

        public void Dispose()
        {
            foreach (var go in created)
                if (go != null) Object.DestroyImmediate(go);
        }

        [Fact]
        public void ApplyGuids_FillsThePanel_AndAPickReachesFigureCheck()
        {
            var camera = Make("ColorPickerCamera", typeof(Camera));
            Make("PickerQuad", typeof(MeshRenderer)).transform.SetParent(camera.transform);
            var baseFigure = Make("BaseFigure").AddComponent<BaseFigure>();
            baseFigure.maleButton = MakeButton("Male");
            baseFigure.femaleButton = MakeButton("Female");
            baseFigure.SettingsButton = MakeButton("Settings");
            baseFigure.SettingsButtonClose = MakeButton("SettingsClose");
            var figureCheck = Make("FigureCheck").AddComponent<FigureCheck>();
            figureCheck.NoClickPanel = Make("NoClickPanel");
            figureCheck.NoClickPanel.SetActive(false);
            figureCheck.Loading = Make("Loading").AddComponent<UNOui_Animate>();
            var gender = Make("GenderButtons").AddComponent<CollapsibleUI.Test.GenderButtons>();
            gender.MaleButton = MakeButton("GenderMale");
            gender.FemaleButton = MakeButton("GenderFemale");
            gender.MaleSelectedGameObject = Make("MaleSelected");
            gender.FemaleSelectedGameObject = Make("FemaleSelected");
            var panel = Make("SelectionPanel", typeof(RectTransform)).AddComponent<SelectionPanelManager>();
            var bridge = Make("CollapsibleUIBridge").AddComponent<CollapsibleUIBridge>();
            bridge.SelectionPanelManager = panel;
            bridge.BaseFigureScript = baseFigure;
            Engine.Tick();
            Engine.Tick();

            // What BaseFigure.GetAllGuidsForFigure keeps from the catalogue.
            baseFigure.subcatMapData["top-1"] = BradazaImplementationEnums.SubCategories.Tops;
            baseFigure.subcatMapData["top-2"] = BradazaImplementationEnums.SubCategories.Tops;
            baseFigure.subcatMapData["hair-1"] = BradazaImplementationEnums.SubCategories.Hair;
            baseFigure.DownloadedData["top-1"] = true;
            baseFigure.DownloadedData["top-2"] = false;
            baseFigure.DownloadedData["hair-1"] = true;
            var paths = new List<string> { "Wardrobe/Clothing/Tops/None", "Wardrobe/Clothing/Tops/top-1", "Wardrobe/Clothing/Tops/top-2", "Appearance/Hair/Hair/None", "Appearance/Hair/Hair/hair-1" };
            var selections = new List<string>();
            panel.OnItemSelected += (manual, id) => selections.Add(manual + ":" + id);
            string simple = null;
            panel.OnItemSelectedSimple += id => simple = id;

            bridge.ApplyGuids(paths, true);

            Assert.True(gender.MaleSelectedGameObject.activeSelf);
            Assert.Equal("Clothing", panel.OpenCategory);
            Assert.Equal(BradazaImplementationEnums.SubCategories.Tops, panel.OpenSubCategory.SubCategory);
            var cards = panel.GetComponentsInChildren<ItemSelection>();
            Assert.Equal(new[] { "None", "top-1", "top-2" }, cards.Select(c => c.name).ToArray());
            Assert.True(cards[0].Selection.activeSelf);
            Assert.True(cards[2].NeedsDownload.activeSelf);
            Assert.Equal(new[] { "None", "top-1", "top-2" }, bridge.GetSiblingsFromId("top-2").ToArray());

            // FigureMouseSelect's calls: a sub-category by name, an item by guid.
            Assert.True(panel.SetSelectionFromGuid("Hair", false));
            Assert.Equal(BradazaImplementationEnums.SubCategories.Hair, panel.OpenSubCategory.SubCategory);
            Assert.False(panel.SetSelectionFromGuid("not-in-the-catalogue", true));
            Assert.True(panel.SetSelectionFromGuid("top-1", true));
            Assert.Equal("Tops", panel.OpenSubCategory.Name);
            Assert.Equal("False:top-1", selections.Last());

            panel.SetSelectionFromGuid("Hair", false);
            panel.SetSelectionFromGuid("Tops", false);
            Engine.Tick();
            cards = panel.GetComponentsInChildren<ItemSelection>();
            cards[1].GetComponent<Button>().onClick.Invoke();
            Assert.True(figureCheck.NoClickPanel.activeSelf);
            Assert.Equal("True:top-1", selections.Last());
            Assert.Equal("top-1", simple);
            Assert.True(cards[1].Selection.activeSelf);

            // Not downloaded: the pick starts the download and waits for it.
            cards[2].GetComponent<Button>().onClick.Invoke();
            Assert.True(cards[2].Downloading.activeSelf);
        }
    }
}
