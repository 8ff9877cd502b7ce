/*
 * Shows the avatar height from a slider in metres or in feet and inches, and scales a background
 * with it. When an avatar loads for editing in play mode, it sets the slider from the body height,
 * turns off the body's height scaling and makes every skinned mesh update when offscreen. Each
 * slider move stores the height, rewrites both texts and rescales the background. The metric and
 * imperial buttons toggle which text is visible.
 */
using Bradaza.Asset;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode()]
public class HeightTextUpdate : MonoBehaviour
{
	public Slider InputSlider;
	public TextMeshProUGUI MetricText;
	public TextMeshProUGUI ImperialText;
	public Button MetricButton;
	public Button ImperialButton;
	public Color OnColor;
	public Color OffColor;
	public AvatarItem CurrentAvatarItem;
	public GameObject background;

	public float CurrentHeight { get; private set; }

	private bool isShowingMetric;

	void Start()
	{
		InputSlider.onValueChanged.AddListener(SliderMoved);
		isShowingMetric = false;
		MetricText.gameObject.SetActive(false);
		ImperialText.gameObject.SetActive(true);
		if (Application.isPlaying)
		{
			BradazaImplementationFramework.BradazaAppManager.OnAvatarLoadedForEditing += AvatarLoadedForEditing;
		}
	}

	void OnDestroy()
	{
		BradazaImplementationFramework.BradazaAppManager.OnAvatarLoadedForEditing -= AvatarLoadedForEditing;
	}

	private void AvatarLoadedForEditing(GameObject avatar)
	{
		CurrentAvatarItem = avatar.GetComponent<AvatarItem>();
		// A stored height of 0 is treated as unset, and the slider starts at 1.81.
		if (CurrentAvatarItem.BodyManager.Height == 0)
		{
			InputSlider.value = 1.81f;
		}
		else
		{
			InputSlider.value = CurrentAvatarItem.BodyManager.Height;
		}
		if (CurrentAvatarItem.BodyManager.HeightScaleEnabled)
		{
			CurrentAvatarItem.BodyManager.HeightScaleEnabled = false;
		}

        var skinnedMeshRenderers = avatar.GetComponentsInChildren<SkinnedMeshRenderer>(true);
		foreach (var renderer in skinnedMeshRenderers)
		{
			renderer.updateWhenOffscreen = true;
		}

		UpdateScale();
    }

	private void UpdateScale()
	{
		if (background == null)
		{
			return;
		}

		// Maps the slider's position within its range to a background scale from 13.5 at the
		// minimum down to 5 at the maximum; halfway gives 9.25.
		var percent = Mathf.InverseLerp(InputSlider.minValue, InputSlider.maxValue, InputSlider.value);
		var scale = Mathf.Lerp(13.5f, 5, percent);

		background.transform.localScale = new Vector3(scale, scale, scale);
	}

	public void MetricButtonClicked()
	{
		if (!isShowingMetric)
		{
			isShowingMetric = true;
			MetricText.gameObject.SetActive(true);
			ImperialText.gameObject.SetActive(false);
		}
	}

	public void ImperialButtonClicked()
	{
		if (isShowingMetric)
		{
			isShowingMetric = false;
			MetricText.gameObject.SetActive(false);
			ImperialText.gameObject.SetActive(true);
		}
	}

	private void SliderMoved(float value)
	{
		CurrentHeight = value;
		MetricText.text = value.ToString("#.##");
		// Metres to feet and inches: 1.81 gives 5.938 feet, 5 whole feet and 0.938 × 12 = 11.26
		// inches, capped at 11, so the text reads 5' 11".
		var feet = value * 3.28084f;
		var feetWhole = Mathf.FloorToInt(feet);
		var inch = (feet % feetWhole) * 12f;
		if (inch > 11)
		{
			inch = 11;
		}

		ImperialText.text = feetWhole + "' " + inch.ToString("F0") + "\"";

		UpdateScale();
    }
}
