/*
 * Priority of a texture request; Normal is zero and so is the default.
 */
namespace Bradaza.Asset
{
    public enum TextureRequestPriority
    {
        Normal,
        Minimal,
        Blocking
    }
}
