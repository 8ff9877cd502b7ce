/*
 * Runs a unit of work as a job with a small state machine (PENDING, AVAILABLE, RUNNING, DONE) and,
 * once it is DONE, fires its completion events in a fixed stage order, each on the thread the job
 * or the event asks for. Run calls function, or starts the functionAlt coroutine, and turns a
 * non-null result into wasSuccess and DONE. Setting state to DONE records timings, starts the
 * event stages at DoneSide and releases any WaitForCompletion caller. Each stage's advance action
 * invokes its handlers and then moves currentEventStage on, so the chain carries on inline or on
 * the queue thread that ran the stage, ending with the post-events handlers that CompleteAfter
 * relies on. Handlers subscribed after DONE are not stored but run once, and are held back until
 * the post-events have fired. State, stage, the event lists and waitingOn are read and written
 * under _lock, and routing goes through MainQueue.Instance and BradazaManager.OnMainThread.
 */
using UnityEngine;
using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Debug = UnityEngine.Debug;

namespace Bradaza
{
    /// <summary>
    /// Derive from & write logic in the constructor for procedural,
    /// add new functions and members to re-use in your game.
    /// </summary>
    public class Job : IJob, IEqualityComparer<Job>
    {
        #region static-events
        /// <summary>
        /// Set by the first Job constructor, which fills every static action below once. All jobs
        /// then share those delegates, and each one takes the job it acts on as its argument.
        /// </summary>
        static private bool _delegatesInitialized = false;
        /// <summary>
        /// Plain actions, except _actionOnPostEventsFired: each invokes one backing event of the
        /// given job if it has handlers, with no exception guard and no stage change.
        /// _actionOnPostEventsFired instead drains its handler list in a loop.
        /// </summary>
        static private Action<Job> _actionOnJobDoneSide;
        static private Action<Job> _actionOnJobDoneMain;
        static private Action<Job> _actionOnJobDone;
        static private Action<Job> _actionOnJobSuccess;
        static private Action<Job> _actionOnJobFailed;
        static private Action<Job> _actionOnJobFinally;
        static private Action<Job> _actionOnJobPostFinally;
        static private Action<Job> _actionOnPostEventsFired;

        /// <summary>
        /// Advance actions invoke a stage's handlers, log any exception they throw, and then call
        /// UpdateEventStage so the next completion stage starts. The Trigger methods queue or run
        /// these.
        /// </summary>
        static private Action<Job> _actionOnJobDoneSideAdvance;
        static private Action<Job> _actionOnJobDoneMainAdvance;
        static private Action<Job> _actionOnJobDoneAdvance;
        static private Action<Job> _actionOnJobSuccessAdvance;
        static private Action<Job> _actionOnJobFailedAdvance;
        static private Action<Job> _actionOnJobFinallyAdvance;
        static private Action<Job> _actionOnJobPostFinallyAdvance;
        #endregion

        protected static Job _alreadySuccessfulJob = null;
        /// <summary>
        /// Lazily builds one shared job that is already DONE with success, for callers that need a
        /// finished job. Its id is forced to 1, which the constructor never hands out because ids
        /// start above 100.
        /// </summary>
        internal static Job AlreadySuccessfulJob
        {
            get
            {
                if (_alreadySuccessfulJob == null)
                {
                    _alreadySuccessfulJob = new Job();
                    MakeJobComplete(_alreadySuccessfulJob);
                }
                return _alreadySuccessfulJob;
            }
        }

        protected static ApiJobNoResult _alreadySuccessfulApiJob = null;
        /// <summary>
        /// Same lazy pattern for an ApiJobNoResult instance, kept in its own field so it keeps its
        /// own type. It also gets id 1.
        /// </summary>
        internal static ApiJobNoResult AlreadySuccessfulApiJob
        {
            get
            {
                if (_alreadySuccessfulApiJob == null)
                {
                    _alreadySuccessfulApiJob = new ApiJobNoResult();
                    MakeJobComplete(_alreadySuccessfulApiJob);
                }
                return _alreadySuccessfulApiJob;
            }
        }

        /// <summary>
        /// Overwrites the id the constructor drew from _globalId with 1, then completes the job. A
        /// fresh job has no handlers, so its stages run straight through to Finished and set
        /// _postEventsFired, which lets later subscribers run at once instead of being held back.
        /// </summary>
        private static void MakeJobComplete(Job alreadySuccessfulJob)
        {
            alreadySuccessfulJob._id = 1;
            alreadySuccessfulJob.name = "ASJ";
            alreadySuccessfulJob.CompleteWithSuccess();
        }

        /// <summary>
        /// Creates a function-less job that tracks the given jobs through DependsOn and pushes it
        /// on the main queue with the requested thread choice and parent id. Dependencies are
        /// attached before the push, so they are already in dependents when Push receives the job.
        /// An empty list has nothing to wait on, so the job is completed with success right after
        /// the push.
        /// </summary>
        internal static Job CreateWatchJob(List<Job> jobs, bool mainThread = false, int parentJobId = kNoParentJobId)
        {
            var watchJob = new Job();
            watchJob.parentId = parentJobId;
            watchJob.mainThread = mainThread;
            if (jobs.Count > 0)
            {
                watchJob.DependsOn(jobs);
            }
            MainQueue.Instance.Push(watchJob, null);
            if (jobs.Count <= 0)
            {
                watchJob.CompleteWithSuccess();
            }
            return watchJob;
        }

        /// <summary>
        /// Single-job form: wraps the job in a one-item list and defers to the list overload.
        /// </summary>
        internal static Job CreateWatchJob(Job job, bool mainThread = false, int parentJobId = kNoParentJobId)
        {
            var jobs = new List<Job>();
            jobs.Add(job);
            return CreateWatchJob(jobs, mainThread, parentJobId);
        }

        static protected object _lockGlobal = new object();
        /// <summary>
        /// Seed for ids. The constructor's Interlocked.Increment makes the first job id 101 and
        /// each later job one higher, whichever thread builds it.
        /// </summary>
        static protected int _globalId = 100;
        /// <summary>
        /// Marks "no parent" in parentId and is also _id's value until the constructor assigns a
        /// real id.
        /// </summary>
        public const int kNoParentJobId = -1;
        public string name;

        /// <summary>
        /// Jobs still to finish before CompleteAfter completes this one. It is created on the first
        /// CompleteAfter call and changed only under _lock.
        /// </summary>
        private List<Job> _waitingOn;

        protected object _lock = new object();
        protected int _id = kNoParentJobId;

        public int id
        {
            get { return _id; }
        }

        /// <summary>
        /// Kept in jobRunData together with the timing data written when the job reaches DONE.
        /// </summary>
        public int parentId
        {
            get { return jobRunData.parentJobId; }
            set { jobRunData.parentJobId = value; }
        }
        /// <summary>
        /// Volatile, so a write from one thread is seen by reads on another without taking _lock.
        /// </summary>
        internal volatile bool IsAnalyzing = false;
        internal JobRunData jobRunData = new JobRunData();

        /// <summary>
        /// If set to true, the job will queue up on the main thread.
        /// This guarantees it can be run from the unity main thread, such as to instantiate
        /// a prefab.
        /// Be careful running on main thread, if things take too long, it will cause unity to not
        /// update and draw as often.
        /// </summary>
        protected bool _mainThread = false;
        /// <summary>
        /// The routing helpers read this each time an event or progress call is dispatched, so
        /// changing it later redirects only what has not been dispatched yet.
        /// </summary>
        public bool mainThread
        {
            get { lock (_lock) return _mainThread; }
            set { lock (_lock) _mainThread = value; }
        }

        protected float _delay = 0.0f;
        /// <summary>
        /// IsDelayed compares this against the wait stopwatch's elapsed milliseconds, so the unit
        /// is milliseconds.
        /// </summary>
        public float delay
        {
            get { return _delay; }
            set { _delay = value; }
        }
        protected int _stepsTotal = 0;
        protected int _stepsCurrent = 0;
        /// <summary>
        /// Fraction done, computed as stepsCurrent divided by stepsTotal: 3 of 4 steps gives 0.75.
        /// A total of zero or less reports 1.0, so a job that never sets steps reads as complete
        /// and no division by zero happens.
        /// </summary>
        public float progress
        {
            get
            {
                if (_stepsTotal <= 0)
                {
                    return 1.0f;
                }
                return (float)_stepsCurrent / (float)_stepsTotal;
            }
        }

        public int stepsCurrent
        {
            get { return _stepsCurrent; }
            // Each assignment notifies progress handlers on the job's requested thread. The call
            // is queued to main if the job needs main and the caller is elsewhere, queued to a
            // side thread if it needs one and the caller is on main, and otherwise made inline.
            // The queued lambda reads _OnJobProgress when it runs, not when it is queued.
            set
            {
                _stepsCurrent = value;
                if (_OnJobProgress != null)
                {
                    if (NeedsAndIsntMainThread())
                    {
                        MainQueue.Instance.EnqueueMainThreadEvent(() => { _OnJobProgress(this); });
                    }
                    else if (NeedsAndIsntSideThread())
                    {
                        MainQueue.Instance.EnqueueThreadEvent(() => { _OnJobProgress(this); });
                    }
                    else
                    {
                        _OnJobProgress(this);
                    }
                }
            }
        }

        public int stepsTotal
        {
            get { return _stepsTotal; }
            // Fires the same progress notification as stepsCurrent. For example, setting a total
            // of 10 while current is 0 reports a progress of 0.0.
            set
            {
                _stepsTotal = value;
                if (_OnJobProgress != null)
                {
                    if (NeedsAndIsntMainThread())
                    {
                        MainQueue.Instance.EnqueueMainThreadEvent(() => { _OnJobProgress(this); });
                    }
                    else if (NeedsAndIsntSideThread())
                    {
                        MainQueue.Instance.EnqueueThreadEvent(() => { _OnJobProgress(this); });
                    }
                    else
                    {
                        _OnJobProgress(this);
                    }
                }
            }
        }

        /// <summary>
        /// Starts the wait clock. The RUNNING transition stops it and starts the run clock, and
        /// IsDelayed measures against it.
        /// </summary>
        internal void StartWaitingTime()
        {
            swWaitingTime.Start();
        }

        protected Stopwatch swRunTime = new Stopwatch();
        protected Stopwatch swWholeTime = new Stopwatch();
        protected Stopwatch swWaitingTime = new Stopwatch();

        /// <summary>
        /// Jobs added by DependsOn, in insertion order. Duplicates are not filtered out.
        /// </summary>
        public List<Job> dependents = new List<Job>();

        private bool _debug = false;
        public bool debug
        {
            get { return _debug; }
            // Any assignment, true or false, starts swWholeTime, which nothing else in this class
            // starts. For jobs whose debug was never set, wholeDurationMs therefore stays 0. The
            // null checks recreate any stopwatch that is null before it is used.
            set
            {
                _debug = value;
                if (swRunTime == null)
                {
                    swRunTime = new Stopwatch();
                }
                if (swWaitingTime == null)
                {
                    swWaitingTime = new Stopwatch();
                }
                if (swWholeTime == null)
                {
                    swWholeTime = new Stopwatch();
                }
                swWholeTime.Start();
            }
        }

        /// <summary>
        /// WasAborted flag is to let you know if the job was forcefully aborted and will never
        /// finish. Setting it to true marks the job as done.
        /// </summary>
        private bool? _wasAborted = false;
        public bool? wasAborted
        {
            get { return _wasAborted; }
            // Assigning true moves the job to DONE, which starts the completion stages, and then
            // calls the aborted handlers inline on the current thread. wasSuccess is left as it
            // is, so an aborted job whose wasSuccess is null fires neither the success nor the
            // failed stage. Assigning false or null only stores the value.
            set
            {
                bool initializedValue = true;
                _wasAborted = value;
                if ((_wasAborted ?? false) == initializedValue)
                {
                    state = State.DONE;
                    if (_OnJobAborted != null)
                    {
                        _OnJobAborted(this);
                    }
                }
            }
        }

        private bool? _wasSuccess = null;
        public bool? wasSuccess
        {
            get { return _wasSuccess; }
            // An error is logged only when the value changes to false, so repeated failures log
            // once. The value is stored in every case.
            set
            {
                if (_wasSuccess != value)
                {
                    if (value == false)
                    {
                        Debug.LogError("Marking job as failed: " + id + " " + (name ?? ""));
                    }
                }
                _wasSuccess = value;
            }
        }

        /// <summary>
        /// True only when the request (or mainThread, if the request is null) asks for the main
        /// thread and the caller is on another thread, meaning the work must be queued to main.
        /// </summary>
        protected bool NeedsAndIsntMainThread(bool? requestedMainThread = null)
        {
            if (requestedMainThread == null)
            {
                requestedMainThread = mainThread;
            }
            if (!(requestedMainThread ?? false))
            {
                return false;
            }
            return !BradazaManager.OnMainThread();
        }

        /// <summary>
        /// Mirror of NeedsAndIsntMainThread: true when side-thread work is requested but the caller
        /// is on the main thread. When both helpers return false, the caller is already on the
        /// right thread and the work runs inline.
        /// </summary>
        protected bool NeedsAndIsntSideThread(bool? requestedMainThread = null)
        {
            bool initializedValue = true;
            if (requestedMainThread == null)
            {
                requestedMainThread = mainThread;
            }
            if ((requestedMainThread ?? false) == initializedValue)
            {
                return false;
            }
            return BradazaManager.OnMainThread();
        }

        protected State _state = State.AVAILABLE;
        public State state
        {
            get { lock (_lock) { return _state; } }
            // Assigning the current value returns early, so each transition fires its effects
            // once. The new value and the decision to signal _complete are made under _lock.
            // OnJobStateChange, the stopwatches and the events run after that block, and the
            // handler receives the previous state.
            set
            {
                bool initializedValue = true;
                State _oldState = _state;
                bool shouldComplete = false;
                lock (_lock)
                {
                    if (_state == value)
                    {
                        return;
                    }
                    _oldState = _state;
                    _state = value;
                    if (_state == State.DONE)
                    {
                        shouldComplete = (_complete != null);
                    }
                }

                if (OnJobStateChange != null)
                {
                    OnJobStateChange(this, _oldState);
                }

                // Moving to RUNNING stops the wait clock and starts the run clock. OnJobStart goes
                // through EnqueueOrRun, so it runs on the job's thread and any exception it throws
                // is logged.
                if (value == State.RUNNING)  // could occur multiple times
                {
                    swWaitingTime.Stop();
                    swRunTime.Start();

                    if (OnJobStart != null)
                    {
                        EnqueueOrRun(new JobEventTrigger(OnJobStart.Invoke));
                    }
                }

                // DONE stops the clocks and writes the timestamp and the three durations into
                // jobRunData before the stages start, so completion handlers can read them.
                if (value == State.DONE)    // happens only once.
                {
                    swRunTime.Stop();
                    swWholeTime.Stop();
                    if (debug)
                    {
                        Debug.Log(
                            "Job:" + id + (!string.IsNullOrEmpty(name) ? " => " + name : "") +
                            " Status: " + (wasSuccess == initializedValue) +
                            " Main: " + (mainThread ? "Yes" : "No") + " Wait Time: " + swWaitingTime.ElapsedMilliseconds +
                            "ms, Run Time: " + swRunTime.ElapsedMilliseconds + "ms, Whole Time: " + swWholeTime.ElapsedMilliseconds + "ms"
                        );
                    }
                    jobRunData.completedDateTimeBinary = DateTime.UtcNow.ToBinary();
                    jobRunData.waitDurationMs = swWaitingTime.ElapsedMilliseconds;
                    jobRunData.runDurationMs = swRunTime.ElapsedMilliseconds;
                    jobRunData.wholeDurationMs = swWholeTime.ElapsedMilliseconds;
                    // Stages that run inline here finish before _complete is set, so a
                    // WaitForCompletion caller wakes only after them.
                    currentEventStage = JobEventStage.DoneSide; // call into events, dispatch events.
                    // shouldComplete was taken under the lock. An event created by
                    // WaitForCompletion after that point starts already signalled and does not
                    // need Set.
                    if (shouldComplete)
                    {
                        _complete.Set();    // used in main thread to wait for a job to be done
                    }
                }
            }
        }

        /// <summary>
        /// Per-event subscriber counts. They are incremented when a handler is stored and
        /// decremented in UpdateEventStage, always under _lock.
        /// </summary>
        private int jobDoneEventCounter
        {
            get { lock (_lock) { return _jobDoneEventCounter; } }
            set { lock (_lock) { _jobDoneEventCounter = value; } }
        }
        private int jobSuccessEventCounter
        {
            get { lock (_lock) { return _jobSuccessEventCounter; } }
            set { lock (_lock) { _jobSuccessEventCounter = value; } }
        }

        private int jobFailedEventCounter
        {
            get { lock (_lock) { return _jobFailedEventCounter; } }
            set { lock (_lock) { _jobFailedEventCounter = value; } }
        }
        private int jobFinallyEventCounter
        {
            get { lock (_lock) { return _jobFinallyEventCounter; } }
            set { lock (_lock) { _jobFinallyEventCounter = value; } }
        }

        private int jobPostFinallyEventCounter
        {
            get { lock (_lock) { return _jobPostFinallyEventCounter; } }
            set { lock (_lock) { _jobPostFinallyEventCounter = value; } }
        }

        /// <summary>
        /// Returns whether the stage has handlers; false makes the stage setter step on to the next
        /// stage. DoneSide handlers are always sent off the main thread, whatever mainThread says.
        /// </summary>
        private bool TriggerOnJobDoneSide()
        {
            var called = false;
            if (_OnJobDoneSide != null)
            {
                EnqueueOrRunAdvanceStage(_actionOnJobDoneSideAdvance, false);
                called = true;
            }
            return called;
        }
        /// <summary>
        /// DoneMain handlers always go to the main thread.
        /// </summary>
        private bool TriggerOnJobDoneMain()
        {
            var called = false;
            if (_OnJobDoneMain != null)
            {
                EnqueueOrRunAdvanceStage(_actionOnJobDoneMainAdvance, true);
                called = true;
            }
            return called;
        }
        // Note: have to do this AFTER OnJobDoneSide, OnJobDoneMain events trigger first
        private bool TriggerOnJobDone()
        {
            var called = false;
            if (_OnJobDone != null)
            {
                EnqueueOrRunAdvanceStage(_actionOnJobDoneAdvance, null);
                called = true;
            }
            return called;
        }
        /// <summary>
        /// Fires only for an explicit false. A null wasSuccess, as after an abort, skips this
        /// stage.
        /// </summary>
        private bool TriggerOnJobFailed()
        {
            if (_wasSuccess == false)
            {
                if (_OnJobFailed != null)
                {
                    EnqueueOrRunAdvanceStage(_actionOnJobFailedAdvance, null);
                    return true;
                }
            }
            return false;

        }
        /// <summary>
        /// Only an explicit true fires this stage.
        /// </summary>
        private bool TriggerOnJobSuccess()
        {
            bool initializedValue = true;
            if ((_wasSuccess ?? false) == initializedValue)
            {
                if (_OnJobSuccess != null)
                {
                    EnqueueOrRunAdvanceStage(_actionOnJobSuccessAdvance, null);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Fires whenever handlers exist, whatever the outcome was.
        /// </summary>
        private bool TriggerOnJobFinally()
        {
            if (_OnJobFinally != null)
            {
                EnqueueOrRunAdvanceStage(_actionOnJobFinallyAdvance, null);
                return true;
            }
            return false;
        }
        private bool TriggerOnJobPostFinally()
        {
            if (_OnJobPostFinally != null)
            {
                EnqueueOrRunAdvanceStage(_actionOnJobPostFinallyAdvance, null);
                return true;
            }
            return false;
        }

        /// <summary>
        /// With no stored handlers, the post-events are marked as already fired here. Otherwise the
        /// drain action is dispatched, and it sets the flag itself once the list is empty. This
        /// flag is what releases handlers held back by EnqueueOrRun.
        /// </summary>
        internal void TriggerOnPostEventsFired()
        {
            lock (_lock)
            {
                _postEventsFired = _OnPostEventsFired == null;
            }
            if (!_postEventsFired)
            {
                EnqueueOrRun(_actionOnPostEventsFired);
            }
        }

        /// <summary>
        /// Used when a job is assigned to a slot, but not put on the queue,
        /// this freezes it and allows you to set some values later via
        /// API.
        /// </summary>
        public virtual void Freeze()
        {
            // Only an AVAILABLE job is frozen; a job in any later state is left alone.
            if (state == State.AVAILABLE)
            {
                state = State.PENDING;
            }
            // otherwise it is already completed, queued or running, in which case it's too late for it.
        }

        /// <summary>
        /// Returns a frozen job to AVAILABLE. With runImmediate, the job runs inline only when the
        /// caller is already on the thread that mainThread asks for; otherwise it is left to the
        /// queue. Wakeup is called in every case, even after an inline run.
        /// </summary>
        public virtual void Thaw(bool runImmediate = false)
        {
            if (state == State.PENDING)
            {
                state = State.AVAILABLE;
            }
            if (function == null && state != State.DONE) // if we have no function, we only can be completed.
            {
                Debug.LogError("Thawing a job that has no function and it's state is not done");
            }

            if (runImmediate)
            {
                if (
                       (mainThread && BradazaManager.OnMainThread())
                    || (!mainThread && !BradazaManager.OnMainThread()))
                {
                    Run();
                }
            }
            MainQueue.Instance.Wakeup();
        }

        /// <summary>
        /// wasSuccess is set before state, so the stages started by DONE already see the outcome.
        /// </summary>
        public virtual void CompleteWithSuccess()
        {
            wasSuccess = true;
            state = State.DONE;
        }

        /// <summary>
        /// Same order as CompleteWithSuccess: the false outcome is stored first, so the Failed
        /// stage fires once DONE starts the chain.
        /// </summary>
        public virtual void CompleteWithFailure()
        {
            wasSuccess = false;
            state = State.DONE;
        }

        /// <summary>
        /// Marks the job aborted, which moves it to DONE through wasAborted and leaves wasSuccess
        /// unchanged.
        /// </summary>
        public virtual void Abort()
        {
            Debug.LogWarning("Aborting job: " + id + " => " + name);
            wasAborted = true;
        }

        /// <summary>
        /// Empty here; derived jobs can override it.
        /// </summary>
        public virtual void AbortDependencies()
        {
        }

        protected bool _dependsOnAbortsOnFailure = true;
        /// <summary>
        /// When a watch job has a dependent, it watches it for failure.
        /// Set to false if you watch the job and take action on whether it succeeds.
        /// </summary>
        public bool DoesFailedDependencyAbortParent
        {
            get { return _dependsOnAbortsOnFailure; }
            set { _dependsOnAbortsOnFailure = value; }
        }

        /// <summary>
        /// Adds a job that this job depends upon.
        /// </summary>
        public virtual void DependsOn(Job subJob)
        {
            // A null job is rejected with a warning. After the job is added, OnJobDependencyChange
            // fires synchronously on the caller's thread.
            if (subJob == null)
            {
                Debug.LogWarning("Asking to depend on a job that is null, rejecting");
                return;
            }
            dependents.Add(subJob);
            if (OnJobDependencyChange != null)
            {
                OnJobDependencyChange(this, subJob);
            }
        }

        // Allows more than one job to be made dependent at a time.
        public virtual void DependsOn(List<Job> subJobs)
        {
            // Adds each job in turn, so OnJobDependencyChange fires once per job and each null is
            // rejected on its own.
            foreach (Job job in subJobs)
            {
                DependsOn(job);
            }
        }

        /// <summary>
        /// With a delay of 500, this reads true until the wait clock reaches 500 ms; a delay of
        /// zero or less never delays. If the wait clock was never started, elapsed stays 0 and a
        /// positive delay keeps the job delayed.
        /// </summary>
        public bool IsDelayed
        {
            get
            {
                if (_delay <= 0)
                {
                    return false;
                }
                if (swWaitingTime.ElapsedMilliseconds < _delay)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// True while CompleteAfter still has unfinished jobs listed.
        /// </summary>
        public bool IsWaitingOn
        {
            get { lock (_lock) { bool rv = false; if (_waitingOn != null && _waitingOn.Count > 0) { rv = true; } return rv; } }
        }

        /// <summary>
        /// Returns the live list, which CompleteAfter's callbacks change under _lock. It is null
        /// until CompleteAfter is first called.
        /// </summary>
        public List<Job> waitingOn
        {
            get { return _waitingOn; }
        }

        private bool _waitingOnHasFailures = false;

        /// <summary>
        /// Pushes off the completion of this job to wait until all of the jobs
        /// in the list are complete.
        /// NOTE: this does NOT set it to dependent, all dependent operations must
        /// use the DependsOn not this API, as this API just waits for the completion
        /// <param name="abortOnFailure">
        /// if abortOnFailure is true (by default), the job aborts when one of the waited jobs fails.
        /// If it is false, the job completes with failure instead.
        /// </param>
        /// </summary>
        /// <param name="jobs"></param>
        public virtual void CompleteAfter(List<Job> jobs, bool abortOnFailure = true)
        {
            // Null entries are removed from the caller's list in place, walking backwards so
            // RemoveAt does not shift entries not yet visited. The remaining jobs join _waitingOn,
            // which keeps entries from earlier calls, so completion waits for all of them
            // together. Example: with three jobs where one fails, the handler that empties the
            // list sees a recorded failure, so the job aborts by default, or completes with
            // failure when abortOnFailure is false.
            for (var ii = jobs.Count - 1; ii >= 0; --ii)
            {
                var job = jobs[ii];
                if (job == null)
                {
                    Debug.LogWarning("Asking to add a null job to CompleteAfter, consider using a non-null job that is already completed, job: " + ((!string.IsNullOrEmpty(this.name)) ? this.name + " => " + this.id.ToString() : this.id.ToString()));
                    jobs.RemoveAt(ii);
                }
            }
            lock (_lock)
            {
                if (_waitingOn == null)
                {
                    _waitingOn = new List<Job>();
                }
                _waitingOn.AddRange(jobs);
            }
            // An empty list completes the job at once with success.
            if (jobs.Count <= 0)
            {
                CompleteWithSuccess();
            }
            else
            {
                foreach (var job in jobs)
                {
                    if (job == null)
                    {
                        Debug.LogError("Job is null in CompleteAfter call, you have an error somewhere, no job should be null, your job is: " + ((!string.IsNullOrEmpty(job.name)) ? job.name + " => " + job.id.ToString() : job.id.ToString()));
                        lock (_lock)
                        {
                            _waitingOnHasFailures = true;
                            _waitingOn.Remove(job);
                        }
                        continue;
                    }
                    // OnPostEventsFired runs after all of the awaited job's own stages. For a job
                    // already past them, the handler runs immediately, possibly inline in this
                    // loop, so this job can complete before CompleteAfter returns.
                    job.OnPostEventsFired += (a) =>
                    {
                        bool shouldComplete = false;
                        // An abort counts as a failure even though an aborted job's wasSuccess may
                        // be null.
                        if (a.wasSuccess == false || (a.wasAborted ?? false))
                        {
                            lock (_lock)
                            {
                                _waitingOnHasFailures = true;
                            }
                        }
                        lock (_lock)
                        {
                            _waitingOn.Remove(a);
                            if (_waitingOn.Count <= 0)
                            {
                                shouldComplete = true;
                            }
                        }
                        if (shouldComplete)
                        {
                            if (!_waitingOnHasFailures)
                            {
                                CompleteWithSuccess();             // if we never recorded a failure, report full success
                            }
                            else
                            {
                                if (!abortOnFailure)
                                {
                                    CompleteWithFailure();     // this way others can know why we couldn't run.
                                }
                                else
                                {
                                    Abort();
                                }
                            }
                        }
                    };
                }
            }
        }

        // Convenience function, pass a job object, rather than requiring list.
        public virtual void CompleteAfter(Job job)
        {
            // Always uses abortOnFailure true; the list overload lets the caller choose failure
            // instead.
            CompleteAfter(new List<Job>() { job }, true);
        }

        /// <summary>
        /// Runs the job's function, or starts its coroutine if it is yieldable.
        /// </summary>
        public virtual void Run()
        {
            // Under _lock, Run filters out reentry. A job with nothing to call returns if it is
            // DONE or RUNNING. A job with a real function that is already DONE or RUNNING logs a
            // warning and runs again. The RUNNING transition, including OnJobStateChange and any
            // inline OnJobStart, happens while _lock is still held.
            lock (_lock)
            {
                if (functionNoOp || function == null)
                {
                    if (_state == State.DONE)
                    {
                        return;
                    }
                }
                if (_state == State.DONE || _state == State.RUNNING)
                {
                    if (!functionNoOp && function != null)
                    {
                        Debug.LogWarning("Job: " + id + " => " + name + " state is: " + _state + " but being told to run now and function is NOT null");
                    }
                    else
                    {
                        return;
                    }
                }
                state = State.RUNNING;
            }

            if (!IsYieldable())
            {
                try
                {
                    // functionNoOp calls nothing and leaves wasSuccess untouched.
                    if (functionNoOp)
                    {
                    }
                    else
                    {
                        // A null function counts as success. A null result leaves wasSuccess as it
                        // was, so unless it was already set the job stays RUNNING until something
                        // completes it later, for example CompleteWithSuccess from another
                        // callback.
                        bool? result = function == null ? true : function(this);
                        if (result != null)
                        {
                            wasSuccess = result;
                        }
                    }
                }
                catch (ThreadAbortException tae)
                {
                    Debug.LogWarning("Thread was aborted, probably for shutdown");
                    Debug.LogException(tae);
                    wasSuccess = false;
                    // ResetAbort cancels the pending thread abort, so this thread keeps going and
                    // the job still reaches DONE.
                    Thread.ResetAbort();
                }
                catch (System.Exception e)
                {
                    // The job is marked failed, and the exception is logged rather than rethrown,
                    // so it never reaches the caller of Run.
                    Debug.LogError("Caught job exception, this is bad your job should not throw, instead catch it and return false! Job: " + id + " => " + (string.IsNullOrEmpty(name) ? "" : name));
                    Debug.LogException(e);
                    wasSuccess = false;
                }
                catch
                {   // Where we catch an inter-op exception, we get an actual crash and the job system never reports failure, but this shouldn't happen anymore...
                    Debug.LogError("Caught an exception which is likely a native exception that wasn't converted to a C# System.Exception in interop");
                    wasSuccess = false;
                }
                finally
                {
                    // DONE is set only once an outcome exists. Every catch sets false, so a job
                    // that throws always finishes.
                    if (wasSuccess != null)
                    {
                        state = State.DONE;
                    }
                }
            }
            else
            {
                // The coroutine path leaves the job RUNNING. Nothing here sets wasSuccess or DONE,
                // so completion has to come from outside Run.
                if (Application.isPlaying)
                {
                    functionAltContext.StartCoroutine(functionAlt(this));
                }
                else
                {
                    Debug.LogWarning("Editor coroutines aren't fully supported yet");
                    functionAltContext.StartCoroutine(functionAlt(this));
                    // functionAlt is called a second time here, and that separate enumerator is
                    // kept in enumerator.
                    enumerator = functionAlt(this);
                }
            }
        }

        /// <summary>
        /// A job counts as yieldable whenever functionAlt is set, even if function is also set; Run
        /// then does not call function.
        /// </summary>
        public bool IsYieldable()
        {
            return functionAlt != null;
        }

        /// <summary>
        /// Cannot be combined with OnJobDone currently
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public bool WaitForCompletion(int timeout = Timeout.Infinite)
        {
            // The event is created lazily under _lock and starts signalled if the job is already
            // DONE. The state setter decides whether to Set it under the same lock, so no
            // completion is missed between the two. The call returns false if the timeout, in
            // milliseconds, passes first.
            lock (_lock)
            {
                if (_complete == null)
                {
                    _complete = new ManualResetEvent(_state == State.DONE);
                }
            }
            return _complete.WaitOne(timeout);
        }

        protected JobEventStage _currentEventStage = JobEventStage.Unknown;
        internal JobEventStage currentEventStage
        {
            get { lock (_lock) { return _currentEventStage; } }
            // Setting a new stage fires that stage's handlers. A stage with nothing to fire is
            // skipped by adding one to the enum and storing it directly, without re-entering this
            // setter. Once a stage dispatches, the loop ends; its advance action later sets the
            // next stage, re-entering here inline or on the thread that ran it. Example: a
            // successful job with only OnJobFinally handlers steps through DoneSide, DoneMain,
            // Done, Success and Failed, then stops at Finally.
            set
            {
                lock (_lock)
                {
                    if (_currentEventStage == value)
                    {
                        return;
                    }
                    _currentEventStage = value;
                }

                if (value == JobEventStage.Unknown)
                {
                    return; // don't trigger anything here.  Used for resetting.
                }
                var found = false;
                while (!found) // if there are no bound events, we keep stepping through...
                {
                    if (value == JobEventStage.DoneSide)
                    {
                        found = TriggerOnJobDoneSide();
                    }
                    else if (value == JobEventStage.DoneMain)
                    {
                        found = TriggerOnJobDoneMain();
                    }
                    else if (value == JobEventStage.Done)
                    {
                        found = TriggerOnJobDone();
                    }
                    else if (value == JobEventStage.Success)
                    {
                        found = TriggerOnJobSuccess();
                    }
                    else if (value == JobEventStage.Failed)
                    {
                        found = TriggerOnJobFailed();
                    }
                    else if (value == JobEventStage.Finally)
                    {
                        found = TriggerOnJobFinally();
                    }
                    else if (value == JobEventStage.PostFinally)
                    {
                        found = TriggerOnJobPostFinally();
                    }
                    else if (value == JobEventStage.Finished)
                    {
                        // Finished always counts as found and ends the chain with the post-events
                        // dispatch.
                        found = true;
                        TriggerOnPostEventsFired();
                    }
                    else
                    {
                        // Only values outside the stage list reach this branch, and the loop stops
                        // there instead of stepping on.
                        Debug.LogError("Current Stage is: " + value);
                        break;
                    }
                    if (!found)
                    {
                        value = (JobEventStage)(((int)value) + 1); // advance to next value
                        lock (_lock)
                        {
                            _currentEventStage = value;
                        }
                    }
                }
            }
        }

        public delegate void JobDelegate(Job job);
        public delegate void JobDependencyChange(Job job, Job subJob);
        public delegate void JobStateChange(Job job, State previousState);
        protected delegate void JobEventTrigger(Job job);
        public delegate void JobAbortDependencies(Job job);
        public delegate void JobStarted(Job job);
        public delegate void JobDone(Job job);
        public delegate void JobDoneMain(Job job);
        public delegate void JobDoneSide(Job job);
        public delegate void JobSuccess(Job job);
        public delegate void JobFailed(Job job);
        public delegate void JobAborted(Job job);
        public delegate void JobFinally(Job job);
        public delegate void JobPostFinally(Job job);
        public delegate void JobEnqueued(Job job);
        public delegate void JobProgressUpdate(Job job);
        public delegate void JobPostEventsFired(Job job);

        /// <summary>
        /// Stages are advanced by adding one to their integer value, so the declaration order is
        /// the firing order and Finished must stay last.
        /// </summary>
        public enum JobEventStage
        {
            Unknown,

            DoneSide,
            DoneMain,
            Done,
            Success,
            Failed,
            Finally,
            PostFinally,

            Finished,
        };

        /// <summary>
        /// Backing stores for the public events below. Their custom add accessors decide whether a
        /// handler is stored or run late.
        /// </summary>
        private event JobDone _OnJobDone;
        private event JobDoneMain _OnJobDoneMain;
        private event JobDoneSide _OnJobDoneSide;
        private event JobSuccess _OnJobSuccess;
        private event JobFailed _OnJobFailed;
        private event JobAborted _OnJobAborted;
        private event JobFinally _OnJobFinally;
        private event JobPostFinally _OnJobPostFinally;
        private event JobEnqueued _OnJobEnqueued;
        private event JobProgressUpdate _OnJobProgress;
        
        /// <summary>
        /// Plain events fired with no late-subscribe handling: a handler added after the moment of
        /// firing is never called for it.
        /// </summary>
        public event JobStarted OnJobStart;
        public event JobStateChange OnJobStateChange;
        public event JobDependencyChange OnJobDependencyChange;
        public event JobEnqueued OnJobEnqueued;
        /// <summary>
        /// Its handlers run at the Finished stage. The drain action empties it, and EnqueueOrRun
        /// parks held-back late handlers here.
        /// </summary>
        private event JobPostEventsFired _OnPostEventsFired;
        /// <summary>
        /// Set under _lock once every post-events handler has run, those added while they ran
        /// included; a late handler is held back until then (Finished is set before they run).
        /// </summary>
        private bool _postEventsFired = false;
        /// <summary>
        /// Late subscribers are handled so they are not lost. If the job's post-events handlers
        /// have all run, the handler is run once right away, or queued to the right thread, and
        /// is not stored. Otherwise it is stored and fires with them.
        /// </summary>
        public event JobPostEventsFired OnPostEventsFired
        {
            // Both flags are read under the same lock the drain loop uses, so each handler is
            // either taken by that loop or run here, never both.
            add
            {
                if (value == null)
                {
                    return;
                }
                var fired = false;
                var postFired = false;
                lock (_lock)
                {
                    fired = (state == State.DONE);
                    postFired = _postEventsFired;
                    if (!fired || !postFired)
                    {
                        _OnPostEventsFired += value;
                    }
                }
                if (fired)
                {
                    if (postFired)
                    {
                        EnqueueOrRun(new JobEventTrigger(value.Invoke));
                    }
                }
            }
            remove
            {
                lock (_lock)
                {
                    _OnPostEventsFired -= value;
                }
            }
        }
        /// <summary>
        /// Fired synchronously on the caller's thread, with no routing.
        /// </summary>
        internal void TriggerJobEnqueued()
        {
            if (OnJobEnqueued != null)
            {
                OnJobEnqueued(this);
            }
        }
        // can be chained after 'OnJobDone'
        public event JobDone OnJobDone
        {
            // The same late-subscribe rule applies to the other completion events. Once the job is
            // DONE the handler is not stored; it runs once, after the job's events have fired, on
            // the thread the job asks for.
            add
            {
                if (value == null)
                {
                    return;
                }
                var done = false;
                lock (_lock)
                {
                    done = (state == State.DONE);
                    if (!done)
                    {
                        // Stored handlers are counted in jobDoneEventCounter. Adds to
                        // OnJobDoneMain and OnJobDoneSide count toward the same counter.
                        jobDoneEventCounter++;
                        _OnJobDone += value;
                    }
                }
                if (done)
                {
                    EnqueueOrRun(new JobEventTrigger(value.Invoke));
                }
            }
            remove
            {
                lock (_lock)
                {
                    _OnJobDone -= value;
                }
            }
        }
        public event JobDoneMain OnJobDoneMain
        {
            add
            {
                if (value == null)
                {
                    return;
                }
                var done = false;
                lock (_lock)
                {
                    done = (state == State.DONE);
                    if (!done)
                    {
                        jobDoneEventCounter++;
                        _OnJobDoneMain += value;
                    }
                }
                if (done)
                {
                    // Late DoneMain handlers go to the main thread, matching TriggerOnJobDoneMain.
                    EnqueueOrRun(new JobEventTrigger(value.Invoke), true);
                }
            }
            remove
            {
                lock (_lock)
                {
                    _OnJobDoneMain -= value;
                }
            }
        }
        public event JobDoneSide OnJobDoneSide
        {
            add
            {
                if (value == null)
                {
                    return;
                }
                var done = false;
                lock (_lock)
                {
                    done = (state == State.DONE);
                    if (!done)
                    {
                        jobDoneEventCounter++;
                        _OnJobDoneSide += value;
                    }
                }
                if (done)
                {
                    // Late DoneSide handlers go off the main thread, matching
                    // TriggerOnJobDoneSide.
                    EnqueueOrRun(new JobEventTrigger(value.Invoke), false);
                }
            }
            remove
            {
                lock (_lock)
                {
                    _OnJobDoneSide -= value;
                }
            }
        }
        /// <summary>
        /// Routes without an exception guard or hold-back. It is used for the post-events drain
        /// action, which with hold-back would be parked in the very list it is meant to drain.
        /// </summary>
        private void EnqueueOrRun(Action<Job> callback, bool? fireOnMain = null)
        {
            if (fireOnMain == null)
            {
                fireOnMain = mainThread;
            }
            if (NeedsAndIsntMainThread(fireOnMain))
            {
                MainQueue.Instance.EnqueueMainThreadEvent(callback, this);
            }
            else if (NeedsAndIsntSideThread(fireOnMain))
            {
                MainQueue.Instance.EnqueueThreadEvent(callback, this);
            }
            else
            {
                callback(this);
            }
        }
        /// <summary>
        /// Same routing as above, but the callback is wrapped so an exception in user code is
        /// logged instead of breaking the queue or the caller. A late handler of a DONE job whose
        /// completion events are still firing (maybe on another thread) waits until they have
        /// fired, so it does not overtake the handlers those events run.
        /// </summary>
        private void EnqueueOrRun(JobEventTrigger callback, bool ? fireOnMain = null, bool holdBack = true)
        {
            lock (_lock)
            {
                // The parked wrapper re-enters with holdBack false, so when the drain loop runs
                // it, it dispatches instead of parking again.
                if (holdBack && _state == State.DONE && !_postEventsFired)
                {
                    _OnPostEventsFired += (job) => EnqueueOrRun(callback, fireOnMain, false);
                    return;
                }
            }
            if (fireOnMain == null)
            {
                fireOnMain = mainThread;
            }
            if (NeedsAndIsntMainThread(fireOnMain))
            {
                MainQueue.Instance.EnqueueMainThreadEvent(() => {
                    try
                    {
                        callback(this);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }
                });
            }
            else if (NeedsAndIsntSideThread(fireOnMain))
            {
                MainQueue.Instance.EnqueueThreadEvent(() => {
                    try
                    {
                        callback(this);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }
                });
            }
            else
            {
                try
                {
                    callback(this);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
        /// <summary>
        /// Routing for the stage advance actions. Each action guards its handlers' exceptions and
        /// moves the stage itself, so the next stage starts on whichever thread ran this one,
        /// unless that stage routes again.
        /// </summary>
        private void EnqueueOrRunAdvanceStage(Action<Job> callback, bool ? fireOnMain = null)
        {
            if (fireOnMain == null)
            {
                fireOnMain = mainThread;
            }
            if (NeedsAndIsntMainThread(fireOnMain))
            {
                MainQueue.Instance.EnqueueMainThreadEvent(callback, this);
            }
            else if (NeedsAndIsntSideThread(fireOnMain))
            {
                MainQueue.Instance.EnqueueThreadEvent(callback, this);
            }
            else
            {
                callback(this);
            }
        }
        /// <summary>
        /// Variant that takes a bare trigger plus its delegate type. The callback is guarded, and
        /// UpdateEventStage(t) runs after it on the same thread even when the callback throws.
        /// </summary>
        private void EnqueueOrRunAdvanceStage(JobEventTrigger callback, Type t, bool? fireOnMain = null)
        {
            if (fireOnMain == null)
            {
                fireOnMain = mainThread;
            }
            if (NeedsAndIsntMainThread(fireOnMain))
            {
                MainQueue.Instance.EnqueueMainThreadEvent(() => {
                    try
                    {
                        callback(this);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }
                    UpdateEventStage(t);
                });
            }
            else if (NeedsAndIsntSideThread(fireOnMain))
            {
                MainQueue.Instance.EnqueueThreadEvent(() => {
                    try
                    {
                        callback(this);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }
                    UpdateEventStage(t);
                });
            }
            else
            {
                try
                {
                    callback(this);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
                UpdateEventStage(t);
            }
        }
        /// <summary>
        /// Maps the delegate type of the stage that just ran to the next stage and sets it, which
        /// fires that stage. Failed always follows Success, and the Failed trigger then skips
        /// itself unless wasSuccess is false.
        /// </summary>
        private void UpdateEventStage(Type t)
        {
            if (t == typeof(JobDoneSide))
            {
                currentEventStage = JobEventStage.DoneMain;
            }
            else if (t == typeof(JobDoneMain))
            {
                currentEventStage = JobEventStage.Done;
            }
            else if (t == typeof(JobDone))
            {
                jobDoneEventCounter--;
                currentEventStage = JobEventStage.Success;
            }
            else if (t == typeof(JobSuccess))
            {
                jobSuccessEventCounter--;
                currentEventStage = JobEventStage.Failed;
            }
            else if (t == typeof(JobFailed))
            {
                jobFailedEventCounter--;
                currentEventStage = JobEventStage.Finally;
            }
            else if (t == typeof(JobFinally))
            {
                jobFinallyEventCounter--;
                currentEventStage = JobEventStage.PostFinally;
            }
            else if (t == typeof(JobPostFinally))
            {
                jobPostFinallyEventCounter--;
                currentEventStage = JobEventStage.Finished;
            }
            else
            {
                // An unknown type logs a warning and leaves the stage where it is, so no later
                // stage fires.
                Debug.LogWarning("unknown stage: " + t + " for job: " + (!string.IsNullOrEmpty(name) ? name : id.ToString()));
            }
        }

        /// <summary>
        /// Steps one stage forward. The setter then fires that stage or skips past empty ones.
        /// </summary>
        private void AdvanceEventStage()
        {
            currentEventStage = (JobEventStage)(((int)currentEventStage) + 1);
        }
        public event JobSuccess OnJobSuccess
        {
            add
            {
                bool initializedValue = true;
                if (value == null)
                {
                    return;
                }
                var done = false;
                lock (_lock)
                {
                    done = (state == State.DONE);
                    if (!done)
                    {
                        jobSuccessEventCounter++;
                        _OnJobSuccess += value;
                    }
                }
                if (done)
                {
                    // A late success handler runs only when the job succeeded; otherwise it is
                    // dropped, not stored.
                    if ((_wasSuccess ?? false) == initializedValue)
                    {
                        EnqueueOrRun(new JobEventTrigger(value.Invoke));
                    }
                }
            }
            remove
            {
                lock (_lock)
                {
                    _OnJobSuccess -= value;
                }
            }
        }
        public event JobFailed OnJobFailed
        {
            add
            {
                if (value == null)
                {
                    return;
                }
                var done = false;
                lock (_lock)
                {
                    done = (state == State.DONE);
                    if (!done)
                    {
                        jobFailedEventCounter++;
                        _OnJobFailed += value;
                    }
                }
                if (done)
                {
                    // A late failure handler runs only for an explicit false.
                    if (_wasSuccess == false)
                    {
                        EnqueueOrRun(new JobEventTrigger(value.Invoke));
                    }
                }
            }
            remove
            {
                lock (_lock)
                {
                    _OnJobFailed -= value;
                }
            }
        }
        public event JobAborted OnJobAborted
        {
            add
            {
                bool initializedValue = true;
                if (value == null)
                {
                    return;
                }
                var done = false;
                lock (_lock)
                {
                    done = (state == State.DONE);
                    if (!done)
                    {
                        _OnJobAborted += value;
                    }
                }
                // A late abort handler runs only if the job was aborted. It is routed by
                // mainThread but without EnqueueOrRun's hold-back or exception guard.
                if (done)
                {
                    if ((_wasAborted ?? false) == initializedValue)
                    {
                        if (NeedsAndIsntMainThread())
                        {
                            MainQueue.Instance.EnqueueMainThreadEvent(() => { value(this); });
                        }
                        else if (NeedsAndIsntSideThread())
                        {
                            MainQueue.Instance.EnqueueThreadEvent(() => { value(this); });
                        }
                        else
                        {
                            value(this);
                        }
                    }
                }
            }
            remove
            {
                lock (_lock)
                {
                    _OnJobAborted -= value;
                }
            }
        }
        public event JobFinally OnJobFinally
        {
            add
            {
                if (value == null)
                {
                    return;
                }
                var done = false;
                lock (_lock)
                {
                    done = (state == State.DONE);
                    if (!done)
                    {
                        jobFinallyEventCounter++;
                        _OnJobFinally += value;
                    }
                }
                if (done)
                {
                    // Late finally handlers run whatever the outcome was.
                    EnqueueOrRun(new JobEventTrigger(value.Invoke));
                }
            }
            remove
            {
                lock (_lock)
                {
                    _OnJobFinally -= value;
                }
            }
        }
        public event JobPostFinally OnJobPostFinally
        {
            add
            {
                if (value == null)
                {
                    return;
                }
                var done = false;
                lock (_lock)
                {
                    done = (state == State.DONE);
                    if (!done)
                    {
                        jobPostFinallyEventCounter++;
                        _OnJobPostFinally += value;
                    }
                }
                if (done)
                {
                    EnqueueOrRun(new JobEventTrigger(value.Invoke));
                }
            }
            remove
            {
                lock (_lock)
                {
                    _OnJobPostFinally -= value;
                }
            }
        }

        public event JobProgressUpdate OnJobProgress
        {
            add
            {
                if (value == null)
                {
                    return;
                }
                var done = false;
                lock (_lock)
                {
                    done = (state == State.DONE);
                    if (!done)
                    {
                        _OnJobProgress += value;
                    }
                }
                // A DONE job gets one progress call right away, routed like the step setters, and
                // the handler is not kept.
                if (done)
                {                   
                    if (NeedsAndIsntMainThread())
                    {
                        MainQueue.Instance.EnqueueMainThreadEvent(() => { value(this); });
                    }
                    else if (NeedsAndIsntSideThread())
                    {
                        MainQueue.Instance.EnqueueThreadEvent(() => { value(this); });
                    }
                    else
                    {
                        value(this);
                    }
                }
            }
            remove
            {
                lock (_lock)
                {
                    _OnJobProgress -= value;
                }
            }
        }

        // Used in unity editor mode
        internal IEnumerator enumerator = null;
        /// <summary>
        /// Created on demand by WaitForCompletion and set by the state setter when the job reaches
        /// DONE.
        /// </summary>
        protected ManualResetEvent _complete = null;
        /// <summary>
        /// Return values: true means success, false means failure, and null leaves the job RUNNING.
        /// </summary>
        public Func<Job, bool?> function = null;
        /// <summary>
        /// When set, Run starts this as a coroutine on functionAltContext instead of calling
        /// function.
        /// </summary>
        public Func<Job, IEnumerator> functionAlt = null;
        public MonoBehaviour functionAltContext = null;
        /// <summary>
        /// Makes Run skip calling function; the job still moves to RUNNING.
        /// </summary>
        public bool functionNoOp = false;

        /// <summary>
        /// In this class, PENDING comes only from Freeze, and AVAILABLE is both the initial state
        /// and the one Thaw returns to.
        /// </summary>
        public enum State
        {
            PENDING,
            AVAILABLE,
            RUNNING,
            DONE
        };

        /// <summary>
        /// This nested name hides System.Exception inside Job, which is why the catches here spell
        /// out System.Exception.
        /// </summary>
        public class Exception : System.Exception
        {
            public Exception(string message) : base(message) { }
            public Exception(string message, Exception inner) : base(message, inner) { }
        }

        /// <summary>
        /// Compares ids only. For example, the two shared already-successful jobs both carry id 1
        /// and compare equal.
        /// </summary>
        public bool Equals(Job x, Job y)
        {
            return (x.id == y.id);
        }

        /// <summary>
        /// A null job hashes to 0; any other hashes by id, consistent with Equals.
        /// </summary>
        public int GetHashCode(Job obj)
        {
            if (obj == null)
            {
                return (0);
            }
            return obj.id.GetHashCode();
        }

        /// <summary>
        /// Returns a new WaitForJob for this job on every call.
        /// </summary>
        public WaitForJob WaitUntilDone()
        {
            return new WaitForJob(this);
        }

        private int _jobDoneEventCounter = 0;
        private int _jobSuccessEventCounter = 0;
        private int _jobFailedEventCounter = 0;
        private int _jobFinallyEventCounter = 0;
        private int _jobPostFinallyEventCounter = 0;

        /// <summary>
        /// The first construction fills the shared static actions. Every construction draws a new
        /// id and stamps the queued time as a UTC DateTime binary.
        /// </summary>
        public Job()
        {
            if (!_delegatesInitialized)
            {
                _delegatesInitialized = true;
                _actionOnJobDoneSide = delegate (Job job)
                {
                    if (job._OnJobDoneSide != null)
                    {
                        job._OnJobDoneSide(job);
                    }
                };
                // Drains the post-events list. It takes the handlers and clears the list under
                // _lock, runs them outside the lock, and repeats so handlers added meanwhile also
                // run. The fired flag becomes true only on the pass that finds the list empty, and
                // from then on held-back and late handlers stop being parked.
                _actionOnPostEventsFired = delegate (Job job)
                {
                    while (true)
                    {
                        JobPostEventsFired handlers;
                        lock (job._lock)
                        {
                            handlers = job._OnPostEventsFired;
                            job._OnPostEventsFired = null;
                            job._postEventsFired = handlers == null;
                        }
                        if (handlers == null)
                        {
                            break;
                        }
                        handlers(job);
                    }
                };

                _actionOnJobDoneMain = delegate (Job job)
                {
                    if (job._OnJobDoneMain != null)
                    {
                        job._OnJobDoneMain(job);
                    }
                };
                _actionOnJobDone = delegate (Job job)
                {
                    if (job._OnJobDone != null)
                    {
                        job._OnJobDone(job);
                    }
                };
                _actionOnJobSuccess = delegate (Job job)
                {
                    if (job._OnJobSuccess != null)
                    {
                        job._OnJobSuccess(job);
                    }
                };
                _actionOnJobFailed = delegate (Job job)
                {
                    if (job._OnJobFailed != null)
                    {
                        job._OnJobFailed(job);
                    }
                };

                _actionOnJobFinally = delegate (Job job)
                {
                    if (job._OnJobFinally != null)
                    {
                        job._OnJobFinally(job);
                    }
                };

                _actionOnJobPostFinally = delegate (Job job)
                {
                    if (job._OnJobPostFinally != null)
                    {
                        job._OnJobPostFinally(job);
                    }
                };

                _actionOnJobDoneSideAdvance = delegate (Job job)
                {
                    if (job._OnJobDoneSide != null)
                    {
                        try
                        {
                            job._OnJobDoneSide(job);
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                    job.UpdateEventStage(typeof(JobDoneSide));
                };
                _actionOnJobDoneMainAdvance = delegate (Job job)
                {
                    if (job._OnJobDoneMain != null)
                    {
                        try
                        {
                            job._OnJobDoneMain(job);
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                    job.UpdateEventStage(typeof(JobDoneMain));
                };
                _actionOnJobDoneAdvance = delegate (Job job)
                {
                    if (job._OnJobDone != null)
                    {
                        try
                        {
                            job._OnJobDone(job);
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                    job.UpdateEventStage(typeof(JobDone));
                };
                _actionOnJobSuccessAdvance = delegate (Job job)
                {
                    if (job._OnJobSuccess != null)
                    {
                        try
                        {
                            job._OnJobSuccess(job);
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                    job.UpdateEventStage(typeof(JobSuccess));
                };
                _actionOnJobFailedAdvance = delegate (Job job)
                {
                    if (job._OnJobFailed != null)
                    {
                        try
                        {
                            job._OnJobFailed(job);
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                    job.UpdateEventStage(typeof(JobFailed));
                };

                _actionOnJobFinallyAdvance = delegate (Job job)
                {
                    if (job._OnJobFinally != null)
                    {
                        try
                        {
                            job._OnJobFinally(job);
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                    job.UpdateEventStage(typeof(JobFinally));
                };

                _actionOnJobPostFinallyAdvance = delegate (Job job)
                {
                    if (job._OnJobPostFinally != null)
                    {
                        try
                        {
                            job._OnJobPostFinally(job);
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                    job.UpdateEventStage(typeof(JobPostFinally));
                };
            }

            // Interlocked, so constructors running at the same time never share an id.
            _id = Interlocked.Increment(ref _globalId);
            jobRunData.queuedDateTimeBinary = DateTime.UtcNow.ToBinary();
        }
    };
};
