/*
 * Keeps the metric and imperial toggles mutually exclusive and saves the choice under the
 * "IMPERIAL_METRIC" key, with 1 for metric and 0 for imperial. It also maps the quality slider to
 * post-processing mode 0 or 1. Start restores the saved units and sets the slider before adding
 * any listeners, so restoring neither triggers the handlers nor saves again.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsSettings : MonoBehaviour
{
    public Toggle Metric;
    public Toggle Imperial;

    public Slider QualitySlider;

    public MobileEditAvatarView editAvatarView;

    public HeightTextUpdate heightTextUpdate;

    public void Setup()
    {

    }

    public void Close()
    {

    }

    /// <summary>
    /// Setting a Toggle's isOn to a new value fires its onValueChanged right away. This flag stops
    /// the other toggle's handler, reached through that nested call, from acting a second time.
    /// </summary>
    bool changedUnits = false;

    /// <summary>
    /// Any value above 0.5 selects mode 1, and 0.5 or below, including exactly 0.5, selects mode 0.
    /// </summary>
    void QualitySliderChanged(float value)
    {
        if (value > 0.5f)
        {
            editAvatarView.SetPostProcessingMode(1);
        }
        else
        {
            editAvatarView.SetPostProcessingMode(0);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // Without a saved key, both toggles keep the values they already have.
        if (PlayerPrefs.HasKey("IMPERIAL_METRIC"))
        {
            int val = PlayerPrefs.GetInt("IMPERIAL_METRIC");

            if (val == 0)
            {
                Metric.isOn = false;
                Imperial.isOn = true;
            }
            else
            {
                Metric.isOn = true;
                Imperial.isOn = false;
            }
        }

        {
            QualitySlider.value = 1.0f;
        }

        QualitySlider.onValueChanged.AddListener(QualitySliderChanged);
        Metric.onValueChanged.AddListener(MetricValueChanged);
        Imperial.onValueChanged.AddListener(ImperialValueChanged);
    }

    /// <summary>
    /// Turning metric on sets imperial off, and the nested imperial handler sees the flag and does
    /// nothing. The method then shows metric units and saves 1. Turning metric off sets imperial on
    /// instead, so one toggle is always on.
    /// </summary>
    void MetricValueChanged(bool val)
    {
        if (changedUnits == false)
        {
            changedUnits = true;

            if (val == true)
            {
                Imperial.isOn = false;

                heightTextUpdate.MetricButtonClicked();

                PlayerPrefs.SetInt("IMPERIAL_METRIC", 1);
                PlayerPrefs.Save();
            }
            else
            {
                // The guard is lifted so that the other toggle's handler switches the shown units and saves them.
                changedUnits = false;
                Imperial.isOn = true;
            }
        }

        // Cleared at the end as well, including after a nested handler has returned.
        changedUnits = false;
    }

    /// <summary>
    /// Mirrors MetricValueChanged, with imperial saved as 0.
    /// </summary>
    void ImperialValueChanged(bool val)
    {
        if (changedUnits == false)
        {
            changedUnits = true;

            if (val == true)
            {
                heightTextUpdate.ImperialButtonClicked();

                Metric.isOn = false;

                PlayerPrefs.SetInt("IMPERIAL_METRIC", 0);
                PlayerPrefs.Save();
            }
            else
            {
                // The guard is lifted so that the other toggle's handler switches the shown units and saves them.
                changedUnits = false;
                Metric.isOn = true;
            }
        }

        changedUnits = false;
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
