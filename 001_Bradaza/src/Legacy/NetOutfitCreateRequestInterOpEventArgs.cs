/*
 * Sends an outfit's id, name and definition bytes to the native outfit update call and later reads
 * back whether the call finished. Fetch must run first to set TaskId. FetchGetData then maps a
 * nonzero status to Completed and anything else to Error, and invokes CallBack directly on the
 * calling thread.
 */
namespace Bradaza.Legacy
{
    using System;
    using Bradaza.Asset;
    using Bradaza.Core;
    using static Bradaza.Core.LLAPI;

    class NetOutfitCreateRequestInterOpEventArgs : InterOpEventArgs
    {
        public Action<NetOutfitCreateRequestInterOpEventArgs> CallBack { get; set; }

        // These are used to pass in Asset information to the RestAPI in prep of fetching.
        public string OutfitId { get; set; }
        public string OutfitName { get; set; }
        public byte[] OutfitDefinition { get; set; }

        public NetOutfitCreateRequestInterOpEventArgs(string id, string name, byte[] definition)
        {
            OutfitId = id;
            OutfitName = name;
            OutfitDefinition = definition;
        }

        public void Fetch()
        {
            // OutfitDefinition must not be null here, since its Length is passed to the native
            // call as the byte count.
            TaskId = (TaskType) Net.bradaza_net_outfit_update(OutfitId, OutfitName, OutfitDefinition, OutfitDefinition.Length);
            Status = OperationStatus.InProgress;
        }

        public void FetchGetData()
        {
            IntPtr taskIDPtr;
            taskIDPtr = new IntPtr();
            var statusCode = Net.bradaza_net_outfit_update_status((uint)TaskId, ref taskIDPtr);
            Status = Convert.ToBoolean(statusCode) ? OperationStatus.Completed : OperationStatus.Error;

            if (CallBack != null) {
                CallBack(this);
            }
        }
    }
}
