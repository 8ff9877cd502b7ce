/*
 * Shows one selectable item's state: its icon, premium price and owned badges, and whether it is
 * idle, downloading or selected. Premium and owned marks are set only when the app manager's
 * DoShopping is on. The selection state decides which overlay objects are active and whether the
 * attached Button can be pressed. SetSelectionState needs Awake to have found the Button first.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using BradazaImplementationFramework;

namespace CollapsibleUI
{
    public class ItemSelection : MonoBehaviour
    {
        public bool isDownloaded = true;
        public GameObject Selection;
        public GameObject NeedsDownload;
        public GameObject Downloading;
        public GameObject[] PremiumIcons;
        public GameObject[] IsOwnedIcons;
        public Image IconSlot;
        private Button button;
        private bool isPremium = false;
        private bool isOwned = false;
        public TextMeshProUGUI Price;
        private ItemSelectionState selectionState = ItemSelectionState.NotSelected;

        public void SetPremium(string price)
        {
            // With shopping off, the price text, flag and icons stay untouched, so the item never
            // reads as premium.
            if (BradazaAppManager.DoShopping == false)
            {
                return;
            }

            // A null or empty price also leaves the item unmarked, so isPremium stays false.
            if (string.IsNullOrEmpty(price))
            {
                return;
            }
            Price.text = price;
            isPremium = true;

            foreach (GameObject icon in PremiumIcons)
            {
                icon.SetActive(true);
            }
        }

        public void SetOwned()
        {
            if (BradazaAppManager.DoShopping == false)
            {
                return;
            }

            isOwned = true;
            foreach (GameObject icon in IsOwnedIcons)
            {
                icon.SetActive(true);
            }
        }

        /// <summary>
        /// Premium is cleared before SetOwned runs, so with shopping off the premium icons still
        /// hide but isOwned stays false.
        /// </summary>
        public void UpdateToOwned()
        {
            isPremium = false;
            foreach (GameObject icon in PremiumIcons)
            {
                icon.SetActive(false);
            }
            SetOwned();
        }

        public bool IsOwned()
        {
            return isOwned;
        }

        public bool IsPremium()
        {
            return isPremium;
        }

        public void SetIcon(Sprite icon)
        {
            IconSlot.sprite = icon;
        }

        /// <summary>
        /// Going back to NotSelected shows NeedsDownload again unless isDownloaded is true.
        /// </summary>
        public void DownloadDone()
        {
            SetSelectionState(ItemSelectionState.NotSelected);
        }


        public enum ItemSelectionState
        {
            NotSelected,
            Downloading,
            Selected
        }

        public void SetSelectionState(ItemSelectionState state)
        {
            // Before Awake, or without a Button on the object, the call is ignored and
            // selectionState keeps its old value.
            if (button == null)
            {
                return;
            }

            selectionState = state;
            switch (state)
            {
                case ItemSelectionState.NotSelected:
                    Selection.SetActive(false);
                    Downloading.SetActive(false);
                    // Only the idle state can show NeedsDownload; the other two states always hide
                    // it.
                    if (isDownloaded)
                    {
                        NeedsDownload.SetActive(false);
                    }
                    else
                    {
                        NeedsDownload.SetActive(true);
                    }
                    button.interactable = true;
                    break;
                case ItemSelectionState.Downloading:
                    Selection.SetActive(false);
                    Downloading.SetActive(true);
                    NeedsDownload.SetActive(false);
                    // Presses are blocked until the state changes away from Downloading.
                    button.interactable = false;
                    break;

                case ItemSelectionState.Selected:
                    Downloading.SetActive(false);
                    NeedsDownload.SetActive(false);
                    Selection.SetActive(true);
                    button.interactable = true;
                    break;
            }
        }

        void Awake()
        {
            // Cached so SetSelectionState can toggle interactable.
            button = GetComponent<Button>();
        }

        void Update()
        {

        }
    }
}
