using System.Collections.Generic;
using System.Linq;
using BradazaImplementationFramework;
using UnityEngine;
using Xunit;
using static Bradaza.Tests.Purchases.StoreApp;

namespace Bradaza.Tests.Purchases
{
    // From the started app (signed in through the VRChat menu): a card added through the settings'
    // billing tab and the store's card form, then removed, and the settings panel's profile and
    // settings tabs. (The coin purchases and the card list's check-out run in ShopHostTests.)
    [Collection("Unity engine")]
    public class CardAndSettingsTests : IClassFixture<StoreApp>
    {
        readonly StoreApp app;

        public CardAndSettingsTests(StoreApp app) { this.app = app; }

        int CardsOnServer()
        {
            List<CreditCardProfile> cards = null;
            BradazaFiatCart.Instance.GetBillingProfiles(list => cards = list);
            Assert.True(app.RunUntil(() => cards != null, 500));
            return cards.Count;
        }

        // Settings -> Billing -> Add Card opens the card form. Its own checks refuse an empty card
        // number (Pay stays off) and a non-numeric CVV (refused before the server is asked); a good
        // card is added on the server and listed in the tab; its delete button and the popup's
        // confirm remove it again.
        [Fact]
        public void AddCard_FromTheBillingTab_RefusesWhatTheFormRejects_ListsTheAddedCard_AndRemovesIt()
        {
            var side = Find<SettingsSide>();
            var billing = side.settingsBilling;
            var form = billing.addCreditCard;
            var status = form.creditCardStatus;
            CreditCardItem[] Rows() => side.BillingGameObject.GetComponentsInChildren<CreditCardItem>(true);
            Click(side.SettingsButton);
            Click(side.Billing);
            int before = CardsOnServer();
            Assert.True(app.RunUntil(() => Rows().Length == before, 200));
            try
            {
                Click(billing.AddCardButton);
                Assert.Equal(FiatCartState.NewCreditCard, FiatCartStateControl.Instance.CurrentFiatCartState);
                Assert.True(form.MainPanel.activeSelf);
                form.FirstNameInput.text = "Test"; form.LastNameInput.text = "User"; form.MMInput.text = "09"; form.YYInput.text = "36";
                form.CVVInput.text = "123"; form.CityInput.text = "Town"; form.PostalCodeInput.text = "90210"; form.AddressInput.text = "1 Street";
                form.CountryDropdown.value = 1;
                form.StateDropdown.value = 1;
                form.CardInput.onEndEdit.Invoke(form.CardInput.text);
                Assert.False(form.ConfirmAndPayButton.interactable);
                Click(form.ConfirmAndPayButton);
                app.Frames(5);
                Assert.False(status.MainPanel.activeSelf);
                Assert.Equal(before, CardsOnServer());

                form.CardInput.text = "5555 5555 5555 4444";
                form.CVVInput.text = "12a";
                form.CVVInput.onEndEdit.Invoke(form.CVVInput.text);
                Assert.True(form.ConfirmAndPayButton.interactable);
                Click(form.ConfirmAndPayButton);
                Assert.True(app.RunUntil(() => status.MainPanel.activeSelf, 200));
                Assert.Contains("error adding", status.SubText.text);
                Click(status.OkayButton);
                Assert.Equal(before, CardsOnServer());
                Assert.Equal(FiatCartState.NewCreditCard, FiatCartStateControl.Instance.CurrentFiatCartState);

                form.CVVInput.text = "123";
                Click(form.ConfirmAndPayButton);
                Assert.True(app.RunUntil(() => status.MainPanel.activeSelf, 500));
                Assert.Contains("successfully added", status.SubText.text);
                Click(status.OkayButton);
                Assert.Equal(FiatCartState.Closed, FiatCartStateControl.Instance.CurrentFiatCartState);
                Assert.Equal(before + 1, CardsOnServer());
                Assert.True(app.RunUntil(() => Rows().Length == before + 1, 500), "added card not listed");
                app.Frames(2);
                Assert.Contains(Rows(), r => r.NumberText.text == "ending in 4444");

                var popup = billing.removeCreditCardPopup;
                Click(Rows().First(r => r.NumberText.text == "ending in 4444").DeleteBtn);
                Assert.Contains("4444", popup.TextElement.text);
                Click(popup.Confirm);
                Assert.True(app.RunUntil(() => Rows().Length == before, 500), "removed card still listed");
                Assert.Equal(before, CardsOnServer());
            }
            finally
            {
                FiatCartStateControl.Instance.CurrentFiatCartState = FiatCartState.Closed;
                Click(side.ExitButton);
            }
        }

        // The panel opens on the signed-in profile; the settings tab's units switch the
        // height text and are saved, whichever toggle the user turns (turning one off turns the
        // other on); the quality slider switches the camera's post-processing; links are logged.
        [Fact]
        public void Settings_ProfileUnitsQualityAndLinks()
        {
            var side = Find<SettingsSide>();
            Click(side.SettingsButton);
            try
            {
                Assert.True(side.IsShowing);
                Assert.True(side.ProfileGameObject.activeSelf);
                Assert.StartsWith("User: store-", side.settingsProfile.username.text);
                Assert.Equal("LOGOUT", side.settingsProfile.Logout.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
                Assert.StartsWith("Currently In Use: 0/", side.settingsProfile.currentlyInUseText.text);

                Click(side.Settings);
                Assert.True(side.SettingsGameObject.activeSelf);
                Assert.False(side.ProfileGameObject.activeSelf);
                var settings = side.settingsSettings;
                var height = settings.heightTextUpdate;
                void Shows(bool metric, int saved)
                {
                    Assert.Equal(metric, height.MetricText.gameObject.activeSelf);
                    Assert.Equal(!metric, height.ImperialText.gameObject.activeSelf);
                    Assert.Equal(metric, settings.Metric.isOn);
                    Assert.Equal(!metric, settings.Imperial.isOn);
                    Assert.Equal(saved, PlayerPrefs.GetInt("IMPERIAL_METRIC"));
                }
                settings.Metric.isOn = true;
                Shows(true, 1);
                settings.Imperial.isOn = true;
                Shows(false, 0);
                settings.Imperial.isOn = false;
                Shows(true, 1);
                settings.Metric.isOn = false;
                Shows(false, 0);

                var layer = settings.editAvatarView.PostProcessing;
                settings.QualitySlider.value = 0.2f;
                Assert.False(layer.enabled);
                settings.QualitySlider.value = 0.9f;
                Assert.True(layer.enabled);

                Click(side.Support);
                Assert.Equal("https://www.avatarmaker.example/vrchat-support", Application.LastOpenedURL);
            }
            finally
            {
                Click(side.ExitButton);
            }
            Assert.False(side.IsShowing);
            Assert.True(Find<CameraController>().isEnabled);
        }
    }
}
