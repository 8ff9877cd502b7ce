/*
 * Asks the server which assets belong to each product in a list of product IDs, and exposes the
 * answer as a map from product ID to asset strings. Execute validates the IDs, wraps them in a
 * request interop and queues it on the shared InterOpQueueManager under this job's id. The
 * interop's callback later stores the error message, decodes the response bytes through SetResult
 * and completes the job.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Bradaza.Net
{
    public class GetAssetsByProductsJob : ApiJobWithResult<Dictionary<UInt64, List<string>>, string>
    {
        String message = null;
        Dictionary<UInt64, List<string>> result = null;
        List<UInt64> ids;
        internal GetAssetsByProductsJob(List<UInt64> ids)
        {
            name = "Bradaza.Net.GetAssetsByProductsJob";
            this.ids = ids;
            this.function = Execute;
        }

        public override Dictionary<UInt64, List<string>> GetResult()
        {
            return result;
        }

        public override String GetError()
        {
            return message;
        }

        bool? Execute(Job job)
        {
            // An empty ID list fails the job at once without sending anything, so message and
            // result both stay null.
            if (ids.Count <= 0)
            {
                Debug.LogError("Invalid product ids");
                CompleteWithFailure();
                return null;
            }

            GetAssetsByProductsInterop interop = new GetAssetsByProductsInterop(this.ids);
            interop.CallBack = (_args) =>
            {
                message = _args.ErrorMessage;
                // A completed call with no payload still succeeds, so GetResult returns null in
                // that case.
                if (_args.Status == OperationStatus.Completed)
                {
                    if (_args.Result != null)
                        SetResult(_args.Result);
                    CompleteWithSuccess();
                }
                else
                    CompleteWithFailure();
            };

            Utils.SingletonSimple<Core.InterOpQueueManager>.Instance.RequestTask(interop, job.id);
            return null;
        }

        void SetResult(byte[] data)
        {
            var results = Messages.NetGetAssetsByProductsResponse.Parser.ParseFrom(data);
            this.result = new Dictionary<UInt64, List<string>>();
            // Each map entry in the response becomes one key, whose list copies that entry's
            // string values in order.
            foreach (var res in results.Ids)
            {
                List<string> gissuses = new List<string>();
                foreach (var values in res.Value.Values)
                {
                    gissuses.Add(values);
                }
                this.result.Add(res.Key, gissuses);
            }
        }

        class GetAssetsByProductsInterop : NetRequestInterOpEventArgs
        {
            public GetAssetsByProductsInterop(List<UInt64> ids)
            {
                NetType = Core.Net.Type.GetAssetsByProducts;
                var request = new Messages.NetListIDRequest();
                request.IDs.AddRange(ids);
                Message = request;
            }
        }
    }
}
