using System;
using System.IO;
using BradazaImplementationFramework;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;
using DesktopUIControl = BradazaImplementationFramework.BradazaImplementationDesktopUIControl;

namespace Host
{
    /// <summary>
    /// What the desktop controller's edit mode uses on its scene's objects: the undo and redo buttons'
    /// icons, the avatar spinner's tumble (auto-spin), the 3D camera as the main camera with the share
    /// panel's photoshoots looking through it, the share backdrops and a foreground, the share panel's
    /// exit as one of the back buttons, the camera manager and thumbnail room the save's picture uses,
    /// and the export control (DesktopExportView) with the app's StreamingAssets and the exporter program.
    /// Part of CreateDesktopObjects.
    /// </summary>
    public sealed partial class AppScene
    {
        void CreateDesktopEditObjects(DesktopUIControl d)
        {
            foreach (var button in new[] { d.EditMode_UndoButton, d.EditMode_RedoButton })
            {
                new GameObject("Icon", typeof(RectTransform), typeof(Image)).transform.SetParent(button.transform, false);
                button.interactable = false; // nothing to undo or redo yet
            }
            d.AvatarSpinner.AddComponent<UNO_ObjectTumble>();
            d.EditMode_AutoSpinToggle.isOn = true;

            // The 3D camera renders the view: the share capture, the photoshoots and the save's camera reset use it.
            var camera = d.ThreeDCamera.gameObject.AddComponent<Camera>();
            camera.gameObject.tag = "MainCamera";
            var cameraController = new GameObject("CameraController").AddComponent<CameraController>();
            cameraController.mainCamera = camera;
            cameraController.target = cameraController.CharacterSpinner = d.AvatarSpinner.transform;
            Fill(cameraController, "ReferenceCanvas", "SidePanel");
            new GameObject("CameraManager").AddComponent<CameraManager>().cameraController = cameraController;
            new GameObject("ThumbnailCamera").AddComponent<Camera>().transform.SetParent(d.ThumbnailRoom.transform, false);
            d.maleSnapShotPose = new RuntimeAnimatorController { name = "MaleSnapShot" };
            d.femaleSnapShotPose = new RuntimeAnimatorController { name = "FemaleSnapShot" };

            // The share panel: two photo poses each, two backdrops (blank art) on the backdrop planes, one foreground.
            d.ReadyRoomCamera.gameObject.AddComponent<PostProcessingBehaviour>().profile = ScriptableObject.CreateInstance<PostProcessingProfile>();
            foreach (var shoot in new[] { d.photoShootObjectMale, d.photoShootObjectFemale })
            {
                shoot.cam = camera;
                shoot.photoshoot = new[] {
                    new Photoshoot.PhotoshootItem { pose = new RuntimeAnimatorController { name = "Pose1" } },
                    new Photoshoot.PhotoshootItem { pose = new RuntimeAnimatorController { name = "Pose2" } } };
            }
            d.BackButton_BackButtonList = new[] { d.ShareExitButton };
            Directory.CreateDirectory(Path.Combine(DataRoot, "Resources", "ImageBackgrounds"));
            foreach (var backdrop in new[] { "Backdrop1", "Backdrop2" })
                File.WriteAllBytes(Path.Combine(DataRoot, "Resources", "ImageBackgrounds", backdrop + ".png"), new byte[0]);
            var planes = new Renderer[2];
            for (int i = 0; i < 2; i++)
            {
                planes[i] = new GameObject("ShareBackground" + (i + 1)).AddComponent<MeshRenderer>();
                planes[i].sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
            }
            ShareBackgroundControl.ShareBackground1 = planes[0];
            ShareBackgroundControl.ShareBackground2 = planes[1];
            var foreground = new GameObject("Foreground");
            foreground.SetActive(false);
            d.ForegroundObjects.Add(foreground);
            BackgroundForegroundCTRL.Foregrounds = d.ForegroundObjects.ToArray();

            // The export control, hidden until the export button shows it; the app's StreamingAssets hold its export definition.
            var export = d.ExportControl.AddComponent<DesktopExportView>();
            export.ExportingInProgressPanel = d.ExportingInProgressPanel;
            export.ExporterPath = Path.Combine(AppContext.BaseDirectory, "exporter", "fbx-exporter");
            d.ExportControl.SetActive(false);
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "StreamingAssets")))
                File.Copy(file, Path.Combine(Application.streamingAssetsPath, Path.GetFileName(file)), true);
        }
    }
}
