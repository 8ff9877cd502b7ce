/*
 * Starts checkout for a cart and returns the server's totals, the cart contents and the allowed
 * checkout types. Execute checks the parameters, queues a CheckOutInitInterop on the
 * InterOpQueueManager, and finishes the job from the queued operation's callback. On a completed
 * reply the callback calls SetResult, which parses a NetCheckOutInitResponse into a
 * CheckOutInitResult. Unlike the other request jobs, an exception during parsing is caught here
 * and turns the job into a failure, with the exception text as the error. Amounts come back both
 * as display strings and as raw uint values.
 */
using System;
using System.Collections.Generic;
using Bradaza.Core;
using Bradaza.Utils;
using Bradaza.Net;
using Bradaza.Net.Messages;
using Bradaza.Utils;
using Bradaza.Core;
using Bradaza.Net;
using Bradaza.Net.Messages;

namespace Bradaza.Net
{
    public class CheckOutInitJob : ApiJobWithResult<CheckOutInitJob.CheckOutInitResult, string>
    {
        string message;
        CheckOutInitResult result;
        CheckOutInitParameter checkOut;

        internal CheckOutInitJob(CheckOutInitParameter checkout)
        {
            name = string.Format("Bradaza.Net.CheckOutInitJob");
            checkOut = checkout;
            function = Execute;
        }

        public override CheckOutInitResult GetResult()
        {
            return result;
        }

        public override string GetError()
        {
            return message;
        }

        private bool? Execute(Job job)
        {
            // A parameter check failure ends the job at once, and nothing is sent.
            if (!checkOut.Valid())
            {
                UnityEngine.Debug.LogError("Invalid CheckOutInitJob checkout");
                CompleteWithFailure();
                return null;
            }

            var checkOutInitInterop = new CheckOutInitInterop(checkOut);
            checkOutInitInterop.CallBack = (_args) =>
            {
                message = _args.ErrorMessage;
                if (_args.Status == OperationStatus.Completed)
                {
                    // parsed stays true when the reply has no bytes, so that case succeeds with a
                    // null result. If SetResult throws, the partly built result is discarded and
                    // the exception message replaces ErrorMessage.
                    bool parsed = true;
                    if (_args.Result != null)
                    {
                        try
                        {
                            SetResult(_args.Result);
                        }
                        catch (Exception e)
                        {
                            parsed = false;
                            result = null;
                            message = e.Message;
                        }
                    }
                    if (parsed)
                        CompleteWithSuccess();
                    else
                        CompleteWithFailure();
                }
                else
                    CompleteWithFailure();
            };

            SingletonSimple<InterOpQueueManager>.Instance.RequestTask(checkOutInitInterop, job.id);
            return null;
        }

        /// <summary>
        /// Builds the top-level object first with empty lists, then fills cart products, cart
        /// currencies and checkout types in reply order. The loops depend on those lists already
        /// existing. resObj.Cart and resObj.CheckoutData are read directly, so if either is null
        /// the access throws and the callback reports failure. CheckOutStatus is cast by number
        /// onto StatusType: 0 maps to Success and 1 to Not_Enough_Currency. The cast does not check
        /// the range, so any other number gives an unnamed enum value.
        /// </summary>
        void SetResult(byte[] data)
        {
            var resObj = NetCheckOutInitResponse.Parser.ParseFrom(data);

            result = new CheckOutInitResult
            {
                checkOutStatus = (CheckOutInitResult.StatusType)resObj.CheckOutStatus,
                cart = new CartResult
                {
                    customerID = resObj.Cart.CustomerID,
                    qualifier = resObj.Cart.Qualifier,
                    cartConfigID = resObj.Cart.CartConfigID,
                    subtotal = resObj.Cart.DisplaySubTotal,
                    subtotalAmount = resObj.Cart.Subtotal,
                    calcedTotal = resObj.Cart.DisplayCalcedTotal,
                    calcedTotalAmount = resObj.Cart.CalcedTotal,
                    createdTime = resObj.Cart.CreatedTime,
                    lastModifiedTime = resObj.Cart.LastModifiedTime,
                    salesVersion = resObj.Cart.SalesVersion,
                    products = new List<CartProduct>(),
                    currency = resObj.Cart.Currency,
                    validCurrencies = new List<CartCurrency>(),
                    isEmpty = resObj.Cart.IsEmpty
                },
                checkOutData = new CheckOutInitJob.CheckOutData
                {
                    addressID = resObj.CheckoutData.AddressID,
                    checkOutTypes = new List<CheckOutInitJob.CheckOutData.CheckOutType>(),
                    currency = resObj.CheckoutData.Currency,
                    currencyBalance = resObj.CheckoutData.DisplayCurrencyBalance,
                    currencyBalanceAmount = resObj.CheckoutData.CurrencyBalance,
                    usedBalance = resObj.CheckoutData.DisplayUsedBalance,
                    usedBalanceAmount = resObj.CheckoutData.UsedBalance,
                    canUseBalance = resObj.CheckoutData.CanUseBalance,
                    subTotal = resObj.CheckoutData.DisplaySubTotal,
                    subTotalAmount = resObj.CheckoutData.SubTotal,
                    discountedTotal = resObj.CheckoutData.DisplayDiscountedTotal,
                    discountedTotalAmount = resObj.CheckoutData.DiscountedTotal,
                    tax = resObj.CheckoutData.DisplayTax,
                    taxAmount = resObj.CheckoutData.Tax,
                    grandTotalWithTax = resObj.CheckoutData.DisplayGrandTotalWithTax,
                    grandTotalWithTaxAmount = resObj.CheckoutData.GrandTotalWithTax,
                    hash = resObj.CheckoutData.Hash
                }
            };

            foreach (var p in resObj.Cart.Products)
            {
                CartProduct productObj = new CartProduct
                {
                    productID = p.ProductID,
                    name = p.Name,
                    sku = p.Sku,
                    productOptions = p.ProductOptions,
                    type = p.Type,
                    imageURL = p.ImageURL,
                    basePrice = p.DisplayBasePrice,
                    basePriceAmount = p.BasePrice,
                    price = p.DisplayPrice,
                    priceAmount = p.Price,
                    qty = p.Qty,
                    createdTime = p.CreatedTime
                };

                result.cart.products.Add(productObj);
            }

            foreach (var c in resObj.Cart.ValidCurrencies)
            {
                CartCurrency currencyObj = new CartCurrency
                {
                    currency = c.Currency,
                    name = c.Name,
                    symbol = c.Symbol,
                    decimalPoints = c.DecimalPoints,
                    isVirtual = c.IsVirtual
                };

                result.cart.validCurrencies.Add(currencyObj);
            }

            foreach (var c in resObj.CheckoutData.CheckoutTypes)
            {
                CheckOutInitJob.CheckOutData.CheckOutType typeObj = new CheckOutInitJob.CheckOutData.CheckOutType
                {
                    type = c.Type,
                    taxable = c.Taxable,
                    cvvRequired = c.CVVRequired,
                };

                result.checkOutData.checkOutTypes.Add(typeObj);
            }
        }

        class CheckOutInitInterop : NetRequestInterOpEventArgs
        {
            public CheckOutInitInterop(CheckOutInitParameter checkout)
            {
                NetType = Core.Net.Type.CheckOutInit;
                
                // BillingAddressID and BalanceUsed are sent exactly as given. Valid does not
                // reject zero for either of them.
                NetCheckOutInitRequest reqObject = new NetCheckOutInitRequest
                {
                    CartConfigId = checkout.cartConfigId,
                    CartQualifier = checkout.cartQualifier,
                    BillingAddressID = checkout.billingAddressId,
                    BalanceUsed = checkout.balanceUsed
                };

                Message = reqObject;
            }
        }

        #region Data Structure

        public class CheckOutInitParameter : CartParameter
        {
            public ulong billingAddressId;
            public uint balanceUsed;

            /// <summary>
            /// Only the cart config id is required to be above zero.
            /// </summary>
            public override bool Valid()
            {
                if (cartConfigId <= 0)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Each monetary figure is held twice: as a string for display and as a uint amount.
        /// SetResult fills them from the matching Display* field and raw field of the reply.
        /// </summary>
        public class CheckOutData
        {
            public ulong addressID;
            public List<CheckOutType> checkOutTypes;
            public string currency;
            public string currencyBalance;
            public uint currencyBalanceAmount;
            public string usedBalance;
            public uint usedBalanceAmount;
            public bool canUseBalance;
            public string subTotal;
            public uint subTotalAmount;
            public string discountedTotal;
            public uint discountedTotalAmount;
            public string tax;
            public uint taxAmount;
            public string grandTotalWithTax;
            public uint grandTotalWithTaxAmount;
            public string hash;

            public class CheckOutType
            {
                public string type;
                public bool taxable;
                public bool cvvRequired;
            }
        }

        /// <summary>
        /// checkOutStatus says whether checkout can proceed; cart and checkOutData are filled
        /// together by SetResult from one reply.
        /// </summary>
        public class CheckOutInitResult
        {
            public StatusType checkOutStatus;
            public CartResult cart;
            public CheckOutInitJob.CheckOutData checkOutData;

            /// <summary>
            /// Member order matters, because the reply's numeric status is cast onto this enum by
            /// position.
            /// </summary>
            public enum StatusType
            {
                Success,
                Not_Enough_Currency
            }
        }

        #endregion
    }
}
