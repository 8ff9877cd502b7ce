/*
 * Turns a Button into a selection tile that reports its SelectionItemData through the static
 * OnClicked event. AwakeStuff must be called before Start and OnDestroy, because they use the
 * button and image it caches. Start makes the image transparent and sizes the tile to 200x200.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BradazaImplementationFramework
{
    [RequireComponent(typeof(Button), typeof(Image))]
    public class SelectionItemMono : MonoBehaviour
    {
        private Button ItemButton;
        private Image ClickImage;

        public SelectionItemObject SelectionItemData;

        public string Name { get; set; }

        public delegate void ClickAction(SelectionItemObject itemData);
        /// <summary>
        /// Static, so a subscriber receives clicks from every instance.
        /// </summary>
        public static event ClickAction OnClicked;

        public void OnEnable()
        {
        }

        public void OnDestroy()
        {
            ItemButton.onClick.RemoveListener(ClickedOn);
        }

        void ClickedOn()
        {
            if (OnClicked != null)
            {
                OnClicked(SelectionItemData);
            }
        }

        public void AwakeStuff()
        {
            ItemButton = this.GetComponent<Button>();
            ClickImage = this.GetComponent<Image>();
            // The transparent image becomes the button's target graphic, which gives the tile its
            // clickable area.
            ItemButton.targetGraphic = ClickImage;
            ItemButton.onClick.AddListener(ClickedOn);
        }

        void Start()
        {
            ClickImage.color = Color.clear;

            RectTransform rect = this.GetComponent<RectTransform>();
            rect.sizeDelta = new Vector2(200f, 200f);
        }
    }
}
