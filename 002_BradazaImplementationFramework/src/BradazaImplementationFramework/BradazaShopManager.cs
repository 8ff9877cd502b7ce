using System;
using System.Collections.Generic;
using UnityEngine;

namespace BradazaImplementationFramework
{
    /// <summary>
    /// Fills the asset cart's coin prices for the products the app's shop lists: the web API's
    /// product list (BradazaNetManager.GetShop, sent with the login cookie) names the asset guids,
    /// and BradazaAssetCart.DoProductSetup looks up their products and coin prices.
    /// </summary>
    public class BradazaShopManager
    {
        [Serializable]
        private class ShopProduct
        {
            public string guid;
        }

        [Serializable]
        private class ShopProducts
        {
            public List<ShopProduct> products;
        }

        private static BradazaShopManager m_instance = null;

        public BradazaShopManager() { }

        public static BradazaShopManager Instance()
        {
            if (m_instance == null)
            {
                m_instance = new BradazaShopManager();
            }
            return m_instance;
        }

        /// <summary>
        /// done (may be null) runs once the prices are set, or at once with shopping off or no asset
        /// cart in the scene. GetShop calls back only when logged in (BradazaNetManager.SetLoggedIn),
        /// so call this after it. A failed fetch leaves ShopResponse as it was; an empty one sets
        /// nothing.
        /// </summary>
        public void PopulateProducts(Action done)
        {
            if (!BradazaAppManager.DoShopping || BradazaAssetCart.Instance == null)
            {
                if (done != null)
                    done();
                return;
            }

            BradazaNetManager.Instance().GetShop(() =>
            {
                var guids = new List<string>();
                string response = BradazaNetManager.Instance().ShopResponse;
                if (!string.IsNullOrEmpty(response))
                {
                    var shop = JsonUtility.FromJson<ShopProducts>(response);
                    if (shop != null && shop.products != null)
                    {
                        foreach (var product in shop.products)
                        {
                            if (!string.IsNullOrEmpty(product.guid) && !guids.Contains(product.guid))
                                guids.Add(product.guid);
                        }
                    }
                }

                if (guids.Count == 0)
                {
                    if (done != null)
                        done();
                    return;
                }

                BradazaAssetCart.Instance.DoProductSetup(guids, done);
            });
        }
    }
}
