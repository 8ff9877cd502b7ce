/*
 * Loads full primitives for a list of asset ids from the native library. Fetch removes empty and
 * duplicate ids, starts the native fetch and keeps its task id. FetchGetData then queues a job
 * that copies each slot's header and body bytes into managed arrays, reads the header to pick a
 * container type, and parses the body into that container. ReturnedPrimitiveHeaders and
 * ReturnedPrimitives end with one entry per remaining id, null where a slot failed, and Status
 * records any failure before OnComplete and CallBack run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Bradaza.Core;
using Google.Protobuf;
using WelsaDex.Primitives;
using UnityEngine;
using Bradaza.Asset;

namespace Bradaza.Core
{
	internal class PrimitiveRequestInterOpEventArgs : InterOpEventArgs
	{
		/// <summary>
		/// Turns on stopwatch timing; it must be true before Fetch, which creates sw, and stay true
		/// through the job, which reads it.
		/// </summary>
		public bool debug = false;
		public PrimitiveRequestInterOpEventArgs()
		{
			FreeImmediately = false;
			RequestedGuids = new List<string>();
			ReturnedPrimitiveHeaders = new List<PrimitiveBase>();
			ReturnedPrimitives = new List<IPrimitive>();

		}
		public Action<PrimitiveRequestInterOpEventArgs> CallBack { get; set; }
		public List<string> RequestedGuids { get; set; }
		public BradazaPrimitiveType PrimitiveType { get; set; }
		public List<PrimitiveBase> ReturnedPrimitiveHeaders { get; set; }
		public List<IPrimitive> ReturnedPrimitives { get; set; }
		public override event OnCompleteCallback OnComplete;
		/// <summary>
		/// Shared between Fetch and the queued job, so in debug the timing spans from the start of
		/// Fetch until the job finishes.
		/// </summary>
		protected Stopwatch sw;


		public void Fetch()
		{
			if (debug)
			{
				sw = new Stopwatch();
				sw.Start();
			}

			var guidHash = new HashSet<string>();
			// The loop walks backwards so RemoveAt never shifts an index still to be visited, and
			// the last copy of a duplicate is the one kept. Example: ["a", "b", "a"] keeps "a" at
			// index 2, keeps "b", then drops "a" at index 0, giving ["b", "a"].
			for (var i = RequestedGuids.Count - 1; i >= 0; i--)
			{
				if (string.IsNullOrEmpty(RequestedGuids[i]))
				{
					UnityEngine.Debug.LogWarning("You're requesting a null or empty guid, your stuff has broken references fix it");
					RequestedGuids.RemoveAt(i);
				}
				else if (guidHash.Contains(RequestedGuids[i]))
				{
					UnityEngine.Debug.LogWarning("There is a duplicate guid: " + RequestedGuids[i] + " pruning");
					RequestedGuids.RemoveAt(i);
				}
				else
					guidHash.Add(RequestedGuids[i]);
			}

			// Pruning has to finish first, because FetchGetData reads RequestedGuids.Count slots
			// and maps slot i to RequestedGuids[i].
			var len = RequestedGuids.Count;
			var guids = RequestedGuids.ToArray();
			TaskId = (LLAPI.TaskType)Wrapper.bradaza_asset_fetch(len, guids);
			Status = OperationStatus.InProgress;
		}

		/// <summary>
		/// The work runs inside a Job pushed onto MainQueue and flagged as not main-thread.
		/// parentJobId is stored as the job's parent id and is -1 when omitted.
		/// </summary>
		public void FetchGetData(int parentJobId = -1)
		{
			var j = new Job();
			j.parentId = parentJobId;
			j.name = "RequestPrimitieve.main";
			j.mainThread = false;
			j.function = (Job a) =>
			{
				if (debug)
				{
					// sw has been running since Fetch, so this first reading covers the time from
					// Fetch until the job starts; it is then reset for the copy phase.
					sw.Stop();
					UnityEngine.Debug.Log("PrimitiveRequestInterOpEventArgs.Fetch took: " + sw.ElapsedMilliseconds + "ms");
					sw.Reset();
					sw.Start();
				}
				var len = RequestedGuids.Count;
				var headerIntPtr = new IntPtr[len];
				var bodyIntPtr = new IntPtr[len];
				IntPtr headerArrayPtr;
				IntPtr ptrHeaderLens;
				IntPtr bodyArrayPtr;
				IntPtr ptrBodyLens;
				var headerLens = new int[len];
				var bodyLens = new int[len];
				var returnedHeaders = new List<byte[]>();
				var returnedBodies = new List<byte[]>();
				var resp = Wrapper.bradaza_asset_fetch_data((uint)TaskId, out ptrHeaderLens, out headerArrayPtr, out ptrBodyLens, out bodyArrayPtr);
				// A failed response only marks the error; the null pointer checks below then do not
				// throw and the callbacks still fire.
				if (resp != 1)
				{
					UnityEngine.Debug.LogWarning("Unsuccessful in requesting data for TaskId " + TaskId.Value);
					Status = OperationStatus.Error;
				}
				if (ptrHeaderLens == IntPtr.Zero && Status != OperationStatus.Error)
				{
					UnityEngine.Debug.LogError("ptr_head_lens is null, something bad happend in our dll");
					throw new Exception("ptr_header_lens must not be a null pointer");
				}
				if (ptrBodyLens == IntPtr.Zero && Status != OperationStatus.Error)
				{
					UnityEngine.Debug.LogError("ptr_body_lens is null, something bad happend in our dll");
					throw new Exception("ptr_body_lens must not be a null pointer");
				}
				// On error nothing is copied, both result lists stay unchanged, and control goes
				// straight to the callbacks.
				if (Status != OperationStatus.Error)
				{
					// Four native arrays are copied: per-slot header lengths, per-slot body
					// lengths, and the tables of pointers to each slot's header and body bytes.
					Marshal.Copy(ptrHeaderLens, headerLens, 0, len);
					Marshal.Copy(ptrBodyLens, bodyLens, 0, len);
					Marshal.Copy(headerArrayPtr, headerIntPtr, 0, len);
					Marshal.Copy(bodyArrayPtr, bodyIntPtr, 0, len);
					if (debug)
					{
						sw.Stop();
						UnityEngine.Debug.Log("PrimitiveRequestInterOpEventArgs.Marshall A took: " + sw.ElapsedMilliseconds + "ms");
						sw.Start();
					}
					var swPB = new Stopwatch();
					// Each iteration that does not throw out of the job appends exactly one entry
					// to ReturnedPrimitiveHeaders and one to ReturnedPrimitives, so index i in
					// both lists matches RequestedGuids[i].
					for (var i = 0; i < len; i++)
					{
						var guid = RequestedGuids[i];
						if (headerIntPtr[i] != IntPtr.Zero)
						{
							returnedHeaders.Add(new byte[headerLens[i]]);
							Marshal.Copy(headerIntPtr[i], returnedHeaders[i], 0, headerLens[i]);
						}
						else
						{
							returnedHeaders.Add(null);
						}
						if (bodyIntPtr[i] != IntPtr.Zero)
						{
							returnedBodies.Add(new byte[bodyLens[i]]);
							Marshal.Copy(bodyIntPtr[i], returnedBodies[i], 0, bodyLens[i]);
						}
						else
						{
							returnedBodies.Add(null);
						}
						if (returnedHeaders[i] != null && returnedHeaders[i].Length > 0)
						{
							var tmpRetHeader = new PrimitiveBase();
							tmpRetHeader = UnityWrapper.ConvertToPrimitiveBase(returnedHeaders[i]);
							// A null conversion is only logged here. Reading PrimitiveDataType
							// from it inside the try then throws, so the slot ends with a null
							// primitive and Status set to Error.
							if (tmpRetHeader == null)
							{
								UnityEngine.Debug.Log("Unable to convert primitive, bad data?");
								UnityEngine.Debug.Log("sub_headers: " + i);
								UnityEngine.Debug.Log(returnedHeaders[i].Length);
								var str = System.Text.Encoding.UTF8.GetString(returnedHeaders[i]);

								UnityEngine.Debug.Log(str);

							}
							ReturnedPrimitiveHeaders.Add(tmpRetHeader);

							try
							{
								// Default container: for PrimUnknown it stays unparsed with
								// success false, and that empty container is still returned for
								// the slot.
								Primitive primitive = new PrimitiveAvatarSchematicContainer();

								bool success = false;
								swPB.Start();
								// The header's type picks the container class, and ReadFromBytes
								// fills that container from this slot's body bytes.
								switch (tmpRetHeader.PrimitiveDataType)
								{
									case BradazaPrimitiveType.PrimUnknown:
										UnityEngine.Debug.LogWarning("Asking to parse type of PrimUnknown, this isn't likely to work");
										break;
									case BradazaPrimitiveType.PrimMesh:
										primitive = new PrimitiveMeshContainer();
										success = ((PrimitiveMeshContainer)primitive).ReadFromBytes(returnedBodies[i]);
										break;
									case BradazaPrimitiveType.PrimRig:
										primitive = new PrimitiveRigContainer();
										success = ((PrimitiveRigContainer)primitive).ReadFromBytes(returnedBodies[i]);
										break;
									case BradazaPrimitiveType.PrimMaterial:
										primitive = new PrimitiveMaterialContainer();
										success = ((PrimitiveMaterialContainer)primitive).ReadFromBytes(returnedBodies[i]);
										break;
									case BradazaPrimitiveType.PrimSchematic:
										primitive = new PrimitiveSchematicContainer();
										success = ((PrimitiveSchematicContainer)primitive).ReadFromBytes(returnedBodies[i]);
										break;
									case BradazaPrimitiveType.PrimTexture:
										primitive = new PrimitiveTextureContainer();
										success = ((PrimitiveTextureContainer)primitive).ReadFromBytes(returnedBodies[i]);
										break;
									case BradazaPrimitiveType.PrimMount:
										primitive = new PrimitiveMountingPointContainer();
										success = ((PrimitiveMountingPointContainer)primitive).ReadFromBytes(returnedBodies[i]);
										break;
									case BradazaPrimitiveType.PrimAvatar:
										primitive = new PrimitiveAvatarSchematicContainer();
										success = ((PrimitiveAvatarSchematicContainer)primitive).ReadFromBytes(returnedBodies[i]);
										break;
									case BradazaPrimitiveType.PrimEye:
										primitive = new PrimitiveEyeContainer();
										success = ((PrimitiveEyeContainer)primitive).ReadFromBytes(returnedBodies[i]);
										break;
									case BradazaPrimitiveType.PrimMorphable:
										primitive = new PrimitiveMorphableContainer();
										success = ((PrimitiveMorphableContainer)primitive).ReadFromBytes(returnedBodies[i]);
										break;
									case BradazaPrimitiveType.PrimCompat:
										primitive = new PrimitiveCompatibilityContainer();
										success = ((PrimitiveCompatibilityContainer)primitive).ReadFromBytes(returnedBodies[i]);
										break;
									case BradazaPrimitiveType.PrimDecal:
										primitive = new PrimitiveDecalContainer();
										success = ((PrimitiveDecalContainer)primitive).ReadFromBytes(returnedBodies[i]);
										break;
									case BradazaPrimitiveType.PrimPose:
										primitive = new PrimitivePoseContainer();
										success = ((PrimitivePoseContainer)primitive).ReadFromBytes(returnedBodies[i]);
										break;
									case BradazaPrimitiveType.PrimMaterialVariation:
										primitive = new PrimitiveMaterialVariationContainer();
										success = ((PrimitiveMaterialVariationContainer)primitive).ReadFromBytes(returnedBodies[i]);
										break;
									case BradazaPrimitiveType.PrimCollection:
										primitive = new PrimitiveCollectionContainer();
										success = ((PrimitiveCollectionContainer)primitive).ReadFromBytes(returnedBodies[i]);
										break;
									case BradazaPrimitiveType.PrimWeights:
										primitive = new PrimitiveWeightsContainer();
										success = ((PrimitiveWeightsContainer)primitive).ReadFromBytes(returnedBodies[i]);
										break;
									default:
										UnityEngine.Debug.LogError("Can't process unhandled primitive: " + (int)tmpRetHeader.PrimitiveDataType);
										// Throws into the catch below, which records a null
										// primitive and sets Error for this slot; later slots
										// still run.
										throw new Exception("Processing primitive of unhandled type, you must add support for it");
								}
								// A parse that returns false is only logged; the container is kept
								// and Status is left unchanged.
								if (!success)
								{
									UnityEngine.Debug.LogError("Failed to parse protobuf for guid: " + guid + " type: " + tmpRetHeader.PrimitiveDataType);
								}


								swPB.Stop();
								ReturnedPrimitives.Add(primitive);
							}
							catch (Exception e)
							{
								UnityEngine.Debug.LogError("Failed to parse primitive");
								UnityEngine.Debug.LogException(e);
								ReturnedPrimitives.Add(null);
								Status = OperationStatus.Error;
							}
						}
						else
						{
							// Missing or empty header: both lists get null for this slot and
							// Status becomes Error, so Completed is not reported for this request.
							UnityEngine.Debug.LogWarning("Bad header for record: " + RequestedGuids[i] + " slot: " + i + " data len: " + headerLens[i] + " are you sure the key requested is valid?");
							ReturnedPrimitiveHeaders.Add(null);
							ReturnedPrimitives.Add(null);
							Status = OperationStatus.Error;
						}

					}
					// Free runs only when the native data was read, after every slot's bytes have
					// been copied into managed arrays.
					Free();
					if (debug)
					{
						sw.Stop();
						// In debug, a run over 100 ms is logged as a warning together with the
						// time spent in ReadFromBytes; a faster run gets a plain log.
						if (sw.ElapsedMilliseconds > 100)
						{
							UnityEngine.Debug.LogWarning("PrimitiveRequestInterOpEventArgs.FetchGetData took: " + sw.ElapsedMilliseconds + "ms");
							UnityEngine.Debug.LogWarning("PrimitiveRequestInterOpEventArgs.PB took: " + swPB.ElapsedMilliseconds + "ms");

						}
						else
						{
							UnityEngine.Debug.Log("PrimitiveRequestInterOpEventArgs.FetchGetData took: " + sw.ElapsedMilliseconds + "ms");
							UnityEngine.Debug.Log("PrimitiveRequestInterOpEventArgs.PB took: " + swPB.ElapsedMilliseconds + "ms");
						}
					}
				}
				// OnComplete runs synchronously on the job's thread before CallBack is started.
				// Status becomes Completed only when CallBack is set and no error occurred; with
				// only OnComplete set, Status stays InProgress.
				if (OnComplete != null || CallBack != null)
				{
					if (OnComplete != null)
					{
						OnComplete();
					}

					if (CallBack != null)
					{
						if (Status == OperationStatus.Error)
						{
							UnityEngine.Debug.LogWarning("Got error when fetching primitives, still firing callback though");

						}
						else
						{
							Status = OperationStatus.Completed;
						}
						// CallBack is started whether or not Status is Error, so receivers have to
						// check Status themselves.
						System.Threading.Tasks.Task.Run(() => CallBack(this));

					}
				}
				return true;
			};
			j.OnJobFinally += (Job jo) => { };
			MainQueue.Instance.Push(j, null);
		}
	}
}
