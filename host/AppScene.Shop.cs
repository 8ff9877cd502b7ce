using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BradazaImplementationFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    // The scene's objects of the shop, the cards, the settings and the language: BuyItem's
    // confirmation popup and blockers, the coin store's screens (coin packs, card list, CVV popup,
    // card form with its country/state lists), the settings panel's billing and art-testing tabs and
    // the units' height text and the quality's post-processing layer, and the language picker with a few of the texts it relabels. All
    // popups of the store share the scene's one CreditCardStatus. Part of AppScene.CreateObjects.
    public sealed partial class AppScene
    {
        void CreateShopObjects(BuyItem buy, CreditCardStatus statusPopup, SettingsSide side,
                               SettingsProfile profile, SettingsSettings settings)
        {
            // Prefabs sit under an inactive holder: templates that Instantiate copies, never started themselves.
            var prefabs = new GameObject("ShopPrefabs").transform;
            prefabs.gameObject.SetActive(false);

            buy.statusPopup = statusPopup;
            buy.confirmCoinPopup = Fill(new GameObject("ConfirmPurchasePopup").AddComponent<ConfirmPurchasePopup>(),
                "MainPanel", "OkayButton", "CancelButton", "ConfirmText", "ConfirmButtonText");
            Fill(buy, "BuyNowUIBlock", "ProcessingObject");

            // The coin store: the pack list, the card list with its CVV popup, the card form.
            var offer = Parts(new GameObject("CoinOffer", typeof(RectTransform)).AddComponent<FiatCartItem>(),
                "DescriptionText", "ActualPrice", "CoinText", "SelectedButton", "Icon");
            offer.transform.SetParent(prefabs, false);
            var packs = Fill(new GameObject("FiatCartItemList").AddComponent<FiatCartItemList>(), "MainPanel", "BuyButton", "ExitButton",
                "BuyButtonText", "CoinTotalText", "PriceTotalText", "CoinEndText", "CoinOffersParent", "SettingUpObject", "Loading");
            packs.CoinEndText.MainItemToFollow = packs.CoinTotalText;
            packs.CoinOfferPrefab = offer.gameObject;
            packs.popupWindow = statusPopup;
            packs.loginPopup = Fill(new GameObject("ConfirmLogin").AddComponent<ConfirmLogin>(), "MainPanel", "Login", "Cancel", "TitleText");

            var form = Fill(new GameObject("FiatAddCreditCard").AddComponent<FiatAddCreditCard>(), "FirstNameInput", "LastNameInput", "CardInput",
                "MMInput", "YYInput", "CVVInput", "CountryDropdown", "StateDropdown", "CityInput", "StateInput", "PostalCodeInput", "AddressInput",
                "ConfirmAndPayButton", "ExitButton", "MainPanel", "ProcessingPanel");
            form.creditCardStatus = statusPopup;
            // The lists the form's dropdowns show: the app's data files (002's data/, copied beside the program).
            form.statesDocument = AppData("States");
            form.countriesDocument = AppData("Countries");

            var cards = Fill(new GameObject("FiatViewCreditCardList").AddComponent<FiatViewCreditCardList>(), "UpdatePaymentMethodButton",
                "VisaLogo", "MasterCardLogo", "AmexLogo", "DiscoverLogo", "TotalLabel", "CreditCardNumbersText", "ConfirmAndPayButton", "ExitButton",
                "MainPanel", "SubTotalText", "StoreCreditText", "SalesTaxText", "TotalText", "SubTotalTextObject", "StoreCreditTextObject",
                "SalesTaxTextObject", "StoreCreditMainObject", "StoreCreditBalance", "StoreCreditToggle", "ProcessingGameObject", "LoadingGameObject", "CCListInput");
            cards.TotalLabel.MainItemToFollow = cards.TotalText;
            cards.creditCardStatus = statusPopup;
            cards.AddCreditCard = form;
            cards.cvvPopup = Fill(new GameObject("FiatCvvPopup").AddComponent<FiatCvvPopup>(), "SubText", "CVVInput", "OkayButton", "ExitButton", "MainPanel");

            // Settings: the billing tab (SettingsBilling sits on the profile tab's object) and the art-testing tab.
            side.BillingGameObject = new GameObject("BillingTab", typeof(RectTransform));
            side.BillingGameObject.transform.SetParent(canvas, false);
            side.ArtTestingGameObject = new GameObject("ArtTestingTab", typeof(RectTransform));
            side.settingsArtTesting = side.ArtTestingGameObject.AddComponent<ArtTestingSettings>();
            var billing = side.settingsBilling = profile.GetComponent<SettingsBilling>();
            var row = Parts(new GameObject("CreditCardItem", typeof(RectTransform)).AddComponent<CreditCardItem>(),
                "SpriteDisplay", "NumberText", "Selected", "DeleteBtn", "SelectedBtn");
            row.transform.SetParent(prefabs, false);
            row.CreditCardItemSprites = Enum.GetValues(typeof(CreditCardType)).Cast<CreditCardType>()
                .Select(t => new CreditCardItemSprite { type = t, sprite = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero) }).ToList();
            billing.CreditCardItemPrefab = row;
            billing.CreditCardListParent = side.BillingGameObject.transform;
            billing.removeCreditCardPopup = Fill(new GameObject("RemoveCreditCardPopup").AddComponent<RemoveCreditCardPopup>(),
                "Confirm", "Cancel", "TextElement", "MainPanel");
            Fill(billing, "AddCardButton");
            billing.addCreditCard = form;
            // Panels the scene holds hidden (their classes show them, and hide only some at Start).
            foreach (var hidden in new[] { buy.confirmCoinPopup.MainPanel, buy.BuyNowUIBlock, buy.ProcessingObject, packs.SettingUpObject, packs.Loading,
                                           packs.loginPopup.MainPanel, cards.ProcessingGameObject, cards.LoadingGameObject, form.ProcessingPanel })
                hidden.SetActive(false);
            settings.heightTextUpdate = UnityEngine.Object.FindObjectOfType<HeightTextUpdate>();
            settings.editAvatarView.PostProcessing = GameObject.Find("Main Camera").AddComponent<UnityEngine.Rendering.PostProcessing.PostProcessLayer>();

            // The language picker and the texts it relabels (the other lists of the component are empty here).
            var texts = new GameObject("LanguageTexts").AddComponent<AppLocalizationTextRef>();
            foreach (var f in typeof(AppLocalizationTextRef).GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => f.FieldType == typeof(Text[])))
                f.SetValue(texts, new Text[0]);
            foreach (var name in new[] { "Save", "Logout", "Buy", "Okay", "LanguageSelect" })
            {
                var label = new GameObject("Label." + name, typeof(RectTransform)).AddComponent<Text>();
                label.transform.SetParent(canvas, false);
                typeof(AppLocalizationTextRef).GetField(name).SetValue(texts, new[] { label });
            }
            Fill(texts, "LanguageSelectionDropdown");
        }

        /// <summary>A data file of the app as the TextAsset a scene's reference to it holds.</summary>
        static TextAsset AppData(string name) =>
            new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "app-data", name + ".json"))) { name = name };

        /// <summary>Like Fill, with the made objects as children of c (a prefab keeps its parts when copied).</summary>
        T Parts<T>(T c, params string[] fields) where T : Component
        {
            Fill(c, fields);
            foreach (var name in fields)
            {
                var value = c.GetType().GetField(name).GetValue(c);
                var go = value as GameObject ?? ((Component)value).gameObject;
                go.transform.SetParent(c.transform, false);
            }
            return c;
        }
    }
}
