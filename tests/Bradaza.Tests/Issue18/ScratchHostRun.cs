using System.Linq;
using System.Runtime.InteropServices;
using BradazaImplementationFramework;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;
using static Bradaza.Tests.Issue18.StoreApp;

namespace Bradaza.Tests.Issue18
{
    [Collection("Unity engine")]
    public class ScratchHostRun
    {
        [DllImport("Bradaza")] static extern long bradaza_stub_grant_currency(long amount);
        readonly ITestOutputHelper output;
        public ScratchHostRun(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void PurchaseAndLanguage()
        {
            using var app = new StoreApp();
            int n0 = app.Log.Count;
            var buy = Find<BuyItem>(); var status = buy.statusPopup; var confirm = buy.confirmCoinPopup;
            var panel = Find<CollapsibleUI.SelectionPanelManager>();
            panel.SetSelectionFromGuid(PlaceholderContent.Clothing, true);
            output.WriteLine("SEEN price: " + buy.priceText.text + " balance: " + FiatCartStateControl.Instance.CoinBalance.text);
            Click(buy.BuyNowButton);
            app.RunUntil(() => status.MainPanel.activeSelf || confirm.MainPanel.activeSelf, 1000);
            output.WriteLine("SEEN no coins: status=" + status.MainPanel.activeSelf + " '" + status.SubText.text + "' confirm=" + confirm.MainPanel.activeSelf);
            Click(status.OkayButton);
            output.WriteLine("SEEN after OK: store state " + FiatCartStateControl.Instance.CurrentFiatCartState);
            FiatCartStateControl.Instance.CurrentFiatCartState = FiatCartState.Closed;
            output.WriteLine("SEEN grant -> " + bradaza_stub_grant_currency(250));
            Click(buy.BuyNowButton);
            app.RunUntil(() => confirm.MainPanel.activeSelf || status.MainPanel.activeSelf, 1000);
            output.WriteLine("SEEN confirm: '" + confirm.ConfirmText.text + "' / '" + confirm.ConfirmButtonText.text + "'");
            Click(confirm.OkayButton);
            app.RunUntil(() => status.MainPanel.activeSelf, 1000);
            app.Frames(20);
            output.WriteLine("SEEN result: '" + status.SubText.text + "' owned=" + BradazaAssetCart.Instance.DoIOwn(PlaceholderContent.Clothing) + " balance=" + FiatCartStateControl.Instance.CoinBalance.text);
            Click(status.OkayButton);

            var texts = Find<AppLocalizationTextRef>();
            var dd = texts.LanguageSelectionDropdown;
            output.WriteLine("SEEN languages: " + string.Join(", ", dd.options.Select(o => o.text)) + " current=" + dd.value + " labels: " + string.Join(" | ", texts.Save.Concat(texts.Logout).Concat(texts.Buy).Concat(texts.Okay).Select(t => t.text)));
            dd.value = dd.options.FindIndex(o => o.text == "Deutsch");
            output.WriteLine("SEEN after Deutsch: labels: " + string.Join(" | ", texts.Save.Concat(texts.Logout).Concat(texts.Buy).Concat(texts.Okay).Select(t => t.text)) + " pref=" + PlayerPrefs.GetString("LanguageKey"));
            dd.value = dd.options.FindIndex(o => o.text == "English");
            output.WriteLine("SEEN back to English: " + string.Join(" | ", texts.Save.Select(t => t.text)));
            foreach (var l in app.Log.Skip(n0).Where(l => !l.Contains("mecanimToLocal"))) output.WriteLine("LOG " + l);
        }
    }
}
