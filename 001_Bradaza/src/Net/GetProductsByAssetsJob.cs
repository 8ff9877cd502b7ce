/*
 * Maps a list of asset GUIDs to the product IDs that contain each asset, the reverse of the
 * product-to-asset lookup. Execute rejects an empty list and queues the request on
 * InterOpQueueManager under the job id. The interop callback then records the error message,
 * parses any response bytes and completes the job.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Bradaza.Net
{
    public class GetProductsByAssetsJob : ApiJobWithResult<Dictionary<string, List<UInt64>>, string>
    {
        String message = null;
        Dictionary<string, List<UInt64>> result = null;
        List<string> guids;
        internal GetProductsByAssetsJob(List<string> guids)
        {
            name = "Bradaza.Net.GetProductsByAssets";
            this.guids = guids;
            this.function = Execute;
        }

        public override Dictionary<string, List<UInt64>> GetResult()
        {
            return result;
        }

        public override String GetError()
        {
            return message;
        }


        bool? Execute(Job job)
        {
            if (guids.Count <= 0)
            {
                Debug.LogError("Invalid guids");
                CompleteWithFailure();
                return null;
            }

            GetProductsByAssetsInterop interop = new GetProductsByAssetsInterop(this.guids); 
			interop.CallBack = (_args) =>
			{
				message = _args.ErrorMessage;
				if (_args.Status == OperationStatus.Completed)
				{
					// A completed response with no bytes succeeds with a null result.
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
            var results = Messages.NetGetProductsByAssetsResponse.Parser.ParseFrom(data);
            this.result = new Dictionary<string, List<ulong>>();
            // Each GUIDS entry becomes a dictionary key whose list copies that entry's product
            // IDs; two GUIDs in the response give a dictionary with two keys.
            foreach (var res in results.GUIDS)
            {
                List<ulong> gissuses = new List<ulong>();
                foreach (var values in res.Value.Values)
                {
                    gissuses.Add(values);
                }
                this.result.Add(res.Key, gissuses);
            }
        }

		private class GetProductsByAssetsInterop : NetRequestInterOpEventArgs
		{
            public GetProductsByAssetsInterop(List<string> guids)
            {
                NetType = Core.Net.Type.GetProductsByAssets;
                // All GUIDs go into one request, so the lookup is a single round trip however many
                // are passed.
                var request = new Messages.NetGetProductsByAssetsRequest();
                request.GUIDS.AddRange(guids);
                Message = request;
            }
		}
    }
}
