/*
 * Records the outcome of an interop request for a listener. A subclass's CallBack receives the
 * returned event args, keeps them in propertyToFetch when it accepts them, and sets
 * IsPropertyAvailable and WasSuccessful on every path. It then calls FireOnCompleteIfReady, so a
 * set OnComplete hears the success flag once per callback. The primitive fetch also treats an
 * empty primitive list as failure. The closet and outfit fetches keep any non-null result and
 * succeed unless its status is Error.
 */
using Bradaza.Core;
using UnityEngine;
using GoogleProtobuf = Google.Protobuf;

namespace Bradaza.Legacy
{
    /// <summary>
    /// T1 is the type kept in propertyToFetch and T2 is the type CallBack receives; every subclass
    /// here uses the same event-args type for both.
    /// </summary>
    internal class FetchProperties<T1, T2>
    {
        public T1 propertyToFetch;
        /// <summary>
        /// True once a response has arrived, whether or not it succeeded, so WasSuccessful must be
        /// read alongside it.
        /// </summary>
        public bool IsPropertyAvailable = false;
        public bool WasSuccessful = false;
        /// <summary>
        /// If this is assigned only after the response has arrived, calling FireOnCompleteIfReady
        /// still delivers the recorded result.
        /// </summary>
        public OnFetchPropertiesComplete OnComplete;

        public delegate void OnFetchPropertiesComplete(bool success);

        public virtual void CallBack(T2 returnArgs)
        {
            // The base version ignores returnArgs and always reports true, whatever WasSuccessful
            // holds.
            IsPropertyAvailable = true;
            Debug.Log("FetchProperties completed");
            // Callback to delegate
            if (OnComplete != null)
            {
                OnComplete(true);
            }
        }

        // Call this method after CallBack to check if OnComplete should be called
        public void FireOnCompleteIfReady()
        {
            // Does nothing until a response is recorded or while no listener is set; each call
            // after that invokes the listener again.
            if (IsPropertyAvailable && OnComplete != null)
            {
                OnComplete(WasSuccessful);
            }
        }
    }
    internal class FetchPrimitiveData : FetchProperties<PrimitiveRequestInterOpEventArgs, PrimitiveRequestInterOpEventArgs>
    {
        public override void CallBack(PrimitiveRequestInterOpEventArgs returnArgs)
        {
            // A null or Error result leaves propertyToFetch untouched, which is null on a fresh
            // instance.
            if (returnArgs != null && returnArgs.Status != OperationStatus.Error)
            {
                // A non-error result with no primitives counts as a finished failure, so the
                // listener is still told.
                if (returnArgs != null && returnArgs.ReturnedPrimitives != null && returnArgs.ReturnedPrimitives.Count > 0)
                {
                    propertyToFetch = returnArgs;
                    IsPropertyAvailable = true;
                    WasSuccessful = true;
                }
                else
                {
                    IsPropertyAvailable = true;
                    WasSuccessful = false;
                }
            }
            else
            {
                IsPropertyAvailable = true;
                WasSuccessful = false;
            }

            FireOnCompleteIfReady();
        }
    }
    internal class FetchNetClosetUpdatedData : FetchProperties<Shop.NetClosetUpdatedRequestInterOpEventArgs, Shop.NetClosetUpdatedRequestInterOpEventArgs>
    {
        public override void CallBack(Shop.NetClosetUpdatedRequestInterOpEventArgs returnArgs)
        {
            // A non-null result is kept (a failed one with its empty list), and it counts as success
            // only without an Error status.
            if (returnArgs != null)
            {
                propertyToFetch = returnArgs;
                IsPropertyAvailable = true;
                WasSuccessful = returnArgs.Status != OperationStatus.Error;
            }
            else
            {
                IsPropertyAvailable = true;
                WasSuccessful = false;
            }

            FireOnCompleteIfReady();
        }
    }

    internal class FetchNetOutFitCreateData : FetchProperties<NetOutfitCreateRequestInterOpEventArgs, NetOutfitCreateRequestInterOpEventArgs>
    {
        public override void CallBack(NetOutfitCreateRequestInterOpEventArgs returnArgs)
        {
            if (returnArgs != null)
            {
                // An Error result is still stored, so a listener told false can inspect the
                // returned args.
                propertyToFetch = returnArgs;
                IsPropertyAvailable = true;
                WasSuccessful = returnArgs.Status != OperationStatus.Error;
            }
            else
            {
                IsPropertyAvailable = true;
                WasSuccessful = false;
            }

            FireOnCompleteIfReady();
        }
    }

    internal class FetchNetOutfitUpdateData : FetchProperties<NetOutfitUpdateRequestInterOpEventArgs, NetOutfitUpdateRequestInterOpEventArgs>
    {
        public override void CallBack(NetOutfitUpdateRequestInterOpEventArgs returnArgs)
        {
            if (returnArgs != null)
            {
                propertyToFetch = returnArgs;
                IsPropertyAvailable = true;
                WasSuccessful = returnArgs.Status != OperationStatus.Error;
            }
            else
            {
                IsPropertyAvailable = true;
                WasSuccessful = false;
            }

            FireOnCompleteIfReady();
        }
    }

    /// <summary>
    /// Uses the same rule as the create and update fetches, applied to delete results.
    /// </summary>
    internal class FetchNetOutfitDeleteData : FetchProperties<NetOutfitDeleteRequestInterOpEventArgs, NetOutfitDeleteRequestInterOpEventArgs>
    {
        public override void CallBack(NetOutfitDeleteRequestInterOpEventArgs returnArgs)
        {
            if (returnArgs != null)
            {
                propertyToFetch = returnArgs;
                IsPropertyAvailable = true;
                WasSuccessful = returnArgs.Status != OperationStatus.Error;
            }
            else
            {
                // With a null result the listener gets false and propertyToFetch keeps its earlier
                // value.
                IsPropertyAvailable = true;
                WasSuccessful = false;
            }

            FireOnCompleteIfReady();
        }
    }
}
