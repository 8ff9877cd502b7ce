/*
 * Fetches the current app's shop info and stores the cart id and root category id for the coin
 * cart and the asset cart in static properties, picking each by a tag on its cart config.
 */
using Bradaza;
using BradazaImplementationFramework;
using UnityEngine;

public class ShopSetup : MonoBehaviour
{
    private static string VRCCartConfigTag = "CoinCartV1";
    private static string AssetConfigTag = "AssetCartV1";
    public static string CoinCurrencyCode = "VRC";
    public static string FiatCurrencyCode = "USD";

    public static ulong assetCartId { get; private set; }
    public static ulong coinPackCartId { get; private set; }
    public static ulong assetRootCatId { get; private set; }
    public static ulong coinRootCatId { get; private set; }

    /// <summary>
    /// Registers success and failure handlers on the job; done gets true after the ids are stored
    /// and false on failure, in both cases through Dispatcher.InvokeAsync.
    /// </summary>
    public static void DoShopSetup(System.Action<bool> done)
    {
        var job = Shop.GetAppShopInfo(BradazaAppManager.CurrentAppId);
        job.OnJobSuccess += (Job successJob) =>
        {
            var result = ((Bradaza.Net.GetAppShopInfoJob)successJob).GetResult();
            foreach (var cartConfig in result.cartConfigs)
            {
                // A config with both tags counts only as the coin cart because of the else-if.
                // Configs with neither tag are ignored, and any id not matched keeps its previous
                // value.
                if (cartConfig.tags.Contains(VRCCartConfigTag))
                {
                    coinRootCatId = cartConfig.rootCategoryID;
                    coinPackCartId = cartConfig.id;
                }
                else if (cartConfig.tags.Contains(AssetConfigTag))
                {
                    assetRootCatId = cartConfig.rootCategoryID;
                    assetCartId = cartConfig.id;
                }
            }
            Dispatcher.InvokeAsync(() =>
            {
                done(true);
            });
        };

        job.OnJobFailed += (Job failedJob) =>
        {
            Dispatcher.InvokeAsync(() =>
            {
                done(false);
            });
        };
    }
}
