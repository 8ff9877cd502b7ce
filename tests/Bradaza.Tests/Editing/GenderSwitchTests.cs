using System.Linq;
using Bradaza.Asset;
using BradazaImplementationFramework;
using Host;
using UnityEngine;
using Xunit;

namespace Bradaza.Tests.Editing
{
    // The male/female switch of the started app (own scene: it replaces the avatar).
    [Collection("Unity engine")]
    public class GenderSwitchTests : IClassFixture<EditScreen>
    {
        readonly EditScreen app;

        public GenderSwitchTests(EditScreen app) { this.app = app; }

        static string FigureOf(AvatarItem avatar) => avatar.GetComponentInChildren<FigureItem>(true).BradazaGuid;
        static string Idle(AvatarItem avatar) => avatar.GetComponent<Animator>().runtimeAnimatorController.name;

        // The female button loads the female base avatar (EditAvatar -> Loader.LoadAvatar) on the female rig and
        // gives the panel the female catalogue; the male button brings the male avatar back, with the top the user
        // had put on (the entry kept per gender). The gender the app reads from the figure's name picks the idle
        // animation and IsMale.
        [Fact]
        public void FemaleButton_LoadsTheFemaleRig_AndMaleButtonTheKeptMaleLook()
        {
            var figure = BaseFigure._instance;
            Assert.True(figure.isMale);
            Assert.True(BradazaAppManager.IsMale());
            Assert.Equal("MaleIdle", Idle(app.Avatar));
            app.Pick("Tops", PlaceholderContent.Clothing);
            var male = app.Avatar;

            figure.femaleButton.onClick.Invoke();
            Assert.True(app.RunUntil(() => app.Avatar != null && app.Avatar != male && !figure.isMale && figure.maleButton.interactable, 2000), "no female avatar");
            app.Frames(5);
            Assert.True(male == null); // the male avatar was destroyed
            Assert.Equal(PlaceholderContent.FemaleFigure, FigureOf(app.Avatar));
            Assert.Contains(app.Avatar.GetComponentsInChildren<RigItem>(true), r => r.BradazaGuid == PlaceholderContent.FemaleRig);
            Assert.DoesNotContain(app.Avatar.GetComponentsInChildren<RigItem>(true), r => r.BradazaGuid == PlaceholderContent.MaleRig);
            Assert.False(BradazaAppManager.IsMale());
            Assert.Equal("FemaleIdle", Idle(app.Avatar));

            var female = app.Avatar;
            figure.maleButton.onClick.Invoke();
            Assert.True(app.RunUntil(() => app.Avatar != null && app.Avatar != female && figure.isMale && figure.femaleButton.interactable, 2000), "no male avatar");
            app.Frames(5);
            Assert.Equal(PlaceholderContent.MaleFigure, FigureOf(app.Avatar));
            Assert.True(app.Wears(PlaceholderContent.Clothing));
            Assert.Equal("MaleIdle", Idle(app.Avatar));
        }
    }
}
