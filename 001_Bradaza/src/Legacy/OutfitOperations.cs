/*
 * Wraps the native outfit requests in jobs that callers can wait on. Upsert and the two list
 * methods each create a job and push it to MainQueue, hand their request to InterOpQueueManager,
 * and complete the job from the request's callback once its status is known. Delete instead blocks
 * the calling thread until its result arrives. The list methods share OutfitRequestJob, whose
 * success flag and outfit list are written by the callback.
 */
namespace Bradaza.Legacy
{
    using System.Collections.Generic;
    using System.Threading;
    using Bradaza.Asset;
    using Bradaza.Core;
    using Bradaza.Utils;

    class OutfitOperations
    {
        public static Job NetOutfitUpsert(AvatarInfo avatar, int parentJobId=-1) {
            Job job = new Job();
            job.parentId = parentJobId;
            job.name = ("OutfitOperations.NetOutfitUpsert:"+avatar.BradazaGuid);
            // The job's own function does no work; the job finishes only when the request's
            // callback calls CompleteWithSuccess or CompleteWithFailure.
            job.function = _ => null;

            FetchNetOutfitUpdateData fetchNetOutfitUpdateData = new FetchNetOutfitUpdateData();

            var args = new NetOutfitUpdateRequestInterOpEventArgs(avatar.BradazaGuid, avatar.BradazaName, avatar.AvatarProtoBuf);
            
            args.SenderId = avatar;
            args.OpType = OperationType.NetOutfitUpdateRequest;
            args.Status = OperationStatus.NotStarted;
            args.Priority = OperationPriority.High;
            // Both handlers join one multicast delegate and run in the order they were added, so
            // the update data handler sees the result before the job is completed.
            args.CallBack += fetchNetOutfitUpdateData.CallBack;
            args.CallBack += (a) => {
                if(args.Status == OperationStatus.Completed) {
                    job.CompleteWithSuccess();
                } else {
                    job.CompleteWithFailure();
                }
            };

            // The job is pushed before the request is queued, and job.id is then passed to
            // RequestTask with the request.
            MainQueue.Instance.Push(job);

            SingletonSimple<InterOpQueueManager>.Instance.RequestTask( args, job.id );

            return job;
        }

        public OperationStatus NetOutfitDelete(string avatarGuid, int parentJobId=-1) {
            FetchNetOutfitDeleteData fetchNetOutfitDeleteData = new FetchNetOutfitDeleteData();
            NetOutfitDeleteRequestInterOpEventArgs netOutfitDeleteRequestInterOpEventArgs = new NetOutfitDeleteRequestInterOpEventArgs(avatarGuid);

            netOutfitDeleteRequestInterOpEventArgs.SenderId = this;
            netOutfitDeleteRequestInterOpEventArgs.OpType = OperationType.NetOutfitDeleteRequest;
            netOutfitDeleteRequestInterOpEventArgs.Status = OperationStatus.NotStarted;
            netOutfitDeleteRequestInterOpEventArgs.Priority = OperationPriority.High;
            netOutfitDeleteRequestInterOpEventArgs.CallBack = fetchNetOutfitDeleteData.CallBack;

            InterOpQueueManager.Instance.RequestTask( netOutfitDeleteRequestInterOpEventArgs, parentJobId );
            // Polls every 5 ms, holding the caller's thread until the delete handler marks its
            // data available; the loop has no timeout.
            while ( fetchNetOutfitDeleteData.IsPropertyAvailable == false ) {
                Thread.Sleep( 5 );
            }

            return fetchNetOutfitDeleteData.propertyToFetch.Status;
        }

        /// <summary>
        /// Result holder for the list requests. success and returnedOutfits start as false and
        /// empty, so GetError reports an error until a callback sets success.
        /// </summary>
        public class OutfitRequestJob: ApiJobWithResult<List<AvatarInfo>,bool> {


            internal bool success = false;
            internal List<AvatarInfo> returnedOutfits = new List<AvatarInfo>();
            public OutfitRequestJob() {
            }


            public override bool GetError() {
                return !success;
            }

            public override List<AvatarInfo> GetResult() {
                return returnedOutfits;
            }
        }


        public OutfitRequestJob NetOutfitPersonalList(int parentJobId=-1) {

            OutfitRequestJob job = new OutfitRequestJob();
            job.name = "OutfitRequest:Personal";
            job.parentId = parentJobId;

            // The request is built and queued only when the main queue runs this function;
            // returning null leaves the job open for the callback to complete.
            job.function = _ => {
                NetOutfitPersonalRequestInterOpEventArgs netOutfitPersonalRequestInterOpEventArgs = new NetOutfitPersonalRequestInterOpEventArgs();

            netOutfitPersonalRequestInterOpEventArgs.SenderId = this;
            netOutfitPersonalRequestInterOpEventArgs.OpType = OperationType.NetOutfitPersonalRequest;
            netOutfitPersonalRequestInterOpEventArgs.Status = OperationStatus.NotStarted;
            netOutfitPersonalRequestInterOpEventArgs.Priority = OperationPriority.High;

            netOutfitPersonalRequestInterOpEventArgs.CallBack = (__) => {
            
                    // An empty list completes the request, so this job then succeeds with no
                    // outfits.
                    job.success = __.Status == OperationStatus.Completed;
                    // Takes the request's own list object, so the job's result is the same list
                    // the request filled.
                    job.returnedOutfits = __.ReturnedOutfits;

                    if(job.success) {
                        job.CompleteWithSuccess();
                    } else {
                        job.CompleteWithFailure();
                    }
            };
            // Passes parentJobId here, whereas the upsert passes its own job's id.
            SingletonSimple<InterOpQueueManager>.Instance.RequestTask( netOutfitPersonalRequestInterOpEventArgs, parentJobId );
            return null;
            };

            MainQueue.Instance.Push(job);

            return job;
        }
        public OutfitRequestJob NetOutfitAppList(int parentJobId=-1) {

            OutfitRequestJob job = new OutfitRequestJob();
            job.parentId = parentJobId;
            job.name = "OutfitRequest:App";
            // Follows the same steps as the personal list but uses the app list request type;
            // after this returns null, the job stays open until the callback completes it.
            job.function = _ => {
            NetOutfitAppRequestInterOpEventArgs netOutfitAppRequestInterOpEventArgs = new NetOutfitAppRequestInterOpEventArgs();

            netOutfitAppRequestInterOpEventArgs.SenderId = this;
            netOutfitAppRequestInterOpEventArgs.OpType = OperationType.NetOutfitAppListRequest;
            netOutfitAppRequestInterOpEventArgs.Status = OperationStatus.NotStarted;
            netOutfitAppRequestInterOpEventArgs.Priority = OperationPriority.High;

            netOutfitAppRequestInterOpEventArgs.CallBack = (__) => {
            
                    job.success = __.Status == OperationStatus.Completed;
                    job.returnedOutfits = __.ReturnedOutfits;

                    if(job.success) {
                        job.CompleteWithSuccess();
                    } else {
                        job.CompleteWithFailure();
                    }
            };
            SingletonSimple<InterOpQueueManager>.Instance.RequestTask( netOutfitAppRequestInterOpEventArgs, parentJobId );
            return null;
            };

            MainQueue.Instance.Push(job);

            return job;
        }
    }
}
