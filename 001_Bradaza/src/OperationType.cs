/*
 * Kinds of operation request: primitive and metadata access, package install, morphable and
 * occlusion generation, network account, closet, outfit and app data calls, asset info, sync,
 * search and download, avatar data, import, projection, decimation and image processing. No member
 * has an explicit value, so each takes its position counted from zero, and Unknown is the default.
 */
namespace Bradaza
{
    public enum OperationType
    {
        Unknown,
        PrimitiveRequest,
        MetadataRequest,
        AllMetadataRequest,
        PrimitiveUpsertRequest,
        PackageInstallRequest,
        DeletePrimitiveRequest,
        GenerateMorphableRequest,
        GenerateOcclusionRequest,
        NetLoginRequest,
        NetRegisterRequest,
        NetRegisterRemoteRequest,
        NetForgotPasswordRequest,
        NetPingRequest,
        NetClosetRequest,
        NetClosetUpdatedRequest,
        NetFetchRequest,
        NetOutfitCreateRequest,
        NetOutfitUpdateRequest,
        NetOutfitDeleteRequest,
        NetOutfitAppListRequest,
        NetOutfitPersonalRequest,
        AssetInfoRequest,
        AssetSyncRequest,
        NetAppDataLoadRequest,
        NetAppDataSaveRequest,
        AssetUninstall,
        AvatarFetchRequest,
        AvatarReceipeFetchRequest,
        MRImportRequest,
        NetLoginRemoteRequest,
        AvatarGetSelected,
        AvatarSetSelected,
        ProjectionPairedMorphable,
        NetGetAppGUIDs,
        DecimationGenerateMesh,
        AvatarSchematicFetchRequest,
        ProjectionFindPairedMorphables,
        AssetsDownload,
        NetRequest,
        AssetSearchRequest,
        /// <summary>
        /// A new member added at the end leaves the earlier values unchanged, while one inserted
        /// earlier shifts every value after it.
        /// </summary>
        ImageProcessRequest
    }
}
