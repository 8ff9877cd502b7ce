/*
 * A serializable part asset that reports itself as a part primitive and part schematic, holds
 * child parts, and checks compatibility against another compound item or a GUID.
 */
using System.Collections.Generic;
using WelsaDex.Primitives;
using UnityEngine;

namespace Bradaza.Asset
{
	[System.Serializable]
	public class PartItem : CompoundItem, IBradazaItemCompatabilityInterface
	{
		[SerializeField] public SchematicSubType Type;
		public List<PartItem> Children = new List<PartItem>();

		public override BradazaPrimitiveType PrimitiveType {
			get {
				return BradazaPrimitiveType.PrimPart;
			}
		}

		public override SchematicType SchematicType
		{
			get
			{
				return SchematicType.PartItem;
			}
		}

		/// <summary>
		/// Hides the base Reset with new: when no name is set it takes the GameObject's name, then
		/// runs Init.
		/// </summary>
		new public void Reset()
		{
			if( string.IsNullOrEmpty( BradazaName ) )
			{
				BradazaName = gameObject.name;
			}

			this.Init();
		}

		protected override void Awake()
		{
			protoType = SchematicType.PartItem;
		}

		public bool Compatible( CompoundItem _ci )
		{
			// The check is on the exact runtime type, so a PartItem is never compatible while a
			// subclass of PartItem still reaches the rig check.
			if ( _ci.GetType() != typeof(PartItem) )
			{
				if ( RigCompatible( _ci ) )
					return true;
			}
			return false;
		}

		/// <summary>
		/// True when the GUID is a key in either the Rigs or the Meshes table.
		/// </summary>
		public bool Compatible( string _guid )
		{
			foreach( string _rigGUID in Rigs.Keys ) {
				if (_rigGUID == _guid) return true;
			}
			foreach( string _meshGUID in Meshes.Keys ) {
				if (_meshGUID == _guid) return true;
			}
			return false;
		}

	}
}
