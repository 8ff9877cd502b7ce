#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Bradaza.Messages.Images {

  /// <summary>
  /// MCS PrimitiveTextureFormat proto
  /// 
  /// Render.proto provides a central components for describing render primitives
  /// Files describing render primitive can be referenced by ID and Version from
  /// other messages. Also included in this file are utility messages for
  /// Statistics, Transformations, Computed Variables and Cross reference
  /// </summary>
  public enum PrimitiveTextureFormat {
    /// <summary>
    /// Zero is default(PrimitiveTextureFormat), so a field that was never assigned reads as Unknown
    /// rather than as a real format.
    /// </summary>
    [pbr::OriginalName("PrimitiveTextureFormatUnknown")] Unknown = 0,
    [pbr::OriginalName("PrimitiveTextureFormatAlpha8")] Alpha8 = 1,
    [pbr::OriginalName("PrimitiveTextureFormatARGB4444")] Argb4444 = 2,
    [pbr::OriginalName("PrimitiveTextureFormatRGB24")] Rgb24 = 3,
    /// <summary>
    /// Only the number travels, so renumbering or reusing a value changes what stored data means: a
    /// saved 4 decodes as Rgba32 today, but would decode as whatever member later holds 4.
    /// </summary>
    [pbr::OriginalName("PrimitiveTextureFormatRGBA32")] Rgba32 = 4,
    [pbr::OriginalName("PrimitiveTextureFormatARGB32")] Argb32 = 5,
    /// <summary>
    /// No member has 6, so a received 6 stays an unnamed value and Enum.IsDefined returns false for
    /// it.
    /// </summary>
    [pbr::OriginalName("PrimitiveTextureFormatRGB565")] Rgb565 = 7,
    /// <summary>
    /// 8 is skipped as well.
    /// </summary>
    [pbr::OriginalName("PrimitiveTextureFormatR16")] R16 = 9,
    [pbr::OriginalName("PrimitiveTextureFormatDXT1")] Dxt1 = 10,
    /// <summary>
    /// 11 is also unused.
    /// </summary>
    [pbr::OriginalName("PrimitiveTextureFormatDXT5")] Dxt5 = 12,
    [pbr::OriginalName("PrimitiveTextureFormatRGBA4444")] Rgba4444 = 13,
    [pbr::OriginalName("PrimitiveTextureFormatBGRA32")] Bgra32 = 14,
    [pbr::OriginalName("PrimitiveTextureFormatRHalf")] Rhalf = 15,
    [pbr::OriginalName("PrimitiveTextureFormatRGHalf")] Rghalf = 16,
    [pbr::OriginalName("PrimitiveTextureFormatRGBAHalf")] Rgbahalf = 17,
    [pbr::OriginalName("PrimitiveTextureFormatRFloat")] Rfloat = 18,
    [pbr::OriginalName("PrimitiveTextureFormatRGFloat")] Rgfloat = 19,
    [pbr::OriginalName("PrimitiveTextureFormatRGBAFloat")] Rgbafloat = 20,
    [pbr::OriginalName("PrimitiveTextureFormatYUY2")] Yuy2 = 21,
    [pbr::OriginalName("PrimitiveTextureFormatRGB9e5Float")] Rgb9E5Float = 22,
    /// <summary>
    /// 23 has no member either, and ToString on such a value gives the bare number.
    /// </summary>
    [pbr::OriginalName("PrimitiveTextureFormatBC6H")] Bc6H = 24,
    [pbr::OriginalName("PrimitiveTextureFormatBC7")] Bc7 = 25,
    [pbr::OriginalName("PrimitiveTextureFormatBC4")] Bc4 = 26,
    [pbr::OriginalName("PrimitiveTextureFormatBC5")] Bc5 = 27,
    [pbr::OriginalName("PrimitiveTextureFormatDXT1Crunched")] Dxt1Crunched = 28,
    [pbr::OriginalName("PrimitiveTextureFormatDXT5Crunched")] Dxt5Crunched = 29,
    [pbr::OriginalName("PrimitiveTextureFormatPVRTC_RGB2")] PvrtcRgb2 = 30,
    [pbr::OriginalName("PrimitiveTextureFormatPVRTC_RGBA2")] PvrtcRgba2 = 31,
    [pbr::OriginalName("PrimitiveTextureFormatPVRTC_RGB4")] PvrtcRgb4 = 32,
    [pbr::OriginalName("PrimitiveTextureFormatPVRTC_RGBA4")] PvrtcRgba4 = 33,
    [pbr::OriginalName("PrimitiveTextureFormatETC_RGB4")] EtcRgb4 = 34,
    [pbr::OriginalName("PrimitiveTextureFormatATC_RGB4")] AtcRgb4 = 35,
    [pbr::OriginalName("PrimitiveTextureFormatATC_RGBA8")] AtcRgba8 = 36,
    /// <summary>
    /// The jump from 36 to 41 leaves 37 through 40 unnamed.
    /// </summary>
    [pbr::OriginalName("PrimitiveTextureFormatEAC_R")] EacR = 41,
    [pbr::OriginalName("PrimitiveTextureFormatEAC_R_SIGNED")] EacRSigned = 42,
    [pbr::OriginalName("PrimitiveTextureFormatEAC_RG")] EacRg = 43,
    [pbr::OriginalName("PrimitiveTextureFormatEAC_RG_SIGNED")] EacRgSigned = 44,
    [pbr::OriginalName("PrimitiveTextureFormatETC2_RGB")] Etc2Rgb = 45,
    [pbr::OriginalName("PrimitiveTextureFormatETC2_RGBA1")] Etc2Rgba1 = 46,
    [pbr::OriginalName("PrimitiveTextureFormatETC2_RGBA8")] Etc2Rgba8 = 47,
    [pbr::OriginalName("PrimitiveTextureFormatASTC_RGB_4x4")] AstcRgb4X4 = 48,
    [pbr::OriginalName("PrimitiveTextureFormatASTC_RGB_5x5")] AstcRgb5X5 = 49,
    [pbr::OriginalName("PrimitiveTextureFormatASTC_RGB_6x6")] AstcRgb6X6 = 50,
    [pbr::OriginalName("PrimitiveTextureFormatASTC_RGB_8x8")] AstcRgb8X8 = 51,
    [pbr::OriginalName("PrimitiveTextureFormatASTC_RGB_10x10")] AstcRgb10X10 = 52,
    [pbr::OriginalName("PrimitiveTextureFormatASTC_RGB_12x12")] AstcRgb12X12 = 53,
    [pbr::OriginalName("PrimitiveTextureFormatASTC_RGBA_4x4")] AstcRgba4X4 = 54,
    [pbr::OriginalName("PrimitiveTextureFormatASTC_RGBA_5x5")] AstcRgba5X5 = 55,
    [pbr::OriginalName("PrimitiveTextureFormatASTC_RGBA_6x6")] AstcRgba6X6 = 56,
    [pbr::OriginalName("PrimitiveTextureFormatASTC_RGBA_8x8")] AstcRgba8X8 = 57,
    [pbr::OriginalName("PrimitiveTextureFormatASTC_RGBA_10x10")] AstcRgba10X10 = 58,
    [pbr::OriginalName("PrimitiveTextureFormatASTC_RGBA_12x12")] AstcRgba12X12 = 59,
    [pbr::OriginalName("PrimitiveTextureFormatETC_RGB4_3DS")] EtcRgb43Ds = 60,
    [pbr::OriginalName("PrimitiveTextureFormatETC_RGBA8_3DS")] EtcRgba83Ds = 61,
    [pbr::OriginalName("PrimitiveTextureFormatRG16")] Rg16 = 62,
    [pbr::OriginalName("PrimitiveTextureFormatR8")] R8 = 63,
    [pbr::OriginalName("PrimitiveTextureFormatETC_RGB4Crunched")] EtcRgb4Crunched = 64,
    /// <summary>
    /// 65 is the highest named value, but C# accepts any cast int in this enum, so comparing
    /// against this member does not prove a value is known.
    /// </summary>
    [pbr::OriginalName("PrimitiveTextureFormatETC2_RGBA8Crunched")] Etc2Rgba8Crunched = 65,
  }

}

#endregion Designer generated code
