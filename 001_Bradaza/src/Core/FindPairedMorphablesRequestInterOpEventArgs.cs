/*
 * Queries the native core for the morphables paired with a set of meshes and tags, as one
 * asynchronous request. Callers add mesh GUIDs and tags, then call Send, which starts a native
 * task and records its TaskId. Once that task is ready, Receive uses the same TaskId to read the
 * result count and then every result buffer. It parses each buffer into a
 * PrimitiveMorphableContainer and appends it to Morphables. Send must run before Receive, since
 * Receive reads TaskId, and every path through Receive ends in Finish, which hands this object to
 * CallBack.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Bradaza.Asset;

namespace Bradaza.Core
{
    class FindPairedMorphablesRequestInterOpEventArgs : InterOpEventArgs
    {
        /// <summary>
        /// These are sets, so adding the same GUID or tag twice sends it only once; Send passes
        /// each set as an array plus its count.
        /// </summary>
        HashSet<string> MeshGuids;
        HashSet<string> Tags;
        /// <summary>
        /// Filled by Receive; GetMorphables returns this same list instance, so the caller sees the
        /// entries that Receive appends to it.
        /// </summary>
        List<PrimitiveMorphableContainer> Morphables = null;

        Action<FindPairedMorphablesRequestInterOpEventArgs> _callBack;
        public Action<FindPairedMorphablesRequestInterOpEventArgs> CallBack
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

        public FindPairedMorphablesRequestInterOpEventArgs()
        {
            MeshGuids = new HashSet<string>();
            Tags = new HashSet<string>();
            Morphables = new List<PrimitiveMorphableContainer>();
            OpType = OperationType.ProjectionFindPairedMorphables;
        }

        public override OperationType OpType
        {
            get
            {
                return OperationType.ProjectionFindPairedMorphables;
            }
        }

        public void AddMeshGuid(string mesh_guid)
        {
            MeshGuids.Add(mesh_guid);
        }

        public void AddTag(string tag)
        {
            Tags.Add(tag);
        }

        public List<PrimitiveMorphableContainer> GetMorphables()
        {
            return Morphables;
        }

        public void Send()
        {
            try
            {
                // On success the task id is kept for Receive; if the native call throws, Status
                // becomes Error and TaskId keeps whatever value it had before.
                TaskId = Wrapper.bradaza_projection_find_paired_morphables(
                    MeshGuids.ToArray(),
                    MeshGuids.Count,
                    Tags.ToArray(),
                    Tags.Count);

                Status = OperationStatus.InProgress;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);

                Status = OperationStatus.Error;
            }
        }

        public void Receive()
        {
            int count = 0;

            int ret = Wrapper.bradaza_projection_find_paired_morphables_count(TaskId, out count);

            if (ret != 0)
            {
                UnityEngine.Debug.LogError("Failed to find paired morphables count");

                Status = OperationStatus.Error;
                this.Finish();
                return;
            }
            // A count of zero skips the data call, so the request completes with an empty
            // Morphables list.
            if (count > 0)
            {
                IntPtr[] morphBuffs = new IntPtr[count];
                // The native call fills entry i of morphBuffs with a buffer pointer and entry i of
                // morphLens with that buffer's byte length, so both arrays are sized to count.
                int[] morphLens = new int[count];

                try
                {
                    ret = Wrapper.bradaza_projection_find_paired_morphables_data(TaskId, morphBuffs, morphLens);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);

                    Status = OperationStatus.Error;
                    this.Finish();
                    return;
                }

                // A parse failure stops at that entry; morphables already appended stay in the
                // list while Status is Error.
                for (int j = 0; j < count; j++)
                {
                    try
                    {
                        // duplicate data as the core will free
                        byte[] data = new byte[morphLens[j]];

                        Marshal.Copy(morphBuffs[j], data, 0, morphLens[j]);

                        PrimitiveMorphableContainer newMorph = new PrimitiveMorphableContainer();
                        newMorph.ReadFromBytes(data);
                        Morphables.Add(newMorph);
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogException(e);

                        Status = OperationStatus.Error;
                        this.Finish();
                        return;
                    }
                }
            }

            Status = OperationStatus.Completed;
            this.Finish();
        }

        /// <summary>
        /// Runs CallBack on a thread-pool thread, so it may run after Receive has returned and off
        /// the calling thread; with no CallBack set, nothing is notified.
        /// </summary>
        private void Finish()
        {
            if (CallBack != null)
            {
                System.Threading.Tasks.Task.Run(() => CallBack(this));
            }
        }
    }
}
