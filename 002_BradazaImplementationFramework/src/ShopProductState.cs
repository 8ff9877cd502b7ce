/// <summary>
/// Store state of a product, shown by StoreBadgeHandler as one badge (none for COMINGSOON).
/// </summary>
public enum ShopProductState
{
    FORSALE,
    NEW,
    OWNED,
    COMINGSOON
}
