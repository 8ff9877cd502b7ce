/*
 * Output kinds for image processing, with OriginalName giving each member's protobuf schema name;
 * PrimitiveTexture is zero and so is the default.
 */
using Google.Protobuf.Reflection;

namespace Bradaza.Messages.Images
{
    public enum ImageProcessOutputType
    {
        [OriginalName("ImageProcessOutputTypePrimitiveTexture")] PrimitiveTexture = 0,
        [OriginalName("ImageProcessOutputTypeRaw")] Raw = 1,
        [OriginalName("ImageProcessOutputTypeEngine")] Engine = 2,
    }
}
