/*
 * Loads full details for a category and turns them into plain result objects, running as an
 * asynchronous job. Execute rejects a zero id; otherwise it queues a request carrying a
 * NetIDRequest with the single interop queue manager. When the request completes, the callback
 * stores its error message, parses any returned bytes as a NetGetCategoryFullResponse through
 * SetResult, and completes the job. GetResult and GetError expose what the callback stored.
 */
using Bradaza.Utils;
using Bradaza.Core;
using System;
using Google.Protobuf;
using Bradaza.Net.Messages;
using System.Collections.Generic;
using UnityEngine;

namespace Bradaza.Net
{
    public class GetCategoryFullJob : ApiJobWithResult<List<GetCategoryFullJob.GetCategoryFullResult>, string>
    {
        string message;
        List<GetCategoryFullResult> result;
        ulong categoryId;

        internal GetCategoryFullJob(ulong categoryId)
        {
            this.name = "Bradaza.Net.GetCategoryFull: " + categoryId;
            this.categoryId = categoryId;
            this.function = Execute;
        }

        public override List<GetCategoryFullResult> GetResult()
        {
            return result;
        }

        public override string GetError()
        {
            return message;
        }

        bool? Execute(Job job)
        {
            // categoryId is unsigned, so this check only rejects 0.
            if (categoryId <= 0) {
                Debug.LogError("Invalid CategoryId");
                this.CompleteWithFailure();
                return null;
            }

            GetCategoryFullInterop args = new GetCategoryFullInterop(categoryId);
            args.CallBack = (_args) => {
                message = _args.ErrorMessage;
                if (_args.Status == OperationStatus.Completed) {
                    // A completed request with no payload still succeeds, leaving result null
                    // rather than an empty list.
                    if (_args.Result != null)
                        SetResult(_args.Result);
                    
                    this.CompleteWithSuccess();
                } else {
                    this.CompleteWithFailure();
                }
            };

            SingletonSimple<Bradaza.Core.InterOpQueueManager>.Instance.RequestTask(args, job.id);
            return null;
        }

        class GetCategoryFullInterop : NetRequestInterOpEventArgs
        {
            public GetCategoryFullInterop(ulong id)
            {
                this.NetType = Bradaza.Core.Net.Type.GetCategoryFull;
                // The id travels as a protobuf NetIDRequest message, and NetType selects the
                // GetCategoryFull operation.
                this.Message = new NetIDRequest() { ID = id };
            }
        }

        void SetResult(byte[] data)
        {
            // A fresh list is built on each call, with one entry per category in the response, in
            // response order.
            var response = NetGetCategoryFullResponse.Parser.ParseFrom(data);

            result = new List<GetCategoryFullResult>();
            
            foreach (var category in response.Categories)
            {
                var categoryFull = new GetCategoryFullResult() {
                    id = category.ID,
                    title = category.Title,
                    isRoot = category.IsRoot,
                    active = category.Active,
                    visibleInMenu = category.VisibleInMenu,
                };

                // The repeated id fields are copied into the lists that the result's constructor
                // created, so a category with no parents still has an empty, non-null list.
                foreach(var parentId in category.ParentIDs)
                {
                    categoryFull.parentIDs.Add(parentId);
                }
                foreach(var productId in category.ProductIDs)
                {
                    categoryFull.productIDs.Add(productId);
                }
                foreach(var childId in category.ChildCategoryIDs)
                {
                    categoryFull.childCategoryIDs.Add(childId);
                }
                result.Add(categoryFull);
            }
        }

        /// <summary>
        /// Each list starts empty in the constructor so that SetResult can add to it directly.
        /// </summary>
        public class GetCategoryFullResult
        {
            public ulong id;
            public List<ulong> parentIDs;
            public List<ulong> productIDs;
            public List<ulong> childCategoryIDs;
            public bool isRoot;

            public string title;
            public bool active;
            public bool visibleInMenu;

            public GetCategoryFullResult()
            {
                this.parentIDs = new List<ulong>();
                this.productIDs = new List<ulong>();
                this.childCategoryIDs = new List<ulong>();
            }
        }


    }
}
