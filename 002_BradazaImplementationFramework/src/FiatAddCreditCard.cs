/*
 * Collects card and billing address details, enables the pay button only when every required field
 * is filled, and submits them to the cart as a BillingInformation. The form follows the shared
 * cart state: entering NewCreditCard resets and shows it, and leaving that state resets and hides
 * it. Country and state lists load from two JSON text assets, and choosing the country at dropdown
 * index 1 swaps the typed state field for a state dropdown. The result of a submit is shown
 * through CreditCardStatus, whose dismissal moves the cart on.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


[System.Serializable]
public class BillingInformation
{
    public string FirstNameOnCard;
    public string LastNameOnCard;
    public string CardNumber;
    public string ExpirationMonth;
    public string ExpirationYear;
    public string CVV;
    public string CountryCode;
    public string PostalCode;
    public string City;
    public string State;
    public string Address;
    public bool ShouldSaveForLater;
}

public class FiatAddCreditCard : MonoBehaviour
{
    #region State Info
    /// <summary>
    /// Shapes for JsonUtility: the states asset must be an object with a States array whose entries
    /// carry Text and Abbreviation.
    /// </summary>
    [System.Serializable]
    public class StateInfo
    {
        public string Text;
        public string Abbreviation;
    }

    [System.Serializable]
    public class StateData
    {
        public List<StateInfo> States;
    }
    #endregion

    #region Country Info
    /// <summary>
    /// The countries asset must hold a Countries array in the same order as the dropdown, because
    /// submission indexes Countries by the dropdown value.
    /// </summary>
    [System.Serializable]
    public class CountryInfo
    {
        public string Text;
        public string Code;
    }

    [System.Serializable]
    public class CountryData
    {
        public List<CountryInfo> Countries;
    }
    #endregion


    private StateData stateData;
    private CountryData countryData;
   
    public TMP_InputField FirstNameInput;
    public TMP_InputField LastNameInput;
    public TMP_InputField CardInput;
    public TMP_InputField MMInput;
    public TMP_InputField YYInput;
    public TMP_InputField CVVInput;
    public TMP_Dropdown CountryDropdown;
    public TMP_Dropdown StateDropdown;
    public TMP_InputField CityInput;
    public TMP_InputField StateInput;
    public TMP_InputField PostalCodeInput;
    public TMP_InputField AddressInput;
    public Button ConfirmAndPayButton;
    public Button ExitButton;
    public GameObject MainPanel;
    public GameObject ProcessingPanel;
    public CreditCardStatus creditCardStatus;
    public TextAsset statesDocument;
    public TextAsset countriesDocument;
    /// <summary>
    /// Set true once a successful add is acknowledged; Exit uses it to return to the card list
    /// instead of the item list.
    /// </summary>
    public bool hasAtLeastOneCC;

    public delegate void CCAdded();
    public event CCAdded OnCCAdded;

    /// <summary>
    /// True while the country at dropdown index 1 is chosen; decides which state control is read,
    /// validated and reached by Tab.
    /// </summary>
    private bool isUnitedStates;
    private bool isShowing;

    void Start()
    {
        // Both lists must be loaded here because validation and submission index into stateData
        // and countryData.
        AddStatesToDropDown();
        AddCountriesToDropdown();

        // The form never opens itself; this subscription to the shared cart state is what shows
        // and hides it.
        FiatCartStateControl.Instance.OnFiatCartStateChanged += OnFiatStateChanged;

        ExitButton.onClick.AddListener(ExitButtonClicked);
        ConfirmAndPayButton.onClick.AddListener(ConfirmButtonClicked);
        CountryDropdown.onValueChanged.AddListener(CountryInputChanged);
        // Validation runs on end of edit, not per keystroke, so the pay button only updates when a
        // field loses focus or is submitted.
        FirstNameInput.onEndEdit.AddListener(TextFieldUpdated);
        LastNameInput.onEndEdit.AddListener(TextFieldUpdated);
        CardInput.onEndEdit.AddListener(TextFieldUpdated);
        MMInput.onEndEdit.AddListener(TextFieldUpdated);
        YYInput.onEndEdit.AddListener(TextFieldUpdated);
        CVVInput.onEndEdit.AddListener(TextFieldUpdated);
        CityInput.onEndEdit.AddListener(TextFieldUpdated);
        StateInput.onEndEdit.AddListener(TextFieldUpdated);
        PostalCodeInput.onEndEdit.AddListener(TextFieldUpdated);
        AddressInput.onEndEdit.AddListener(TextFieldUpdated);
        StateDropdown.onValueChanged.AddListener(StateDropdownUpdated);


        MainPanel.SetActive(false);
    }

    private void AddStatesToDropDown()
    {
        stateData = JsonUtility.FromJson<StateData>(statesDocument.text);
        StateDropdown.ClearOptions();
        StateDropdown.AddOptions(stateData.States.ConvertAll(x => x.Text));
        StateDropdown.RefreshShownValue();
    }

    private void AddCountriesToDropdown()
    {
        countryData = JsonUtility.FromJson<CountryData>(countriesDocument.text);
        CountryDropdown.ClearOptions();
        CountryDropdown.AddOptions(countryData.Countries.ConvertAll(x => x.Text));
        CountryDropdown.RefreshShownValue();
    }

    private void ConfirmButtonClicked()
    {
        BillingInformation billInfo = new BillingInformation();
        billInfo.FirstNameOnCard = FirstNameInput.text;
        billInfo.LastNameOnCard = LastNameInput.text;
        billInfo.CardNumber = CardInput.text;
        billInfo.ExpirationMonth = MMInput.text;
        billInfo.ExpirationYear = YYInput.text;
        billInfo.CVV = CVVInput.text;
        // The dropdown index doubles as the list index, e.g. choosing the third option reads
        // Countries[2].Code.
        billInfo.CountryCode = countryData.Countries[CountryDropdown.value].Code;
        if (isUnitedStates)
        {
            billInfo.State = stateData.States[StateDropdown.value].Abbreviation;
        }
        else
        {
            billInfo.State = StateInput.text;
        }

        billInfo.PostalCode = PostalCodeInput.text;
        billInfo.City = CityInput.text;
        billInfo.Address = AddressInput.text;
        billInfo.ShouldSaveForLater = true;

        // Locking the form first stops editing or resubmitting while the request is in flight.
        ToggleInteractable(false);

        ProcessingPanel.SetActive(true);

        BradazaFiatCart.Instance.DoBillingProfileAdd(billInfo, (success, addressId, profId) =>
        {
            ProcessingPanel.SetActive(false);
            // A success flag alone is not enough; an empty profile id is also treated as failure.
            if (success && !string.IsNullOrEmpty(profId))
            {
                NewBillingAddedSuccess(profId);
            }
            else
            {
                // On failure the form stays locked until the user presses OKAY on the error
                // message.
                creditCardStatus.Setup(true, string.Empty, "Uh oh! Looks like there was an error adding your billing profile.", "OKAY", () =>
                {
                    ToggleInteractable(true);
                });
            }
        });
    }

    /// <summary>
    /// Listeners are notified at once, but the cart state changes only after the user acknowledges
    /// the message: it closes if the settings side is showing, otherwise it moves to the card list.
    /// </summary>
    private void NewBillingAddedSuccess(string id)
    {
        if (OnCCAdded != null)
        {
            OnCCAdded();
        }

        creditCardStatus.Setup(false, string.Empty, "Your billing profile was successfully added!", "OKAY", () =>
        {
            hasAtLeastOneCC = true;
            if (SettingsSide.Instance.IsShowing)
            {
                FiatCartStateControl.Instance.CurrentFiatCartState = FiatCartState.Closed;
            }
            else
            {
                FiatCartStateControl.Instance.CurrentFiatCartState = FiatCartState.CreditCardList;
            }
        });
    }

    /// <summary>
    /// Returns the form to its start: fields empty, both dropdowns on index 0, which validation
    /// treats as unselected, the typed state field shown, and controls enabled except pay.
    /// </summary>
    private void InputReset()
    {
        FirstNameInput.text = string.Empty;
        LastNameInput.text = string.Empty;
        CardInput.text = string.Empty;
        MMInput.text = string.Empty;
        YYInput.text = string.Empty;
        CVVInput.text = string.Empty;
        CityInput.text = string.Empty;
        StateInput.text = string.Empty;
        PostalCodeInput.text = string.Empty;
        AddressInput.text = string.Empty;

        StateDropdown.value = 0;
        StateDropdown.RefreshShownValue();
        CountryDropdown.value = 0;
        CountryDropdown.RefreshShownValue();

        StateDropdown.gameObject.SetActive(false);
        StateInput.gameObject.SetActive(true);

        // ToggleInteractable(true) also enables the pay button, so it is disabled again because
        // the fields are now empty.
        ToggleInteractable(true);
        ConfirmAndPayButton.interactable = false;
    }

    void TextFieldUpdated(string value)
    {
        CheckCanPay();
    }

    void StateDropdownUpdated(int value)
    {
        CheckCanPay();
    }

    /// <summary>
    /// With the settings side open Exit closes the cart; otherwise it goes to the card list if a
    /// card exists, else back to the cart items.
    /// </summary>
    void ExitButtonClicked()
    {
        if (SettingsSide.Instance.IsShowing)
        {
            FiatCartStateControl.Instance.CurrentFiatCartState = FiatCartState.Closed;
        }
        else
        {
            if (hasAtLeastOneCC)
            {
                FiatCartStateControl.Instance.CurrentFiatCartState = FiatCartState.CreditCardList;
            }
            else
            {
                FiatCartStateControl.Instance.CurrentFiatCartState = FiatCartState.FiatCartItemList;
            }
        }
    }

    /// <summary>
    /// Close is tested first, so a change from NewCreditCard to NewCreditCard hides the form rather
    /// than reopening it.
    /// </summary>
    void OnFiatStateChanged(FiatCartState previousState, FiatCartState currentState)
    {
        if (previousState == FiatCartState.NewCreditCard)
        {
            Close();
        }
        else if (currentState == FiatCartState.NewCreditCard)
        {
            Setup();
        }
    }

    /// <summary>
    /// Resets before showing so a reopened form never shows earlier input, then focuses the card
    /// number field, where the Tab order starts.
    /// </summary>
    private void Setup()
    {
        InputReset();
        MainPanel.SetActive(true);
        CardInput.Select();
        CardInput.ActivateInputField();
        isShowing = true;
    }

    private void ToggleInteractable(bool interactable)
    {
        FirstNameInput.interactable = interactable;
        LastNameInput.interactable = interactable;
        CardInput.interactable = interactable;
        MMInput.interactable = interactable;
        YYInput.interactable = interactable;
        CVVInput.interactable = interactable;
        CountryDropdown.interactable = interactable;
        PostalCodeInput.interactable = interactable;
        CityInput.interactable = interactable;
        StateDropdown.interactable = interactable;
        StateInput.interactable = interactable;
        AddressInput.interactable = interactable;
        ConfirmAndPayButton.interactable = interactable;
        ExitButton.interactable = interactable;
    }

    private void CheckCanPay()
    {
        if (AreInputFieldsFull())
        {
            ConfirmAndPayButton.interactable = true;
        }
        else
        {
            ConfirmAndPayButton.interactable = false;
        }
    }

    /// <summary>
    /// Only the selected index decides US mode; index 1 shows the state dropdown and any other
    /// index the typed field, then validation reruns because the required state control changed.
    /// </summary>
    private void CountryInputChanged(int value)
    {
        if (IsIndexUnitedStates(value))
        {
            isUnitedStates = true;
            StateDropdown.gameObject.SetActive(true);
            StateInput.gameObject.SetActive(false);
        }
        else
        {
            isUnitedStates = false;
            StateDropdown.gameObject.SetActive(false);
            StateInput.gameObject.SetActive(true);
        }
        CheckCanPay();
    }

    private bool IsIndexUnitedStates(int index)
    {
        if (index == 1)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Advances focus in a fixed order: card, month, year, CVV, first and last name, address, city,
    /// postal code, country, then the state dropdown in US mode or the typed state field otherwise,
    /// and finally the pay button.
    /// </summary>
    private void TabToNextInput()
    {
        if (CardInput.isFocused)
        {
            MMInput.Select();
            MMInput.ActivateInputField();
        }
        else if (MMInput.isFocused)
        {
            YYInput.Select();
            YYInput.ActivateInputField();
        }
        else if (YYInput.isFocused)
        {
            CVVInput.Select();
            CVVInput.ActivateInputField();
        }
        else if (CVVInput.isFocused)
        {
            FirstNameInput.Select();
            FirstNameInput.ActivateInputField();
        }
        else if (FirstNameInput.isFocused)
        {
            LastNameInput.Select();
            LastNameInput.ActivateInputField();
        }
        else if (LastNameInput.isFocused)
        {
            AddressInput.Select();
            AddressInput.ActivateInputField();
        }
        else if (AddressInput.isFocused)
        {
            CityInput.Select();
            CityInput.ActivateInputField();
        }
        else if (CityInput.isFocused)
        {
            PostalCodeInput.Select();
            PostalCodeInput.ActivateInputField();
        }
        else if (PostalCodeInput.isFocused)
        {
            // Dropdowns have no text focus, so they are selected through the EventSystem and
            // opened; the next branches recognise them by the selected object.
            EventSystem.current.SetSelectedGameObject(CountryDropdown.gameObject);
            CountryDropdown.Show();   
        }
        else if (EventSystem.current.currentSelectedGameObject == CountryDropdown.gameObject)
        {
            if (isUnitedStates)
            {
                EventSystem.current.SetSelectedGameObject(StateDropdown.gameObject);
                StateDropdown.Show();
            }
            else
            {
                StateInput.Select();
                StateInput.ActivateInputField();
            }
        }
        else if (EventSystem.current.currentSelectedGameObject == StateDropdown.gameObject)
        {
            ConfirmAndPayButton.Select();
        }
        else if (StateInput.isFocused)
        {
            ConfirmAndPayButton.Select();
        }
    }

    /// <summary>
    /// Checks presence only, not format: each text field must be non-empty, the active state
    /// control filled (dropdown index above 0 in US mode), and the country not at index 0.
    /// </summary>
    bool AreInputFieldsFull()
    {
        if (string.IsNullOrEmpty(FirstNameInput.text))
        {
            return false;
        }

        if (string.IsNullOrEmpty(LastNameInput.text))
        {
            return false;
        }

        if (string.IsNullOrEmpty(CardInput.text))
        {
            return false;
        }

        if (string.IsNullOrEmpty(MMInput.text))
        {
            return false;
        }

        if (string.IsNullOrEmpty(YYInput.text))
        {
            return false;
        }

        if (string.IsNullOrEmpty(CVVInput.text))
        {
            return false;
        }

        if (string.IsNullOrEmpty(PostalCodeInput.text))
        {
            return false;
        }

        if (string.IsNullOrEmpty(CityInput.text))
        {
            return false;
        }

        if (string.IsNullOrEmpty(AddressInput.text))
        {
            return false;
        }

        if (isUnitedStates)
        {
            if (StateDropdown.value == 0)
            {
                return false;
            }
        }
        else
        {
            if (string.IsNullOrEmpty(StateInput.text))
            {
                return false;
            }
        }

        if (CountryDropdown.value == 0)
        {
            return false;
        }

        return true;
    }

    public void ReturnedFromError()
    {
        ToggleInteractable(true);
    }

    /// <summary>
    /// Clears isShowing so Update stops handling keys while hidden, and resets inputs so nothing
    /// entered survives closing.
    /// </summary>
    private void Close()
    {
        isShowing = false;
        InputReset();
        MainPanel.SetActive(false);
    }

    void Update()
    {
        if (!isShowing)
        {
            return;
        }
        // Tab and Return both advance focus; Return does not submit the form.
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            TabToNextInput();
        }
        if (Input.GetKeyDown(KeyCode.Return))
        {
            TabToNextInput();
        }

    }
}
