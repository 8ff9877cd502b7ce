using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tints up to three images. The first colour sets all three, the second sets secondary and
/// tertiary, and any later colour sets only tertiary.
/// </summary>
public class ColorTintButton : MonoBehaviour
{
    /// <summary>
    /// The button.
    /// </summary>
    public Button colorButton;

    /// <summary>
    /// The primary color of the button. Example: the background of the button.
    /// </summary>
    public Image primaryColorImage;

    /// <summary>
    /// The color of the secondary Image. Example: the icon tint.
    /// </summary>
    public Image secondaryColorImage;

    public Image tertiaryColorImage;

    public Color colorTint;
    public Color colorTintSecondary;
    public Color colorTintTertiary;

    /// <summary>
    /// Optional None icon.
    /// </summary>
    public GameObject none_icon;

    /// <summary>
    /// The border that indicates this color is being used.
    /// </summary>
    public GameObject colorSelectBorder;

    /// <summary>
    /// The colors assigned to this button.
    /// </summary>
    public List<Color> colors;

    public void Start()
    {
    }

    /// <summary>
    /// Determines whether this button is being used.
    /// </summary>
    /// <returns><c>true</c> if this button is being used; otherwise, <c>false</c>.</returns>
    public bool IsOn()
    {
        // This throws if colorSelectBorder is unassigned, unlike SetSelectBorder, which checks for
        // null.
        return colorSelectBorder.activeSelf;
    }

    /// <summary>
    /// Sets the status of the background border.
    /// </summary>
    /// <param name="inMode">If set to <c>true</c> in mode: show the border, otherwise hide how border.</param>
    public void SetSelectBorder(bool inMode)
    {
        if (colorSelectBorder != null)
            colorSelectBorder.SetActive(inMode);
    }

    /// <summary>
    /// Sets the image color.
    /// </summary>
    /// <param name="inImage">In image.</param>
    /// <param name="inColor">In color.</param>
    public void SetImageColor(Image inImage, Color inColor)
    {
        inImage.color = inColor;
    }

    /// <summary>
    /// Resets the colors.
    /// </summary>
    public void ResetColors()
    {
        colors.Clear();
        // A new list is assigned, so a list obtained earlier from GetColors no longer follows this
        // button.
        colors = new List<Color>();
        SetImageColor(primaryColorImage, Color.white);
        SetImageColor(secondaryColorImage, Color.white);
        SetImageColor(tertiaryColorImage, Color.white);
    }

    /// <summary>
    /// Sets None icons active and tinted icons inactive.
    /// </summary>
    public void SetNone()
    {
        primaryColorImage.gameObject.SetActive(false);
        secondaryColorImage.gameObject.SetActive(false);
        tertiaryColorImage.gameObject.SetActive(false);
        none_icon.SetActive(true);
    }

    /// <summary>
    /// Sets the color of the icons.
    /// </summary>
    /// <param name="inColor">In color.</param>
    public void SetColor(Color inColor)
    {
        Color newColor = inColor;

        // The tier is picked from how many colours have been added since the last clear. Every
        // call appends, so a fourth colour only changes tertiary.
        if (colors.Count == 0)
        {
            colorTint = newColor;
            SetImageColor(primaryColorImage, newColor);
            SetImageColor(secondaryColorImage, newColor);
            SetImageColor(tertiaryColorImage, newColor);
        }
        else if (colors.Count == 1)
        {
            colorTintSecondary = newColor;
            SetImageColor(secondaryColorImage, newColor);
            SetImageColor(tertiaryColorImage, newColor);
        }
        else if (colors.Count >= 2)
        {
            colorTintTertiary = newColor;
            SetImageColor(tertiaryColorImage, newColor);
        }

        colors.Add(newColor);
    }

    /// <summary>
    /// Clears all the color data, but does NOT reset the UI colors.
    /// </summary>
    public void ClearColors()
    {
        colors.Clear();
    }

    /// <summary>
    /// Sets the color of the icons with a list of colors.
    /// </summary>
    /// <param name="inColors">In colors.</param>
    public void SetColors(List<Color> inColors)
    {
        // The colours append to the existing ones. Call ClearColors or ResetColors first to start
        // again from the primary colour.
        foreach (Color color in inColors)
            SetColor(color);
    }

    /// <summary>
    /// Gets the list of colors this button has been set to.
    /// </summary>
    /// <returns>The colors.</returns>
    public List<Color> GetColors()
    {
        // This returns the live list, so changes made by the caller affect how SetColor picks the
        // tier.
        return colors;
    }
}
