using System.Linq;
using Bradaza.Asset;
using BradazaImplementationFramework;
using CollapsibleUI;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Bradaza.Tests.Editing
{
    // Issue 16, JOBS.md 6-14 and 19: editing the avatar on the edit screen, from the started app
    // (the host's scene with the placeholder content) through the panel's own handlers.
    [Collection("Unity engine")]
    public class ItemEditingTests : IClassFixture<EditScreen>
    {
        readonly EditScreen app;

        public ItemEditingTests(EditScreen app) { this.app = app; }

        // Job 6: the catalogue, searched per sub-category at the start (GetItemGUIDSInSubCategory ->
        // Catalog.SearchFor*), is the panel's categories; opening one shows its items.
        [Fact]
        public void Browse_OpensACategory_AndShowsItsItems()
        {
            var panel = app.Panel;
            var wardrobe = panel.GetComponentsInChildren<Button>().First(b => b != null && b.name == "Clothing");
            wardrobe.onClick.Invoke();
            Assert.Equal("Clothing", panel.OpenCategory);
            Assert.Equal(BradazaImplementationEnums.SubCategories.Tops, panel.OpenSubCategory.SubCategory);
            Assert.Contains(PlaceholderContent.Clothing, panel.GetComponentsInChildren<ItemSelection>().Select(c => c.name));
        }

        // Job 7: an item's card icon is the asset's thumbnail (Shop.GetAssetInfo -> sprite).
        [Fact]
        public void ItemIcon_IsTheAssetThumbnail()
        {
            Sprite icon = null;
            bool done = false;
            CollapsibleUIBridge._instance.GetItemIcon(PlaceholderContent.Hair, s => { icon = s; done = true; });
            Assert.True(app.RunUntil(() => done, 500));
            Assert.NotNull(icon);
            Assert.True(icon.texture.width > 0);
        }

        // Job 8: clicking a card of an item not yet downloaded downloads it (Catalog.DownloadAsset),
        // marks it downloaded and then puts it on.
        [Fact]
        public void Download_ThenWear()
        {
            app.TakeOff("Hair", PlaceholderContent.Hair);
            app.Pick("Hair", PlaceholderContent.Hair);
            Assert.True(BaseFigure._instance.IsItemDownloaded(PlaceholderContent.Hair));
            Assert.Contains(app.Avatar.GetComponentsInChildren<HairItem>(), h => h.BradazaGuid == PlaceholderContent.Hair);
        }

        // Job 9: a clothing card puts the item on (Loader.LoadCloth); its card again takes it off.
        [Fact]
        public void Clothing_PutOn_ThenTakenOff()
        {
            app.TakeOff("Tops", PlaceholderContent.Clothing);
            app.Pick("Tops", PlaceholderContent.Clothing);
            var top = app.Avatar.GetComponentsInChildren<ClothItem>().SingleOrDefault(c => c.BradazaGuid == PlaceholderContent.Clothing);
            Assert.NotNull(top);
            Assert.NotNull(top.GetComponentInChildren<SkinnedMeshRenderer>());

            app.Pick("Tops", PlaceholderContent.Clothing);
            Assert.False(app.Wears(PlaceholderContent.Clothing));
            Assert.True(top == null);
        }

        // Job 9: a collection puts on all its items (Loader.LoadCollection); its top evicts the worn top
        // of the same regions and layer (ALEManager), so one top is worn.
        [Fact]
        public void Collection_PutsOnItsItems_EvictingTheWornTop()
        {
            if (!app.Wears(PlaceholderContent.Clothing)) app.Pick("Tops", PlaceholderContent.Clothing);
            app.TakeOff("Hair", PlaceholderContent.Hair);
            var wornTop = app.Avatar.CompoundManager.GetCompoundItem(PlaceholderContent.Clothing);
            // A collection is shown by no sub-category: FigureCheck's own download, then its put-on.
            bool downloaded = false;
            FigureCheck._instance.OnDoneDownload.AddListener(id => downloaded |= id == PlaceholderContent.Collection);
            FigureCheck._instance.DownloadItem(PlaceholderContent.Collection);
            Assert.True(app.RunUntil(() => downloaded));
            FigureCheck._instance.UpdateFigureWithItem(PlaceholderContent.Collection, "None");
            Assert.True(app.RunUntil(() => !app.Busy));
            app.Frames(5);
            Assert.True(app.Wears(PlaceholderContent.Hair));
            Assert.Single(app.Avatar.GetComponentsInChildren<ClothItem>(), c => c.BradazaGuid == PlaceholderContent.Clothing);
            Assert.True(wornTop == null, "the worn top was not evicted");
        }

        // Job 10: a morph card sets the morph (MorphableManager.SetMorph, weight 1); the panel's morph
        // slider then sets its weight (BradazaAppManager.SetMorphValue).
        [Fact]
        public void Morph_CardThenSlider_SetTheBlendShapeWeight()
        {
            var body = app.Avatar.GetComponentsInChildren<SkinnedMeshRenderer>().First(r => r.GetComponent<MeshItem>().BradazaGuid == PlaceholderContent.MaleMesh);
            if (app.Panel.SetSelectionFromGuid("Nose", false) && app.Panel.SelectedId == PlaceholderContent.Morph)
                app.Pick("Nose", PlaceholderContent.Morph);
            app.Pick("Nose", PlaceholderContent.Morph);
            Assert.True(body.sharedMesh.blendShapeCount > 0);
            int shape = Enumerable.Range(0, body.sharedMesh.blendShapeCount).First(i => body.sharedMesh.GetBlendShapeName(i).Contains(PlaceholderContent.Morph));
            Assert.Equal(100f, body.GetBlendShapeWeight(shape), 1);

            var slider = app.Panel.MorphSlider;
            Assert.True(slider.gameObject.activeSelf);
            slider.value = 0.25f;
            Assert.True(app.RunUntil(() => System.Math.Abs(body.GetBlendShapeWeight(shape) - 25f) < 0.5f, 500), "weight " + body.GetBlendShapeWeight(shape));
        }

        // Rule under job 10: a morph the store lacks (the app's own blink morph is not in the placeholder content)
        // fails its job cleanly: no exception, no morph on the avatar, and the slider's callback still runs.
        [Fact]
        public void Morph_MissingFromTheStore_FailsWithoutException()
        {
            const string blink = "5c5e4162-94f2-483b-952c-6631b1873dc0"; // Blink.morphMale1
            var exceptions = new System.Collections.Generic.List<string>();
            void Log(string message, string stack, LogType type) { if (type == LogType.Exception) lock (exceptions) exceptions.Add(message); }
            Application.logMessageReceived += Log;
            try
            {
                bool done = false;
                BradazaAppManager.SetMorphValue(blink, 0.5f, () => done = true);
                Assert.True(app.RunUntil(() => done, 500));
                app.Frames(5);
                lock (exceptions) Assert.Empty(exceptions);
                Assert.DoesNotContain(app.Avatar.MorphableManager.GetAllMorphableItems(), m => m.BradazaGuid == blink);
            }
            finally { Application.logMessageReceived -= Log; }
        }

        // Job 12: a decal card puts the decal on the body's mesh (Loader.LoadDecal), whose material takes it
        // (MeshItem.SyncDecals); its card again removes it.
        [Fact]
        public void Decal_PutOn_ThenRemoved()
        {
            DecalItem Find() => app.Avatar.GetComponentsInChildren<DecalItem>().FirstOrDefault(d => d.BradazaGuid == PlaceholderContent.Decal);
            if (Find() != null) app.Pick("On Body", PlaceholderContent.Decal);
            app.Pick("On Body", PlaceholderContent.Decal);
            Assert.NotNull(Find());
            Assert.Equal(1f, BodyMaterial().GetFloat("_DecalAlbedoStrength"));
            Assert.NotNull(BodyMaterial().GetTexture("_DecalTex"));
            app.Pick("On Body", PlaceholderContent.Decal);
            Assert.Null(Find());
        }

        Material BodyMaterial() => app.Avatar.BodyManager.BaseFigure.Meshes.GetItemAtIndex<MeshItem>(0).SMR.sharedMaterial;
    
        // Job 13: the colour helper shown for a worn item (its ColorPickerController) tints the item:
        // a hex value typed into the picker reaches FigureCheck.SetColorsWithId -> MeshItem.ApplyColor.
        [Fact]
        public void ColourTint_FromThePicker_ChangesTheItemsMaterialColour()
        {
            app.TakeOff("Tops", PlaceholderContent.Clothing);
            app.Pick("Tops", PlaceholderContent.Clothing);
            var picker = HelperBasePrefabs._instance.SelectionPanelContent.GetComponentsInChildren<ColorPickerController>().LastOrDefault();
            Assert.NotNull(picker);
            app.Frames(2);
            picker.HexField.text = "FF0000";
            picker.HexField.onEndEdit.Invoke("FF0000");
            var mesh = app.Avatar.CompoundManager.GetCompoundItem(PlaceholderContent.Clothing).GetComponentInChildren<MeshItem>();
            var colour = mesh.GetColor(0, 0);
            Assert.True(colour.HasValue);
            Assert.Equal(Color.red, colour.Value);
        }

        // The skin's colour helper (Body > Physique) tints the body: FigureItem.ApplyColor -> the skin-shader slots.
        [Fact]
        public void SkinTint_FromThePicker_ChangesTheBodysColour()
        {
            Assert.True(app.Panel.SetSelectionFromGuid("Physique", false));
            app.Frames(2);
            var picker = HelperBasePrefabs._instance.SelectionPanelContent.GetComponentsInChildren<ColorPickerController>().LastOrDefault();
            Assert.NotNull(picker);
            picker.HexField.text = "8B4513";
            picker.HexField.onEndEdit.Invoke("8B4513");
            Assert.Equal(new Color32(0x8B, 0x45, 0x13, 255), (Color32)BodyMaterial().GetColor("_Color0"));
        }
    }
}
