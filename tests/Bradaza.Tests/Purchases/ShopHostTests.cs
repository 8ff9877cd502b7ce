using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using BradazaImplementationFramework;
using CollapsibleUI;
using Host;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

namespace Bradaza.Tests.Purchases
{
    // Through the app's scene as the host builds it (AppScene, run to the edit screen): a coin
    // purchase from BuyItem (refused with no coins, bought once the test gives coins), coins bought
    // with a card through the store's screens, and a language change from the language dropdown.
    [Collection("Unity engine")]
    public class ShopHostTests
    {
        [DllImport("Bradaza")] static extern long bradaza_stub_grant_currency(long amount);
        [DllImport("Bradaza")] static extern int bradaza_stub_set_billing(int paid);

        readonly ITestOutputHelper output;

        public ShopHostTests(ITestOutputHelper output) { this.output = output; }

        static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

        static void Click(Button button) => button.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null));

        AppScene StartScene()
        {
            Engine.LogToConsole = false;
            var scene = AppScene.Load(null, line => output.WriteLine(line));
            Assert.True(scene.RunUntil(() => scene.InEditScreen, 3000), "edit screen not reached: " + string.Join(", ", scene.StateChanges));
            return scene;
        }

        static void EndScene(AppScene scene)
        {
            scene.Dispose();
            // The app's static sign-in flag outlives the scene in this process; the next scene starts signed out.
            BradazaAppManager.IsLoggedIn = false;
            Engine.LogToConsole = true;
        }

        [Fact]
        public void BuyItem_IsRefusedWithoutCoins_AndBuysOnceCoinsAreGiven()
        {
            var scene = StartScene();
            try
            {
                // Sign in as the VRChat menu does (the OAuth stand-in signs in the saved user name).
                var menu = Find<VRChatMenu>();
                VRChatOAuthManager.Instance.SaveUsername("buyer-" + Guid.NewGuid().ToString("N").Substring(0, 8));
                Click(menu.LoginToSaveBtn);
                Assert.True(scene.RunUntil(() => menu.IsLoggedInToVRChat() && !menu.Loading.activeSelf, 3000), "not signed in");

                var buy = Find<BuyItem>();
                var status = buy.statusPopup;
                var confirm = buy.confirmCoinPopup;

                string top = PlaceholderContent.Clothing;
                Assert.True(BaseFigure._instance.IsItemPremium(top));
                Assert.True(Find<SelectionPanelManager>().SetSelectionFromGuid(top, true));
                Assert.Equal("100", buy.priceText.text);

                // No coins: CanIBuy reports "insufficient" and BuyItem says so.
                status.MainPanel.SetActive(false);
                Click(buy.BuyNowButton);
                Assert.True(scene.RunUntil(() => status.MainPanel.activeSelf, 1000), "no answer to the purchase");
                Assert.Contains("few more coins", status.SubText.text);
                Assert.False(BradazaAssetCart.Instance.DoIOwn(top));
                Click(status.OkayButton);
                Assert.Equal(FiatCartState.FiatCartItemList, FiatCartStateControl.Instance.CurrentFiatCartState);
                FiatCartStateControl.Instance.CurrentFiatCartState = FiatCartState.Closed;

                // With coins the test gives the stand-in: confirm, buy, owned.
                bradaza_stub_grant_currency(250);
                Click(buy.BuyNowButton);
                Assert.True(scene.RunUntil(() => confirm.MainPanel.activeSelf, 1000), "no confirmation");
                Assert.Contains("100", confirm.ConfirmText.text);
                Click(confirm.OkayButton);
                Assert.True(scene.RunUntil(() => status.MainPanel.activeSelf, 1000), "no answer to the purchase");
                Assert.Contains("successful", status.SubText.text);
                Assert.True(BradazaAssetCart.Instance.DoIOwn(top));
                Assert.True(scene.RunUntil(() => FiatCartStateControl.Instance.CoinBalance.text == "150", 500));
            }
            finally
            {
                EndScene(scene);
            }
        }

        [Fact]
        public void LanguageDropdown_SwitchesTheLanguage_AndRelabelsTheTexts()
        {
            // The manager's language list is static: a scene run earlier in this process left its
            // languages there, and a second download of the same ids would clash (GetLanguageOptions).
            var flags = BindingFlags.NonPublic | BindingFlags.Static;
            ((System.Collections.IList)typeof(AppLocalizationManager).GetField("localContainers", flags).GetValue(null)).Clear();
            typeof(AppLocalizationManager).GetField("_localContainer", flags).SetValue(null, null);

            var scene = StartScene();
            try
            {
                // The start downloaded the languages from the web stand-in; they fill the scene's dropdown.
                var labels = Find<AppLocalizationTextRef>();
                var save = labels.Save[0];
                var options = labels.LanguageSelectionDropdown.options.Select(o => o.text).ToList();
                Assert.Equal(new[] { "English", "Deutsch" }, options);
                Assert.Equal("Save", save.text);

                labels.LanguageSelectionDropdown.value = options.IndexOf("Deutsch");
                Assert.Equal("Speichern", save.text);
                Assert.Equal("Deutsch", AppLocalizationManager.LocalContainer.Language);
                Assert.Equal(AppLocalizationManager.LocalContainer.ID, PlayerPrefs.GetString("LanguageKey"));

                labels.LanguageSelectionDropdown.value = options.IndexOf("English");
                Assert.Equal("Save", save.text);
            }
            finally
            {
                EndScene(scene);
            }
        }

        [Fact]
        public void BuyCoinsWithCard_ThroughTheStoreScreens_IsDeclinedUnpaid_AndCreditedWhenPaid()
        {
            var scene = StartScene();
            try
            {
                var menu = Find<VRChatMenu>();
                VRChatOAuthManager.Instance.SaveUsername("cardholder-" + Guid.NewGuid().ToString("N").Substring(0, 8));
                Click(menu.LoginToSaveBtn);
                Assert.True(scene.RunUntil(() => menu.IsLoggedInToVRChat() && !menu.Loading.activeSelf, 3000), "not signed in");

                // The coin store's three screens, as the scene holds them (host/AppScene.Shop.cs).
                var packs = Find<FiatCartItemList>();
                var form = Find<FiatAddCreditCard>();
                var cards = Find<FiatViewCreditCardList>();
                var store = FiatCartStateControl.Instance;

                // Coin packs listed from the shop; picking one puts it in the cart.
                Click(store.AddCoinsButton);
                Assert.Equal(FiatCartState.FiatCartItemList, store.CurrentFiatCartState);
                var offers = packs.CoinOffersParent.GetComponentsInChildren<FiatCartItem>(true);
                Assert.Equal(new[] { "500 Coins", "1,200 Coins" }, offers.Select(o => o.CoinText.text));
                Click(offers[0].SelectedButton);

                // No saved card: the card form opens; a card is added there.
                Assert.True(scene.RunUntil(() => store.CurrentFiatCartState == FiatCartState.NewCreditCard, 500), "card form not reached");
                form.FirstNameInput.text = "Test"; form.LastNameInput.text = "User"; form.MMInput.text = "11"; form.YYInput.text = "37";
                form.CVVInput.text = "456"; form.CityInput.text = "Town"; form.PostalCodeInput.text = "12345"; form.AddressInput.text = "1 Street";
                form.CountryDropdown.value = 1;
                form.StateDropdown.value = 1;
                form.CardInput.text = "4111 1111 1111 1111";
                form.CardInput.onEndEdit.Invoke(form.CardInput.text);
                Click(form.ConfirmAndPayButton);
                Assert.True(scene.RunUntil(() => form.creditCardStatus.MainPanel.activeSelf, 500));
                Assert.Contains("successfully added", form.creditCardStatus.SubText.text);
                Click(form.creditCardStatus.OkayButton);
                Assert.Equal(FiatCartState.CreditCardList, store.CurrentFiatCartState);

                // The card list with the cart's totals; paying asks for the CVV.
                Assert.True(scene.RunUntil(() => cards.MainPanel.activeSelf, 3000), "card list not shown");
                Assert.Contains("1111", cards.CCListInput.options[0].text);
                Assert.Equal("$4.99", cards.TotalText.text);
                bool Pay()
                {
                    cards.creditCardStatus.MainPanel.SetActive(false);
                    Click(cards.ConfirmAndPayButton);
                    Assert.True(cards.cvvPopup.MainPanel.activeSelf);
                    cards.cvvPopup.CVVInput.text = "456";
                    Click(cards.cvvPopup.OkayButton);
                    Assert.True(scene.RunUntil(() => cards.creditCardStatus.MainPanel.activeSelf, 500), "no answer to the payment");
                    return cards.creditCardStatus.SubText.text.Contains("complete");
                }

                Assert.False(Pay());
                Assert.Contains("issue processing", cards.creditCardStatus.SubText.text);
                Click(cards.creditCardStatus.OkayButton);
                Assert.True(cards.MainPanel.activeSelf);
                scene.RunUntil(() => false, 5);
                Assert.Equal("0", store.CoinBalance.text);

                bradaza_stub_set_billing(1);
                try
                {
                    Assert.True(Pay());
                    Assert.Contains("500 coins", cards.creditCardStatus.SubText.text);
                    Assert.True(scene.RunUntil(() => store.CoinBalance.text == "500", 500));
                    Click(cards.creditCardStatus.OkayButton);
                    Assert.Equal(FiatCartState.Closed, store.CurrentFiatCartState);
                }
                finally
                {
                    bradaza_stub_set_billing(0);
                }
            }
            finally
            {
                EndScene(scene);
            }
        }
    }
}
