/*
 * Drives a color picker that edits a row of color slots using a hue slider, a saturation/value
 * area, RGB sliders and a hex field. SetupColorOptions builds the palette buttons and the slots,
 * then selects the first slot. Choosing a palette copies its colors into the slots. Each input
 * goes through SetColorManual into the hue slider and SV area, whose callbacks store h, s and v
 * and call ColorUpdated. ColorUpdated rebuilds the RGB controls, writes the selected slot and
 * raises ColorChanged. The picker camera renders once in Update after a change, not every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CollapsibleUI
{
    public class ColorPickerController : MonoBehaviour
    {
        public Transform ColorOptionGridView;
        public Transform ColorSinglesGridView;

        public Slider HueSlider;
        public Slider AlphaSlider;
        public GameObject AlphaSliderParent;
        public ColorInputControl ColorImageRect;

        public Material ColorHueMaterial;
        protected GameObject ColorPickerGO;
        protected Camera ColorPickerCamera;

        public Material RMaterial;
        public Material GMaterial;
        public Material BMaterial;

        public Color currentColor;

        public GameObject ColorSelectionItemPrefab;
        public GameObject ColorSelectionSinglesPrefab;

        private List<ColorSingle> singles = new List<ColorSingle>();
        private List<ColorSelection> sets = new List<ColorSelection>();

        public Button HSVButton;
        public Button RGBButton;

        public GameObject ColorHSVBlock;
        public GameObject HueSliderObject;

        public GameObject RSliderObject;
        public GameObject GSliderObject;
        public GameObject BSliderObject;

        private Slider RSlider;
        private Slider GSlider;
        private Slider BSlider;

        public InputField HexField;

        private Image RImage;
        private Image GImage;
        private Image BImage;

        public Text RNumber;
        public Text GNumber;
        public Text BNumber;

        /// <summary>
        /// SetRGBColors clears these while it writes a slider, so the matching ...Changed handler
        /// ignores writes made in code instead of sending them back through SetColorManual.
        /// </summary>
        private bool shouldUpdateR = true;
        private bool shouldUpdateG = true;
        private bool shouldUpdateB = true;

        /// <summary>
        /// Holds the last hex text written by SetRGBColors. HexValueChanged uses it to skip
        /// unchanged edits and to restore the field after bad input.
        /// </summary>
        public string CurrentHexValue { get; private set; }

        /// <summary>
        /// Hue, saturation and value are kept apart because the hue slider and the SV area each
        /// update only their own part before ColorUpdated combines them.
        /// </summary>
        private float h;
        private float s;
        private float v;
        private float a;

        private int colorCount;
        private ColorSingle selectedColor;

        public ColorChangedEvent ColorChanged;

        private bool _hidePicker;

        /// <summary>
        /// colors must hold at least one set, and the first set's count fixes how many slots exist.
        /// Palette colors are forced to alpha 1 in place, so the caller's lists change. Starting
        /// colors fill the slots by index and keep their alpha only when allowAlpha is true. Slots
        /// without a starting color begin as Color.clear.
        /// </summary>
        public void SetupColorOptions(List<List<Color>> colors, List<Color> startingColors = null, bool allowAlpha = false)
        {
            colorCount = colors[0].Count;
            foreach (List<Color> set in colors)
            {
                for (int i = 0; i < set.Count; i++)
                {
                    set[i] = new Color(set[i].r, set[i].g, set[i].b, 1);
                }

                GameObject go = Instantiate(ColorSelectionItemPrefab,
                    Vector3.zero, Quaternion.identity, ColorOptionGridView);
                var select = go.GetComponent<ColorSelection>();
                select.SetColors(set);
                select.ColorSelected.AddListener(ColorSelected);
                select.SelectedToggle(false);
                sets.Add(select);
            }

            for (int i = 0; i < colorCount; i++)
            {
                GameObject go = Instantiate(ColorSelectionSinglesPrefab,
                    Vector3.zero, Quaternion.identity, ColorSinglesGridView);
                var single = go.GetComponent<ColorSingle>();
                if (startingColors != null && i < startingColors.Count)
                {
                    Color sass = startingColors[i];
                    if (!allowAlpha)
                    {
                        sass.a = 1;
                        single.SetColor(sass);
                    }
                    else
                    {
                        single.SetColor(startingColors[i]);
                    }
                }
                else
                {
                    single.SetColor(Color.clear);
                }

                single.SetIndex(i);
                single.SelectedToggle(false);
                single.ColorSingleSelected.AddListener(SingleColorSelected);
                singles.Add(single);
            }

            // Setup is called here because Start may not have run yet on a newly created object.
            // Its RSlider check stops it from running twice.
            Setup();

            // Selecting the first slot pushes its color into the controls. The lines after it then
            // set currentColor, the HSV fields, the hue material and the RGB sliders directly, so
            // the state matches the slot without depending on slider callbacks. The out locals
            // shadow the fields, which is why the this. assignments are needed.
            SingleColorSelected(singles[0], singles[0].GetColor());
            
            currentColor = singles[0].GetColor();
            Color.RGBToHSV(currentColor, out float h, out float s, out float v);
            this.h = h;
            this.s = s;
            this.v = v;
            this.a = currentColor.a;
            
            ColorHueMaterial.SetFloat("_HueValue", h);
            SetRGBColors(currentColor);
        }

        /// <summary>
        /// Makes item the slot that ColorUpdated writes to, loads its color into the controls and
        /// leaves only that slot highlighted.
        /// </summary>
        private void SingleColorSelected(ColorSingle item, Color color)
        {
            selectedColor = item;
            SetColorManual(color);
            foreach (ColorSingle selection in singles)
            {
                if (selectedColor != selection)
                {
                    selection.SelectedToggle(false);
                }
                else
                {
                    selection.SelectedToggle(true);
                }
            }
        }

        void OnDestroy()
        {
            ColorChanged.RemoveAllListeners();
        }

        /// <summary>
        /// Reads the slots in index order, so each list position matches the index reported by
        /// ColorChanged.
        /// </summary>
        public List<Color> GetCurrentColors()
        {
            List<Color> cols = new List<Color>();
            foreach (ColorSingle single in singles)
            {
                cols.Add(single.GetColor());
            }

            return cols;
        }

        /// <summary>
        /// Pads the palette's list with Color.clear up to the slot count. This is the same list the
        /// palette button holds, so the padding stays on it. Entries beyond the slot count are
        /// ignored. Each slot is set and reported through ColorChanged, and then clicking the first
        /// slot in code makes it the selected one.
        /// </summary>
        private void ColorSelected(ColorSelection colorSetSelected, List<Color> colors)
        {
            if (singles.Count != colors.Count)
            {
                for (int i = colors.Count; i < singles.Count; i++)
                {
                    colors.Add(Color.clear);
                }
            }

            ColorSelection setSelected =  colorSetSelected;
            for (var i = 0; i < singles.Count; i++)
            {
                singles[i].SetColor(colors[i]);
                if (ColorChanged != null)
                {
                    ColorChanged.Invoke(i, colors[i]);
                }
            }
			
            singles[0].Select();
        }

        void Awake()
        {
            // The material and the picker object come from the shared CollapsibleUIBridge
            // instance, so that instance must exist before this Awake runs.
            ColorHueMaterial = CollapsibleUIBridge._instance.colorPickerMaterial;

            ColorPickerGO = CollapsibleUIBridge._instance.colorPicker;
            ColorPickerCamera = ColorPickerGO.GetComponent<Camera>();

            // Copies of the slider materials, so the gradients set by SetRGBColors affect only
            // this picker's sliders.
            RMaterial = Instantiate(RMaterial);
            GMaterial = Instantiate(GMaterial);
            BMaterial = Instantiate(BMaterial);
        }

        // Use this for initialization
        void Start()
        {
            HueSlider.onValueChanged.AddListener(HueChanged);
            ColorImageRect.SVChanged.AddListener(SVChanged);

            Setup();
            return;
        }

        private void Setup()
        {
            // RSlider stays null until this block has run, so Setup happens once, whichever of
            // SetupColorOptions or Start reaches it first.
            if (RSlider == null)
            {
                HSVButton.onClick.AddListener(HSVButtonClicked);
                RGBButton.onClick.AddListener(RGBButtonClicked);

                RSlider = RSliderObject.GetComponentInChildren<Slider>();
                // The child image named "Background" in each slider gets that slider's material
                // copy, which SetRGBColors fills with the channel gradient.
                RSlider.GetComponentsInChildren<Image>(true).Where(a => a.name == "Background").FirstOrDefault().material = RMaterial;
                RSlider.onValueChanged.AddListener(RSliderChanged);
                GSlider = GSliderObject.GetComponentInChildren<Slider>();
                GSlider.GetComponentsInChildren<Image>(true).Where(a => a.name == "Background").FirstOrDefault().material = GMaterial;
                GSlider.onValueChanged.AddListener(GSliderChanged);
                BSlider = BSliderObject.GetComponentInChildren<Slider>();
                BSlider.GetComponentsInChildren<Image>(true).Where(a => a.name == "Background").FirstOrDefault().material = BMaterial;
                BSlider.onValueChanged.AddListener(BSliderChanged);

                RImage = RSlider.transform.GetChild(0).GetComponent<Image>();
                GImage = GSlider.transform.GetChild(0).GetComponent<Image>();
                BImage = BSlider.transform.GetChild(0).GetComponent<Image>();

                HexField.onEndEdit.AddListener(HexValueChanged);

                HSVButton.onClick.Invoke();
            }
        }

        /// <summary>
        /// Runs when editing ends. The "#" prefix lets ColorUtility read the text as an HTML hex
        /// color, so "FF0000" gives red, which goes through SetColorManual. Text that fails to
        /// parse is replaced by the last good value.
        /// </summary>
        private void HexValueChanged(string value)
        {
            if (value == CurrentHexValue)
                return;
            Color color;
            bool worked = ColorUtility.TryParseHtmlString("#" + value, out color);
            if (worked)
            {
                SetColorManual(color);
            }
            else
            {
                HexField.text = CurrentHexValue;
            }
        }

        /// <summary>
        /// Combines this slider's value with the other two sliders' values at alpha 1, unless
        /// SetRGBColors is writing the slider.
        /// </summary>
        private void RSliderChanged(float val)
        {
            if (shouldUpdateR)
            {
                Color c = new Color(val, GSlider.value, BSlider.value);
                SetColorManual(c);
            }
        }

        private void GSliderChanged(float val)
        {
            if (shouldUpdateG)
            {
                Color c = new Color(RSlider.value, val, BSlider.value);
                SetColorManual(c);
            }
        }
        private void BSliderChanged(float val)
        {
            if (shouldUpdateB)
            {
                Color c = new Color(RSlider.value, GSlider.value, val);
                SetColorManual(c);
            }
        }

        private void HSVButtonClicked()
        {
            ColorHSVBlock.SetActive(true);
            HueSliderObject.SetActive(true);

            RSliderObject.SetActive(false);
            GSliderObject.SetActive(false);
            BSliderObject.SetActive(false);


            RGBButton.interactable = true;
            HSVButton.interactable = false;
        }

        private void RGBButtonClicked()
        {
            ColorHSVBlock.SetActive(false);
            HueSliderObject.SetActive(false);

            RSliderObject.SetActive(true);
            GSliderObject.SetActive(true);
            BSliderObject.SetActive(true);

            RGBButton.interactable = false;
            HSVButton.interactable = true;

        }

        /// <summary>
        /// Converts the color to HSV and writes it into the SV area and the hue slider. The stored
        /// state and the selected slot are updated by HueChanged and SVChanged when those controls
        /// report the change. Pure red (1, 0, 0) gives h 0, s 1, v 1.
        /// </summary>
        private void SetColorManual(Color color)
        {
            Color.RGBToHSV(color, out float h, out float s, out float v);
            ColorImageRect.SetSV(s, v);
            HueSlider.value = h;
            AlphaSlider.value = color.a;
        }

        private void SVChanged()
        {
            // The SV area's XY gives saturation on x and value on y.
            this.s = ColorImageRect.XY.x;
            this.v = ColorImageRect.XY.y;
            ColorUpdated();
            return;
        }

        /// <summary>
        /// Marks the picker for a re-render, rebuilds the color from h, s and v with alpha fixed at
        /// 1, and refreshes the RGB sliders and hex field. It then writes the selected slot and
        /// reports it by that slot's index.
        /// </summary>
        private void ColorUpdated()
        {
            SetPickerDirty();
            Color color = Color.HSVToRGB(h, s, v);
            color.a = 1;
            SetRGBColors(color);
            currentColor = color;
            if (selectedColor != null)
            {
                selectedColor.SetColor(color);
            }

            if (ColorChanged != null)
            {
                ColorChanged.Invoke(selectedColor.GetIndex(), currentColor);
            }

            return;
        }

		/// <summary>
		/// Starts true, so the first Update renders the picker once.
		/// </summary>
		private bool _pickerDirty = true;

        private void SetRGBColors(Color c)
        {
            // Each slider write happens while its flag is cleared, so the slider's handler skips
            // it.
            shouldUpdateR = false;
            RSlider.value = c.r;
            shouldUpdateR = true;

            shouldUpdateG = false;
            GSlider.value = c.g;
            shouldUpdateG = true;

            shouldUpdateB = false;
            BSlider.value = c.b;
            shouldUpdateB = true;

            // Each channel's material gets a gradient from that channel at 0 to that channel at 1,
            // with the other channels held. For c = (0.2, 0.5, 0.8), R runs from (0, 0.5, 0.8) to
            // (1, 0.5, 0.8).
            Color rmin = new Color(0, c.g, c.b, c.a);
            Color rmax = new Color(1, c.g, c.b, c.a);

            RMaterial.SetColor("_Color", rmin);
            RMaterial.SetColor("_Color2", rmax);

            Color gmin = new Color(c.r, 0, c.b, c.a);
            Color gmax = new Color(c.r, 1, c.b, c.a);

            GMaterial.SetColor("_Color", gmin);
            GMaterial.SetColor("_Color2", gmax);

            Color bmin = new Color(c.r, c.g, 0, c.a);
            Color bmax = new Color(c.r, c.g, 1, c.a);

            BMaterial.SetColor("_Color", bmin);
            BMaterial.SetColor("_Color2", bmax);

            // Turning each image off and on leaves it enabled but runs its disable and enable
            // handling again after the material change.
            RImage.enabled = false;
            RImage.enabled = true;
            GImage.enabled = false;
            GImage.enabled = true;
            BImage.enabled = false;
            BImage.enabled = true;

            // ToHtmlStringRGB drops alpha and gives six hex digits without "#", the same form
            // HexValueChanged parses.
            string HexString = ColorUtility.ToHtmlStringRGB(c);
            HexField.text = HexString;
            CurrentHexValue = HexString;

            // Channels are scaled to 0–255 and rounded by Convert.ToInt32, which rounds halves to
            // even. For example, 0.5 gives 127.5, shown as 128.
            RNumber.text = Convert.ToInt32(c.r * 255).ToString();
            GNumber.text = Convert.ToInt32(c.g * 255).ToString();
            BNumber.text = Convert.ToInt32(c.b * 255).ToString();
        }

        private void HueChanged(float hue)
        {
            ColorHueMaterial.SetFloat("_HueValue", hue);
            this.h = hue;
            ColorUpdated();
            return;
        }

        void Update()
        {
            if (_pickerDirty)
                RefreshPicker();
        }

        void SetPickerDirty()
        {
            _pickerDirty = true;
        }

        /// <summary>
        /// Activates the picker object only long enough to render its camera once, then hides it
        /// again.
        /// </summary>
        void RefreshPicker()
        {
            _pickerDirty = false;
            ColorPickerGO.SetActive(true);
            ColorPickerCamera.Render();
            ColorPickerGO.SetActive(false);
        }
    }
}
