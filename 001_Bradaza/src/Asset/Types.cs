namespace Bradaza.Asset
{
    internal delegate void OnRemoveMorphComplete(bool success);
    internal delegate void OnSetMorphComplete(bool success);

    internal static class CommonEventDelegates
    {
        public delegate void CreateItemCompleteEventHandler(ItemCreationEventArgs args);
    }

    /// <summary>
    /// unknown is first, so it is the enum's default value. The closet and download names are the
    /// same values as local and remote, so CatalogEntry.IsInstalled reads them right.
    /// </summary>
    public enum ASSET_LOCALITY
    {
        unknown,
        remote,     // Remote asset
        local,      // Local asset
        DOWNLOADED = local,
        NEED_DOWNLOAD = remote,
        CLOSET_INSTALLED = local,
        CLOSET_UNINSTALLED = remote
    }
}
