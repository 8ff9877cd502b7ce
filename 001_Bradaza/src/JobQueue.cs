/*
 * Schedules Job objects onto a pool of worker threads and onto a coroutine on Unity's main thread,
 * and keeps each job waiting until its dependencies have finished. Push files a job into the
 * side-thread or main-thread list. Each worker's Run loop and the main-thread RunMain coroutine
 * call RunOne, which uses Pop to pick the first job whose state, waits and dependency histories
 * allow it and moves it to the running list. When a job finishes, OnJobInQueuePostFinally records
 * a JobHistory in the static _done table, which later Pop calls consult and PruneHistories trims.
 * One static _lock guards the lists, the event queue and the history, and _hasWork wakes sleeping
 * workers; Start, or StartThreaded plus StartMain with fallbackMainThreadContext set, must run
 * before jobs execute.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Bradaza.Utils;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Bradaza {
  public class JobQueue {
    /// <summary>
    /// Static, so every JobQueue instance shares this one lock. Code that already holds it takes it
    /// again, as when CancelJobChainReal calls CancelJobChain or StopAndClear calls Clear, which
    /// Monitor permits on the same thread.
    /// </summary>
    private static readonly object _lock       = new object();
    private static readonly object _lockDone   = new object();
    /// <summary>
    /// Completion history keyed by job id, static and so shared across instances. Pop reads it to
    /// decide whether dependencies are met, and entries stay until PruneHistories or a clear drops
    /// them.
    /// </summary>
    private static          Dictionary<int, JobHistory> _done = new Dictionary<int, JobHistory>(131072);
    protected static        object   _lockCoroutines = new object();
    /// <summary>
    /// Read by Pop without the lock; while it is set Pop hands out nothing, though jobs already
    /// running carry on.
    /// </summary>
    protected volatile      bool     _isPaused       = false;
    private                 JobHistory _jh;

    public bool IsPaused {
      get { return _isPaused; }
    }

    /// <summary>
    /// -1 means unset; the constructor replaces it with a count derived from the processor count,
    /// and StartThreaded starts this many workers.
    /// </summary>
    internal int MaxThreads = -1;
    internal int MinThreads = -1;

    protected List<Thread> _threads = new List<Thread>();

    /// <summary>
    /// _jobs holds jobs for worker threads and _jobsMainThread jobs for the main-thread loop; Pop
    /// chooses between them by which thread is calling.
    /// </summary>
    protected List<Job> _jobs                   = new List<Job>(100);
    protected List<Job> _jobsMainThread         = new List<Job>(100);
    /// <summary>
    /// Hosts the coroutine started by StartMainReal and is lent to yieldable main-thread jobs that
    /// Push finds without their own context.
    /// </summary>
    internal  MonoBehaviour fallbackMainThreadContext = null;
    protected Coroutine     mainCoroutine = null;

    /// <summary>
    /// Starts unsignalled. Pushing a side job, worker events, completions and Resume signal it, so
    /// workers blocked in WaitOne(_sleepDuration) wake early.
    /// </summary>
    protected ManualResetEvent _hasWork = new ManualResetEvent(false);

    /// <summary>
    /// Jobs handed out by Pop and not yet recorded as finished; OnJobInQueuePostFinally removes
    /// them.
    /// </summary>
    protected List<Job> _jobsRunning = new List<Job>();

    /// <summary>
    /// Sums waiting and running jobs without taking _lock, so it is a snapshot that can drift while
    /// other threads push or pop.
    /// </summary>
    public int Count {
      get {
        int c = _jobs.Count + _jobsMainThread.Count + _jobsRunning.Count;
        return c;
      }
    }

    public float MaxDurationOnMainThread {
      get { return _maxDurationOnMainThread; }
      set { _maxDurationOnMainThread = value; }
    }

    /// <summary>
    /// One queued callback: the constructors set either action or actionJob with its job, and
    /// mainThread decides whether the main-thread loop or a worker runs it.
    /// </summary>
    internal struct JobQueuedEvent {
      public System.Action         action;
      public System.Action<Job>    actionJob;
      public Job                   job;
      public bool                  mainThread;

      public JobQueuedEvent(System.Action a, bool main) {
        action     = a;
        actionJob  = null;
        job        = null;
        mainThread = main;
      }

      public JobQueuedEvent(System.Action<Job> a, Job job, bool main) {
        action     = null;
        actionJob  = a;
        this.job   = job;
        mainThread = main;
      }
    }

    /// <summary>
    /// Record of a finished job kept in _done. Equality, hashing and ordering all use id alone, so
    /// two histories with the same id compare equal whatever their other fields.
    /// </summary>
    internal struct JobHistory : IEqualityComparer<JobHistory>, IComparable<JobHistory> {
      public int          id;
      public string       name;
      /// <summary>
      /// Epoch.Current() at completion, measured with Epoch.SecondsElapsed in PruneHistories.
      /// </summary>
      public int          timestamp;
      private bool _success;
      public bool         success {
        get {return _success;}
        set {
          // Logs only when a stored true flips to false; a new struct starts false, so assigning
          // false to it logs nothing.
          if (_success != value && !value) {
            UnityEngine.Debug.LogError("JobHistory being marked as failue: " + id + " " + name);
          }
          _success = value;
        }
      }
      public JobRunData jobRunData;

      /// <summary>
      /// Ascending by id: 3 against 7 gives -1, 7 against 3 gives 1, equal ids give 0.
      /// </summary>
      public int CompareTo(JobHistory other) {
        if (id == other.id) return 0;
        if (id <= other.id) return -1;
        return 1;
      }

      public bool Equals(JobHistory x, JobHistory y) {
        return x.id == y.id;
      }

      public int GetHashCode(JobHistory obj) {
        return obj.id.GetHashCode();
      }

      public void Debug() {

        UnityEngine.Debug.Log("JobHistory: " + id + " => " + name + " success: " + success);
      }

    }

    /// <summary>
    /// One shared FIFO of callbacks for both the main thread and the workers; RunEnqueuedEvents
    /// drains only the leading run whose mainThread flag matches the caller.
    /// </summary>
    private List<JobQueuedEvent> _eventsPending = new List<JobQueuedEvent>();

    /// <summary>
    /// Yieldable jobs by id, registered by RunOne and stepped by AdvanceCoroutines outside play
    /// mode; completion removes the entry.
    /// </summary>
    protected Dictionary<int, Job> _coroutines = new Dictionary<int, Job>();
    /// <summary>
    /// Milliseconds a worker sleeps in WaitOne after finding no job; a Set ends the wait sooner.
    /// </summary>
    protected int _sleepDuration         = 5000;
    protected int _maxShutdownTime       = 1000;
    /// <summary>
    /// Milliseconds of job work RunMain allows in one frame before yielding.
    /// </summary>
    protected float _maxDurationOnMainThread = 10;
    /// <summary>
    /// Shared by every loop of this instance: clearing it ends the worker Run loops and RunMain
    /// after their current pass.
    /// </summary>
    internal  volatile bool run           = true;
    /// <summary>
    /// Seconds a history must age before PruneHistories may drop it.
    /// </summary>
    protected int _maxJobHistoryDuration = 120;
    protected volatile bool _isShutdown      = false;

    protected Stopwatch _swMainThreadTimer = new Stopwatch();
    protected Stopwatch _swAdvance         = new Stopwatch();


    /// <summary>
    /// Derives thread counts from SystemInfo.processorCount: above 4 cores it takes half, otherwise
    /// all, then subtracts one with a floor of 2, and MinThreads is capped to that. With 8 cores:
    /// 8/2=4, minus 1 gives 3 workers, and MinThreads drops from 8 to 3. With 4 cores: 4-1=3. With
    /// 2 cores: 1, raised to 2.
    /// </summary>
    internal JobQueue() {
      if (MinThreads <= 0) {
        MinThreads = SystemInfo.processorCount;
      }

      if (MaxThreads <= 0) {
        if (SystemInfo.processorCount > 4) {
          MaxThreads = SystemInfo.processorCount / 2;
        }
        else {
          MaxThreads = SystemInfo.processorCount;
        }
        

        MaxThreads--;
        if (MaxThreads < 2) {
          MaxThreads = 2;
        }
      }

      if (MinThreads > MaxThreads) {
        MinThreads = MaxThreads;
      }
      else if (MaxThreads < MinThreads) {
        MaxThreads =  MinThreads;
      }
      UnityEngine.Debug.Log("JobQueue is using: " + MaxThreads 
                            + " type: "            + SystemInfo.processorType 
                            + " at: "              + SystemInfo.processorFrequency 
                            + " env says: "        + Environment.ProcessorCount); 
    }

    
    ~JobQueue() { }

    /// <summary>
    /// Files the job under _lock in the list chosen by job.mainThread and attaches the optional
    /// callback to OnJobDone. It also hooks OnJobInQueuePostFinally so that completion is recorded
    /// in _done. Returns job.id, the value that other jobs' dependents are matched against.
    /// </summary>
    public int Push(Job job, Job.JobDone callback = null) {
      if (callback != null) {
        job.OnJobDone += callback;
      }

      job.OnJobPostFinally += OnJobInQueuePostFinally;

      bool lockSuccess = false;
      bool isMain      = job.mainThread;
      // A yieldable main-thread job with no context borrows fallbackMainThreadContext, which is
      // still null here if it has not been assigned yet.
      if (isMain) {
        if (job.IsYieldable() && job.functionAltContext == null) {
          job.functionAltContext = fallbackMainThreadContext;
        }
      }

      try {
        // Monitor.Enter with a ref flag lets the finally block release the lock only when it was
        // really taken.
        Monitor.Enter(_lock, ref lockSuccess);
        if (lockSuccess) {
          if (!isMain) {
            _jobs.Add(job);
          }
          else {
            _jobsMainThread.Add(job);
          }
        }
        else {
          UnityEngine.Debug.LogWarning("Failed to acquire lock!");
        }
      } finally {
        if (lockSuccess) {
          Monitor.Exit(_lock);
          // Only side jobs wake the workers; RunMain polls the main-thread list every frame
          // instead.
          if (!isMain) {
            _hasWork.Set();
          }
        }
        else {
          UnityEngine.Debug.LogWarning("Failed to acquire lock!");
        }
      }

      job.TriggerJobEnqueued();
      job.StartWaitingTime();

      return job.id;
    }

    /// <summary>
    /// Takes the first ready job from the calling thread's list and moves it to _jobsRunning. A job
    /// with the wrong state, waits, a delay or unmet dependencies goes back to the end and the next
    /// is tried. One call examines at most listCount+1 jobs before returning null. A job already in
    /// state DONE is returned without being run so that RunOne can finish it. Returns null while
    /// paused.
    /// </summary>
    protected Job Pop() {
      if (_isPaused) {
        return null;
      }

      Job job     = null;
      bool useMain = false;
      if (BradazaManager.OnMainThread()) {
        useMain = true;
      }

      var currentJobList = _jobs;
      if (useMain) {
        currentJobList = _jobsMainThread;
      }

      int c = 0;
      int listCount = 0;
      // The count is sampled once and bounds the retry loop, even if other threads add jobs
      // meanwhile.
      lock (JobQueue._lock) {
        listCount = currentJobList.Count;
        if (currentJobList.Count <= 0) {
          return null;
        }
      }

      while (job == null && c <= listCount) {
        c++;
          
        // The job is removed under the lock and examined outside it, so other threads can pop in
        // parallel. IsAnalyzing marks it as taken until it is either requeued or moved to
        // _jobsRunning.
        lock (_lock) {
          int i = 0;
          for (; i < currentJobList.Count; i++) {
            job = currentJobList[i];
            if (job == null) {
              UnityEngine.Debug.LogWarning("Your jobs queue is out of sync!");
              continue;
            }

            if (job.IsAnalyzing) {
              job = null;
              continue;
            }

            job.IsAnalyzing = true;
            currentJobList.RemoveAt(i);
            break;
          }
        }

        // DONE jobs skip the readiness checks and are not added to _jobsRunning.
        if (job != null && job.state == Job.State.DONE) {
          job.IsAnalyzing = false;
          return job;
        }

        bool runJob = job != null;
        if(runJob && job.state != Job.State.AVAILABLE) {
          runJob = false;
        }

        if (runJob) 
          if (job.IsWaitingOn || job.IsDelayed) {
            runJob = false;
          }

        //this fetches the history object and then if it wasn't successful it aborts
        if (runJob && job.dependents.Count > 0) {
          JobHistory jh;

          bool gotValue = false;

          foreach (var depJob in job.dependents) {
            if (depJob.id <= 0) {
              UnityEngine.Debug.LogError("SubJob id: " + depJob.id + " done List: " + _done.Count);
            }

            // The AlreadySuccessfulJob marker counts as a finished, successful dependency without
            // a _done lookup.
            if (depJob.id == Job.AlreadySuccessfulJob.id) {
              runJob = true;
              continue;
            }

            lock (_lock) {
              gotValue = _done.TryGetValue(depJob.id, out jh);
            }

            // A dependency with no history yet is unfinished, so the job waits. With
            // DoesFailedDependencyAbortParent set, a failed dependency aborts this job and ends
            // the scan. Without it, any finished dependency counts as met, whether it succeeded or
            // not.
            if (gotValue) {
              if (job.DoesFailedDependencyAbortParent) {
                runJob = jh.success;
                if (!jh.success) {
                  UnityEngine.Debug.LogError(
                    "Job: " + job.id + ((job.name == null) ? "" : " " + job.name) +
                    " depends on: " + depJob.id + ((depJob.name == null) ? "" : " " + depJob.name) +
                    " but job failed");
                  jh.Debug();
                  job.Abort();
                  break;
                }
              }
              else {
                runJob = true;
              }
            }
            else {
              runJob = false;
            }

            if (runJob == false) {
              break;
            }
          }
        }

        // Requeued at the end, not the front, so the next pass looks at other jobs first: list
        // [A,B] with A blocked becomes [B,A], and B is tried next.
        if (runJob == false) {
          lock (_lock) {
            if (job != null) {
              job.IsAnalyzing = false;
              currentJobList.Add(job);
            }
          }

          job = null;
        }
        else {
          // Listed as running before it is returned, which is what Count, AbortAllJobs and
          // PruneHistories see while it executes.
          lock (_lock) {
            job.IsAnalyzing = false;
            _jobsRunning.Add(job);
          }
        }
      }

      return job;
    }

    protected Job PopB() {

      bool inEditor = true;
      Job job     = null;
      var currentJobList = _jobs;
      if (BradazaManager.OnMainThread()) {
        currentJobList = _jobsMainThread;
      }

      lock (_lock) {
        if (!_isPaused && currentJobList.Count > 0) {
          int count = currentJobList.Count;
          for (int i = 0; i < count; i++) {
            job = currentJobList[i];
            bool runJob = true;
            if (job.state == Job.State.DONE) {
              currentJobList.RemoveAt(i);
              if (job.wasAborted == true && inEditor) {

                job.wasAborted = true;
              }
              else {
                OnJobInQueuePostFinally(job);
              }
            }
            
            if (job.state != Job.State.AVAILABLE) {
              runJob = false;
            }

            if (job.IsWaitingOn || job.IsDelayed) {
              runJob = false;
            }

            if (runJob && job.dependents.Count > 0) {
              foreach (var depJob in job.dependents) {
                if (depJob.id <= 0) {
                  UnityEngine.Debug.LogError("SubJob id: " + depJob.id + " done List: " + _done.Count);
                }

                if (depJob.id == Job.AlreadySuccessfulJob.id) {
                  runJob = true;
                  continue;
                }

                if (_done.TryGetValue(depJob.id, out _jh)) {
                  if (job.DoesFailedDependencyAbortParent) {
                    runJob = _jh.success;
                    if (!_jh.success) {
                      UnityEngine.Debug.LogError(
                        "Job: " + job.id + ((job.name == null) ? "" : " " + job.name) +
                        " depends on: " + depJob.id + ((depJob.name == null) ? "" : " " + depJob.name) +
                        " but job failed");
                      _jh.Debug();
                      job.Abort();
                      break;
                    }
                  }
                  else {
                    runJob = true;
                  }
                }
                else {
                  runJob = false;
                }

                if (runJob == false) {
                  break;
                }
              }
            }

            if (runJob == false) {
              job = null;
              continue;
            }

            _jobsRunning.Add(job);
            currentJobList.RemoveAt(i);
            break;
          }
        }
      }

      return job;
    }

    /// <summary>
    /// Main-thread events do not signal _hasWork, since RunMain polls every frame.
    /// </summary>
    internal void EnqueueMainThreadEvent(System.Action<Job> a, Job job) {
      lock (_lock) {
        _eventsPending.Add(new JobQueuedEvent(a, job, true));
      }
    }

    /// <summary>
    /// Worker events signal _hasWork so a sleeping worker picks them up now rather than after
    /// _sleepDuration.
    /// </summary>
    internal void EnqueueThreadEvent(System.Action<Job> a, Job job) {
      lock (_lock) {
        _eventsPending.Add(new JobQueuedEvent(a, job, false));
        _hasWork.Set();
      }
    }

    internal void EnqueueMainThreadEvent(System.Action a) {
      lock (_lock) {
        _eventsPending.Add(new JobQueuedEvent(a, true));
      }
    }

    internal void EnqueueThreadEvent(System.Action a) {
      lock (_lock) {
        _eventsPending.Add(new JobQueuedEvent(a, false));
        _hasWork.Set();
      }
    }

    /// <summary>
    /// Wakes any worker blocked in Run without queuing anything.
    /// </summary>
    internal void Wakeup() {
      _hasWork.Set();
    }
    
    protected class PendingEvent {
      
    }

    /// <summary>
    /// Scratch list reused by each RunEnqueuedEvents call; it is only touched while _lock is held.
    /// </summary>
    private List<JobQueuedEvent> events = new List<JobQueuedEvent>(1024);
    /// <summary>
    /// Runs the leading events whose mainThread flag equals the argument and stops at the first
    /// that differs, which keeps order across the two kinds. Example: pending [main, main, side,
    /// main] with true runs two events and leaves [side, main], returning true; a worker then runs
    /// the side event next. Returns whether any events remain.
    /// </summary>
    protected bool RunEnqueuedEvents(bool mainThread) {
      bool hasMore = false;

      lock (_lock) {
        events.Clear();

        int count = _eventsPending.Count;
        if (count <= 0) {
          return false;
        }
        int eventCount = 0;

        for (int i = 0; i < count; i++) {
          var ev = _eventsPending[i];

          if (ev.mainThread != mainThread) {
            break;
          }

          events.Add(ev);
          eventCount++;
        }

        if (eventCount > 0) {
          _eventsPending.RemoveRange(0, eventCount);
        }
        hasMore = _eventsPending.Count > 0;

        // Callbacks run while _lock is still held, so Push and Pop on other threads wait for them.
        // A callback that enqueues again re-enters the lock on this thread.
        if (events.Count > 0) {
          foreach (var ev in events) {
            if (ev.action != null) {
              ev.action();
            }

            if (ev.actionJob != null) {
              ev.actionJob(ev.job);
            }
          }

          // Signals after running events so that workers look for work again.
          _hasWork.Set();
        }
      }

      return hasMore;
    }

    /// <summary>
    /// Milliseconds AdvanceCoroutines waits after finding no job before it polls again.
    /// </summary>
    protected float _maxCycles = 100;
    /// <summary>
    /// Main-thread loop run as a coroutine. Each pass runs main-thread events and one job, and
    /// keeps going within the same frame until the stopwatch passes _maxDurationOnMainThread. It
    /// yields at once when no job ran. Example: with the 10 ms default and 3 ms jobs, the fourth
    /// job brings the timer to 12 ms, and the loop yields to the next frame.
    /// </summary>
    internal IEnumerator RunMain() {
      this._isShutdown = false;

      _swMainThreadTimer.Reset();
      while (run) {
        if (!_swMainThreadTimer.IsRunning) {
          _swMainThreadTimer.Start();
        }

        var remainingNumber = RunEnqueuedEvents(true); // main thread only
        if (RunOne()) {
          if (_swMainThreadTimer.ElapsedMilliseconds > _maxDurationOnMainThread) {
            _swMainThreadTimer.Reset();
            yield return null;
          }
        } else {
          // Reset also stops the stopwatch, so the next pass times from zero again.
          _swMainThreadTimer.Reset();
          yield return null;
        }
      }
    }

    /// <summary>
    /// Stops Pop from handing out jobs; events and jobs already running continue.
    /// </summary>
    public void Pause() {
      _isPaused = true;
    }

    /// <summary>
    /// Signals _hasWork so that workers waiting up to _sleepDuration resume at once.
    /// </summary>
    public void Resume() {
      _isPaused = false;
      _hasWork.Set();
    }

    /// <summary>
    /// Worker loop, one per thread started by StartThreaded. It runs pending worker events and one
    /// job, blocks on _hasWork when no job was available, and trims histories through
    /// PruneHistories, which throttles itself. Exceptions are logged and the loop continues; only
    /// clearing run ends it.
    /// </summary>
    internal void Run() {
      _isShutdown = false;
      while (run) {
        try {
          // Reset before looking for work, not after finding none: a Set that lands between an
          // empty look and the Reset would be lost and the work left for _sleepDuration.
          _hasWork.Reset();
          if (RunEnqueuedEvents(false)) {}

          if (RunOne() == false) {
            _hasWork.WaitOne(_sleepDuration);
          }

          PruneHistories();
        }
        catch (ThreadAbortException) {
          UnityEngine.Debug.Log("Job thread was aborted, this is ok");
          run = false;
        }
        catch (Exception ex) {
          UnityEngine.Debug.LogError("Caught exception while running side thread loop");
          UnityEngine.Debug.LogException(ex);
        }
      }
    }

    private bool _startedMainThread = false;
    private bool _startedThreaded   = false;
    /// <summary>
    /// Starts MaxThreads workers once; later calls return until Stop clears _startedThreaded.
    /// MinThreads is adjusted here but does not size the pool.
    /// </summary>
    internal void StartThreaded() {
      if (_startedThreaded) {
        return;
      }

      run = true;

      if (MinThreads <= 0) {
        MinThreads = 1;
      }

      if (MaxThreads < 1) {
        MaxThreads = 1;
      }

      for (int i = 0; i < MaxThreads; i++) {
        var thread = new Thread(Run);
        thread.Priority     = System.Threading.ThreadPriority.Normal;
        _threads.Add(thread);
        thread.Start();
      }
      _startedThreaded   = true;
    }

    /// <summary>
    /// Starts the main-thread coroutine once. From another thread it hands StartMainReal to
    /// TALSALIODispatcher.Invoke, because Unity's StartCoroutine belongs on the main thread.
    /// </summary>
    internal void StartMain() {
      if (_startedMainThread) {
        return;
      }

      if (BradazaManager.OnMainThread()) {
        StartMainReal();
      }
      else {
        TALSALIODispatcher.Invoke(() => {
          StartMainReal();
        }, true);
      }
    }

    /// <summary>
    /// Throws if fallbackMainThreadContext is null; otherwise it keeps the Coroutine handle so that
    /// Stop can end it.
    /// </summary>
    private void StartMainReal() {
      run = true;
      if (this.fallbackMainThreadContext == null) {
        throw new System.Exception("context must not be null to start main");
      }
      mainCoroutine      = this.fallbackMainThreadContext.StartCoroutine(RunMain());
      _startedMainThread = true;
    }

    /// <summary>
    /// run is set before either start, so loops launched after an earlier Stop do not exit at once.
    /// </summary>
    internal void Start() {
      run = true;
      StartThreaded();
      StartMain();
    }
    
    /// <summary>
    /// Drives the queue by hand while Application.isPlaying is false: it runs main-thread events
    /// and one job, then steps each registered yieldable job by one MoveNext. Once a call finds no
    /// job, polling pauses for _maxCycles (100 ms). After that, each call polls until another one
    /// finds nothing.
    /// </summary>
    internal void AdvanceCoroutines() {
      if (Application.isPlaying) {
        return;
      }

      
      if (_swAdvance.IsRunning == false || _swAdvance.ElapsedMilliseconds > _maxCycles) {
        RunEnqueuedEvents(true);

        if (RunOne() == false) {
          _swAdvance.Reset();
          _swAdvance.Start();
        }
      }

      if (_coroutines.Count <= 0) {
        return;
      }

      lock (_lock) {
        // Enumerates a copy because entries may be removed while stepping, and collects finished
        // ids to remove after the loop.
        foreach (var kpv in new List<KeyValuePair<int, Job>>(_coroutines)) {
          if (kpv.Value.enumerator == null) {
            continue;
          }

          if (kpv.Value.enumerator.MoveNext() == false) {
            _coroutinesToRemove.Add(kpv.Key);
          }
        }

        foreach (var id in _coroutinesToRemove) {
          if (_coroutines.ContainsKey(id)) {
            _coroutines.Remove(id);
          }
        }

        _coroutinesToRemove.Clear();
      }
    }

    /// <summary>
    /// Does nothing once shutdown has completed. Wakes sleeping threads, joins each for up to
    /// _maxShutdownTime (1000 ms) and wakes again any that do not end; such a thread ends after
    /// its current job. The calling thread is skipped because joining itself would never return.
    /// </summary>
    internal void Stop() {
      UnityEngine.Debug.LogWarning("JobQueue.Stop, _isShutdown: " + _isShutdown);
      if (_isShutdown) {
        return;
      }

      run = false;
      _hasWork.Set();
      foreach (var thread in _threads) {
        if (thread != null) {
          if (Thread.CurrentThread.ManagedThreadId == thread.ManagedThreadId) {
            UnityEngine.Debug.LogWarning("Asking to join thread of self, ignoring");
            continue;
          }

          if (thread.Join(_maxShutdownTime) == false) {
            UnityEngine.Debug.LogWarning("Thread took too long to shutdown: " + _maxShutdownTime + " it ends after its current job");
            _hasWork.Set();
          }
        }
      }
      
      // The coroutine is stopped through fallbackMainThreadContext, the object that started it.
      if(mainCoroutine != null) {
        this.fallbackMainThreadContext.StopCoroutine(mainCoroutine);
      }
      // Clearing the started flags lets a later Start launch fresh threads and a new coroutine.
      _startedThreaded   = false;
      _startedMainThread = false;
      _isShutdown = true;
    }

    /// <summary>
    /// Drops waiting jobs and the history, but leaves running jobs, pending events and coroutine
    /// entries. Since _done is static, the histories of every instance are cleared.
    /// </summary>
    public void Clear() {
      lock (_lock) {
        _jobs.Clear();
        _jobsMainThread.Clear();
        _done.Clear();
      }
    }

    /// <summary>
    /// run is cleared under the lock before Stop so that no loop begins another pass. Once Stop
    /// returns, PurgeQueues also empties running jobs, events and coroutines.
    /// </summary>
    internal void StopAndClear() {
      lock (_lock) {
        run = false;
        Clear();
      }
      Stop();
      lock (_lock) {
        PurgeQueues();
      }
    }

    /// <summary>
    /// Caller holds _lock; empties every list and table, including the static history.
    /// </summary>
    protected void PurgeQueues() {
      _jobs.Clear();
      _jobsMainThread.Clear();
      _jobsRunning.Clear();
      _done.Clear();
      _eventsPending.Clear();
      _coroutines.Clear();
    }

    /// <summary>
    /// Logs each list's ids, aborts every waiting and running job from a snapshot list, then purges
    /// all queues and histories, all while holding _lock.
    /// </summary>
    public void AbortAllJobs() {
      UnityEngine.Debug.Log("Aborting All Jobs: " + ((this.fallbackMainThreadContext == null) ? "no context" : this.fallbackMainThreadContext.name));
      lock (_lock) {
        var abortJobs = new List<Job>();
        abortJobs.AddRange(_jobs);
        abortJobs.AddRange(_jobsMainThread);
        abortJobs.AddRange(_jobsRunning);

        foreach (var job in _jobs) {
          UnityEngine.Debug.Log("Job is in _jobs: " + ((job == null) ? "null" : job.id.ToString()));
        }
        foreach (var job in _jobsMainThread) {
          UnityEngine.Debug.Log("Job is in _jobsMainThread: " + ((job == null) ? "null" : job.id.ToString()));
        }
        foreach (var job in _jobsRunning) {
          UnityEngine.Debug.Log("Job is in _jobsRunning: " + ((job == null) ? "null" : job.id.ToString()));
        }

        foreach (var job in abortJobs) {
          if (job != null) {
            job.Abort();
          }
        }
        
        abortJobs.Clear();
        PurgeQueues();
      }
    }

    /// <summary>
    /// Pops one job and runs it on the calling thread. Returns false only when Pop found nothing,
    /// which tells Run to sleep and RunMain to yield.
    /// </summary>
    protected bool RunOne() {
      bool inEditor = true;

      var job = Pop();

      if (job == null) {
        return false;
      }

      // A DONE job that was aborted is dropped with no history entry; any other DONE job is
      // recorded through OnJobInQueuePostFinally.
      if (job.state == Job.State.DONE) {
        if (job.wasAborted == true && inEditor) {

          job.wasAborted = true;
        }
        else {
          OnJobInQueuePostFinally(job);
        }
        return true;
      }

      // Registered before Run so that AdvanceCoroutines can step it; Dictionary.Add throws if the
      // id is already present.
      if (job.IsYieldable()) {
        lock (_lock) {
          _coroutines.Add(job.id, job);
        }
      }

      job.Run();

      return true;
    }

    /// <summary>
    /// Completion hook that Push attaches to every job. It records a JobHistory unless one already
    /// exists for the id, and it removes the job from _jobsRunning and _coroutines. Setting
    /// _hasWork afterwards wakes workers so that jobs depending on this one are checked again.
    /// Exceptions are logged, not rethrown.
    /// </summary>
    protected void OnJobInQueuePostFinally(Job job) {
      try {
        if (job.id <= 0) {
          UnityEngine.Debug.LogError("Job completed but id is 0???");
        }

        JobHistory jh = new JobHistory();
        jh.id         = job.id;
        jh.name       = job.name;
        jh.timestamp  = Epoch.Current();
        jh.success    = (job.wasSuccess == true);
        jh.jobRunData = job.jobRunData;
        lock (_lock) {
          if (!_done.ContainsKey(job.id)) {
            _done[jh.id] = jh;
          }

          _jobsRunning.Remove(job);
          _coroutines.Remove(job.id);
        }

        _hasWork.Set();
      } catch (Exception ex) {
        UnityEngine.Debug.LogError("Caught exception in OnJobInQueuePostFinally, this is bad you need to catch your exceptions in your job and not allow it to bubble to the queue");
        UnityEngine.Debug.LogException(ex);
      }
    }

    /// <summary>
    /// Aborts and removes every queued job that lists the given job in dependents, then repeats for
    /// each removed job, so the whole chain of dependants goes. Running jobs are not touched.
    /// Example: C depends on B and B on A; cancelling A removes B, and the recursion then removes
    /// C.
    /// </summary>
    public void CancelJobChain(Job job) {
      UnityEngine.Debug.Log("Canceling job chain: " + job.id);
      lock (_lock) {
        CancelJobChainReal(job);
      }
    }

    private void CancelJobChainReal(Job cancelJob) {
      var removeList = new List<Job>();
      // Walks backwards so that RemoveAt does not shift unvisited entries. Removed jobs leave the
      // lists before the recursion, so a cycle cannot be visited twice.
      for (int i = _jobs.Count - 1; i >= 0; i--) {
        var job = _jobs[i];
        if (job.dependents.Contains(cancelJob)) {
          job.Abort();
          _jobs.RemoveAt(i);
          removeList.Add(job);
        }
      }

      for (int i = _jobsMainThread.Count - 1; i >= 0; i--) {
        var job = _jobsMainThread[i];
        if (job.dependents.Contains(cancelJob)) {
          job.Abort();
          _jobsMainThread.RemoveAt(i);
          removeList.Add(job);
        }
      }

      foreach (var job in removeList) {
        CancelJobChain(job);
      }
    }

    private int _lastPrune = 0;
    private int _maxPruneTimeout = 120;
    private List<int> _pruneIds = new List<int>();
    /// <summary>
    /// Runs at most once per _maxPruneTimeout (120 s), unless forced or never run before. It drops
    /// histories at least _maxJobHistoryDuration (120 s) old that no queued or running job names in
    /// dependents or waitingOn. Example: a 130 s old history for id 7 is removed unless some job
    /// still lists job 7; a 60 s old one is kept.
    /// </summary>
    internal void PruneHistories(bool force = false) {
      lock (_lock) {
        if (!force) {
          if (_lastPrune != 0) {
            if (Epoch.SecondsElapsed(_lastPrune) <= _maxPruneTimeout) {
              return;
            }
          }
        }

        foreach (var kpv in _done) {
          var history = kpv.Value;
          int elapsed = Epoch.SecondsElapsed(history.timestamp);
          if (elapsed < _maxJobHistoryDuration) {
            continue;
          }

          // see if the job still has dependents
          bool found = false;
          // i picks the list: 0 for side jobs, 1 for main-thread jobs, 2 for running jobs.
          for (int i = 0; found == false && i < 3; i++) {
            List<Job> jobList = null;
            if (i == 0) {
              jobList = _jobs;
            }
            else if (i == 1) {
              jobList = _jobsMainThread;
            }
            else {
              jobList = _jobsRunning;
            }

            for (int j = 0; found == false && j < jobList.Count; j++) {
              var job = jobList[j];
              if (job.dependents != null) {
                foreach (var dep in job.dependents) {
                  if (dep.id == history.id) {
                    found = true;
                    break;
                  }
                }
              }

              if (found) {
                break;
              }

              if (job.waitingOn != null) {
                foreach (var dep in job.waitingOn) {
                  if (dep.id == history.id) {
                    found = true;
                    break;
                  }
                }
              }
            }
          }

          if (found) {
            continue;
          }

          // Ids are collected here and removed after the foreach, since removing from a Dictionary
          // while enumerating it throws.
          _pruneIds.Add(history.id);
        }

        if (_pruneIds.Count > 0) {
          foreach (var id in _pruneIds) {
            _done.Remove(id);
          }

          _pruneIds.Clear();
        }

        // Records the prune time even when nothing was removed, which restarts the 120 s throttle.
        _lastPrune = Epoch.Current();
      }
    }

    /// <summary>
    /// Logs counts, every waiting job with its waitingOn and dependents, running jobs, pending
    /// event kinds and histories, all under _lock so that they form one snapshot.
    /// </summary>
    internal void Debug() {
      lock (JobQueue._lock) {
        UnityEngine.Debug.Log("Main Jobs: " + _jobsMainThread.Count + " Side Jobs: " + _jobs.Count + " Running Jobs: " + _jobsRunning.Count + " history: " + JobQueue._done.Count + " events: " + _eventsPending.Count);
        foreach (var job in _jobsMainThread) {
          UnityEngine.Debug.Log("Main Job: " + job.id + " => " + ((job.name == null) ? "" : job.name) + " state: " + job.state);

          if (job.waitingOn != null) {
            foreach (var waitingForJob in job.waitingOn) {
              UnityEngine.Debug.Log("    waiting: " + waitingForJob.id + " => " + ((waitingForJob.name == null) ? "" : waitingForJob.name) + " state: " + waitingForJob.state);
            }
          }

          if (job.dependents != null) {
            foreach (var dependent in job.dependents) {
              UnityEngine.Debug.Log("    depends: " + dependent.id + " => " + ((dependent.name == null) ? "" : dependent.name) + " state: " + dependent.state);
            }
          }
        }

        foreach (var job in _jobs) {
          UnityEngine.Debug.Log("Side Job: " + job.id + " => " + ((job.name == null) ? "" : job.name) + " state: " + job.state);
          if (job.waitingOn != null) {
            foreach (var waitingForJob in job.waitingOn) {
              UnityEngine.Debug.Log("    waiting: " + waitingForJob.id + " => " + ((waitingForJob.name == null) ? "" : waitingForJob.name) + " state: " + waitingForJob.state);
            }
          }

          if (job.dependents != null) {
            foreach (var dependent in job.dependents) {
              UnityEngine.Debug.Log("    depends: " + dependent.id + " => " + ((dependent.name == null) ? "" : dependent.name) + " state: " + dependent.state);
            }
          }
        }

        foreach (var job in _jobsRunning) {
          UnityEngine.Debug.Log("Running Job: " + job.id + " => " + ((job.name == null) ? "" : job.name) + " state: " + job.state + " event stage: " + job.currentEventStage);
        }

        foreach (var ev in _eventsPending) {
          UnityEngine.Debug.Log("Event: " + ev.mainThread);
        }

        foreach (var kpv in _done) {
          var jh = kpv.Value;
          UnityEngine.Debug.Log("History: " + jh.id + " => " + jh.name + " success: " + jh.success);
        }
      }
    }
    
    /// <summary>
    /// Describes the state of a job queue and its hierarchy
    /// </summary>
    [Serializable]
    internal class JobTreeNode
    {
      /// <summary>
      /// Where the job was found when the snapshot was taken.
      /// </summary>
      public enum Queue
      {
        Main,
        Side,
        Running,
        Done
      }

      public int jobId;
      public string name;
      public Job.State jobStatus;
      public Job.JobEventStage eventStage;
      public bool successful;
      public Queue jobQueue;
      public JobRunData jobRunData;
      /// <summary>
      /// inclusiveMs adds the run time of all descendants; exclusiveMs covers this job alone.
      /// </summary>
      public float inclusiveMs;
      public float exclusiveMs;

      /// <summary>
      /// Start and end of the span covering this job and its descendants, stored as
      /// DateTime.ToBinary values.
      /// </summary>
      public long minDateTimeBinary;
      public long maxDateTimeBinary;

      public bool hasParent = false;
      public List<JobTreeNode> childJobNodes = new List<JobTreeNode>();
      
      /// <summary>
      /// Recursively sums run time: exclusiveMs is the job's own runDurationMs, and inclusiveMs
      /// adds each child's inclusive time. Its span starts from its queued and completed times,
      /// widens to cover the children, then widens the parent's span through the ref arguments.
      /// Example: a 5 ms job with children of 3 ms and 2 ms gives exclusive 5 and inclusive 10.
      /// </summary>
      public float CalculateTiming(ref DateTime parentMinDateTime, ref DateTime parentMaxDateTime)
      {
        exclusiveMs = inclusiveMs = jobRunData.runDurationMs;
        
        var minDateTime = DateTime.FromBinary(jobRunData.queuedDateTimeBinary);
        var maxDateTime = DateTime.FromBinary(jobRunData.completedDateTimeBinary);
        foreach (var childJobNode in childJobNodes)
        {
          inclusiveMs += childJobNode.CalculateTiming(ref minDateTime, ref maxDateTime);
        }

        if (minDateTime < parentMinDateTime)
        {
          parentMinDateTime = minDateTime;
        }

        if (maxDateTime > parentMaxDateTime)
        {
          parentMaxDateTime = maxDateTime;
        }
        
        minDateTimeBinary = minDateTime.ToBinary();
        maxDateTimeBinary = maxDateTime.ToBinary();

        return inclusiveMs;
      }
    }

    [Serializable]
    internal class JobTreeRoot
    {
      public List<JobTreeNode> rootNodes = new List<JobTreeNode>();
      
      /// <summary>
      /// Seeds each root's span with its own queued and completed times before recursing; the node
      /// fields keep the widened span, while these locals are discarded.
      /// </summary>
      public void CalculateTiming()
      {
        foreach (var rootNode in rootNodes)
        {
          var minDateTime = DateTime.FromBinary(rootNode.jobRunData.queuedDateTimeBinary);
          var maxDateTime = DateTime.FromBinary(rootNode.jobRunData.completedDateTimeBinary);
          rootNode.CalculateTiming(ref minDateTime, ref maxDateTime);
        }
      }

      /// <summary>
      /// Turns the flat node list into trees. Nodes are keyed by jobId, and a repeated id keeps the
      /// last node. Each node whose jobRunData.parentJobId matches another node becomes that node's
      /// child, and the rest become roots. A parent id absent from the snapshot leaves the node as
      /// a root, and timing is then computed.
      /// </summary>
      public void ProcessTree()
      {
        var jobIdToNode = new Dictionary<int, JobTreeNode>();
        foreach (var root in rootNodes)
        {
          jobIdToNode[root.jobId] = root;
        }
        
        rootNodes.Clear();

        foreach (var jobNode in jobIdToNode.Values)
        {
          if (jobIdToNode.ContainsKey(jobNode.jobRunData.parentJobId))
          {
            // this node has a parent job, so add it to that node's children
            var parentNode = jobIdToNode[jobNode.jobRunData.parentJobId];
            parentNode.childJobNodes.Add(jobNode);
            jobNode.hasParent = true;
          }
        }

        // now loop over the job nodes and add all nodes without a parent as root nodes
        foreach (var jobNode in jobIdToNode.Values)
        {
          if (!jobNode.hasParent)
          {
            rootNodes.Add(jobNode);
          }
        }
        
        CalculateTiming();
      }
    }
    /// <summary>
    /// Builds a flat snapshot under _lock with one node per waiting, running and recorded job, in
    /// that order. successful comes from the history for finished jobs and is false otherwise.
    /// Nodes have no children until ProcessTree links them.
    /// </summary>
    internal JobTreeRoot GetJobRunData() {
      lock (JobQueue._lock) {
        JobTreeRoot jobTree = new JobTreeRoot();

        AddJobsToTree(jobTree, _jobsMainThread, JobTreeNode.Queue.Main);
        AddJobsToTree(jobTree, _jobs, JobTreeNode.Queue.Side);
        AddJobsToTree(jobTree, _jobsRunning, JobTreeNode.Queue.Running);
       
        foreach (var kpv in _done) {
          var jh = kpv.Value;
          var node = new JobTreeNode();
          node.jobId = kpv.Key;
          node.jobQueue = JobTreeNode.Queue.Done;
          node.jobStatus = Job.State.DONE;
          node.eventStage = Job.JobEventStage.Finished;
          node.successful = jh.success;
          node.name = jh.name;
          node.jobRunData = jh.jobRunData;
          
          jobTree.rootNodes.Add(node);
        }

        return jobTree;
      }
    }

    /// <summary>
    /// Copies id, name, state, event stage and run data from each job into a new node marked
    /// unsuccessful.
    /// </summary>
    private void AddJobsToTree(JobTreeRoot jobTree, List<Job> jobList, JobTreeNode.Queue jobQueue)
    {
      foreach (var job in jobList){
        var node = new JobTreeNode();
        node.jobId = job.id;
        node.name = job.name;
        node.jobQueue = jobQueue;
        node.jobStatus = job.state;
        node.eventStage = job.currentEventStage;
        node.successful = false;
        node.jobRunData = job.jobRunData;
        jobTree.rootNodes.Add(node);
      }
    }

    /// <summary>
    /// Scratch ids for AdvanceCoroutines, filled and cleared under _lock.
    /// </summary>
    private List<int> _coroutinesToRemove = new List<int>();
  }
}
