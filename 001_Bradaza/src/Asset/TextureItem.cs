/*
 * Describes a texture item by location and channel and can hold an already loaded Texture2D, whose
 * data, size, mip state and format are exposed through read-only properties. When no texture is
 * held, each property returns a placeholder: an empty array, -1 for width and height, false for
 * mip maps, and format 0.
 */
using UnityEngine;

namespace Bradaza.Asset
{
    public class TextureItem : Bradaza.Asset.ItemBase
    {
        public string Location;
        public string Channel;

        // If we were already given a texture in memory we'll stash a reference to it here.
        public Texture2D ItemTexture;

        public byte[] RawData
        {
            get
            {
                if (ItemTexture != null)
                     return ItemTexture.GetRawTextureData();
                else
                  return new byte[0];
            }
        }

        public int Width
        {
            get
            {
                if (ItemTexture != null)
                    return ItemTexture.width;
                else
                    return -1;
            }
        }

        public int Height
        {
            get
            {
                if (ItemTexture != null)
                    return ItemTexture.height;
                else
                    return -1;
            }
        }

        public bool MipMap
        {
            get
            {
                // A texture counts as mip-mapped only when it has more than one mip level.
                if (ItemTexture != null)
                    return ItemTexture.mipmapCount > 1;
                else
                    return false;
            }
        }

        public TextureFormat Format
        {
            get
            {
                if (ItemTexture != null)
                    return ItemTexture.format;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Stores location and channel first, then passes guid and name on to the base item's Init.
        /// </summary>
        internal void Init(string guid, string _name,
                           string _location, string _channel)
        {
            Location = _location;
            Channel = _channel;

            base.Init(guid, _name);
        }
    }
}
