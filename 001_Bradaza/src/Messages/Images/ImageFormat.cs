using Google.Protobuf.Reflection;

namespace Bradaza.Messages.Images
{
    public enum ImageFormat
    {
        /// <summary>
        /// Unknown is 0, the value an unset field reads as.
        /// </summary>
        [OriginalName("ImageFormatUnknown")] Unknown = 0,
        /// <summary>Uncompressed RGBA, 32bpp</summary>
        [OriginalName("ImageFormatRGBA32")] Rgba32 = 1,
        /// <summary>Uncompressed RGB, 24bpp</summary>
        [OriginalName("ImageFormatRGB24")] Rgb24 = 2,
        /// <summary>BC1 compressed RGB.</summary>
        [OriginalName("ImageFormatBC1")] Bc1 = 100,
        /// <summary>BC3 compressed RGBA.</summary>
        [OriginalName("ImageFormatBC3")] Bc3 = 101,
        /// <summary>BC4 compressed linear R/A (single channel).</summary>
        [OriginalName("ImageFormatBC4")] Bc4 = 102,
        /// <summary>BC5 compressed linear RGB (2-channel, XY).</summary>
        [OriginalName("ImageFormatBC5")] Bc5 = 103,
    }
}
