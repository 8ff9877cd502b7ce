/*
 * Requests the user's personal outfit list through the native layer and parses each returned entry
 * into an AvatarInfo. It follows the same steps as the app list request, except that Fetch starts
 * bradaza_net_outfit_list. FetchGetData then reads the count and contents for the stored TaskId
 * and appends the outfits to ReturnedOutfits. Last, it queues CallBack on a pool thread, so the
 * caller does not wait for the callback.
 */
namespace Bradaza.Legacy {
    using System;
    using System.Collections.Generic;
    using Bradaza.Asset;
    using Bradaza.Core;
    using static Bradaza.Core.LLAPI;

    class NetOutfitPersonalRequestInterOpEventArgs : InterOpEventArgs {
        public Action<NetOutfitPersonalRequestInterOpEventArgs> CallBack { get; set; }
        public delegate void OnComplete(bool success);
        /// <summary>
        /// Appended to without being cleared, so a second FetchGetData on the same instance
        /// duplicates entries; whoever reads it gets this same list object.
        /// </summary>
        public List<AvatarInfo> ReturnedOutfits = new List<AvatarInfo>();

        public NetOutfitPersonalRequestInterOpEventArgs() {
        }

        public void Fetch() {
            TaskId = ( TaskType ) Net.bradaza_net_outfit_list();
            Status = OperationStatus.InProgress;
        }

        // In the event we don't need a callback to continue the operation, we can use
        // this alternative function to fetch the results
        public void FetchGetData() {
            int outfitCount = 0;
            var completed = Net.bradaza_net_outfit_list_count((uint)TaskId, out outfitCount);
            // A successful call with a count of zero completes with an empty list.
            Status = Convert.ToBoolean(completed)
                ? OperationStatus.Completed
                : OperationStatus.Error;

            if ( Status == OperationStatus.Completed && outfitCount > 0 ) {
                // Sized by the count from the first call, because the contents call writes one
                // entry per outfit into each array.
                var dataList = new IntPtr[outfitCount];
                var nameList = new IntPtr[outfitCount];
                var idList = new IntPtr[outfitCount];
                var result = new List<byte[]>();
                var stringNames = new string[outfitCount];
                var stringIds = new string[outfitCount];
                var dataSizeList = new int[outfitCount];

                int getOutfitListResult = (int) Net.bradaza_net_outfit_list_contents((uint)TaskId, idList, nameList, dataList, dataSizeList);
                if (getOutfitListResult != 1)
                {
                    // Thrown before the callback is queued, so a failure here leaves CallBack
                    // uninvoked and Status still set to Completed.
                    throw new Exception("Unable to get outfit list");
                }
                
                for ( var i = 0; i < outfitCount; ++i ) {
                    stringNames[i] = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(idList[i]);
                    stringIds[i] = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(nameList[i]);
                    var buffer = new byte[dataSizeList[i]];
                        IntPtr p = dataList[i];
                        // Each buffer's length comes from the matching dataSizeList slot; for
                        // example, a size of 512 copies 512 bytes from that outfit's pointer.
                        System.Runtime.InteropServices.Marshal.Copy(p, buffer, 0, dataSizeList[i]);
                    result.Add( buffer );

                    AvatarInfo tmpInfo = new AvatarInfo(result[i] );
                    ReturnedOutfits.Add(tmpInfo);
                }
            }

            // If we have a callback, then queue this operation for processing
            if ( CallBack != null ) {
                System.Threading.Tasks.Task.Run(() => CallBack(this));
            }
        }
    }
}
