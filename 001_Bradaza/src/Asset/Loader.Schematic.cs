/*
 * Turns a schematic asset into a Unity GameObject with a typed compound item by chaining jobs. The
 * constructor freezes the job, then gets the PrimitiveSchematicContainer either from the options
 * or from a record fetch. PostSchematicContainer then makes the job depend on a pooled texture
 * fetch and on the decal and mesh loads before thawing it. Execute runs on the main thread after
 * those finish: it builds the GameObject and compound item, queues rig and material loads, and
 * chains assembly, postAssembly and postLoad jobs, and the load completes after postLoad. The
 * fields _meshes, _decals, subSchematics and _poolTextureFetch carry results from one stage to the
 * next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Bradaza;
using Bradaza.Asset;
using Bradaza.Core;
using Bradaza.Utils;


namespace Bradaza.Asset {
   public class SchematicLoadJob : ApiJobWithResult<SchematicLoadJob.SchematicLoadResult, Loader.LoadError> {
      public class SchematicLoadOptions {
         public string guid;
         public GameObject gameObject;
         public CompoundItem compoundItem;
         public RigItem rigItem;
         public bool hidden = false;
         /// <summary>
         /// The getter looks up the AvatarItem in rigItem's parents on first use and caches it in
         /// _avatarItem. An explicit set takes precedence, and it returns null while both are null.
         /// </summary>
         public AvatarItem avatarItem { get { if( _avatarItem == null && rigItem != null ) { _avatarItem = rigItem.GetComponentInParent<AvatarItem>(); } return _avatarItem; } set { _avatarItem = value; } }
         /// <summary>
         /// When false, the postAssembly step skips every guid in SchematicGuids, so no
         /// sub-schematics are loaded or parented.
         /// </summary>
         public bool shouldLoadSubSchematics = true;

         //store data so we can access it later in the load jobs
         internal PrimitiveSchematicContainer container;
         AvatarItem _avatarItem = null;
      }
      public class SchematicLoadResult {
         public GameObject gameObject;
         public CompoundItem compoundItem;
         public RigItem rigItem;

         public FigureItem figureItem;
         public ClothItem clothItem;
         public HairItem hairItem;
         public EyeItem eyeItem;
         public PartItem partItem;

         /// <summary>
         /// Filled from the options when one was supplied, otherwise by PostFetchJob once the
         /// record fetch succeeds.
         /// </summary>
         internal PrimitiveSchematicContainer container;
      }
      private readonly SchematicLoadOptions param;

      private Loader.LoadError loadError;

      private SchematicLoadResult result;
      private List<SchematicLoadResult> subSchematics = new List<SchematicLoadResult>();

      /// <summary>
      /// Keyed by mesh guid and filled by each mesh job's success callback. The assembly step reads
      /// it for every guid listed in MeshGuids.
      /// </summary>
      private Dictionary<string, MeshLoadJob.MeshLoadResult> _meshes = new Dictionary<string, MeshLoadJob.MeshLoadResult>();
      /// <summary>
      /// Keyed by decal guid, and copied into the compound item's DecalLoadJobResults before Init
      /// in Execute.
      /// </summary>
      private Dictionary<string, DecalLoadJob.DecalLoadResult> _decals = new Dictionary<string, DecalLoadJob.DecalLoadResult>();

      /// <summary>
      /// Stays null when the schematic lists no texture or mask guids. Execute only reads it for a
      /// non-empty mask id or mask entry, and each of those was added to the fetch list, so a fetch
      /// exists whenever it is read.
      /// </summary>
      internal Bradaza.Utils.Pool<Texture2D>.PoolFetchMultipleJob _poolTextureFetch = null;
      /// <summary>
      /// Holds only the schematic's TextureGuids, not the AI mask ids, so postLoad returns only
      /// those to the pool.
      /// </summary>
      protected List<string> _texturesToRelease = new List<string>();

      internal SchematicLoadJob( SchematicLoadOptions param ) {
         this.param = param;
         this.name = "Schematic.Load:" + param.guid;
         this.mainThread = true;
         this.function = this.Execute;
         // Frozen so the job does not execute until PostSchematicContainer thaws it after
         // registering its dependencies. The fetch-failure paths complete the job without thawing.
         this.Freeze();
         this.result = new SchematicLoadResult {
            container = param.container,
            gameObject = param.gameObject,
            compoundItem = param.compoundItem,
            rigItem = param.rigItem,
         };
         if( result.container == null ) {
            // The fetch is tied to this job's id. PostFetchJob checks wasSuccess itself, so it
            // handles both outcomes.
            var apiJob = RecordFetcher.Fetch( param.guid, true, false, true, this.id );
            apiJob.OnJobFinally += PostFetchJob;
         }
         else {
            // The container came with the options, so the dependencies are registered right here
            // in the constructor.
            PostSchematicContainer( null );
         }
      }

      public override Loader.LoadError GetError() {
         return loadError;
      }

      public override SchematicLoadResult GetResult() {
         return result;
      }


      /// <summary>
      /// Handle the schematic container itself
      /// </summary>
      void PostSchematicContainer( Job job ) {
         try {
            var textureGuids = new List<string>();
            // Copied into a new list so the mask ids can be appended without changing the
            // schematic's own TextureGuids.
            textureGuids.AddRange( result.container.SchematicData.TextureGuids );

            foreach( var guid in textureGuids ) {
               this._texturesToRelease.Add( guid );
            }

            if( !string.IsNullOrEmpty( result.container.SchematicData.AiBodyMaskId ) ) {
               textureGuids.Add( result.container.SchematicData.AiBodyMaskId );
            }

            if( !string.IsNullOrEmpty( result.container.SchematicData.AiHeadMaskId ) ) {
               textureGuids.Add( result.container.SchematicData.AiHeadMaskId );
            }

            if( result.container.SchematicData.SubmeshToAiMasks != null ) {
               foreach( var kvp in result.container.SchematicData.SubmeshToAiMasks ) {
                  textureGuids.Add( kvp.Value );
               }
            }

            if( textureGuids.Count > 0 ) {
               // One pooled fetch covers all textures and masks, and this job waits for it.
               _poolTextureFetch = PoolTex2D.Instance.Fetch( textureGuids, this.id );
               this.DependsOn( _poolTextureFetch );
            }

            foreach( var itemId in result.container.SchematicData.DecalGuids ) {
               var decalJob = Loader.LoadDecal( itemId, this.id );
               // Storing by indexer means a repeated decal guid overwrites the earlier result.
               decalJob.OnJobSuccess += ( job ) => {
                  _decals[itemId] = decalJob.GetResult();
               };
               this.DependsOn( decalJob );
            }

            //Load the Meshd
            foreach( var item in result.container.SchematicData.MeshGuids ) {
               // The hidden flag passes straight through to every mesh load.
               var meshJob = Loader.LoadMesh( new MeshLoadJob.MeshLoadOptions() {
                  guid = item,
                  hidden = this.param.hidden
               }, this.id );
               
               meshJob.OnJobSuccess += ( job ) => {
                  // Dictionary.Add throws if the same mesh guid arrives twice, unlike the decal
                  // indexer above.
                  _meshes.Add( item, meshJob.GetResult() );
               };

               this.DependsOn( meshJob );
            }
         }
         catch( System.Exception e ) {
            // The exception is only logged. The job is still thawed below, so Execute runs with
            // whatever dependencies were registered before the throw.
            Debug.LogError( "Caught exception in PostSchematicSet:" + param.guid );
            Debug.LogException( e );
         }
         //mark the load job as thawed so it will continue to execute
         this.Thaw( false );
      }

      /// <summary>
      /// Step 1 of loading a schematic:
      /// Fetch asset and its dependens
      /// </summary>
      /// <param name="job"></param>
      private void PostFetchJob( Job job ) {
         bool value = true;
         var fetchJob = (RecordJob)job;
         // wasSuccess is a nullable bool. Both false and null count as failure and fail the load
         // with LoadError.Failed.
         if( fetchJob.wasSuccess != value || fetchJob.wasSuccess == null ) {
            Debug.LogError( "Failed to find asset: " + param.guid );
            loadError = Loader.LoadError.Failed;
            this.CompleteWithFailure();
         }
         else {
            try {
               var primitive = fetchJob.primitives[param.guid];
               try {
                  // The cast throws when the fetched primitive is not a schematic container. That
                  // path fails the job and returns before any dependencies are registered or the
                  // job is thawed.
                  result.container = (PrimitiveSchematicContainer)primitive;
               }
               catch( System.Exception e ) {
                  Debug.LogError( "Attempting to load a non-schematic: " + param.guid + " => " + primitive.primitiveType );
                  Debug.LogException( e );
                  loadError = Loader.LoadError.Failed;
                  this.CompleteWithFailure();
                  return;
               }

               PostSchematicContainer( job );
            }
            catch( System.Exception e ) {
               Debug.LogException( e );
            }
         }
      }

      private bool? Execute( Job job ) {

         //create a new game object if we don't have one passed in
         if( result.gameObject == null ) {
            // A PartItem with no GameObject supplied reuses the GameObject of the mesh for
            // MeshGuids[0]. Other types, and a PartItem with no loaded meshes, get a new
            // GameObject.
            if( result.container.SchematicData.SchematicForType == WelsaDex.Primitives.SchematicType.PartItem ) {
               if( _meshes != null && _meshes.Count > 0 ) {
                  //default attach to first mesh gameobject
                  result.gameObject = _meshes[result.container.SchematicData.MeshGuids[0]].gameObject;
               }
            }

            if( result.gameObject == null) {
               result.gameObject = new GameObject();
            }
            result.gameObject.name = result.container.SchematicData.Name;
         }

         var dependentJobs = new List<Job>();

         //Generate an compound item component of the correct type
         if( result.compoundItem == null ) {
            switch( result.container.SchematicData.SchematicForType ) {
            case WelsaDex.Primitives.SchematicType.FigureItem:
               result.figureItem = result.gameObject.AddComponent<FigureItem>();
               result.compoundItem = result.figureItem;
               break;
            case WelsaDex.Primitives.SchematicType.ClothItem:
               result.clothItem = result.gameObject.AddComponent<ClothItem>();
               result.compoundItem = result.clothItem;
               break;
            case WelsaDex.Primitives.SchematicType.HairItem:
               result.hairItem = result.gameObject.AddComponent<HairItem>();
               // Any HelZBias other than 5 or 8 is rewritten to 5 in the container data, so
               // HELZBias copied below gets the forced value. For example, 3 becomes 5 while 8 is
               // kept.
               if( result.container.SchematicData.HelZBias != 5 && result.container.SchematicData.HelZBias != 8 ) {
                  Debug.LogWarning( "Hair is authored for a layer other then 5, forcing to 5 now" );
                  result.container.SchematicData.HelZBias = 5;
               }
               result.compoundItem = result.hairItem;
               break;
            case WelsaDex.Primitives.SchematicType.EyeItem:
               result.eyeItem = result.gameObject.AddComponent<EyeItem>();
               result.compoundItem = result.eyeItem;
               break;
            case WelsaDex.Primitives.SchematicType.PartItem:
               result.partItem = result.gameObject.AddComponent<PartItem>();
               result.compoundItem = result.partItem;
               break;
            default:
               Debug.LogError( "Unknown type: " + result.container.SchematicData.SchematicForType + " can't load schematic" );
               // Returning false here means no rig or material loads and no assembly chain are
               // queued for this schematic.
               return false;
            }

            // The decal results are copied before Init so the compound item has them when it
            // initializes.
            foreach( var kvp in this._decals ) {
               result.compoundItem.DecalLoadJobResults.Add( kvp.Key, kvp.Value );
            }
            result.compoundItem.Init( result.container.SchematicData.Id, result.container.SchematicData.Name );
         }

         //add the rig
         if( result.container.SchematicData.RigGuids.Count > 0 ) {
            foreach( var item in result.container.SchematicData.RigGuids ) {
               //we've already loaded a rig with this id!
               if( result.rigItem != null && item == result.rigItem.BradazaGuid ) {
                  continue;
               }

               var rigJob = Loader.LoadRig( new RigLoadJob.RigLoadOptions() {
                  guid = item,
                  compoundItem = result.compoundItem,
               }, job.id );

               // Each loaded rig is registered on the compound item under its rig guid once its
               // job is done.
               rigJob.OnJobDoneMain += ( x ) => {
                  var rigResult = ( (RigLoadJob)x ).GetResult();
                  result.compoundItem.Rigs.Add( item, rigResult.rigItem, false );
               };
               dependentJobs.Add( rigJob );
            }
         }

         int j;
         // Copies the HEL regions in the schematic's order.
         for(j = 0; j < result.container.SchematicData.HelRegions.Count; j++) {
            result.compoundItem.HELRegions.Add( result.container.SchematicData.HelRegions[j] );
         }
         result.compoundItem.HELZBias = result.container.SchematicData.HelZBias;

         //add tags
         foreach( var tag in result.container.SchematicData.Tags )
            result.compoundItem.Tags.Add( tag );

         //connect our rig if we need to give it to this compound item
         if( result.rigItem != null ) {
            result.compoundItem.Rigs.Add( result.rigItem.BradazaGuid, result.rigItem, false );
         }

         result.compoundItem.AIBodySubmeshGuid = result.container.SchematicData.AiBodySubmeshGuid;
         result.compoundItem.AIHeadSubmeshGuid = result.container.SchematicData.AiHeadSubmeshGuid;

         switch( result.container.SchematicData.SchematicForType ) {
            case WelsaDex.Primitives.SchematicType.PartItem:
               ((PartItem)result.compoundItem).Type = (SchematicSubType)result.container.SchematicData.SchematicSubType;
               break;
            default:
               break;
         }

         if( !string.IsNullOrEmpty( result.container.SchematicData.AiBodyMaskId ) ) {
            Texture2D tmpTexture = null;
            // The mask is assigned only when the pooled fetch actually produced a texture for that
            // id. Otherwise the compound item's mask stays unset.
            if( _poolTextureFetch.items.TryGetValue( result.container.SchematicData.AiBodyMaskId, out tmpTexture ) ) {
               result.compoundItem.AIBodyMask = tmpTexture;
               result.compoundItem.AIBodyMaskGuid = result.container.SchematicData.AiBodyMaskId;
            }
         }

         if( !string.IsNullOrEmpty( result.container.SchematicData.AiHeadMaskId ) ) {
            Texture2D tmpTexture = null;
            if( _poolTextureFetch.items.TryGetValue( result.container.SchematicData.AiHeadMaskId, out tmpTexture ) ) {
               result.compoundItem.AIHeadMask = tmpTexture;
               result.compoundItem.AIHeadMaskGuid = result.container.SchematicData.AiHeadMaskId;
            }
         }

         // Each key is a submesh and each value a texture guid. A found texture is recorded both
         // by guid and by submesh.
         foreach( var kvp in result.container.SchematicData.SubmeshToAiMasks ) {
            Texture2D tmpTexture = null;
            var guid = kvp.Value;
            if( _poolTextureFetch.items.TryGetValue( guid, out tmpTexture ) ) {
               result.compoundItem.AITextureGuids.Add( guid, tmpTexture );
               result.compoundItem.AISubmeshTextureMap[kvp.Key] = tmpTexture;
            }
         }

         //Load all of the materials
         foreach( var material in result.container.SchematicData.MaterialGuids ) {
            // Materials load against the compound item and join the rig jobs in the list the
            // assembly job waits for.
            var materialJob = Loader.LoadMaterial( new MaterialLoadJob.MaterialLoadOptions() {
               guid = material,
               compoundItem = result.compoundItem,
               isVariation = false,//static item can't be a variation
            }, job.id );

            dependentJobs.Add( materialJob );
         }

         // The three jobs are created before they are configured because postLoad needs
         // postAssemblyJob.id and the postAssembly function refers to its own job.
         var assemblyJob = new Job();

         var postAssemblyJob = new Job();

         //unpool 
         var postLoadJob = new Job() {
            parentId = postAssemblyJob.id,
            mainThread = true,
            name = "postLoad: " + param.guid,
            function = (x) => {

               // subSchematics only holds results added by successful sub-schematic jobs, and null
               // results or results without a GameObject are skipped.
               foreach(var subSchematic in this.subSchematics) {

                  if( subSchematic == null ||  subSchematic.gameObject == null ) {
                     continue;
                  }

                  // Passing false keeps each sub-schematic's local transform relative to the new
                  // parent.
                  subSchematic.gameObject.transform.SetParent( this.result.gameObject.transform, false );
               }

               // The pooled textures from TextureGuids are released here only after assembly and
               // sub-schematic loading have finished.
               foreach( var textureGuid in this._texturesToRelease ) {
                  if( string.IsNullOrEmpty( textureGuid ) ) {
                     continue;
                  }
                  PoolTex2D.Instance.Release( textureGuid );
               }

               return true;
            },
         };

         postAssemblyJob.parentId = assemblyJob.id;
         postAssemblyJob.mainThread = true;
         postAssemblyJob.name = "postAssembly: " + param.guid;
         postAssemblyJob.function = ( x ) => {

               if( subSchematics.Count < 0) {
                  postAssemblyJob.CompleteWithSuccess();
                  return null;

               }

               var dependantJobs = new List<Job>();

               //Load and attach sub schematic items to this schematic
               if( this.param.shouldLoadSubSchematics ) {
                  // Each sub-schematic is loaded with this schematic's rig, under
                  // postAssemblyJob's id. A guid equal to this schematic's own guid is skipped so
                  // it cannot load itself.
                  if( this.result.container.SchematicData.SchematicGuids.Count > 0 ) {
                     foreach( var o in this.result.container.SchematicData.SchematicGuids ) {

                        if( o == this.param.guid ) {
                           Debug.LogWarning( "Found recursive schematic, this asset was authored incorrectly or using an old version of the authoring tools." );
                           continue;
                        }

                        Debug.LogWarning( "Found sub schematic with id: " + o + " loading it now" );

                        var subJob = Loader.LoadSchematic( new SchematicLoadOptions() {
                           guid = o,
                           rigItem = result.rigItem,
                        }, postAssemblyJob.id );

                        dependantJobs.Add( subJob );
                        subJob.OnJobSuccess += ( a ) => {
                           this.subSchematics.Add( subJob.GetResult() );
                        };
                     }
                  }
               }

               // postAssembly finishes only after every sub-schematic job it started.
               postAssemblyJob.CompleteAfter( dependantJobs );
               return null;
            };

         assemblyJob.parentId = job.id;
         assemblyJob.mainThread = true;
         assemblyJob.name = "assembly:" + param.guid;
         assemblyJob.function = ( x ) => {

               // When no rig was supplied, the first rig registered on the compound item becomes
               // the main rig for mesh linking.
               if( this.result.rigItem == null && this.result.compoundItem != null && this.result.compoundItem.Rigs.Count > 0 ) {
                  this.result.rigItem = this.result.compoundItem.Rigs.GetItemAtIndex<RigItem>( 0 );
               }

               //Attach the meshes to the compound Item 
               foreach( var item in this.result.container.SchematicData.MeshGuids ) {
                  // Every mesh in MeshGuids is registered on the compound item before any is
                  // linked, and the submesh-to-material mapping is copied next so
                  // LinkWithMaterials can use it.
                  this.result.compoundItem.Meshes.Add( item, this._meshes[item].meshItem, false );
               }
               foreach( var kvp in this.result.container.SchematicData.SubmeshToMaterialMapping ) {
                  this.result.compoundItem.SubmeshToMaterialMap[kvp.Key] = kvp.Value;
               }

               foreach( var item in this.result.container.SchematicData.MeshGuids ) {
                  //Attach the mesh to the compound Item 
                  try {
                     var meshResult = this._meshes[item];

                     if( this.result.rigItem != null ) {
                        //add any supplemental rig items
                        foreach( RigItem kvp in this.result.compoundItem.Rigs.Values ) {
                           if( kvp.BradazaGuid != this.result.rigItem.BradazaGuid ) {
                              this.result.rigItem.AttachSupplementalRig( kvp, false );
                           }
                        }
                        meshResult.LinkWithRig( this.result.rigItem, true );

                        //clean out the secondary rigs we created
                        for( int i = this.result.compoundItem.Rigs.Values.Count - 1; i >= 0; i-- ) {
                           var rig = this.result.compoundItem.Rigs.Values[i];
                           if( rig != this.result.rigItem ) {
                              this.result.compoundItem.Rigs.Remove( rig.BradazaGuid, true );

                              if( Application.isPlaying )
                                 UnityEngine.Object.Destroy( rig.gameObject );
                              else
                                 UnityEngine.Object.DestroyImmediate( rig.gameObject );
                           }
                        }
                     }


                     meshResult.LinkWithMaterials( this.result.compoundItem );

                     //Attach the mesh as its own compound item
                     meshResult.meshItem.Init( meshResult.meshItem.BradazaGuid, meshResult.meshItem.name );
                     // Each mesh's GameObject is parented under the compound item with its local
                     // transform kept.
                     meshResult.gameObject.transform.SetParent( this.result.compoundItem.transform, false );
                  }
                  catch( System.Exception e ) {
                     // The try is per mesh, so one failing mesh is logged and the remaining meshes
                     // are still finalized.
                     Debug.LogError( "Caught exception while finalizing mesh in schematic" );
                     Debug.LogException( e );
                  }
               };

               return true;
            };

         // The order is rig and material jobs, then assembly, then postAssembly, then postLoad.
         // Returning null leaves this job pending until CompleteAfter resolves it when postLoad
         // finishes.
         assemblyJob.DependsOn( dependentJobs );
         postAssemblyJob.DependsOn( assemblyJob );
         postLoadJob.DependsOn(postAssemblyJob);
         MainQueue.Instance.Push( assemblyJob );
         MainQueue.Instance.Push( postAssemblyJob );
         MainQueue.Instance.Push( postLoadJob );
         this.CompleteAfter( postLoadJob );
         return null;
      }
   }
}
