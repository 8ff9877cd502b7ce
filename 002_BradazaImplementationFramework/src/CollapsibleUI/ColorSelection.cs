/*
 * Palette button that shows up to three colors of a set. Clicking it raises ColorSelected with
 * itself and the set's list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CollapsibleUI
{
    public class ColorSelection : MonoBehaviour
    {
        public Image ColorOne;
        public Image ColorTwo;
        public Image ColorThree;
        public GameObject Selected;

        private List<Color> colorList;

        public ColorSelectedEvent ColorSelected;

        /// <summary>
        /// Keeps the list reference rather than a copy, so later changes to that list are passed on
        /// by ColorSelected. Two colors show first, second, second. One color fills all three
        /// images. An empty list leaves the images unchanged. Only the first three colors of a
        /// longer list are shown.
        /// </summary>
        public void SetColors(List<Color> colors)
        {
            colorList = colors;
            int count = colorList.Count;
            if (count == 0)
            {
                
            }
            else if (count == 1)
            {
                ColorOne.color = colorList[0];
                ColorTwo.color = colorList[0];
                ColorThree.color = colorList[0];
            }
            else if (count == 2)
            {
                ColorOne.color = colorList[0];
                ColorTwo.color = colorList[1];
                ColorThree.color = colorList[1];
            }
            else if (count > 2)
            {
                ColorOne.color = colorList[0];
                ColorTwo.color = colorList[1];
                ColorThree.color = colorList[2];
            }
	    }

        public void SelectedToggle(bool on)
        {
            // Compares with activeSelf, so the object's own state is set whatever the state of
            // its parents.
            if (Selected.activeSelf != on)
            {
                Selected.SetActive(on);
            }
        }
        
        /// <summary>
        /// Clicks the button in code, which raises ColorSelected once Start has added its listener.
        /// </summary>
        public void Select()
        {
            GetComponent<Button>().onClick.Invoke();
        }
        
        void Awake()
        {
            // A new event replaces any serialized one, so listeners must be added after Awake, as
            // SetupColorOptions does after Instantiate.
            ColorSelected = new ColorSelectedEvent();
        }

        // Use this for initialization
        void Start()
        {
            GetComponent<Button>().onClick.AddListener(ColorOptionSelected);
        }

        private void ColorOptionSelected()
        {
            if (ColorSelected != null)
            {
                ColorSelected.Invoke(this, colorList);
            }
        }

        // Update is called once per frame
        void Update()
        {

        }
    }

    [Serializable]
    public class ColorSelectedEvent : UnityEvent<ColorSelection, List<Color>>
    {
    }
}
