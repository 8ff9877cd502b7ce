/*
 * Enums that set the options of an asset search: how a term is matched, how much each result
 * holds, which column and direction to sort by, which install state to keep, and whether
 * conditions join with And or Or. Each member's OriginalName attribute from Google.Protobuf
 * records the name used in the protobuf schema, which can differ from the C# name.
 */
using Google.Protobuf.Reflection;

namespace Bradaza.Asset
{
    public enum AssetSearchType
    {
        /// <summary>
        /// Exact is zero, so it is also the C# default of this enum, as are the other zero members
        /// below.
        /// </summary>
        [OriginalName("AssetSearchType_Exact")] Exact = 0,
        [OriginalName("AssetSearchType_Contains")] Contains = 1,
        [OriginalName("AssetSearchType_StartsWith")] StartsWith = 2,
        [OriginalName("AssetSearchType_EndsWith")] EndsWith = 3,
        [OriginalName("AssetSearchType_NotContains")] NotContains = 4,
        [OriginalName("AssetSearchType_NotStartsWith")] NotStartsWith = 5,
        [OriginalName("AssetSearchType_NotEndsWith")] NotEndsWith = 6,
    }

    public enum AssetSearchResultType
    {
        [OriginalName("AssetSearchResultType_Simple")] Simple = 0,
        [OriginalName("AssetSearchResultType_Full")] Full = 1,
    }

    public enum AssetSearchSortColumn
    {
        [OriginalName("AssetSearchSortColumn_None")] None = 0,
        [OriginalName("AssetSearchSortColumn_Id")] Id = 1,
        [OriginalName("AssetSearchSortColumn_AssetName")] AssetName = 2,
        [OriginalName("AssetSearchSortColumn_Installed")] Installed = 3,
    }

    public enum AssetSearchInstalledType
    {
        [OriginalName("AssetSearchInstalledType_All")] All = 0,
        [OriginalName("AssetSearchInstalledType_Installed")] Installed = 1,
        /// <summary>
        /// The schema name keeps an underscore in Not_Installed, while the C# member is
        /// NotInstalled.
        /// </summary>
        [OriginalName("AssetSearchInstalledType_Not_Installed")] NotInstalled = 2,
    }

    public enum AssetSearchConditionLogicType
    {
        [OriginalName("AssetSearchConditionLogicType_And")] And = 0,
        [OriginalName("AssetSearchConditionLogicType_Or")] Or = 1,
    }

    public enum AssetSearchSortDirection
    {
        [OriginalName("AssetSearchSortDirection_Ascending")] Ascending = 0,
        [OriginalName("AssetSearchSortDirection_Descending")] Descending = 1,
    }

}
