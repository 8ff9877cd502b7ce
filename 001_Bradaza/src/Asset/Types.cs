namespace Bradaza.Asset
{
    internal delegate void OnRemoveMorphComplete(bool success);
    internal delegate void OnSetMorphComplete(bool success);

    internal static class CommonEventDelegates
    {
        public delegate void CreateItemCompleteEventHandler(ItemCreationEventArgs args);
    }

    /// <summary>
    /// unknown is first, so it is the enum's default value.
    /// </summary>
    public enum ASSET_LOCALITY
    {
        unknown,
        remote,     // Remote asset
        local       // Local asset
    }
}
