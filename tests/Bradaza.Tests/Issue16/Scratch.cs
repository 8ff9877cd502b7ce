using System.Linq;
using Bradaza.Asset;
using BradazaImplementationFramework;
using CollapsibleUI;
using Host;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
namespace Bradaza.Tests.Issue16
{
    [Collection("Unity engine")]
    public class Scratch : IClassFixture<EditScreen>
    {
        readonly EditScreen app; readonly ITestOutputHelper o;
        public Scratch(EditScreen app, ITestOutputHelper o) { this.app = app; this.o = o; }
        [Fact]
        public void Colour()
        {
            app.Pick("Tops", PlaceholderContent.Clothing);
            var pickers = Object.FindObjectsOfType<ColorPickerController>();
            o.WriteLine("pickers " + pickers.Length + " " + string.Join(",", pickers.Select(p => p.transform.parent?.name + "/" + p.gameObject.activeInHierarchy)));
            var picker = HelperBasePrefabs._instance.SelectionPanelContent.GetComponentInChildren<ColorPickerController>();
            int n = 0;
            picker.ColorChanged.AddListener((i, c) => { n++; o.WriteLine("changed " + i + " " + c); });
            app.Frames(2);
            picker.HexField.onEndEdit.Invoke("FF0000");
            o.WriteLine("n " + n + " cur " + string.Join(",", picker.GetCurrentColors()));
            var mesh = app.Avatar.CompoundManager.GetCompoundItem(PlaceholderContent.Clothing).GetComponentInChildren<MeshItem>();
            o.WriteLine("mats " + mesh.SMR.sharedMaterials.Length + " shader " + mesh.SMR.sharedMaterials[0].shader.name + " has " + mesh.SMR.sharedMaterials[0].HasProperty("_Color0") + " count " + mesh.GetMaterialCount() + " opts " + mesh.GetColorOptionCount(0));
            FigureCheck._instance.SetStoredInterface(PlaceholderContent.Clothing);
            FigureCheck._instance.SetColorsWithId(PlaceholderContent.Clothing, 0, Color.green, 0);
            o.WriteLine("after direct " + mesh.GetColor(0, 0));
        }
    }
}
