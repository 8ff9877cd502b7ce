using System;
using UnityEngine;

namespace Bradaza.Asset
{
	/// <summary>
	/// Bradaza avatar hair item
	/// </summary>
	public class HairItem : CompoundItem, IBradazaBaseInterface
	{

        /// <summary>
        /// PrimitiveType used by this item when being serialized to a protobuf.
        /// </summary>
        public override WelsaDex.Primitives.BradazaPrimitiveType PrimitiveType { get { return WelsaDex.Primitives.BradazaPrimitiveType.PrimSchematic; } }


        /// <summary>
        /// Additional primitive type for specifiying that this item is of type HairItem.
        /// </summary>
        public override WelsaDex.Primitives.SchematicType SchematicType { get { return WelsaDex.Primitives.SchematicType.HairItem; } }

        /// <summary>
        /// Called first on MonoBehaviours before anything else.
        /// </summary>
        protected override void Awake()
        {
            // Tell parent we're a HairItem.
            this.protoType = WelsaDex.Primitives.SchematicType.HairItem;
        }


        /// <summary>
        /// A local Post-Load/Spawn.
        /// </summary>
        /// <param name="_avit">Avatar item relevant to this object.</param>
        /// <seealso cref="TermWithAvatar(AvatarItem)">Similar superclass method</seealso>
        internal override void InitWithAvatar(AvatarItem _avit)
        {
        }


        /// <summary>
		/// A local Post Load/Spawn.
		/// </summary>
		/// <param name="_avit">AvatarItem to do cleanup with.</param>
		internal override void TermWithAvatar(AvatarItem _avit)
        {
        }

        /// <summary>
		/// Determine if this item is able to be worn in conjunction with another item
		/// </summary>
		/// <param name="_ci">Item to check for when determining compatibilities</param>
		public bool Compatible(CompoundItem _ci)
		{
			// Compatibility with another item rests only on sharing a compatible rig.
			if (this.RigCompatible(_ci)) return true;
			else return false;
		}


		/// <summary>
		/// Does this item have any dependencies on given Guid?
		/// </summary>
		/// <param name="_guid">Guid of item to check for when determining compatibilities</param>
		public bool Compatible(string _guid)
		{
            // True if the guid names any rig or mesh this hair uses; rigs are checked first, then
            // meshes, and an unmatched or null guid gives false.
            foreach (var rg in this.Rigs.Keys)
            {
                if (rg == _guid)
                    return true;
            }
            foreach (var ms in this.Meshes.Keys)
            {
				if (ms == _guid)
				    return true;
			}
			return false;
		}

	}
}
