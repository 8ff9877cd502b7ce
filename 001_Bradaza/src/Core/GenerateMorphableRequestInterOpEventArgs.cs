/*
 * Generates a morphable for each target mesh from one source mesh and morphable through the native
 * core. Fetch starts one native task per entry in TargetMeshGuids and records which target each
 * task id belongs to. FetchGetData is then called once per finished task id: it copies and parses
 * that task's result into GeneratedMorphs under the target's GUID, frees the task and drops its
 * map entry. When GeneratedMorphs holds as many entries as TargetMeshGuids, the stopwatch stops
 * and CallBack runs on a thread-pool thread. _lock is held while Fetch starts tasks and around
 * FetchGetData's native data call and map removals.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Bradaza.Asset;
using Bradaza.Utils;

namespace Bradaza.Core
{
    class GenerateMorphableRequestInterOpEventArgs : InterOpEventArgs
    {
        private string _sourceMeshGuid;
        private string _sourceMorphableGuid;

        public Asset.PrimitiveMorphableContainer SourceMorphable;

        /// <summary>
        /// Null by default; passed unchanged to every generate call, together with Refresh.
        /// </summary>
        public string SourceMeshMasksWeightsId = null;

        /// <summary>
        /// Its Count is the completion threshold checked at the end of FetchGetData, so changing
        /// the set after Fetch changes how many results are awaited.
        /// </summary>
        public HashSet<string> TargetMeshGuids = new HashSet<string>();

        /// <summary>
        /// Keyed by target mesh GUID; a second result for the same target replaces the first rather
        /// than adding an entry.
        /// </summary>
        public Dictionary<string, Asset.PrimitiveMorphableContainer> GeneratedMorphs;

        public float MorphValue;

        public bool Refresh = false;

        private Action<GenerateMorphableRequestInterOpEventArgs> _callBack;

        private OnSetMorphComplete _userCallBack;

        /// <summary>
        /// Maps each native task id from Fetch to its target mesh GUID. FetchGetData removes the
        /// entry on success and on failure, so the keys left are tasks not yet collected.
        /// </summary>
        private Dictionary<LLAPI.TaskType, string> _taskIdToTargetMeshMap;

        public string SourceMeshGuid
        {
            get
            {
                return _sourceMeshGuid;
            }
            set
            {
                _sourceMeshGuid = value;
            }
        }

        public string SourceMorphableGuid
        {
            get
            {
                return _sourceMorphableGuid;
            }
            set
            {
                _sourceMorphableGuid = value;
            }
        }

        public Action<GenerateMorphableRequestInterOpEventArgs> CallBack
        {
            get
            {
                return _callBack;
            }
            set
            {
                _callBack = value;
            }
        }

        public OnSetMorphComplete UserCallBack
        {
            get
            {
                return _userCallBack;
            }
            set
            {
                _userCallBack = value;
            }
        }

        public Dictionary<LLAPI.TaskType, string> TaskIdToTargetMeshMap
        {
            get
            {
                return _taskIdToTargetMeshMap;
            }
            private set
            {
                _taskIdToTargetMeshMap = value;
            }
        }

        /// <summary>
        /// Builds a new list from the map's keys on each read, so later removals from the map do
        /// not alter a list already returned.
        /// </summary>
        public List<LLAPI.TaskType> TaskIdList
        {
            get
            {
                List<LLAPI.TaskType> tempList = new List<LLAPI.TaskType>(TaskIdToTargetMeshMap.Keys);
                return tempList;
            }
        }

        /// <summary>
        /// Runs from the start of Fetch until the result that brings GeneratedMorphs up to the
        /// target count.
        /// </summary>
        protected Stopwatch sw = new Stopwatch();
        public object _lock = new object();

        public GenerateMorphableRequestInterOpEventArgs()
        {
            OpType = OperationType.GenerateMorphableRequest;
            GeneratedMorphs = new Dictionary<string, PrimitiveMorphableContainer>();
            TaskIdToTargetMeshMap = new Dictionary<LLAPI.TaskType, string>();
        }

        /// <summary>
        /// Holds _lock for the whole loop, so FetchGetData cannot make its locked native call or
        /// remove map entries until every task has been started and recorded.
        /// </summary>
        public void Fetch()
        {
            sw.Start();

            lock (_lock)
            {
                foreach (var TargetMeshGuid in TargetMeshGuids)
                {
                    uint tid = Wrapper.bradaza_projection_generate_morphable(
                        SourceMeshGuid,
                        SourceMorphableGuid,
                        TargetMeshGuid,
                        SourceMeshMasksWeightsId,
                        Refresh);
                    // Dictionary.Add throws if the native side returns a task id that is already
                    // in the map.
                    TaskIdToTargetMeshMap.Add(tid, TargetMeshGuid);
                }

                Status = OperationStatus.InProgress;
            }
        }

        /// <summary>
        /// Collects one finished task. A negative native result first removes the task from the
        /// queue manager, frees it and drops its map entry, then throws an exception chosen by the
        /// code. Otherwise nBytes bytes are copied from IP before the task is freed.
        /// </summary>
        public void FetchGetData(LLAPI.TaskType CurrentTaskId)
        {
            IntPtr IP = new IntPtr();
            UInt64 nBytes = 0;
            int ret = 0;
            lock (_lock)
            {
                ret = Wrapper.bradaza_projection_generate_morphable_data(CurrentTaskId, out nBytes, out IP);
            }
            if (ret < 0)
            {
                InterOpQueueManager.Instance.RemoveTaskFromList(CurrentTaskId);
                Wrapper.bradaza_task_free(CurrentTaskId);
                lock (_lock)
                {
                    TaskIdToTargetMeshMap.Remove(CurrentTaskId);
                }
            }
            // -1 and -201 log the offending GUID before throwing, and -202 logs all target GUIDs
            // joined by commas.
            switch (ret)
            {
                case -1:
                    UnityEngine.Debug.LogError("Asked to project but source mesh can't be found: " + SourceMeshGuid);
                    throw new Exception("Could not find source mesh in database");
                case -200:
                    throw new Exception("Could not find source morph in database");
                case -201:
                    UnityEngine.Debug.LogError("Failed to locate source morph: " + SourceMorphableGuid);
                    throw new Exception("Could not find source morphable in database");
                case -202:
                    string targetMeshList = string.Join(",", TargetMeshGuids.ToArray<string>());
                    UnityEngine.Debug.LogError("Failed to locate one of the following target meshes: " + targetMeshList);

                    throw new Exception("Could not find target mesh in database");
                case -203:
                    throw new Exception("Could not find source mask in database");
                case -204:
                    throw new Exception("Failed to generate dependent morph");
                case -14:
                    throw new Exception("Failed to parse primitive");
                default:
                    // Any other negative code throws with the number in the message; zero or a
                    // positive value falls through to the copy.
                    if (ret < 0)
                        throw new Exception("Failed to generate morphable, error code " + ret);
                    break;
            }
            // duplicate data as the core will free
            byte[] data = new byte[(int)nBytes];

            Marshal.Copy(IP, data, 0, (int)nBytes);

            InterOpQueueManager.Instance.RemoveTaskFromList(CurrentTaskId);
            Wrapper.bradaza_task_free(CurrentTaskId);

            Asset.PrimitiveMorphableContainer newMorph = new Asset.PrimitiveMorphableContainer();
            newMorph.ReadFromBytes(data);
            // The parsed morph's id is replaced with SourceMorphableGuid, so every generated morph
            // carries the source morphable's id whatever id came back in the data.
            newMorph.MorphData.Info.Id = SourceMorphableGuid;
            GeneratedMorphs[TaskIdToTargetMeshMap[CurrentTaskId]] = newMorph;

            lock (_lock)
            {
                TaskIdToTargetMeshMap.Remove(CurrentTaskId);
            }

            // Example: with three targets, the third successful call makes Count 3 == 3 and fires
            // CallBack. A target whose call threw never adds an entry, so the count cannot reach
            // the threshold. Status is set to Completed only when CallBack is set.
            if (GeneratedMorphs.Count == TargetMeshGuids.Count)
            {
                sw.Stop();

                if (CallBack != null)
                {
                    Status = OperationStatus.Completed;
                    //Run the callback in a seperate thread
                    System.Threading.Tasks.Task.Run(() => CallBack(this));
                }
            }
        }
    }
}
