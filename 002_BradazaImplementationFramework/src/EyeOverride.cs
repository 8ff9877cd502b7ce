/*
 * Replaces the materials on an avatar's eye meshes with per-instance copies of an eye material and
 * a clear material, and tracks which material index holds the iris colors. Start clones both
 * materials so that color edits do not touch the shared assets. It records the default iris colors
 * and maps the two iris properties to color slots for the eye shader. SetEyesToOverrideMaterial
 * picks the first eye mesh found, copies its current colors into the eye material and swaps the
 * materials. ApplyColor and GetColors then work on that mesh through MatIndex.
 */
using UnityEngine;
using Bradaza.Asset;
using System.Collections.Generic;

public class EyeOverride : MonoBehaviour
{
	public Material NewEyeMaterial, ClearMaterial;

	public static EyeOverride _instance;
    List<Color> originalColors;
    public MeshItem currentFigureEyeItem;
    /// <summary>
    /// Material index that the color calls read and write; FindColorsOnEyes sets it to 1 or 0
    /// depending on where it finds a color.
    /// </summary>
    public int MatIndex = 1;
	void Start()
	{
		_instance = this;
		NewEyeMaterial = Instantiate(NewEyeMaterial);
		ClearMaterial = Instantiate(ClearMaterial);
		originalColors = new List<Color>();
		originalColors.Add(NewEyeMaterial.GetColor("_IrisPrimaryColor"));
		originalColors.Add(NewEyeMaterial.GetColor("_IrisSecondaryColor"));

		var shader = "Bradaza/Eye_Color_Customize";
		var dict = new Dictionary<int, string> { { 0, "_IrisPrimaryColor" }, { 1, "_IrisSecondaryColor" } };
		MeshItem.AddToShaderSubMaterialSlotMap(shader, dict);
	}

	public void ApplyColor(Color color, int slot)
	{
        currentFigureEyeItem.ApplyColor(color, slot, MatIndex);
    }

	public List<Color> GetOriginalColors()
	{
		return originalColors;
	}
    public List<Color> FindColorsOnEyes()
    {
        List<Color> colors = new List<Color>();
        // Index 1 is tried before index 0, and a color counts only if it is present and not fully
        // clear. If neither index has one, the defaults are returned and MatIndex keeps its
        // previous value.
        if (currentFigureEyeItem.GetColor(0,1) != null 
            && currentFigureEyeItem.GetColor(0,1) != Color.clear)
        {
            colors.Add(currentFigureEyeItem.GetColor(0,1).Value);
            colors.Add(currentFigureEyeItem.GetColor(1,1).Value);
            MatIndex = 1;
        }
        else if (currentFigureEyeItem.GetColor(0,0) != null 
            && currentFigureEyeItem.GetColor(0,0) != Color.clear)
        {
            colors.Add(currentFigureEyeItem.GetColor(0,0).Value);
            colors.Add(currentFigureEyeItem.GetColor(1,0).Value);
            MatIndex = 0;
        }
        else
        {
            colors.AddRange(originalColors);
        }
        return colors;
    }

    public List<Color> GetColors()
    {
        List<Color> colors = new List<Color>();
        // Each of the two iris slots falls back on its own to the default color recorded in Start
        // when the mesh has no value for it.
        if (currentFigureEyeItem.GetColor(0, MatIndex) != null)
        {
            colors.Add(currentFigureEyeItem.GetColor(0, MatIndex).Value);
        }
        else
        {
            colors.Add(originalColors[0]);
        }
        if (currentFigureEyeItem.GetColor(1, MatIndex) != null)
        {
            colors.Add(currentFigureEyeItem.GetColor(1, MatIndex).Value);
        }
        else
        {
            colors.Add(originalColors[1]);
        }
        return colors;
    }
    
    public void SetEyesToOverrideMaterial(GameObject avatar)
	{
        currentFigureEyeItem = null;
		var skinnedMeshRenderers = avatar.GetComponentsInChildren<SkinnedMeshRenderer>(false);
		foreach (var renderer in skinnedMeshRenderers)
		{
			if (renderer.transform.parent.gameObject.GetComponent<EyeItem>() != null)
			{
                // Only the first eye mesh found becomes currentFigureEyeItem; later eye renderers
                // only get their materials swapped.
                if (currentFigureEyeItem == null)
                {
					EyeItem eye = renderer.transform.parent.gameObject.GetComponent<EyeItem>();
					currentFigureEyeItem = eye.GetComponentInChildren<MeshItem>();
					var colors = FindColorsOnEyes();
					// colors[0] is clear only when FindColorsOnEyes fell back to defaults that are
					// themselves clear; in that case the defaults are written onto the mesh
					// instead of into the material.
					if (colors[0] != Color.clear)
					{
                    	NewEyeMaterial.SetColor("_IrisPrimaryColor", colors[0]);
                    	NewEyeMaterial.SetColor("_IrisSecondaryColor", colors[1]);
					}
					else
					{
                    	currentFigureEyeItem.ApplyColor(originalColors[0], 0, MatIndex);
                    	currentFigureEyeItem.ApplyColor(originalColors[1], 1, MatIndex);
					}
                }
				var mats = new List<Material>();
				for (var i = 0; i < renderer.sharedMaterials.Length; i++)
				{
					// Materials already swapped are skipped, so repeated calls do not stack. Any
					// material whose name contains "wet" becomes the clear material and every
					// other one the eye material. If all are already swapped, mats stays empty and
					// the renderer is left unchanged.
					if (renderer.sharedMaterials[i].name != NewEyeMaterial.name && renderer.sharedMaterials[i].name != ClearMaterial.name)
					{
					if (renderer.sharedMaterials[i].name.ToLower().Contains("wet"))
						{
						mats.Add(ClearMaterial);
					}
					else
					{
						mats.Add(NewEyeMaterial);
					}
					}
				}
				if (mats.Count > 0)
				{
					renderer.sharedMaterials = mats.ToArray();
				}
			}
		}
	}
}
