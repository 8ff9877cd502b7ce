/*
 * Outcome of a texture job; Success is zero and so is the default.
 */
namespace Bradaza.Asset
{
    public enum TextureJobStatus
    {
        Success,
        Failed
    }
}
