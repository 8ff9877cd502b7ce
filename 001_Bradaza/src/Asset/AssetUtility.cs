/*
 * Builds asset searches, closet cache refreshes, asset syncs and asset downloads as Job objects
 * pushed onto MainQueue, and each job hands its work to the native layer through
 * InterOpQueueManager or Wrapper calls. A search first finds or creates a shared refresh job that
 * reloads the closet id lists, then runs an avatar fetch and/or an asset search whose callbacks
 * fill one SearchAssetResult. A counter of outstanding callbacks decides when that search
 * completes. Duplicate searches are collapsed through a hash-keyed table of pending jobs, guarded
 * by a static lock object. Sync and download jobs finish when their native callback reports
 * completion, and native progress figures are copied into the job's step counters.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Google.Protobuf;
using System.Runtime.InteropServices;
using System.Linq;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

using WelsaDex;
using Bradaza.Asset;
using Bradaza.Utils;
using static Bradaza.Core.LLAPI;
using WelsaDex.Primitives;
using Bradaza.Core;
using _EventArgs = Bradaza.Core.InterOpEventArgs;

namespace Bradaza.Asset
{
    /// <summary>
    /// Shared static state, the nested job and request types, and the static entry points for
    /// searching, refreshing, syncing and downloading assets.
    /// </summary>
    class AssetUtility
    {
        #region Search Assets
        /// <summary>
        /// Lock object for _pendingJobs and the refresh decision; it only serves as a monitor
        /// target for lock statements.
        /// </summary>
        private static UnityEngine.Object _lock = new UnityEngine.Object();
        /// <summary>
        /// Epoch time of the last finished closet refresh; 0 means no refresh has completed yet,
        /// which forces the next search to refresh first.
        /// </summary>
        protected static int _lastRefresh = 0;
        /// <summary>
        /// Set from the closet result's returnedGuids when a refresh finishes; cleared at the start
        /// of each refresh, so it is empty while one is running.
        /// </summary>
        protected static List<string> _availableAssetIds = new List<string>(); // all installed
        /// <summary>
        /// Set from the closet result's needUpdateGuids when a refresh finishes.
        /// </summary>
        protected static List<string> _needsUpdateAssetIds = new List<string>(); // installed but need updated
        /// <summary>
        /// Set from the closet result's newGuids when a refresh finishes.
        /// </summary>
        protected static List<string> _newAssetIds = new List<string>(); // new ones

        /// <summary>
        /// The refresh currently in flight, shared by every search that needs a refresh while it
        /// runs; cleared when that job succeeds or when ForgetActiveRefresh is called.
        /// </summary>
        protected static AssetUtility.RefreshJob _activeRefreshJob = null;
        /// <summary>
        /// Drops the shared refresh so the next SetupRefreshJob call creates a new one instead of
        /// reusing this job.
        /// </summary>
        internal static void ForgetActiveRefresh() { _activeRefreshJob = null; }
        /// <summary>
        /// In-flight searches keyed by request hash; an entry is added when a search is queued and
        /// removed when its job reports done.
        /// </summary>
        protected static Dictionary<string, SearchAssetJob> _pendingJobs = new Dictionary<string, SearchAssetJob>();
        /// <summary>
        /// Search parameters; every public field goes into GetHash, so two requests with equal
        /// field values map to the same pending job.
        /// </summary>
        internal class SearchAssetRequest
        {
            public bool justBasic = false;
            public bool fetchPrimitives = false;
            public bool refresh = false;
            public List<SchematicType> types = new List<SchematicType>();
            public List<string> rigGuids = new List<string>();
            public List<string> meshGuids = new List<string>();
            public List<string> assetGuids = new List<string>();
            public List<string> tags = new List<string>();
            public AssetSearchInstalledType installedType = AssetSearchInstalledType.All;
            public AssetSearchConditionLogicType conditionLogic = AssetSearchConditionLogicType.And;
            public AssetSearchType searchType = AssetSearchType.Exact;
            public bool caseSensitive = false;
            public string name = string.Empty;
            public AssetSearchSortColumn sortColumn = AssetSearchSortColumn.None;
            public AssetSearchSortDirection sortDirection = AssetSearchSortDirection.Ascending;

            /// <summary>
            /// Serializes the public fields to JSON with JsonUtility and passes that string to
            /// BradazaUtils.MD5, giving a key for _pendingJobs. Changing any field, list contents
            /// or list order gives a different key.
            /// </summary>
            public string GetHash()
            {
                string requestStr = JsonUtility.ToJson(this);
                string mdStr = BradazaUtils.MD5(requestStr);
                return mdStr;
            }
        };
        /// <summary>
        /// Accumulates the output of one search. guids, names and installed are parallel lists
        /// filled by the asset search. assetInfos and avatarContainers are filled by the avatar
        /// fetch, and the full asset search also adds to assetInfos.
        /// </summary>
        internal class SearchAssetResult
        {
            public List<string> guids = new List<string>();
            public List<string> names = new List<string>();
            public List<bool> installed = new List<bool>();
            public List<AssetInfo> assetInfos = new List<AssetInfo>();

            /// <summary>
            /// Primitives keyed by id; replaced by the record fetch's dictionary only when
            /// fetchPrimitives is set on a full search.
            /// </summary>
            public Dictionary<string, Primitive> primitives = new Dictionary<string, Primitive>();

            /// <summary>
            /// Raw avatar packets kept in the same order as the avatar entries appended to
            /// assetInfos.
            /// </summary>
            public List<PrimitiveAvatarSchematicContainer> avatarContainers = new List<PrimitiveAvatarSchematicContainer>();

            /// <summary>
            /// Collects the distinct non-empty region strings across all assetInfos; for regions
            /// ["head", "", "head"] and ["feet"] the result holds "head" and "feet" once each.
            /// </summary>
            public List<string> GetUniqueCategories()
            {
                HashSet<string> uniqueCategories = new HashSet<string>();
                foreach (AssetInfo ai in assetInfos)
                {
                    // Entries without a regions list are skipped rather than causing a null
                    // dereference.
                    if (ai.regions == null)
                        continue;

                    foreach (string r in ai.regions)
                    {
                        if (string.IsNullOrEmpty(r))
                            continue;

                        uniqueCategories.Add(r);
                    }
                }

                // Order follows HashSet enumeration, so callers should not depend on the order of
                // the categories.
                List<string> list = uniqueCategories.ToList();

                return list;
            }
        };

        // =================================
        // Jobs
        internal class RefreshJob : Job
        {
        };

        /// <summary>
        /// Job returned to search callers; its result object is filled by the interop callbacks
        /// before the job completes.
        /// </summary>
        internal class SearchAssetJob : Job
        {
            public SearchAssetResult result = new SearchAssetResult();
        };
        // =================================

        // Before you search you will want to call this
        protected static AssetUtility.RefreshJob RefreshCache(bool syncInstalled = false, int parentJobId = -1)
        {
            // Clears the three id lists, then queues a job that fetches the closet through
            // Shop.GetCloset. When the closet job finishes, the lists are replaced and the refresh
            // job completes. The syncInstalled parameter is not read here.
            Debug.Log("AssetUtility.RefreshCache");
            
            _availableAssetIds.Clear();
            _needsUpdateAssetIds.Clear();
            _newAssetIds.Clear();

            AssetUtility.RefreshJob job = new AssetUtility.RefreshJob();
            job.parentId = parentJobId;
            job.name = "AssetUtility.RefreshCache";
            // The refresh work runs when MainQueue runs the job; the closet job is created with
            // this job's id as its parent.
            job.function = (Job thes) => {
                System.Diagnostics.Stopwatch closetSW = new System.Diagnostics.Stopwatch();
                closetSW.Start();

                // get closet
                Net.GetClosetJob closetJob = Shop.GetCloset(job.id);
                // Forwards closet download progress so anyone watching the refresh job, or a
                // search forwarding from it, sees the same step counts.
                closetJob.OnJobProgress += (Job _cj) => {
                    job.stepsTotal = closetJob.stepsTotal;
                    job.stepsCurrent = closetJob.stepsCurrent;
                };
                // Runs when the closet job finishes. It stamps _lastRefresh and takes the result's
                // lists by reference instead of copying into the existing lists.
                closetJob.OnJobFinally += (Job _arg) => {
                    closetSW.Stop();

                    // A non-zero value here stops later searches from forcing a refresh unless
                    // request.refresh is set.
                    _lastRefresh = Bradaza.Utils.Epoch.Current();
                    _availableAssetIds.Clear();

                    var closetResult = closetJob.GetResult();
                    _availableAssetIds = closetResult.returnedGuids;
                    _needsUpdateAssetIds = closetResult.needUpdateGuids;
                    _newAssetIds = closetResult.newGuids;
                    Debug.Log("RefreshCache available: Available: " + _availableAssetIds.Count +
                        " | Updates: " + _needsUpdateAssetIds.Count + " | new: " + _newAssetIds.Count
                        + " time: " + closetSW.ElapsedMilliseconds + "ms");

                    job.CompleteWithSuccess();
                };
                return null;
            };
            MainQueue.Instance.Push(job);
            return job;
        }

        /// <summary>
        /// Maps the success flag onto the job's success or failure completion; callers pass
        /// !searchFailed, so a failed primitive fetch marks the whole search failed.
        /// </summary>
        protected static void SearchAssetsComplete(SearchAssetJob job, bool success = true)
        {
            if (success)
            {
                job.CompleteWithSuccess();
            }
            else
            {
                job.CompleteWithFailure();
            }
        }
        /// <summary>
        /// Queues a search and returns its job, or returns the already-pending job for an identical
        /// request. The search job depends on a refresh job when the cache was never refreshed or
        /// the request asks for one. Results are delivered through job.result once the job
        /// completes.
        /// </summary>
        public static SearchAssetJob SearchAssets(AssetUtility.SearchAssetRequest request, int parentJobId = -1)
        {
            // The hash is computed once and reused as the _pendingJobs key, both when the job is
            // registered and when it is removed.
            string hash = request.GetHash();

            // Don't allow duplicate searches to run
            lock (_lock)
            {
                // A hit returns the existing job, so the caller shares that job's result object
                // and completion events.
                SearchAssetJob pendingJob = null;
                if (_pendingJobs.TryGetValue(hash, out pendingJob))
                {
                    // already running
                    return pendingJob;
                }
            }

            // Refresh the cache in a separate thread
            bool needsRefresh = false;
            AssetUtility.RefreshJob refreshJob = null;
            lock (_lock)
            {
                // _lastRefresh == 0 means no closet refresh has finished yet in this process.
                needsRefresh = _lastRefresh == 0 || request.refresh;
                if (needsRefresh)
                {
                    // SetupRefreshJob reuses an in-flight refresh, so several searches started
                    // together wait on one closet fetch.
                    refreshJob = SetupRefreshJob(parentJobId);
                }
            }

            SearchAssetJob job = new SearchAssetJob();
            job.parentId = parentJobId;
            job.name = "AssetUtility.SearchAssets";

            // do search in the interop layer
            bool searchAvatars = false, searchAssets = false;
            // With no types requested, both the avatar fetch and the asset search run.
            if (request.types.Count == 0)
            {
                searchAvatars = true;
                searchAssets = true;
            }
            // AvatarItem turns on the avatar fetch; any other type turns on the asset search. For
            // example, [AvatarItem, X] enables both.
            foreach (var type in request.types)
            {
                if (type == SchematicType.AvatarItem)
                {
                    searchAvatars = true;
                }
                else
                {
                    searchAssets = true;
                }
            }

            // searchQueue counts the callbacks still outstanding: one per enabled search, plus one
            // if primitives are requested with full results from an asset search. Each callback decrements it, and the job completes when
            // it reaches zero. For example, assets plus avatars plus primitives gives 3.
            int searchQueue = 0;
            if (searchAssets)
            {
                searchQueue++;
            }
            if (searchAvatars)
            {
                searchQueue++;
            }
            // The extra slot belongs to the record fetch, which is started only from the full
            // asset-search callback.
            if (request.fetchPrimitives && !request.justBasic && searchAssets)
            {
                searchQueue++;
            }

            // Set only by a failed record fetch and read at completion; both the avatar and asset
            // callbacks pass !searchFailed, so whichever callback finishes last decides the
            // outcome.
            bool searchFailed = false;

            // Runs when MainQueue runs the job, after any dependency. It issues the enabled
            // interop requests and returns immediately; completion comes from their callbacks.
            job.function = thes => {
                if (searchAvatars)
                {
                    var avatarArgs = new AvatarFetchInterOpEventArgs();
                    // Passes the refresh decision to the avatar fetch as well, so it refreshes
                    // under the same conditions as the closet.
                    avatarArgs.refresh = needsRefresh;
                    // Counters used only for the log line after the loop; they include avatars
                    // later dropped by the guid filter.
                    int appAvatarCount = 0;
                    int userAvatarCount = 0;

                    // Converts each returned avatar packet to an AvatarAssetInfo and appends it,
                    // together with its packet, to the shared result.
                    avatarArgs.CallBack = _result => {
                        foreach (var packet in _result.AvatarContainers)
                        {
                            try
                            {
                                AvatarAssetInfo ai = new AvatarAssetInfo(packet.AvatarSchematicData);
                                if (ai.isApp)
                                {
                                    appAvatarCount++;
                                }
                                else
                                {
                                    userAvatarCount++;
                                }

                                // filter if requested
                                if (request.assetGuids.Count > 0)
                                {
                                    // Linear scan of requested guids against the packet's
                                    // primitiveID; with N packets and M guids this is N×M
                                    // comparisons.
                                    bool found = false;
                                    foreach(string guid in request.assetGuids)
                                    {
                                        if(guid == packet.primitiveID)
                                        {
                                            found = true;
                                            break;
                                        }
                                    }
                                    // A non-matching avatar is skipped after being counted, so the
                                    // counts in the log can exceed the number of avatars kept.
                                    if (!found)
                                        continue;
                                }

                                // assetInfos and avatarContainers are appended together, so for
                                // avatars both lists keep the same order.
                                job.result.assetInfos.Add(ai);
                                job.result.avatarContainers.Add(packet);
                            }
                            catch (Exception e)
                            {
                                // A packet that fails to convert is logged and skipped; the rest
                                // of the packets are still processed and the slot is still
                                // released.
                                UnityEngine.Debug.LogError("Error converting avatar into assetinfo");
                                UnityEngine.Debug.LogException(e);
                            }
                        }
                        UnityEngine.Debug.Log("Found avatars => app: (" + appAvatarCount + ") user: (" + userAvatarCount + ") total: (" + (appAvatarCount + userAvatarCount) + ")");
                        // Releases the avatar slot; if the asset search and any record fetch have
                        // already finished, this callback completes the job.
                        searchQueue--;
                        if (searchQueue <= 0)
                        {
                            SearchAssetsComplete(job, !searchFailed);
                        }
                    };
                    // The request is tagged with the search job's id when it is queued with the
                    // interop manager.
                    SingletonSimple<Bradaza.Core.InterOpQueueManager>.Instance.RequestTask(avatarArgs, job.id);
                }

                if (searchAssets)
                {
                    // Copies the request's filters and sort settings into the protobuf
                    // AssetSearchRequest sent to the native search.
                    AssetSearchRequest searchRequest = new AssetSearchRequest();
                    searchRequest.InstalledType = request.installedType;
                    searchRequest.SearchType = request.searchType;
                    searchRequest.CaseSensitive = request.caseSensitive;
                    searchRequest.ConditionLogic = request.conditionLogic;
                    searchRequest.SortColumn = request.sortColumn;
                    searchRequest.SortDirection = request.sortDirection;
                    searchRequest.Name = request.name;

                    // The requested types are all forwarded, including AvatarItem if present.
                    foreach (SchematicType type in request.types)
                        searchRequest.AssetTypes.Add(type);
                    foreach(string guid in request.rigGuids)
                        searchRequest.RigGUIDs.Add(guid);
                    foreach (string guid in request.assetGuids)
                        searchRequest.AssetGUIDs.Add(guid);
                    foreach (string guid in request.meshGuids)
                        searchRequest.MeshGUIDS.Add(guid);
                    foreach(string tags in request.tags)
                        searchRequest.Tags.Add(tags);

                    // Simple results carry only guid, name and installed flag; Full results also
                    // carry type, tags, thumbnail and compatibility data used to build AssetInfo.
                    if (request.justBasic)
                        searchRequest.ResultType = AssetSearchResultType.Simple;
                    else
                        searchRequest.ResultType = AssetSearchResultType.Full;

                    // The callback receives the serialized protobuf response in _result.Result and
                    // parses it as the simple or full message, according to justBasic.
                    AssetSearchInteropEventArgs searchArgs = new AssetSearchInteropEventArgs(searchRequest);
                    searchArgs.CallBack = _result =>
                    {
                        // An empty or missing result releases the asset slot and any primitive
                        // slot, and completes the job once no other callback is outstanding.
                        if (_result.Result == null || _result.Result.Length <= 0)
                        {
                            UnityEngine.Debug.Log("No results found: " + searchQueue);
                            job.result.guids = new List<string>();
                            searchQueue -= (request.fetchPrimitives && !request.justBasic) ? 2 : 1;
                            if (searchQueue <= 0)
                                SearchAssetsComplete(job, !searchFailed);
                            return;
                        }
                        // Fresh lists replace any previous contents, so guids, names and installed
                        // stay parallel with one entry per returned asset.
                        job.result.guids = new List<string>();
                        job.result.names = new List<string>();
                        job.result.installed = new List<bool>();

                        if (request.justBasic)
                        {
                            // Simple mode fills only the three parallel lists; assetInfos receives
                            // nothing from the asset search in this mode.
                            AssetSearchSimpleResult searchSimpleRes = AssetSearchSimpleResult.Parser.ParseFrom(_result.Result);
                            foreach (var assetInfo in searchSimpleRes.Assets)
                            {
                                job.result.guids.Add(assetInfo.GUID);
                                job.result.names.Add(assetInfo.Name);
                                job.result.installed.Add(assetInfo.Installed);
                            }

                            searchQueue--;
                            if (searchQueue <= 0)
                                SearchAssetsComplete(job, !searchFailed);
                        }
                        else
                        {
                            // Full mode also builds an AssetInfo per asset, appended in the same
                            // order as guids.
                            AssetSearchFullResult searchFullRes = AssetSearchFullResult.Parser.ParseFrom(_result.Result);
                            foreach (var assetInfo in searchFullRes.Assets)
                            {
                                job.result.guids.Add(assetInfo.GUID);
                                job.result.names.Add(assetInfo.Name);
                                job.result.installed.Add(assetInfo.Installed);

                                AssetInfo ai = new AssetInfo();
                                ai.asset_guid = assetInfo.GUID;
                                ai.asset_name = assetInfo.Name;
                                // The installed flag is mapped to the closet locality enum:
                                // installed gives CLOSET_INSTALLED, otherwise CLOSET_UNINSTALLED.
                                ai.asset_status = assetInfo.Installed ? ASSET_LOCALITY.CLOSET_INSTALLED : ASSET_LOCALITY.CLOSET_UNINSTALLED;
                                ai.schematic_type = assetInfo.AssetType;

                                foreach (string tag in assetInfo.Tags)
                                    ai.tags.Add(tag);

                                // Thumbnail bytes are copied only when the message carries a
                                // thumbnail; otherwise thumbnail_bytes is left as it is.
                                if (assetInfo.Thumbnail != null)
                                    ai.thumbnail_bytes = assetInfo.Thumbnail.RawData.ToByteArray();

                                // Compatibility tags from the search message go into regions,
                                // which GetUniqueCategories reads.
                                ai.compatibleRigs.AddRange(assetInfo.Compatibility.RigGuids);
                                ai.compatibleMeshes.AddRange(assetInfo.Compatibility.MeshGuids);
                                ai.regions.AddRange(assetInfo.Compatibility.Tags);

                                job.result.assetInfos.Add(ai);
                            }

                            // Releases the asset slot. When primitives were requested, the
                            // record-fetch slot is still counted, so the job cannot complete here
                            // until that fetch finishes.
                            searchQueue--;
                            if (searchQueue <= 0)
                                SearchAssetsComplete(job, !searchFailed);

                            // The record fetch uses the guids just collected and is made a child
                            // of the search job.
                            if (request.fetchPrimitives)
                            {
                                // failIfMissingAsset is set, so the fetch job is created to fail
                                // when an asset among the guids is missing. Its failure is what
                                // sets searchFailed.
                                RecordJob fetchJob = RecordFetcher.Fetch(
                                    job.result.guids,
                                    popFromCache: true,
                                    debug: false,
                                    failIfMissingAsset: true,
                                    parentJobId: job.id);
                                // Runs when the record fetch ends. The fetched primitives are
                                // stored whether or not the fetch succeeded.
                                fetchJob.OnJobFinally += __ => {
                                    if (fetchJob.wasSuccess != true)
                                    {
                                        searchFailed = true;
                                    }

                                    job.result.primitives = fetchJob.primitives;
                                    // This slot is counted last, so when it reaches zero the job
                                    // completes with failure if the fetch failed and success
                                    // otherwise.
                                    searchQueue--;
                                    if (searchQueue <= 0)
                                    {
                                        if (searchFailed)
                                        {
                                            SearchAssetsComplete(job, false);
                                        }
                                        else
                                        {
                                            SearchAssetsComplete(job, true);
                                        }
                                    }
                                };
                            }
                        }
                    };
                    // The asset search is queued after the avatar request when both run, and is
                    // tagged with the same job id.
                    SingletonSimple<Bradaza.Core.InterOpQueueManager>.Instance.RequestTask(searchArgs, job.id);
                }
                return null;
            };
            // Only present when a refresh was needed. Its progress is mirrored on the search job
            // and the search is made to depend on it.
            if (refreshJob != null)
            {
                refreshJob.OnJobProgress += _ => {
                    job.stepsTotal = refreshJob.stepsTotal;
                    job.stepsCurrent = refreshJob.stepsCurrent;
                };

                job.DependsOn(refreshJob);
            }

            lock (_lock)
            {
                // The job is registered under the request hash before it is queued, so an
                // identical request arriving later receives this job.
                _pendingJobs[hash] = job;
            }
            // The entry is removed when the job is done, so an identical request made afterwards
            // starts a new search.
            job.OnJobDone += _ => {
                lock (_lock)
                {
                    _pendingJobs.Remove(hash);
                }
            };

            // The job is queued last, after its function, refresh dependency and pending-table
            // entry are in place.
            MainQueue.Instance.Push(job);

            return job;
        }

        /// <summary>
        /// Returns the shared refresh job, creating and queuing one through RefreshCache when none
        /// is active. SearchAssets calls it while holding _lock.
        /// </summary>
        internal static AssetUtility.RefreshJob SetupRefreshJob(int parentJobId = -1)
        {
            AssetUtility.RefreshJob refreshJob = null;
            if (_activeRefreshJob != null)
            {
                refreshJob = _activeRefreshJob;
            }
            else
            {
                // The new job is both returned and stored, so searches made while it runs reuse
                // it.
                refreshJob = _activeRefreshJob = RefreshCache(false, parentJobId);
                // When the refresh succeeds the shared slot is cleared, so a later forced refresh
                // queues a new closet fetch instead of reusing a finished job.
                _activeRefreshJob.OnJobSuccess += _ => _activeRefreshJob = null;
            }

            return refreshJob;
        }
        #endregion

        #region Asset Sync
        /// <summary>
        /// Job returned by SyncAssets; it completes from the sync callback.
        /// </summary>
        public class SyncAssetsJob : Job
        {
            public SyncAssetsJob() : base() { }
        };
        /// <summary>
        /// Interop request for a native asset sync. Sync starts the native task and stores its id
        /// in TaskId, and SyncStatus reads the outcome for that TaskId and dispatches CallBack.
        /// </summary>
        internal class AssetSyncInterOpEventArgs : _EventArgs
        {
            /// <summary>
            /// Shape of the managed progress handler, receiving a current and a total count.
            /// </summary>
            public delegate void Progress(ulong current, ulong total);

            protected delegate void AssetSyncProgressCallbackDelegate(ulong current, ulong total);

            /// <summary>
            /// Guid list carried by the request; Sync and SyncStatus do not read it.
            /// </summary>
            public List<string> RequestedGuids = new List<string>();
            /// <summary>
            /// Invoked by SyncStatus once the sync status has been read; SyncAssets maps Completed
            /// to job success and anything else to failure.
            /// </summary>
            public Action<AssetSyncInterOpEventArgs> CallBack { get; set; }
            /// <summary>
            /// When set, Sync tries the native overload that reports progress; when null, the plain
            /// sync call is used.
            /// </summary>
            public Progress ProgressCallback = null;

            /// <summary>
            /// Last progress values reported by native code; reset to zero at the start of Sync.
            /// </summary>
            private ulong _syncInstalledAssetsCurrent = 0;
            private ulong _syncInstalledAssetsTotal = 0;
            /// <summary>
            /// Holds the delegate passed to native code so it stays referenced, and is not
            /// garbage-collected, while native code may still call it.
            /// </summary>
            protected AssetSyncProgressCallbackDelegate _cb;
            /// <summary>
            /// Passed straight through to the native sync calls; set only by the constructor.
            /// </summary>
            protected bool _installMissing = false;

            public AssetSyncInterOpEventArgs(bool installMissing = false) { _installMissing = installMissing; }

            /// <summary>
            /// Identifies this request to the interop queue as an asset sync.
            /// </summary>
            public override OperationType OpType
            {
                get
                {
                    return OperationType.AssetSyncRequest;
                }
            }

            /// <summary>
            /// Target of the native progress callback. It records the figures and forwards them to
            /// ProgressCallback when one is set.
            /// </summary>
            protected void AssetSyncProgressCallback(
                ulong current,
                ulong total)
            {
                _syncInstalledAssetsCurrent = current;
                _syncInstalledAssetsTotal = total;

                if (ProgressCallback != null)
                {
                    ProgressCallback(_syncInstalledAssetsCurrent, _syncInstalledAssetsTotal);
                }
            }

            /// <summary>
            /// Starts the native sync and records its task id. The progress-reporting native entry
            /// point is used only when ProgressCallback is set, no debugger is attached and the
            /// platform is not iOS; otherwise the plain call is used.
            /// </summary>
            public void Sync()
            {
                _syncInstalledAssetsCurrent = 0;
                _syncInstalledAssetsTotal = 0;
                if (ProgressCallback != null)
                {
                    bool supportsCallback = true;
                    if (Debugger.IsAttached)
                    {
                        UnityEngine.Debug.LogWarning("Debugger detected, preventing bradaza_asset_sync_with_progress_callback to avoid hang in debugger");
                        supportsCallback = false;
                    }
                    else if (FeatureDetection.isIOS())
                    {
                        UnityEngine.Debug.LogWarning("On iOS disabling _callback");
                        supportsCallback = false;
                    }

                    if (supportsCallback)
                    {
                        // The delegate is stored in _cb before its function pointer is taken, so
                        // the pointer handed to native code keeps a live target.
                        _cb = new AssetSyncProgressCallbackDelegate(AssetSyncProgressCallback);

                        IntPtr cb = Marshal.GetFunctionPointerForDelegate(_cb);
                        // The native return value is taken as the task id that SyncStatus later
                        // passes back to native code.
                        TaskId = (TaskType)Wrapper.bradaza_asset_sync_with_progress_callback(_installMissing, cb);
                    }
                    else
                    {
                        TaskId = (TaskType)Wrapper.bradaza_asset_sync(_installMissing);
                    }
                }
                else
                {
                    TaskId = (TaskType)Wrapper.bradaza_asset_sync(_installMissing);
                }
            }
            /// <summary>
            /// Queries native code for the sync result of TaskId and logs the integer status. The
            /// value is only logged and does not change Status.
            /// </summary>
            public void SyncStatus()
            {
                int status = Wrapper.bradaza_asset_sync_data((uint)TaskId);
                Debug.Log("Got sync response, status is: " + status);

                // Without a CallBack, Status is left unchanged and nothing is dispatched.
                if (CallBack != null)
                {
                    // An Error status set elsewhere is kept; any other status becomes Completed
                    // before the callback runs.
                    if (Status == OperationStatus.Error) { Debug.LogError("Got error when uninstall assets"); }
                    else { Status = OperationStatus.Completed; }
                    // Task.Run runs the callback asynchronously, so job completion happens off
                    // this thread.
                    System.Threading.Tasks.Task.Run(() => CallBack(this));
                }
            }
        }
        /// <summary>
        /// Queues a job that sends one asset-sync request to the interop queue. The job's step
        /// counters follow native progress, and the job completes from the sync callback.
        /// </summary>
        public static Bradaza.Asset.SyncAssetsJob SyncAssets(bool installMissing = false, int parentJobId = -1)
        {
            Bradaza.Asset.SyncAssetsJob job = new Bradaza.Asset.SyncAssetsJob();
            job.parentId = parentJobId;
            job.name = "AssetUtilities.SyncAssetsJob";
            // The job's function only registers the request and returns; the job is completed
            // later by syncArgs.CallBack.
            job.function = thes => {
                AssetSyncInterOpEventArgs syncArgs = new AssetSyncInterOpEventArgs(installMissing);
                syncArgs.CallBack = _result => {
                    if (_result.Status == OperationStatus.Completed) { job.CompleteWithSuccess(); }
                    else { job.CompleteWithFailure(); }
                };
                // Copies native progress into the job. Each value is cast to int, so with C#'s
                // default unchecked arithmetic counts above int.MaxValue wrap.
                syncArgs.ProgressCallback = (ulong current, ulong total) => {
                    int _cur = (int)current;
                    int _tot = (int)total;
                    if (job.stepsCurrent != _cur)
                    {
                        job.stepsCurrent = _cur;
                    }
                    if (job.stepsTotal != _tot)
                    {
                        job.stepsTotal = _tot;
                    }
                };
                // The request is tagged with this job's id when it is queued with the interop
                // manager.
                SingletonSimple<Bradaza.Core.InterOpQueueManager>.Instance.RequestTask(syncArgs, job.id);
                return null;
            };
            MainQueue.Instance.Push(job);

            return job;
        }

        #endregion

        #region Asset Download
        /// <summary>
        /// Job returned by DownloadAssets; it completes from the download callback.
        /// </summary>
        internal class DownloadAssetsJob : Job
        {
            public DownloadAssetsJob() : base() { }
        };
        /// <summary>
        /// Interop request for downloading the given guids. Send starts the native task, and
        /// Receive collects one status int per guid into statuses, in guid order, then dispatches
        /// CallBack.
        /// </summary>
        internal class AssetDownloadInteropEventArgs : _EventArgs
        {
            public delegate void Progress(ulong current, ulong total);

            protected delegate void AssetDownloadProgressCallbackDelegate(ulong current, ulong total);

            /// <summary>
            /// The list given to the constructor is stored as is; Send and Receive both read its
            /// Count, so it must not change between the two calls.
            /// </summary>
            public List<string> guids;
            public Action<AssetDownloadInteropEventArgs> CallBack { get; set; }
            public Progress ProgressCallback = null;
            private ulong _progressCurrent = 0;
            private ulong _progressTotal = 0;
            /// <summary>
            /// Allocated in Send with one slot per guid and filled in Receive from the native
            /// status array.
            /// </summary>
            public int[] statuses = null;

            /// <summary>
            /// Keeps the delegate handed to native code referenced for as long as this request
            /// object is alive.
            /// </summary>
            protected AssetDownloadProgressCallbackDelegate _cb;

            /// <summary>
            /// The guid list is stored by reference rather than copied.
            /// </summary>
            public AssetDownloadInteropEventArgs(List<string> guidsToDownload) { guids = guidsToDownload; }

            public override OperationType OpType
            {
                get
                {
                    return OperationType.AssetsDownload;
                }
            }
            /// <summary>
            /// Passes the guid count and a string array to native code and stores the returned task
            /// id. The progress-callback overload is chosen under the same debugger and iOS
            /// conditions as Sync. Status is then set to InProgress.
            /// </summary>
            public void Send()
            {
                int len = guids.Count;
                // The status array is sized here so that Receive can copy exactly guids.Count
                // entries into it.
                statuses = new int[guids.Count];
                var guids_arr = guids.ToArray();
                _progressCurrent = 0;
                _progressTotal = 0;
                if (ProgressCallback != null)
                {
                    bool supportsCallback = true;
                    if (Debugger.IsAttached)
                    {
                        UnityEngine.Debug.LogWarning("Debugger detected, preventing bradaza_asset_download_with_progress_callback to avoid hang in debugger");
                        supportsCallback = false;
                    }
                    else if (FeatureDetection.isIOS())
                    {
                        UnityEngine.Debug.LogWarning("On iOS disabling _callback");
                        supportsCallback = false;
                    }

                    if (supportsCallback)
                    {
                        // The delegate wraps ProgressCallback directly and is kept in _cb before
                        // native code receives its function pointer.
                        _cb = new AssetDownloadProgressCallbackDelegate(ProgressCallback);
                        IntPtr pfn_cb = Marshal.GetFunctionPointerForDelegate(_cb);
                        TaskId = (TaskType)Wrapper.bradaza_asset_download_with_progress_callback(len, guids_arr, pfn_cb);
                    }
                    else
                    {
                        TaskId = (TaskType)Wrapper.bradaza_asset_download(len, guids_arr);
                    }
                }
                else
                {
                    TaskId = (TaskType)Wrapper.bradaza_asset_download(len, guids_arr);
                }

                Status = OperationStatus.InProgress;
            }
            /// <summary>
            /// Reads the download outcome for TaskId. On success it copies the per-guid statuses
            /// out of native memory, then dispatches CallBack.
            /// </summary>
            public void Receive()
            {
                IntPtr ptr_statuses = default(IntPtr);

                // Native code returns 1 on success and hands back a pointer to its status array
                // through the out parameter.
                int result = Wrapper.bradaza_asset_download_data((uint)TaskId, out ptr_statuses);
                // Any return value other than 1 is treated as Error, and statuses is then left as
                // Send allocated it.
                Status = result == 1 ? OperationStatus.Completed : OperationStatus.Error;
                if (Status == OperationStatus.Completed)
                {
                    // A zero pointer on success throws before CallBack is dispatched, so the
                    // download job is never completed through the callback in that case.
                    if (ptr_statuses == IntPtr.Zero)
                    {
                        UnityEngine.Debug.LogError("ptr_statuses is null, something bad happend in our dll");
                        throw new Exception("ptr_statuses must not be a null pointer");
                    }

                    // Copies guids.Count ints; for three guids this reads three 32-bit values
                    // starting at ptr_statuses.
                    Marshal.Copy(ptr_statuses, statuses, 0, guids.Count);
                }

                // CallBack is run through Task.Run, so job completion happens off the thread that
                // called Receive.
                if (CallBack != null)
                {
                    System.Threading.Tasks.Task.Run(() => CallBack(this));
                }
            }
            /// <summary>
            /// Records the latest progress pair and forwards it to ProgressCallback when one is
            /// set.
            /// </summary>
            protected void AssetDownloadProgressCallback(
                ulong current,
                ulong total)
            {
                _progressCurrent = current;
                _progressTotal = total;

                if (ProgressCallback != null)
                {
                    ProgressCallback(_progressCurrent, _progressTotal);
                }
            }
        }
        /// <summary>
        /// Queues a job that requests a download of the given guids through the interop queue. The
        /// job's step counters follow native progress, and the job completes from the download
        /// callback.
        /// </summary>
        public static DownloadAssetsJob DownloadAssets(List<string> guids, int parentJobId = -1)
        {
            DownloadAssetsJob job = new DownloadAssetsJob();
            job.parentId = parentJobId;
            job.name = "AssetUtilities.DownloadAssetsJob";
            job.function = thes => {
                AssetDownloadInteropEventArgs downloadArgs = new AssetDownloadInteropEventArgs(guids);
                // Only a Completed status, set in Receive when native code returned 1, completes
                // the job with success.
                downloadArgs.CallBack = _result => {
                    if (_result.Status == OperationStatus.Completed) { job.CompleteWithSuccess(); }
                    else { job.CompleteWithFailure(); }
                };
                // Mirrors native progress into the job, casting each ulong to int as the sync
                // progress handler does.
                downloadArgs.ProgressCallback = (ulong current, ulong total) => {
                    int _cur = (int)current;
                    int _tot = (int)total;
                    if (job.stepsCurrent != _cur)
                    {
                        job.stepsCurrent = _cur;
                    }
                    if (job.stepsTotal != _tot)
                    {
                        job.stepsTotal = _tot;
                    }
                };
                // The request is tagged with this job's id when it is queued; the job function
                // returns right after this and the job waits for the callback.
                SingletonSimple<Bradaza.Core.InterOpQueueManager>.Instance.RequestTask(downloadArgs, job.id);
                return null;
            };
            MainQueue.Instance.Push(job);

            return job;
        }
        #endregion
    }
}
