/*
 * Marks one child of this transform as the selected entry: its Button is made non-interactable and
 * its second child shown, while every sibling gets the reverse.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CollapsibleUI
{
    public class CategorySelection : MonoBehaviour
    {

        public void SelectedElement(GameObject itemObject)
        {
            Transform obj = transform;
            foreach (Transform item in obj)
            {
                if(item.gameObject == itemObject)
                {
                    item.GetComponent<Button>().interactable = false;
                    // Each child must have a Button and at least two children, or these calls
                    // fail.
                    item.GetChild(1).gameObject.SetActive(true);
                }
                else
                {
                    item.GetComponent<Button>().interactable = true;
                    item.GetChild(1).gameObject.SetActive(false);
                }
            }
        }
    }
}
