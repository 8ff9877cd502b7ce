/*
 * Shows the list of purchasable coin packs while the cart state is FiatCartItemList and tears it
 * down when the state leaves it. Setup spawns one row per pack, sorted by coin amount, and wires
 * each row's button to CoinPackSelected with that pack's id. CoinPackSelected adds the pack to the
 * cart and moves on to the card list. If the user is not logged in, it first runs a login popup,
 * an OAuth job, an asset download and an owned-products query, then calls itself again. The
 * isShowing flag is shared with the asynchronous callbacks so replies arriving after Close are
 * ignored, and Inputs tracks spawned rows so Close can destroy them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bradaza.Net;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FiatCartItemList : MonoBehaviour
{
    public GameObject MainPanel;
    public Button BuyButton;
    public Button ExitButton;
    public TextMeshProUGUI BuyButtonText;
    public TextMeshProUGUI CoinTotalText;
    public TextMeshProUGUI PriceTotalText;
    public SetEndOfText CoinEndText;
    public RectTransform CoinOffersParent;
    public GameObject CoinOfferPrefab;
    public GameObject SettingUpObject;
    public CreditCardStatus popupWindow;
    public ConfirmLogin loginPopup;
    /// <summary>
    /// True from Setup until Close; callbacks in DoSetupCoroutine check it and drop their results
    /// once the list has closed.
    /// </summary>
    private bool isShowing = false;
    private bool isLoggedIn = false;
    /// <summary>
    /// Every row spawned for the current opening; Close destroys their GameObjects and empties it
    /// so rows do not pile up across openings.
    /// </summary>
    private List<FiatCartItem> Inputs = new List<FiatCartItem>();
    public GameObject Loading;

    void Start()
    {
        // The panel starts hidden and only appears when a state change enters FiatCartItemList.
        FiatCartStateControl.Instance.OnFiatCartStateChanged += OnFiatStateChanged;
        ExitButton.onClick.AddListener(ExitButtonClicked);
        MainPanel.gameObject.SetActive(false);
    }

    private void OnFiatStateChanged(FiatCartState previousState, FiatCartState currentState)
    {
        // Entering the list state rebuilds it, leaving it for any state closes it, and changes
        // between two other states are ignored.
        if (currentState == FiatCartState.FiatCartItemList)
        {
            Setup();
        }
        else if (previousState == FiatCartState.FiatCartItemList)
        {
            Close();
        }
    }

    private void Setup()
    {
        isShowing = true;
        // Totals start at zero and Buy stays disabled, because this path never fills in cart
        // totals.
        BuyButton.interactable = false;
        CoinTotalText.text = "0";
        CoinEndText.SetPosition();
        PriceTotalText.text = "$0.00";

        // Turn on loading screen
        SettingUpObject.SetActive(true);

        // Only forgets references; rows from an earlier opening were already destroyed by Close.
        Inputs.Clear();
        var theList = BradazaFiatCart.Instance.GetCoinPackDetails();

        // Ascending by coin amount, e.g. packs of 1000, 100 and 500 appear as 100, 500, 1000;
        // OrderBy is stable, so equal amounts keep their source order.
        List<GetProductDetailResult> orderList = theList.Values.OrderBy(o => o.virtualCurrencyTypeDetails.amount).ToList();

        foreach (var theItem in orderList)
        {
            GameObject spawned = Instantiate(CoinOfferPrefab, Vector3.zero, Quaternion.identity, CoinOffersParent);
            FiatCartItem item = spawned.GetComponent<FiatCartItem>();
            Texture2D theIcon = null;
            // A missing icon, or one that is not a Texture2D (the as cast yields null), leaves the
            // row with a null icon.
            var icon = BradazaFiatCart.Instance.GetCoinPackIcon(theItem.id);
            if (icon != null)
            {
                theIcon = icon as Texture2D;
            }

            // The listener captures this local, so each row's button reports its own pack id.
            ulong itemID = theItem.id;
            // Only the first entry of prices is shown, so each pack needs at least one price.
            item.Setup(theItem.virtualCurrencyTypeDetails.amount, theItem.description, theItem.prices[0].price.ToString(), theIcon);
            Inputs.Add(item);
            item.SelectedButton.onClick.AddListener(() => CoinPackSelected(itemID));


        }


        //Show list right away
        SettingUpObject.SetActive(false);
        // The list is shown synchronously, without waiting for any cart or login data.
        MainPanel.gameObject.SetActive(true);
    }


    /// <summary>
    /// Fetches cart contents and then pack details, and fills the totals and Buy label. Each
    /// callback sets its flag before checking isShowing so the WaitUntil always ends, and the
    /// coroutine rechecks isShowing after each wait to stop if the panel closed meanwhile.
    /// </summary>
    IEnumerator DoSetupCoroutine()
    {
        bool initialCartItemQtys = false;
        Dictionary<ulong, uint> itemStates = null;
        string subtotal = "$0.00";
        uint coinCount = 0;

        // Reset so the Buy label reflects this reply rather than a previous login state.
        isLoggedIn = false;
        BradazaFiatCart.Instance.GetFiatCart((items, sub, loggedIn) =>
        {
            initialCartItemQtys = true;
            if (!isShowing)
            {
                return;
            }
            itemStates = items;
            subtotal = sub;
            isLoggedIn = loggedIn;
        });

        yield return new WaitUntil(() => initialCartItemQtys);
        if (!isShowing)
        {
            yield break;
        }

        // Logged-out users see a label saying buying will start with a login.
        if (isLoggedIn)
        {
            BuyButtonText.text = "BUY";
        }
        else
        {
            BuyButtonText.text = "LOGIN AND BUY";
        }


        bool getCartProducts = false;
        BradazaFiatCart.Instance.GetCoinInformation(results =>
       {
           getCartProducts = true;

           if (!isShowing)
           {
               return;
           }

           //Setup CartItems
           if (results.Count > 0)
           {
               // Use Linq to order packs by amount value
               List<GetProductDetailResult> orderList = results.OrderBy(o => o.virtualCurrencyTypeDetails.amount).ToList();

               // Rows built here get no icon, since theIcon stays null.
               foreach (var theItem in orderList)
               {
                   GameObject spawned = Instantiate(CoinOfferPrefab,
                      Vector3.zero, Quaternion.identity, CoinOffersParent);
                   FiatCartItem item = spawned.GetComponent<FiatCartItem>();
                   Texture2D theIcon = null;
                   ulong itemID = theItem.id;
                   item.Setup(theItem.virtualCurrencyTypeDetails.amount, theItem.description, theItem.prices[0].price.ToString(), theIcon);
                   Inputs.Add(item);
                   item.SelectedButton.onClick.AddListener(() => CoinPackSelected(itemID));
               }

               // Counts coins from the cart state captured by the first call; with no pack results
               // coinCount stays 0.
               coinCount = BradazaFiatCart.Instance.GetCoinTotalInCart(itemStates);
           }
       });

        yield return new WaitUntil(() => getCartProducts);
        if (!isShowing)
        {
            yield break;
        }


        SettingUpObject.SetActive(false);
        MainPanel.gameObject.SetActive(true);
        // The n0 format groups thousands with no decimals, e.g. 12500 becomes "12,500" under a
        // culture that uses comma separators.
        CoinTotalText.text = string.Format("{0:n0}", coinCount);
        CoinEndText.SetPosition();
        PriceTotalText.text = subtotal;
        // Buy is enabled only when the cart reply held at least one entry.
        if (itemStates.Count > 0)
        {
            BuyButton.interactable = true;
        }
    }


    /// <summary>
    /// Maps the toggle to a quantity (on is 1, off is 0) and disables Buy until the cart reply says
    /// whether the new cart is valid.
    /// </summary>
    void CointAmountUpdatedToggle(ulong id, Toggle inputToggle)
    {

        int amount = 0;
        if (inputToggle.isOn)
        {
            amount = 1;
        }

        BuyButton.interactable = false;
        BradazaFiatCart.Instance.ChangeCoinCart(id, amount,
            (result, coinTotal, valid) =>
            {
                // coinTotal is converted to int and then formatted with thousands grouping.
                CoinTotalText.text = string.Format("{0:n0}", Convert.ToInt32(coinTotal));
                CoinEndText.SetPosition();
                PriceTotalText.text = result;
                BuyButton.interactable = valid;
            });
    }

    /// <summary>
    /// Hides the list first, then either adds the pack directly or runs the login flow and retries
    /// with the same packId.
    /// </summary>
    void CoinPackSelected(ulong packId)
    {

        MainPanel.SetActive(false);
        if (VRChatMenu._instance.IsLoggedInToVRChat())
        {
            Loading.SetActive(true);
            // The loading overlay covers the add-to-cart call; success switches to CreditCardList,
            // which through OnFiatStateChanged also closes this list.
            BradazaFiatCart.Instance.AddCoinPackToCart(packId, (result) =>
          {
              Loading.SetActive(false);
              if (result)
              {
                  FiatCartStateControl.Instance.CurrentFiatCartState = FiatCartState.CreditCardList;
              }
              else
              {
                  // On failure, the popup's only button closes the whole cart.
                  popupWindow.Setup(false, string.Empty, "Uh oh! Looks like there was an error processing the coin pack.", "OKAY",
                    () =>
                {
                    FiatCartStateControl.Instance.CurrentFiatCartState = FiatCartState.Closed;
                });
              }
          });
        }
        else
        {
            // Declining the login prompt closes the cart; accepting starts an OAuth job.
            loginPopup.Setup((resultStatus) =>
            {
                if (resultStatus)
                {
                    VRChatOAuthManager.VRChatUserJob loginJobRequest = VRChatOAuthManager.EnqueueInstancedNewRequest();
                    loginJobRequest.mainThread = true;
                    loginJobRequest.OnJobDone += (job) =>
                    {
                        if (job.wasSuccess == true)
                            {
                                popupWindow.TurnOff();
                                Loading.SetActive(true);
                                string name = loginJobRequest.vrchatUserName;
                                VRChatMenu._instance.VRChatEmailDisplay.text = name;
                                // After a successful login the coin balance is refreshed, figure
                                // assets downloaded and owned products queried, all before the
                                // logged-in UI is toggled. Download progress is ignored.
                                BradazaFiatCart.Instance.UpdateCoinBalance();
                                BaseFigure._instance.DownloadAssetsForMainFigures(() =>
                                {
                                    BradazaAssetCart.Instance.QueryForProductsOwned((result) =>
                                    {

                                        VRChatMenu._instance.ToggleLoggedIn(true, true, () =>
                                        {
                                            BaseFigure._instance.ResetView();
                                            Loading.SetActive(false);
                                            isLoggedIn = true;
                                            // Retries the purchase with the same pack, which now
                                            // takes the logged-in path if IsLoggedInToVRChat
                                            // reports true.
                                            CoinPackSelected(packId);
                                        });
                                    });
                                }, (progress) =>
                                {
                                });
                            }
                            else
                            {
                            // True unless wasAborted holds true, so only non-aborted failures show
                            // this popup; a cancelled login is handled by the CANCEL button
                            // instead.
                            if ((job.wasAborted.HasValue && !job.wasAborted.Value) || !job.wasAborted.HasValue)
                                {
                                    popupWindow.TurnOff();
                                    popupWindow.Setup(false, string.Empty, "Login Failed. Please try logging in again to purchase items.", "OKAY",
                                  () =>
                                  {
                                      FiatCartStateControl.Instance.CurrentFiatCartState = FiatCartState.Closed;
                                  });
                                }
                            }
                    };
                    // Shown after the job's handler is attached; CANCEL cancels the OAuth request
                    // and closes the cart, and a successful login hides it through TurnOff.
                    popupWindow.Setup(false, string.Empty, "LOGGING IN...", "CANCEL",
                  () =>
                  {
                      VRChatOAuthManager.Instance.CancelRequest();
                      FiatCartStateControl.Instance.CurrentFiatCartState = FiatCartState.Closed;
                  });
                }
                else
                {
                    FiatCartStateControl.Instance.CurrentFiatCartState = FiatCartState.Closed;
                }
            });
        }

    }

    /// <summary>
    /// Empty, non-numeric or negative input resets the field to "0" and leaves the cart unchanged.
    /// For example, "-3" and "abc" both become "0", while "2" calls ChangeCoinCart with 2.
    /// </summary>
    void CoinAmountUpdated(ulong id, TMP_InputField inputField)
    {
        if (string.IsNullOrEmpty(inputField.text))
        {
            inputField.text = "0";
            return;
        }



        string input = inputField.text;
        int amount = 0;
        bool parsed = int.TryParse(input, out amount);
        if (!parsed || amount < 0)
        {
            inputField.text = "0";
            return;
        }

        BuyButton.interactable = false;
        BradazaFiatCart.Instance.ChangeCoinCart(id, amount,
            (result, coinTotal, valid) =>
            {
                CoinTotalText.text = string.Format("{0:n0}", Convert.ToInt32(coinTotal));
                CoinEndText.SetPosition();
                PriceTotalText.text = result;
                BuyButton.interactable = valid;
            });
    }

    private void Close()
    {
        // Cleared first so pending callbacks see the list as closed.
        isShowing = false;
        MainPanel.gameObject.SetActive(false);
        for (int i = 0; i < Inputs.Count; i++)
        {
            Destroy(Inputs[i].gameObject);
        }

        Inputs.Clear();
    }

    private void ExitButtonClicked()
    {
        // Only changes state; hiding and cleanup happen in Close through the state event.
        FiatCartStateControl.Instance.CurrentFiatCartState = FiatCartState.Closed;
    }
}
