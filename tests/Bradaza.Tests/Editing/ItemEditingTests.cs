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
    // Editing the avatar on the edit screen, from the started app
    // (the host's scene with the placeholder content) through the panel's own handlers.
    [Collection("Unity engine")]
    public class ItemEditingTests : IClassFixture<EditScreen>
    {
        readonly EditScreen app;

        public ItemEditingTests(EditScreen app) { this.app = app; }

        // The catalogue, searched per sub-category at the start (GetItemGUIDSInSubCategory ->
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

        // An item's card icon is the asset's thumbnail (Shop.GetAssetInfo -> sprite), not the app's none icon.
        [Fact]
        public void ItemIcon_IsTheAssetThumbnail()
        {
            Sprite icon = null;
            bool done = false;
            CollapsibleUIBridge._instance.GetItemIcon(PlaceholderContent.Hair, s => { icon = s; done = true; });
            Assert.True(app.RunUntil(() => done, 500));
            Assert.NotNull(icon);
            Assert.NotSame(BradazaAppManager.NoneIcon, icon);
            Assert.Equal("BradazaAppManager:Icon:" + PlaceholderContent.Hair, icon.texture.name);
        }

        // Clicking a card of an item not downloaded downloads it (Catalog.DownloadAsset),
        // marks it downloaded and then puts it on. No other test here presses the hair's card first;
        // the collection may have put the hair on, and then the click takes it off after the download.
        [Fact]
        public void Download_ThenWear()
        {
            string hair = PlaceholderContent.Hair;
            Assert.False(BaseFigure._instance.IsItemDownloaded(hair));
            bool downloaded = false, worn = app.Wears(hair);
            FigureCheck._instance.OnDoneDownload.AddListener(id => downloaded |= id == hair);
            app.Pick("Hair", hair);
            Assert.True(downloaded);
            Assert.True(BaseFigure._instance.IsItemDownloaded(hair));
            if (worn) app.Pick("Hair", hair);
            Assert.Contains(app.Avatar.GetComponentsInChildren<HairItem>(), h => h.BradazaGuid == hair);
        }

        // A clothing card puts the item on (Loader.LoadCloth); its card again takes it off.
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

        // A collection's card puts on all its items (Loader.LoadCollection); its top evicts the worn top
        // of the same regions and layer (ALEManager), so one top is worn. The app's collection
        // sub-category has no catalogue path, so the card is listed here as the bridge lists a path.
        [Fact]
        public void Collection_PutsOnItsItems_EvictingTheWornTop()
        {
            if (!app.Wears(PlaceholderContent.Clothing)) app.Pick("Tops", PlaceholderContent.Clothing);
            app.TakeOff("Hair", PlaceholderContent.Hair);
            var wornTop = app.Avatar.CompoundManager.GetCompoundItem(PlaceholderContent.Clothing);
            app.Panel.ApplyCategorySetup(new System.Collections.Generic.List<string> { "Wardrobe/Collection/AllCollections/" + PlaceholderContent.Collection });
            app.Pick("AllCollections", PlaceholderContent.Collection);
            Assert.True(app.Wears(PlaceholderContent.Hair));
            Assert.Single(app.Avatar.GetComponentsInChildren<ClothItem>(), c => c.BradazaGuid == PlaceholderContent.Clothing);
            Assert.True(wornTop == null, "the worn top was not evicted");
        }

        // A morph card sets the morph (MorphableManager.SetMorph, weight 1); the panel's morph
        // slider then sets its weight (BradazaAppManager.SetMorphValue).
        [Fact]
        public void Morph_CardThenSlider_SetTheBlendShapeWeight()
        {
            var body = app.Avatar.GetComponentsInChildren<SkinnedMeshRenderer>().First(r => r.GetComponent<MeshItem>().BradazaGuid == PlaceholderContent.MaleMesh);
            if (app.Panel.SetSelectionFromGuid("Nose", false) && app.Panel.SelectedId == PlaceholderContent.Morph)
                app.Pick("Nose", PlaceholderContent.Morph);
            app.Pick("Nose", PlaceholderContent.Morph);
            // A morph's card shows no busy panel, so its load may still run when the pick has settled.
            int Shape() => Enumerable.Range(0, body.sharedMesh.blendShapeCount).FirstOrDefault(i => body.sharedMesh.GetBlendShapeName(i).Contains(PlaceholderContent.Morph), -1);
            Assert.True(app.RunUntil(() => Shape() >= 0 && System.Math.Abs(body.GetBlendShapeWeight(Shape()) - 100f) < 1f, 500), "the morph's blend shape is not at full weight");
            int shape = Shape();

            var slider = app.Panel.MorphSlider;
            Assert.True(slider.gameObject.activeSelf);
            slider.value = 0.25f;
            Assert.True(app.RunUntil(() => System.Math.Abs(body.GetBlendShapeWeight(shape) - 25f) < 0.5f, 500), "weight " + body.GetBlendShapeWeight(shape));

            // A value set twice before the next sync still reaches the blend shape.
            var morph = app.Avatar.GetComponentsInChildren<MorphableItem>().First(m => m.BradazaGuid == PlaceholderContent.Morph);
            morph.Value = 60f;
            morph.Value = 60f;
            Assert.True(app.RunUntil(() => System.Math.Abs(body.GetBlendShapeWeight(shape) - 60f) < 0.5f, 100), "weight " + body.GetBlendShapeWeight(shape));
        }

        // A morph the store lacks (a guid no catalogue holds) fails its job cleanly: no exception,
        // no morph on the avatar, and the slider's callback still runs.
        [Fact]
        public void Morph_MissingFromTheStore_FailsWithoutException()
        {
            const string missing = "00000000-0000-4000-8000-000000000001";
            var exceptions = new System.Collections.Generic.List<string>();
            void Log(string message, string stack, LogType type) { if (type == LogType.Exception) lock (exceptions) exceptions.Add(message); }
            Application.logMessageReceived += Log;
            try
            {
                bool done = false;
                BradazaAppManager.SetMorphValue(missing, 0.5f, () => done = true);
                Assert.True(app.RunUntil(() => done, 500));
                app.Frames(5);
                lock (exceptions) Assert.Empty(exceptions);
                Assert.DoesNotContain(app.Avatar.MorphableManager.GetAllMorphableItems(), m => m.BradazaGuid == missing);
            }
            finally { Application.logMessageReceived -= Log; }
        }

        // A decal card puts the decal on the body's mesh (Loader.LoadDecal), whose material takes it
        // (MeshItem.SyncDecals); its card again removes it, from the material too.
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
            Assert.Equal(0f, BodyMaterial().GetFloat("_DecalAlbedoStrength"));
            Assert.Null(BodyMaterial().GetTexture("_DecalTex"));
        }

        Material BodyMaterial() => app.Avatar.BodyManager.BaseFigure.Meshes.GetItemAtIndex<MeshItem>(0).SMR.sharedMaterial;
    
        // The colour helper shown for a worn item (its ColorPickerController) tints the item:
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
