using System.Collections.Generic;
using Bradaza.Utils;
using UnityEngine;
using WelsaDex.Primitives;

namespace Bradaza.Asset
{
    /// <summary>
    /// What the catalog knows of one asset: its guid, name, locality, type, tags, compatibility and
    /// thumbnail bytes. The lists are never null, so callers can add to them straight after new.
    /// The thumbnails are decoded from thumbnail_bytes on first use, which must be on the main
    /// thread; both are null when there are no bytes or they do not decode.
    /// </summary>
    public class AssetInfo
    {
        public string asset_guid;
        public string asset_name;
        public ASSET_LOCALITY asset_status;
        public SchematicType schematic_type;
        public List<string> tags = new List<string>();
        public List<string> regions = new List<string>();
        public List<string> compatibleRigs = new List<string>();
        public List<string> compatibleMeshes = new List<string>();
        public byte[] thumbnail_bytes;

        protected Texture2D _thumbnail = null;
        protected Texture2D _thumbnail64 = null;

        /// <summary>
        /// The thumbnail at the platform's preferred thumbnail size at most.
        /// </summary>
        public Texture2D thumbnail
        {
            get
            {
                if (_thumbnail == null && thumbnail_bytes != null && thumbnail_bytes.Length > 0)
                {
                    _thumbnail = TextureUtilities.LoadEfficientImage(thumbnail_bytes, FeatureDetection.GetPreferredTextureThumbnailMaxSize(), false, false, false, false, null, true);
                }
                return _thumbnail;
            }
        }

        /// <summary>
        /// The thumbnail scaled so its larger side is at most 64 pixels.
        /// </summary>
        public Texture2D thumbnail64
        {
            get
            {
                if (_thumbnail64 == null && thumbnail_bytes != null && thumbnail_bytes.Length > 0)
                {
                    _thumbnail64 = TextureUtilities.LoadEfficientImage(thumbnail_bytes, 64, false, false, false, false, null, true);
                }
                return _thumbnail64;
            }
        }

        /// <summary>
        /// Loads the asset onto the avatar with the loader for its schematic type and returns the
        /// queued load job. A type that cannot be put on an avatar this way gives a failed job.
        /// </summary>
        internal ApiJob Load(AvatarItem avatarItem)
        {
            switch (schematic_type)
            {
                case SchematicType.ClothItem:
                    return Loader.LoadCloth(new ClothLoadJob.ClothLoadOptions { guid = asset_guid, avatarItem = avatarItem });
                case SchematicType.HairItem:
                    return Loader.LoadHair(new HairLoadJob.HairLoadOptions { guid = asset_guid, avatarItem = avatarItem });
                case SchematicType.PartItem:
                    return Loader.LoadPart(new PartLoadJob.PartLoadOptions { guid = asset_guid, avatarItem = avatarItem });
                case SchematicType.CollectionItem:
                    return Loader.LoadCollection(new CollectionLoadJob.CollectionLoadOptions { guid = asset_guid, avatarItem = avatarItem });
                case SchematicType.MorphableItem:
                    return avatarItem.MorphableManager.SetMorph(asset_guid, 1.0f);
                case SchematicType.DecalItem:
                    // Decals go on the figure's first mesh item, as the avatar loader puts them.
                    var figure = avatarItem.BodyManager.BaseFigure;
                    var face = figure != null ? figure.Meshes.GetItemAtIndex<MeshItem>(0) : null;
                    return Loader.LoadDecal(new DecalLoadJob.DecalLoadOptions { guid = asset_guid, meshItem = face });
                default:
                    Debug.LogError("Can't load an asset of type " + schematic_type + " onto an avatar: " + asset_guid);
                    var failedJob = new ApiJobNoResult();
                    failedJob.name = "AssetInfo.Load: " + asset_guid;
                    failedJob.CompleteWithFailure();
                    return failedJob;
            }
        }
    }

    /// <summary>
    /// An avatar in the catalog, described by its avatar schematic. isApp marks the app's own
    /// avatars, as opposed to the user's.
    /// </summary>
    public class AvatarAssetInfo : AssetInfo
    {
        public bool isApp;

        public AvatarAssetInfo(PrimitiveAvatarSchematic schematic)
        {
            schematic_type = SchematicType.AvatarItem;
            asset_status = ASSET_LOCALITY.local;
            UpdateFromSchematic(schematic);
        }

        /// <summary>
        /// Takes guid, name, app flag and thumbnail from the schematic; a new thumbnail is decoded
        /// again on next use.
        /// </summary>
        public void UpdateFromSchematic(PrimitiveAvatarSchematic schematic)
        {
            asset_guid = schematic.Id;
            asset_name = schematic.Name;
            isApp = schematic.IsApp;
            thumbnail_bytes = schematic.ItemThumbnail != null ? schematic.ItemThumbnail.RawData.ToByteArray() : null;
            _thumbnail = null;
            _thumbnail64 = null;
        }
    }
}
