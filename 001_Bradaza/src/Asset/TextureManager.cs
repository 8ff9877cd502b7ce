/*
 * Loads textures into Texture2D objects from four kinds of source: an existing Texture2D, a
 * primitive texture record, a render texture read back from the GPU, or a guid sent to image
 * processing. Completion is reported through TextureJob objects pushed onto MainQueue.
 * GetTexture2D builds a main-thread outer job that depends on a source-specific inner job, and
 * both paths end in ProcessRequestSendToGPU. That method uploads at once for Blocking priority,
 * completes the job without uploading, or queues the request for OnTick to flush at end of frame.
 * The TextureRequest carries state between steps: internalJob picks which job gets completed, and
 * isSentToGPU prevents a second upload.
 */
using Unity.Collections;
using UnityEngine;

#region USERCODE IMPORTS
// begin:reserved_for_user_code
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine.Rendering;
using Bradaza.Messages.Images;
// end:reserved_for_user_code
#endregion

namespace Bradaza.Asset
{


	/** @ingroup AssetTextureManager
		 *  @brief A class for loading textures.
		 *
		 *  Results are returned through a @ref TextureJob.
		 *
		 *  @include sampleTextureManager.cs
		 */
	[UnityEngine.ExecuteInEditMode]
	public class TextureManager
	{
		#region USERCODE CLASS_START

		// Start:reserved_for_user_code
		public TextureManager()
		{

		}
		#endregion

		/// <summary>
		/// Starts a SendToGPU coroutine on ctx only when uploads are waiting, so non-blocking
		/// requests complete only if this is called regularly.
		/// </summary>
		public static void OnTick(MonoBehaviour ctx, float deltaTime)
		{
			if(pendingRequestGPUSends.Count <= 0) return;
			ctx.StartCoroutine(SendToGPU());
		}

		/// <summary>
		/// One shared yield instruction, so each flush waits for the end of the current frame
		/// without allocating.
		/// </summary>
		static WaitForEndOfFrame eof = new WaitForEndOfFrame();
		/// <summary>
		/// Requests whose Apply is deferred. EnqueueGPUSend appends to it, and SendToGPU drains it
		/// from the front.
		/// </summary>
		static List<TextureRequest> pendingRequestGPUSends = new List<TextureRequest>();
		protected static IEnumerator SendToGPU()
		{
			yield return eof;

			// Only the requests queued before the flush; one queued by a completion below waits
			// for the next flush.
			int count = pendingRequestGPUSends.Count;
			// The first pass uploads every request in the snapshot before any job completes.
			// Completion handlers therefore see the whole batch already on the GPU.
			for(int i=0; i<count; i++)
			{
				TextureRequest request = pendingRequestGPUSends[i];
				request.dstTexture2D.Apply(request.updateMipMaps, request.destroyCPUCopy);
				// isSentToGPU makes a later ProcessRequestSendToGPU call on this request complete
				// the job instead of queuing it again.
				request.isDstReadable = false;
				request.isSentToGPU = true;
				request.job.result.texture2D = request.dstTexture2D;
			}

			// Completes the linked inner job when there is one, otherwise the request's own job.
			// The outer job in GetTexture2D was made to depend on that inner job.
			for(int i=0; i<count; i++)
			{
				TextureRequest request = pendingRequestGPUSends[i];
				if(request.internalJob != null)
				{
					request.internalJob.CompleteWithSuccess();
				}
				else if(request.job != null)
				{
					request.job.CompleteWithSuccess();
				}
			}

			// Removes only the processed prefix, so requests appended during completions stay
			// queued for the next tick.
			pendingRequestGPUSends.RemoveRange(0, count);
		}

		protected static void EnqueueGPUSend(TextureRequest request)
		{
			pendingRequestGPUSends.Add(request);
		}

		/// <summary>
		/// Trace for a primitive source: LoadTexture2D's job fills dstTexture2D and completes
		/// through internalJob. Then this outer job runs, clears internalJob and passes the same
		/// request through ProcessRequestSendToGPU again. There isSentToGPU skips a second upload,
		/// and the outer job completes.
		/// </summary>
		public static TextureJob GetTexture2D(TextureRequest request)
		{
			TextureJob job = new TextureJob();
			job.name = "GetTexture2D:TextureRequest";
			Job imageJob = null;
			request.job = job;

			TextureFormat dstFormat = request.DstTexture2DFormat;

			// Tells SubmitReadRequest that a Texture2D is wanted, not only native bytes.
			request.getTexture = true;

			// A Texture2D source gets no inner job, so the outer job uses whatever dstTexture2D
			// already holds.
			if(request.IsSrcTexture2D())
			{
			}
			else if(request.IsSrcPrimtiiveTexture())
			{
				imageJob = LoadTexture2D(request);
			}
			else if(request.IsSrcRenderTexture())
			{
				// The read is submitted on the main thread. The readback callback later completes
				// this job through internalJob.
				TextureJob readJob = new TextureJob();
				readJob.name = "GetTexture2D:ReadRequest";
				readJob.mainThread = true;
				readJob.function = (Job _job) =>
				{
					request.internalJob = readJob;
					SubmitReadRequest(request);
					return null;
				};
				MainQueue.Instance.Push(readJob);
				imageJob = readJob;
			}
			else if(request.IsSrcGuid())
			{
				// Requests one guid, flipped vertically, as an engine texture. The first returned
				// texture becomes the destination once the process job is done.
				Bradaza.Messages.Images.ImageProcessRequest req = new Bradaza.Messages.Images.ImageProcessRequest();
				req.Guids.Add(request.srcGuid);
				req.FlipY = true;
				req.OutputType = Bradaza.Messages.Images.ImageProcessOutputType.Engine;
				
				Images.ProcessJob processJob = Images.Process(req);
				imageJob = processJob;
				
				processJob.OnJobDoneMain += (Job a) =>
				{
					request.dstTexture2D = processJob.GetResult().textures[0];
				};
			}

			// imageJob is null for Texture2D sources.
			job.DependsOn(imageJob);
			job.mainThread = true;
			job.function = (Job _job) =>
			{
				// Compression is only checked here, never performed. Without runtime support, a
				// warning is logged and the texture stays uncompressed.
				if(request.compress && !TextureUtilities.IsTextureFormatCompressed(request.DstTexture2DFormat))
				{
					if(!Bradaza.Utils.FeatureDetection.SupportsRuntimeCompression())
					{
						Debug.LogWarning("This platform does not yet support runtime compression, ignoring compression request");
					}
				}

				job.result.texture2D = request.dstTexture2D;
				request.internalJob = null; // GetTexture2D creates new job & links internal
				ProcessRequestSendToGPU(request);
				return null;
			};
			
			MainQueue.Instance.Push(job);

			return job;
		}
		
		/// <summary>
		/// Builds a Texture2D from the record's size, format, mip flag and color space, then loads
		/// its raw bytes. It links itself as internalJob, so the upload step completes this job
		/// rather than the outer one.
		/// </summary>
		protected static TextureJob LoadTexture2D(TextureRequest request)
		{
			TextureJob job = new TextureJob();

			WelsaDex.Primitives.PrimitiveTexture pt = request.srcPrimitiveTexture;
			job.name = "LoadTexture2D:PrimitiveTexture:" + pt.Id;

			job.mainThread = true;
			job.function = (Job _job) => 
			{
				// The stored format number is cast directly to Unity's TextureFormat, so it must
				// match that enum's values.
				TextureFormat format = (TextureFormat)pt.Format;
				Debug.Log("Format: " + format + " width: " + pt.Width + " bytes: " + pt.RawData.Length + " vs: " + pt.RawData.ToByteArray().Length + " mip: " + pt.MipMap);
				request.dstTexture2D = new Texture2D(pt.Width, pt.Height, format, pt.MipMap, pt.Linear);
				request.dstTexture2D.LoadRawTextureData(pt.RawData.bytes);

				job.result.texture2D = request.dstTexture2D;

				request.internalJob = job;
				ProcessRequestSendToGPU(request);
				return null;
			};
			MainQueue.Instance.Push(job);

			return job;
		}

		/// <summary>
		/// Wraps the primitive in a request with default settings.
		/// </summary>
		public static TextureJob GetTexture2D(WelsaDex.Primitives.PrimitiveTexture pt)
		{
			TextureRequest request = new TextureRequest();
			request.srcPrimitiveTexture = pt;
			return GetTexture2D(request);
		}

		/// <summary>
		/// Prepares a render texture to read from. A Texture2D source is blitted into a newly
		/// created ARGB32 render texture that the request then owns. A render-texture source is
		/// used directly.
		/// </summary>
		public static TextureJob GetReadable(TextureRequest request)
		{
			request.job = new TextureJob();
			request.job.name = "GetReadable:" + request.srcTexture.name;
			request.job.parentId = request.parentJobId;

			if(request.IsSrcTexture2D())
			{
				int depth = request.NeedsAlpha() ? 24 : 8;
				depth = 24;
				RenderTextureFormat format = RenderTextureFormat.ARGB32;
				request.temporaryRenderTexture = new RenderTexture(
					request.Width,
					request.Height,
					depth,
					format);
				request.temporaryRenderTexture.enableRandomWrite = true;
				request.temporaryRenderTexture.Create();
				request.selfAllocatedTemporaryRenderTexture = true;
				Graphics.Blit(request.srcTexture2D, request.temporaryRenderTexture);
				// Clears the active render target after the blit.
				RenderTexture.active = null;
			}
			else {
				request.temporaryRenderTexture = request.srcRenderTexture;
			}

			if(request.IsSrcTexture2D() && request.getTexture && request.dstTexture2D == null && !request.dstNativeBuffer.IsCreated)
			{
				TextureFormat format = TextureFormat.ARGB32;
				bool mipmap = request.updateMipMaps;
				mipmap = false;
				Texture2D tmpTex = new Texture2D(request.Width, request.Height, format, mipmap, request.linear);
				AsyncGPUReadback.Request(tmpTex, 0, format, result =>
				{
					var data = tmpTex.GetRawTextureData<byte>();
					var cpu  = request.srcTexture2D.GetRawTextureData<byte>();
					data.CopyFrom(cpu);
					tmpTex.Apply();
					TextureUtilities.DebugTexture(tmpTex);
					// Both the render texture and the scratch texture were made for this call alone.
					request.temporaryRenderTexture.Release();
					UnityEngine.Object.Destroy(tmpTex);
				});
				return request.job;
			}

			return request.job;
		}

		protected static void SubmitReadRequest(TextureRequest request)
		{
			// The zero enum value counts as unset, which falls back to ARGB32. Any destination
			// texture created below uses the same format, so the raw bytes match its layout.
			TextureFormat asyncFormat = request.DstTexture2DFormat != default(TextureFormat) ? request.DstTexture2DFormat : TextureFormat.ARGB32;
			RenderTexture _renderTexture = null;
			// A temporary render texture from GetReadable takes precedence over the source render
			// texture.
			if(request.temporaryRenderTexture != null)
			{
				_renderTexture = request.temporaryRenderTexture;
			} else if(request.srcRenderTexture != null) {
				_renderTexture = request.srcRenderTexture;
			}
			AsyncGPUReadback.Request(
				_renderTexture,
				0,
				asyncFormat,
				result => {
				// Only a render texture this manager allocated is released. A caller's source
				// texture is left alone.
				if(request.temporaryRenderTexture != null && request.selfAllocatedTemporaryRenderTexture) {
					request.temporaryRenderTexture.Release();
				}
				if(result.hasError)
				{
					Debug.LogError("Received error on AsyncGPUReadback for texture: " + request.srcTexture.name);
					request.job.CompleteWithFailure();
				}
				else {
					// Render the result onto a texture.
					NativeArray<byte> data = result.GetData<byte>(0);
					
					// Get native bytes if asked
					if(request.getNativeBytes)
					{
						// Either allocates a persistent buffer that the caller must dispose, or
						// copies into the caller's buffer. That buffer must have exactly the
						// readback's length.
						if(request.selfAllocateNativeBuffer)
						{
							request.dstNativeBuffer = new NativeArray<byte>(data, Allocator.Persistent);
						}
						else
						{
							request.dstNativeBuffer.CopyFrom(data);
						}
					}

					// Byte-only requests finish here without a texture or an upload.
					if(!request.getTexture)
					{
						request.job.CompleteWithSuccess();
						return;
					}
					
					if(request.dstTexture2D == null)
					{
						bool mipmap = request.updateMipMaps;
						mipmap = false;
						// Created only when the caller supplied no destination, sized from the
						// request.
						request.dstTexture2D = new Texture2D(request.Width, request.Height, asyncFormat, mipmap, request.linear);
					}
					request.dstTexture2D.LoadRawTextureData(data);
					ProcessRequestSendToGPU(request);
				}
			});
		}

		protected static void ProcessRequestSendToGPU(TextureRequest request)
		{
			// Blocking requests upload immediately, and others wait for the next OnTick flush.
			// Requests not meant for the GPU, or already uploaded, simply complete.
			if(request.sendToGPU && !request.isSentToGPU)
			{
				if(request.priority == TextureRequestPriority.Blocking)
				{
					request.dstTexture2D.Apply(request.updateMipMaps, request.destroyCPUCopy);
					request.isSentToGPU = true;
					if(request.internalJob != null)
					{
						request.internalJob.CompleteWithSuccess();
					}
					else
					{
						request.job.CompleteWithSuccess();
					}
				}
				else
				{
					EnqueueGPUSend(request);
				}
			}
			else {
				if(request.internalJob != null)
				{
					request.internalJob.CompleteWithSuccess();
				}
				else
				{
					request.job.CompleteWithSuccess();
				}
			}
		}
		#region USERCODE CLASS_END
		// End:reserved_for_user_code
		#endregion
	}
}
