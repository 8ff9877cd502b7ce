/*
 * Keeps two selection indicators exclusive: clicking either gender button shows its own indicator
 * and hides the other one. The click listeners are attached in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using CollapsibleUI;

namespace CollapsibleUI.Test
{
    public class GenderButtons : MonoBehaviour
    {
        public Button MaleButton;
        public GameObject MaleSelectedGameObject;
        public Button FemaleButton;
        public SelectionPanelManager selectionPanelManager;
        public GameObject FemaleSelectedGameObject;
        public static GenderButtons _instance;

        void Awake()
        {
            // The static instance is set in Awake, so other scripts can reach it from their Start.
            _instance = this;
        }
        void Start()
        {
            MaleButton.onClick.AddListener(MaleButtonClicked);
            FemaleButton.onClick.AddListener(FemaleButtonClicked);
        }

        public void MaleButtonClicked()
        {
            MaleSelectedGameObject.SetActive(true);
            FemaleSelectedGameObject.SetActive(false);
        }
        public void FemaleButtonClicked()
        {
            MaleSelectedGameObject.SetActive(false);
            FemaleSelectedGameObject.SetActive(true);
        }
    }
}
