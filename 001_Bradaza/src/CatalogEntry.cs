using System;
using Bradaza.Asset;
using WelsaDex.Primitives;
using UnityEngine;
using Guid = System.String;

namespace Bradaza
{
	/// <summary>
	/// Entries from SearchForAssets have only assetInfo set; avatarContainer is filled only for
	/// avatar entries.
	/// </summary>
	public class CatalogEntry
	{
		/// <summary>
		/// An Asset that is in the Catalog. This Class adds extra information about the Asset
		/// that is stored in the catalog and loaded when the Asset isn't local. 
		/// </summary>
		internal AssetInfo assetInfo;

		/// <summary>
		/// Data related to an Avatar. Only present in <c>AvatarItem</c>s
		/// </summary>
		internal PrimitiveAvatarSchematicContainer avatarContainer;

		/// <summary>
		/// The Bradaza GUID for this Asset
		/// </summary>
		public Guid Guid => assetInfo.asset_guid;

		/// <summary>
		/// The friendly name of this Asset.
		/// </summary>
		public string Name => assetInfo.asset_name;
		
		/// <summary>
		/// A small thumbnail image for this Asset.
		/// </summary>
		public Texture2D Thumbnail => assetInfo.thumbnail;
		/// <summary>
		/// A large thumbnail image for this Asset.
		/// </summary>
		public Texture2D Thumbnail64 => assetInfo.thumbnail64;

		/// <summary>
		/// Indicates that this is an Avatar App.
		/// </summary>
		public bool IsAppAvatar => (assetInfo is AvatarAssetInfo) && ((AvatarAssetInfo)assetInfo).isApp;

		/// <summary>
		/// Indicates if the Asset is present on the local machine.
		/// If it's not present:
		/// -- we'll need to download it.
		/// -- its thumbnail/name etc are stored in a local file that we've downloaded.
		/// </summary>
		public bool IsInstalled => assetInfo.asset_status == ASSET_LOCALITY.local;

		/// <summary>
		/// The type of Item.
		/// </summary>
		public SchematicType SchematicType => assetInfo.schematic_type;

		/// <summary>
		/// A list of Regions that this Asset is compatible with.
		/// </summary>
		public System.Collections.Generic.List<string> Regions => assetInfo.regions;

		/// <summary>
		/// List of tags associated with the Asset.
		/// </summary>
		public System.Collections.Generic.List<string> Tags => assetInfo.tags;
	}
}
