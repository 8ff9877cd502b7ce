#pragma warning restore CS0618 // Type or member is obsolete
using System;
using Bradaza.Messages;
using Bradaza.Messages.Images;
using Bradaza.Utils;
using Bradaza.Utils.ExtensionMethods;
using Bradaza.Serialization;
using WelsaDex.Primitives;
using UnityEngine;
using UnityEngine.Networking;

namespace Bradaza.Asset
{
    /// <summary>
    /// Load a ClothItem into a GameObject
    /// </summary>
    public class ClothLoadJob : ApiJobWithResult< ClothLoadJob.ClothLoadResult, Loader.LoadError >
    {
        /// <summary>
        /// Options specific to a ClothLoadJob
        /// </summary>
        public class ClothLoadOptions
        {
            /// <summary>
            /// Guid of the ClothItem to be loaded
            /// </summary>
            public string guid;
            /// <summary>
            /// If specified this gameObject will be used as the root of the ItemGameObject
            /// </summary>
            public GameObject gameObject;
            /// <summary>
            /// If specified this RigItem will be used and no additional loading of a rig will be required
            /// </summary>
            public RigItem rigItem;
            /// <summary>
            /// If specified this Avatar will be updated to use this action
            /// </summary>
            public AvatarItem avatarItem;

            /// <summary>
            /// If true the gameObject for this item is not rendered upon load, this must be done manually
            /// </summary>
            public bool hidden = true;

            /// <summary>
            /// Used internally for job-to-job communication
            /// </summary>
            internal PrimitiveSchematicContainer container = null;
        }

        /// <summary>
        /// Results of a completed ClothLoadJob
        /// </summary>
        public class ClothLoadResult
        {
            /// <summary>
            /// GameObject that contains all materials and meshes for the ClothItem
            /// </summary>
            public GameObject gameObject;
            /// <summary>
            /// RigItem for the ClothItem
            /// </summary>
            public RigItem rigItem;
            /// <summary>
            /// ClothItem loaded by this load job
            /// </summary>
            public ClothItem clothItem;
        }

        private readonly ClothLoadOptions param;
        private Loader.LoadError loadError;
        private ClothLoadResult result;

        /// <summary>
        /// Load a cloth item from its schematic.
        /// </summary>
        /// <param name="param">Load options.</param>
        internal ClothLoadJob( ClothLoadOptions param )
        {
            this.param = param;

            name = "Cloth.Load:" + param.guid;

            mainThread = true;

            result = new ClothLoadResult();
            result.gameObject = param.gameObject;
            result.rigItem = param.rigItem;

            // Sub-schematics are not loaded for a cloth item.
            SchematicLoadJob.SchematicLoadOptions sparam = new SchematicLoadJob.SchematicLoadOptions { guid = param.guid, container = param.container, hidden = param.hidden, shouldLoadSubSchematics = false };
            function = Execute;

            // When no rig is given, the avatar's own rig is used, so the cloth binds to the body
            // it goes on.
            if ( result.rigItem == null && param.avatarItem != null )
            {
                //Control flow of parameters with AvatarItem attempt to find the rigitem remotely
                result.rigItem = param.avatarItem.BodyManager.GetRigItem();
            }

            if ( param.avatarItem != null )
            {
                sparam.avatarItem = param.avatarItem;
            }

            sparam.rigItem = result.rigItem;

            // The schematic loads first. Execute runs after it and reads schematicResult, which is
            // set only on success.
            var schematicJob = Loader.LoadSchematic( sparam, id );
            schematicJob.OnJobSuccess += ( a ) =>
            {
                //Take schematic result and deal with it as needed
                schematicResult = schematicJob.GetResult();
            };

            DependsOn(schematicJob);
        }

        ///<inheritdoc/>
        public override Loader.LoadError GetError()
        {
            return loadError;
        }

        ///<inheritdoc/>
        public override ClothLoadResult GetResult()
        {
            return result;
        }

        protected SchematicLoadJob.SchematicLoadResult schematicResult;

        /// <summary>
        /// With an avatar, the cloth object is parented to it without keeping its world position,
        /// and this job finishes when the compound add finishes; without an avatar it completes at
        /// once.
        /// </summary>
        private bool? Execute( Job job )
        {
            result.gameObject = schematicResult.gameObject;
            result.clothItem = schematicResult.clothItem;

            if( param.avatarItem != null )
            {
                //Setup parent based on avatarItem
                schematicResult.gameObject.transform.SetParent( param.avatarItem.transform, false );
                Job addJob = param.avatarItem.CompoundManager.AddCompoundItem( schematicResult.compoundItem, job.id );

                CompleteAfter(addJob);
            }
            else
            {
                return true;
            }

            return default( bool? );
        }
    }
}
