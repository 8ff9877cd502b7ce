/*
 * Moves work requests between managed code and a native layer on background threads. RequestTask
 * puts a task on the static PushQueue and wakes a single push thread, which pops tasks in chunks,
 * calls the start method for each task's operation type (mostly Fetch or Send) and records the
 * task in the static TaskList under its task id. Pull threads block in the native layer until an
 * id completes, look the task up in TaskList, run the matching completion method and then drop the
 * entry. PushQueue is guarded by _lockPush and TaskList by _lockTaskList. StartThreads must run
 * before queued work moves, and Restart stops and joins the old threads before it starts new ones.
 */
#pragma warning disable 0168  //warning CS0168: The variable 'catchVar' is declared but never used

using System;
using System.Collections.Generic;
using System.Threading;

using UnityEngine;

using static Bradaza.Shop;
using Bradaza.Legacy;
using Bradaza.Core;
using Bradaza.Asset;
using Bradaza.Net;

using Bradaza.FileFormats;
using static Bradaza.Net.LoginJob;
using static Bradaza.Net.RemoteLoginJob;
using static Bradaza.Net.RegisterRemoteJob;
using static Bradaza.Net.ForgotPasswordJob;
using static Bradaza.Net.PingJob;
using static Bradaza.Net.GetClosetJob;
using static Bradaza.Net.GetAppGUIDsJob;
using static Bradaza.Asset.AssetUtility;
using Bradaza.Utils;


namespace Bradaza.Core {
/// <summary>
/// Singleton holding the worker threads and their settings; the two work collections and their
/// locks are static, so every instance shares them.
/// </summary>
[Serializable]
[ExecuteInEditMode]
class InterOpQueueManager : SingletonSimple<InterOpQueueManager>
{
    public string Custom;
    /// <summary>
    /// Tasks waiting to be started, popped from index 0; only touched under _lockPush.
    /// </summary>
    protected static List<InterOpEventArgs> PushQueue = new List<InterOpEventArgs>();
    /// <summary>
    /// Started tasks awaiting completion, keyed by the native task id the pull threads receive. A
    /// GenerateMorphableRequest task is stored once under each id in its TaskIdList, so several
    /// keys can map to the same task. Only touched under _lockTaskList.
    /// </summary>
    protected static Dictionary<LLAPI.TaskType, InterOpEventArgs> TaskList = new Dictionary<LLAPI.TaskType, InterOpEventArgs>();

    /// <summary>
    /// Guards PushQueue and ItemsInQueue.
    /// </summary>
    protected static object _lockPush = new object();
    /// <summary>
    /// Held only while StartPullThreads rebuilds the PullThreads list.
    /// </summary>
    protected static object _lock = new object();
    /// <summary>
    /// Guards TaskList; held across a start call and its registration so a pull thread cannot look
    /// up an id before it is stored.
    /// </summary>
    protected static object _lockTaskList = new object();

    protected Thread PollingThread;
    protected Thread PushThread;

    [NonSerialized]
    private static bool IsQuitting = false;

    /// <summary>
    /// Most tasks one push pass will start before it reports that more may remain; see
    /// ProcessPushQueue's return value.
    /// </summary>
    public int ProcessingChunkSize = 5000;
    /// <summary>
    /// Count of queued tasks, raised in RequestTask and lowered in PopPushTask, both under
    /// _lockPush.
    /// </summary>
    public int ItemsInQueue = 0;

    /// <summary>
    /// Milliseconds a pull thread waits in the native layer per call before it rechecks its run
    /// flag.
    /// </summary>
    protected int _maxBlockTime = 1000;
    /// <summary>
    /// Milliseconds each Join waits when threads are stopped.
    /// </summary>
    protected int _maxJoinTime = 5000;

    /// <summary>
    /// Milliseconds the push thread waits for a wake when a pass ends with the queue empty.
    /// </summary>
    protected int _pushSleepTime = 2000;

    /// <summary>
    /// Loop flags read by the worker threads; volatile so a write from another thread is seen by
    /// the loops without a lock.
    /// </summary>
    private volatile bool _runPullThreads = false;
    private volatile bool _runPushThread = false;

    /// <summary>
    /// Created unsignalled; RequestTask and the stop paths set it to end the push thread's wait
    /// early.
    /// </summary>
    protected ManualResetEvent _hasPushWork = new ManualResetEvent(false);

    protected List<Thread> PullThreads = new List<Thread>();
    /// <summary>
    /// Pull thread count, -1 until StartPullThreads picks it from the processor count on its first
    /// run; later starts reuse that value.
    /// </summary>
    protected int _maxPullThreads = -1;

    /// <summary>
    /// Checks Exists first so shutdown does not create the singleton; ShutdownGracefully only
    /// signals and wakes the threads and does not join them.
    /// </summary>
    public static void ShutdownLocalThreads(){
        if(SingletonSimple<InterOpQueueManager>.Exists()){
            SingletonSimple<InterOpQueueManager>.Instance.ShutdownGracefully();
        }
    }

    /// <summary>
    /// Stops a multi threaded polling thread 
    /// </summary>
    private void StopPullThreads(bool join = false)
    {
        // Cleared before any join so each pull loop leaves at its next flag check, which comes
        // after its current native wait returns.
        _runPullThreads = false;
        if (PullThreads.Count > 0)
        {
            foreach (var t in PullThreads)
            {
                if(join){
                    // A pull thread can sit in the native wait for up to _maxBlockTime, so this
                    // join may take that long unless bradaza_event_wake_all ran first, as
                    // StopThreads does.
                    t.Join(_maxJoinTime);
                }
                if (t.ThreadState != ThreadState.Stopped)
                {
                    // Only logs; the thread is not forced to stop.
                    Debug.LogWarning("Pull thread is still running, it should have exited cleanly by now");
                }
            }
            // The list is cleared even when a thread is still running, so such a thread is no
            // longer tracked here.
            PullThreads.Clear();
        }
    }

    private void StopPushThread(bool join = false)
    {
        
        _runPushThread = false;
        if (PushThread != null)
        {
            // Ends the push thread's wait so it sees the cleared flag at its loop check instead of
            // after up to _pushSleepTime (2000 ms).
            WakePushThread();
            if(join){
                PushThread.Join(_maxJoinTime);
            }
            if (PushThread.ThreadState != ThreadState.Stopped)
            {
                Debug.LogWarning("Push thread is still running, it should have exited cleanly by now");
            }
            // The reference is dropped even if the thread is still running, so StartPushThread
            // will not warn about it.
            PushThread = null;
        }
    }

    // The push thread sends events to the c++ layer for them to be executed,
    // the pull threads wait for the c++ layer to report finished events.
    private void StartThreads()
    {
        
        // Both loops also require BradazaManager to be native-initialized, not quitting and ready;
        // when those do not hold, each new thread exits at once.
        StartPullThreads();
        StartPushThread();
    }
    
    /// <summary>
    /// Both stops are joined (the pull threads woken from their native wait first), so the old
    /// threads have left their loops before a restart sets the run flags again.
    /// </summary>
    private void StopThreads()
    {
        
        // The flags are cleared before the wake, so pull threads released from the native wait see
        // false and leave their loops.
        _runPullThreads = false;
        _runPushThread = false;
        Wrapper.bradaza_event_wake_all();
        StopPullThreads(true);
        StopPushThread(true);
    }

    /// <summary>
    /// Only sets this class's IsQuitting flag. The worker loops check BradazaManager.IsQuitting
    /// instead.
    /// </summary>
    void OnApplicationQuit()
    {
        Debug.LogError("OAQ");
        IsQuitting = true;
    }

    private void StartPullThreads()
    {
        // Thread count by processor count: more than 4 cores gives 4, 3 or 4 cores give 2, and 1
        // or 2 cores give 1. For example, 8 cores yield 4 pull threads and 4 cores yield 2.
        if (_maxPullThreads < 1)
        {
            if (SystemInfo.processorCount > 4)
            {
                _maxPullThreads = 4;
            }
            else
            {
                if (SystemInfo.processorCount > 2)
                {
                    _maxPullThreads = 2;
                }
                else
                {
                    _maxPullThreads = 1;
                }
            }
        }

        lock(_lock)
        {
            // Set before the threads start so their first loop check passes.
            _runPullThreads = true;
            if (PullThreads.Count > 0)
            {
                Debug.LogWarning("Existing pull threads existed: " + PullThreads.Count);
            }
            // Leftover threads are only logged and dropped from the list, not stopped.
            PullThreads.Clear();
            for (var i = 0; i < _maxPullThreads; i++)
            {
                var thread = new Thread(RunPullThread);
                PullThreads.Add(thread);
            }
        }
        // Threads are started outside _lock, after the list is complete.
        foreach (var thread in PullThreads)
        {
            thread.Start();
        }
    }
    
    private void StartPushThread()
    {
        // Set before the thread starts; otherwise the loop condition would fail at once and the
        // thread would exit.
        _runPushThread = true;
        if(PushThread != null){
            Debug.LogWarning("PushThread existed");
        }
        // Binds to the singleton Instance's method, so the loop reads that instance's
        // _runPushThread flag.
        PushThread = new Thread(SingletonSimple<InterOpQueueManager>.Instance.RunPushThread);
        PushThread.Start();
    }
    
    private void RunPushThread()
    {
        // Holds ProcessPushQueue's result: true means a full chunk was started and more may be
        // waiting, so the wait is skipped.
        bool sleep = false;
        // Only ThreadAbortException is caught inside the loop, so any other exception from a pass
        // ends this thread.
        while (_runPushThread && BradazaManager.IsNativeInitialized() && BradazaManager.IsQuitting == false && BradazaManager.IsReady())
        {
            try
            {
                // The event is reset before the queue is looked at, so an old signal does not
                // cause a spin and a wake that lands after the look ends the wait at once.
                _hasPushWork.Reset();
                sleep = ProcessPushQueue();
                if (!sleep)
                {
                    // Returns early when RequestTask or a stop path sets the event, otherwise
                    // after _pushSleepTime (2000 ms).
                    _hasPushWork.WaitOne(_pushSleepTime);
                }
            }
            catch (ThreadAbortException e)
            {
                Debug.LogWarning("Caught thread abort in push thread, this means our BradazaEditorHelper.OnBeforeAssemblyReloaded was not fired, shutting down InterOpQueueManager Threads");
                Debug.LogException(e);
                // ThreadAbortException is raised again when this catch ends, so the push thread
                // exits regardless; clearing _runPullThreads also lets the pull loops stop at
                // their next check.
                _runPushThread = false;
                _runPullThreads = false;
            }
        }
    }


    protected void WakePushThread()
    {
        // Manual reset: the event stays set until the push loop resets it at the top of its next
        // pass.
        _hasPushWork.Set();
    }
    /// <summary>
    /// Restarts the polling thread and thread that posts to c++, clears events in the queues
    /// </summary>
    public void Restart()
    {
        // Clearing the flags first means no new pass begins once the current one ends.
        _runPullThreads = false;
        _runPushThread = false;
        lock (_lockPush)
        {
            // Emptying the queue makes a running pass get null from PopPushTask and end. Tasks
            // already in TaskList are kept and can still complete once the threads restart.
            PushQueue.Clear();
        }

        WakePushThread();
        
        // StopThreads wakes the native wait and joins each thread for up to _maxJoinTime before
        // StartThreads sets the flags again.
        StopThreads();
        StartThreads();
    }

    /// <summary>
    /// Signals the push and pull threads to stop and wakes them up
    /// </summary>
    public void ShutdownGracefully()
    {
        _runPullThreads = false;
        _runPushThread = false;
        // Releases pull threads blocked in the native wait so they see the cleared flag; the
        // threads may still be finishing when this method returns.
        Wrapper.bradaza_event_wake_all();
        WakePushThread();
    }
    
    /// <summary>
    /// A High priority task goes to the front of the queue and runs next. A Normal or Low task goes
    /// to the back. The timestamp and the queue change happen under _lockPush together with the
    /// ItemsInQueue count.
    /// </summary>
    public void RequestTask(InterOpEventArgs _task, int parentJobId = -1)
    {
        // Stored outside the lock; the PrimitiveRequest completion passes it to FetchGetData.
        _task.ParentJobId = parentJobId;
        lock (_lockPush)
        {
            _task.TimeStamp = DateTime.UtcNow;
            switch (_task.Priority)
            {
                case OperationPriority.High:
                    // Each High task also goes ahead of earlier High tasks: queuing High A and
                    // then High B pops B first, then A, then the Normal and Low tasks in arrival
                    // order.
                    PushQueue.Insert(0, _task);
                    break;
                case OperationPriority.Normal:
                case OperationPriority.Low:
                    PushQueue.Add(_task);
                    break;
            }
            ItemsInQueue++;
        }
        // Ends the push thread's wait so the task starts without waiting out _pushSleepTime.
        WakePushThread();
    }
    
    /// <summary>
    /// Pops a single thing off of the push queue, thread safe
    /// </summary>
    /// <returns></returns>
    private InterOpEventArgs PopPushTask()
    {
        lock (_lockPush)
        {
            // An empty queue gives null, which ends the current push pass.
            if (PushQueue.Count < 1)
            {
                return null;
            }
            var newTask = PushQueue[0];
            // RemoveAt(0) shifts every remaining entry down one place.
            PushQueue.RemoveAt(0);
            ItemsInQueue--;
            return newTask;
        }
    }
    
    /// <summary>
    /// Checks if the priority queue has items inside of it
    /// </summary>
    /// <returns></returns>
    private bool PriorityQueueHasItems(){
        lock(_lockPush){
        	// A quick test so an empty pass returns false without entering the loop; PopPushTask
        	// still handles the queue emptying later in the pass, as when Restart clears it.
        	return PushQueue.Count > 0;
        }
    }

    /// <summary>
    /// Gets the id of the next thing in the c++ layer waiting to be brought back with a pointer -- aka an event
    /// Waits a maximum amount of time, and returns 0 if no tasks identifiers are back
    /// </summary>
    /// <returns></returns>
    private LLAPI.TaskType GetAndWaitForNextTaskId()
    {   
        // Blocks in the native layer for up to _maxBlockTime (1000 ms). A 0 id means nothing
        // completed in that time. bradaza_event_wake_all can release the wait early.
        uint taskId = Wrapper.bradaza_next_event_wait(_maxBlockTime);
        // The cast keeps 0 as the no-event value that ProcessPullQueue checks.
        return (LLAPI.TaskType)taskId;
    }

    private void RunPullThread()
    {
        try
        {

            // Each iteration waits at most _maxBlockTime in the native layer, so a cleared flag is
            // seen within about that time even without a wake.
            while (_runPullThreads && (BradazaManager.IsNativeInitialized() && BradazaManager.IsQuitting == false && BradazaManager.IsReady()))
            {
                try
                {
                    ProcessPullQueue();
                }
                catch (ThreadAbortException e)
                {
                    // ThreadAbortException is raised again at the end of this catch, so control
                    // passes to the outer handler and the thread ends.
                    Debug.LogError("Thread was aborted for pull thread");
                    Debug.LogException(e);
                    //we should have safely handled this in the callback when we aborted the thread, so we reset
                    _runPullThreads = false;
                }
            }
        }
        catch (ThreadAbortException e)
        {
            Debug.LogError("Thread was aborted for pull thread");
            Debug.LogException(e);
        } catch(Exception e)
        {
            // Any other exception that escapes ProcessPullQueue is logged and ends this thread;
            // exceptions from completion handlers are already caught inside ProcessPullQueue.
            Debug.LogException(e);
        }

    }

    delegate void TaskRequestGeneric();
    /// <summary>
    /// Runs the native start call and the TaskList registration under one hold of _lockTaskList, so
    /// a pull thread that gets the id back at once blocks on the lock until the entry exists.
    /// cur.TaskId is read only after request has run.
    /// </summary>
    private void ProtectedTaskRequest(TaskRequestGeneric request, InterOpEventArgs cur)
    {
        lock(_lockTaskList)
        {
            request();
            // Dictionary.Add throws ArgumentException if the id is already present; the existing
            // entry is not replaced.
            TaskList.Add(cur.TaskId, cur);
        }
    }

    private bool ProcessPushQueue()
    {   
        // An empty queue returns false so the push loop goes to its wait.
        if (!PriorityQueueHasItems())
        {
            return false;
        }
        int count = 0; //this doesn't need to be thread safe

        // Starts at most ProcessingChunkSize tasks per pass. With 12000 queued and a chunk of
        // 5000, the passes start 5000, 5000 and 2000 tasks; the first two return true and the last
        // returns false.
        for (count = 0; count < ProcessingChunkSize; count++)
        {
            var currenTask = PopPushTask();
            if (currenTask == null)
            {
                return false;
            }
            // The lock spans each start call and its Add so no pull thread can miss the id; it is
            // taken per task, so pull threads can look up finished tasks between the tasks of a
            // chunk.
            lock (_lockTaskList)
            {
                switch (currenTask.OpType)
                {

                    case OperationType.PrimitiveRequest:
                        {
                            var castedTask = currenTask as PrimitiveRequestInterOpEventArgs;
                            // The start call comes before TaskId is read, so the id registered is
                            // the one the task holds after the call.
                            castedTask.Fetch();
                            TaskList.Add(castedTask.TaskId, currenTask);
                            break;
                        }
                    case OperationType.MetadataRequest:
                        {
                            var castedTask = currenTask as PrimitiveHeaderRequestInterOpEventArgs;
                            TaskList.Add(castedTask.TaskId, currenTask);
                            break;
                        }
                    case OperationType.AllMetadataRequest:
                        {
                            var castedTask = currenTask as PrimitiveAllHeaderRequestInterOpEventArgs;
                            castedTask.Fetch();
                            TaskList.Add(castedTask.TaskId, currenTask);
                            break;
                        }
                    case OperationType.PrimitiveUpsertRequest:
                        {
                            // No start call here; the task is only marked InProgress and
                            // registered under the TaskId it already holds.
                            currenTask.Status = OperationStatus.InProgress;
                            TaskList.Add(currenTask.TaskId, currenTask);
                            break;
                        }
                    case OperationType.DeletePrimitiveRequest:
                        {
                            currenTask.Status = OperationStatus.InProgress;
                            TaskList.Add(currenTask.TaskId, currenTask);
                            break;
                        }
                    case OperationType.GenerateMorphableRequest:
                        {
                            var castedTask = currenTask as GenerateMorphableRequestInterOpEventArgs;
                            castedTask.Fetch();
                            // Registers the same task once per id in TaskIdList, so completion of
                            // any of those ids finds it.
                            foreach (var id in castedTask.TaskIdList)
                            {
                                TaskList.Add(id, currenTask);
                            }

                            break;
                        }
                    case OperationType.NetLoginRequest:
                        {
                            var castedTask = currenTask as NetLoginRequestInterOpEventArgs;
                            castedTask.Fetch();
                            TaskList.Add(castedTask.TaskId, currenTask);
                            break;
                        }
                    case OperationType.NetLoginRemoteRequest:
                        {
                            var castedTask = currenTask as NetLoginRemoteRequestInterOpEventArgs;
                            castedTask.Fetch();
                            TaskList.Add(castedTask.TaskId, currenTask);
                            break;
                        }

                    // The remaining cases share one pattern: cast to the concrete type, call its
                    // start method, then register under TaskId. A new OperationType needs a case
                    // both here and in ProcessPullQueue's switch.
                    case OperationType.NetRegisterRemoteRequest:{ var castedTask = currenTask as NetRegisterRemoteRequestInterOpEventArgs; castedTask.Fetch(); TaskList.Add(castedTask.TaskId, currenTask); } break;
                    case OperationType.NetForgotPasswordRequest:{ var castedTask = currenTask as NetForgotPasswordRequestInterOpEventArgs; castedTask.Fetch(); TaskList.Add(castedTask.TaskId, currenTask); } break;
                    case OperationType.NetPingRequest:{ var castedTask = currenTask as NetPingRequestInterOpEventArgs; castedTask.Fetch(); TaskList.Add(castedTask.TaskId, currenTask); } break;
                    case OperationType.NetClosetRequest:{ var castedTask = currenTask as NetClosetRequestInterOpEventArgs; castedTask.Fetch(); TaskList.Add(castedTask.TaskId, currenTask); } break;
                    case OperationType.NetClosetUpdatedRequest:{ var castedTask = currenTask as NetClosetUpdatedRequestInterOpEventArgs; castedTask.Fetch(); TaskList.Add(castedTask.TaskId, currenTask); } break;
                    case OperationType.NetOutfitCreateRequest:{ var castedTask = currenTask as NetOutfitCreateRequestInterOpEventArgs; castedTask.Fetch(); TaskList.Add(castedTask.TaskId, currenTask); } break;
                    case OperationType.NetOutfitUpdateRequest: { var castedTask = currenTask as NetOutfitUpdateRequestInterOpEventArgs; castedTask.Fetch(); TaskList.Add(castedTask.TaskId, currenTask); } break;
                    case OperationType.NetOutfitDeleteRequest: { var castedTask = currenTask as NetOutfitDeleteRequestInterOpEventArgs; castedTask.Fetch(); TaskList.Add(castedTask.TaskId, currenTask); } break;
                    case OperationType.NetOutfitAppListRequest:{ var castedTask = currenTask as NetOutfitAppRequestInterOpEventArgs; castedTask.Fetch(); TaskList.Add(castedTask.TaskId, currenTask); } break;
                    case OperationType.NetOutfitPersonalRequest:{ var castedTask = currenTask as NetOutfitPersonalRequestInterOpEventArgs; castedTask.Fetch(); TaskList.Add(castedTask.TaskId, currenTask); } break;
                    case OperationType.AssetInfoRequest:{ var castedTask = currenTask as AssetInfoRequestInterOpEventArgs; castedTask.Fetch(); TaskList.Add(castedTask.TaskId, currenTask); } break;

                    case OperationType.NetAppDataLoadRequest:{ var castedTask = currenTask as NetAppDataLoadRequestInterOpEventArgs; castedTask.Fetch(); TaskList.Add(castedTask.TaskId, currenTask); } break;
                    case OperationType.NetAppDataSaveRequest:{ var castedTask = currenTask as NetAppDataSaveRequestInterOpEventArgs; castedTask.Fetch(); TaskList.Add(castedTask.TaskId, currenTask); } break;

                    case OperationType.AssetUninstall:{ var castedTask = currenTask as AssetUninstallInterOpEventArgs; castedTask.Uninstall(); TaskList.Add(castedTask.TaskId, currenTask); } break;
                    case OperationType.AvatarFetchRequest:{ var castedTask = currenTask as AvatarFetchInterOpEventArgs; castedTask.Fetch(); TaskList.Add(castedTask.TaskId, currenTask); } break;
                    case OperationType.AvatarReceipeFetchRequest:{ var castedTask = currenTask as AvatarRecipeFetchInterOpEventArgs; castedTask.Fetch(); TaskList.Add(castedTask.TaskId, currenTask); } break;
                    case OperationType.AssetSyncRequest:{ var castedTask = currenTask as AssetSyncInterOpEventArgs; castedTask.Sync(); TaskList.Add(castedTask.TaskId, currenTask); } break;
                    case OperationType.MRImportRequest:{ var castedTask = currenTask as MRImportInterOpEventArgs; castedTask.Send(); TaskList.Add(castedTask.TaskId, currenTask); } break;
                    case OperationType.AvatarGetSelected:{ var castedTask = currenTask as AvatarGetSelectedInterOpEventArgs; castedTask.Send(); TaskList.Add(castedTask.TaskId, currenTask); } break;
                    case OperationType.AvatarSetSelected:{ var castedTask = currenTask as AvatarSetSelectedInterOpEventArgs; castedTask.Send(); TaskList.Add(castedTask.TaskId, currenTask); } break;
                    case OperationType.AvatarSchematicFetchRequest:{ var castedTask = currenTask as AvatarSchematicFetchInterOpEventArgs; castedTask.Send(); TaskList.Add(castedTask.TaskId, currenTask); } break;
                    case OperationType.ProjectionPairedMorphable:{ var castedTask = currenTask as PairedMorphableRequestInterOpEventArgs; castedTask.Send(); TaskList.Add(castedTask.TaskId, currenTask); } break;
                    case OperationType.ProjectionFindPairedMorphables:{ var castedTask = currenTask as FindPairedMorphablesRequestInterOpEventArgs; castedTask.Send(); TaskList.Add(castedTask.TaskId, currenTask); } break;
                    case OperationType.NetGetAppGUIDs:{ var castedTask = currenTask as NetGetAppGUIDsInterOpEventArgs; castedTask.Send(); TaskList.Add(castedTask.TaskId, currenTask); } break;
                    case OperationType.DecimationGenerateMesh:{ var castedTask = currenTask as DecimationGenereateMeshInterOpEventArgs; castedTask.Send(); TaskList.Add(castedTask.TaskId, currenTask); } break;
                    case OperationType.AssetsDownload:{ var castedTask = currenTask as AssetDownloadInteropEventArgs; castedTask.Send(); TaskList.Add(castedTask.TaskId, currenTask); } break;
                    case OperationType.NetRequest:{ var castedTask = currenTask as NetRequestInterOpEventArgs; castedTask.Send(); TaskList.Add(castedTask.TaskId, currenTask); } break;
                    case OperationType.AssetSearchRequest:{ var castedTask = currenTask as AssetSearchInteropEventArgs; castedTask.Send(); TaskList.Add(castedTask.TaskId, currenTask); } break;
                    case OperationType.ImageProcessRequest:{ var castedTask = currenTask as ImageProcessInterOpEventArgs; castedTask.Send(); TaskList.Add(castedTask.TaskId, currenTask); } break;

                    default:
                        // The task has already been popped and is not registered, so a later
                        // completion for it would not be found.
                        Debug.LogWarning("Unknown type: " + currenTask.OpType);
                        break;
                }
            }
        }

        // True only when the chunk limit was reached, telling RunPushThread to start another pass
        // at once; exactly 5000 queued tasks also gives true, and the next pass finds the queue
        // empty.
        return (count >= ProcessingChunkSize);
    }
    
    private bool ProcessPullQueue()
    {
        //pops and returns a task id, waits in the c++ layer for a max amount of time to get a task
        var task = GetAndWaitForNextTaskId();
        // Zero or less means the wait timed out or was woken with nothing finished; returning
        // false lets the loop recheck its flags.
        if (task.Value <= 0) { return false; }

        InterOpEventArgs currenTask = null;
        OperationType op = OperationType.Unknown;
        // Only the lookup is under the lock; the completion handler runs outside it, so slow
        // handlers do not hold up the push thread's registrations.
        lock (_lockTaskList)
        {
            // An id with no entry is logged and skipped, and nothing is removed.
            if (!TaskList.TryGetValue(task, out currenTask))
            {
                Debug.LogError("Task count: " + TaskList.Count);
                Debug.LogError("Got a task back from c++ that we don't understand, queue count: " + TaskList.Count + " c++ ptr: " + task.Value);
                task = 0;
                return false;
            }

            op = currenTask.OpType;
        }

        try
        {
            // Each case calls the completion method that pairs with the start method used in
            // ProcessPushQueue. Metadata, upsert, delete and occlusion completions do nothing here
            // beyond the FreeImmediately check and the removal below.
            switch (op)
            {
                case OperationType.PrimitiveRequest:
                    {
                        var castedTask = currenTask as PrimitiveRequestInterOpEventArgs;
                        // Receives the ParentJobId that RequestTask stored.
                        castedTask.FetchGetData(castedTask.ParentJobId);
                    }
                    break;

                case OperationType.MetadataRequest:
                    break;

                case OperationType.AllMetadataRequest:
                    {
                        var castedTask = currenTask as PrimitiveAllHeaderRequestInterOpEventArgs;
                        castedTask.FetchGetData();
                    }
                    break;
                case OperationType.PrimitiveUpsertRequest:
                    break;
                case OperationType.DeletePrimitiveRequest:
                    break;

                case OperationType.GenerateMorphableRequest:
                    {
                        var castedTask = currenTask as GenerateMorphableRequestInterOpEventArgs;
                        // Passes the finished id because this task is registered under several
                        // ids.
                        castedTask.FetchGetData(task);
                        // Zeroing the id makes RemoveTaskFromList below return early, so this id's
                        // TaskList entry is not removed here.
                        task = 0;
                    }
                    break;

                case OperationType.GenerateOcclusionRequest:
                    break;
                case OperationType.NetLoginRequest:{ var castedTask = currenTask as NetLoginRequestInterOpEventArgs; castedTask.FetchGetData(); } break;
                case OperationType.NetLoginRemoteRequest:{ var castedTask = currenTask as NetLoginRemoteRequestInterOpEventArgs; castedTask.FetchGetData(); } break;
                case OperationType.NetRegisterRemoteRequest:{ var castedTask = currenTask as NetRegisterRemoteRequestInterOpEventArgs; castedTask.FetchGetData(); } break;
                case OperationType.NetForgotPasswordRequest:{ var castedTask = currenTask as NetForgotPasswordRequestInterOpEventArgs; castedTask.FetchGetData(); } break;
                case OperationType.NetPingRequest:{ var castedTask = currenTask as NetPingRequestInterOpEventArgs; castedTask.FetchGetData(); } break;
                case OperationType.NetClosetRequest:{ var castedTask = currenTask as NetClosetRequestInterOpEventArgs; castedTask.FetchGetData(); } break;
                case OperationType.NetOutfitCreateRequest:{ var castedTask = currenTask as NetOutfitCreateRequestInterOpEventArgs; castedTask.FetchGetData(); } break;
                case OperationType.NetOutfitUpdateRequest: { var castedTask = currenTask as NetOutfitUpdateRequestInterOpEventArgs; castedTask.FetchGetData(); } break;
                case OperationType.NetOutfitDeleteRequest: { var castedTask = currenTask as NetOutfitDeleteRequestInterOpEventArgs; castedTask.FetchGetData(); } break;
                case OperationType.NetOutfitAppListRequest:{ var castedTask = currenTask as NetOutfitAppRequestInterOpEventArgs; castedTask.FetchGetData(); } break;
                case OperationType.NetOutfitPersonalRequest:{ var castedTask = currenTask as NetOutfitPersonalRequestInterOpEventArgs; castedTask.FetchGetData(); } break;
                case OperationType.AssetInfoRequest:{ var castedTask = currenTask as AssetInfoRequestInterOpEventArgs; castedTask.FetchGetData(); } break;

                case OperationType.NetAppDataLoadRequest:{ var castedTask = currenTask as NetAppDataLoadRequestInterOpEventArgs; castedTask.FetchGetData(); } break;
                case OperationType.NetAppDataSaveRequest:{ var castedTask = currenTask as NetAppDataSaveRequestInterOpEventArgs; castedTask.FetchGetData(); } break;

                case OperationType.AssetUninstall: { var castedTask = currenTask as AssetUninstallInterOpEventArgs; castedTask.UninstallStatus(); } break;

                case OperationType.NetClosetUpdatedRequest:{ var castedTask = currenTask as NetClosetUpdatedRequestInterOpEventArgs; castedTask.FetchGetData(); } break;

                case OperationType.AvatarFetchRequest:{ var castedTask = currenTask as AvatarFetchInterOpEventArgs; castedTask.FetchGetData(); } break;
                case OperationType.AvatarReceipeFetchRequest:{ var castedTask = currenTask as AvatarRecipeFetchInterOpEventArgs; castedTask.FetchGetData(); } break;
                case OperationType.AssetSyncRequest:{ var castedTask = currenTask as AssetSyncInterOpEventArgs; castedTask.SyncStatus(); } break;
                case OperationType.MRImportRequest:{ var castedTask = currenTask as MRImportInterOpEventArgs; castedTask.Receive(); } break;
                case OperationType.AvatarGetSelected:{ var castedTask = currenTask as AvatarGetSelectedInterOpEventArgs; castedTask.Receive(); } break;
                case OperationType.AvatarSetSelected:{ var castedTask = currenTask as AvatarSetSelectedInterOpEventArgs; castedTask.Receive(); } break;
                case OperationType.AvatarSchematicFetchRequest:{ var castedTask = currenTask as AvatarSchematicFetchInterOpEventArgs; castedTask.Receive(); } break;
                case OperationType.ProjectionPairedMorphable:{ var castedTask = currenTask as PairedMorphableRequestInterOpEventArgs; castedTask.Receive(); } break;
                case OperationType.ProjectionFindPairedMorphables:{ var castedTask = currenTask as FindPairedMorphablesRequestInterOpEventArgs; castedTask.Receive(); } break;
                case OperationType.NetGetAppGUIDs:{ var castedTask = currenTask as NetGetAppGUIDsInterOpEventArgs; castedTask.Receive(); } break;
                case OperationType.DecimationGenerateMesh:{ var castedTask = currenTask as DecimationGenereateMeshInterOpEventArgs; castedTask.Receive(); } break;
                case OperationType.AssetsDownload:{ var castedTask = currenTask as AssetDownloadInteropEventArgs; castedTask.Receive(); } break;
                case OperationType.NetRequest:{ var castedTask = currenTask as NetRequestInterOpEventArgs; castedTask.Receive(); } break;
                case OperationType.AssetSearchRequest:{ var castedTask = currenTask as AssetSearchInteropEventArgs; castedTask.Receive(); } break;
                case OperationType.ImageProcessRequest:{ var castedTask = currenTask as ImageProcessInterOpEventArgs; castedTask.Receive(); } break;

                default:
                    break;
            }

            // Free runs only when the handler did not throw, because an exception skips straight
            // to a catch.
            if (currenTask != null && currenTask.FreeImmediately)
            {
                currenTask.Free();
            }
        }
        catch (ThreadAbortException e)
        {
            //we should only call this on shut down 
            Debug.LogError("Caught TAE");
            Debug.LogException(e);
        }catch(Exception e)
        {
            Debug.LogError("Caught exception during task handling, YOUR CALLBACK WILL NOT FIRE!");
            Debug.LogException(e);
        }

        // Runs whether or not the handler threw, so a failed task is still removed; a zeroed id
        // skips removal.
        RemoveTaskFromList(task);
        task = 0;
        return true;
    }

    public void RemoveTaskFromList(LLAPI.TaskType taskId)
    {
        // Ids of zero or less are not TaskList keys; the GenerateMorphable path passes 0 here,
        // which leaves its entry in place.
        if(taskId <= 0)
        {
            return;
        }

        lock(_lockTaskList)
        {
            // Removing an id that is not present does nothing.
            TaskList.Remove(taskId);
        }
    }
}
}
