/*
 * Resolves a set of primitive ids into Primitive objects through queued jobs. Repeated ids are
 * dropped, and each remaining id is first looked up in ReferencePool. Only the misses go to the
 * interop queue, through a separate RequestPrimitivesJob that the fetch job depends on. That job's
 * success handler copies the returned primitives into the same dictionary the fetch job exposes as
 * result, so callers read the fetch job's result after it finishes.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Google.Protobuf.Collections; 
using Bradaza.Core;
using WelsaDex.Primitives;
using UnityEngine;
using Bradaza.Utils;

namespace Bradaza.Asset
{    
    /// <summary>
    /// Fetch sets primitives and result to the same dictionary instance.
    /// </summary>
    public class RecordJob : Job, IJob
    {
        internal Dictionary<string, Primitive> primitives = new Dictionary<string, Primitive>();
        internal Dictionary<string, Primitive> result = new Dictionary<string, Primitive>();
    }

    internal class RequestPrimitivesJob : Job
    {
        public PrimitiveRequestInterOpEventArgs result = null;
    }

    internal class RecordFetcher
    {
        public static RecordJob Fetch(RepeatedField<string> guids, bool popFromCache = true, bool debug = false, bool failIfMissingAsset = true, int parentJobId = -1)
        {
            // Copied into a new list because the List overload removes entries from the list it is
            // given.
            var list = new List<string>();
            list.AddRange(guids);
            return Fetch(list, popFromCache, debug, failIfMissingAsset, parentJobId);
        }

        public static RecordJob Fetch(string guid, bool popFromCache = true, bool debug = false, bool failIfMissingAsset = true, int parentJobId = -1)
        {
            return Fetch(new List<string> { guid }, popFromCache, debug, failIfMissingAsset, parentJobId);
        }

        /// <summary>
        /// The guids list is changed in place: duplicates and ids served from the cache are removed
        /// from it.
        /// </summary>
        public static RecordJob Fetch(List<string> guids, bool popFromCache = true, bool debug = false, bool failIfMissingAsset = true, int parentJobId = -1)
        {
            var job = new RecordJob();
            job.parentId = parentJobId;
            // The name uses the count before duplicates are dropped, e.g. ["abc","abc"] gives
            // "Record.Fetch:(2):abc".
            job.name = "Record.Fetch:(" + guids.Count + ")";
            if (guids.Count > 0)
            {
                job.name += ":" + guids[0];
            }
            job.debug = debug;

            // Counted before deduplication, so a request with repeated ids reports fewer found
            // than requested in the final warning.
            var originalGuidsCount = guids.Count;

            var primitives = new Dictionary<string, Primitive>();
            job.primitives = primitives;

            var unique = new HashSet<string>();
            // Walks backward so RemoveAt never shifts an index still to be visited; the last
            // occurrence is kept, e.g. [a,b,a] becomes [b,a].
            for (int i = guids.Count - 1; i >= 0; i--)
            {
                var guid = guids[i];
                if (unique.Contains(guid))
                {
                    guids.RemoveAt(i);
                }
                else
                {
                    unique.Add(guid);
                }
            }

            // Also walks backward so removing a cache hit leaves earlier indices intact. An id
            // whose lookup throws or yields null stays in the list and is requested from the
            // interop queue below.
            for (int i = guids.Count - 1; i >= 0; i--)
            {
                var guid = guids[i];

                try
                {
                    Primitive item;
                    bool hasCachedObject;

                    // Try to pop from cache
                    if (popFromCache)
                    {
                        hasCachedObject = ReferencePool.Pop(guid, out item);
                    }
                    else
                    {
                        hasCachedObject = ReferencePool.Peek(guid, out item);
                    }

                    // Skip if we found something
                    if (hasCachedObject && item != null)
                    {
                        primitives[guid] = item;
                        guids.RemoveAt(i);
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogWarning("ReferencePool threw an exception, we can recover by fetching from DataStore instead");
                    Debug.LogException(ex);
                }
            }

            // Same dictionary object as job.primitives, so entries added later by the request
            // job's success handler are visible through result.
            job.result = primitives;

            // Compares entries found with the original request count, e.g. 3 requested and 2 found
            // logs a warning.
            job.OnJobFinally += (_ =>
            {
                if (job.primitives.Count != originalGuidsCount)
                {
                    Debug.LogWarning("Requested: " + originalGuidsCount + " but only: " + job.primitives.Count + " were found");
                }
            });

            // Only reports ids whose stored value is null; the dictionary itself is filled by the
            // cache loop and the request job's success handler.
            job.function = (_) => 
            { 
                job.primitives = primitives;

                foreach (var result in job.primitives)
                {
                    if (result.Value == null)
                    {
                        Debug.LogWarning("Requested primitive: " + result.Key + " is null");
                    }
                }

                return true; 
            };

            //queue up our remaining items to be serviced by the interop service if they are there
            if (guids.Count > 0)
            {
                var serviceJob = RecordFetcher.RequestPrimitivesJob(guids, failIfMissingAsset: failIfMissingAsset, parentJobId: job.id);
                serviceJob.OnJobSuccess += (_job) =>
                {
                    var _serviceJob = ((RequestPrimitivesJob)_job);
                    var returnedJobArgs = _serviceJob.result;
                    // Null entries, which remain when failIfMissingAsset is false, are skipped,
                    // and entries are keyed by their own primitiveID rather than by position in
                    // the request.
                    for (int i = 0; i < returnedJobArgs.ReturnedPrimitives.Count; ++i)
                    {
                        var primitive = returnedJobArgs.ReturnedPrimitives[i];
                        if (primitive == null)
                        {
                            continue;
                        }

                        primitives[primitive.primitiveID] = ((Primitive)primitive);
                    }
                };

                // Makes the fetch job wait for the request job; both go to MainQueue, the request
                // job first.
                job.DependsOn(serviceJob);

                MainQueue.Instance.Push(serviceJob);
            }
            else
            {
                job.CompleteWithSuccess();
            }

            MainQueue.Instance.Push(job);

            return job;
        }

        /// <summary>
        /// Builds a job that, when run, asks InterOpQueueManager for the given ids at high priority
        /// and settles its outcome in the reply callback. The name records count and mode, e.g. 3
        /// ids with failIfMissingAsset true gives "DataStore.RequestPrimitives:3|Yes".
        /// </summary>
        public static RequestPrimitivesJob RequestPrimitivesJob(List<string> guids, bool failIfMissingAsset = true, int parentJobId = -1)
        {
            var job = new RequestPrimitivesJob();
            job.parentId = parentJobId;
            job.name = "DataStore.RequestPrimitives:" + guids.Count + "|" + (!failIfMissingAsset ? "No" : "Yes");

            job.function = ((_job) =>
            {
                var args = new PrimitiveRequestInterOpEventArgs();
                args.Priority = OperationPriority.High;
                args.OpType = OperationType.PrimitiveRequest;
                args.RequestedGuids.AddRange(guids);

                // A null reply fails the job. A null returned primitive is matched to its header
                // and requested id by the same index; with failIfMissingAsset the first missing
                // one fails the job, otherwise it is logged and left as null.
                args.CallBack = (Action<PrimitiveRequestInterOpEventArgs>)(_args =>
                {
                    if (_args == null || _args.ReturnedPrimitives == null)
                    {
                        Debug.LogError("Expected primitives to be set but got a null response from interop queue");
                        _job.CompleteWithFailure();
                        return;
                    }

                    for (int i = 0; i < _args.ReturnedPrimitives.Count; ++i)
                    {
                        var primitive = _args.ReturnedPrimitives[i];

                        if (primitive == null)
                        {
                            var header = _args.ReturnedPrimitiveHeaders[i];
                            var guid = guids[i];

                            if (failIfMissingAsset)
                            {
                                Debug.LogError("Item is null in arg list for id: " + guid + ", header: " + (header != null ? header.Id + " type: " + header.PrimitiveDataType + " name: " + header.Name : "null") + ". This means we can't locate the asset on the network or locally.");
                                _job.CompleteWithFailure();
                                return;
                            }
                            else
                            {
                                Debug.LogWarning("Item is null in arg list for id: " + guid + ", header: " + (header != null ? header.Id + " type: " + header.PrimitiveDataType + " name: " + header.Name : "null") + ". This means we can't locate the asset on the network or locally.");
                            }
                        }
                    }

                    // Stored before success is signalled, so OnJobSuccess handlers such as the one
                    // in Fetch can read it.
                    job.result = _args;

                    _job.CompleteWithSuccess();
                });

                SingletonSimple<InterOpQueueManager>.Instance.RequestTask(args, job.id);

                return null;
            });

            return job;
        }
    }
}
