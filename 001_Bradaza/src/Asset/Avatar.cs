/*
 * Wraps three native avatar calls (fetch a schematic by id, set the selected avatar, get the
 * selected avatar) in interop argument objects. Each object's Send starts a native task and stores
 * its id in TaskId, and its Receive reads that task's result, sets Status and passes the object to
 * its callback on a thread-pool thread. The static Avatars methods build a Job, attach a callback
 * that completes the job with success or failure from Status and the result, hand the arguments to
 * the interop queue and the job to the main queue, and return the job at once. AvatarInfo stores
 * an avatar as serialized schematic bytes plus id, name, thumbnail and read-only flag, built from
 * bytes, from asset info or from a live AvatarItem. AvatarItem is the scene component that owns
 * lazily created per-avatar managers, recomputes masks and forces muscles each frame, tracks eye
 * modifier records, and can reload itself from a remote user id.
 */
using System;
using Bradaza.Core;
using WelsaDex.Primitives;
using UnityEngine;
using Google.Protobuf;
using System.Runtime.InteropServices;
using static Bradaza.Core.LLAPI;
using Bradaza.Legacy;
using Bradaza.Eviction;
using Bradaza.Utils;
using System.Collections.Generic;

namespace Bradaza.Asset
{

    /// <summary>
    /// Carries an avatar id into a native schematic fetch and the parsed recipe back out. Send must
    /// run before Receive, because Receive looks up the native result by the TaskId that Send
    /// stored. Status only reaches Completed in Receive.
    /// </summary>
    internal class AvatarSchematicFetchInterOpEventArgs : InterOpEventArgs
    {
        /// <summary>
        /// The id we will be using to fetch the avatar
        /// </summary>
        public string avatarId;

        /// <summary>
        /// Our CallBack function
        /// </summary>
        public Action<AvatarSchematicFetchInterOpEventArgs> CallBack
        {
            get;
            set;
        }

        public bool refresh = false;


        /// <summary>
        /// Stays null unless Receive gets a non-empty payload that parses, so consumers must check
        /// it even when Status is Completed.
        /// </summary>
        public PrimitiveAvatarSchematicContainer recipe;
       

        public override OperationType OpType
        {
            get
            {
                return OperationType.AvatarSchematicFetchRequest;
            }
        }

        protected int _status = -1;

        public AvatarSchematicFetchInterOpEventArgs()
        {
        }

        /// <summary>
        /// Marks the operation InProgress and starts the native fetch. If the native call throws,
        /// Status becomes Error and Finish runs here, so the callback still fires and the waiting
        /// job can fail instead of hanging.
        /// </summary>
        public void Send()
        {
            Debug.Log("Avatar.AvatarSchematicFetchInterOpEventArgs about to avatar_schematic_fetch(" + avatarId + ")");

            try
            {
                Status = OperationStatus.InProgress;

                // The native return value is kept as the task handle and cast back to uint in
                // Receive to fetch the data for this same task.
                TaskId = (TaskType)Wrapper.bradaza_avatars_schematic_fetch(avatarId);

                Debug.Log("Avatar.AvatarSchematicFetchInterOpEventArgs got task from avatar_schematic_fetch(" + avatarId + "): " + this.TaskId);

            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Status = OperationStatus.Error;
                Finish();
            }
        }

        /// <summary>
        /// Receive from the InterOp queue
        /// </summary>
        public void Receive()
        {
            // Fetches the native result for TaskId as a return code plus a pointer and byte
            // length, copies and parses the bytes into recipe, then completes through Finish.
            Debug.Log("Avatar.AvatarSchematicFetchInterOpEventArgs about to avatars_schematic_fetch_app_data(" + avatarId + ")");


            int iRetcode = 0;
            // Filled by the native call through the out parameter, while len is passed by ref and
            // holds the payload size on return.
            IntPtr schematic_ptr = new IntPtr();
            int len = 0;

            iRetcode =  Wrapper.bradaza_avatars_schematic_fetch_data((uint)TaskId, out schematic_ptr, ref len);

            Debug.Log("Avatar.AvatarSchematicFetchInterOpEventArgs avatars_schematic_fetch_app_data returned (" + avatarId + ")");

            // A non-zero return code ends the operation as Error before any bytes are read, and
            // the early return stops the Completed status below from overwriting it.
            if (iRetcode != 0)
            {
                Debug.LogError("Failed to get bradaza_avatars_schematic_fetch_data");
                Status = OperationStatus.Error;
                Finish();
                return;
            }
            else if (len > 0)
            {
                Debug.Log("Avatar.AvatarSchematicFetchInterOpEventArgs about to marshal: " + len + " (" + avatarId + ")");

                // Copies exactly len bytes from native memory into a managed array, so the parser
                // works on a managed copy rather than the native pointer.
                byte[] rawBytes = new byte[len];
                Marshal.Copy(schematic_ptr, rawBytes, 0, len);

              
                PrimitiveAvatarSchematicContainer appContainer = new PrimitiveAvatarSchematicContainer();

                 // ReadFromBytes reports success as a bool. On false only a warning is logged and
                 // recipe keeps its earlier value, null for a fresh object.
                 if (appContainer.ReadFromBytes(rawBytes))
                {
                    Debug.Log("Avatar is: " + appContainer.AvatarSchematicData.Name);


                    recipe = appContainer;
                }
                else
                {
                   Debug.LogWarning("Failed to parse avatar schematic for app");
                }
            }
            else
            {
                Debug.Log("Avatar.bradaza_avatars_schematic_fetch_data: " + avatarId);
            }

            // Both an empty payload (len 0) and a failed parse reach this point with recipe null;
            // the operation still completes below.
            if (recipe == null)
            {
             
                Debug.Log("Avatar.avatars_schematic_fetch...: " + avatarId + " no valid container found");
            }



    
                // Completed here means the native call succeeded, not that a recipe exists.
                // GetAvatarRecipeFromAvatarId tests recipe separately for that reason.
                Status = OperationStatus.Completed;
                Finish();
      
        }

        #region - Helper Functions -

        /// <summary>
        /// Helper function - "finishes" executing.  From a queue standpoint, only the queue
        /// manager are allowed to call this.
        /// </summary>
        private void Finish()
        {
            if (this.CallBack != null)
            {
                // The callback runs through Task.Run, so it executes on a thread-pool thread
                // rather than the caller's; anything touching Unity objects inside it must be
                // marshalled back to the main thread.
                System.Threading.Tasks.Task.Run(() => this.CallBack(this));
            }
        }

        #endregion - Helper Functions -


    }


    /// <summary>
    /// Asks the native layer to make avatarId the selected avatar. No data comes back, so the
    /// outcome is carried only by Status.
    /// </summary>
    internal class AvatarSetSelectedInterOpEventArgs : InterOpEventArgs
    {
        /// <summary>
        /// The id we will be using to fetch the avatar
        /// </summary>
        public string avatarId;

        /// <summary>
        /// Our CallBack function
        /// </summary>
        public Action<AvatarSetSelectedInterOpEventArgs> CallBack
        {
            get;
            set;
        }


        public override OperationType OpType
        {
            get
            {
                return OperationType.AvatarSetSelected;
            }
        }





        public AvatarSetSelectedInterOpEventArgs()
        {
        }

        /// <summary>
        /// Starts the native set-selected task and keeps its handle in TaskId for Receive. An
        /// exception is logged and leaves Status at Error.
        /// </summary>
        public void Send()
        {

            try
            {
                Status = OperationStatus.InProgress;

                TaskId = (TaskType)Wrapper.bradaza_avatars_set_selected_avatar(avatarId);

            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Status = OperationStatus.Error;
            }
        }


        public void Receive()
        {


            int iRetcode = 0;

            // Collects the finished task's result code. There is no payload to read for this
            // operation.
            iRetcode = Wrapper.bradaza_avatars_set_selected_avatar_data((uint)TaskId);

            // Return code 0 gives Completed and any other value gives Error, e.g. 0 → Completed, 3
            // → Error; the callback then maps this to job success or failure.
            Status = iRetcode == 0 ? OperationStatus.Completed : OperationStatus.Error;

            Finish();
        }

#region - Helper Functions -


        /// <summary>
        /// Helper function - "finishes" executing.  From a queue standpoint, only the queue
        /// manager are allowed to call this.
        /// </summary>
        private void Finish()
        {
            if (this.CallBack != null)
            {
                System.Threading.Tasks.Task.Run(() => this.CallBack(this));
            }
        }

#endregion - Helper Functions -


    }



   
    /// <summary>
    /// Reads the id of the currently selected avatar from the native layer into avatarId. The
    /// refresh flag is passed straight to the native request.
    /// </summary>
    internal class AvatarGetSelectedInterOpEventArgs: InterOpEventArgs
    {
      

        /// <summary>
        /// Our CallBack function
        /// </summary>
        public Action<AvatarGetSelectedInterOpEventArgs> CallBack
        {
            get;
            set;
        }

        public string avatarId;

        public bool refresh = false;


        public override OperationType OpType
        {
            get
            {
                return OperationType.AvatarGetSelected;
            }
        }


        public AvatarGetSelectedInterOpEventArgs()
        {
        }

        /// <summary>
        /// Starts the native get-selected task. refresh is forwarded unchanged, and the returned
        /// handle is stored in TaskId for Receive.
        /// </summary>
        public void Send()
        {

            try
            {
                Status = OperationStatus.InProgress;

                TaskId = (TaskType)Wrapper.bradaza_avatars_get_selected_avatar(refresh);
                
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Status = OperationStatus.Error;
            }
        }


        public void Receive()
        {



            int iRetcode = 0;

            IntPtr schematic_ptr = new IntPtr();
            int len = 0;

            // On success the native call returns a pointer to the id's characters and their count
            // in len.
            iRetcode = Wrapper.bradaza_avatars_get_selected_avatar_data((uint)TaskId, out schematic_ptr, ref len);
            if(iRetcode !=0)
            {
                Debug.LogError("Got error while retrieving selected avatar id");
            }
            else
            {
                Debug.Log("Len: " + len);
                // PtrToStringAnsi with a length reads exactly len characters, so the text needs no
                // terminator. With len 0, avatarId keeps its previous value.
                if (len > 0)
                    avatarId = Marshal.PtrToStringAnsi(schematic_ptr,len);

                Debug.Log("Avatar: " + avatarId);
            }

            // Status depends only on the return code. For example, code 0 with len 0 still gives
            // Completed while avatarId stays null.
            Status = iRetcode == 0 ? OperationStatus.Completed : OperationStatus.Error;

            Finish();
        }

        #region - Helper Functions -


        /// <summary>
        /// Helper function - "finishes" executing.  From a queue standpoint, only the queue
        /// manager are allowed to call this.
        /// </summary>
        private void Finish()
        {
            if (this.CallBack != null)
            {
                System.Threading.Tasks.Task.Run(() => this.CallBack(this));
            }
        }

        #endregion - Helper Functions -


    }



    /// <summary>
    /// Static entry points that turn each native avatar operation into a Job. Callers get the job
    /// back immediately and learn the outcome when the callback completes it.
    /// </summary>
    public class Avatars
    {
        /// <summary>
        /// Used to at the very least return an Avatar for a given user
        /// </summary>
        public class AvatarRecipeJob : Job
        {
            internal PrimitiveAvatarSchematicContainer recipe = null;
        }

        /// <summary>
        /// Holds the avatar id the job was about to set, or the id read back when getting the
        /// selection.
        /// </summary>
        public class AvatarSelectionJob : Job
        {
            public string avatarId;
        }

        /// <summary>
        /// Gets Avatar Recipe from userid, optional parameter to specify if you want the
        /// default avatar (global).  Will also account for the remote service id
        /// as users may have multiple avatars of differing skeleton (male/female).  Will return
        /// null if recipe could not be found.
        /// </summary>
        public static AvatarRecipeJob GetAvatarRecipeFromUserId(string userId, string remoteType = "email", bool useGlobal = false, int parentJobId = -1)
        {
            // Copies the parameters into locals that the callback lambda captures. The job is
            // marked functionNoOp and is completed from that callback in this method.
            Debug.Log("Avatars.GetAvatarRecipeFromUserId:" + userId + "," + remoteType + " global: " + (useGlobal ? "yes" : "no"));

            string _userId = userId;
            string _remoteType = remoteType;
            bool _useGlobal = useGlobal;

            AvatarRecipeJob job = new AvatarRecipeJob();
            job.parentId = parentJobId;
            job.name = "Avatar.GetRecipeFromUserId:" + _userId + "-" + _remoteType;
            job.functionNoOp = true;


            // Sends the user id, the remote service type and whether the global recipe is wanted;
            // the callback reads recipeGlobal or recipeApp back from this object.
            AvatarRecipeFetchInterOpEventArgs args = new AvatarRecipeFetchInterOpEventArgs();
            args.getGlobal = _useGlobal;
            args.userId = _userId;
            args.remoteType = _remoteType;
            args.CallBack = (AvatarRecipeFetchInterOpEventArgs a) =>
            {
                Debug.Log("Avatars.GetAvatarRecipeFromUserId:" + _userId + "," + _remoteType + " returned with operation status: " + a.Status);
                if(a.Status != OperationStatus.Completed)
                {
                    Debug.LogError("Avatars.GetAvatarRecipeFromUserId: Failed to get recipe for user: " + _userId + " using type: " + _remoteType);
                    job.CompleteWithFailure();
                    return;
                }

                // Picks exactly one of the two recipes with no fallback. For example, useGlobal
                // false with recipeApp null and recipeGlobal set still fails, and the extra log
                // below only reports that a global recipe existed.
                if (_useGlobal)
                {
                    job.recipe = a.recipeGlobal;

                }
                else
                {
                    job.recipe = a.recipeApp;
                }
                if (job.recipe == null)
                {
                    Debug.LogError("Avatars.GetAvatarRecipeFromUserId:" + _userId + "," + _remoteType + " recipe is null");
                    if(_useGlobal == false)
                    {
                        if(a.recipeGlobal != null)
                        {
                            Debug.LogError("Avatars.GetAvatarRecipeFromUserId:" + _userId + "," + _remoteType + " asked for non-global but has valid global recipe");
                        }

                    }
                    job.CompleteWithFailure();
                    return;
                }
                else
                {
                    job.CompleteWithSuccess();
                }

            };

            // Push it onto the interop queue
            Bradaza.Utils.SingletonSimple<InterOpQueueManager>.Instance.RequestTask(args, job.id);

            // Now push it onto our main queue so that we can update on the main thread if needed
            MainQueue.Instance.Push(job,null);

            // Returned before the native fetch has finished, so job.recipe is only valid once the
            // job has completed with success.
            return job;
        }


        /// <summary>
        /// Gets avatar recipe from AvatarId.  The job fails if the recipe could not be found.
        /// </summary>
        public static AvatarRecipeJob GetAvatarRecipeFromAvatarId(string avatarId, int parentJobId = -1)
        {
            Debug.Log("Avatars.GetAvatarRecipeFromAvatarId:" + avatarId);

            string _avatarId = avatarId;

            // The job is completed only from the fetch callback, which fails it on a non-Completed
            // status or on a null recipe.
            AvatarRecipeJob job = new AvatarRecipeJob();
            job.parentId = parentJobId;
            job.name = "Avatar.GetAvatarRecipeFromAvatarId:" + _avatarId;
            job.functionNoOp = true;


            AvatarSchematicFetchInterOpEventArgs args = new AvatarSchematicFetchInterOpEventArgs();
            args.avatarId = avatarId;
            args.CallBack = (AvatarSchematicFetchInterOpEventArgs a) =>
            {
                Debug.Log("Avatars.GetAvatarRecipeFromAvatarId:" + _avatarId + " returned with operation status: " + a.Status);
                if (a.Status != OperationStatus.Completed)
                {
                    Debug.LogError("Avatars.GetAvatarRecipeFromAvatarId: Failed to get recipe for avatar: " + _avatarId);
                    job.CompleteWithFailure();
                    return;
                }

                // A Completed status can still carry a null recipe (empty or unparseable payload),
                // so this check is what turns those cases into job failure.
                job.recipe = a.recipe;
                if (job.recipe == null)
                {
                    Debug.LogError("Avatars.GetAvatarRecipeFromAvatarId:" + _avatarId + " recipe is null");
                    job.CompleteWithFailure();
                    return;
                }
                else
                {
                    job.CompleteWithSuccess();
                }

            };

            // Push it onto the interop queue
            Bradaza.Utils.SingletonSimple<InterOpQueueManager>.Instance.RequestTask(args, job.id);

            // Now push it onto our main queue so that we can update on the main thread if needed
            MainQueue.Instance.Push(job, null);

            return job;
        }

        /// <summary>
        /// Sets selected avatar
        /// </summary>
        public static AvatarSelectionJob SetSelectedAvatarId(string avatarId, int parentJobId = -1)
        {
           
            // job.avatarId is set to the requested id up front, so it holds that id whether or not
            // the native call succeeds.
            AvatarSelectionJob job = new AvatarSelectionJob();
            job.parentId = parentJobId;
            job.name = "Avatar.SetSelectedAvatarId:" + avatarId;
            job.functionNoOp = true;
            job.avatarId = avatarId;

            AvatarSetSelectedInterOpEventArgs args = new AvatarSetSelectedInterOpEventArgs();
            args.avatarId = avatarId;
            args.CallBack = (AvatarSetSelectedInterOpEventArgs a) =>
            {
               
                // Any status other than Completed, including Error from a non-zero native return
                // code, fails the job.
                if (a.Status != OperationStatus.Completed)
                {
                    Debug.LogError("Failed to set avatar id");
                    job.CompleteWithFailure();
                    return;
                }

               
                
                 job.CompleteWithSuccess();

            };

            // Push it onto the interop queue
            Bradaza.Utils.SingletonSimple<InterOpQueueManager>.Instance.RequestTask(args, job.id);

            // Now push it onto our main queue so that we can update on the main thread if needed
            MainQueue.Instance.Push(job, null);

            return job;
        }

        /// <summary>
        /// Gets the selected avatar id and returns a job whose avatarId is filled on success.
        /// refresh is passed through to the native request.
        /// </summary>
        public static AvatarSelectionJob GetSelectedAvatarId(bool refresh = false, int parentJobId=-1)
        {
            AvatarSelectionJob job = new AvatarSelectionJob();
            job.parentId = parentJobId;
            job.name = "Avatar.GetSelectedAvatarId";
            job.functionNoOp = true;

            AvatarGetSelectedInterOpEventArgs args = new AvatarGetSelectedInterOpEventArgs();

            args.refresh = refresh;

            args.CallBack = (AvatarGetSelectedInterOpEventArgs a) =>
            {

                if (a.Status != OperationStatus.Completed)
                {
                    Debug.LogError("Failed to get avatar id");
                    job.CompleteWithFailure();
                    return;
                }

                // Reading args here is the same as reading a, because Finish passes the args
                // object itself to its callback.
                job.avatarId = args.avatarId;
                    
                job.CompleteWithSuccess();

            };

            // Push it onto the interop queue
            Bradaza.Utils.SingletonSimple<InterOpQueueManager>.Instance.RequestTask(args, job.id);

            // Now push it onto our main queue so that we can update on the main thread if needed
            MainQueue.Instance.Push(job, null);

            return job;
        }
    }



  


    /// <summary>
    /// Serializable snapshot of an avatar. The private backing fields carry SerializeField so Unity
    /// serializes them, and AvatarProtoBuf holds the full schematic bytes that GetDefinition parses
    /// on demand.
    /// </summary>
    [Serializable]
    internal class AvatarInfo: IBradazaBaseInterface
    {
        [SerializeField]
        private string _bradazaGuid;
        [SerializeField]
        private string _bradazaName;
        [SerializeField]
        private string _bradazaInstanceId;
        public byte[] AvatarProtoBuf;
        public Texture2D AvatarThumbnail;
        public bool ReadOnly;

        /// <summary>
        /// Keeps the raw bytes and parses them once to copy out id, name and read-only flag. When
        /// the schematic has a thumbnail, the texture is built and the parsed thumbnail bytes are
        /// dropped afterwards.
        /// </summary>
        public AvatarInfo(byte[] definition)
        {
            AvatarProtoBuf = definition;

            PrimitiveAvatarSchematicContainer ret = new PrimitiveAvatarSchematicContainer();
            ret.ReadFromBytes(AvatarProtoBuf);
            this.BradazaGuid = ret.primitiveID;
            this.BradazaName = ret.primitiveName;
            this.ReadOnly = ret.AvatarSchematicData.ReadOnly;

            if (ret.AvatarSchematicData.ItemThumbnail != null)
            {
                // Texture creation is dispatched through TALSALIODispatcher because Texture2D can
                // only be built on Unity's main thread.
                TALSALIODispatcher.Invoke(() =>
                {
                    // Decodes the thumbnail bytes into a texture, capped at the preferred
                    // thumbnail size reported by FeatureDetection.
                    this.AvatarThumbnail = TextureUtilities.LoadEfficientImage(ret.AvatarSchematicData.ItemThumbnail.RawData.bytes, FeatureDetection.GetPreferredTextureThumbnailMaxSize(),false,false,false,false, null, true);

                    if (this.AvatarThumbnail != null)
                    {
                        // Names the texture after the guid so it can be identified among loaded
                        // textures.
                        this.AvatarThumbnail.name = "AvatarInfo:Thumbnail: " + this.BradazaGuid;
                    }
                    // Don't keep two copies of the thumbnail lying about
                    ret.AvatarSchematicData.ItemThumbnail.RawData = ByteString.Empty;
                }, true); 
            }
        
        }

        /// <summary>
        /// Builds the info from catalog asset data only, so AvatarProtoBuf stays null and ReadOnly
        /// stays false.
        /// </summary>
        public AvatarInfo(AssetInfo assetInfo)
        {
            this.BradazaGuid = assetInfo.asset_guid;
            this.BradazaName = assetInfo.asset_name;
            this.AvatarThumbnail = assetInfo.thumbnail;
        }

        /// <summary>
        /// Snapshots a live avatar by serializing its current state to protobuf bytes through its
        /// SerializationManager.
        /// </summary>
        public AvatarInfo(AvatarItem _avit)
        {
            this.BradazaGuid = _avit.BradazaGuid;
            this.BradazaName = _avit.BradazaName;
            this.AvatarThumbnail = _avit.Thumbnail;
            this.AvatarProtoBuf = _avit.SerializationManager.SerializeAvatarToPrimitive().ProtobufToBytes();
            this.ReadOnly = _avit.SerializationManager.ReadOnly;
        }

        public string BradazaGuid
        {
            get
            {
                return _bradazaGuid;
            }
            set
            {
                _bradazaGuid = value;
            }
        }

        public string BradazaName
        {
            get
            {
                return _bradazaName;
            }
            set
            {
                _bradazaName = value;
            }
        }

        public string BradazaInstanceId
        {
            get
            {
                return _bradazaInstanceId;
            }
            set
            {
                _bradazaInstanceId = value;
            }
        }

        /// <summary>
        /// Refreshes name, thumbnail and schematic bytes from the live avatar, substituting a
        /// placeholder name when the avatar's name is empty. Guid and ReadOnly are left as they
        /// were.
        /// </summary>
        public void UpdateAvatarDefinition(AvatarItem _avit)
        {
            this.BradazaName = _avit.BradazaName;
            if (_avit.BradazaName.Length < 1)
                this.BradazaName = "Jane/Jon Doe";
            this.AvatarThumbnail = _avit.Thumbnail;
            this.AvatarProtoBuf = _avit.SerializationManager.SerializeAvatarToPrimitive().ProtobufToBytes();
        }

        /// <summary>
        /// Parses AvatarProtoBuf into a new container on every call, so edits to the returned
        /// container are not written back to the stored bytes.
        /// </summary>
        internal PrimitiveAvatarSchematicContainer GetDefinition()
        {
            PrimitiveAvatarSchematicContainer ret = new PrimitiveAvatarSchematicContainer();
            ret.ReadFromBytes(AvatarProtoBuf);

            return ret;
        }
    }

    /// <summary>
    /// Scene component for one avatar. It owns per-avatar managers, per-frame mask and muscle work,
    /// modifier records and the remote identity used by NetworkRefresh.
    /// </summary>
    public class AvatarItem : ItemBase
    {

        private BodyManager _BodyManager;
        private AnimationManager _AnimationManager;
        private CompoundManager _CompoundManager;
        private MorphableManager _MorphableManager;
        private DecalManager _DecalManager;
        private AlphaMaskManager _AlphaMaskManager;
        internal SerializationManager _SerializationManager;

        public Texture2D Thumbnail;

        internal HELGraph HelGraph = new HELGraph();

        /// <summary>
        /// Set by OnEnable and SetAiMasksDirty and read each frame by Update.
        /// </summary>
        bool _aiMasksDirty = false; //< Should we update the ai mask on update / lateupdate?
        
        /// <summary>
        /// Cleared by OnDisable, OnDestroy and OnApplicationQuit and set again by OnEnable;
        /// IsDestroying reports its inverse.
        /// </summary>
        private bool _run = true;

        // If we have a morph-remote-id, we'll use the remote service to
        // retrieve avatars instead of via schematic fetch
        internal String MorphRemoteId = null;
        /// <summary>
        /// Defaults to the same "email" type that GetAvatarRecipeFromUserId uses by default.
        /// </summary>
        internal String MorphRemoteType = "email";

        override public WelsaDex.Primitives.BradazaPrimitiveType PrimitiveType
        {
            get
            {
                return WelsaDex.Primitives.BradazaPrimitiveType.PrimAvatar;
            }
        }

        override public WelsaDex.Primitives.SchematicType SchematicType
        {
            get { return SchematicType.AvatarItem; }
        }

        /// <summary>
        /// Each manager getter creates its manager on first access, so a manager is never null even
        /// before Setup runs.
        /// </summary>
        public BodyManager BodyManager
        {
            get
            {
                if (_BodyManager == null)
                {
                    _BodyManager = new BodyManager(this);
                }
                return _BodyManager;
            }

            private set
            {
                _BodyManager = value;
            }
        }

        public AnimationManager AnimationManager
        {
            get
            {
                if (_AnimationManager == null)
                {
                    _AnimationManager = new AnimationManager(this);
                }
                return _AnimationManager;
            }

            private set
            {
                _AnimationManager = value;
            }
        }

        public CompoundManager CompoundManager
        {
            get
            {
                if (_CompoundManager == null)
                {
                    _CompoundManager = new CompoundManager(this);
                }
                return _CompoundManager;
            }

            private set
            {
                _CompoundManager = value;
            }
        }

        public MorphableManager MorphableManager
        {
            get
            {
                if (_MorphableManager == null)
                {
                    _MorphableManager = new MorphableManager(this);
                }
                return _MorphableManager;
            }

            private set
            {
                _MorphableManager = value;
            }
        }

        public DecalManager DecalManager
        {
            get
            {
                if (_DecalManager == null)
                {
                    _DecalManager = new DecalManager(this);
                }
                return _DecalManager;
            }

            private set
            {
                _DecalManager = value;
            }
        }

        public AlphaMaskManager AlphaMaskManager
        {
            get
            {
                if (_AlphaMaskManager == null)
                {
                    _AlphaMaskManager = new AlphaMaskManager(this);
                }
                return _AlphaMaskManager;
            }

            private set
            {
                _AlphaMaskManager = value;
            }
        }

        internal SerializationManager SerializationManager
        {
            get
            {
                if (_SerializationManager == null)
                {
                    _SerializationManager = new SerializationManager(this);
                }
                return _SerializationManager;
            }

            private set
            {
                _SerializationManager = value;
            }
        }

        /// <summary>
        /// Replaces all seven managers with new instances, discarding any that the lazy getters
        /// created earlier. References obtained before this call still point to the old managers.
        /// </summary>
        internal void Setup()
        {
            this.BodyManager = new BodyManager(this);
            this.AnimationManager = new AnimationManager(this);
            this.CompoundManager = new CompoundManager(this);
            this.MorphableManager = new MorphableManager(this);
            this.DecalManager = new DecalManager(this);
            this.AlphaMaskManager = new AlphaMaskManager(this);
            this.SerializationManager = new SerializationManager(this);
        }

     
        /// <summary>
        /// Loads the catalog asset onto this avatar and wraps the resulting job so the caller gets
        /// no result value.
        /// </summary>
        public ApiJobNoResult ApplyAsset(CatalogEntry catalogEntry)
        {
            ApiJob job = catalogEntry.assetInfo.Load(this);
            return ApiJobNoResult.CreateSimpleWrapperJob(job);
        }


        /// <summary>
        /// Walks the compound content list from the end so removals do not shift indices still to
        /// be visited. For example, with 3 entries it visits 2, 1, 0.
        /// </summary>
        public void RemoveAllItems()
        {
            for (int i = this.CompoundManager.ContentList.Count - 1; i >= 0; i--)
            {
                CompoundItem o = CompoundManager.ContentList.GetItemAtIndex<CompoundItem>(i);
                if (o == null)
                {
                    continue;
                }
                // Only hair and cloth entries are removed; other compound items stay. The
                // non-short-circuit | evaluates both type tests, with the same result as ||.
                if (o is HairItem | o is ClothItem)
                {
                    this.CompoundManager.RemoveCompoundItem(o);
                }
            }
            this.MorphableManager.RemoveAllMorphs();
            this.DecalManager.RemoveAllDecalItems();
        }

        /// <summary>
        /// Serializes the avatar's current state through AvatarInfo and upserts it as an outfit
        /// over the network, wrapped as a no-result job.
        /// </summary>
        public ApiJobNoResult SaveAvatar()
        {
            AvatarInfo ai = new AvatarInfo(this);
            Job job = OutfitOperations.NetOutfitUpsert(ai);
            return ApiJobNoResult.CreateSimpleWrapperJob(job);
        }


        /// <summary>
        /// Re-enabling marks the item as running again and flags the masks so the next Update
        /// recomputes them.
        /// </summary>
        private void OnEnable()
        {
            _run = true;
            _aiMasksDirty = true;
        }

        internal bool IsDestroying()
        {
            return !_run;
        }

       
        private void OnApplicationQuit()
        {
            _run = false;
        }

        /// <summary>
        /// Unity forbids Destroy outside play mode, so the thumbnail is destroyed immediately in
        /// the editor. UnloadUnusedAssets then lets Unity free assets no longer referenced.
        /// </summary>
        private void OnDestroy()
        {
            if (Application.isPlaying)
            {
                GameObject.Destroy(Thumbnail);
            }
            else
            {
                GameObject.DestroyImmediate(Thumbnail);
            }
            Debug.Log("AvatarItem destroyed.  Guid = " + this.BradazaGuid + " Name = " + this.BradazaName);
            _run = false;
            Resources.UnloadUnusedAssets();
        }

        private void OnDisable()
        {
            _run = false;
        }

        /// <summary>
        /// This method never clears the flag, so masks are recomputed every frame until
        /// SetAiMasksDirty(false) is called.
        /// </summary>
        private void Update()
        {            
            if(_aiMasksDirty)
            {
                this.AlphaMaskManager.ComputeAIMasks();
            }
        }

        /// <summary>
        /// LateUpdate runs after every Update in the frame, so muscles are forced after that
        /// frame's Update work.
        /// </summary>
        private void LateUpdate()
        {
            this.AnimationManager.ForceMuscles();
        }

        internal void SetAiMasksDirty(bool dirty)
        {
            _aiMasksDirty = dirty;
        }

        // Look for the item among the children
        public ItemBase GetItemFromGuid(string guid)
        {
            // GetComponentsInChildren also returns components on this object itself, so this
            // avatar can match its own guid. The first match in the returned order wins.
            ItemBase[] ibArray = this.GetComponentsInChildren<ItemBase>();
            foreach(ItemBase ib in ibArray)
            {
                if (ib.BradazaGuid == guid)
                    return ib;
            }

            return null;
        }


        /// <summary>
        /// Applies the record only when the record, the base figure and its eyes all exist, then
        /// keeps exactly one eye record in Modifiers. For example, with no record stored,
        /// GetEyeModifier may add the figure's current one, which Remove then deletes before the
        /// new record is added.
        /// </summary>
        public void SetEyeModifier(EyeModifierRecord _emr)
        {
            if (BodyManager.BaseFigure != null && _emr != null)
            {
                if (BodyManager.BaseFigure.Eyes != null)
                {
                    BodyManager.BaseFigure.Eyes.ApplyEyeModifier(_emr);
                    EyeModifierRecord _old = GetEyeModifier();
                    if (Modifiers == null) Modifiers = new List<ItemModifierRecord>();
                    if(_old != null) Modifiers.Remove(_old);
                    Modifiers.Add(_emr);
                }
            }
        }

        /// <summary>
        /// Returns the first stored record whose exact type is EyeModifierRecord. Otherwise it asks
        /// the base figure's eyes and caches any record found in Modifiers.
        /// </summary>
        public EyeModifierRecord GetEyeModifier()
        {
            if (Modifiers != null)
            {
                foreach (ItemModifierRecord _emr in Modifiers)
                    if (_emr.GetType() == typeof(EyeModifierRecord))
                        return (EyeModifierRecord)_emr;
            }
            if (BodyManager.BaseFigure != null)
            {
                if (BodyManager.BaseFigure.Eyes != null)
                {
                    EyeModifierRecord _emr = BodyManager.BaseFigure.Eyes.GetEyeModifier();
                    if (_emr != null)
                    {
                        if (Modifiers == null) Modifiers = new List<ItemModifierRecord>();
                        Modifiers.Add(_emr);
                        return _emr;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Re-applies every stored eye record to the base figure's eyes. When such a record is
        /// present, BaseFigure and its Eyes must both be non-null.
        /// </summary>
        internal void ApplyModifiers()
        {
            if (Modifiers == null) return;
            foreach (ItemModifierRecord _emr in Modifiers)
            {
                if (_emr.GetType() == typeof(EyeModifierRecord))
                {
                    BodyManager.BaseFigure.Eyes.ApplyEyeModifier((EyeModifierRecord)_emr);
                }
            }
        }

        /// <summary>
        /// Refresh from the network if refreshable, or throw
        /// </summary>
        internal Job NetworkRefresh(int parentJobId=-1)
        {
            // Without both a remote id and a remote type there is nothing to reload from, so this
            // throws instead of returning a job.
            if (string.IsNullOrEmpty(MorphRemoteId) || string.IsNullOrEmpty(MorphRemoteType))
            {
                Debug.LogError("MorphRemoteId and MorphRemoteType must be set for: " + this.gameObject.name);
                throw new Exception("MorphRemoteId and MorphRemoteType are not valid");
            }


            var refreshJob = new Job
            {
                parentId = parentJobId,
                name = "AvatarItem.NetworkRefresh:" + MorphRemoteId,
            };

            // Makes the loader apply the fetched avatar onto this existing item.
            var avatarOptions = new AvatarLoadJob.AvatarLoadOptions{
                avatarItem = this
            };

            refreshJob.function = (Job a) =>
            {
                // Runs when the main queue executes the refresh job. It starts a load by remote
                // user id as a child of the refresh job, and the refresh job is completed from the
                // load job's handler.
                AvatarLoadJob job = Loader.LoadAvatarFromUserId(MorphRemoteId, MorphRemoteType,false,avatarOptions,refreshJob.id);
            
                job.OnJobFinally += delegate(Job __)
                {
                    Debug.Log("load job done");
                    // The refresh job is marked successful in this handler without checking the
                    // load job's own result.
                    refreshJob.CompleteWithSuccess();
                };
                return null;
            };

            // Now push it onto our main queue...
            MainQueue.Instance.Push(refreshJob, null);

            return refreshJob;
        }
    }
}
