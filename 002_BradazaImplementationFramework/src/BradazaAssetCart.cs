/*
 * Keeps a per-session cache of which assets the user owns and of each asset's cheapest coin-priced
 * product, and runs the shop's cart and checkout jobs as coroutines on this component.
 * DoProductSetup fills the product cache from two shop lookups, QueryForProductsOwned fills the
 * owned list, and the lookup methods read from both. A single purchase runs CanIBuy first, which
 * empties the shared asset cart, adds one product and starts checkout, then BuyIt with the hash
 * and checkout type that CanIBuy reported. BuyMultipleProducts runs the same cart steps for
 * several assets and then checks out itself. Job results reach callers only through the callbacks
 * they pass in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bradaza;
using Bradaza.Net;
using UnityEngine;

[Serializable]
public class Asset
{
    public string guid;
    public string name;
    public string thumbnail;
}

[Serializable]
public class OwnedAssets
{
    public int count;
    public List<Asset> assets;
}

/// <summary>
/// Cached pricing for one asset, built in GetProductSetupCoroutine: the product with the lowest
/// coin amount among the asset's products, plus every product of that asset that had a coin price.
/// </summary>
[Serializable]
public class ProductData
{
    /// <summary>
    /// Defaults to empty so GetProductNameFromAssetID returns "" when the slab results held no name
    /// for the cheapest product.
    /// </summary>
    public string lowestPriceName = string.Empty;
    public ulong lowestPriceId;
    /// <summary>
    /// Display form of the coin price; lowestPriceInt holds the numeric amount that the cheapest
    /// product was chosen by.
    /// </summary>
    public string lowestPrice;
    public uint lowestPriceInt;
    /// <summary>
    /// Holds only products that had a coin price; GetAllAssetsFromProductID searches this list.
    /// </summary>
    public List<ulong> allProducts;
}

public class BradazaAssetCart : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the last instance to wake wins; other scripts reach the cart only
    /// through this field.
    /// </summary>
    public static BradazaAssetCart Instance;
    
    /// <summary>
    /// Asset guids, not product ids; List.Contains makes each lookup linear in the list's size.
    /// </summary>
    private List<string> ownedAssets = new List<string>();
    /// <summary>
    /// Keyed by asset guid and rebuilt by each DoProductSetup, which clears it first, so lookups
    /// return null while a rebuild is still running.
    /// </summary>
    private Dictionary<string, ProductData> products = new Dictionary<string, ProductData>();

    /// <summary>
    /// Retry limit for CanIBuyCoroutine: the failure counter starts at 0 and a retry runs while it
    /// is at most 3, so one call makes up to four attempts.
    /// </summary>
    int _updateCartRetryTimes = 3;

    protected static object _lock = new object();

    public bool DoIOwn(string id)
    {
        if (ownedAssets.Contains(id))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Skips ids already present, so this path never adds a repeat.
    /// </summary>
    public void AddToOwned(string id)
    {
        if (!ownedAssets.Contains(id))
        {
            ownedAssets.Add(id);
        }
    }

    public void ClearOwnedAssets()
    {
        ownedAssets.Clear();
    }

    public ProductData GetProductDetails(string assetId)
    {
        if (products.ContainsKey(assetId))
        {
            return products[assetId];
        }

        return null;
    }

    /// <summary>
    /// Returns the id of the asset's cheapest coin product, or null when the asset has no cached
    /// entry.
    /// </summary>
    public ulong? IsAProduct(string id)
    {
        if (products.ContainsKey(id))
        {
            return products[id].lowestPriceId;
        }

        return null;
    }

    /// <summary>
    /// When shopping is off this returns "0" without a lookup. When it is on, an asset with no coin
    /// price makes data null and "0" is returned.
    /// </summary>
    public string GetPriceForAsset(string id)
    {
        if (!BradazaImplementationFramework.BradazaAppManager.DoShopping)
        {
            return "0";
        }
        
        ProductData data = GetProductDetails(id);
        if (data == null)
        {
            return "0";
        }

        return data.lowestPrice;
    }
    
    /// <summary>
    /// Returns empty when the asset has no cached entry or its cheapest product had no name.
    /// </summary>
    public string GetProductNameFromAssetID(string assetID)
    {
        ProductData data = GetProductDetails(assetID);
        if (data != null)
        {
            return data.lowestPriceName;
        }

        return String.Empty;
    }
    
    /// <summary>
    /// Clears the list first, so a failed query or shopping being off leaves no owned assets; with
    /// shopping off Done(true) is called at once and no request is made.
    /// </summary>
    public void QueryForProductsOwned(System.Action<bool> Done)
    {
        ownedAssets.Clear();

        if (!BradazaImplementationFramework.BradazaAppManager.DoShopping)
        {
            Done(true);
            return;
        }
        
        StartCoroutine(WebRequestForProductsOwned(Done));
    }

    /// <summary>
    /// Appends every returned guid and then reports success to Done; on failure nothing is added
    /// and Done(false) is called.
    /// </summary>
    IEnumerator WebRequestForProductsOwned(System.Action<bool> Done)
    {
        var job = Shop.GetPurchasedProducts();
        job.mainThread = true;
        job.OnJobDone += (a) =>
        {
            if (a.wasSuccess == true)
            {
                if (job.GetResult() != null && job.GetResult().assets != null)
                {
                    foreach (var ownedProductAsset in job.GetResult().assets)
                    {
                        ownedAssets.Add(ownedProductAsset.guid);
                    }  
                }
            }
            else
            {
                Debug.LogError("BradazaAssetCart.Closet error getting owned assets");
            }

            Done(a.wasSuccess == true);
        };
        yield return job.WaitUntilDone();
    }

    /// <summary>
    /// done receives (ok, subtotal or "insufficient", checkout hash, checkout type); when ok is
    /// true the last two are what BuyIt needs.
    /// </summary>
    public void CanIBuy(ulong id, System.Action<bool, string, string, string> done)
    {
        StartCoroutine(CanIBuyCoroutine(id, done, 0));
    }

    /// <summary>
    /// Each attempt empties the shared cart, adds one unit of the product and starts checkout.
    /// times counts failed attempts: an add-to-cart or checkout-start failure launches a fresh
    /// coroutine with times+1, so failures at 0, 1 and 2 retry and the fourth (times 4 &gt; 3)
    /// calls done with false. Failures reading or clearing the cart are reported at once, without a
    /// retry.
    /// </summary>
    IEnumerator CanIBuyCoroutine(ulong id, System.Action<bool, string, string, string> done, int times)
    {
        bool valid = true;
        bool failed = false;

        bool getcartDone = false;
        GetCartJob getCartJob = Shop.GetCart(ShopSetup.assetCartId);
        int ProductCount = 0;
        getCartJob.OnJobDone += (Bradaza.Job a) =>
        {
            if (a.wasSuccess == true)
            {
                CartResult cartResult = ((GetCartJob) a).GetResult();
                ProductCount = cartResult.products.Count;
            }
            else
            {
                failed = true;
                valid = false;
            }

            getcartDone = true;
        };
        // Job callbacks only set flags, and the coroutine polls those flags each frame with
        // WaitUntil.
        yield return new WaitUntil(() => getcartDone);

        if (failed)
        {
            done(false, String.Empty, String.Empty, String.Empty);
            yield break;
        }

        // Emptying the cart first keeps products from earlier attempts or purchases out of the
        // checkout total.
        if (ProductCount > 0)
        {
            bool clearCartDone = false;
            ClearCartJob clearCartJob = Shop.ClearCart(ShopSetup.assetCartId);
            clearCartJob.OnJobDone += (Bradaza.Job a) =>
            {
                if (a.wasSuccess == false)
                {
                    failed = true;
                }

                clearCartDone = true;
            };
            yield return new WaitUntil(() => clearCartDone);

            if (failed)
            {
                done(false, String.Empty, String.Empty, String.Empty);
                yield break;
            }
        }

        AddToCartJob.AddCartParameter acp = new AddToCartJob.AddCartParameter();
        acp.cartConfigId = ShopSetup.assetCartId;
        acp.productId = id;
        acp.productQty = 1u;

        bool doneAddToCart = false;
        AddToCartJob addToCartJob = Shop.AddToCart(acp);
        string subtTotal = string.Empty;
        addToCartJob.OnJobSuccess += (a) =>
        {
            CartResult cartResult = ((AddToCartJob) a).GetResult();
            // Subtotal from add-to-cart; it is replaced by the grand total with tax once checkout
            // starts successfully.
            subtTotal = cartResult.subtotal.ToString();
            doneAddToCart = true;
        };

        addToCartJob.OnJobFailed += (_) =>
        {
            failed = true;
            valid = false;
            doneAddToCart = true;
        };
        yield return new WaitUntil(() => { return doneAddToCart; });

        if (failed)
        {
            ++times;
            if (times > _updateCartRetryTimes)
            {
                done(valid, subtTotal, String.Empty, String.Empty);
            }
            else
            {
                // The retry runs as a separate coroutine that calls done itself, so this one just
                // ends.
                StartCoroutine(CanIBuyCoroutine(id, done, times));
            }

            yield break;
        }

        CheckOutInitJob.CheckOutInitParameter parameters = new CheckOutInitJob.CheckOutInitParameter();
        parameters.cartConfigId = ShopSetup.assetCartId;

        bool cartInitDone = false;
        bool insufficient = false;
        CheckOutInitJob cartInitJob = Shop.CheckOutInit(parameters);
        CheckOutInitJob.CheckOutData data = null;
        uint totalToCharge = 0;
        cartInitJob.OnJobSuccess += (a) =>
        {
            CheckOutInitJob.CheckOutInitResult result = ((CheckOutInitJob) a).GetResult();
            data = result.checkOutData;
            subtTotal = data.grandTotalWithTax;
            totalToCharge = data.grandTotalWithTaxAmount;
            // A successful start can still report Not_Enough_Currency; it is flagged here rather
            // than treated as a job failure.
            if (result.checkOutStatus == CheckOutInitJob.CheckOutInitResult.StatusType.Not_Enough_Currency)
            {
                insufficient = true;
            }
            cartInitDone = true;
        };
        cartInitJob.OnJobFailed += (a) =>
        {
            // The result may be null on a failed job, hence the null check.
            CheckOutInitJob.CheckOutInitResult result = ((CheckOutInitJob) a).GetResult();
            if (result != null)
            {
                if (result.checkOutStatus == CheckOutInitJob.CheckOutInitResult.StatusType.Not_Enough_Currency)
                {
                    insufficient = true;
                }
            }

            failed = true;
            valid = false;
            cartInitDone = true;
        };
        yield return new WaitUntil(() => { return cartInitDone; });

        // Checked before failed, so a failed start that reports Not_Enough_Currency returns
        // "insufficient" at once and is never retried.
        if (insufficient)
        {
            done(false, "insufficient", String.Empty, String.Empty);
            yield break;
        }

        if (failed)
        {
            ++times;
            if (times > _updateCartRetryTimes)
            {
                done(valid, subtTotal, String.Empty, String.Empty);
            }
            else
            {
                StartCoroutine(CanIBuyCoroutine(id, done, times));
            }

            yield break;
        }
        
        // Only the first offered checkout type is passed on.
        done(true, subtTotal, data.hash, data.checkOutTypes[0].type);
    }

    public void BuyIt(string checkoutHash, string checkoutType, Action<bool> result)
    {
        StartCoroutine(BuyItCoroutine(checkoutHash, checkoutType, result));
    }

    /// <summary>
    /// Reports the success flag inside the checkout result rather than mere job completion; a
    /// failed job reports false. Email receipts are suppressed.
    /// </summary>
    IEnumerator BuyItCoroutine(string checkoutHash, string checkoutType, Action<bool> result)
    {
        CheckOutJob.CheckOutParameter checkoutParams = new CheckOutJob.CheckOutParameter();
        checkoutParams.cartConfigId = ShopSetup.assetCartId;
        checkoutParams.checkOutType = checkoutType;
        checkoutParams.hash = checkoutHash;
        checkoutParams.suppressEmailReceipt = true;

        bool cartCheckoutDone = false;

        string orderId = String.Empty;
        bool success = false;
        CheckOutJob cartCheckoutJob = Shop.CheckOut(checkoutParams);
        cartCheckoutJob.OnJobSuccess += (a) =>
        {
            CheckOutJob.CheckOutResult ourResults = ((CheckOutJob) a).GetResult();
            orderId = ourResults.id;
            success = ourResults.success;
            cartCheckoutDone = true;
        };

        cartCheckoutJob.OnJobFailed += (_) =>
        {
            success = false;
            cartCheckoutDone = true;
        };
        yield return new WaitUntil(() => { return cartCheckoutDone; });

        result(success);
    }

    public void BuyMultipleProducts(List<string> assets, Action<bool, string> done)
    {
        StartCoroutine(BuyMultipleProductsCoroutine(assets, done));
    }

    /// <summary>
    /// Same cart steps as CanIBuyCoroutine but with no retries: clear the cart if it is not empty,
    /// add each asset's cheapest coin product, start checkout, then run BuyItCoroutine with the
    /// first checkout type. done gets (ok, "insufficient" or empty).
    /// </summary>
    IEnumerator BuyMultipleProductsCoroutine(List<string> assets, Action<bool, string> done)
    {
        bool failed = false;
        GetCartJob getCartJob = Shop.GetCart(ShopSetup.assetCartId);
        int ProductCount = 0;
        getCartJob.OnJobDone += (Bradaza.Job a) =>
        {
            if (a.wasSuccess == true)
            {
                CartResult cartResult = ((GetCartJob) a).GetResult();
                ProductCount = cartResult.products.Count;
            }
            else
            {
                failed = true;
            }
        };
        yield return getCartJob.WaitUntilDone();

        if (failed)
        {
            done(false, String.Empty);
            yield break;
        }

        if (ProductCount > 0)
        {
            ClearCartJob clearCartJob = Shop.ClearCart(ShopSetup.assetCartId);
            clearCartJob.OnJobDone += (Bradaza.Job a) =>
            {
                if (a.wasSuccess == false)
                {
                    failed = true;
                }
            };
            yield return clearCartJob.WaitUntilDone();

            if (failed)
            {
                done(false, String.Empty);
                yield break;
            }
        }

        // Each add is awaited before the next; a failed add only sets failed, so the remaining
        // assets are still added before the check below.
        foreach (var asset in assets)
        {
            AddToCartJob.AddCartParameter acp = new AddToCartJob.AddCartParameter();
            acp.cartConfigId = ShopSetup.assetCartId;
            // Each asset needs a cached ProductData from DoProductSetup.
            acp.productId = GetProductDetails(asset).lowestPriceId;
            acp.productQty = 1u;

            AddToCartJob addToCartJob = Shop.AddToCart(acp);
            addToCartJob.OnJobDone += (Bradaza.Job a) =>
            {
                if (a.wasSuccess == false)
                {
                    failed = true;
                }
            };

            yield return addToCartJob.WaitUntilDone();
        }

        if (failed)
        {
            done(false, String.Empty);
            yield break;
        }

        CheckOutInitJob.CheckOutInitParameter parameters = new CheckOutInitJob.CheckOutInitParameter();
        parameters.cartConfigId = ShopSetup.assetCartId;

        bool insufficient = false;
        CheckOutInitJob cartInitJob = Shop.CheckOutInit(parameters);
        CheckOutInitJob.CheckOutData data = null;
        uint totalToCharge = 0;
        cartInitJob.OnJobSuccess += (a) =>
        {
            CheckOutInitJob.CheckOutInitResult result = ((CheckOutInitJob) a).GetResult();
            data = result.checkOutData;
            totalToCharge = data.grandTotalWithTaxAmount;
            if (result.checkOutStatus == CheckOutInitJob.CheckOutInitResult.StatusType.Not_Enough_Currency)
            {
                insufficient = true;
            }
        };
        cartInitJob.OnJobFailed += (a) =>
        {
            CheckOutInitJob.CheckOutInitResult result = ((CheckOutInitJob) a).GetResult();
            if (result != null)
            {
                if (result.checkOutStatus == CheckOutInitJob.CheckOutInitResult.StatusType.Not_Enough_Currency)
                {
                    insufficient = true;
                }
            }

            failed = true;
        };
        yield return cartInitJob.WaitUntilDone();

        // As in CanIBuyCoroutine, a coin shortfall is reported before a general failure.
        if (insufficient)
        {
            done(false, "insufficient");
            yield break;
        }

        if (failed)
        {
            done(false, String.Empty);
            yield break;
        }
        
        // Yielding on the nested coroutine makes this one end only after the checkout callback has
        // reported.
        yield return StartCoroutine(BuyItCoroutine(data.hash, data.checkOutTypes[0].type, (result =>
        {
            if (result)
            {
                done(true, string.Empty);
            }
            else
            {
                done(false, string.Empty);
            }
        })));
    }

    public void DoProductSetup(List<string> assets, Action done)
    {
        StartCoroutine(GetProductSetupCoroutine(assets, done));
    }

    /// <summary>
    /// Runs two lookups: assets to product ids, then product ids to prices and names; each asset
    /// keeps its cheapest coin price. Example: asset A maps to [10, 20, 30] with coin amounts 500,
    /// 300 and none; 10 seeds lowest at 500, 20 replaces it at 300 and 30 is skipped. The result is
    /// lowestPriceId 20 and allProducts [10, 20].
    /// </summary>
    IEnumerator GetProductSetupCoroutine(List<string> assets, Action done)
    {
        products.Clear();

        bool finished = false;
        Dictionary<string, List<ulong>> productAssetMapping = null;
        Dictionary<ulong, GetProductSlabJob.ProductPrice> priceMap = new Dictionary<ulong, GetProductSlabJob.ProductPrice>();
        GetProductsByAssetsJob getProductSlabs = Shop.GetProductsByAssets(assets);
        getProductSlabs.OnJobSuccess += (a) =>
        {
            Dictionary<string, List<ulong>> data = ((GetProductsByAssetsJob) a).GetResult();
            productAssetMapping = data;
            foreach (var kv in data)
            {
                foreach (var item in kv.Value)
                {
                    // Null placeholders turn the mapping into a de-duplicated set of product ids
                    // to price; after the second lookup, null still means no coin price.
                    priceMap[item] = null;
                }
            }

            finished = true;
        };

        getProductSlabs.OnJobFailed += (_) => finished = true;
        yield return new WaitUntil(() => { return finished; });

        // If the mapping job failed, done is still invoked and the cache stays empty.
        if (productAssetMapping == null)
        {
            if (done != null)
            {
                done();
            }

            yield break;
        }

        bool finishedSlabs = false;
        GetSlabsByProductIdsJob getSlabs = Shop.GetSlabsByProductIds(priceMap.Keys.ToList());
        Dictionary<ulong, string> productNameMap = new Dictionary<ulong, string>();
        getSlabs.OnJobSuccess += (a) =>
        {
            List<GetProductSlabJob.GetProductSlabResult> data = ((GetSlabsByProductIdsJob) a).GetResult();
            foreach (GetProductSlabJob.GetProductSlabResult result in data)
            {
                // Names are kept for every returned product, priced or not.
                productNameMap[result.id] = result.name;
                if (priceMap.ContainsKey(result.id))
                {
                    GetProductSlabJob.ProductPrice price =
                        result.prices.Where((d => d.currency == ShopSetup.CoinCurrencyCode)).FirstOrDefault();
                    
                    if (price != null)
                    {
                        priceMap[result.id] = price;
                    }
                        
                }
            }

            finishedSlabs = true;
        };

        // If this job fails, every entry stays null, so the loop below caches nothing.
        getSlabs.OnJobFailed += (_) => finishedSlabs = true;
        yield return new WaitUntil(() => { return finishedSlabs; });

        if (productAssetMapping != null)
        {
            foreach (var kv in productAssetMapping)
            {
                ProductData newData = new ProductData();
                newData.allProducts = new List<ulong>();
                // The first product seeds the comparison; if it has no coin price, the whole asset
                // is left uncached even when later products have one.
                GetProductSlabJob.ProductPrice lowest = priceMap[kv.Value[0]];
                if (lowest == null)
                {
                    continue;
                }
                
                ulong productId = kv.Value[0];
                foreach (var item in kv.Value)
                {
                    if (priceMap[item] == null)
                    {
                        continue;
                    }

                    // Strict less-than keeps the earlier product on a tie.
                    if (priceMap[item].priceAmount < lowest.priceAmount)
                    {
                        lowest = priceMap[item];
                        productId = item;
                    }

                    newData.allProducts.Add(item);
                }

                newData.lowestPriceId = productId;
                newData.lowestPrice = lowest.price;
                newData.lowestPriceInt = lowest.priceAmount;
                if (productNameMap.ContainsKey(productId))
                {
                    newData.lowestPriceName = productNameMap[productId];
                }

                products[kv.Key] = newData;
            }
        }

        if (done != null)
        {
            done();
        }
    }

    /// <summary>
    /// Reverse lookup over all cached assets: every asset whose priced products include productID,
    /// each listed once.
    /// </summary>
    public List<string> GetAllAssetsFromProductID(ulong productID)
    {
        List<string> assets = new List<string>();
        foreach (var kv in products)
        {
            foreach (var id in kv.Value.allProducts)
            {
                if (productID == id)
                {
                    if (assets.Contains(kv.Key) == false)
                    {
                        assets.Add(kv.Key);
                    }
                }
            }
        }

        return assets;
    }

    public void PurchaseProduct(string id)
    {
    }

    private void Awake()
    {
        Instance = this;
    }

    void Start()
    {
    }

    void Update()
    {
    }
}
