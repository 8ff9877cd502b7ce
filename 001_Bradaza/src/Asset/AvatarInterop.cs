/*
 * Wraps two native avatar requests as operation objects: one lists the available avatars, the
 * other fetches a user's avatar recipes. Each runs in two steps. Fetch starts the native task and
 * stores its TaskId, and FetchGetData later reads that task's results as native buffers, copies
 * them into managed arrays and parses them into PrimitiveAvatarSchematicContainer objects. Both
 * report through Status and finish by queuing CallBack on a task, whether they end as Completed or
 * Error.
 */
using Bradaza.Core;
using static Bradaza.Core.LLAPI;
using Bradaza.Serialization;
using WelsaDex.Primitives;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Bradaza.Asset {

	class AvatarFetchInterOpEventArgs: InterOpEventArgs {
		public Action<AvatarFetchInterOpEventArgs> CallBack { get; set; }

		public bool refresh = false;

		public List<PrimitiveAvatarSchematicContainer> AvatarContainers = new List<PrimitiveAvatarSchematicContainer>();
		/// <summary>
		/// _count stays -1 until FetchGetData reads the native count; it counts buffers, not parsed
		/// avatars.
		/// </summary>
		protected int _count = -1;
		protected int _status = -1;

		/// <summary>
		/// Get an integer which forms part of identifying the operations output.
		/// </summary>
		public override OperationType OpType {
			get {
				return OperationType.AvatarFetchRequest;
			}
		}


		/// <summary>
		/// An exception marks the operation Error and finishes it at once, so no TaskId is
		/// available for FetchGetData.
		/// </summary>
		public void Fetch() {
			try {
				this.TaskId = (TaskType) Wrapper.bradaza_avatars_fetch_available(this.refresh);
				this.Status = OperationStatus.InProgress;
			} catch (Exception ex) {
				Debug.LogException(ex);
				this.Status = OperationStatus.Error;
				this.Finish();
			}
		}

		/// <summary>
		/// Reads results for the TaskId set by Fetch: first the count, then one pointer and one
		/// length per avatar.
		/// </summary>
		public void FetchGetData() {
			int count = 0;
			int count_res = Wrapper.bradaza_avatars_fetch_available_count((uint) this.TaskId, ref count);
			// Any nonzero result from the count call is treated as failure.
			if (count_res != 0) {
				Debug.LogError("Something went wrong doing avatar_fetch_available_count");
				this.Status = OperationStatus.Error;
				this.Finish();
				return;
			}
			this._count = count;
			if (this._count > 0) {
				IntPtr[] bufs = new IntPtr[this._count];
				int[] len = new int[this._count];
				try {
					// If this throws, the operation is marked Error and finished, and the method
					// returns without reading the buffers.
					this._status = Wrapper.bradaza_avatars_fetch_available_data((uint) this.TaskId, bufs, len);
				} catch (Exception ex) {
					Debug.LogException(ex);
					this.Status = OperationStatus.Error;
					this.Finish();
					return;
				}

				// Null pointers and non-positive lengths are skipped and parse failures are only
				// logged, so AvatarContainers can be shorter than _count while the status is still
				// Completed.
				for (int i = 0; i < this._count; i++) {
					IntPtr buf = bufs[i];
					if (buf != IntPtr.Zero) {
						int actualLen = len[i];
						if (actualLen <= 0) {
							Debug.LogWarning("Len is bad in i: " + i + " len: " + actualLen + " raw: " + len[i]);
							continue;
						}
						byte[] byteBuffer = new byte[actualLen];
						Marshal.Copy(buf, byteBuffer, 0, actualLen);
						PrimitiveAvatarSchematicContainer avatar = new PrimitiveAvatarSchematicContainer();
						if (avatar.ReadFromBytes(byteBuffer)) {
							AvatarContainers.Add(avatar);
						} else {
							Debug.LogWarning("Failed to parse avatar schematic for index: " + i);
						}
					}
				}
			}
			// A count of zero also ends as Completed, with an empty list.
			this.Status = OperationStatus.Completed;
			this.Finish();
		}

		private void Finish() {
			// Free runs before the callback is queued.
			this.Free();
			if (this.CallBack != null) {
				// Task.Run runs the callback on a thread-pool thread, so the callback must not
				// touch Unity objects directly.
				System.Threading.Tasks.Task.Run(() => this.CallBack(this));
			}
		}
	}


	class AvatarRecipeFetchInterOpEventArgs: InterOpEventArgs {
		public Action<AvatarRecipeFetchInterOpEventArgs> CallBack { get; set; }

		public string userId;
		public bool refresh = false;
		public bool getGlobal = false;
		public string remoteType = "email";

		public PrimitiveAvatarSchematicContainer recipeApp;
		public PrimitiveAvatarSchematicContainer recipeGlobal;

		protected int _status = -1;

		/// <summary>
		/// Get an integer which forms part of identifying the operations output.
		/// </summary>
		public override OperationType OpType {
			get {
				return OperationType.AvatarReceipeFetchRequest;
			}
		}

		public void Fetch() {
			Debug.Log("Avatar.AvatarRecipeFetchInterOpEventArgs about to avatar_recipe_fetch("+this.userId+","+this.remoteType+")");
			try {
				// Here Status is set to InProgress before the native call, not after it.
				this.Status = OperationStatus.InProgress;
				this.TaskId = (TaskType) Wrapper.bradaza_avatars_recipe_fetch(this.userId, this.remoteType);
				Debug.Log("Avatar.AvatarRecipeFetchInterOpEventArgs got task from avatar_recipe_fetch("+this.userId+","+this.remoteType+"): "+this.TaskId);
			} catch (Exception ex) {
				Debug.LogException(ex);
				this.Status = OperationStatus.Error;
				this.Finish();
			}
		}

		/// <summary>
		/// Reads the app recipe, then the global one when getGlobal is set; each stays null unless
		/// its data was present and parsed.
		/// </summary>
		public void FetchGetData() {
			Debug.Log("Avatar.AvatarRecipeFetchInterOpEventArgs about to avatars_recipe_fetch_app_data("+this.userId+","+this.remoteType+")");
			int status = 0;
			IntPtr buf;

			int count = 0;
			status = Wrapper.bradaza_avatars_recipe_fetch_app_data((uint)this.TaskId, out buf, ref count);
			Debug.Log("Avatar.AvatarRecipeFetchInterOpEventArgs avatars_recipe_fetch_app_data returned ("+this.userId+","+this.remoteType+")");

			if (status != 0) {
				Debug.LogError("Failed to get avatars_recipe_fetch_app_data");
				this.Status = OperationStatus.Error;
				this.Finish();
				return;
			}
			// An empty app result is not an error; recipeApp stays null.
			if (count <= 0) {
				Debug.Log("Avatar.avatars_recipe_fetch_app_data: "+this.userId+","+this.remoteType+" len is 0 for app");
			} else {
				Debug.Log("Avatar.AvatarRecipeFetchInterOpEventArgs about to marshal: "+count+" ("+this.userId+","+this.remoteType+")");
				byte[] byteBuffer = new byte[count];
				Marshal.Copy(buf, byteBuffer, 0, count);
				PrimitiveAvatarSchematicContainer recipe = new PrimitiveAvatarSchematicContainer();
				if (recipe.ReadFromBytes(byteBuffer)) {
					Debug.Log("Avatar is: "+recipe.AvatarSchematicData.Name);
					this.recipeApp = recipe;
				} else {
					Debug.LogWarning("Failed to parse avatar schematic for app");
				}
			}
			if (this.getGlobal) {
				PrimitiveAvatarSchematicContainer recipe_container = new PrimitiveAvatarSchematicContainer();
				// buf and count are reused for the global data.
				status = Wrapper.bradaza_avatars_recipe_fetch_global_data((uint) this.TaskId, out buf, ref count);
				if (status != 0) {
					Debug.LogError("Failed to get avatars_recipe_fetch_global_data");
					// A failed global read ends the operation as Error, even if recipeApp is
					// already set.
					this.Status = OperationStatus.Error;
					this.Finish();
					return;
				} else {
					if (count <= 0) {
						Debug.Log("Avatar.avatars_recipe_fetch_global_data: "+this.userId+","+this.remoteType+" len is 0 for global");
					} else {
						byte[] byteBuffer = new byte[count];
						Marshal.Copy(buf, byteBuffer, 0, count);
						recipe_container = new PrimitiveAvatarSchematicContainer();
						if (recipe_container.ReadFromBytes(byteBuffer)) {
							this.recipeGlobal = recipe_container;
						} else {
							Debug.LogWarning("Failed to parse avatar schematic for global");
						}
					}
				}
			}
			// Having neither recipe is only logged, and the operation still completes.
			if (this.recipeApp == null && this.recipeGlobal == null) {
				Debug.Log("Avatar.avatars_recipe_fetch...: "+this.userId+","+this.remoteType+" no valid container found");
			}
			this.Status = OperationStatus.Completed;
			this.Finish();
		}

		private void Finish() {
			if (this.CallBack != null) {
				// As with the list fetch, the callback is queued on a thread-pool task.
				System.Threading.Tasks.Task.Run(() => this.CallBack(this));
			}
		}
	}
}
