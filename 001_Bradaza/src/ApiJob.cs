using System;
using System.Collections.Generic;

namespace Bradaza
{
    /// <summary>
    /// Common base of the jobs the API hands to its callers: every load, net, shop and catalog job
    /// derives from ApiJobWithResult or ApiJobNoResult, so a caller can hold any of them as ApiJob.
    /// </summary>
    public class ApiJob : Job
    {
    }

    /// <summary>
    /// A job with a typed result and a typed error. Subclasses keep the two in fields of their own
    /// and return them here; the values are meaningful once the job is done.
    /// </summary>
    public abstract class ApiJobWithResult<TResult, TError> : ApiJob
    {
        public abstract TResult GetResult();

        public abstract TError GetError();

        /// <summary>
        /// Makes this job a no-op that completes with the inner job, and queues it. The handlers
        /// run on the inner job's success or failure (either may be null), before this job
        /// completes, so they can fill this job's result and error. A failed inner job completes
        /// this job with failure rather than aborting it. The inner job is not pushed here.
        /// </summary>
        internal void WrapAndQueueJob(Job inner, Action<Job> onSuccess, Action<Job> onFailure)
        {
            functionNoOp = true;
            if (inner != null)
            {
                if (onSuccess != null)
                {
                    inner.OnJobSuccess += (job) => { onSuccess(job); };
                }
                if (onFailure != null)
                {
                    inner.OnJobFailed += (job) => { onFailure(job); };
                }
            }
            CompleteAfter(new List<Job>() { inner }, false);
            MainQueue.Instance.Push(this);
        }
    }

    /// <summary>
    /// A job whose outcome is only success or failure.
    /// </summary>
    public class ApiJobNoResult : ApiJob
    {
        /// <summary>
        /// Returns a queued no-op job that completes with the inner job (failure included, as a
        /// failure) and reports the inner job's progress as its own.
        /// </summary>
        public static ApiJobNoResult CreateSimpleWrapperJob(Job inner)
        {
            var wrapper = new ApiJobNoResult();
            wrapper.functionNoOp = true;
            if (inner != null)
            {
                wrapper.name = "Wrapper: " + (inner.name ?? inner.id.ToString());
                wrapper.parentId = inner.parentId;
                // The total is copied without firing, so each inner update fires the wrapper's
                // progress handlers once.
                inner.OnJobProgress += (job) =>
                {
                    wrapper._stepsTotal = job.stepsTotal;
                    wrapper.stepsCurrent = job.stepsCurrent;
                };
            }
            wrapper.CompleteAfter(new List<Job>() { inner }, false);
            MainQueue.Instance.Push(wrapper);
            return wrapper;
        }
    }
}
