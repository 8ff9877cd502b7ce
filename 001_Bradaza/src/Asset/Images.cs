using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;

using UnityEngine;
using Google.Protobuf;
using Bradaza.Core;
using static Bradaza.Core.LLAPI;
using Bradaza.Utils;
using Bradaza.Messages;
using Bradaza.Messages.Images;
using WelsaDex.Primitives;

namespace Bradaza.Asset {
	public class Images {
		#region Process

		/// <summary>
		/// P/Call APIs
		/// </summary>
		///
		#if UNITY_IPHONE && !UNITY_EDITOR
		[DllImport( "__Internal" )]
		#else
		[DllImport( "Bradaza" )]
		#endif
		internal static extern uint bradaza_image_process(
			byte[] request,
			uint request_length
		);

		#if UNITY_IPHONE && !UNITY_EDITOR
		[DllImport( "__Internal" )]
		#else
		[DllImport( "Bradaza" )]
		#endif
		internal static extern int bradaza_image_process_data(
			uint task,
			out IntPtr data,
			out uint data_length
		);


		/// <summary>
		/// Send a task to engine
		/// </summary>
		/// <param name="request">Image process reqeust</param>
		/// <returns>Image process job</returns>
		public static ProcessJob Process( ImageProcessRequest request ) {
			var job = new ProcessJob( request );
			MainQueue.Instance.Push( job );
			return job;
		}


		#endregion Process


		#region Jobs

		/// <summary>
		/// Image process result
		/// </summary>
		public class ProcessResult {
			public List<PrimitiveTexture> primitiveTextures = new List<PrimitiveTexture>();

			public List<byte[]> rawTextures = new List<byte[]>();

			public List<Texture2D> textures = new List<Texture2D>();
		}

		/// <summary>
		/// Image process job
		/// </summary>
		public class ProcessJob : ApiJobWithResult<ProcessResult, string> {
			private ProcessResult result = new ProcessResult();
			private string message = "";
			private ImageProcessInterOpEventArgs args = new ImageProcessInterOpEventArgs();

			static WaitForEndOfFrame eof = new WaitForEndOfFrame();
			public bool splitTex2DLoading = true;

			public ProcessJob( ImageProcessRequest request ) {
				args.request = request;

				name = "Bradaza.Images.ImageProcess";
				function = Execute;
			}

			public override string GetError() {
				return message;
			}

			public override ProcessResult GetResult() {
				return result;
			}

			IEnumerator<ProcessJob> ConvertTextures(Job job) {
				//Seperate the convert from the creation of textures to allow a wait frame between the 2 steps
				foreach (var pt in result.primitiveTextures) {
					ConvertPT(pt);        
				 
					Job wait = new Job();
					wait.parentId = job.id;
					wait.mainThread = true;
					wait.function = ( x ) => true;

					if (result.primitiveTextures.IndexOf(pt) == result.primitiveTextures.Count - 1)
						job.CompleteAfter(wait);

					MainQueue.Instance.Push(wait);
					yield return this; //Do a wait frame here
				}
			}
			
         /// <summary>
         /// Convert a primitive texture to a unity Texture2D
         /// </summary>
         /// <param name="pt">Primitive texture</param>
			private void ConvertPT( PrimitiveTexture pt ) {
            var format = (TextureFormat)pt.Format;

            var texture = new Texture2D( pt.Width, pt.Height, format, pt.MipMap, pt.Linear );
            texture.name = pt.Name;
            //LoadRawTextureData copies data per pixel when loading DXT/ETC/PVRTC formats, so this can take up to ~300ms for certain large textures
            texture.LoadRawTextureData( pt.RawData.bytes );
            texture.Apply();
            result.textures.Add( texture );
         }

         private bool? Execute( Job job ) {
				args.CallBack = (_args) => {
					var taskType = this.args.request.OutputType;
					message = _args.ErrorMessage;
					if( _args.Status == OperationStatus.Completed ) {
						SetResult( _args.Result );

						if( taskType == ImageProcessOutputType.Engine ) {
                     
							var convertJob = new Job();
							convertJob.parentId = job.id;
							convertJob.mainThread = true;
						if (splitTex2DLoading && result.primitiveTextures.Count > 1) {
							convertJob.functionAlt = ConvertTextures;
						}
						else {

						   convertJob.function = ( x ) => {
										foreach (var pt in this.result.primitiveTextures) {
											this.ConvertPT( pt );
										}
								
								return true;
							};
						}
						   job.CompleteAfter( convertJob );
							MainQueue.Instance.Push( convertJob );
						}
						else {
							job.CompleteWithSuccess();
						}
					}
					else {
						Debug.LogError("Failed: " + this.message);
						job.CompleteWithFailure();
					}
				};
				SingletonSimple<InterOpQueueManager>.Instance.RequestTask( args, job.id );
				return null;
			}

			private void SetResult( byte[] data ) {
				var response = ImageProcessResult.Parser.ParseFrom( data );
				result.primitiveTextures.AddRange( response.PrimitiveTextures );
				foreach( var item in response.Datas ) {
					result.rawTextures.Add( item.ToByteArray() );
				}
			}
		}
#endregion Jobs
	}

#region IO

	class ImageProcessInterOpEventArgs : InterOpEventArgs {
		/// <summary>
		/// Call back function for Torque to invoke when image compression completes
		/// </summary>
		/// <value></value>
		[field: NonSerialized]
		public Action<ImageProcessInterOpEventArgs> CallBack {
			get; set;
		}

		/// <summary>
		/// Operation data to engine
		/// </summary>
		/// Asset GUIDs to process
		public List<string> guids = new List<string>();

		/// <summary>
		/// Image Paths to process
		/// </summary>
		public List<string> paths = new List<string>();

		/// <summary>
		/// Image Datas to process
		/// </summary>
		public List<ByteString> datas = new List<ByteString>();

		/// <summary>
		/// Whether or not to generate mip maps in the resulting images
		/// </summary>
		public Boolean mipmap = true;

		/// <summary>
		/// Max width
		/// </summary>
		public UInt32 maxWidth = 0;

		/// <summary>
		/// Max height
		/// </summary>
		public UInt32 maxHeight = 0;

		/// <summary>
		/// Whether image need to flip in Y
		/// </summary>
		public Boolean flipY = true;

		/// <summary>
		/// Compression enabled
		/// </summary>
		public Boolean compress = true;

		/// <summary>
		/// Image format
		/// </summary>
		public ImageFormat format = ImageFormat.Unknown;

		#region Properties

		/// <summary>
		/// Image compression quality in [0.0, 1.0] (lowest, highest)
		/// </summary>
		public float quality = 1f;

		/// <summary>
		/// The return data type
		/// </summary>
		public ImageProcessOutputType outputType = ImageProcessOutputType.PrimitiveTexture;

		public ImageProcessRequest request = null;

		#endregion  // Properties

		#region Overides

		public ImageProcessInterOpEventArgs() { FreeImmediately = true; }

		/// <summary>
		/// Result of this event
		/// </summary>
		[field: NonSerialized]
		public byte[] Result {
			get; set;
		}

		/// <summary>
		/// Operation type
		/// </summary>
		/// <returns></returns>
		override public OperationType OpType
		{
			get { return OperationType.ImageProcessRequest; }
		}

		/// <summary>
		/// Send an image processing request.
		/// </summary>
		public virtual void Send() {
			if (request == null) {
				request = new ImageProcessRequest();
				request.Guids.AddRange(this.guids);
				request.Paths.AddRange(this.paths);
				request.Datas.AddRange(this.datas);
				request.Mipmap = this.mipmap;
				request.MaxWidth = this.maxWidth;
				request.MaxHeight = this.maxHeight;
				request.FlipY = this.flipY;
				request.Compress = this.compress;
				request.Format = this.format;
				request.Quality = this.quality;
				request.OutputType = this.outputType;
			}

			Byte[] payload = request.ToByteArray();

			// don't need a task id for an image request - it is stateless so generate a unique one
			TaskId = (TaskType)Images.bradaza_image_process(
				payload, (uint)payload.Length
			);
			Status = OperationStatus.InProgress;
		}

		/// <summary>
		/// Receives processed images from engine upon completion.
		/// </summary>
		virtual public void Receive() {
			IntPtr resultData;
			uint resultDataLength;
			int hr = Images.bradaza_image_process_data(
				(uint)TaskId, out resultData, out resultDataLength
			);
			if (hr != 0 /*S_OK*/) {
				Status = OperationStatus.Error;
				ErrorMessage = "Failed to receive processed images";
				Debug.LogError("Failed to receive processed images");
			}
			else {

				Status = OperationStatus.Completed;
				this.Result = new byte[resultDataLength];
				Marshal.Copy(resultData, this.Result, 0, (int)resultDataLength);
			}

			Finish();
		}

		#endregion  // Overrides

		void Finish() {
			if (CallBack != null) {
				System.Threading.Tasks.Task.Run(() => CallBack(this));
			}
		}
	}

#endregion
}
