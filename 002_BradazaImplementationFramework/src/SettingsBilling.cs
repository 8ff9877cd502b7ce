using System.Collections.Generic;
using BradazaImplementationFramework;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Billing tab of the settings panel: one CreditCardItem row per saved card. A row's delete button
/// opens RemoveCreditCardPopup, and its confirmation removes the card on the server
/// (BradazaFiatCart.RemoveBillingProfile, Shop.RemoveBilling) and rebuilds the list, so a card
/// stays listed until the server has removed it. Add Card opens the coin store's card form
/// (FiatAddCreditCard, which closes the store again while the settings panel shows), and a card it
/// adds rebuilds the list.
/// </summary>
public class SettingsBilling : MonoBehaviour
{
    public CreditCardItem CreditCardItemPrefab;
    public Transform CreditCardListParent;
    public RemoveCreditCardPopup removeCreditCardPopup;
    public Button AddCardButton;
    public FiatAddCreditCard addCreditCard;

    private List<CreditCardItem> createdItems = new List<CreditCardItem>();
    // Counts Setup and Close calls, so a list that arrives after a later Setup or Close is dropped.
    private int listRequest;

    /// <summary>
    /// Rebuilds the rows from the server's billing list. With shopping off the list stays empty.
    /// </summary>
    public void Setup()
    {
        Close();

        // Subscribed here rather than in Start, which does not run while the tab is inactive;
        // removed first so repeated Setup calls subscribe once.
        removeCreditCardPopup.OnDeleteClicked -= DeleteConfirmed;
        removeCreditCardPopup.OnDeleteClicked += DeleteConfirmed;
        addCreditCard.OnCCAdded -= Setup;
        addCreditCard.OnCCAdded += Setup;
        AddCardButton.onClick.RemoveListener(AddCardClicked);
        AddCardButton.onClick.AddListener(AddCardClicked);

        if (!BradazaAppManager.DoShopping)
        {
            return;
        }

        int request = listRequest;
        BradazaFiatCart.Instance.GetBillingProfiles((List<CreditCardProfile> profiles) =>
        {
            if (request != listRequest)
                return;

            foreach (var profile in profiles)
            {
                var item = Instantiate(CreditCardItemPrefab, CreditCardListParent);
                item.settingsBilling = this;
                item.SetupCC(profile.last4, profile.type, profile.addressId, profile.Id);
                createdItems.Add(item);
            }
        });
    }

    public void Close()
    {
        listRequest++;

        foreach (var item in createdItems)
        {
            Destroy(item.gameObject);
        }
        createdItems.Clear();
    }

    /// <summary>
    /// Called by a row's delete button: asks before anything is removed.
    /// </summary>
    public void RemoveCard(CreditCardItem item)
    {
        removeCreditCardPopup.Setup(item.stringId, item.lastFour);
    }

    void AddCardClicked()
    {
        FiatCartStateControl.Instance.CurrentFiatCartState = FiatCartState.NewCreditCard;
    }

    void DeleteConfirmed(string id)
    {
        BradazaFiatCart.Instance.RemoveBillingProfile(id, (bool success) =>
        {
            if (!success)
            {
                Debug.LogError("SettingsBilling: removing billing profile " + id + " failed");
            }

            Setup();
        });
    }
}
