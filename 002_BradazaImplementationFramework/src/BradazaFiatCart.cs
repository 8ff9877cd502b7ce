/*
 * Wraps the asynchronous shop jobs used to buy virtual-coin packs with real money: coin balance,
 * saved card profiles, the coin-pack cart, checkout, and the coin-pack catalogue with its icons.
 * Each public method starts a coroutine that creates a Shop job, hooks its success and failure
 * events to set local flags, waits on a flag, then hands the result to the caller's callback on a
 * later frame. GetCoinInformation fills the static productDetails catalogue, which
 * GetCoinTotalInCart and GetAllAssetsFromProductID later read, so coin counts and post-checkout
 * ownership depend on that catalogue having been loaded first. Cart quantity edits go through
 * ChangeCoinCart, which keeps only its latest tracked update coroutine running and retries failed
 * steps a bounded number of times.
 */
using Bradaza;
using Bradaza.Net;
using BradazaImplementationFramework;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Scene component exposed through the static Instance set in Awake; the coroutines run on this
/// component, so it must be active for any callback to arrive.
/// </summary>
public class BradazaFiatCart : MonoBehaviour
{
    public static BradazaFiatCart Instance;

    /// <summary>
    /// Catalogue of coin packs keyed by product id, shared by all instances; it is cleared and
    /// refilled on each GetCoinInformation call and is empty until that call's product job
    /// succeeds.
    /// </summary>
    private static Dictionary<ulong, GetProductDetailResult> productDetails = new Dictionary<ulong, GetProductDetailResult>();
    protected static System.Object _lock = new System.Object();
    /// <summary>
    /// Downloaded pack icons keyed by product id; this component owns the textures and destroys
    /// them before each refresh.
    /// </summary>
    private Dictionary<ulong, Texture> iconList = new Dictionary<ulong, Texture>();

    //event for listeners
    public delegate void CoinBalanceUpdated(string balance);
    /// <summary>
    /// Raised with the formatted balance text, or "0" when shopping is off or the balance job
    /// fails.
    /// </summary>
    public event CoinBalanceUpdated OnCoinBalanceUpdated;

    /// <summary>
    /// True while an UpdateCart coroutine is working; ChangeCoinCart uses it to decide whether to
    /// stop the one held in cartCoroutine.
    /// </summary>
    private bool cartUpdateRunning;
    private bool cartCanceled;
    /// <summary>
    /// Number of retries UpdateCart allows after a failed step, so at most four attempts in total.
    /// </summary>
    private int _updateCartRetryTimes = 3;
    private Coroutine cartCoroutine;

    private void Awake()
    {
        Instance = this;
    }

    public Dictionary<ulong, Bradaza.Net.GetProductDetailResult> GetCoinPackDetails()
    {
        return productDetails;
    }

    /// <summary>
    /// Returns null for packs with no icon loaded, either because they had no image URL or because
    /// the download failed.
    /// </summary>
    public Texture GetCoinPackIcon(ulong id)
    {
        if (iconList.ContainsKey(id))
            return iconList[id];

        return null;
    }

    /// <summary>
    /// When shopping is disabled, listeners hear "0" at once, before this method returns, instead
    /// of on a later frame.
    /// </summary>
    public void UpdateCoinBalance()
    {
        if (BradazaAppManager.DoShopping == false)
        {
            if(OnCoinBalanceUpdated != null)
                OnCoinBalanceUpdated("0");

            return;
        }

        StartCoroutine(UpdateCoinBalanceCoroutine());
    }

    /// <summary>
    /// Formats with "N0", so a balance of 12345 is reported as 12,345 using the current culture's
    /// group separator; on failure the "0" default is reported.
    /// </summary>
    IEnumerator UpdateCoinBalanceCoroutine()
    {
        bool coinBalanceUpdate = false;
        var getCurrencyBalanceJob = Shop.GetCurrencyBalance(ShopSetup.CoinCurrencyCode, -1);
        string balance = "0";
        getCurrencyBalanceJob.OnJobSuccess += (a) =>
        {
            var res = getCurrencyBalanceJob.GetResult();
            balance = res.balanceAmount.ToString("N0");
            coinBalanceUpdate = true;
        };
        getCurrencyBalanceJob.OnJobFailed += (a) =>
        {
            coinBalanceUpdate = true;
        };

        yield return new WaitUntil(() => coinBalanceUpdate);

        if (OnCoinBalanceUpdated != null)
            OnCoinBalanceUpdated(balance);
    }

    /// <summary>
    /// Keeps the profile whose id matches and removes every other saved card profile.
    /// </summary>
    public void RemoveAllBillingExcept(string id, Action done)
    {
        StartCoroutine(RemoveAllBillingExceptCoroutine(id, done));
    }

    /// <summary>
    /// Removals are only started here; done runs right after they are launched, not after they
    /// finish, and their outcomes are not reported.
    /// </summary>
    IEnumerator RemoveAllBillingExceptCoroutine(string id, Action done)
    {
        bool getBillingProfiles = false;
        List<string> profiles = new List<string>();
        GetBillingProfiles((results) =>
        {
            foreach (var item in results)
            {
                if (item.Id != id)
                    profiles.Add(item.Id);
            }
            getBillingProfiles = true;
        });

        yield return new WaitUntil(() => getBillingProfiles);
        
        foreach (var billId in profiles)
        {
            RemoveBillingProfile(billId, null);
        }

        done();
    }

    public void GetBillingProfiles(Action<List<CreditCardProfile>> profiles)
    {
        StartCoroutine(GetBillingProfilesCoroutine(profiles));
    }

    /// <summary>
    /// Maps each billing entry to a CreditCardProfile; when the job fails or returns no list, the
    /// callback receives an empty list rather than null.
    /// </summary>
    IEnumerator GetBillingProfilesCoroutine(Action<List<CreditCardProfile>> profiles)
    {
        bool profilesDone = false;
        List<CreditCardProfile> profs = new List<CreditCardProfile>();

        var getProfilesJob = Shop.GetBillingList(-1);
        getProfilesJob.OnJobSuccess += (a) =>
        {
            var bils = getProfilesJob.GetResult();
            if (bils != null)
            {
                foreach (var item in bils)
                {
                    CreditCardProfile cp = new CreditCardProfile();
                    cp.addressId = item.addressID;
                    cp.Id = item.id;
                    cp.customerId = item.customerID;
                    cp.expMonth = item.expMonth;
                    cp.expYear = item.expYear;
                    cp.isDefault = item.isDefault;
                    cp.last4 = item.lastFour;
                    cp.type = GetCreditCardType(item.cardType);

                    profs.Add(cp);
                }
            }
            profilesDone = true;
        };
        getProfilesJob.OnJobFailed += (_) =>
        {
            profilesDone = true;
        };

        yield return new WaitUntil(() => profilesDone);

        profiles(profs);
    }

    public void RemoveBillingProfile(string id, Action<bool> success = null)
    {
        StartCoroutine(RemoveBillingProfileCoroutine(id, success));
    }

    /// <summary>
    /// success is optional; when given it receives true if the job succeeded and false if it
    /// failed.
    /// </summary>
    IEnumerator RemoveBillingProfileCoroutine(string id, Action<bool> success)
    {
        bool removeDone = false;
        bool isSuccess = true;
        var removeBillingJob = Shop.RemoveBilling(id, -1);
        removeBillingJob.OnJobSuccess += (_) =>
        {
            isSuccess = true;
            removeDone = true;
        };
        removeBillingJob.OnJobFailed += (_) =>
        {
            isSuccess = false;
            removeDone = true;
        };

        yield return new WaitUntil(() => removeDone);

        if (success != null)
            success(isSuccess);
    }

    /// <summary>
    /// Comparison is case-insensitive, so "MasterCard" maps to Mastercard; any unrecognised brand
    /// falls back to Visa.
    /// </summary>
    CreditCardType GetCreditCardType(string type)
    {
        switch (type.ToLower())
        {
            case "visa":
                return CreditCardType.Visa;
            case "mastercard":
                return CreditCardType.Mastercard;
            case "discover":
                return CreditCardType.Discover;
            case "americanexpress":
                return CreditCardType.AmericanExpress;
            default:
                return CreditCardType.Visa;
        }
    }

    public void DoCartInit(ulong billAddressId, Action<CheckOutInitJob.CheckOutData> cartData, uint storeCreditToUse = 0)
    {
        StartCoroutine(DoCartInitCoroutine(billAddressId, cartData, storeCreditToUse));
    }

    /// <summary>
    /// Prepares checkout for the coin-pack cart; balanceUsed is only set when some store credit is
    /// to be applied, so zero leaves the parameter at its default.
    /// </summary>
    IEnumerator DoCartInitCoroutine(ulong billAddressId, Action<CheckOutInitJob.CheckOutData> cartData, uint storeCreditToUse = 0)
    {
        CheckOutInitJob.CheckOutInitParameter parameters = new CheckOutInitJob.CheckOutInitParameter();
        parameters.cartConfigId = ShopSetup.coinPackCartId;
        parameters.billingAddressId = billAddressId;
        if (storeCreditToUse > 0)
            parameters.balanceUsed = storeCreditToUse;

        bool cartInitDone = false;

        var cartInitJob = Shop.CheckOutInit(parameters, -1);
        CheckOutInitJob.CheckOutData data = null;
        cartInitJob.OnJobSuccess += (a) =>
        {
            var result = cartInitJob.GetResult();

            // The null-conditional gives null data when the job reports success but returns no
            // result.
            data = result?.checkOutData;
            cartInitDone = true;
        };

        cartInitJob.OnJobFailed += (_) =>
        {
            cartInitDone = true;
        };

        // If the job fails, cartData is called with null.
        yield return new WaitUntil(() => cartInitDone);

        cartData(data);
    }

    /// <summary>
    /// Runs checkout, confirms the order, refreshes the coin balance and marks purchased assets
    /// owned before reporting success.
    /// </summary>
    public void DoCheckout(uint creditBalanceUsed, string billProfId, string checkoutType, string checkoutHash, string cvv, Action<bool> result)
    {
        StartCoroutine(DoCheckoutCoroutine(creditBalanceUsed, billProfId, checkoutType, checkoutHash, cvv, result));
    }

    /// <summary>
    /// Billing profile id and CVV are only sent when non-empty, so an empty string leaves those
    /// parameters at their defaults.
    /// </summary>
    IEnumerator DoCheckoutCoroutine(uint creditBalanceUsed, string billProfId, string checkoutType, string checkoutHash, string cvv, Action<bool> result)
    {
        var checkoutParams = new CheckOutJob.CheckOutParameter();
        checkoutParams.cartConfigId = ShopSetup.coinPackCartId;

        if (!string.IsNullOrEmpty(billProfId))
        {
            checkoutParams.billingProfileId = billProfId;
        }

        if (!string.IsNullOrEmpty(cvv))
            checkoutParams.cvv = cvv;

        checkoutParams.balanceUsed = creditBalanceUsed;

        checkoutParams.checkOutType = checkoutType;
        checkoutParams.hash = checkoutHash;

        bool cartCheckoutDone = false;
        string orderId = string.Empty;
        bool success = false;
        var cartCheckoutJob = Shop.CheckOut(checkoutParams, -1);
        cartCheckoutJob.OnJobSuccess += (a) =>
        {
            var res = cartCheckoutJob.GetResult();
            orderId = res.id;
            success = res.success;
            cartCheckoutDone = true;
        };
        cartCheckoutJob.OnJobFailed += (_) =>
        {
            success = false;
            cartCheckoutDone = true;
        };

        // The confirmation step below runs whether or not checkout succeeded; after a failure it
        // is called with an empty order id.
        yield return new WaitUntil(() => cartCheckoutDone);

        bool cartSuccessDone = false;

        var cartSuccessJob = Shop.CheckOutSuccess(orderId, -1);

        List<ulong> products = new List<ulong>();
        // OnJobDone fires for both outcomes; product ids are only collected when the confirmation
        // job succeeded.
        cartSuccessJob.OnJobDone += (a) =>
        {
            if (a.wasSuccess == true)
            {
                var res = cartSuccessJob.GetResult();
                foreach (var item in res.productIDs)
                {
                    products.Add(item);
                }
            }
            cartSuccessDone = true;
        };

        yield return new WaitUntil(() => cartSuccessDone);

        // Update Bradaza Cart

        Instance.UpdateCoinBalance();

        // test owned

        foreach (var item in products)
        {
            // Assets come from the cached catalogue, so a product missing from productDetails
            // marks nothing as owned.
            var assets = GetAllAssetsFromProductID(item);
            foreach (var asset in assets)
            {
                BradazaAssetCart.Instance.AddToOwned(asset);
                CollapsibleUI.FigureCheck._instance.UpdateItemToOwned(asset);
            }
        }

        // result carries the checkout job's own success flag, independent of whether the
        // confirmation step returned products.
        result(success);
    }

    /// <summary>
    /// Returns a new list copied from the cached catalogue entry; an unknown product or missing
    /// asset data gives an empty list.
    /// </summary>
    public List<string> GetAllAssetsFromProductID(ulong productID)
    {
        List<string> assetGUIDs = new List<string>();

        if (productDetails.ContainsKey(productID))
        {
            if (productDetails[productID].assetTypeDetails != null && productDetails[productID].assetTypeDetails.assetGUIDs != null)
            {
                foreach (var item in productDetails[productID].assetTypeDetails.assetGUIDs)
                {
                    assetGUIDs.Add(item);
                }
            }
        }

        return assetGUIDs;
    }

    public void DoBillingProfileAdd(BillingInformation info, Action<bool, ulong, string> done)
    {
        StartCoroutine(AddBillingProfileCoroutine(info, done));
    }

    /// <summary>
    /// On success done receives the new billing address id and billing profile id; on job failure
    /// it receives false, 0 and an empty string.
    /// </summary>
    IEnumerator AddBillingProfileCoroutine(BillingInformation info, Action<bool, ulong, string> done)
    {
        var addingBilling = new AddBillingJob.AddBilling();
        addingBilling.address = info.Address;
        // ExpirationYear is expected as two digits, so "27" becomes 2027. Non-numeric CVV, month or
        // year text is refused here, before any call, and done reports failure.
        if (!uint.TryParse(info.CVV, out addingBilling.cardCCV) || !uint.TryParse(info.ExpirationMonth, out addingBilling.cardExpMonth)
            || !uint.TryParse("20" + info.ExpirationYear, out addingBilling.cardExpYear))
        {
            if (done != null)
                done(false, 0, string.Empty);
            yield break;
        }
        addingBilling.cardNum = info.CardNumber;
        addingBilling.city = info.City;
        addingBilling.country = info.CountryCode;
        addingBilling.firstName = info.FirstNameOnCard;
        addingBilling.lastName = info.LastNameOnCard;
        // No phone number is collected, so an empty one is always sent.
        addingBilling.phoneNumber = string.Empty;
        addingBilling.state = info.State;
        addingBilling.zip = info.PostalCode;

        bool success = false;
        bool billingAdd = false;
        var addBillingJob = Shop.AddBilling(addingBilling, -1);
        ulong billAddressId = 0;
        string billProfId = string.Empty;
        addBillingJob.OnJobSuccess += (a) =>
        {
            var res = addBillingJob.GetResult();
            if (res == null)
                Debug.LogError("Res is null ");

            billAddressId = res.billingAddressID;
            billProfId = res.billingProfileID;
            success = true;
            billingAdd = true;
        };
        addBillingJob.OnJobFailed += (_) =>
        {
            billingAdd = true;
        };

        yield return new WaitUntil(() => billingAdd);

        if (done != null)
            done(success, billAddressId, billProfId);
    }

    /// <summary>
    /// Leaves the coin-pack cart holding only this pack with quantity 1, replacing whatever it held
    /// before.
    /// </summary>
    public void AddCoinPackToCart(ulong id, Action<bool> done)
    {
        StartCoroutine(AddCoinPackToCartCoroutine(id, done));
    }

    /// <summary>
    /// One failed flag is shared by the three steps; the first failing step reports false and
    /// stops, so later steps never run.
    /// </summary>
    IEnumerator AddCoinPackToCartCoroutine(ulong id, Action<bool> done)
    {
        bool cartHasItems = false;
        bool failed = false;
        var getCartJob = Shop.GetCart(ShopSetup.coinPackCartId, -1);
        getCartJob.OnJobDone += (a) =>
        {
            if (a.wasSuccess == false)
            {
                failed = true;
            }
            else
            {
                var res = getCartJob.GetResult();
                if (res.products.Count > 0)
                    cartHasItems = true;
            }
        };

        // Waits on the job itself instead of a flag; the OnJobDone handler has already run when
        // this wait ends.
        yield return getCartJob.WaitUntilDone();

        if (failed)
        {
            done(false);
            yield break;
        }

        // Clearing first ensures the cart never holds more than the one pack about to be added.
        if (cartHasItems) // clear cart
        {
            var clearCartJob = Shop.ClearCart(ShopSetup.coinPackCartId, -1);
            clearCartJob.OnJobDone += (a) =>
            {
                if (a.wasSuccess == false)
                {
                    failed = true;
                }
            };
            yield return clearCartJob.WaitUntilDone();

            if (failed)
            {
                done(false);
                yield break;
            }
        }

        var acp = new AddToCartJob.AddCartParameter();
        acp.cartConfigId = ShopSetup.coinPackCartId;
        acp.productId = id;
        acp.productQty = 1;

        var addToCartJob = Shop.AddToCart(acp, -1);
        addToCartJob.OnJobDone += (a) =>
        {
            if(a.wasSuccess == false)
            {
                failed = true;
            }            
        };

        yield return addToCartJob.WaitUntilDone();

        if (failed)
        {
            done(false);
            yield break;
        }

        done(true);
    }

    public void GetFiatCart(Action<Dictionary<ulong, uint>, string, bool> results)
    {
        StartCoroutine(GetFiatCartCoroutine(results));
    }

    /// <summary>
    /// Reports the cart as product id to quantity, the subtotal as text, and whether the cart
    /// belongs to a customer; on failure these are an empty map, an empty string and false.
    /// </summary>
    IEnumerator GetFiatCartCoroutine(Action<Dictionary<ulong, uint>, string, bool> results)
    {
        var cartItemsData = new Dictionary<ulong, uint>(); // id , qty
        bool loggedIn = false;

        // Get Cart
        bool getCartFirst = false;
        var getCartJob = Shop.GetCart(ShopSetup.coinPackCartId, -1);

        string subtTotal = string.Empty; // string subtotal

        getCartJob.OnJobSuccess += (a) =>
        {
            var cart = getCartJob.GetResult();

            foreach (var item in cart.products)
            {
                cartItemsData[item.productID] = item.qty;
            }

            subtTotal = cart.subtotal.ToString();

            // A customer id above zero is taken as the logged-in signal.
            if (cart.customerID > 0)
            {
                loggedIn = true;
            }
            getCartFirst = true;
        };

        getCartJob.OnJobFailed += (_) =>
        {
            getCartFirst = true;
        };

        yield return new WaitUntil(() => getCartFirst);

        results(cartItemsData, subtTotal, loggedIn);
    }

    /// <summary>
    /// Sets the cart quantity of one pack; number 0 removes it.
    /// </summary>
    public void ChangeCoinCart(ulong id, int number, Action<string, string, bool> cartTotal)
    {
        // Stops the update held in cartCoroutine so its callback never arrives; a retry that
        // UpdateCart started itself is a separate coroutine and is not held in cartCoroutine.
        if (cartUpdateRunning && cartCoroutine != null)
        {
            cartCanceled = true;
            StopCoroutine(cartCoroutine);

            cartUpdateRunning = false;
            cartCanceled = false;
        }
        // times starts at 0; retries started inside UpdateCart pass the increased count.
        cartCoroutine = StartCoroutine(UpdateCart(id, (uint)number, cartTotal, 0));
    }

    /// <summary>
    /// Reads the cart, then adds, updates or removes the pack, and reports subtotal text, coin
    /// count text and a validity flag through cartTotal. Each failure increments times and restarts
    /// the whole sequence from the cart read; with a limit of 3, failures at times 1, 2 and 3 retry
    /// and the fourth failure reports.
    /// </summary>
    IEnumerator UpdateCart(ulong id, uint amount, Action<string, string, bool> cartTotal, int times)
    {
        cartUpdateRunning = true;
        bool valid = true;

        // Get Cart
        bool getCartFirst = false;
        var cartProducts = new List<CartProduct>(); // all cart items (we only use coins pack atm)
        var getCartJob = Shop.GetCart(ShopSetup.coinPackCartId, -1);

        // Defaults reported when the cart read fails on the final attempt: "$0.00", "0" and valid
        // false.
        string subtTotal = "$0.00";
        string coinCount = "0";
        getCartJob.OnJobSuccess += (a) =>
        {
            var cart = getCartJob.GetResult();
            cartProducts = cart.products;
            subtTotal = cart.subtotal.ToString();

            Dictionary<ulong, uint> cartItemsData = new Dictionary<ulong, uint>(); // id , qty
            foreach (var item in cart.products)
            {
                cartItemsData[item.productID] = item.qty;
            }

            // Coin count is derived from the catalogue, e.g. a 500-coin pack at qty 2 plus a
            // 1200-coin pack at qty 1 gives 2200.
            coinCount = GetCoinTotalInCart(cartItemsData).ToString();
            getCartFirst = true;
        };

        bool failed = false;
        getCartJob.OnJobFailed += (_) =>
        {
            failed = true;
            valid = false;
            getCartFirst = true;
        };

        yield return new WaitUntil(() => getCartFirst);

        if (failed)
        {
            times++;
            cartUpdateRunning = false;
            // A canceled update exits without calling back or retrying, leaving the callback to
            // the update that replaced it.
            if (cartCanceled)
            {
                yield break;
            }
            if (times > _updateCartRetryTimes)
            {
                cartTotal(subtTotal, coinCount, valid);
            }
            else
            {
                StartCoroutine(UpdateCart(id, amount, cartTotal, times));
            }            

            yield break;
        }

        // Only the first cart entry with this product id is considered.
        var currentProduct = cartProducts.Where(a => a.productID == id).FirstOrDefault();
        if (currentProduct == null) // Add To Cart
        {
            // Removing a pack that is not in the cart changes nothing; the current totals are
            // reported with valid false.
            if(amount == 0) // trying to remove item
            {
                cartUpdateRunning = false;
                if (cartCanceled)
                {
                    yield break;
                }
                cartTotal(subtTotal, coinCount, false);

                yield break;
            }

            var acp = new AddToCartJob.AddCartParameter();
            acp.cartConfigId = ShopSetup.coinPackCartId;
            acp.productId = id;
            acp.productQty = amount;

            bool doneAddToCart = false;
            var addToCartJob = Shop.AddToCart(acp, -1);
            addToCartJob.OnJobSuccess += (a) =>
            {
                var cart = addToCartJob.GetResult();

                subtTotal = cart.subtotal.ToString();

                // An empty cart after the change marks the result not valid even though the job
                // succeeded.
                if (cart.products.Count < 1)
                    valid = false;

                Dictionary<ulong, uint> cartItemsData = new Dictionary<ulong, uint>(); // id , qty
                foreach (var item in cart.products)
                {
                    cartItemsData[item.productID] = item.qty;
                }

                coinCount = GetCoinTotalInCart(cartItemsData).ToString();
                doneAddToCart = true;
            };
            addToCartJob.OnJobFailed += (_) =>
            {
                failed = true;
                valid = false;
                doneAddToCart = true;
            };

            yield return new WaitUntil(() => doneAddToCart);

            if (failed)
            {
                times++;
                cartUpdateRunning = false;
                if (cartCanceled)
                {
                    yield break;
                }
                if (times > _updateCartRetryTimes)
                {
                    cartTotal(subtTotal, coinCount, valid);
                }
                else
                {
                    StartCoroutine(UpdateCart(id, amount, cartTotal, times));
                }
                
                yield break;
            }

            cartUpdateRunning = false;
            if (cartCanceled)
            {
                yield break;
            }
            cartTotal(subtTotal, coinCount, valid);
        }
        else // Update Cart
        {
            bool doneUpdateCart = false;
            // A positive amount sets the quantity; zero removes the pack. Both reuse the existing
            // entry's product options so the job addresses the same line item.
            if (amount > 0) // update cart qty
            {
                var uc = new UpdateCartJob.UpdateCartParameter();
                uc.cartConfigId = ShopSetup.coinPackCartId;
                uc.productId = id;
                uc.productQty = amount;
                uc.productOptions = currentProduct.productOptions;

                var updateCart = Shop.UpdateCart(uc, -1);

                updateCart.OnJobSuccess += (a) =>
                {
                    var cart = updateCart.GetResult();

                    subtTotal = cart.subtotal.ToString();

                    if (cart.products.Count < 1)
                        valid = false;

                    Dictionary<ulong, uint> cartItemsData = new Dictionary<ulong, uint>(); // id , qty
                    foreach (var item in cart.products)
                    {
                        cartItemsData[item.productID] = item.qty;
                    }

                    coinCount = GetCoinTotalInCart(cartItemsData).ToString();
                    doneUpdateCart = true;
                };

                updateCart.OnJobFailed += (_) =>
                {
                    failed = true;
                    valid = false;
                    doneUpdateCart = true;
                };
            } 
            else // remove item
            {
                var ri = new RemoveFromCartJob.RemoveCartParameter();
                ri.cartConfigId = ShopSetup.coinPackCartId;
                ri.productId = id;
                ri.productOptions = currentProduct.productOptions;

                var riJob = Shop.RemoveFromCart(ri, -1);

                riJob.OnJobSuccess += (a) =>
                {
                    var cart = riJob.GetResult();

                    subtTotal = cart.subtotal.ToString();

                    // Removing the last pack leaves an empty cart, which is reported with valid
                    // false.
                    if (cart.products.Count < 1)
                        valid = false;

                    Dictionary<ulong, uint> cartItemsData = new Dictionary<ulong, uint>(); // id , qty
                    foreach (var item in cart.products)
                    {
                        cartItemsData[item.productID] = item.qty;
                    }

                    coinCount = GetCoinTotalInCart(cartItemsData).ToString();
                    doneUpdateCart = true;
                };

                riJob.OnJobFailed += (_) =>
                {
                    failed = true;
                    valid = false;
                    doneUpdateCart = true;
                };
            }

            yield return new WaitUntil(() => doneUpdateCart);

            if (failed)
            {
                times++;
                cartUpdateRunning = false;
                if (cartCanceled)
                {
                    yield break;
                }

                if (times > _updateCartRetryTimes)
                {
                    cartTotal(subtTotal, coinCount, valid);
                }
                else
                {
                    StartCoroutine(UpdateCart(id, amount, cartTotal, times));
                }
                
                yield break;
            }

            cartUpdateRunning = false;
            if (cartCanceled)
            {
                yield break;
            }
            cartTotal(subtTotal, coinCount, valid);
        }
    }

    /// <summary>
    /// With shopping disabled the callback receives an empty list at once, before this method
    /// returns.
    /// </summary>
    public void GetCoinInformation(Action<List<GetProductDetailResult>> result)
    {
        if (BradazaAppManager.DoShopping == false)
        {
            result(new List<GetProductDetailResult>());
        }
        else
            StartCoroutine(GetCoinPacksCoroutine(result));
    }

    IEnumerator GetCoinPacksCoroutine(Action<List<GetProductDetailResult>> done)
    {
        // Cleared before the fetch, so during loading and after a failed fetch the catalogue is
        // empty and coin totals read as zero.
        productDetails.Clear();

        // Get Coin Packs
        bool getCoinPackDataDone = false;
        List<GetProductDetailResult> resultsList = new List<GetProductDetailResult>();
        var getCoinPacksJob = Shop.GetProductsByCategoryId(ShopSetup.coinRootCatId, -1);

        getCoinPacksJob.OnJobSuccess += (a) =>
        {
            var res = getCoinPacksJob.GetResult();

            foreach (var item in res)
            {
                resultsList.Add(item);
                productDetails[item.id] = item;
            }

            getCoinPackDataDone = true;
        };
        getCoinPacksJob.OnJobFailed += (_) =>
        {
            getCoinPackDataDone = true;
        };

        yield return new WaitUntil(() => getCoinPackDataDone);

        // Old textures are destroyed before the map is cleared so each refresh releases the
        // previous icons.
        if(iconList != null && iconList.Count > 0)
        {
            foreach (var item in iconList)
            {
                Destroy(item.Value);
            }
        }
        iconList.Clear();

        // Icons are fetched one after another, only the first image URL per pack, and done runs
        // only after every download has finished or failed.
        foreach (var item in resultsList)
        {
            if(item.imageURLs != null && item.imageURLs.Count > 0)
            {
                yield return StartCoroutine(GetCoinPackIcon(item.id, item.imageURLs[0]));
            }
        }

        done(resultsList);
    }

    /// <summary>
    /// Appends the relative image path to a fixed base address; on a network or HTTP error the
    /// error is logged and no icon is stored for that id.
    /// </summary>
    IEnumerator GetCoinPackIcon(ulong id, string url)
    {
        var www = UnityWebRequestTexture.GetTexture("https://cdn.storefront.example/" + url);
        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            Texture text = DownloadHandlerTexture.GetContent(www);

            iconList[id] = text;
        }
    }

    /// <summary>
    /// Sums pack coin amount times quantity for each entry; products not in the catalogue add
    /// nothing.
    /// </summary>
    public uint GetCoinTotalInCart(Dictionary<ulong, uint> ids)
    {
        uint totalCoin = 0;
        foreach (var item in ids)
        {
            if (productDetails.ContainsKey(item.Key))
            {
                totalCoin += productDetails[item.Key].virtualCurrencyTypeDetails.amount * item.Value;
            }
        }

        return totalCoin;
    }
}

/// <summary>
/// Card profile shape returned by GetBillingProfiles; Id is the profile id string passed to
/// RemoveBillingProfile and RemoveAllBillingExcept, and last4 holds only the last four card digits.
/// </summary>
public class CreditCardProfile
{
    public string last4;
    public CreditCardType type;
    public ulong addressId, customerId;
    public uint expMonth, expYear;
    public string Id;

    public bool isDefault;
}
