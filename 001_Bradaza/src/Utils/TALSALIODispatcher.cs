using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Bradaza.Utils
{
    class TALSALIODispatcher : Singleton<TALSALIODispatcher>
    {
        /// <summary>
        /// We maintain a per frame count and a queue of actions to invoke
        /// </summary>
        static int _actionCount = 0;
        /// <summary>
        /// _lockObject guards the two queues and the count. _lockEnqueue guards reads and writes of
        /// _actionIdMap made through GetActionStatus and SetActionStatus.
        /// </summary>
        static object _lockObject = new object();
        static object _lockEnqueue = new object();
        static Queue<Action> _actions = new Queue<Action>();
        static Queue<string> _actionIds = new Queue<string>();

        /// <summary>
        /// Timeout in milliseconds we let an outstanding task to run before we bail out.
        /// </summary>
        private static long _timeout = 50000;

        /// <summary>
        /// State we maintain to make sure we don't monopolize the UI
        /// </summary>
        private static Stopwatch _sw = new Stopwatch();
        /// <summary>
        /// Per frame budget in milliseconds for ProcessQueue.
        /// </summary>
        private static int _maxTimePerFrame = 100;

        /// <summary>
        /// We maintain a queue of id of the actions we want to work on, when queried either wait
        /// for till timeout or exit with appropriate status.
        /// </summary>
        public enum ACTION_STATUS
        {
            /// <summary>
            /// UNKNOWN is the default value, returned when an id is null or not in the map.
            /// </summary>
            UNKNOWN = 0,
            PENDING = 1,
            DONE = 2,
            TIMEOUT = 3,
            ERROR = 4
        }

        /// <summary>
        /// We keep track of the action id map here to map responses back to an action id
        /// </summary>
        protected static Dictionary<string, TALSALIODispatcher.ACTION_STATUS> _actionIdMap = new Dictionary<string, ACTION_STATUS>();

        /// <summary>
        /// If this flag is set to true, we artificially create a permanent update to the scene
        /// The end result of this should be Dispatcher operations get executed as fast as Unity
        /// can update the frame, as opposed to waiting for the Update to be pumped at some
        /// indeterminate time later.
        /// </summary>
        public bool Repaint = false;

        // Use this for initialization
        void Awake()
        {

        }

        void OnEnable()
        {

        }

        private void OnDisable()
        {

        }

        /// <summary>
        /// No need for remembering actions from one scene to the next one as each scene will start
        /// up with an empty queue. So we always need to clear the queues
        /// </summary>
        public override void OnDestroy()
        {
            UnityEngine.Debug.Log("OnDestroy for TALSALIODispatcher");
            _actions.Clear();
            _actionIds.Clear();
            // Status entries are removed only here, so the map holds one entry for every action
            // since the last destroy.
            _actionIdMap.Clear();
            _actionCount = 0;
            base.OnDestroy();
        }
        /// <summary>
        /// Processes queued actions on the main thread until the queue is empty or the per frame time budget is used up.
        /// </summary>
        public void ProcessQueue()
        {
            // Save some cycles
            if (0 >= _actionCount)
            {
                // Cheap check that skips the lock when the last known count is zero.
                return;
            }

            lock (_lockObject)
            {
                // Handle all actions on the main thread
                if (_actions.Count <= 0)
                {
                    return;
                }
            }

            Action action = null;
            string actionId = null;

            // Reset stopwatch from any previous states
            _sw.Stop();
            _sw.Reset();
            _sw.Start();

            lock (_lockObject)
            {
                // Both queues are dequeued under the same lock they are enqueued under, which
                // keeps each action paired with its id.
                action = _actions.Dequeue();
                actionId = _actionIds.Dequeue();
            }

            // A null action dequeued here ends the loop for this frame, and its id keeps PENDING
            // status. Invoke never queues null because it wraps the caller's action.
            while (action != null)
            {
                try
                {
                    action();
                    SetActionStatus(actionId, ACTION_STATUS.DONE);
                }
                catch (Exception ex)
                {
                    Debug.LogError("Caught exception while performing action");
                    Debug.LogException(ex);
                    SetActionStatus(actionId, ACTION_STATUS.ERROR);
                }
                lock (_lockObject) { _actionCount = _actions.Count; }

                // The budget is checked only after an action has run, so each frame runs at least
                // one action, and one slow action always finishes. With a 100 ms budget, ten 15 ms
                // actions stop after the seventh, which pushes elapsed time to 105 ms, and the
                // other three run next frame.
                if (0 < _actionCount && _sw.ElapsedMilliseconds > _maxTimePerFrame)
                {
                    // Resume in the next frame
                    break;
                }

                lock (_lockObject)
                {
                    // Handle all actions on the main thread
                    if (_actions.Count <= 0)
                    {
                        break;
                    }

                    action = _actions.Dequeue();
                    actionId = _actionIds.Dequeue();
                }
            }

            _sw.Stop();
        }
        /// <summary>
        /// Replacement of the update. Runs the action right away on the main thread, otherwise queues it.
        /// </summary>
        /// <param name="action">Action to be executed (required != null)</param>
        /// <param name="actionId">Id to track the action by; a new one is generated if null or empty</param>
        public static void InvokeAsync(Action action, string actionId = null)
        {
            // Generate a new action id if the incoming one is null
            lock (_lockEnqueue)
            {
                if (string.IsNullOrEmpty(actionId))
                {
                    actionId = Utils.BradazaUtils.GenerateGuid();
                }
            }

            // Save some processing, run directly if we are already on the main thread
            if (BradazaManager.OnMainThread())
            {
                // A null action on the main thread is neither run nor recorded, so asking for its
                // id's status reports UNKNOWN.
                if (action != null)
                {
                    try
                    {
                        // A duplicate id makes Add throw. The catch then marks that id ERROR,
                        // overwriting its earlier status, and the action does not run.
                        lock (_lockEnqueue) { _actionIdMap.Add(actionId, ACTION_STATUS.PENDING); }
                        action();
                        SetActionStatus(actionId, ACTION_STATUS.DONE);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError("Caught exception while performing action");
                        Debug.LogException(ex);
                        SetActionStatus(actionId, ACTION_STATUS.ERROR);
                    }
                }
            }
            else
            {
                lock (_lockObject)
                {
                    _actions.Enqueue(action);
                    // We do this here cause we want to make sure we snap these values in the lock
                    if (string.IsNullOrEmpty(actionId))
                    {
                        actionId = Utils.BradazaUtils.GenerateGuid();
                    }
                    _actionIds.Enqueue(actionId);
                    // Add throws to the caller on a duplicate id. By then the action and id are
                    // already queued.
                    lock (_lockEnqueue) { _actionIdMap.Add(actionId, ACTION_STATUS.PENDING); }
                    _actionCount = _actions.Count;
                }
            }
        }
        /// <summary>
        /// Returns the current status of an action.
        /// </summary>
        /// <param name="actionId"></param>
        /// <returns></returns>
        public static ACTION_STATUS GetActionStatus(string actionId)
        {
            ACTION_STATUS _status = ACTION_STATUS.UNKNOWN;
            lock (_lockEnqueue)
            {
                // A null id returns UNKNOWN without logging. TryGetValue would throw on a null
                // key.
                if (null != actionId)
                {
                    if (!_actionIdMap.TryGetValue(actionId, out _status))
                        Debug.LogError("Action Id not found : " + actionId);
                }
            }
            return _status;
        }
        /// <summary>
        /// Sets the status of an action.
        /// </summary>
        /// <param name="actionId"></param>
        /// <returns></returns>
        public static void SetActionStatus(string actionId, ACTION_STATUS status)
        {
            lock (_lockEnqueue)
            {
                // The indexer adds a missing id or overwrites an existing one. A null id throws
                // ArgumentNullException.
                _actionIdMap[actionId] = status;
            }
        }

        /// <summary>
        /// Blocks on a long running action to be completed. Do not invoke long running operations with blocks.
        /// </summary>
        /// <param name="action">Invokes the provided action waiting for task to complete</param>
        public static void Invoke(Action action, bool block = true)
        {
            // Without an instance there is no Update to drain the queue, so a blocking wait would
            // always time out.
            if (null == Singleton<TALSALIODispatcher>.Instance)
            {
                Debug.LogError("No Dispatcher exists in the scene. Actions will not be invoked!");
                return;
            }

            string actionId = Utils.BradazaUtils.GenerateGuid();
            // Wrapping makes the queued action non-null. A null action then throws inside the
            // wrapper and ends as ERROR rather than stopping the queue.
            InvokeAsync(() => { action(); }, actionId);

            if (block)
            {
                Debug.LogError("Asking to block... this is dangerous!");
                Thread td = System.Threading.Thread.CurrentThread;
                Debug.Log("Cur Thread is: " + td + " id: " + td.ManagedThreadId);
                // Thread id 1 is treated as the main thread as well. Waiting there would block the
                // Update that has to run the action.
                if (td.ManagedThreadId == 1 || BradazaManager.OnMainThread())
                {
                    // We don't support blocking tasks on main thread cause that's a surefire recipe for a deadlock
                    // unless we move the task onto the mainthread and if it is already on, obviously it will deadlock.
                    Debug.LogError("You're asking to invoke and block on a task in main thread which will not work, aborting your block, FIX YOUR CODE!");
                    block = false;
                }
            }

            // We won't support blocking main process for UI related issues so either play nice and make things async
            // or live with the consequence occasionally of blocking some operations.
            if (block)
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();
                TALSALIODispatcher.ACTION_STATUS _actionStatus = ACTION_STATUS.PENDING;
                do
                {
                    _actionStatus = GetActionStatus(actionId);
                    if (_actionStatus != ACTION_STATUS.PENDING)
                    {
                        break;
                    }
                    else
                    {
                        // Timeout only stops the wait. The action stays queued and may still run
                        // and set its status later.
                        if (sw.ElapsedMilliseconds > _timeout)
                        {
                            _actionStatus = ACTION_STATUS.TIMEOUT;
                            break;
                        }
                        Thread.Sleep(1);
                    }
                } while (true);
                sw.Stop();

                switch (_actionStatus)
                {
                    case ACTION_STATUS.DONE:
                        break;
                    case ACTION_STATUS.TIMEOUT:
                        Debug.LogError("Task was aborted due to timeout: " + actionId);
                        break;
                    // UNKNOWN means the id is missing from the map, for example after OnDestroy
                    // cleared it while a caller was waiting.
                    case ACTION_STATUS.UNKNOWN:
                        Debug.LogError("Task state is unknown: " + actionId);
                        break;
                    case ACTION_STATUS.ERROR:
                        Debug.LogError("Task state is error: " + actionId);
                        break;
                    default:
                        Debug.LogError("Could not figure out task status " + actionId);
                        break;
                }
            }
        }

        // Update is called once per frame
        void Update()
        {
            ProcessQueue();
        }
    }
}
