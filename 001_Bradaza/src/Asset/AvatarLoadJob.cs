/*
 * Loads an avatar as a chain of queued jobs and assembles it into an AvatarItem component. A
 * frozen container job gates the whole load: the avatar schematic container is either given, taken
 * from AvatarInfo, found by an asset search or fetched as a recipe by user id. OnPostAvatarRecipe
 * then builds the AvatarItem on the main thread and fetches every referenced schematic. The figure
 * loads first, and PostFigureSchematic starts the cloth, hair, morph and decal jobs under a
 * collection job. When that collection job finishes, PostSchematicLoads thaws the container job so
 * PhaseMeshConversion can run. The fields result, _schematic, _schematicContainers and
 * figureLoadResult are shared by these callbacks, so each step relies on the earlier ones having
 * filled them.
 */
#pragma warning restore CS0618 // Type or member is obsolete
using System;
using System.Collections.Generic;
using System.Linq;
using Bradaza.Messages;
using Bradaza.Messages.Images;
using Bradaza.Serialization;
using Bradaza.Utils;
using Bradaza.Utils.ExtensionMethods;
using WelsaDex.Primitives;
using UnityEngine;
using UnityEngine.Networking;

namespace Bradaza.Asset
{
    /// <summary>
    /// GetResult returns the AvatarItem that BuildAvatarItem creates or reuses, so it stays null
    /// until that main-thread step has run.
    /// </summary>
    public class AvatarLoadJob : ApiJobWithResult<AvatarItem, Loader.LoadError>
    {
        public delegate void LoadDone( bool success );

        /// <summary>
        /// figureItem is overwritten with the loaded figure in PostFigureSchematic. Only the
        /// constructor that takes a user id copies avatarItem into the result.
        /// </summary>
        public class AvatarLoadOptions
        {
            /// <summary>
            /// The guid of the Avatar to be fetched
            /// </summary>
            public string guid;
            /// <summary>
            /// If specified we will attach the created AvatarItem to this gameObject
            /// </summary>
            public GameObject gameObject;
            /// <summary>
            /// Internally specified container to bypass fetching the avatar information from the endpoint
            /// </summary>
            internal PrimitiveAvatarSchematicContainer container;
            /// <summary>
            /// A figureItem already loaded to reuse
            /// </summary>
            public FigureItem figureItem = null;
            /// <summary>
            /// An avatarItem to revert
            /// </summary>
            public AvatarItem avatarItem = null;
            /// <summary>
            /// Attempts to keep existing mesh items (if the avatar item has any) after this load
            /// </summary>
            public bool TryToKeepExistingParts = true;
            /// <summary>
            /// If true, defers computing AI masks and rigging syncing to after all items have been loaded and setup
            /// </summary>
            public bool BatchSyncing = true;
            /// <summary>
            /// If true, fetch imagery for the thumbnail
            /// </summary>
            public bool GetThumbnail = true;
            /// <summary>
            /// If true, the texture settings for the thumbnail will have mipmapping enabled
            /// </summary>
            public bool MipmapThumbnail = false;
        }

        /// <summary>
        /// The caller's options object is used directly, not copied, and the load writes guid,
        /// container, gameObject and figureItem back into it.
        /// </summary>
        private readonly AvatarLoadOptions param;
        private AvatarItem result;
        private Loader.LoadError error;
        public event LoadDone OnLoadDone;

        /// <summary>
        /// Guards _loadPrimitives while the finally handler releases its entries from the
        /// ReferencePool.
        /// </summary>
        private object _avatarLock = new object();
        private List<Primitive> _loadPrimitives = new List<Primitive>();
        private List<AssetRecord> _loadAssetRecords = new List<AssetRecord>();
        private bool _loadSuccess = false;
        /// <summary>
        /// Set by the figure load job's success handler and read in PostFigureSchematic to get the
        /// loaded FigureItem.
        /// </summary>
        protected FigureLoadJob.FigureLoadResult figureLoadResult = null;
        /// <summary>
        /// Keyed by the guid each fetched schematic was requested under. PostFigureSchematic walks
        /// it to start the cloth and hair loads and skips figure entries.
        /// </summary>
        internal Dictionary<string, PrimitiveSchematicContainer> _schematicContainers = new Dictionary<string, PrimitiveSchematicContainer>();
        private WelsaDex.Primitives.PrimitiveAvatarSchematic _schematic;
        /// <summary>
        /// Gate job for the whole load: it is created frozen and parents the search and fetch jobs.
        /// Its trivial function is later swapped for PhaseMeshConversion, and it runs only after
        /// PostSchematicLoads thaws it.
        /// </summary>
        private Job _containerJob;

        internal AvatarLoadJob( AvatarInfo avatarInfo = null, AvatarLoadOptions inParam = null )
        {
            param = inParam;

            if ( param == null )
            {
                param = new AvatarLoadOptions();
            }

            // The guid from avatarInfo takes precedence: if both avatarInfo and a container are
            // given, param.guid becomes avatarInfo.BradazaGuid, not container.primitiveID.
            if ( avatarInfo != null )
            {
                param.guid = avatarInfo.BradazaGuid;
            }
            else if ( param.container != null )
            {
                param.guid = param.container.primitiveID;
            }

            // Without a guid the job fails at once and no child jobs are created or queued.
            if ( string.IsNullOrEmpty( param.guid ) )
            {
                Debug.LogError( "You must specify a guid in some way when loading an avatar" );
                CompleteWithFailure();
            }
            else
            {
                name = "Avatar.Load:" + param.guid;
                debug = true;
                Debug.Log( "Avatar.Load:" + param.guid );

                // The container job must exist before OnPostAvatarRecipe runs, because the
                // schematic fetch is parented to _containerJob.id.
                _containerJob = new Job();
                _containerJob.parentId = id;
                _containerJob.name = "Avatar.Load.container";
                _containerJob.Freeze();
                _containerJob.function = ( job ) =>
                {
                    return true;
                };

                // First load the avatar record and extract the avatar from it.
                if ( avatarInfo == null && param.container == null && param.guid != null )
                {
                    // The search runs only when neither avatarInfo nor a container was supplied,
                    // and it asks for the single guid restricted to AvatarItem schematics.
                    AssetUtility.SearchAssetRequest searchRequest = new AssetUtility.SearchAssetRequest();

                    searchRequest.assetGuids.Add( param.guid );
                    searchRequest.types.Add( SchematicType.AvatarItem );

                    AssetUtility.SearchAssetJob searchJob = AssetUtility.SearchAssets( searchRequest, _containerJob.id );

                    searchJob.OnJobSuccess += ( a ) =>
                    {
                        // The first returned container whose primitiveID equals the guid is used;
                        // any other results are ignored.
                        foreach ( var avatarContainer in searchJob.result.avatarContainers )
                        {
                            if ( avatarContainer.primitiveID == param.guid )
                            {
                                param.container = avatarContainer;
                                break;
                            }
                        }

                        // If no match is found, the container job and this job both fail, and
                        // OnPostAvatarRecipe is never called.
                        if ( param.container == null )
                        {
                            Debug.LogError( $"Failed to locate avatar: {param.guid} items in search: {searchJob.result.avatarContainers.Count}" );
                            _containerJob.CompleteWithFailure();
                            CompleteWithFailure();
                        }
                        else OnPostAvatarRecipe( searchJob.id );
                    };
                }
                else
                {
                    if ( param.container == null )
                    {
                        // A caller-supplied container is kept; only a missing one is filled from
                        // avatarInfo's definition.
                        if ( avatarInfo != null )
                            param.container = avatarInfo.GetDefinition();
                    }

                    OnPostAvatarRecipe( _containerJob.id );
                }

                // Releases one ReferencePool entry per primitive in _loadPrimitives whether the
                // load succeeded or failed.
                OnJobFinally += ( _ ) =>
                {
                    lock ( _avatarLock )
                    {
                        foreach ( var primitive in _loadPrimitives )
                        {
                            ReferencePool.Release( primitive.primitiveID );
                        }
                    }
                };

                // If the container job fails, this handler records Failed as the error that
                // GetError reports.
                WrapAndQueueJob( _containerJob, null, ( _ ) =>
                {
                    error = Loader.LoadError.Failed;
                });

                MainQueue.Instance.Push( _containerJob );
            }
        }

        /// <summary>
        /// Loads the avatar that belongs to a user. The container job is created only after the
        /// recipe arrives, so until then this job waits on the recipe callback alone.
        /// </summary>
        public AvatarLoadJob( string userId, string remoteType="email", bool useGlobal = false, AvatarLoadOptions param = null )
        {
            if ( param == null )
            {
                param = new AvatarLoadOptions();
            }

            this.param = param;
            // A pre-existing avatarItem becomes the result, so BuildAvatarItem updates it instead
            // of adding a new component.
            result = param.avatarItem;

            Debug.Log( "Avatar.LoadFromUserId:" + userId + "," + remoteType );
            name = "Avatar.LoadFromUserId:" + userId + "-" + remoteType;
            functionNoOp = true;

            // First load the avatar record and extract the avatar from it.

            var recipeJob = Avatars.GetAvatarRecipeFromUserId( userId, remoteType, useGlobal, id );
            recipeJob.mainThread = true;

            recipeJob.OnJobFinally += ( job ) =>
            {
                bool pass = true;

                Debug.Log( "Avatar.LoadFromUserId fetched recipe with status: " + job.wasSuccess );

                // wasSuccess is a nullable bool, so this branch runs unless it is exactly true:
                // null or false both fail, and only true goes on.
                if ( job.wasSuccess != pass || !job.wasSuccess.HasValue )
                {
                    error = Loader.LoadError.Failed;
                    CompleteWithFailure();
                }
                else
                {
                    Debug.Log( "Avatar.LoadFromUserId recipe: " + ( recipeJob != null ? ( recipeJob.recipe != null ? "not null" : "recipe null" ) : "job null" ) );
                    param.container = recipeJob.recipe;
                    Debug.Log( "Container is: " + param.container );
                    if ( param.container == null )
                    {
                        Debug.LogError( "Avatar.LoadFromUserId container is null can't proceed" );
                        error = Loader.LoadError.Failed;
                        CompleteWithFailure();
                    }
                    else
                    {
                        // Only a user id was given, so the guid is taken from the fetched
                        // container for naming and logging.
                        param.guid = param.container.primitiveID;

                        // Created here and not at the start because the recipe may fail first. It
                        // must still exist before OnPostAvatarRecipe, which parents the fetch to
                        // it.
                        _containerJob = new Job();
                        _containerJob.parentId = id;
                        _containerJob.name = "Avatar.Load.container";
                        _containerJob.Freeze();
                        _containerJob.function = ( cj ) =>
                        {
                            return true;
                        };

                        OnPostAvatarRecipe( _containerJob.id );

                        WrapAndQueueJob( _containerJob, null, ( _ ) =>
                        {
                            error = Loader.LoadError.Failed;
                        });

                        MainQueue.Instance.Push( _containerJob );
                    }
                }
            };
        }

        public override AvatarItem GetResult()
        {
            return result;
        }

        public override Loader.LoadError GetError()
        {
            return error;
        }

        /// <summary>
        /// Invokes subscribers with _loadSuccess; with no subscribers nothing happens.
        /// </summary>
        protected void RunLoadDone()
        {
            if ( OnLoadDone != null )
            {
                OnLoadDone( _loadSuccess );
            }
        }

        /// <summary>
        /// Requires param.container to be set. The main-thread build job is queued last, and the
        /// figure and thumbnail work is wired only after that build succeeds, so result already
        /// exists when those handlers run.
        /// </summary>
        protected void OnPostAvatarRecipe( int parentJobId = -1 )
        {
            Job localThreadJob = new Job();

            localThreadJob.parentId = parentJobId;
            localThreadJob.name = "Avatar.Load.BuildGameObject:" + param.guid;
            localThreadJob.mainThread = true;
            localThreadJob.function = ( j ) =>
            {
                BuildAvatarItem();

                return true;
            };

            var figureSchematic = param.container.AvatarSchematicData;

            _schematic = figureSchematic;

            List<string> schematicGuids = new List<string>();

            // Only the values of AvatarAssets are used as schematic guids; the keys are ignored.
            foreach ( var kv in _schematic.AvatarAssets )
            {
                schematicGuids.Add( kv.Value );
            }

            List<Job> preloadDepends = new List<Job>();

            // The fetch is parented to the container job, and it is also added as a dependency of
            // that job further down.
            RecordJob fetchJob = RecordFetcher.Fetch( schematicGuids, true, false, false, _containerJob.id );
            fetchJob.name = "Avatar.Load.schematics";
            preloadDepends.Add( fetchJob );

            // These handlers are attached after the AvatarItem has been built, so result is
            // non-null when it is passed into the figure load options.
            localThreadJob.OnJobSuccess += ( j ) =>
            {
                fetchJob.OnJobFinally += ( job ) =>
                {
                    FigureLoadJob figureLoadJob = null;

                    foreach ( var kv in fetchJob.primitives )
                    {
                        // A missing schematic only logs a warning and is skipped, so the load
                        // continues without it unless it was the figure.
                        if ( kv.Value == null )
                        {
                            Debug.LogWarning( "Missing schematic for: " + kv.Key );
                            continue;
                        }

                        var spc = kv.Value as PrimitiveSchematicContainer;
                        _schematicContainers[kv.Key] = spc;

                        // Each FigureItem schematic gets its own load job and its own
                        // PostFigureSchematic callback, and figureLoadJob keeps only the last one
                        // for the check below.
                        if ( spc.schematicType == SchematicType.FigureItem )
                        {
                            FigureLoadJob.FigureLoadOptions figureParam;

                            figureParam = new FigureLoadJob.FigureLoadOptions { guid = kv.Key, container = spc, avatarItem = result };

                            figureLoadJob = Loader.LoadFigure( figureParam, fetchJob.id );
                            figureLoadJob.mainThread = true;

                            // Attached to finally rather than success so that PostFigureSchematic
                            // also sees a failed figure load and can fail the avatar.
                            figureLoadJob.OnJobFinally += PostFigureSchematic;

                            figureLoadJob.OnJobSuccess += ( x ) =>
                            {
                                figureLoadResult = figureLoadJob.GetResult();
                            };
                        }
                    }

                    // No figure among the fetched schematics fails the container job, and through
                    // the WrapAndQueueJob handler the error becomes Failed.
                    if ( figureLoadJob == null )
                    {
                        Debug.LogError( "Avatar.Load failed to locate figureItem for: " + param.guid );
                        _containerJob.CompleteWithFailure();
                    }
                };

                if ( param.GetThumbnail && _schematic.ItemThumbnail != null )
                {
                    ImageProcessRequest req = new ImageProcessRequest();
                    req.Compress = true;
                    req.Mipmap = param.MipmapThumbnail;
                    req.FlipY = true;
                    req.OutputType = ImageProcessOutputType.Engine;
                    req.Datas.Add( _schematic.ItemThumbnail.RawData );

                    var thumbnailJob = Images.Process( req );

                    thumbnailJob.OnJobDoneMain += ( __ ) =>
                    {
                        // The raw thumbnail bytes are dropped from the schematic once processing
                        // is done, so the encoded image is not kept alongside the texture.
                        _schematic.ItemThumbnail.RawData = Google.Protobuf.ByteString.Empty;

                        var result = thumbnailJob.GetResult();
                        if ( result.textures.Count > 0 )
                        {
                            // this.result is needed because the local named result (the image
                            // job's result) shadows the field; only the first texture is used.
                            this.result.Thumbnail = result.textures[0];
                        }
                    };
                }

                // The container job now waits on the fetch, and once thawed it runs
                // PhaseMeshConversion instead of its placeholder function.
                _containerJob.DependsOn( preloadDepends );
                _containerJob.function = PhaseMeshConversion;
            };
            // Queued last: the build reads _schematic, and its success handler must be in place.
            MainQueue.Instance.Push( localThreadJob );
        }

        /// <summary>
        /// Runs when a figure load finishes. It starts every dependent load, and a collection job
        /// gathers them so PostSchematicLoads can thaw the container job.
        /// </summary>
        protected void PostFigureSchematic( Job job )
        {
            bool pass = true;
            // Same nullable check as the recipe callback: only a wasSuccess of true continues.
            if ( job.wasSuccess != pass || !job.wasSuccess.HasValue )
            {
                Debug.LogError( "Avatar.Load:" + param.guid + " failed to load FigureItem" );
                CompleteWithFailure();
            }
            else
            {
                param.figureItem = figureLoadResult.figureItem;

                var clothLoadJobs = new List<Job>();


                // The collection job waits for every job added to clothLoadJobs below. Its
                // post-finally handler calls PostSchematicLoads, which releases the container job.
                var collectionJob = new Job();
                collectionJob.parentId = job.id;
                collectionJob.name = "Avatar.PostFigureSchematic:Wait:" + param.guid + ":" + clothLoadJobs.Count;
                collectionJob.OnJobPostFinally += ( j ) =>
                {
                    PostSchematicLoads(job);
                };

                Debug.Log( "Avatar.PostFigureSchematic:" + param.guid + " has: " + _schematicContainers.Count + " schematics, " + _schematic.ActiveMorphs.Count
                    + " morphs, " + _schematic.DecalRecords.Count + " decals" );

                foreach ( var kv in _schematicContainers )
                {
                    var spc = kv.Value;
                    // The figure has already been loaded, so only cloth and hair schematics start
                    // jobs here; other types log a warning and are skipped.
                    if ( spc.schematicType == SchematicType.FigureItem )
                    {
                        continue;
                    }

                    switch ( spc.schematicType )
                    {
                        case SchematicType.ClothItem:
                            ClothLoadJob.ClothLoadOptions clothParam = new ClothLoadJob.ClothLoadOptions { guid = spc.primitiveID, container = spc, avatarItem = result };
                            var clothLoadJob = Loader.LoadCloth( clothParam, job.id );
                            clothLoadJobs.Add( clothLoadJob );
                            break;
                        case SchematicType.HairItem:
                            HairLoadJob.HairLoadOptions hairParam = new HairLoadJob.HairLoadOptions { guid = spc.primitiveID, container = spc, avatarItem = result };
                            var hairLoadJob = Loader.LoadHair( hairParam, job.id );
                            clothLoadJobs.Add( hairLoadJob );
                            break;
                        default:
                            Debug.LogWarning( "Avatar.PostFigureSchematic Unknown avatar schematic type: " + spc.schematicType );
                            break;
                    }
                }

                // Tracks morph ids already applied, so that for a duplicated id only the first
                // record's value is used.
                HashSet<string> _modifierIDs = new HashSet<string>();

                RigItem avatarRigItem = result.BodyManager.GetRigItem();
                // With batch syncing, rig sync and AI mask computation are paused here and resumed
                // once in the collection job's function, instead of running after every item.
                if ( param.BatchSyncing )
                {
                    if ( avatarRigItem != null )
                    {
                        avatarRigItem.PauseSync();
                    }

                    result.AlphaMaskManager.PauseComputeAIMasks();
                }

                var jobMorphs = new List<Job>();
                foreach ( var morphRecord in _schematic.ActiveMorphs )
                {
                    if ( _modifierIDs.Contains( morphRecord.MorphId ) )
                    {
                        Debug.LogWarning( "Avatar.PostFigureSchematic:" + param.guid + " has duped morph in record, morph: " + morphRecord.MorphId );
                        continue;
                    }

                    // Stored morph values are scaled by 0.01, so a record value of 75 becomes a
                    // morph weight of 0.75.
                    var value = morphRecord.Value * 0.01f;

                    var j = result.MorphableManager.SetMorph( morphRecord.MorphId, value, false, null, job.id );
                    jobMorphs.Add( j );
                    clothLoadJobs.Add( j );
                    _modifierIDs.Add( morphRecord.MorphId );
                }

                if ( _schematic.DecalRecords.Count > 0 )
                {
                    // Every decal is applied to the figure's first mesh item, at index 0.
                    MeshItem face = param.figureItem.Meshes.GetItemAtIndex< MeshItem >(0);

                    foreach ( var decalRecord in _schematic.DecalRecords )
                    {
                        DecalLoadJob.DecalLoadOptions decalParam = new DecalLoadJob.DecalLoadOptions { guid = decalRecord.ItemId, pdr = decalRecord, meshItem = face };

                        DecalLoadJob decalLoadJob = Loader.LoadDecal( decalParam, job.id );
                        clothLoadJobs.Add( decalLoadJob );
                    }
                }

                if(_schematic.EyeModifier != null)
                {
                    // The Modifiers list is created on demand so that the eye modifier can be
                    // appended even when no modifiers exist yet.
                    if( result.Modifiers == null ) result.Modifiers = new List< ItemModifierRecord >();
                    result.Modifiers.Add(new EyeModifierRecord(_schematic.EyeModifier));
                }

                result.ApplyModifiers();

                // A failed cloth, hair, morph or decal job does not abort the collection job, so
                // the avatar still finishes with the items that did load.
                collectionJob.DoesFailedDependencyAbortParent = false;
                collectionJob.mainThread = true;
                collectionJob.DependsOn( clothLoadJobs );

                // Without BatchSyncing no function is set here, so the material modifiers and the
                // resume and recompute steps below are not run by this method.
                if (param.BatchSyncing )
                {
                    {
                        // Material modifiers are matched to mesh items by BradazaGuid after
                        // everything is loaded. Masks and rig sync are resumed once, and the
                        // collection completes only after figure morph generation finishes.
                        collectionJob.function = ( a ) =>
                        {
                            if ( _schematic.MaterialModifiers != null )
                            {
                                var meshItems = result.GetComponentsInChildren<MeshItem>();
                                foreach ( var mat in _schematic.MaterialModifiers )
                                {
                                    var meshId = mat.MeshId;
                                    foreach ( var mesh in meshItems )
                                    {
                                        if ( mesh.BradazaGuid == meshId )
                                        {
                                            mesh.ApplyMaterialModifier( mat );
                                        }
                                    }
                                }
                            }

                            // Masks are unpaused before being computed once for all loaded items.
                            result.AlphaMaskManager.UnpauseComputeAIMasks();
                            result.AlphaMaskManager.ComputeAIMasks( false );

                            if ( avatarRigItem != null )
                            {
                                avatarRigItem.UnpauseSync();
                            }

                            // The collection job completes only when figure morph generation ends,
                            // whether that ends in success or failure.
                            Job j = result.CompoundManager.RequestFigureMorphGenerationForItem( null, false, job.id );
                            j.OnJobFinally += ( __ ) =>
                            {
                                collectionJob.CompleteWithSuccess();
                            };

                            // A null return leaves the collection job pending until
                            // CompleteWithSuccess is called above.
                            return null;
                        };
                    }
                }

                MainQueue.Instance.Push( collectionJob );
            }
        }

        /// <summary>
        /// Runs after the collection job has finished. Height is re-derived from the scale before
        /// the container job is released to run PhaseMeshConversion.
        /// </summary>
        protected void PostSchematicLoads( Job job )
        {
            if ( result.BodyManager.HeightScaleEnabled )
            {
                result.BodyManager.Height = result.BodyManager.GetHeightFromScale();
            }
            _containerJob.Thaw( false );
        }

        /// <summary>
        /// Queues one conversion job per mesh primitive in _loadPrimitives and keeps the container
        /// job pending until all of them finish.
        /// </summary>
        protected bool? PhaseMeshConversion( Job job )
        {
            var jobs = new List<Job>();
            foreach ( var primitive in _loadPrimitives )
            {
                try
                {
                    // Only PrimMesh primitives are converted; every other primitive type is
                    // skipped.
                    if ( primitive.primitiveType == BradazaPrimitiveType.PrimMesh )
                    {
                        var pmc = ( PrimitiveMeshContainer ) primitive;

                        var mJob = new Job();
                        mJob.parentId = job.id;
                        mJob.function = ( a ) =>
                        {
                            pmc.ConvertToUnityData();

                            return true;
                        };

                        jobs.Add( mJob );

                        MainQueue.Instance.Push( mJob );
                        continue;
                    }
                }
                catch ( Exception ex )
                {
                    // An exception for one primitive is logged, and the loop moves on to the
                    // remaining primitives.
                    Debug.LogError( "Caught exception in phase2 loop of primitive handling" );
                    Debug.LogException( ex );
                }
            }

            // The container job is completed after all the conversion jobs; the list is empty when
            // there are no mesh primitives.
            job.CompleteAfter( jobs, true );
            return default( bool? );
        }

        /// <summary>
        /// Picks the GameObject, in order: the one in the options, then the existing result's, then
        /// a new one named after the schematic. It then adds and initialises an AvatarItem, or
        /// reuses the existing one.
        /// </summary>
        protected void BuildAvatarItem()
        {
            if ( param.gameObject == null )
            {
                if ( result != null )
                {
                    param.gameObject = result.gameObject;
                }
                else
                {
                    param.gameObject = new GameObject();
                    param.gameObject.name = _schematic.Name;
                }
            }

            if ( result == null )
            {
                // Setup runs before RestoreHeight and Init, so the new item's managers exist
                // before the height is restored.
                result = param.gameObject.AddComponent< AvatarItem >();
                result.Setup();


                if ( _schematic.Scale != null )
                {
                    // The first argument is derived from the stored scale: a Scale.X of 0 passes
                    // false, and any positive X passes true.
                    result.BodyManager.RestoreHeight( _schematic.Scale.X > 0f, _schematic.ScaleIgnoresMorphable, _schematic.Scale.ToVector3() );
                }

                // Init runs only for a newly created AvatarItem; a reused item keeps its existing
                // id and name.
                result.Init( _schematic.Id, _schematic.Name );
            }
            else
            {
                if ( _schematic.Scale != null )
                {
                    //We can't update the bodyscale later, it must have been set at construct
                    result.BodyManager.RestoreHeight( _schematic.Scale.X > 0f, _schematic.ScaleIgnoresMorphable, _schematic.Scale.ToVector3() );
                }
            }
        }

        protected bool? PhaseClothing( Job job )
        {
            return default( bool? );
        }

        private bool? Execute( Job job )
        {
            return default( bool? );
        }
    }
}
