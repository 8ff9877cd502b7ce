/*
 * Connects the collapsible selection UI to the avatar system. Start finds the color-picker camera
 * by name, caches its renderer's material and hides the camera object. It then registers this
 * component as the shared instance and gives the selection panel manager its icon lookups as
 * callbacks. Icon lookups answer through a callback instead of a return value. ApplyGuids switches
 * the figure's gender before it clears and rebuilds the category setup from a list of ids.
 */
using UnityEngine;
using CollapsibleUI;
using System;
using System.Linq;
using System.Collections.Generic;
using BradazaImplementationFramework;

public class CollapsibleUIBridge : MonoBehaviour
{
	public BaseFigure BaseFigureScript;
	public SelectionPanelManager SelectionPanelManager;
	public static CollapsibleUIBridge _instance;
	public GameObject colorPicker;
	public Material colorPickerMaterial { get; private set; }
	Dictionary<string, Sprite> categoryIcons = new Dictionary<string, Sprite>();
	void Start()
	{
        var cameras = FindObjectsOfType<Camera>();
		var hsv = cameras.Where(a => a.name == "ColorPickerCamera").FirstOrDefault();
		if (hsv == null) Debug.LogError("Can't find color picker camera!!");
        colorPicker = hsv.gameObject;
		colorPickerMaterial = colorPicker.GetComponentInChildren<Renderer>().material;
		colorPicker.SetActive(false);

		_instance = this;
		SelectionPanelManager.GetItemIcon = GetItemIcon;
		SelectionPanelManager.GetCategoryIcon = GetCategoryIcon;
	}

	public List<string> GetSiblingsFromId(string guid)
	{
		return SelectionPanelManager.GetSiblingsOfId(guid);
	}

	/// <summary>
	/// Category sprites are loaded from Resources once and cached by category name; when no sprite
	/// loads, nothing is cached and done is not called.
	/// </summary>
	void GetCategoryIcon(string category, Action<Sprite> done)
	{
		if (categoryIcons.ContainsKey(category))
		{
			done(categoryIcons[category]);
			return;
		}
		else
		{
			var cat = Resources.Load(category, typeof(Sprite)) as Sprite;
			if (cat != null)
			{
				categoryIcons[category] = cat;
				done(categoryIcons[category]);
			}
		}
	}
	public void GetItemIcon(string guid, Action<Sprite> done)
	{
		// An id containing "None_" gets "_M" or "_F" appended, by the figure's gender, before the
		// subcategory map lookup; ids found in neither the map nor the "Eye Style" branch answer
		// done with null.
		if (guid.Contains("None_"))
		{
			if (BaseFigure._instance.isMale)
			{
				guid += "_M";
			}
			else
			{
				guid += "_F";
			}
		}
		if (BaseFigure._instance.subcatMapData.ContainsKey(guid))
		{
			BradazaAppManager.GetIcon(guid, BaseFigure._instance.subcatMapData[guid], (result) =>
			{
			if (done != null) done(result);
			});
		}
		else if (guid.Contains("Eye Style"))
		{
			BradazaAppManager.GetIcon(guid, BradazaImplementationEnums.SubCategories.EyeColor, (result) =>
			{
			if (done != null) done(result);
			});
		}
		else
		{
			if (done != null) done(null);
		}
	}

    public void ApplyGuids(List<string> guids, bool male)
	{
		if (male)
		{
			CollapsibleUI.Test.GenderButtons._instance.MaleButtonClicked();
		}
		else
		{
			CollapsibleUI.Test.GenderButtons._instance.FemaleButtonClicked();
		}
		SelectionPanelManager.CleanUpCategorySetup();
		SelectionPanelManager.ApplyCategorySetup(guids);
	}

	/// <summary>
	/// True for short names containing "None"; a name of 32 characters or more, such as a full GUID
	/// string, never counts even if it contains "None".
	/// </summary>
	public static bool NoneCheck(string name)
	{
		if (name.Contains("None") && name.Length < 32)
		{
			return true;
		}
		return false;
	}

	void Update()
	{

	}
}
