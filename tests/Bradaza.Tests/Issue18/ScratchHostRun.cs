using System.Linq;
using BradazaImplementationFramework;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using static Bradaza.Tests.Issue18.StoreApp;

namespace Bradaza.Tests.Issue18
{
    [Collection("Unity engine")]
    public class ScratchHostRun
    {
        readonly ITestOutputHelper output;
        public ScratchHostRun(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void CoinStore()
        {
            using var app = new StoreApp();
            var packs = Find<FiatCartItemList>(); var form = Find<FiatAddCreditCard>(); var cards = Find<FiatViewCreditCardList>();
            var store = FiatCartStateControl.Instance;
            store.OnFiatCartStateChanged += (a, b) => output.WriteLine("fiat state " + a + " -> " + b + " frame " + Time.frameCount);
            int n0 = app.Log.Count;
            Click(store.AddCoinsButton);
            var offers = packs.CoinOffersParent.GetComponentsInChildren<FiatCartItem>(true);
            output.WriteLine("offers " + string.Join(",", offers.Select(o => o.CoinText.text)));
            Click(offers[0].SelectedButton);
            app.RunUntil(() => store.CurrentFiatCartState == FiatCartState.NewCreditCard, 500);
            form.FirstNameInput.text = "Test"; form.LastNameInput.text = "User"; form.MMInput.text = "11"; form.YYInput.text = "37";
            form.CVVInput.text = "456"; form.CityInput.text = "Town"; form.PostalCodeInput.text = "12345"; form.AddressInput.text = "1 Street";
            form.CountryDropdown.value = 1; form.StateDropdown.value = 1;
            form.CardInput.text = "4111 1111 1111 1111";
            form.CardInput.onEndEdit.Invoke(form.CardInput.text);
            Click(form.ConfirmAndPayButton);
            app.RunUntil(() => form.creditCardStatus.MainPanel.activeSelf, 500);
            output.WriteLine("status: " + form.creditCardStatus.SubText.text);
            Click(form.creditCardStatus.OkayButton);
            bool shown = app.RunUntil(() => cards.MainPanel.activeSelf, 500);
            output.WriteLine("shown " + shown + " state " + store.CurrentFiatCartState + " loading " + cards.LoadingGameObject.activeSelf + " options " + cards.CCListInput.options.Count + " total " + cards.TotalText.text);
            Find<BuyItem>();
            foreach (var l in app.Log.Skip(n0)) output.WriteLine(l);
        }
    }
}
