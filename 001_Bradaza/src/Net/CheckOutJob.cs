/*
 * Sends a checkout request built from cart and payment inputs, and separately looks up a checkout
 * by its id string. Both jobs follow one pattern. The constructor stores the input and hands
 * Execute to the base job. Execute fails the job on bad input, or else queues a typed request with
 * a callback under the job's id. The callback stores the error text, decodes a non-null payload
 * into the result object and then signals success or failure. CheckOutParameter extends
 * CartParameter with payment fields.
 */
using System;
using System.Collections.Generic;
using Bradaza.Utils;
using Bradaza.Core;
using UnityEngine;

namespace Bradaza.Net
{
    #region CheckOut
    /// <summary>
    /// Runs one checkout for a cart and exposes the decoded CheckOutResult through GetResult.
    /// </summary>
    public class CheckOutJob : ApiJobWithResult<CheckOutJob.CheckOutResult, string>
    {
        string message = null;
        CheckOutResult result = null;

        /// <summary>
        /// Held by reference and must be non-null when Execute runs, because Valid is called on it
        /// directly.
        /// </summary>
        CheckOutParameter checkOut = null;

        internal CheckOutJob(CheckOutParameter checkout)
        {
            this.name = this.GetType().FullName;
            this.checkOut = checkout;

            function = this.Execute;
        }
        public override CheckOutResult GetResult()
        {
            return result;
        }
        public override string GetError()
        {
            return message;
        }

        Boolean? Execute(Job job)
        {
            // Only the config id, checkout type and hash are checked; the billing profile, cvv and
            // amounts pass through as set.
            if (!checkOut.Valid())
            {
                Debug.LogError("Invalid CheckOutJob checkout");
                CompleteWithFailure();
                return null;
            }
            var checkoutTask = new CheckOutInterop(checkOut)
            {
                CallBack = (_args) =>
                {
                    message = _args.ErrorMessage;
                    if (_args.Status == OperationStatus.Completed)
                    {
                        // A completed reply with a null payload still signals success, with
                        // GetResult left null.
                        if (_args.Result != null)
                            SetResult(_args.Result);
                        CompleteWithSuccess();
                    }
                    else
                        CompleteWithFailure();
                }
            };
            InterOpQueueManager.Instance.RequestTask(checkoutTask, job.id);
            return null;
        }

        void SetResult(byte[] data)
        {
            // The reply's success flag is separate from the job's outcome: the job succeeds
            // whenever the status is Completed, so callers must also check result.success.
            var responseRsp = Net.Messages.NetCheckOutResponse.Parser.ParseFrom(data);
            result = new CheckOutResult()
            {
                success = responseRsp.Success,
                id = responseRsp.Id,
                orderStatus = responseRsp.OrderStatus,
                orderStatusStr = responseRsp.OrderStatusStr,
                nextURL = responseRsp.NextURL,
                checkoutType = responseRsp.CheckoutType
            };
        }

        class CheckOutInterop : NetRequestInterOpEventArgs
        {
            public CheckOutInterop(CheckOutParameter checkout)
            {
                NetType = Core.Net.Type.CheckOut;
                // Every parameter field goes into the request, including optional ones at their
                // defaults: empty strings for billing profile and cvv, 0 for both amounts and
                // false for the email flag.
                Message = new Net.Messages.NetCheckOutRequest()
                {
                    CartConfigId = checkout.cartConfigId,
                    CartQualifier = checkout.cartQualifier,
                    CheckOutType = checkout.checkOutType,
                    BillingProfileId = checkout.billingProfileId,
                    Hash = checkout.hash,
                    GrandTotal = checkout.grandTotal,
                    BalanceUsed = checkout.balanceUsed,
                    CVV = checkout.cvv,
                    SuppressEmailReceipt = checkout.suppressEmailReceipt
                };
            }
        }
        public class CheckOutParameter : CartParameter
        {
            public string billingProfileId;
            public string checkOutType;
            public string hash;
            // optional
            public UInt32 balanceUsed;
            public string cvv;
            public UInt32 grandTotal;
            public bool suppressEmailReceipt;

            /// <summary>
            /// Billing profile and cvv start empty rather than null; checkOutType and hash have no
            /// default and must be set for Valid to pass.
            /// </summary>
            public CheckOutParameter()
            {
                billingProfileId = string.Empty;
                cvv = string.Empty;
                suppressEmailReceipt = false;
            }

            public override bool Valid()
            {
                // Rejects config id 0 and a null or empty type or hash. For example, checkOutType
                // "x" with hash "" fails.
                if (this.cartConfigId <= 0 ||
                    String.IsNullOrEmpty(this.checkOutType) ||
                    String.IsNullOrEmpty(this.hash))
                    return false;

                return true;
            }
        }
        public class CheckOutResult
        {
            public bool success;
            public string id;
            public UInt32 orderStatus;
            public string orderStatusStr;
            public string nextURL;
            public string checkoutType;

            public CheckOutResult()
            {
            }
        }
    }
    #endregion

    #region CheckOutSuccess
    /// <summary>
    /// Looks up a checkout by its id string and returns display totals and product ids.
    /// </summary>
    public class CheckOutSuccessJob : ApiJobWithResult<CheckOutSuccessJob.CheckOutSuccessResult, string>
    {
        string message = null;
        CheckOutSuccessResult result = null;

        string checkOutId;

        internal CheckOutSuccessJob(string id)
        {
            this.name = this.GetType().FullName;
            this.checkOutId = id;
            function = this.Execute;
        }
        public override CheckOutSuccessResult GetResult()
        {
            return result;
        }
        public override string GetError()
        {
            return message;
        }

        Boolean? Execute(Job job)
        {
            // A null or empty id fails the job without a request, and the logged text then shows
            // nothing after the colon.
            if (string.IsNullOrEmpty(checkOutId))
            {
                Debug.LogError(string.Format("Invalid CheckOutSuccess parameter: {0}", checkOutId));
                CompleteWithFailure();
                return null;
            }
            var checkOutSuccessTask = new CheckOutSuccessInterop(checkOutId)
            {
                CallBack = (_args) =>
                {
                    message = _args.ErrorMessage;
                    if (_args.Status == OperationStatus.Completed)
                    {
                        if (_args.Result != null)
                            SetResult(_args.Result);
                        CompleteWithSuccess();
                    }
                    else
                        CompleteWithFailure();
                }
            };
            InterOpQueueManager.Instance.RequestTask(checkOutSuccessTask, job.id);
            return null;
        }

        void SetResult(byte[] data)
        {
            // Totals are copied as display strings, and product ids are copied one by one into a
            // new list, so the result does not hold the reply's collection.
            var responseRsp = Net.Messages.NetCheckOutSuccessResponse.Parser.ParseFrom(data);
            result = new CheckOutSuccessResult()
            {
                id = responseRsp.ID,
                orderStatus = responseRsp.OrderStatus,
                productIDs = new List<UInt64>(),
                subTotal = responseRsp.DisplaySubTotal,
                tax = responseRsp.DisplayTax,
                grandTotal = responseRsp.DisplayGrandTotal
            };

            foreach (var id in responseRsp.ProductIDList)
            {
                result.productIDs.Add(id);
            }
        }

        class CheckOutSuccessInterop : NetRequestInterOpEventArgs
        {
            public CheckOutSuccessInterop(string id)
            {
                NetType = Core.Net.Type.CheckOutSuccess;
                // The id travels in a generic string request; the NetType set above identifies the
                // operation.
                Message = new Net.Messages.NetStringRequest()
                {
                    ID = id
                };
            }
        }
        public class CheckOutSuccessResult
        {
            public string id;
            public string orderStatus;
            public List<UInt64> productIDs;
            public string subTotal;
            public string tax;
            public string grandTotal;

            public CheckOutSuccessResult()
            {
            }
        }
    }
    #endregion
}
