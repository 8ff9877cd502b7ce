using System.Linq;
using Bradaza.Asset;
using Host;
using UnityEngine;
using Xunit;

namespace Bradaza.Tests.Editing
{
    // Skin swap on the started app (own scene: the swap rebuilds the figure).
    [Collection("Unity engine")]
    public class SkinSwapTests : IClassFixture<EditScreen>
    {
        readonly EditScreen app;

        public SkinSwapTests(EditScreen app) { this.app = app; }

        // A skin card swaps the avatar's figure (FigureItem.Swap -> Loader.LoadFigure): the body keeps its
        // mesh and rig and its renderer takes the skin's material; the base skin's card swaps back.
        [Fact]
        public void Skin_SwapsTheBodysMaterial_AndBack()
        {
            FigureItem Figure() => app.Avatar.BodyManager.BaseFigure;
            Material Body() => Figure().Meshes.GetItemAtIndex<MeshItem>(0).SMR.sharedMaterial;
            var baseMaterial = Body().name;
            try
            {
                app.Pick("Skin", PlaceholderContent.MaleSkin);
                Assert.Equal(PlaceholderContent.MaleSkin, Figure().BradazaGuid);
                Assert.Equal(PlaceholderContent.MaleMesh, Figure().Meshes.GetItemAtIndex<MeshItem>(0).BradazaGuid);
                Assert.Equal("Placeholder_M_Skin Material", Body().name);
                Assert.Equal(PlaceholderContent.SkinShader, Body().shader.name);
            }
            finally
            {
                if (Figure().BradazaGuid != PlaceholderContent.MaleFigure) app.Pick("Skin", PlaceholderContent.MaleFigure);
            }
            Assert.Equal(PlaceholderContent.MaleFigure, Figure().BradazaGuid);
            Assert.Equal(baseMaterial, Body().name);
        }
    }
}
