/*
 * Declares an API job that adds no members or result.
 */
namespace Bradaza.Asset
{
    public class SyncAssetsJob : ApiJobNoResult
    {
        public SyncAssetsJob() { }
    }
}
