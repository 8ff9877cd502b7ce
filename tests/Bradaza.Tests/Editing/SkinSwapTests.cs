using System.Linq;
using Bradaza.Asset;
using Host;
using UnityEngine;
using Xunit;

namespace Bradaza.Tests.Editing
{
    // Issue 16, JOBS.md 11: skin swap on the started app (own scene: the swap rebuilds the figure).
    [Collection("Unity engine")]
    public class SkinSwapTests : IClassFixture<EditScreen>
    {
        readonly EditScreen app;

        public SkinSwapTests(EditScreen app) { this.app = app; }

        // Job 11: a skin card swaps the avatar's figure (FigureItem.Swap -> Loader.LoadFigure): the body keeps
        // its mesh and rig and takes the skin's materials; the base skin's card swaps back.
        [Fact]
        public void Skin_SwapsTheFigure_AndBack()
        {
            FigureItem Figure() => app.Avatar.BodyManager.BaseFigure;
            System.Collections.Generic.List<string> Materials() => Figure().Materials.Keys.ToList();
            var baseMaterials = Materials();
            try
            {
                app.Pick("Skin", PlaceholderContent.MaleSkin);
                Assert.Equal(PlaceholderContent.MaleSkin, Figure().BradazaGuid);
                Assert.Equal("MaleSkin Figure", Figure().BradazaName);
                Assert.NotEqual(baseMaterials, Materials());
            }
            finally
            {
                if (Figure().BradazaGuid != PlaceholderContent.MaleFigure) app.Pick("Skin", PlaceholderContent.MaleFigure);
            }
            Assert.Equal(PlaceholderContent.MaleFigure, Figure().BradazaGuid);
            Assert.Equal(baseMaterials, Materials());
        }
    }
}
