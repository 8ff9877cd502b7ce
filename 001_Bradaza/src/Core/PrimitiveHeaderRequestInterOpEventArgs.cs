/*
 * Fetches headers for a given list of asset ids. Fetch hands RequestedGuids to the native library
 * and stores the task id. FetchGetData later copies the returned header bytes and converts each
 * one into a PrimitiveBase. Results are read in request order, so ReturnedPrimitiveHeaders[i]
 * belongs to RequestedGuids[i], and CallBack then runs on a thread-pool thread.
 */
using System;
using System.Collections.Generic;

using WelsaDex.Primitives;
using Bradaza.Core;

using UnityEngine;

namespace Bradaza.Core
{
	internal class PrimitiveHeaderRequestInterOpEventArgs : InterOpEventArgs
	{
		public PrimitiveHeaderRequestInterOpEventArgs()
		{
			RequestedGuids = new List<string>();
			ReturnedPrimitiveHeaders = new List<PrimitiveBase>();
		}
		public Action<PrimitiveHeaderRequestInterOpEventArgs> CallBack { get; set; }
		public List<string> RequestedGuids;
		public BradazaPrimitiveType PrimitiveType;
		public List<PrimitiveBase> ReturnedPrimitiveHeaders;


		public void Fetch()
		{
			UnityEngine.Debug.Log("Fetching Guids");
			var len = RequestedGuids.Count;
			var guids = RequestedGuids.ToArray();
			TaskId = (LLAPI.TaskType)Wrapper.bradaza_asset_header_fetch(len, guids);
			Status = OperationStatus.InProgress;
		}

		public void FetchGetData()
		{
			UnityEngine.Debug.Log("Fetching Data");
			var len = RequestedGuids.Count;
			var intPtr = new IntPtr[len];
			IntPtr ptrLens;
			var headerLens = new int[len];
			var returnedHeaders = new List<byte[]>();
			// The slot count is taken from RequestedGuids.Count, so the list has to stay the same
			// between Fetch and this call; a response other than 1 throws before any copy.
			var resp = Wrapper.bradaza_asset_header_fetch_data((uint)TaskId, out ptrLens, out IntPtr ptrHeaders);
			if (resp != 1)
			{
				throw new Exception("Unable to get data from asset_fetch_data");
			}
			System.Runtime.InteropServices.Marshal.Copy(ptrLens, headerLens, 0, len);
			System.Runtime.InteropServices.Marshal.Copy(ptrHeaders, intPtr, 0, len);
			for (var i = 0; i < len; i++)
			{
				if (intPtr[i] != IntPtr.Zero)
				{
					returnedHeaders.Add(new byte[headerLens[i]]);
					System.Runtime.InteropServices.Marshal.Copy(intPtr[i], returnedHeaders[i], 0, headerLens[i]);
				}
				else
				{
					returnedHeaders.Add(null);
				}

				// Missing or empty buffers still append null, keeping exactly one entry per
				// requested id.
				if (returnedHeaders[i] != null && returnedHeaders[i].Length > 0)
				{
					var tmpRetHeader = new PrimitiveBase();
					tmpRetHeader = UnityWrapper.ConvertToPrimitiveBase(returnedHeaders[i]);
					ReturnedPrimitiveHeaders.Add(tmpRetHeader);

				}
				else
				{
					ReturnedPrimitiveHeaders.Add(null);
				}
			}
			if (CallBack != null)
			{
				UnityEngine.Debug.Log("Before CallBack");
				System.Threading.Tasks.Task.Run(() => CallBack(this));
			}


		}
	}
}
