using System.Linq;
using Bradaza.Asset;
using CollapsibleUI;
using UnityEngine;
using Xunit;

namespace Bradaza.Tests.Editing
{
    // The eye colour, from the started app through the panel's Eye Style helper.
    [Collection("Unity engine")]
    public class EyeColourTests : IClassFixture<EditScreen>
    {
        readonly EditScreen app;

        public EyeColourTests(EditScreen app) { this.app = app; }

        // The base avatar's eyes load with its figure and wear EyeOverride's iris material; a hex value typed
        // into the Eye Style picker reaches FigureCheck.SetColorsWithId("None") -> EyeOverride.ApplyColor.
        [Fact]
        public void EyeColour_FromThePicker_ChangesTheIrisColour()
        {
            var eyes = app.Avatar.GetComponentInChildren<EyeItem>();
            Assert.NotNull(eyes);
            Assert.Equal(Host.PlaceholderContent.Eyes, eyes.BradazaGuid);
            Assert.True(app.Panel.SetSelectionFromGuid("Eye Style", false));
            var picker = HelperBasePrefabs._instance.SelectionPanelContent.GetComponentsInChildren<ColorPickerController>().LastOrDefault();
            Assert.NotNull(picker);
            app.Frames(2);
            picker.HexField.text = "0000FF";
            picker.HexField.onEndEdit.Invoke("0000FF");
            var iris = EyeOverride._instance.currentFigureEyeItem.SMR.sharedMaterials[EyeOverride._instance.MatIndex];
            Assert.Equal(EyeOverride._instance.NewEyeMaterial, iris);
            Assert.Equal(Color.blue, iris.GetColor("_IrisPrimaryColor"));
        }
    }
}
