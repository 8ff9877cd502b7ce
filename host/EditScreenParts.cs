using System.Collections.Generic;
using CollapsibleUI;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The edit screen's parts that item editing reaches, as the scene would hold them:
    /// the camera's body-part targets (CameraBoneTarget, for FigureCheck.FocusCamera), the selection
    /// panel's morph slider, and HelperBasePrefabs with the colour helper's prefab (a ColorPickerController
    /// with its controls, the preset and slot prefabs) and the panel content it is shown under.
    /// Serialized UnityEvent fields are made as Unity's serialization would make them.
    /// </summary>
    public static class EditScreenParts
    {
        public static void Add(Transform canvas, SelectionPanelManager panel, CameraController cameraController, MobileEditAvatarView editView)
        {
            new GameObject("CameraBoneTarget").AddComponent<CameraBoneTarget>();
            // The eye override material's shader (EyeOverride's colour slots 0 and 1): the iris colours it holds.
            Shader.DeclareProperties("Bradaza/Eye_Color_Customize", "_IrisPrimaryColor", "_IrisSecondaryColor");
            // The picker camera's quad shows the hue pad; its material is the one the pickers set the hue on.
            GameObject.Find("ColorPickerQuad").GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("UI/ColorPickerHue"));

            panel.MorphSlider = Ui<Slider>("MorphSlider", canvas);
            panel.MorphSlider.gameObject.SetActive(false);

            var content = Ui<RectTransform>("SelectionPanelContent", canvas);
            var prefabs = new GameObject("HelperBasePrefabs");
            prefabs.SetActive(false); // its Awake maps the items, so they are set first
            var helpers = prefabs.AddComponent<HelperBasePrefabs>();
            helpers.SelectionPanelContent = content;
            helpers.items = new List<HelperBasePrefabItems> { new HelperBasePrefabItems { helperBaseType = "Color", gameObject = ColorPicker(prefabs.transform, prefabs.transform) } };
            prefabs.SetActive(true);

            // The height slider (metres; the backdrop scales with it) and the picture mode's poses: the scene's
            // (AppScene's save/share part makes them) given their range, backdrop and pose clips.
            var height = Object.FindObjectOfType<HeightTextUpdate>() ?? Ui<HeightTextUpdate>("HeightTextUpdate", canvas);
            if (height.InputSlider == null) height.InputSlider = Ui<Slider>("HeightSlider", height.transform);
            height.InputSlider.minValue = 1.2f;
            height.InputSlider.maxValue = 2.2f;
            if (height.MetricText == null) height.MetricText = Ui<TMPro.TextMeshProUGUI>("Metric", height.transform);
            if (height.ImperialText == null) height.ImperialText = Ui<TMPro.TextMeshProUGUI>("Imperial", height.transform);
            if (height.background == null) height.background = new GameObject("Backdrop");
            var poses = Object.FindObjectOfType<PoseHelper>() ?? new GameObject("PoseHelper").AddComponent<PoseHelper>();
            if (poses.Items == null || poses.Items.Count == 0)
                poses.Items = new List<PoseHelperItem>();
            foreach (var name in new[] { "Wave", "Stand", "Sit" })
                poses.Items.Add(new PoseHelperItem { clip = new AnimationClip { name = name }, icon = new Texture2D(4, 4) });
            var random = Ui<RandomSelection>("RandomSelection", canvas);
            random.CategoryRandomButtonHolder = Ui<RectTransform>("RandomButtonHolder", random.transform).gameObject;
            random.CategoryRandomButton = Ui<Button>("RandomButton", random.CategoryRandomButtonHolder.transform);
            random.ItemScroll = Ui<RectTransform>("ItemScroll", random.transform);
            random.mobileEditAvatarView = editView;

            // The side panel sits on the right of the screen: the camera takes touches left of it. The camera's
            // start view is the whole body (CameraBoneTarget's "Body" zoom), its zoom kept in range; without a
            // start zoom the field of view is 0 and drags turn nothing.
            if (cameraController.SidePanel != null) cameraController.SidePanel.position = new Vector3(Screen.width * 0.75f, Screen.height * 0.5f, 0f);
            cameraController.startZoom = 45f;
            cameraController.startPanY = 1f;
            cameraController.ZoomClamp = true;

            // Spin: the spinner the avatar stands on turns by drags on the rotator panel.
            var spinner = cameraController.CharacterSpinner;
            if (spinner.GetComponent<Rigidbody>() == null) spinner.gameObject.AddComponent<Rigidbody>().useGravity = false;
            Ui<VRAvatarRotator>("AvatarRotator", canvas).CharacterSpinnerObject = spinner;

            // Click the figure: the figure's capsule under the spinner.
            var figureClick = new GameObject("FigureMouseSelect");
            figureClick.transform.SetParent(spinner, false);
            figureClick.AddComponent<CapsuleCollider>();
            var select = figureClick.AddComponent<FigureMouseSelect>();
            select.cameraController = cameraController;
            select.NoClickPanels = new[] { Object.FindObjectOfType<FigureCheck>().NoClickPanel };
        }

        /// <summary>The colour helper's prefab (inactive, so its Awake runs only on the shown copy); its
        /// preset and slot prefabs are made active under parts (Instantiate keeps a prefab's active state).</summary>
        static GameObject ColorPicker(Transform parent, Transform parts)
        {
            var root = Ui<RectTransform>("ColorPicker", parent).gameObject;
            root.SetActive(false);
            var picker = root.AddComponent<ColorPickerController>();
            var t = root.transform;
            picker.ColorOptionGridView = Ui<RectTransform>("ColorOptions", t);
            picker.ColorSinglesGridView = Ui<RectTransform>("ColorSingles", t);
            picker.HueSliderObject = Ui<RectTransform>("Hue", t).gameObject;
            picker.HueSlider = Ui<Slider>("HueSlider", picker.HueSliderObject.transform);
            picker.AlphaSliderParent = Ui<RectTransform>("Alpha", t).gameObject;
            picker.AlphaSlider = Ui<Slider>("AlphaSlider", picker.AlphaSliderParent.transform);
            picker.ColorHSVBlock = Ui<RectTransform>("HSV", t).gameObject;
            picker.ColorImageRect = Ui<ColorInputControl>("SVPad", picker.ColorHSVBlock.transform);
            picker.ColorImageRect.SelectionImage = Ui<Image>("Marker", picker.ColorImageRect.transform).rectTransform;
            picker.ColorImageRect.SVChanged = new UnityEngine.Events.UnityEvent();
            picker.RSliderObject = ChannelSlider("R", t);
            picker.GSliderObject = ChannelSlider("G", t);
            picker.BSliderObject = ChannelSlider("B", t);
            picker.RMaterial = new Material(Shader.Find("UI/Default"));
            picker.GMaterial = new Material(Shader.Find("UI/Default"));
            picker.BMaterial = new Material(Shader.Find("UI/Default"));
            picker.HSVButton = Ui<Button>("HSVButton", t);
            picker.RGBButton = Ui<Button>("RGBButton", t);
            picker.HexField = Ui<InputField>("Hex", t);
            picker.RNumber = Ui<Text>("RNumber", t);
            picker.GNumber = Ui<Text>("GNumber", t);
            picker.BNumber = Ui<Text>("BNumber", t);
            picker.ColorChanged = new ColorChangedEvent();

            var set = Ui<Button>("ColorSelection", parts).gameObject;
            var selection = set.AddComponent<ColorSelection>();
            selection.ColorOne = Ui<Image>("ColorOne", set.transform);
            selection.ColorTwo = Ui<Image>("ColorTwo", set.transform);
            selection.ColorThree = Ui<Image>("ColorThree", set.transform);
            selection.Selected = Ui<RectTransform>("Selected", set.transform).gameObject;
            picker.ColorSelectionItemPrefab = set;

            var slot = Ui<Button>("ColorSingle", parts).gameObject;
            var single = slot.AddComponent<ColorSingle>();
            single.Color = Ui<Image>("Color", slot.transform);
            single.Selected = Ui<RectTransform>("Selected", slot.transform).gameObject;
            single.ColorSingleSelected = new ColorSingleSelectedEvent();
            picker.ColorSelectionSinglesPrefab = slot;
            return root;
        }

        /// <summary>An R/G/B slider row: the slider's first child is its "Background" image.</summary>
        static GameObject ChannelSlider(string channel, Transform parent)
        {
            var row = Ui<RectTransform>(channel + "Slider", parent).gameObject;
            var slider = Ui<Slider>("Slider", row.transform);
            Ui<Image>("Background", slider.transform);
            return row;
        }

        static T Ui<T>(string name, Transform parent) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }
    }
}
