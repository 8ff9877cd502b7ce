/*
 * Asks the native layer to delete one outfit by id and reports the result. Fetch stores the native
 * task id. FetchGetData then reads that task's status, sets Completed for nonzero and Error for
 * zero, and calls CallBack synchronously when one is set.
 */
namespace Bradaza.Legacy
{
    using System;
    using Bradaza.Core;
    using static Bradaza.Core.LLAPI;

    class NetOutfitDeleteRequestInterOpEventArgs : InterOpEventArgs
    {
        public Action<NetOutfitDeleteRequestInterOpEventArgs> CallBack { get; set; }

        // Used to pass in the ID of the outfit to be deleted
        public string OutfitId { get; set; }

        // Constructor
        public NetOutfitDeleteRequestInterOpEventArgs(string outfitId)
        {
            OutfitId = outfitId;
        }

        public void Fetch()
        {
            TaskId = (TaskType)Net.bradaza_net_outfit_delete(OutfitId);
            Status = OperationStatus.InProgress;
        }

        public void FetchGetData()
        {
            var completed = Net.bradaza_net_outfit_delete_status((uint)TaskId);
            Status = Convert.ToBoolean(completed) ? OperationStatus.Completed : OperationStatus.Error;

            if (CallBack != null) {
                CallBack(this);
            }
        }
    }
}
