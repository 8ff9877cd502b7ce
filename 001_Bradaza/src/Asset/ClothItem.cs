/*
 * Declares the compatibility interface for avatar items and a ClothItem compound item. The
 * ClothItem reports the cloth schematic type, maps its meshes onto the avatar's base figure when
 * it is attached to an avatar, and checks compatibility by rig or by guid.
 */
#pragma warning restore CS0618 // Type or member is obsolete
using System;
using Bradaza.Utils;
using Bradaza.Utils.ExtensionMethods;
using Bradaza.Serialization;
using WelsaDex.Primitives;
using UnityEngine;

namespace Bradaza.Asset
{
    /// <summary>
    /// Interface that all avatar items must implement in order to determine compatibility
    /// </summary>
    public interface IBradazaItemCompatabilityInterface
    {
        /// <summary>
        /// Implementations decide whether this item can be used with the given compound item.
        /// </summary>
        bool Compatible( CompoundItem _ci );
        bool Compatible( string _guid );
    }

    public class ClothItem : CompoundItem, IBradazaItemCompatabilityInterface
    {
        public override WelsaDex.Primitives.BradazaPrimitiveType PrimitiveType
        {
            get
            {
                return WelsaDex.Primitives.BradazaPrimitiveType.PrimSchematic;
            }
        }

        public override WelsaDex.Primitives.SchematicType SchematicType
        {
            get
            {
                return WelsaDex.Primitives.SchematicType.ClothItem;
            }
        }

        private bool mapped;

        ///<inheritdoc/>
        protected override void Awake()
        {
            // The prototype type is assigned before base.Awake runs.
            protoType = WelsaDex.Primitives.SchematicType.ClothItem;

            base.Awake();
        }

        private void Start()
        {
            mappable = true;
            mapped = false;
        }

        ///<inheritdoc/>
        internal override void InitWithAvatar( AvatarItem _avit )
        {
            base.InitWithAvatar( _avit );
            // Mapping needs the avatar's base figure, so when none is loaded yet the meshes stay
            // unmapped.
            if ( _avit.BodyManager.BaseFigure != null && !mapped )
            {
                MapMeshItemsToFigure( _avit.BodyManager.BaseFigure );
            }
        }

        ///<inheritdoc/>
        internal override void TermWithAvatar( AvatarItem _avit )
        {
            base.TermWithAvatar( _avit );
        }


        public bool Compatible( CompoundItem _ci )
        {
            // Compatibility with a compound item depends entirely on the rig check.
            if ( RigCompatible( _ci ) ) return true;

            return false;
        }

        /// <summary>
        /// Returns true when the guid exactly matches a rig key or a mesh key; rigs are checked
        /// first, and an unmatched guid gives false.
        /// </summary>
        public bool Compatible( string _guid )
        {
            foreach ( var rigguid in Rigs.Keys )
            {
                if ( rigguid == _guid ) return true;
            }

            foreach ( var meshguid in Meshes.Keys )
            {
                if ( meshguid == _guid ) return true;
            }

            return false;
        }
    }
}
