/*
 * Fetches every asset header from the native library in two steps. Fetch starts a native task and
 * keeps its id in TaskId. FetchGetData later reads that task's results into
 * ReturnedPrimitiveHeaders, taking the result count from the native status call rather than from
 * any request list. Each native slot yields one list entry, which is null when its buffer is
 * missing or empty or does not convert, and CallBack then runs on a thread-pool thread.
 */
using System;
using System.Collections.Generic;

using WelsaDex.Primitives;
using Bradaza.Core;

using Google.Protobuf;
using UnityEngine;

namespace Bradaza.Core
{
    internal class PrimitiveAllHeaderRequestInterOpEventArgs : InterOpEventArgs
    {
        public PrimitiveAllHeaderRequestInterOpEventArgs()
        {
            ReturnedPrimitiveHeaders = new List<PrimitiveBase>();
        }
        public Action<PrimitiveAllHeaderRequestInterOpEventArgs> CallBack { get; set; }
#pragma warning disable 0108
        public BradazaPrimitiveType PrimitiveType;
#pragma warning restore 0108
        public List<PrimitiveBase> ReturnedPrimitiveHeaders;

        public Action PiggyCallBack { get; set; }
        public void Fetch()
        {
            TaskId = (LLAPI.TaskType)Wrapper.bradaza_asset_all_header_fetch();
            Status = OperationStatus.InProgress;
        }

        public void FetchGetData()
        {
            var respLen = 0;
            // The status call reports through respLen how many slots the task returned, and that
            // count sizes every array below.
            Int32 resp = Wrapper.bradaza_asset_all_header_status((uint)TaskId, out respLen);
            var len = respLen;
            var headerIntPtr = new IntPtr[len];
            var bodyIntPtr = new IntPtr[len];
            IntPtr headerArrayPtr;
            IntPtr bodyArrayPtr;
            var headerLens = new int[len];
            var returnedHeaders = new List<byte[]>();
            // Two native arrays come back: the first holds one int length per slot, and the second
            // holds one pointer per slot to that slot's header bytes. Any response other than 1
            // throws before anything is copied.
            resp = Wrapper.bradaza_asset_all_header_fetch_data((uint)TaskId, out headerArrayPtr, out bodyArrayPtr);
            if (resp != 1)
            {
                throw new Exception("Unable to get data from asset_fetch_data");
            }
            System.Runtime.InteropServices.Marshal.Copy(headerArrayPtr, headerLens, 0, len);
            System.Runtime.InteropServices.Marshal.Copy(bodyArrayPtr, headerIntPtr, 0, len);
            bodyIntPtr = headerIntPtr;

            // Every branch appends exactly one entry to returnedHeaders and one to
            // ReturnedPrimitiveHeaders per iteration, so index i in both refers to native slot i.
            for (var i = 0; i < len; i++)
            {
                if (bodyIntPtr[i] != IntPtr.Zero)
                {
                    returnedHeaders.Add(new byte[headerLens[i]]);
                    System.Runtime.InteropServices.Marshal.Copy(bodyIntPtr[i], returnedHeaders[i], 0, headerLens[i]);
                }
                else
                {
                    returnedHeaders.Add(null);
                }

                if (returnedHeaders[i] != null && returnedHeaders[i].Length > 0)
                {
                    var tmpRetHeader = UnityWrapper.ConvertToPrimitiveBase(returnedHeaders[i]);
                    // A failed conversion is logged with its raw bytes shown as UTF-8 and ASCII
                    // text, and the null result is still appended so positions stay aligned.
                    if (tmpRetHeader == null)
                    {
                        UnityEngine.Debug.Log("Unable to convert primitive, bad data?");
                        UnityEngine.Debug.Log("sub_headers: " + i);
                        UnityEngine.Debug.Log(returnedHeaders[i].Length);
                        var strUni = System.Text.Encoding.UTF8.GetString(returnedHeaders[i]);
                        var strAscii = System.Text.Encoding.ASCII.GetString(returnedHeaders[i]);

                        UnityEngine.Debug.Log(strUni);
                        UnityEngine.Debug.Log(strAscii);
                    }

                    ReturnedPrimitiveHeaders.Add(tmpRetHeader);

                }
                else
                {
                    ReturnedPrimitiveHeaders.Add(null);

                }
            }

            if (CallBack != null)
            {
                System.Threading.Tasks.Task.Run(() => CallBack(this));
            }
        }
    }
}
