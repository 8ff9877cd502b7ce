using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Bradaza.Net;
using Xunit;

namespace Bradaza.Tests.Core
{
    // Issue 9: the account and shop jobs of the core, run through MainQueue and the interop queue to
    // the native library's stand-in of the remote server. Each test has its own core, DB and catalogue
    // folder (CoreFixture); the catalogue holds one asset product priced in coins.
    [Collection("Unity engine")]
    public class ServerJobTests : System.IDisposable
    {
        // Test-only entry point of the native stand-in: the folder the server's catalogue is read from.
        [DllImport("Bradaza")]
        static extern int bradaza_stub_set_catalog_dir(string path);

        const ulong AssetCart = 1;
        const ulong HatProduct = 1001;   // the first "product" line of catalog.txt
        const uint HatPrice = 500;

        readonly CoreFixture core;

        public ServerJobTests()
        {
            core = new CoreFixture();
            Directory.CreateDirectory(core.CatalogFolder);
            File.WriteAllText(Path.Combine(core.CatalogFolder, "catalog.txt"),
                "product 0b7a3c1e-0000-4000-8000-00000000a001 " + HatPrice + " Hat\n");
            bradaza_stub_set_catalog_dir(core.CatalogFolder);
        }

        public void Dispose()
        {
            bradaza_stub_set_catalog_dir("");
            core.Dispose();
        }

        static T Run<T>(T job) where T : Job
        {
            Assert.True(CoreFixture.RunUntilDone(job), job.name + " did not finish");
            return job;
        }

        [Fact]
        public void Login_AfterRegister_RefusesAWrongPassword_AndAcceptsTheRightOne()
        {
            var register = Run(Auth.RegisterRemote("email", "ada@example.com", "ada", "s3cret"));
            Assert.True(register.wasSuccess);
            Assert.True(register.GetResult());

            var wrong = Run(Auth.LoginWithBradazaId("ada@example.com", "not-it"));
            Assert.False(wrong.wasSuccess);
            Assert.Equal(Auth.AuthError.InvalidEmailOrPassword, wrong.GetError());
            Assert.Null(wrong.GetResult());

            var login = Run(Auth.LoginWithBradazaId("ada@example.com", "s3cret"));
            Assert.True(login.wasSuccess);
            Assert.Equal(Auth.AuthError.Success, login.GetError());
            Assert.Equal("ada", login.GetResult());
        }

        [Fact]
        public void Register_RefusesAnEmailInUse_AndForgotPassword_RefusesAnUnknownEmail()
        {
            Assert.True(Run(Auth.RegisterRemote("email", "bob@example.com", "bob", "pw1")).wasSuccess);

            var again = Run(Auth.RegisterRemote("email", "bob@example.com", "bob2", "pw2"));
            Assert.False(again.wasSuccess);
            Assert.False(again.GetResult());
            Assert.Equal(Auth.AuthError.EmailInUse, again.GetError());

            var known = Run(Auth.ForgotPasswordForBradazaId("bob@example.com"));
            Assert.True(known.wasSuccess);
            Assert.True(known.GetResult());

            var unknown = Run(Auth.ForgotPasswordForBradazaId("nobody@example.com"));
            Assert.False(unknown.wasSuccess);
            Assert.False(unknown.GetResult());
            Assert.Equal(Auth.AuthError.EmailNotRegistered, unknown.GetError());
        }

        [Fact]
        public void AddToCart_ThenCheckOutInit_ReturnsTheCart_AndNotEnoughCurrency()
        {
            var add = Run(Shop.AddToCart(new AddToCartJob.AddCartParameter { cartConfigId = AssetCart, productId = HatProduct, productQty = 1 }));
            Assert.True(add.wasSuccess, add.GetError());
            var line = Assert.Single(add.GetResult().products);
            Assert.Equal(HatProduct, line.productID);
            Assert.Equal(1u, line.qty);
            Assert.False(add.GetResult().isEmpty);

            var init = Run(Shop.CheckOutInit(new CheckOutInitJob.CheckOutInitParameter { cartConfigId = AssetCart }));
            Assert.True(init.wasSuccess, init.GetError());
            var result = init.GetResult();
            Assert.Equal(CheckOutInitJob.CheckOutInitResult.StatusType.Not_Enough_Currency, result.checkOutStatus);
            Assert.Equal(AssetCart, result.cart.cartConfigID);
            Assert.Equal(HatProduct, Assert.Single(result.cart.products).productID);
            Assert.Equal(HatPrice, result.cart.calcedTotalAmount);
            Assert.Equal(0u, result.checkOutData.currencyBalanceAmount);
            Assert.False(string.IsNullOrEmpty(result.checkOutData.hash));
        }

        [Fact]
        public void CartRefusals_UnsoldProduct_AndCheckOutOfAnEmptyCart()
        {
            var unsold = Run(Shop.AddToCart(new AddToCartJob.AddCartParameter { cartConfigId = AssetCart, productId = 999999, productQty = 1 }));
            Assert.False(unsold.wasSuccess);
            Assert.False(string.IsNullOrEmpty(unsold.GetError()));
            Assert.Null(unsold.GetResult());

            var empty = Run(Shop.CheckOutInit(new CheckOutInitJob.CheckOutInitParameter { cartConfigId = AssetCart }));
            Assert.False(empty.wasSuccess);
            Assert.False(string.IsNullOrEmpty(empty.GetError()));
            Assert.Null(empty.GetResult());
        }

        static AddBillingJob.AddBilling Card(string number) => new AddBillingJob.AddBilling
        {
            cardNum = number, cardExpMonth = 12, cardExpYear = (uint)System.DateTime.UtcNow.Year + 3, cardCCV = 123,
            firstName = "Ada", lastName = "Lovelace", address = "1 Main St", city = "London", state = "LDN", zip = "N1", country = "GB",
        };

        [Fact]
        public void AddBilling_AcceptsAValidCard_AndRefusesABadCardNumber()
        {
            var good = Run(Shop.AddBilling(Card("4111 1111 1111 1111")));
            Assert.True(good.wasSuccess, good.GetError());
            Assert.False(string.IsNullOrEmpty(good.GetResult().billingProfileID));

            var bad = Run(Shop.AddBilling(Card("4111 1111 1111 1112")));
            Assert.False(bad.wasSuccess);
            Assert.Null(bad.GetResult());
            Assert.Contains("card number", bad.GetError());

            var list = Run(Shop.GetBillingList());
            Assert.True(list.wasSuccess, list.GetError());
            Assert.Single(list.GetResult());
        }
    }
}
