/*
 * Confirmation popup for removing a card: Setup stores the card id, shows the message and opens
 * the panel, Confirm raises OnDeleteClicked with that id and then closes, and Cancel just closes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class RemoveCreditCardPopup : MonoBehaviour
{
    public delegate void DeleteClicked(string id);
    public event DeleteClicked OnDeleteClicked;
    public Button Confirm;
    public Button Cancel;
    public TextMeshProUGUI TextElement;
    public GameObject MainPanel;
    private string idUsed;
    // Start is called before the first frame update
    void Start()
    {
        MainPanel.SetActive(false);
        Confirm.onClick.AddListener(ConfirmClicked);
        Cancel.onClick.AddListener(CancelClicked);
    }
    private void Close()
    {
        idUsed = string.Empty;
        TextElement.text = string.Empty;
        MainPanel.SetActive(false);
    }
    public void Setup(string id, string last4)
    {
        idUsed = id;
        TextElement.text = "Are you sure you want to remove the credit card ending in " + last4 + "?";
        MainPanel.SetActive(true);
    }
    private void ConfirmClicked()
    {
        if (OnDeleteClicked != null)
        {
            // Close blanks idUsed right after this call, so handlers must use the argument they
            // receive.
            OnDeleteClicked(idUsed);
        }
        Close();
    }
    private void CancelClicked()
    {
        Close();
    }
}
