/*
 * Wraps a list of guids, a response callback and a priority (High by default) in a
 * primitive-request event, then queues it on the shared interop queue manager, with -1 as the
 * parent job id unless one is given.
 */
using Bradaza.Core;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bradaza.Legacy
{
    [Serializable]
    [ExecuteInEditMode]
    internal class DataStore
    {
        static public void RequestPrimitivesFromDataStore(List<String> guids, Action<PrimitiveRequestInterOpEventArgs> responseDelegate, OperationPriority priority = OperationPriority.High, int parentJobId = -1)
        {
            var event_args = new PrimitiveRequestInterOpEventArgs();
            event_args.Priority = priority;
            event_args.OpType = OperationType.PrimitiveRequest;
            event_args.RequestedGuids.AddRange(guids);
            event_args.CallBack = responseDelegate;

            Utils.SingletonSimple<InterOpQueueManager>.Instance.RequestTask(event_args, parentJobId);
        }
    }
}
