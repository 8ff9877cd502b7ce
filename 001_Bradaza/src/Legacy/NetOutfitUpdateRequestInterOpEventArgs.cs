/*
 * Carries an outfit's id, name and definition to the native update call and records whether it
 * succeeded. Fetch starts the task and must come before FetchGetData. FetchGetData checks the task
 * status and then calls CallBack synchronously, so any handlers run before FetchGetData returns.
 */
namespace Bradaza.Legacy
{
    using System;
    using Bradaza.Asset;
    using Bradaza.Core;
    using static Bradaza.Core.LLAPI;

    class NetOutfitUpdateRequestInterOpEventArgs : InterOpEventArgs
    {
        public Action<NetOutfitUpdateRequestInterOpEventArgs> CallBack { get; set; }

        // These are used to pass in Asset information to the RestAPI in prep of fetching.
        public string OutfitId { get; set; }
        public string OutfitName { get; set; }
        public byte[] OutfitDefinition { get; set; }

        public NetOutfitUpdateRequestInterOpEventArgs(string id, string name, byte[] definition)
        {
            OutfitId = id;
            OutfitName = name;
            OutfitDefinition = definition;
        }

        public void Fetch()
        {
            // Throws if OutfitDefinition is null, because its Length is read to give the native
            // call the byte count.
            TaskId = (TaskType) Net.bradaza_net_outfit_update(OutfitId, OutfitName, OutfitDefinition, OutfitDefinition.Length);
            Status = OperationStatus.InProgress;
        }

        public void FetchGetData()
        {
            IntPtr taskIDPtr;
            taskIDPtr = new IntPtr();
            var statusCode = Net.bradaza_net_outfit_update_status((uint)TaskId, ref taskIDPtr);
            // A nonzero status code means completed, as in the create request.
            if(statusCode != 0) Status = OperationStatus.Completed;
            else Status = OperationStatus.Error;

            
            if (CallBack != null) {
                CallBack(this);
            }
        }
    }
}
