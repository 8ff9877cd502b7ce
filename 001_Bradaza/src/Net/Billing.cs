/*
 * Four jobs manage stored billing cards: adding one, listing them, removing one by id and marking
 * one as default. Each follows the same pattern. The constructor stores its input and sets Execute
 * as the job function. Execute rejects bad input, wraps the request in a nested interop class
 * tagged with a Core.Net.Type, and queues it on the InterOpQueueManager singleton under the job's
 * id. The queued operation's callback copies the error message and ends the job with success or
 * failure. The add and list jobs also parse the reply bytes into their result types, while the
 * remove and default jobs report only success.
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
    public class AddBillingJob : ApiJobWithResult<AddBillingJob.AddBillingResult, string>
    {
        string message;
        AddBillingResult result;
        AddBilling billing;

        internal AddBillingJob(AddBilling billing)
        {
            name = "Bradaza.Net.AddBillingJob";
            this.billing = billing;
            function = Execute;
        }

        public override AddBillingResult GetResult()
        {
            return result;
        }

        public override string GetError()
        {
            return message;
        }

        /// <summary>
        /// Fails at once, before any request is queued, when a required card or address field is
        /// missing. Otherwise it returns null, and the job finishes later from the callback.
        /// </summary>
        private bool? Execute(Job job)
        {
            if (!billing.Valid())
            {
                UnityEngine.Debug.LogError("Invalid Billing Property");
                CompleteWithFailure();
                return null;
            }

            var addBillingInterop = new AddBillingInterop(billing);
            // A completed status with no reply bytes still counts as success and leaves GetResult
            // null; any other status fails the job. ErrorMessage is stored in both cases.
            addBillingInterop.CallBack = (_args) =>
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
            };

            SingletonSimple<InterOpQueueManager>.Instance.RequestTask(addBillingInterop, job.id);
            return null;
        }

        /// <summary>
        /// Keeps only the two ids from the reply: the billing profile id as a string and the
        /// address id as a number.
        /// </summary>
        void SetResult(byte[] data)
        {
            var resObj = NetAddBillingResponse.Parser.ParseFrom(data);

            result = new AddBillingResult
            {
                billingProfileID = resObj.BillingProfileID,
                billingAddressID = resObj.BillingAddressID
            };
        }

        class AddBillingInterop : NetRequestInterOpEventArgs
        {
            public AddBillingInterop(AddBilling billing)
            {
                NetType = Core.Net.Type.AddBilling;
                
                // Copies the AddBilling fields one to one into the request. phoneNumber is sent as
                // an empty string unless the caller set it, because the constructor defaults it.
                NetAddBillingRequest reqObject = new NetAddBillingRequest
                {
                    CardNum = billing.cardNum,
                    CardExpMonth = billing.cardExpMonth,
                    CardExpYear = billing.cardExpYear,
                    CardCCV = billing.cardCCV,

                    FirstName = billing.firstName,
                    LastName = billing.lastName,
                    Address = billing.address,
                    City = billing.city,
                    State = billing.state,
                    Zip = billing.zip,
                    Country = billing.country,
                    PhoneNumber = billing.phoneNumber,

                    IsDefault = billing.isDefault,
                };

                Message = reqObject;
            }
        }

        #region Data Structure

        public class AddBilling
        {
            public string cardNum;
            public uint cardExpMonth;
            public uint cardExpYear;
            public uint cardCCV;
            public string firstName;
            public string lastName;
            public string address;
            public string city;
            public string state;
            public string zip;
            public string country;
            public string phoneNumber;
            public bool isDefault;

            /// <summary>
            /// phoneNumber is the only optional string, so it starts as an empty string rather than
            /// null. Every other string starts null and must be set for Valid to pass.
            /// </summary>
            public AddBilling()
            {
                phoneNumber = string.Empty;
            }

            public bool Valid()
            {
                // Every string except phoneNumber must be non-empty, and the three card numbers
                // must be nonzero; because they are uint, the <= 0 tests catch only zero.
                // isDefault is not checked.
                if (string.IsNullOrEmpty(cardNum) || cardExpMonth <= 0 || cardExpYear <= 0 || cardCCV <= 0 ||
                    string.IsNullOrEmpty(firstName) || string.IsNullOrEmpty(lastName) || string.IsNullOrEmpty(address) || string.IsNullOrEmpty(city) || string.IsNullOrEmpty(state) || string.IsNullOrEmpty(zip) || string.IsNullOrEmpty(country))
                    return false;
                return true;
            }
        }

        public class AddBillingResult
        {
            public string billingProfileID;
            public ulong billingAddressID;
        }

        #endregion
    }

    public class GetBillingListJob : ApiJobWithResult<List<GetBillingListJob.GetBillingListResult>, string>
    {
        string message;
        List<GetBillingListResult> result;

        internal GetBillingListJob()
        {
            name = "Bradaza.Net.GetBillingListJob";
            function = Execute;
        }

        public override List<GetBillingListResult> GetResult()
        {
            return result;
        }

        public override string GetError()
        {
            return message;
        }

        /// <summary>
        /// Takes no input, so there is no validation step, and the request carries only its
        /// NetType.
        /// </summary>
        private bool? Execute(Job job)
        {

            var getBillingListInterop = new GetBillingListInterop();
            getBillingListInterop.CallBack = (_args) =>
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
            };

            SingletonSimple<InterOpQueueManager>.Instance.RequestTask(getBillingListInterop, job.id);
            return null;
        }
        
        /// <summary>
        /// Replaces result with a new list holding one GetBillingListResult per card profile, in
        /// reply order. A reply with no profiles gives an empty list, while a completed call with
        /// no bytes never reaches here and leaves result null.
        /// </summary>
        void SetResult(byte[] data)
        {
            var resObj = NetGetBillingListResponse.Parser.ParseFrom(data);
            
            result = new List<GetBillingListResult>();
            foreach (var item in resObj.CardProfiles)
            {
                GetBillingListResult res = new GetBillingListResult()
                {
                    customerID = item.CustomerID,
                    id = item.ID,
                    lastFour = item.LastFour,
                    expMonth = item.ExpMonth,
                    expYear = item.ExpYear,
                    cardType = item.CardType,
                    addressID = item.AddressID,
                    isDefault = item.IsDefault
                };

                result.Add(res);
            }
        }
        
        class GetBillingListInterop : NetRequestInterOpEventArgs
        {
            public GetBillingListInterop()
            {
                NetType = Core.Net.Type.GetBillingList;
            }
        }

        #region Data Structure

        public class GetBillingListResult
        {
            public ulong customerID;
            public string id;
            public string lastFour;
            public uint expMonth;
            public uint expYear;
            public string cardType;
            public ulong addressID;
            public bool isDefault;
        }

        #endregion
    }

    public class RemoveBillingJob : ApiJobWithResult<bool, string>
    {
        string message;
        string billingId;

        internal RemoveBillingJob(string id)
        {
            // The id is embedded in the job's name, so each removal job is named after the card it
            // targets.
            name = string.Format("Bradaza.Net.RemoveBillingJob: Id = {0}", id);
            billingId = id;
            function = Execute;
        }

        /// <summary>
        /// This job returns no payload, so the result is whether it succeeded. It is false while
        /// wasSuccess is still null and false after a failure.
        /// </summary>
        public override bool GetResult()
        {
            return wasSuccess != null && wasSuccess.Value;
        }

        public override string GetError()
        {
            return message;
        }

        private bool? Execute(Job job)
        {
            // Only a null or empty id is rejected here. Any reply bytes are never read; the status
            // alone decides the outcome.
            if (string.IsNullOrEmpty(billingId))
            {
                UnityEngine.Debug.LogError("Invalid Id");
                CompleteWithFailure();
                return null;
            }

            var removeBillingInterop = new RemoveBillingInterop(billingId);
            removeBillingInterop.CallBack = (_args) =>
            {
                message = _args.ErrorMessage;
                if (_args.Status == OperationStatus.Completed)
                {
                    CompleteWithSuccess();
                }
                else
                    CompleteWithFailure();
            };

            SingletonSimple<InterOpQueueManager>.Instance.RequestTask(removeBillingInterop, job.id);
            return null;
        }

        class RemoveBillingInterop : NetRequestInterOpEventArgs
        {
            public RemoveBillingInterop(string id)
            {
                NetType = Core.Net.Type.RemoveBilling;
                
                // The id travels in a generic NetStringRequest. SetDefaultBillingInterop uses the
                // same message type, so NetType alone tells the two requests apart.
                NetStringRequest reqObject = new NetStringRequest();
                reqObject.ID = id;
                Message = reqObject;
            }
        }
    }

    public class SetDefaultBillingJob : ApiJobWithResult<bool, string>
    {
        string message;
        string billingId;

        internal SetDefaultBillingJob(string id)
        {
            name = string.Format("Bradaza.Net.SetDefaultBillingJob: Id = {0}", id);
            billingId = id;
            function = Execute;
        }

        public override bool GetResult()
        {
            // As in RemoveBillingJob, this is true only once the job has completed successfully.
            return wasSuccess != null && wasSuccess.Value;
        }

        public override string GetError()
        {
            return message;
        }

        private bool? Execute(Job job)
        {
            // Same check as the remove job: a null or empty id fails the job before anything is
            // queued.
            if (string.IsNullOrEmpty(billingId))
            {
                UnityEngine.Debug.LogError("Invalid Id");
                CompleteWithFailure();
                return null;
            }

            var setDefaultBillingInterop = new SetDefaultBillingInterop(billingId);
            setDefaultBillingInterop.CallBack = (_args) =>
            {
                message = _args.ErrorMessage;
                if (_args.Status == OperationStatus.Completed)
                {
                    CompleteWithSuccess();
                }
                else
                    CompleteWithFailure();
            };

            SingletonSimple<InterOpQueueManager>.Instance.RequestTask(setDefaultBillingInterop, job.id);
            return null;
        }

        class SetDefaultBillingInterop : NetRequestInterOpEventArgs
        {
            public SetDefaultBillingInterop(string id)
            {
                NetType = Core.Net.Type.SetDefaultBilling;
                
                NetStringRequest reqObject = new NetStringRequest();
                reqObject.ID = id;
                Message = reqObject;
            }
        }
    }
}
