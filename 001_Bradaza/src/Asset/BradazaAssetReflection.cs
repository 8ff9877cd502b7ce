#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Bradaza.Asset {

  /// <summary>Holder for reflection information generated from BradazaAsset.proto</summary>
  public static partial class BradazaAssetReflection {

    #region Descriptor
    /// <summary>File descriptor for BradazaAsset.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // This is never null once the type has initialized, because the static constructor assigns
      // it before any member can be reached.
      get { return descriptor; }
    }
    /// <summary>
    /// Only the static constructor writes this field, and readers go through Descriptor.
    /// </summary>
    static pbr::FileDescriptor descriptor;

    /// <summary>
    /// If the embedded data fails to decode or the descriptor fails to build, the exception shows
    /// up as a TypeInitializationException on this and every later use of the class.
    /// </summary>
    static BradazaAssetReflection() {
      // The Base64 text is split into fragments that string.Concat joins at run time. The
      // fragments must stay exactly as written, because any change alters the serialized
      // descriptor that is parsed below.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChBBc3RyYUFzc2V0LnByb3RvEgtBc3RyYS5Bc3NldBoTTTNEUHJpbWl0aXZl",
            "cy5wcm90byKaBAoSQXNzZXRTZWFyY2hSZXF1ZXN0EhIKCkFzc2V0R1VJRHMY",
            "ASADKAkSNgoKQXNzZXRUeXBlcxgCIAMoDjIiLk1jc1NkazIwLlByaW1pdGl2",
            "ZXMuU2NoZW1hdGljVHlwZRI8Cg1JbnN0YWxsZWRUeXBlGAMgASgOMiUuQXN0",
            "cmEuQXNzZXQuQXNzZXRTZWFyY2hJbnN0YWxsZWRUeXBlEkIKDkNvbmRpdGlv",
            "bkxvZ2ljGAQgASgOMiouQXN0cmEuQXNzZXQuQXNzZXRTZWFyY2hDb25kaXRp",
            "b25Mb2dpY1R5cGUSDAoEVGFncxgFIAMoCRIwCgpTZWFyY2hUeXBlGAYgASgO",
            "MhwuQXN0cmEuQXNzZXQuQXNzZXRTZWFyY2hUeXBlEhUKDUNhc2VTZW5zaXRp",
            "dmUYByABKAgSEQoJTWVzaEdVSURTGAggAygJEhAKCFJpZ0dVSURzGAkgAygJ",
            "EgwKBE5hbWUYCiABKAkSNgoKU29ydENvbHVtbhgLIAEoDjIiLkFzdHJhLkFz",
            "c2V0LkFzc2V0U2VhcmNoU29ydENvbHVtbhI8Cg1Tb3J0RGlyZWN0aW9uGAwg",
            "ASgOMiUuQXN0cmEuQXNzZXQuQXNzZXRTZWFyY2hTb3J0RGlyZWN0aW9uEjYK",
            "ClJlc3VsdFR5cGUYDSABKA4yIi5Bc3RyYS5Bc3NldC5Bc3NldFNlYXJjaFJl",
            "c3VsdFR5cGUiQgoRQXNzZXRTZWFyY2hTaW1wbGUSDAoER1VJRBgBIAEoCRIM",
            "CgROYW1lGAIgASgJEhEKCUluc3RhbGxlZBgDIAEoCCJJChdBc3NldFNlYXJj",
            "aFNpbXBsZVJlc3VsdBIuCgZBc3NldHMYASADKAsyHi5Bc3RyYS5Bc3NldC5B",
            "c3NldFNlYXJjaFNpbXBsZSKFAgoPQXNzZXRTZWFyY2hGdWxsEgwKBEdVSUQY",
            "ASABKAkSDAoETmFtZRgCIAEoCRIRCglJbnN0YWxsZWQYAyABKAgSNQoJQXNz",
            "ZXRUeXBlGAQgASgOMiIuTWNzU2RrMjAuUHJpbWl0aXZlcy5TY2hlbWF0aWNU",
            "eXBlEjoKCVRodW1ibmFpbBgFIAEoCzInLk1jc1NkazIwLlByaW1pdGl2ZXMu",
            "UHJpbWl0aXZlVGh1bWJuYWlsEkIKDUNvbXBhdGliaWxpdHkYBiABKAsyKy5N",
            "Y3NTZGsyMC5QcmltaXRpdmVzLlByaW1pdGl2ZUNvbXBhdGliaWxpdHkSDAoE",
            "VGFncxgHIAMoCSJFChVBc3NldFNlYXJjaEZ1bGxSZXN1bHQSLAoGQXNzZXRz",
            "GAEgAygLMhwuQXN0cmEuQXNzZXQuQXNzZXRTZWFyY2hGdWxsKu0BCg9Bc3Nl",
            "dFNlYXJjaFR5cGUSGQoVQXNzZXRTZWFyY2hUeXBlX0V4YWN0EAASHAoYQXNz",
            "ZXRTZWFyY2hUeXBlX0NvbnRhaW5zEAESHgoaQXNzZXRTZWFyY2hUeXBlX1N0",
            "YXJ0c1dpdGgQAhIcChhBc3NldFNlYXJjaFR5cGVfRW5kc1dpdGgQAxIfChtB",
            "c3NldFNlYXJjaFR5cGVfTm90Q29udGFpbnMQBBIhCh1Bc3NldFNlYXJjaFR5",
            "cGVfTm90U3RhcnRzV2l0aBAFEh8KG0Fzc2V0U2VhcmNoVHlwZV9Ob3RFbmRz",
            "V2l0aBAGKmwKHUFzc2V0U2VhcmNoQ29uZGl0aW9uTG9naWNUeXBlEiUKIUFz",
            "c2V0U2VhcmNoQ29uZGl0aW9uTG9naWNUeXBlX0FuZBAAEiQKIEFzc2V0U2Vh",
            "cmNoQ29uZGl0aW9uTG9naWNUeXBlX09yEAEqkAEKGEFzc2V0U2VhcmNoSW5z",
            "dGFsbGVkVHlwZRIgChxBc3NldFNlYXJjaEluc3RhbGxlZFR5cGVfQWxsEAAS",
            "JgoiQXNzZXRTZWFyY2hJbnN0YWxsZWRUeXBlX0luc3RhbGxlZBABEioKJkFz",
            "c2V0U2VhcmNoSW5zdGFsbGVkVHlwZV9Ob3RfSW5zdGFsbGVkEAIqnwEKFUFz",
            "c2V0U2VhcmNoU29ydENvbHVtbhIeChpBc3NldFNlYXJjaFNvcnRDb2x1bW5f",
            "Tm9uZRAAEhwKGEFzc2V0U2VhcmNoU29ydENvbHVtbl9JZBABEiMKH0Fzc2V0",
            "U2VhcmNoU29ydENvbHVtbl9Bc3NldE5hbWUQAhIjCh9Bc3NldFNlYXJjaFNv",
            "cnRDb2x1bW5fSW5zdGFsbGVkEAMqawoYQXNzZXRTZWFyY2hTb3J0RGlyZWN0",
            "aW9uEiYKIkFzc2V0U2VhcmNoU29ydERpcmVjdGlvbl9Bc2NlbmRpbmcQABIn",
            "CiNBc3NldFNlYXJjaFNvcnREaXJlY3Rpb25fRGVzY2VuZGluZxABKlkKFUFz",
            "c2V0U2VhcmNoUmVzdWx0VHlwZRIgChxBc3NldFNlYXJjaFJlc3VsdFR5cGVf",
            "U2ltcGxlEAASHgoaQXNzZXRTZWFyY2hSZXN1bHRUeXBlX0Z1bGwQAWIGcHJv",
            "dG8z"));
      // FromGeneratedCode pairs the CLR types with the descriptor's declarations by position. The
      // six enums and five messages must therefore stay in their declared order, and each name
      // array must list property names in field order, such as the 13 names for AssetSearchRequest
      // and the 7 names for AssetSearchFull. The null arguments mean there are no extensions, and
      // no oneofs, nested enums or nested messages in any of the messages. Each message also
      // supplies its static Parser for reflective parsing.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::WelsaDex.Primitives.TALSALIOPrimitivesReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::Bradaza.Asset.AssetSearchType), typeof(global::Bradaza.Asset.AssetSearchConditionLogicType), typeof(global::Bradaza.Asset.AssetSearchInstalledType), typeof(global::Bradaza.Asset.AssetSearchSortColumn), typeof(global::Bradaza.Asset.AssetSearchSortDirection), typeof(global::Bradaza.Asset.AssetSearchResultType), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Asset.AssetSearchRequest), global::Bradaza.Asset.AssetSearchRequest.Parser, new[]{ "AssetGUIDs", "AssetTypes", "InstalledType", "ConditionLogic", "Tags", "SearchType", "CaseSensitive", "MeshGUIDS", "RigGUIDs", "Name", "SortColumn", "SortDirection", "ResultType" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Asset.AssetSearchSimple), global::Bradaza.Asset.AssetSearchSimple.Parser, new[]{ "GUID", "Name", "Installed" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Asset.AssetSearchSimpleResult), global::Bradaza.Asset.AssetSearchSimpleResult.Parser, new[]{ "Assets" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Asset.AssetSearchFull), global::Bradaza.Asset.AssetSearchFull.Parser, new[]{ "GUID", "Name", "Installed", "AssetType", "Thumbnail", "Compatibility", "Tags" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Bradaza.Asset.AssetSearchFullResult), global::Bradaza.Asset.AssetSearchFullResult.Parser, new[]{ "Assets" }, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
