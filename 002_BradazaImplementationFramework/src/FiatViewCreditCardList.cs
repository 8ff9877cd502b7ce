/*
 * Drives the checkout panel that lists saved cards in a dropdown, shows the cart totals and
 * submits payment. When the shared cart-state controller enters CreditCardList, Setup loads
 * billing profiles into CCOptions, appends an "Add Card" entry, fetches the cart and requests a
 * cart init whose totals fill the labels; leaving that state runs Close. Picking a card or
 * flipping the store credit toggle re-runs the cart init, and a version counter lets only the
 * newest reply update the display and enable Pay. Confirm asks for a CVV when the total is above
 * zero, then DoCheckout shows a status popup that either closes the cart or restores the panel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class FiatViewCreditCardList : MonoBehaviour
{
    public Button UpdatePaymentMethodButton;
    public GameObject VisaLogo;
    public GameObject MasterCardLogo;
    public GameObject AmexLogo;
    public GameObject DiscoverLogo;

    public SetEndOfText TotalLabel;
    public TextMeshProUGUI CreditCardNumbersText;
    public Button ConfirmAndPayButton;
    public Button ExitButton;
    public GameObject MainPanel;
    public TextMeshProUGUI SubTotalText;
    public TextMeshProUGUI StoreCreditText;
    public TextMeshProUGUI SalesTaxText;
    public TextMeshProUGUI TotalText;
    public GameObject SubTotalTextObject;
    public GameObject StoreCreditTextObject;
    public GameObject SalesTaxTextObject;
    public GameObject StoreCreditMainObject;
    public TextMeshProUGUI StoreCreditBalance;
    public Toggle StoreCreditToggle;
    public FiatCvvPopup cvvPopup;
    public CreditCardStatus creditCardStatus;
    public GameObject ProcessingGameObject;
    public GameObject LoadingGameObject;

    /// <summary>
    /// Filled from the cart's coin total in SetupCoroutine and shown only in the success message.
    /// </summary>
    private string currentCoinsPurchasing = string.Empty;
    public TMP_Dropdown CCListInput;
    /// <summary>
    /// Kept index-aligned with the dropdown's options, so a dropdown index reads the matching card
    /// here; after setup the last entry is the "AddNew" item.
    /// </summary>
    private List<DropdownOptionOverride> CCOptions = new List<DropdownOptionOverride>();
    /// <summary>
    /// checkoutType and checkoutHash come from the latest accepted cart init and are passed
    /// unchanged to DoCheckout; Setup and Close blank them.
    /// </summary>
    private string checkoutType;
    private string checkoutHash;
    /// <summary>
    /// Amount of credit the latest cart init reports as used; this is what DoCheckout sends.
    /// </summary>
    private uint currentStoreCreditUsed;
    /// <summary>
    /// Credit reported by the last accepted cart init; when the toggle is on, this whole amount is
    /// requested as credit to apply.
    /// </summary>
    private uint currentStoreCreditAvail;
    private int selectedIndex;
    /// <summary>
    /// Reset to 0 at the start of every cart update, so it stays 0 if the init fails;
    /// ConfirmButtonClicked uses it to decide whether a CVV is needed.
    /// </summary>
    private uint grandTotalBalance;
    public FiatAddCreditCard AddCreditCard;
    private bool storeCreditApplied = false;
    /// <summary>
    /// Each cart update takes the next value and keeps its own copy. If a card is picked (version
    /// 1) and the toggle flipped (version 2) before reply 1 arrives, reply 1 sees 1 != 2 and
    /// changes nothing.
    /// </summary>
    private int cartUpdateVersion = 0;
    // Start is called before the first frame update
    void Start()
    {
        // The panel only reacts to state changes raised after this subscription in Start.
        FiatCartStateControl.Instance.OnFiatCartStateChanged += OnFiatStateChanged;
        ConfirmAndPayButton.onClick.AddListener(ConfirmButtonClicked);
        ExitButton.onClick.AddListener(ExitButtonClicked);
        UpdatePaymentMethodButton.onClick.AddListener(UpdateCreditCardClicked);
        MainPanel.SetActive(false);

        // Set before the listener is attached, so this reset does not start a cart update.
        StoreCreditToggle.isOn = false;
        StoreCreditToggle.onValueChanged.AddListener(ApplyStoreCreditClicked);
        CCListInput.onValueChanged.AddListener(OnCCListItemSelected);
    }
    /// <summary>
    /// Records the toggle and re-runs the cart init so the totals include or drop the credit.
    /// </summary>
    private void ApplyStoreCreditClicked(bool value)
    {
        storeCreditApplied = value;
        UpdateCartData();
    }
    private void UpdateCartData(System.Action done = null)
    {
        StartCoroutine(UpdateCartDataCoroutine(done));
    }
    /// <summary>
    /// Disables Pay, asks for a cart init for the selected card's billing address with the credit
    /// to apply, waits for the reply, then writes the totals and re-enables Pay. done is invoked on
    /// every path, including superseded or failed ones, so SetupCoroutine's wait always ends.
    /// </summary>
    private IEnumerator UpdateCartDataCoroutine(System.Action done)
    {
        ConfirmAndPayButton.interactable = false;
        int version = ++cartUpdateVersion;
        bool initialCartInit = false;
        bool cartInitFailed = false;
        string storeCreditTextAvailable = string.Empty;
        string storeCreditTextUsed = string.Empty;
        string taxTotalText = string.Empty;
        string totalText = string.Empty;
        string subTotalText = string.Empty;
        grandTotalBalance = 0;

        uint storeCreditToApply = 0;

        if (storeCreditApplied)
        {
            storeCreditToApply = currentStoreCreditAvail;
        }
        // selectedIndex must point at a real card here; only those carry a billing address id.
        var billingAddressID = CCOptions[selectedIndex].BillingAddressId;
        BradazaFiatCart.Instance.DoCartInit(billingAddressID, (Bradaza.Net.CheckOutInitJob.CheckOutData data) =>
        {
            initialCartInit = true;
            // A null reply marks failure, but initialCartInit is still set so the wait below ends.
            cartInitFailed = data == null;
            // Stale or failed replies leave the shared fields untouched, so a newer update's
            // values are never overwritten.
            if (version != cartUpdateVersion || cartInitFailed)
            {
                return;
            }
            storeCreditTextAvailable = data.currencyBalance;
            currentStoreCreditAvail = data.currencyBalanceAmount;
            taxTotalText = data.tax;
            totalText = data.grandTotalWithTax;
            subTotalText = data.subTotal;
            currentStoreCreditUsed = data.usedBalanceAmount;
            storeCreditTextUsed = data.usedBalance;
            grandTotalBalance = data.grandTotalWithTaxAmount;
            // Only the first checkout type is kept for the checkout call.
            checkoutType = data.checkOutTypes[0].type;
            checkoutHash = data.hash;
        }, storeCreditToApply);

        yield return new WaitUntil(() =>
        {
            return initialCartInit;
        });

        // A newer update has started, and it owns the totals and the Pay button; or the cart init
        // failed, and Pay stays off.
        if (version != cartUpdateVersion || cartInitFailed)
        {
            if (done != null)
            {
                done.Invoke();
            }
            yield break;
        }

        // Credit rows are shown while credit is applied or any is available; otherwise both are
        // hidden.
        if (storeCreditApplied || currentStoreCreditAvail > 0)
        {
            StoreCreditMainObject.SetActive(true);
            StoreCreditTextObject.SetActive(true);
        }
        else
        {
            StoreCreditMainObject.SetActive(false);
            StoreCreditTextObject.SetActive(false);
        }

        StoreCreditBalance.text = "You have a credit of <b>" + storeCreditTextAvailable + "</b>";
        StoreCreditText.text = storeCreditTextUsed;
        SalesTaxText.text = taxTotalText;
        TotalText.text = totalText;
        // Called after TotalText is set, since it works on the label's current text.
        TotalLabel.SetPosition();
        SubTotalText.text = subTotalText;
        ConfirmAndPayButton.interactable = true;
        if (done != null)
        {
            done.Invoke();
        }

        // Hides the loading overlay that Setup or the "Add Card" choice turned on.
        if (LoadingGameObject.activeInHierarchy)
        {
            LoadingGameObject.SetActive(false);
        }
    }
    private void UpdateCreditCardClicked()
    {
        FiatCartStateControl.Instance.CurrentFiatCartState = FiatCartState.NewCreditCard;
    }
    /// <summary>
    /// Choosing "AddNew" empties the list and dropdown and sets moveOn, so Update changes state
    /// once the dropdown has closed. Any other choice stores the index, swaps the logo and re-runs
    /// the cart init; the Count check skips this when the list has already been emptied.
    /// </summary>
    private void OnCCListItemSelected(int index)
    {
        if (CCOptions[index].Id == "AddNew")
        {
            CCOptions.Clear();
            CCListInput.Hide();
            CCListInput.ClearOptions();
            CCListInput.RefreshShownValue();

            moveOn = true;
            LoadingGameObject.SetActive(true);
        }
        else
        {
            if (CCOptions.Count > 0)
            {
                selectedIndex = index;
                UpdateCCLogo();
                UpdateCartData();
            }
        }
    }

    /// <summary>
    /// Set by the "AddNew" choice and polled every frame in Update.
    /// </summary>
    bool moveOn = false;
    private void Update()
    {
        if (moveOn)
        {
            // The switch to NewCreditCard waits until the dropdown is no longer expanded.
            if (!CCListInput.IsExpanded)
            {
                LoadingGameObject.SetActive(false);
                FiatCartStateControl.Instance.CurrentFiatCartState = FiatCartState.NewCreditCard;
                moveOn = false;
            }
        }
    }
    /// <summary>
    /// Puts the panel back to a zero state, shows the loading overlay and starts SetupCoroutine.
    /// </summary>
    private void Setup()
    {
        // Uses the no-notify setter so the reset does not fire ApplyStoreCreditClicked and start a
        // cart update before any cards are loaded.
        StoreCreditToggle.SetIsOnWithoutNotify(false);
        LoadingGameObject.SetActive(true);
        currentStoreCreditUsed = 0;
        currentStoreCreditAvail = 0;
        storeCreditApplied = false;
        StoreCreditMainObject.SetActive(false);
        checkoutType = string.Empty;
        checkoutHash = string.Empty;
        ConfirmAndPayButton.interactable = false;
        SubTotalText.text = "$0.00";
        StoreCreditText.text = "$0.00";
        SalesTaxText.text = "$0.00";
        TotalText.text = "$0.00";
        CCOptions.Clear();
        TotalLabel.SetPosition();
        StoreCreditTextObject.SetActive(false);
        StartCoroutine(SetupCoroutine());
    }
    /// <summary>
    /// Builds a masked label with the last four digits and the brand in smaller rich text. Amex
    /// uses a 4-6-5 grouping, so last4 "1234" gives "xxxx xxxxxx x1234". Any other type gives an
    /// empty string.
    /// </summary>
    private string GetCCNumberText(CreditCardType type, string last4)
    {
        switch (type)
        {
            case CreditCardType.Visa:
                {
                    return "xxxx xxxx xxxx " + last4 + "  <size=-5>Visa</size>";
                }
            case CreditCardType.Discover:
                {
                    return "xxxx xxxx xxxx " + last4 + "  <size=-5>Discover</size>";
                }
            case CreditCardType.AmericanExpress:
                {
                    return "xxxx xxxxxx x" + last4 + "  <size=-5>Amex</size>";
                }
            case CreditCardType.Mastercard:
                {
                    return "xxxx xxxx xxxx " + last4 + "  <size=-5>Mastercard</size>";
                }
        }

        return string.Empty;
    }
    /// <summary>
    /// Hides all four logos, then shows only the one for the selected card's type; other types show
    /// none.
    /// </summary>
    private void UpdateCCLogo()
    {
        VisaLogo.SetActive(false);
        DiscoverLogo.SetActive(false);
        AmexLogo.SetActive(false);
        MasterCardLogo.SetActive(false);
        switch (CCOptions[selectedIndex].CCType)
        {
            case CreditCardType.Visa:
                {
                    VisaLogo.SetActive(true);
                    break;
                }
            case CreditCardType.Discover:
                {
                    DiscoverLogo.SetActive(true);
                    break;
                }
            case CreditCardType.AmericanExpress:
                {
                    AmexLogo.SetActive(true);
                    break;
                }
            case CreditCardType.Mastercard:
                {
                    MasterCardLogo.SetActive(true);
                    break;
                }
        }
    }
    /// <summary>
    /// Runs three waits in order: billing profiles, then the cart, then the first cart init. The
    /// main panel is shown only after all three finish.
    /// </summary>
    private IEnumerator SetupCoroutine()
    {
        bool getBillingProfs = false;

        BradazaFiatCart.Instance.GetBillingProfiles((List<CreditCardProfile> results) =>
        {
            for (int i = 0; i < results.Count; i++)
            {
                var dropdownOption = new DropdownOptionOverride();
                dropdownOption.BillingAddressId = results[i].addressId;
                dropdownOption.Id = results[i].Id;
                dropdownOption.text = GetCCNumberText(results[i].type, results[i].last4);
                dropdownOption.CCType = results[i].type;
                dropdownOption.Last4 = results[i].last4;
                CCOptions.Add(dropdownOption);
            }
            getBillingProfs = true;
        });
        yield return new WaitUntil(() =>
        {
            return getBillingProfs;
        });

        // With no saved cards, tells AddCreditCard and goes straight to NewCreditCard without
        // showing the panel.
        if (CCOptions.Count == 0)
        {
            LoadingGameObject.SetActive(false);
            AddCreditCard.hasAtLeastOneCC = false;
            FiatCartStateControl.Instance.CurrentFiatCartState = FiatCartState.NewCreditCard;
            yield break;
        }


        AddCreditCard.hasAtLeastOneCC = true;
        selectedIndex = 0;

        // Added after every card, so card indices 0..n-1 are unchanged and "AddNew" is always
        // last.
        var dropdownOptionNew = new DropdownOptionOverride();
        dropdownOptionNew.BillingAddressId = 0;
        dropdownOptionNew.Id = "AddNew";
        dropdownOptionNew.text = "Add Card";
        CCOptions.Add(dropdownOptionNew);

        // Each entry is an OptionData subclass, so the cast works and the dropdown's options match
        // CCOptions index for index.
        var newList = CCOptions.Cast<TMP_Dropdown.OptionData>().ToList();
        CCListInput.ClearOptions();
        CCListInput.AddOptions(newList);

        CCListInput.value = selectedIndex;
        CCListInput.RefreshShownValue();
        UpdateCCLogo();
        bool getCurrentCart = false;
        var subtotalText = "$0.00";
        BradazaFiatCart.Instance.GetFiatCart((products, subtotal, loggedIn) =>
        {
            subtotalText = subtotal;
            getCurrentCart = true;
            // Coin count for the success message.
            currentCoinsPurchasing = BradazaFiatCart.Instance.GetCoinTotalInCart(products).ToString();
        });

        yield return new WaitUntil(() =>
        {
            return getCurrentCart;
        });

        bool initialCartInit = false;
        // The flag is set by done, which UpdateCartDataCoroutine calls even when the init fails or
        // is superseded.
        UpdateCartData(() =>
        {
            initialCartInit = true;
        });
        yield return new WaitUntil(() =>
        {
            return initialCartInit;
        });

        MainPanel.SetActive(true);
        TotalLabel.SetPosition();
    }
    /// <summary>
    /// Clears the checkout data and card list, hides the panel and re-enables the buttons, which
    /// Confirm may have left disabled.
    /// </summary>
    private void Close()
    {
        checkoutType = string.Empty;
        checkoutHash = string.Empty;
        CCOptions.Clear();
        CCListInput.ClearOptions();
        MainPanel.SetActive(false);
        ToggleInteractable(true);
    }
    /// <summary>
    /// Disables both buttons for the payment flow. A total above 0 hides the panel and asks for a
    /// CVV, and cancelling restores the panel; a total of 0 checks out with a null CVV.
    /// </summary>
    private void ConfirmButtonClicked()
    {
        ToggleInteractable(false);
        if (grandTotalBalance > 0)
        {
            MainPanel.SetActive(false);
            var last4 = CCOptions[selectedIndex].Last4;
            cvvPopup.Setup(last4, (proceed, cvv) =>
            {
                if (proceed)
                {
                    // selectedIndex is read when the popup answers, not when Confirm was clicked.
                    var billingID = CCOptions[selectedIndex].Id;
                    DoCheckout(billingID, cvv);
                }
                else
                {
                    MainPanel.SetActive(true);
                    ToggleInteractable(true);
                }
            });
        }
        else
        {
            var billingID = CCOptions[selectedIndex].Id;
            DoCheckout(billingID, null);
        }
    }
    /// <summary>
    /// Sends the used credit, the card Id, and the type and hash from the last cart init, with the
    /// processing overlay shown meanwhile. On success, OKAY closes the cart; on failure, OKAY
    /// restores the panel and its buttons.
    /// </summary>
    private void DoCheckout(string billingID, string cvv)
    {
        ProcessingGameObject.SetActive(true);
        BradazaFiatCart.Instance.DoCheckout(currentStoreCreditUsed, billingID, checkoutType, checkoutHash, cvv, (result) =>
        {
            ProcessingGameObject.SetActive(false);
            if (result)
            {
                creditCardStatus.Setup(false, string.Empty,
                "Your puchase of " + currentCoinsPurchasing + " coins is complete!<br>Time to start shopping! ", "OKAY", () =>
             {
                 FiatCartStateControl.Instance.CurrentFiatCartState = FiatCartState.Closed;
             });
            }
            else
            {
                creditCardStatus.Setup(true, string.Empty, "Uh oh! Looks like there was an issue processing the purchase.", "OKAY", () =>
             {

                 MainPanel.SetActive(true);
                 ToggleInteractable(true);
             });
            }
        });
    }
    private void ToggleInteractable(bool interactable)
    {
        ConfirmAndPayButton.interactable = interactable;
        ExitButton.interactable = interactable;
    }
    private void ExitButtonClicked()
    {
        FiatCartStateControl.Instance.CurrentFiatCartState = FiatCartState.FiatCartItemList;
    }
    /// <summary>
    /// Entering CreditCardList runs Setup, leaving it runs Close, and all other transitions are
    /// ignored.
    /// </summary>
    private void OnFiatStateChanged(FiatCartState previousState, FiatCartState currentState)
    {
        if (currentState == FiatCartState.CreditCardList)
        {
            Setup();
        }
        else
        {
            if (previousState == FiatCartState.CreditCardList)
            {
                Close();
            }
        }
    }
}
/// <summary>
/// Dropdown option that carries the card's ids, type and last four digits, so a selected index maps
/// back to its billing profile.
/// </summary>
public class DropdownOptionOverride : TMP_Dropdown.OptionData
{
    public ulong BillingAddressId;
    public string Id;
    public CreditCardType CCType;
    public string Last4;
}
