/*
 * Drives the buy panel for a selected item and the single-item purchase flow. Selecting an item
 * records its guid and, for a premium item with cached product data that the user doesn't own,
 * shows the panel with price, product id and icon. The buy button logs in first if needed, asks
 * BradazaAssetCart.CanIBuy for a checkout, confirms the coin spend, calls BuyIt and on success
 * marks every asset sharing the bought product as owned. currentGuid, currentProductId and isDown
 * are shared by these steps, and cameraController stays disabled while a request or popup is open.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Bradaza;

public class BuyItem : MonoBehaviour
{

    public Image image;
    public TextMeshProUGUI priceText;
    public Button BuyNowButton;
    public UNOui_Animate mainPanel;
    public CollapsibleUI.SelectionPanelManager SelectionPanel;
    /// <summary>
    /// True while the panel is shown; TogglePanel is its only writer.
    /// </summary>
    private bool isDown = false;
    private string currentGuid;
    /// <summary>
    /// Cheapest coin product of currentGuid, updated only when ItemSelected leaves the panel shown.
    /// </summary>
    private ulong currentProductId;

    public ConfirmPurchasePopup confirmCoinPopup;
    public CreditCardStatus statusPopup;

    public CameraController cameraController;

    public GameObject BuyNowUIBlock;
    
    public GameObject ProcessingObject;

    [SerializeField] public GameObject loadingObject;
    [SerializeField] public TextMeshProUGUI buyButtonText;

    public static BuyItem _instance;
    
    /// <summary>
    /// Set when ToggleTemp hides an open panel, so a later ToggleTemp(true) knows to reopen it.
    /// </summary>
    private bool tempToggle = false;

    void Start()
    {
        SelectionPanel.OnItemSelectedSimple += ItemSelected;
        BuyNowButton.onClick.AddListener(BuyNowClicked);
        _instance = this;
        // Keeps the button label in step with the login state.
        VRChatMenu.OnUserLogInChanged += LoginChanged;
    }

    private void LoginChanged(bool status)
    {
        UpdateBuyButtonText();
    }

    /// <summary>
    /// Shows a cancellable LOGGING IN popup and runs the login job. On success the chain is: coin
    /// balance, figure asset download, owned-product query, then logged-in menu state, after which
    /// the buy flow starts again if the current item is still not owned. A failure not marked as
    /// aborted shows a message; the popup's cancel calls CancelRequest.
    /// </summary>
    private void SetupLogin()
    {
        var loginJobRequest = VRChatOAuthManager.EnqueueInstancedNewRequest();
        loginJobRequest.mainThread = true;
        loginJobRequest.OnJobDone += (a) =>
        {
            if (a.wasSuccess == true)
            {
                statusPopup.TurnOff();
                
                loadingObject.SetActive(true);
                
                var username = loginJobRequest.vrchatUserName;
                VRChatMenu._instance.VRChatEmailDisplay.text = username;
                
                BradazaFiatCart.Instance.UpdateCoinBalance();

                BaseFigure._instance.DownloadAssetsForMainFigures(() =>
                {
                    BradazaAssetCart.Instance.QueryForProductsOwned((result) =>
                    {
                        VRChatMenu._instance.ToggleLoggedIn(true, true, () =>
                            {
                                BaseFigure._instance.ResetView();

                                loadingObject.SetActive(false);
                    
                                UpdateBuyButtonText();
                                if (!BradazaAssetCart.Instance.DoIOwn(currentGuid))
                                {
                                    // Re-enters BuyNowClicked, which now passes the login check.
                                    BuyNowClicked();
                                }
                                
                                cameraController.isEnabled = true;
                            });
                    });

                }, (float progress) =>
                {
                });
            }
            else if (!a.wasAborted.HasValue || a.wasAborted.Value == false)
            {
                statusPopup.TurnOff();
                
                statusPopup.Setup(false, "", $"Login Failed. Please try logging in again to purchase items.", "OKAY", () =>
                {
                    cameraController.isEnabled = true;
                });
            }
        };
                    
        statusPopup.Setup(false, "",$"LOGGING IN...", "CANCEL", () =>
        {
            cameraController.isEnabled = true;
            VRChatOAuthManager.Instance.CancelRequest();
        });
        
        // The camera stays off until one of the popup callbacks turns it back on.
        cameraController.isEnabled = false;
    }

    /// <summary>
    /// Does nothing when shopping is off; when logged out it starts login instead, which may
    /// re-enter here afterwards.
    /// </summary>
    void BuyNowClicked()
    {
        if (!BradazaImplementationFramework.BradazaAppManager.DoShopping)
        {
            return;
        }

        if (!VRChatMenu._instance.IsLoggedInToVRChat())
        {
            SetupLogin();
            return;
        }
        
        // Blocks further clicks and input until CanIBuy reports.
        BuyNowButton.interactable = false;
        BuyNowUIBlock.SetActive(true);
        ProcessingObject.SetActive(true);
        cameraController.isEnabled = false;
        BradazaAssetCart.Instance.CanIBuy(currentProductId, ((success, total, hash, type) =>
        {
            // STOP LOADING HERE
            ProcessingObject.SetActive(false);
            if (!success)
            {
                // CanIBuy passes "insufficient" in the total slot for a coin shortfall; closing
                // this popup switches the fiat cart to its item list.
                if (total == "insufficient")
                {
                    statusPopup.Setup(true, "", $"Uh oh! Looks like you need a few more coins to purchase this product.", "OKAY", () =>
                    {
                        cameraController.isEnabled = true;
                        BuyNowButton.interactable = true;
                        
                        FiatCartStateControl.Instance.CurrentFiatCartState = FiatCartState.FiatCartItemList;
                    });
                }
                else
                {
                    statusPopup.Setup(true, "", $"Uh oh! Looks like there was an error processing.", "OKAY", () =>
                    {
                        cameraController.isEnabled = true;
                        BuyNowButton.interactable = true;
                    });
                }
            }
            else
            {
                cameraController.isEnabled = false;
                // The confirmation shows the displayed price text, not the total that CanIBuy
                // returned.
                string formattedTotal = $"Are you sure you want to spend <b>{priceText.text}</b> coins on this item?";
                confirmCoinPopup.Setup(formattedTotal, "YES! PLEASE", (result =>
                {
                    if (result)
                    {
                        DoItemBuy(hash, type);
                    }
                    else
                    {
                        cameraController.isEnabled = true;
                        BuyNowButton.interactable = true;
                    }
                }));
            }
            
            // Runs on every outcome, so the input block is always removed once CanIBuy has
            // answered.
            BuyNowUIBlock.SetActive(false);
        }));
    }

    /// <summary>
    /// hash and type come from CanIBuy and go unchanged to BuyIt.
    /// </summary>
    void DoItemBuy(string checkoutHash, string checkoutType)
    {
        ProcessingObject.SetActive(true);
        BradazaAssetCart.Instance.BuyIt(checkoutHash, checkoutType, result =>
        {
            ProcessingObject.SetActive(false);
            if (result)
            {
                statusPopup.Setup(true, "", $"Your purchase was successful!", "OKAY", () =>
                {
                    cameraController.isEnabled = true;
                });
        
                BradazaFiatCart.Instance.UpdateCoinBalance();
                // Marks the owned assets before the panel is hidden.
                RefreshView();
                TogglePanel(false);
            }
            else
            {
                statusPopup.Setup(true, "", "There was an error processing your purchase.", "OKAY", () =>
                {
                    cameraController.isEnabled = true;
                });
            }
        
            // Runs in both branches after any TogglePanel(false), so the button ends up
            // interactable either way.
            BuyNowButton.interactable = true;
        });
    }

    /// <summary>
    /// Marks every asset that includes the purchased product as owned, both in the cart cache and
    /// in the figure UI; the product comes from currentGuid.
    /// </summary>
    private void RefreshView()
    {
        ProductData selectedProduct = BradazaAssetCart.Instance.GetProductDetails(currentGuid);
        
        List<string> allAssets = BradazaAssetCart.Instance.GetAllAssetsFromProductID(selectedProduct.lowestPriceId);

        foreach (string asset in allAssets)
        {
            BradazaAssetCart.Instance.AddToOwned(asset);
            CollapsibleUI.FigureCheck._instance.UpdateItemToOwned(asset);
        }
    }

    /// <summary>
    /// Hides and restores the panel temporarily: off hides only a shown panel and remembers that it
    /// did, and on reopens only a panel hidden this way.
    /// </summary>
    public void ToggleTemp(bool on)
    {
        if (on && tempToggle)
        {
            tempToggle = false;
            TogglePanel(true);
        }
        else if (!on && isDown)
        {
            tempToggle = true;
            TogglePanel(false);
        }
    }

    public void UpdateBuyButtonText()
    {
        if (!VRChatMenu._instance.IsLoggedInToVRChat())
        {
            buyButtonText.text = "LOGIN AND BUY";
        }
        else
        {
            buyButtonText.text = "BUY";
        }
    }

    /// <summary>
    /// Also clears the loading indicator; the panel object is activated before On() if it was
    /// inactive.
    /// </summary>
    public void TogglePanel(bool on)
    {
        if (loadingObject != null) loadingObject.SetActive(false);
        
        if (on)
        {
            UpdateBuyButtonText();
            isDown = true;

            if (!mainPanel.gameObject.activeInHierarchy)
            {
                mainPanel.gameObject.SetActive(true);
            }
            
            mainPanel.On();
            BuyNowButton.interactable = true;
        }
        else
        {
            isDown = false;
            mainPanel.Off();
            BuyNowButton.interactable = false;
        }
    }

    /// <summary>
    /// currentGuid is updated before any check, so it tracks the latest selection even when the
    /// panel stays hidden.
    /// </summary>
    void ItemSelected(string id)
    {
        if (!BradazaImplementationFramework.BradazaAppManager.DoShopping)
        {
            return;
        }
        
        currentGuid = id;

        ProductData productData = BradazaAssetCart.Instance.GetProductDetails(id);
        if (productData == null)
        {
            if (isDown)
            {
                TogglePanel(false);
            }
            return;
        }

        // Ownership is read from BaseFigure here, not from the cart's owned list.
        bool doIOwn = BaseFigure._instance.IsItOwned(id);
        if (doIOwn)
        {
            if (isDown)
            {
                TogglePanel(false);
            }

            return;
        }

        // Premium status decides visibility: shown for premium, hidden otherwise; a panel already
        // in the right state is left alone.
        bool isPremium = BaseFigure._instance.IsItemPremium(id);
        if (isPremium && !isDown)
            TogglePanel(true);
        else if (!isPremium && isDown)
            TogglePanel(false);
        
        // Price, product id and icon are refreshed only when the panel ends up shown.
        if (isDown)
        {
            priceText.text = productData.lowestPrice;
            currentProductId = productData.lowestPriceId;

            if (loadingObject != null) loadingObject.SetActive(true);
            
            CollapsibleUIBridge._instance.GetItemIcon(id, (result) =>
            {
                if (loadingObject != null) loadingObject.SetActive(false);
                
                image.sprite = result;
            });
        }
    }
}
