/*
 * One color slot of the picker, holding a color and its index. Clicking it raises
 * ColorSingleSelected with itself and its color.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CollapsibleUI
{
	public class ColorSingle : MonoBehaviour
	{
		public Image Color;
		public GameObject Selected;

		public ColorSingleSelectedEvent ColorSingleSelected;

		private Color color;

		private int Index;

		public Color GetColor()
		{
			return color;
		}

		public void SetIndex(int index)
		{
			Index = index;
		}

		public int GetIndex()
		{
			return Index;
		}

		/// <summary>
		/// Updates both the stored color and the image, so GetColor and the display stay in step.
		/// </summary>
		public void SetColor(Color c)
		{
			color = c;
			Color.color = color;
		}

		// Use this for initialization
		void Start()
		{
			GetComponent<Button>().onClick.AddListener(ColorOptionSelected);
		}

		/// <summary>
		/// Has the same effect as a user click once Start has registered the listener.
		/// </summary>
		public void Select()
		{
			GetComponent<Button>().onClick.Invoke();
		}

		public void SelectedToggle(bool on)
		{
			Selected.SetActive(on);
		}

		private void ColorOptionSelected()
		{
			if (ColorSingleSelected != null)
			{
				ColorSingleSelected.Invoke(this, color);
			}
		}
	}

	[Serializable]
	public class ColorSingleSelectedEvent : UnityEvent<ColorSingle, Color>
	{
	}
}
