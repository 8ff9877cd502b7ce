using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Cart that VRChatMenu opens when the avatar being sent wears premium items the user does not own.
/// It shows how many products they are and their coin total, and buys them all in one check-out
/// (BradazaAssetCart.BuyMultipleProducts); only a check-out the server reports as paid marks them
/// owned. After a purchase the send to VRChat continues; too few coins opens the coin store.
/// </summary>
public class AssetUploadCart : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last instance to wake wins.
    /// </summary>
    public static AssetUploadCart Instance;

    public GameObject MainPanel;
    public TextMeshProUGUI ItemCountText;
    public TextMeshProUGUI TotalText;
    public Button BuyButton;
    public Button CancelButton;
    public GameObject ProcessingObject;
    public CreditCardStatus statusPopup;

    private List<string> assetsToBuy = new List<string>();

    private void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        BuyButton.onClick.AddListener(BuyButtonClicked);
        CancelButton.onClick.AddListener(Close);
        MainPanel.SetActive(false);
    }

    /// <summary>
    /// Every asset must be a product (BaseFigure.IsItemPremium checked that). Assets sold by the
    /// same product are kept once, so that product is neither added to the cart nor counted twice.
    /// </summary>
    public void Setup(List<string> assets)
    {
        assetsToBuy.Clear();
        var productIds = new List<ulong>();
        uint total = 0;
        foreach (var asset in assets)
        {
            ProductData data = BradazaAssetCart.Instance.GetProductDetails(asset);
            if (!productIds.Contains(data.lowestPriceId))
            {
                productIds.Add(data.lowestPriceId);
                assetsToBuy.Add(asset);
                total += data.lowestPriceInt;
            }
        }

        ItemCountText.text = assetsToBuy.Count + (assetsToBuy.Count == 1 ? " item" : " items") + " on your avatar must be purchased before sending it to VRChat.";
        TotalText.text = total.ToString("N0");
        BuyButton.interactable = true;
        MainPanel.SetActive(true);
    }

    void Close()
    {
        MainPanel.SetActive(false);
    }

    void BuyButtonClicked()
    {
        BuyButton.interactable = false;
        ProcessingObject.SetActive(true);
        BradazaAssetCart.Instance.BuyMultipleProducts(assetsToBuy, (success, message) =>
        {
            ProcessingObject.SetActive(false);
            if (success)
            {
                // As BuyItem does: every asset its bought product sells is owned now.
                foreach (var asset in assetsToBuy)
                {
                    var productId = BradazaAssetCart.Instance.GetProductDetails(asset).lowestPriceId;
                    foreach (var owned in BradazaAssetCart.Instance.GetAllAssetsFromProductID(productId))
                    {
                        BradazaAssetCart.Instance.AddToOwned(owned);
                        CollapsibleUI.FigureCheck._instance.UpdateItemToOwned(owned);
                    }
                }

                BradazaFiatCart.Instance.UpdateCoinBalance();
                Close();
                statusPopup.Setup(true, "", "Your purchase was successful!", "OKAY", () =>
                {
                    VRChatMenu._instance.SendToVRChatClicked();
                });
            }
            else if (message == "insufficient")
            {
                // "insufficient" is the marker BuyMultipleProducts gives for too few coins.
                Close();
                statusPopup.Setup(true, "", "Uh oh! Looks like you need a few more coins to purchase these products.", "OKAY", () =>
                {
                    FiatCartStateControl.Instance.CurrentFiatCartState = FiatCartState.FiatCartItemList;
                });
            }
            else
            {
                statusPopup.Setup(true, "", "There was an error processing your purchase.", "OKAY", () =>
                {
                    BuyButton.interactable = true;
                });
            }
        });
    }
}
