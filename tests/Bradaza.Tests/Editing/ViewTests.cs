using System.Linq;
using Bradaza.Asset;
using BradazaImplementationFramework;
using CollapsibleUI;
using Host;
using Lean.Touch;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Bradaza.Tests.Editing
{
    // Height, randomize, poses, camera, spin and click-to-select on the started app's edit screen.
    [Collection("Unity engine")]
    public class ViewTests : IClassFixture<EditScreen>
    {
        readonly EditScreen app;

        public ViewTests(EditScreen app) { this.app = app; }

        // The height slider, set to the avatar's height (default 1.81 m) when it loaded, shows the
        // moved height in metres and feet/inches and scales the backdrop.
        [Fact]
        public void HeightSlider_ShowsTheHeight_AndScalesTheBackdrop()
        {
            var height = Object.FindObjectOfType<HeightTextUpdate>();
            Assert.Equal(1.81f, height.InputSlider.value, 3);
            height.InputSlider.value = 1.7f;
            Assert.Equal(1.7f, height.CurrentHeight, 3);
            Assert.Equal("1.7", height.MetricText.text);
            Assert.Equal("5' 7\"", height.ImperialText.text);
            Assert.Equal(Mathf.Lerp(13.5f, 5f, 0.5f), height.background.transform.localScale.x, 3);
        }

        static void Click(Button button) => button.OnPointerClick(new PointerEventData(null));

        /// <summary>The picture mode, as the user enters it: signed in through the VRChat menu's login button,
        /// the Send to VRChat button (an unowned item for sale would open the upload cart instead, so the hair
        /// comes off); the edit view's item menu lists the poses.</summary>
        MobileEditAvatarView PoseMode()
        {
            var menu = VRChatMenu._instance;
            if (!menu.IsLoggedInToVRChat())
            {
                VRChatOAuthManager.Instance.SaveUsername("poser");
                Click(menu.LoginToSaveBtn);
                Assert.True(app.RunUntil(() => menu.IsLoggedInToVRChat() && !menu.Loading.activeSelf, 3000), "not signed in");
            }
            app.TakeOff("Hair", PlaceholderContent.Hair);
            Click(menu.SendToVRChatBtn);
            Assert.True(VRChatMenu.isInCaptureMode);
            return Object.FindObjectOfType<MobileEditAvatarView>();
        }

        static void LeavePoseMode() => Click(VRChatMenu._instance.CancelImageCaptureButton);

        static AnimationClip PoseOnAvatar() =>
            ((AnimatorOverrideController)BradazaAppManager.GetCurrentAvatarItem().GetComponent<Animator>().runtimeAnimatorController)["Pose"];

        // A pose's button in the pose list puts that pose on the avatar (PoseHelper.ApplyPose).
        [Fact]
        public void Pose_ButtonPutsThePoseOnTheAvatar()
        {
            var view = PoseMode();
            try
            {
                var buttons = view.SelectionItemParent.GetComponentsInChildren<Button>();
                Assert.Equal(PoseHelper.poseHelperInstance.GetPoseHelperNames(), buttons.Select(b => b.name));
                buttons[1].onClick.Invoke();
                Assert.Same(PoseHelper.poseHelperInstance.Items[1].clip, PoseOnAvatar());
                buttons[2].onClick.Invoke();
                Assert.Same(PoseHelper.poseHelperInstance.Items[2].clip, PoseOnAvatar());
            }
            finally { LeavePoseMode(); }
        }

        // With three or more items listed the random button shows; it puts a random one of them on.
        [Fact]
        public void Randomize_PutsARandomListedPoseOn()
        {
            var view = PoseMode();
            try
            {
                var random = RandomSelection._instance;
                Assert.True(random.CategoryRandomButtonHolder.activeSelf);
                Random.InitState(7);
                int expected = Random.Range(0, 3);
                Random.InitState(7);
                random.CategoryRandomButton.onClick.Invoke();
                Assert.Same(PoseHelper.poseHelperInstance.Items[expected].clip, PoseOnAvatar());
                Assert.Equal("AnimationIndex:" + expected, view.SelectedItemGuid);
            }
            finally { LeavePoseMode(); }
        }

        static LeanFinger Finger(int index, Vector2 from, Vector2 to) =>
            new LeanFinger { Index = index, Set = true, StartScreenPosition = from, LastScreenPosition = from, ScreenPosition = to };

        // A one-finger drag orbits (the camera's target turns), a two-finger pinch zooms (field of
        // view), and opening a sub-category focuses the camera on its part of the body.
        [Fact]
        public void Camera_OrbitZoomAndFocus()
        {
            var cam = Object.FindObjectOfType<CameraController>();
            Input.SetMousePosition(new Vector3(500, 400, 0)); // over the view, left of the side panel
            app.Frames(3);
            var yaw = cam.target.localEulerAngles.y;
            var fov = cam.mainCamera.fieldOfView;
            try
            {
                LeanTouch.Fingers.Add(Finger(0, new Vector2(100, 100), new Vector2(160, 100)));
                app.Frames(10);
                Assert.NotEqual(yaw, cam.target.localEulerAngles.y);

                LeanTouch.Fingers.Clear();
                LeanTouch.Fingers.Add(Finger(0, new Vector2(100, 100), new Vector2(80, 100)));
                LeanTouch.Fingers.Add(Finger(1, new Vector2(200, 100), new Vector2(220, 100)));
                app.Frames(10);
                Assert.True(cam.mainCamera.fieldOfView < fov, "fov " + fov + " -> " + cam.mainCamera.fieldOfView);
                LeanTouch.Fingers.Clear();

                // The user opens Hair: the camera turns to the head (CameraBoneTarget "Head": zoom 18, panned to the head bone).
                app.Panel.SetSelectionFromGuid("Tops", false);
                app.Panel.GetComponentsInChildren<Button>().First(b => b != null && b.name == "Hair").onClick.Invoke();
                app.Frames(120);
                Assert.Equal(18f, cam.mainCamera.fieldOfView, 1);
                var head = CameraManager.Instance.GetBoneTransform(HumanBodyBones.Head);
                Assert.NotNull(head);
                Assert.Equal(head.position.y, cam.mainCamera.transform.localPosition.y, 2);
            }
            finally { LeanTouch.Fingers.Clear(); }
        }

        // A drag over the avatar's rotator panel turns the character spinner.
        [Fact]
        public void Spin_DragTurnsTheSpinner()
        {
            var rotator = Object.FindObjectOfType<VRAvatarRotator>();
            var spinner = rotator.CharacterSpinnerObject;
            var before = spinner.localEulerAngles.y;
            var data = new PointerEventData(EventSystem.current) { delta = new Vector2(5, 0) };
            ExecuteEvents.Execute(rotator.gameObject, data, ExecuteEvents.pointerEnterHandler);
            ExecuteEvents.Execute(rotator.gameObject, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(rotator.gameObject, data, ExecuteEvents.dragHandler);
            ExecuteEvents.Execute(rotator.gameObject, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(rotator.gameObject, data, ExecuteEvents.pointerExitHandler);
            Assert.Equal(Mathf.Repeat(before - 5f, 360f), spinner.localEulerAngles.y, 3);
        }

        // A click on the figure that hits a worn item selects that item in the panel.
        [Fact]
        public void ClickOnTheFigure_SelectsTheWornItem()
        {
            if (!app.Wears(PlaceholderContent.Hair)) app.Pick("Hair", PlaceholderContent.Hair);
            app.Panel.SetSelectionFromGuid("Tops", false);
            var select = Object.FindObjectOfType<FigureMouseSelect>();
            var hair = app.Avatar.CompoundManager.GetCompoundItem(PlaceholderContent.Hair);
            var hairMesh = hair.GetComponentInChildren<SkinnedMeshRenderer>();
            string selected = null;
            app.Panel.OnItemSelected += Selected;
            void Selected(bool manual, string id) => selected = id;
            try
            {
                var body = app.Avatar.GetComponentsInChildren<MeshItem>().First(m => m.BradazaGuid == PlaceholderContent.MaleMesh);
                // The ray meets the figure's capsule, then (after the meshes are baked into colliders) the hair before the body.
                Input.SetMousePosition(new Vector3(500, 400, 0)); // over the view, left of the side panel
                Physics.SimulatedHits = new[] { new RaycastHit { collider = select.GetComponent<Collider>(), distance = 1f } };
                Input.SimulateMouseButtonDown(0);
                app.Frames(1);
                Input.SimulateMouseButtonUp(0);
                app.Frames(1);
                Physics.SimulatedHits = new[] {
                    new RaycastHit { collider = body.GetComponent<MeshCollider>(), distance = 2.1f },
                    new RaycastHit { collider = hairMesh.GetComponent<MeshCollider>(), distance = 2f } };
                app.Frames(2);
                Assert.Equal(PlaceholderContent.Hair, selected);
                Assert.Equal("Hair", app.Panel.OpenSubCategory.Name);
                Assert.Equal(PlaceholderContent.Hair, app.Panel.SelectedId);
            }
            finally
            {
                app.Panel.OnItemSelected -= Selected;
                Physics.SimulatedHits = new RaycastHit[0];
            }
        }
    }
}
