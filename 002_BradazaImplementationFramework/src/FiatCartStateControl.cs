/*
 * Holds the fiat cart's current state as a scene singleton. Setting a new state raises
 * OnFiatCartStateChanged and switches camera input: it is enabled when the cart is closed and the
 * settings side is hidden, and disabled otherwise. The class also mirrors the coin balance into
 * its text. When the app enters ContentInstall with shopping off, it hides the cart UI.
 */
using BradazaImplementationFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FiatCartStateControl : MonoBehaviour
{
    public Button AddCoinsButton;
    public TextMeshProUGUI CoinBalance;
    public delegate void FiatCartStateChanged(FiatCartState previousState, FiatCartState currentState);
    public event FiatCartStateChanged OnFiatCartStateChanged;
    public UNOui_Animate FiatCartAnimate;
    private CameraController cameraController;

    /// <summary>
    /// Starts at the enum's default value; assigning the current value does nothing.
    /// </summary>
    FiatCartState _currentFiatState;
    public static FiatCartStateControl Instance;
    public FiatCartState CurrentFiatCartState
    {
        get
        {
            return _currentFiatState;
        }
        set
        {
            if (_currentFiatState != value)
            {
                if (OnFiatCartStateChanged != null)
                {
                    // Handlers run before _currentFiatState is updated, so reading
                    // CurrentFiatCartState inside a handler still returns the old state. A handler
                    // that sets the state itself is later overwritten by the outer assignment
                    // below.
                    OnFiatCartStateChanged(_currentFiatState, value);
                }
                if (value == FiatCartState.Closed && !SettingsSide.Instance.IsShowing)
                {
                    PanelsAreDown();
                }
                else
                {
                    PanelIsUp();
                }
                _currentFiatState = value;
            }

        }
    }

    void Awake()
    {
        // Set in Awake so other components can use Instance from their Start, as FiatCartItemList
        // does when subscribing.
        Instance = this;
    }

    public void SetActive(bool active)
    {
        // Only deactivation resets the balance text; true does nothing.
        if (!active)
            CoinBalance.text = "0";
    }

    void Start()
    {
        AddCoinsButton.onClick.AddListener(AddCoinsButtonClicked);
        AppStateControl.OnAppStateChanged += StateChanged;
        BradazaFiatCart.Instance.OnCoinBalanceUpdated += SetCoinBalance;
        cameraController = FindObjectOfType<CameraController>();
    }

    void StateChanged(AppStateControl.AppState currentState, AppStateControl.AppState previousState)
    {
        // Disables components rather than the GameObject, and includes inactive children, so the
        // cart UI stays invisible and unclickable.
        if (currentState == AppStateControl.AppState.ContentInstall && !BradazaAppManager.DoShopping)
        {
            var children = FiatCartAnimate.gameObject.GetComponentsInChildren<Image>(true);
            for (int i = 0; i < children.Length; i++)
            {
                children[i].enabled = false;
            }
            var tmp = FiatCartAnimate.gameObject.GetComponentsInChildren<TextMeshProUGUI>(true);
            for (int i = 0; i < tmp.Length; i++)
            {
                tmp[i].enabled = false;
            }
            var button = FiatCartAnimate.gameObject.GetComponentsInChildren<Button>(true);
            for (int i = 0; i < button.Length; i++)
            {
                button[i].enabled = false;
                button[i].interactable = false;
            }
        }
    }

    public void PanelIsUp()
    {
        cameraController.isEnabled = false;
    }

    public void PanelsAreDown()
    {
        cameraController.isEnabled = true;
    }


    public void AddCoinsButtonClicked()
    {
        CurrentFiatCartState = FiatCartState.FiatCartItemList;
    }

    public void SetCoinBalance(string balance)
    {
        CoinBalance.text = balance;
    }
}
