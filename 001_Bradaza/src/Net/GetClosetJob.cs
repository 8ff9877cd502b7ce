/*
 * Fetches the closet's item GUID lists through native calls and reports progress while the fetch
 * runs. GetClosetJob.Execute builds a NetClosetRequestInterOpEventArgs and hooks two callbacks:
 * one copies its three lists into a GetClosetResult on completion, and one mirrors native progress
 * into stepsCurrent and stepsTotal. It then queues the args on the InterOpQueueManager. The args
 * class starts the native task in Fetch and stores the returned TaskId; FetchGetData later reads
 * the results with that id and then invokes the completion callback on a thread-pool task. Fetch
 * must therefore run before FetchGetData.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Bradaza.Utils;
using static Bradaza.Core.LLAPI;
using Bradaza.Core;
using Bradaza.Utils;
using Bradaza.Core;
using Bradaza.Utils;

namespace Bradaza.Net
{
    public class GetClosetJob : ApiJobWithResult<GetClosetJob.GetClosetResult, Boolean>
    {
        private GetClosetResult result;

        internal GetClosetJob()
        {
            name = string.Format("Bradaza.Net.GetClosetJob");
            function = Execute;
        }

        /// <summary>
        /// Returns whether the job succeeded rather than an error text. It is false while
        /// wasSuccess is null and false after a failure.
        /// </summary>
        public override bool GetError()
        {
            return wasSuccess != null && wasSuccess.Value;
        }

        public override GetClosetResult GetResult()
        {
            return result;
        }

        private bool? Execute(Job job)
        {
            var closetInterOpRequest = new NetClosetRequestInterOpEventArgs { OpType = OperationType.NetClosetRequest };

            // On failure result stays null. On success the result holds references to the args
            // object's lists, not copies, and a list can be empty if its native read step failed.
            closetInterOpRequest.CallBack = _result =>
            {
                if (_result.Status == OperationStatus.Completed)
                {
                    result = new GetClosetResult();
                    result.returnedGuids = _result.ReturnedGuids;
                    result.needUpdateGuids = _result.NeedUpdateGuids;
                    result.newGuids = _result.NewGuids;
                    CompleteWithSuccess();
                }
                else
                {
                    CompleteWithFailure();
                }
            };

            // Native progress arrives as 64-bit values and is narrowed to int before being stored.
            // stepsTotal and stepsCurrent are only written when their values change.
            closetInterOpRequest.ProgressCallback += (current, total) =>
            {
                var currentInt = (int)current;
                var totalInt = (int)total;
                if (stepsTotal != totalInt)
                {
                    stepsTotal = totalInt;
                }
                if (stepsCurrent != currentInt)
                {
                    stepsCurrent = currentInt;
                }
            };
            SingletonSimple<InterOpQueueManager>.Instance.RequestTask(closetInterOpRequest, job.id);
            return null;
        }

        internal class NetClosetRequestInterOpEventArgs : InterOpEventArgs
        {
            public delegate void Progress(UInt64 current, UInt64 total);

            /// <summary>
            /// th is the backing field for CallBack, and the attribute hides it from the debugger
            /// view.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private Action<NetClosetRequestInterOpEventArgs> th;

            public NetClosetRequestInterOpEventArgs()
            {
            }

            /// <summary>
            /// _cb keeps the marshalled delegate reachable. The native side holds only the raw
            /// function pointer in _ptr, and the delegate must not be garbage collected while that
            /// pointer can still be called.
            /// </summary>
            protected ClosetProgressCallbackDelegate _cb;

            protected Bradaza.Core.Wrapper.PROGRESS_CALLBACK _pcb;

            protected IntPtr _ptr;

            public Action<NetClosetRequestInterOpEventArgs> CallBack
            {
                get
                {
                    return th;
                }
                set
                {
                    th = value;
                }
            }


            public Progress ProgressCallback = null;

            UInt64 _current = 0;
            UInt64 _total = 0;

            public List<string> ReturnedGuids = new List<string>();

            public List<string> NeedUpdateGuids = new List<string>();

            public List<string> NewGuids = new List<string>();

            protected delegate void ClosetProgressCallbackDelegate(UInt64 current, UInt64 total);

            /// <summary>
            /// Called from native code with the progress counts. It stores them and forwards them
            /// to ProgressCallback if one is set.
            /// </summary>
            protected void ClosetProgressCallback(UInt64 current, UInt64 total)
            {
                _current = current;
                _total = total;
                if (ProgressCallback != null)
                {
                    ProgressCallback(_current, _total);
                }
            }
            /// <summary>
            /// Resets progress, then starts the native closet task. The progress-reporting native
            /// call is used only when a ProgressCallback is set, no debugger is attached and the
            /// platform is not iOS; in every other case the plain call is used. Either call's
            /// return value becomes TaskId, which FetchGetData needs.
            /// </summary>
            public void Fetch()
            {
                _current = 0;
                _total = 0;
                if (ProgressCallback != null)
                {
                    bool allowProgressCallback = true;
                    if (System.Diagnostics.Debugger.IsAttached)
                    {
                        UnityEngine.Debug.LogWarning("Debugger detected, preventing bradaza_net_closet_callback to avoid hang in debugger");
                        allowProgressCallback = false;
                    }
                    else if (FeatureDetection.isIOS())
                    {
                        UnityEngine.Debug.LogWarning("On iOS disabling _callback");
                        allowProgressCallback = false;
                    }

                    if (allowProgressCallback)
                    {
                            _cb = new ClosetProgressCallbackDelegate(this.ClosetProgressCallback);
                            _ptr = Marshal.GetFunctionPointerForDelegate(_cb);
                            TaskId = (TaskType)Core.Net.bradaza_net_closet_callback(_ptr);
                    }
                    else
                    {
                        TaskId = (TaskType)Core.Net.bradaza_net_closet();
                    }
                }
                else
                {
                    TaskId = (TaskType)Core.Net.bradaza_net_closet();
                }

                Status = OperationStatus.InProgress;
            }

            public void FetchGetData()
            {
                int count = 0;
                // The native count call returns nonzero on success, and that alone decides Status.
                // If it fails, no list is touched and each keeps its previous contents (empty on a
                // fresh object), but the callback below still runs.
                Status = Convert.ToBoolean(Core.Net.bradaza_net_closet_count((uint)TaskId, out count)) ? OperationStatus.Completed : OperationStatus.Error;

                if (Status == OperationStatus.Completed && count >= 0)
                {
                    IntPtr[] ptrArray = new IntPtr[count];
                    string[] guids = new string[count];

                    // The native side fills ptrArray with one string pointer per GUID, and a
                    // return of 1 means success. Each non-null pointer is read as exactly 36 ANSI
                    // characters, the length of a hyphenated GUID string; a null pointer leaves a
                    // null entry.
                    int result = Core.Net.bradaza_net_closet_guids((uint)TaskId, ptrArray);

                    if (result != 1)
                    {
                        UnityEngine.Debug.LogError("net_closet_guids failed with status: " + result);
                        Status = OperationStatus.Error;
                    }
                    else
                    {
                        for (int i = 0; i < count; i++)
                        {
                            if (ptrArray[i] != IntPtr.Zero)
                                guids[i] = Marshal.PtrToStringAnsi(ptrArray[i], 36);
                        }
                        ReturnedGuids = new List<string>(guids);
                    }

                    // The updated and new lists are read the same way. Each one is read only when
                    // its count is above zero, and a failed read is only logged: unlike the main
                    // list, it does not change Status.
                    int countUpdated = 0;
                    int countNew = 0;
                    Core.Net.bradaza_net_closet_count_updated((uint)TaskId, out countUpdated);
                    Core.Net.bradaza_net_closet_count_new((uint)TaskId, out countNew);

                    if (countUpdated > 0)
                    {
                        IntPtr[] ptrArrayUpdated = new IntPtr[countUpdated];
                        string[] guidsUpdated = new string[countUpdated];

                        result = Core.Net.bradaza_net_closet_guids_updated((uint)TaskId, ptrArrayUpdated);

                        if (result != 1)
                        {
                            UnityEngine.Debug.LogError("net_closet_count_updated failed with status: " + result);
                        }
                        else
                        {
                            for (int i = 0; i < countUpdated; i++)
                            {
                                if (ptrArrayUpdated[i] != IntPtr.Zero)
                                {
                                    guidsUpdated[i] = Marshal.PtrToStringAnsi(ptrArrayUpdated[i], 36);
                                }

                                NeedUpdateGuids = new List<string>(guidsUpdated);

                            }
                        }
                    }

                    if (countNew > 0)
                    {
                        IntPtr[] ptrArrayNew = new IntPtr[countNew];
                        string[] guidsNew = new string[countNew];

                        result = Core.Net.bradaza_net_closet_guids_new((uint)TaskId, ptrArrayNew);

                        if (result != 1)
                        {
                            UnityEngine.Debug.LogError("net_closet_count_new failed with status: " + result);
                        }
                        else
                        {
                            for (int i = 0; i < countNew; i++)
                            {
                                if (ptrArrayNew[i] != IntPtr.Zero)
                                {
                                    guidsNew[i] = Marshal.PtrToStringAnsi(ptrArrayNew[i], 36);
                                }

                                NewGuids = new List<string>(guidsNew);
                            }
                        }
                    }
                }

                // Runs the callback on a thread-pool task, so FetchGetData returns without waiting
                // for it, and the callback does not run on the caller's thread.
                if (CallBack != null)
                {
                    System.Threading.Tasks.Task.Run(() => CallBack(this));
                }
            }
        }

        public class GetClosetResult
        {
            public List<string> returnedGuids;
            public List<string> needUpdateGuids;
            public List<string> newGuids;
        }
    }
}
