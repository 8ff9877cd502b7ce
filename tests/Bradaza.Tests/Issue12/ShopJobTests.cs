using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using BradazaImplementationFramework;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Bradaza.Tests.Issue12
{
    // Issue 12 / 18 (jobs 33-35): the shop through the app's own classes (ShopSetup, BradazaAssetCart,
    // BradazaFiatCart, SettingsBilling, CreditCardItem, RemoveCreditCardPopup) and the native library's
    // stand-in server. Each test starts the core (CoreFixture: fresh data folder and DB) with a
    // catalogue of one asset product and one coin pack; coins start at 0 and card payments are
    // declined unless the test's own call changes that.
    [Collection("Unity engine")]
    public class ShopJobTests : IDisposable
    {
        [DllImport("Bradaza")] static extern int bradaza_stub_set_catalog_dir(string path);
        [DllImport("Bradaza")] static extern int bradaza_stub_set_billing(int paid);
        [DllImport("Bradaza")] static extern long bradaza_stub_grant_currency(long amount);

        const string ShirtGuid = "5a0c2b7e-1d3f-4e6a-9b8c-0d1e2f3a4b51";
        const string GoodCard = "4111 1111 1111 1111";

        readonly CoreFixture _core;
        GameObject _shop;
        BradazaAssetCart _assetCart;
        BradazaFiatCart _fiatCart;

        public ShopJobTests()
        {
            _core = new CoreFixture();
            Directory.CreateDirectory(_core.CatalogFolder);
            File.WriteAllText(Path.Combine(_core.CatalogFolder, "catalog.txt"),
                "product " + ShirtGuid + " 150 Stand-in Shirt\ncoins 500 499 Small Coin Pack\n");
            bradaza_stub_set_catalog_dir(_core.CatalogFolder);
            bradaza_stub_set_billing(0);

            BradazaAppManager.DoShopping = true;
            BradazaAppManager.CurrentAppId = 1;
            bool? shopSetup = null;
            ShopSetup.DoShopSetup(ok => shopSetup = ok);
            Assert.True(Engine.RunUntil(() => shopSetup.HasValue, 3000));
            Assert.True(shopSetup.Value);

            _shop = new GameObject("Shop");
            _assetCart = _shop.AddComponent<BradazaAssetCart>();
            _fiatCart = _shop.AddComponent<BradazaFiatCart>();
            Engine.RunFrames(1);
        }

        public void Dispose()
        {
            bradaza_stub_set_billing(0);
            BradazaAppManager.DoShopping = false;
            if (_shop != null) UnityEngine.Object.DestroyImmediate(_shop);
            _core.Dispose();
        }

        void SetUpProducts()
        {
            bool done = false;
            _assetCart.DoProductSetup(new List<string> { ShirtGuid }, () => done = true);
            Assert.True(Engine.RunUntil(() => done, 3000));
        }

        (bool ok, string total, string hash, string type) CanIBuy(ulong productId)
        {
            (bool, string, string, string)? result = null;
            _assetCart.CanIBuy(productId, (ok, total, hash, type) => result = (ok, total, hash, type));
            Assert.True(Engine.RunUntil(() => result.HasValue, 3000));
            return result.Value;
        }

        string CoinBalance()
        {
            string balance = null;
            BradazaFiatCart.CoinBalanceUpdated handler = b => balance = b;
            _fiatCart.OnCoinBalanceUpdated += handler;
            _fiatCart.UpdateCoinBalance();
            Assert.True(Engine.RunUntil(() => balance != null, 3000));
            _fiatCart.OnCoinBalanceUpdated -= handler;
            return balance;
        }

        (bool ok, ulong address, string profile) AddCard(string number, string cvv = "123", string year = "39")
        {
            (bool, ulong, string)? result = null;
            var info = new BillingInformation
            {
                FirstNameOnCard = "Test", LastNameOnCard = "User", CardNumber = number,
                ExpirationMonth = "12", ExpirationYear = year, CVV = cvv, CountryCode = "US",
                PostalCode = "12345", City = "Town", State = "CA", Address = "1 Street",
            };
            _fiatCart.DoBillingProfileAdd(info, (ok, address, profile) => result = (ok, address, profile));
            Assert.True(Engine.RunUntil(() => result.HasValue, 3000));
            return result.Value;
        }

        List<CreditCardProfile> Cards()
        {
            List<CreditCardProfile> cards = null;
            _fiatCart.GetBillingProfiles(list => cards = list);
            Assert.True(Engine.RunUntil(() => cards != null, 3000));
            return cards;
        }

        [Fact]
        public void BuyItemWithCoins_IsRefusedWithoutCoins_AndOwnedOnceCoinsAreGiven()
        {
            SetUpProducts();
            ulong? productId = _assetCart.IsAProduct(ShirtGuid);
            Assert.NotNull(productId);
            Assert.Equal("0", CoinBalance());

            var refused = CanIBuy(productId.Value);
            Assert.False(refused.ok);
            Assert.Equal("insufficient", refused.total);

            bradaza_stub_grant_currency(1000);
            var allowed = CanIBuy(productId.Value);
            Assert.True(allowed.ok);

            bool? bought = null;
            _assetCart.BuyIt(allowed.hash, allowed.type, ok => bought = ok);
            Assert.True(Engine.RunUntil(() => bought.HasValue, 3000));
            Assert.True(bought.Value);
            Assert.Equal("850", CoinBalance());

            bool queried = false;
            _assetCart.QueryForProductsOwned(_ => queried = true);
            Assert.True(Engine.RunUntil(() => queried, 3000));
            Assert.True(_assetCart.DoIOwn(ShirtGuid));
        }

        [Fact]
        public void BuyCoinsWithCard_IsDeclinedUnpaid_AndCreditedWhenTheBillingStandInPays()
        {
            bool packs = false;
            _fiatCart.GetCoinInformation(_ => packs = true);
            Assert.True(Engine.RunUntil(() => packs, 3000));
            ulong packId = _fiatCart.GetCoinPackDetails().Keys.Single();

            bool? added = null;
            _fiatCart.AddCoinPackToCart(packId, ok => added = ok);
            Assert.True(Engine.RunUntil(() => added.HasValue, 3000));
            Assert.True(added.Value);

            var card = AddCard(GoodCard);
            Assert.True(card.ok);
            Assert.Equal("1111", Cards().Single().last4);
            Assert.Equal(CreditCardType.Visa, Cards().Single().type);

            bool Checkout()
            {
                Bradaza.Net.CheckOutInitJob.CheckOutData data = null;
                _fiatCart.DoCartInit(card.address, d => data = d);
                Assert.True(Engine.RunUntil(() => data != null, 3000));
                bool? paid = null;
                _fiatCart.DoCheckout(0, card.profile, data.checkOutTypes[0].type, data.hash, "123", ok => paid = ok);
                Assert.True(Engine.RunUntil(() => paid.HasValue, 3000));
                return paid.Value;
            }

            Assert.False(Checkout());
            Assert.Equal("0", CoinBalance());

            bradaza_stub_set_billing(1);
            Assert.True(Checkout());
            Assert.Equal("500", CoinBalance());
        }

        [Fact]
        public void AddCard_RefusesBadInput_BeforeOrAtTheServer()
        {
            Assert.False(AddCard(GoodCard, cvv: "12a").ok);        // the form's number check: no call made
            Assert.False(AddCard("4111 1111 1111 1112").ok);       // fails the server's Luhn check
            Assert.False(AddCard(GoodCard, year: "20").ok);        // expired
            Assert.False(AddCard(string.Empty).ok);                // AddBillingJob.Valid: no call made
            Assert.Empty(Cards());
        }

        [Fact]
        public void RemoveCard_FromSettingsBilling_GoesThroughThePopupToTheServer()
        {
            Assert.True(AddCard(GoodCard).ok);
            Assert.True(AddCard("5555 5555 5555 4444").ok);

            // The row prefab: what SetupCC, Start and OnDestroy use.
            var prefab = new GameObject("CreditCardItem");
            var row = prefab.AddComponent<CreditCardItem>();
            row.SpriteDisplay = new GameObject("Sprite").AddComponent<Image>();
            row.SpriteDisplay.transform.SetParent(prefab.transform);
            row.NumberText = new GameObject("Number").AddComponent<TextMeshProUGUI>();
            row.NumberText.transform.SetParent(prefab.transform);
            row.Selected = new GameObject("Selected");
            row.Selected.transform.SetParent(prefab.transform);
            row.DeleteBtn = new GameObject("Delete").AddComponent<Button>();
            row.DeleteBtn.transform.SetParent(prefab.transform);
            row.SelectedBtn = new GameObject("Select").AddComponent<Button>();
            row.SelectedBtn.transform.SetParent(prefab.transform);
            row.CreditCardItemSprites = Enum.GetValues(typeof(CreditCardType)).Cast<CreditCardType>()
                .Select(t => new CreditCardItemSprite { type = t }).ToList();

            var popupObject = new GameObject("RemoveCreditCardPopup");
            var popup = popupObject.AddComponent<RemoveCreditCardPopup>();
            popup.Confirm = new GameObject("Confirm").AddComponent<Button>();
            popup.Cancel = new GameObject("Cancel").AddComponent<Button>();
            popup.TextElement = new GameObject("Text").AddComponent<TextMeshProUGUI>();
            popup.MainPanel = new GameObject("Panel");

            var formObject = new GameObject("FiatAddCreditCard");
            formObject.SetActive(false); // only its OnCCAdded event is used here

            var listParent = new GameObject("Cards");
            var billing = new GameObject("SettingsProfile").AddComponent<SettingsBilling>();
            billing.CreditCardItemPrefab = row;
            billing.CreditCardListParent = listParent.transform;
            billing.removeCreditCardPopup = popup;
            billing.AddCardButton = new GameObject("AddCard").AddComponent<Button>();
            billing.addCreditCard = formObject.AddComponent<FiatAddCreditCard>();
            Engine.RunFrames(1);

            List<CreditCardItem> Rows() => listParent.GetComponentsInChildren<CreditCardItem>(true).ToList();

            billing.Setup();
            Assert.True(Engine.RunUntil(() => Rows().Count == 2, 3000));
            Engine.RunFrames(1); // the rows' Start wires their delete buttons
            var master = Rows().Single(r => r.lastFour == "4444");
            Assert.Equal("ending in 4444", master.NumberText.text);

            master.DeleteBtn.onClick.Invoke();
            Assert.True(popup.MainPanel.activeSelf);
            Assert.Contains("4444", popup.TextElement.text);
            popup.Cancel.onClick.Invoke();
            Assert.Equal(2, Cards().Count);

            master.DeleteBtn.onClick.Invoke();
            popup.Confirm.onClick.Invoke();
            Assert.True(Engine.RunUntil(() => Rows().Count == 1, 3000));
            Assert.Equal("1111", Rows().Single().lastFour);
            Assert.Equal("1111", Cards().Single().last4);

            UnityEngine.Object.DestroyImmediate(billing.gameObject);
            UnityEngine.Object.DestroyImmediate(listParent);
            UnityEngine.Object.DestroyImmediate(popupObject);
            UnityEngine.Object.DestroyImmediate(formObject);
            UnityEngine.Object.DestroyImmediate(prefab);
        }
    }
}
