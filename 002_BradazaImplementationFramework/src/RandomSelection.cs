/*
 * Shows a random-pick button for a category when the category has at least three items, and clicks
 * one of them at random. UpdateCategoryRandomButton stores the item buttons and moves the item
 * scroll's left edge to make room for the button, or hides the button and narrows that offset.
 */
using System.Collections.Generic;
using CollapsibleUI.Test;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using BradazaImplementationFramework;
public class RandomSelection : MonoBehaviour
{
	public GameObject CategoryRandomButtonHolder;
	public Button CategoryRandomButton;
	public RectTransform ItemScroll;
	public MobileEditAvatarView mobileEditAvatarView;
	public static RandomSelection _instance;
	List<Button> currentGuidsForRandom = new List<Button>();

	void Start()
	{
		_instance = this;
		CategoryRandomButton.onClick.AddListener(CategoryRandomButtonClicked);
		CategoryRandomButtonHolder.SetActive(false);
	}

	private void CategoryRandomButtonClicked()
	{
		// Random.Range with integer bounds excludes the maximum, so index runs from 0 to Count -
		// 1.
		var index = UnityEngine.Random.Range(0, currentGuidsForRandom.Count);
		var b = currentGuidsForRandom[index];
		mobileEditAvatarView.SelectionItemClicked(b, true, true);
	}

	public void UpdateCategoryRandomButton(BradazaImplementationEnums.SubCategories subCat, List<Button> guids)
	{
		currentGuidsForRandom.Clear();
		// With fewer than three items the stored list stays empty and the scroll's left offset is
		// 15; otherwise it is 120.
		if (guids.Count < 3)
		{
			CategoryRandomButtonHolder.SetActive(false);
			SetLeft(ItemScroll, 15f);
		}
		else
		{
			foreach (var guid in guids)
			{
				currentGuidsForRandom.Add(guid);
			}
			CategoryRandomButtonHolder.SetActive(true);
			SetLeft(ItemScroll, 120f);
		}
	}

	public static void SetLeft(RectTransform rt, float left)
	{
		rt.offsetMin = new Vector2(left, rt.offsetMin.y);
	}

	private void AllRandomButtonClicked()
	{
		
	}
}
