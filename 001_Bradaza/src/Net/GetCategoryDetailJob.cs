/*
 * Requests one category's details by numeric id and decodes the reply into a
 * GetCategoryDetailResult with its flags, child category ids and product ids. The constructor
 * stores the id and hands Execute to the base job. Execute rejects id 0; otherwise it queues a
 * GetCategoryDetail request under the job's id. The callback stores the error text, decodes a
 * non-null payload with SetResult and then signals success or failure.
 */
using System;
using System.Collections.Generic;
using Bradaza.Utils;
using Bradaza.Core;
using UnityEngine;

namespace Bradaza.Net
{
    #region CategoryDetail
    public class GetCategoryDetailJob : ApiJobWithResult<GetCategoryDetailJob.GetCategoryDetailResult, string>
    {
        string message = null;
        GetCategoryDetailResult result = null;

        UInt64 categoryId = 0;

        internal GetCategoryDetailJob(UInt64 categoryId)
        {
            // The label uses a fixed prefix rather than the type name; for example, categoryId 42
            // gives "Bradaza.Net.GetCategoryDetail: 42".
            this.name = "Bradaza.Net.GetCategoryDetail: " + categoryId;
            this.categoryId = categoryId;
            function = this.Execute;
        }
        public override GetCategoryDetailResult GetResult()
        {
            return result;
        }
        public override string GetError()
        {
            return message;
        }

        Boolean? Execute(Job job)
        {
            // The id is unsigned, so only 0 is rejected, and the job fails without sending a
            // request.
            if (categoryId <= 0)
            {
                Debug.LogError("Invalid CategoryId");
                CompleteWithFailure();
                return null;
            }
            var getCategoryDetailTask = new GetCategoryDetailInterop(categoryId)
            {
                CallBack = (_args) =>
                {
                    message = _args.ErrorMessage;
                    if (_args.Status == OperationStatus.Completed)
                    {
                        // SetResult runs before CompleteWithSuccess so the result exists when
                        // success is signalled; a null payload leaves it null.
                        if (_args.Result != null)
                            SetResult(_args.Result);
                        CompleteWithSuccess();
                    }
                    else
                        CompleteWithFailure();
                }
            };
            InterOpQueueManager.Instance.RequestTask(getCategoryDetailTask, job.id);
            return null;
        }

        void SetResult(byte[] data)
        {
            var responseRsp = Net.Messages.NetGetCategoryDetailResponse.Parser.ParseFrom(data);
            // Both id lists start empty and are filled below in reply order, so neither is null
            // after decoding.
            result = new GetCategoryDetailResult()
            {
                id = responseRsp.ID,
                title = responseRsp.Title,
                active = responseRsp.Active,
                showBanners = responseRsp.ShowBanners,
                showSuggested = responseRsp.ShowSuggested,
                productIDs = new List<UInt64>(),
                childCategoryIDs = new List<UInt64>(),
            };

            foreach (var id in responseRsp.ChildCategoryIDs)
            {
                result.childCategoryIDs.Add(id);
            }

            foreach (var id in responseRsp.ProductIDs)
            {
                result.productIDs.Add(id);
            }
        }

        class GetCategoryDetailInterop : NetRequestInterOpEventArgs
        {
            public GetCategoryDetailInterop(UInt64 id)
            {
                NetType = Core.Net.Type.GetCategoryDetail;
                // The id goes in a generic id request; the NetType marks it as a category lookup.
                Message = new Net.Messages.NetIDRequest()
                {
                    ID = id
                };
            }
        }

        public class GetCategoryDetailResult
        {
            public UInt64 id;
            public string title;
            public bool active;
            public bool showBanners;
            public bool showSuggested;
            public List<UInt64> childCategoryIDs;
            public List<UInt64> productIDs;

            public GetCategoryDetailResult()
            {
            }
        }
    }
    #endregion
}
