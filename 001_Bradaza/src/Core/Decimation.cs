/*
 * Keeps per-mesh decimation settings on a MeshItem's GameObject. It sends them as a protobuf
 * options message to a native decimation task and swaps the returned mesh into the item's
 * SkinnedMeshRenderer or MeshFilter. Awake captures the original mesh and GUID and sizes the
 * per-vertex CostScale list. Apply builds the options and queues a
 * DecimationGenereateMeshInterOpEventArgs request; when that request's callback fires, it pushes a
 * chain of main-thread jobs that convert the result, build a Unity mesh and refresh morphables and
 * AI culling masks. Revert restores the captured mesh and GUID, and options can be saved to or
 * loaded from protobuf assets keyed by GUID, region or default.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Google.Protobuf;
using WelsaDex.Primitives;
using Bradaza.Asset;
using Bradaza.Utils;

namespace Bradaza.Core
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(MeshItem))]
    [Obsolete]
    public class Decimation : MonoBehaviour, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Default folder path relative to the Assets folder, used until the setter or
        /// deserialization replaces it. FromSavedOptions trims it to the part after "Resources" for
        /// Resources.Load, while ToSavedOptions appends it as-is to Application.dataPath.
        /// </summary>
        private static string m_OptionsFolder = "Bradaza/Resources/DecimationOptions";
        public static string OptionsResourceFolder
        {
            get
            {
                // The fallback is logged only on the first read while unset; the flag is then
                // cleared, so later reads are silent.
                if(m_OptionsFolderNotSet)
                {
                    Debug.Log("Decimation.OptionsResourceFolder has not been set, using default value " + m_OptionsFolder);
                    m_OptionsFolderNotSet = false;
                }
                return m_OptionsFolder;
            }
            set
            {
                m_OptionsFolder = value;
                m_OptionsFolderNotSet = false;
            }
        }
        /// <summary>
        /// Static like the folder itself, so it is shared by every instance; it stays true until
        /// the folder is first read or assigned.
        /// </summary>
        private static bool m_OptionsFolderNotSet = true;
        /// <summary>
        /// A per-vertex cost scale of this value means no override. ToProtobuf leaves such vertices
        /// out of the sparse map, and FromProtobuf fills missing keys with it.
        /// </summary>
        public const float DEFAULT_COST_SCALE = 0f;
        /// <summary>
        /// Set in Awake. Once this field is serialized with a value, Awake skips recapturing the
        /// original mesh and GUID, so a reload keeps the first captured source.
        /// </summary>
        [SerializeField]
        protected MeshItem m_meshItem = null;

        /// <summary>
        /// GUID and mesh of the undecimated source. Revert writes both back, and Apply derives the
        /// decimated GUID from this GUID.
        /// </summary>
        [SerializeField]
        private string m_originalGuid = "";
        [SerializeField]
        private UnityEngine.Mesh m_originalMesh = null;
        /// <summary>
        /// Filled by the apply job from the native result; m_newGuid becomes the MeshItem's GUID
        /// until Revert.
        /// </summary>
        [SerializeField]
        private string m_newGuid = "";
        [SerializeField]
        private UnityEngine.Mesh m_newMesh = null;

        // Destroy triggers a revert so manually calling revert, then allowing unity to destroy should be ok
        public bool m_revertOnDestroy = true;
        /// <summary>
        /// Serialized copy of the static folder, so the value survives Unity serialization through
        /// the callback pair below.
        /// </summary>
        [SerializeField]
        private string OptionsFolderSerializationHelper = "Bradaza/Resources/DecimationOptions";

        /// <summary>
        /// m_firstArgs holds the first request made since the last applied result, and later Apply
        /// calls never discard it. m_prevArgs holds the latest request; IsProcessing reads it, and
        /// a newer Apply cancels it unless it is also the first.
        /// </summary>
        private DecimationGenereateMeshInterOpEventArgs m_firstArgs = null;
        private DecimationGenereateMeshInterOpEventArgs m_prevArgs = null;


        /// <summary>
        /// Cast directly to the protobuf QuadricType enum in ToProtobuf, so it must match one of
        /// that enum's values.
        /// </summary>
        public int QuadricType = 1;
        /// <summary>
        /// Passed straight through to the options. Job names report (1 - TriangleReduction) * 100
        /// truncated to an int, so 0.7 gives 0.3000…04 * 100 and shows as 30%.
        /// </summary>
        public double TriangleReduction = 0.7;
        public double MaxCost = 0.1;

        public bool TriangleCullEnabled = true;
        public double TriangleCullArea = 0.0;

        public bool ObjectCullEnabled = false;
        public double ObjectCullArea = 0.001;

        public bool NormalTestEnabled = true;
        public double NormalTestAngle = 60.0;

        public bool EdgeMovementEnabled = false;
        public double EdgeMovementScale = 100.0;

        public bool SeamMovementEnabled = true;
        public double SeamMovementScale = 100.0;

        public bool VertexWeldEnabled = true;
        public double VertexWeldDistance = 0.0001;
        public double VertexWeldNormalTestAngle = 30.0;
        public double VertexWeldUvTestDist = 0.01;
        public double VertexWeldUv2TestDist = 0.0;

        public bool SpatialMergeEnabled = false;
        public double SpatialMergeDistance = 0.00125;

        public bool PreserveDetailEnabled = true;
        public double PreserveDetailExponent = 0.5;

        public bool PreserveXAxisSymmetry = true;

        public bool PreserveBoneWeightsEnabled = true;
        public double PreserveBoneWeightsScale = 8.0;

        public bool TestOption = false;

        /// <summary>
        /// One entry per vertex of the original mesh, indexed by vertex. Awake, FromProtobuf and
        /// ResetCostScales size it to m_originalMesh.vertexCount, and ToProtobuf reads it up to
        /// that count.
        /// </summary>
        public List<float> CostScale = new List<float>();

        public bool AutoApply = false;

        /// <summary>
        /// Restores the shared static folder from this instance's serialized copy through the
        /// setter, which also clears the unset flag. With several instances, the last one
        /// deserialized sets the folder for all of them.
        /// </summary>
        public void OnAfterDeserialize()
        {
            OptionsResourceFolder = OptionsFolderSerializationHelper;
        }

        /// <summary>
        /// Reading the property here can print the one-time default-folder log if nothing has set
        /// the folder yet.
        /// </summary>
        public void OnBeforeSerialize()
        {
            OptionsFolderSerializationHelper = OptionsResourceFolder;
        }

        public MeshItem GetMeshItem()
        {
            return m_meshItem;
        }

        public Mesh GetOriginalMesh()
        {
            return m_originalMesh;
        }

        public string OriginalGUID
        {
            get { return m_originalGuid; }
        }

        /// <summary>
        /// Runs the capture only when m_meshItem is not already set. It takes the shared mesh from
        /// the SkinnedMeshRenderer first, falls back to the MeshFilter, and then fills CostScale
        /// with one default entry per vertex.
        /// </summary>
        void Awake()
        {
            if (m_meshItem == null)
            {
                m_meshItem = GetComponent<MeshItem>();
                m_originalGuid = m_meshItem.BradazaGuid;
                if (m_meshItem.SMR != null)
                    m_originalMesh = m_meshItem.SMR.sharedMesh;
                else if (m_meshItem.MF != null)
                    m_originalMesh = m_meshItem.MF.sharedMesh;

                CostScale = new List<float>(m_originalMesh.vertexCount);
                for (int i = 0; i < m_originalMesh.vertexCount; ++i)
                {
                    CostScale.Add(DEFAULT_COST_SCALE);
                }
            }
        }

        /// <summary>
        /// Calls Revert, which restores the renderer's mesh and GUID and schedules morphable
        /// refreshes.
        /// </summary>
        void OnDestroy()
        {
            if (m_revertOnDestroy)
            {
                Revert();
            }
        }

        /// <summary>
        /// Only Completed counts as done, so a latest request that is NotStarted, InProgress,
        /// Cancelled or Error all read as processing.
        /// </summary>
        public bool IsProcessing()
        {
            return m_prevArgs != null && m_prevArgs.Status != OperationStatus.Completed;
        }

        /// <summary>
        /// Returns a frozen main-thread job that finishes after the decimated mesh is applied.
        /// RequestTask sends the args to the native side. On success, the callback builds the apply
        /// chain via ApplyCallback and adds a conversion job that the apply job depends on; it then
        /// makes the returned job depend on the apply job.
        /// </summary>
        public Job Apply(bool updateMorphables = true, bool updateAICulling = true, int parentJobId = -1)
        {
            var resultJob = new Job();
            resultJob.parentId = parentJobId;
            resultJob.mainThread = true;
            // Frozen so the returned job cannot finish before the native result arrives; it is
            // thawed by the apply chain, or ended unsuccessful if generation fails.
            resultJob.Freeze();
            Job applyCallbackJob = null;

            WelsaDex.Primitives.DecimationOptions options = ToProtobuf();
            // Label such as "DecimationGenerateMesh: <guid>@30%" for a TriangleReduction of 0.7;
            // it is used only in the conversion failure log.
            string jobString = "DecimationGenerateMesh: " + m_originalGuid + "@" + (int)((1.0 - options.TriangleReduction) * 100.0) + "%";

            // Cancels a superseded request so Send or Receive drop its result. The first request
            // since the last apply is kept, so its result still applies.
            if (m_prevArgs != null && m_prevArgs != m_firstArgs)
            {
                m_prevArgs.DiscardResults();
                m_prevArgs = null;
            }

            // The decimated GUID is the source GUID plus an MD5 of the options' text form, so
            // identical settings on the same source yield the same GUID.
            string decimatedGUID = m_originalGuid + "_" + BradazaUtils.MD5(options.ToString());
            DecimationGenereateMeshInterOpEventArgs args = new DecimationGenereateMeshInterOpEventArgs(m_originalGuid, decimatedGUID, options);
            // Runs on a thread-pool thread via Task.Run, so all Unity work is pushed to the
            // main queue as jobs.
            args.CallBack = (_) =>
            {
                // Completed can still come with a null ResultMesh when the native bytes were empty
                // or failed to parse; the conversion job below reports that case as a failure.
                if (args.Status == OperationStatus.Completed)
                {
                    applyCallbackJob = ApplyCallback(args.ResultMesh, updateMorphables, updateAICulling, resultJob.id);

                    Job convertFromProto = new Job();
                    convertFromProto.parentId = applyCallbackJob.id;
                    convertFromProto.name = "DecimationGenerateMesh: ConvertToUnity: " + m_originalGuid + "@" + (int)((1.0 - options.TriangleReduction) * 100.0) + "%";
                    // Prepares the container's Unity-side arrays before the apply job reads
                    // vertices, UVs and triangles from it; the dependency set below enforces that
                    // order.
                    convertFromProto.function = (__) => {
                        if (args.ResultMesh != null)
                        {
                            args.ResultMesh.ConvertToUnityData();
                            return true;
                        }
                        else
                        {
                            Debug.LogError("Decimation failed on job " + jobString);
                            return false;
                        }
                    };
                    applyCallbackJob.DependsOn(convertFromProto);
                    // Thaws the outer job on both success and failure of the apply job, so
                    // anything waiting on the returned job is released.
                    applyCallbackJob.OnJobFinally += (__) => {
                        resultJob.Thaw();
                    };
                    MainQueue.Instance.Push(convertFromProto);
                    MainQueue.Instance.Push(applyCallbackJob);
                    // This dependency is added from the callback after the frozen job was already
                    // queued, so the returned job also waits for the apply job once thawed.
                    resultJob.DependsOn(applyCallbackJob);
                }
                else
                {
                    Debug.LogError("Failed to generate decimated mesh.");
                    resultJob.CompleteWithFailure();
                }
            };
            // The result job id is passed with the request. The callback above runs from Finish
            // after Receive, on a thread-pool thread.
            InterOpQueueManager.Instance.RequestTask(args, resultJob.id);
            // Remembered only while no earlier unapplied request exists; the apply job clears it,
            // so the next Apply starts a new protected first request.
            if (m_firstArgs == null)
                m_firstArgs = args;
            m_prevArgs = args;

            // Queued while frozen; it can only finish after the callback thaws it through the
            // apply chain or fails it.
            MainQueue.Instance.Push(resultJob);

            return resultJob;
        }

        /// <summary>
        /// Rescans paired mesh morphables on the avatar. After the scan succeeds, each morphable
        /// item gets a refresh job whose finally handler recalculates bounds and, when this mesh is
        /// the base figure's first mesh, rebuilds the AI masks. If dependentJob is given, it waits
        /// on the scan and on every refresh job. The method returns early when both flags are false
        /// or no avatar is found.
        /// </summary>
        public static void UpdateMorphablesAndAICulling(bool updateMorphables, bool updateAICulling, MeshItem meshItem, Job dependentJob = null, int parentJobId = -1)
        {
            if (!updateMorphables && !updateAICulling)
                return;
            if (meshItem == null || meshItem.FindAvatarItem() == null)
            {
                Debug.LogError("No MeshItem and/or AvatarItem found. UpdateMorphablesAndAICulling is skipped.");
                return;
            }
            AvatarItem avatarItem = meshItem.FindAvatarItem();
            var pairedMorphJob = avatarItem.CompoundManager.ScanForPairedMeshMorphables(null, true, null, true, parentJobId);
            if (dependentJob != null)
            {
                dependentJob.DependsOn(pairedMorphJob);
            }
            pairedMorphJob.mainThread = true;
            // Refresh jobs are created only after a successful scan, so dependentJob gains those
            // dependencies at that point. If the scan fails, dependentJob depends on the scan
            // alone.
            pairedMorphJob.OnJobDone += (a) => {
                if (a.wasSuccess != true)
                {
                    Debug.LogError("Failed job");
                    return;
                }
                var allMorphableItems = avatarItem.MorphableManager.GetAllMorphableItems();
                foreach (var morph in allMorphableItems)
                {
                    Job refreshJob = null;
                    if (updateMorphables)
                    {
                        morph.SetProjectionDirty();
                        refreshJob = morph.RefreshComponents(pairedMorphJob.id);
                    }
                    else
                    {
                        refreshJob = new Job();
                        refreshJob.parentId = pairedMorphJob.id;
                    }
                    refreshJob.mainThread = true;
                    refreshJob.OnJobFinally += (_b) =>
                    {
                        if (updateMorphables)
                            meshItem.RecalculateBounds(false);

                        if (updateAICulling)
                        {
                            // AI masks are rebuilt only when this item is the base figure's first
                            // mesh; other meshes only get their bounds recalculated.
                            if (meshItem == avatarItem.BodyManager.BaseFigure.Meshes.GetItemAtIndex<MeshItem>(0))
                            {
                                meshItem.DestroySnapshotTriangles();
                                avatarItem.AlphaMaskManager.ComputeAIMasks(false);
                            }
                        }
                    };
                    if (dependentJob != null)
                    {
                        dependentJob.DependsOn(refreshJob);
                    }
                    if (!updateMorphables)
                        MainQueue.Instance.Push(refreshJob);
                }
            };
        }

        /// <summary>
        /// Builds two main-thread jobs. The apply job writes the container into a new Unity mesh
        /// and assigns it. The frozen final job depends on the apply job and on the morphable
        /// refresh jobs. It returns the apply job so Apply can put conversion before it and thaw
        /// its own job after it.
        /// </summary>
        private Job ApplyCallback(PrimitiveMeshContainer mesh_container, bool updateMorphables, bool updateAICulling, int parentJobId = -1)
        {
            var final_job = new Job();
            final_job.parentId = parentJobId;
            final_job.mainThread = true;
            final_job.Freeze();
            var apply_job = new Job();
            apply_job.parentId = final_job.id;
            apply_job.name = "DecimationGenerateMesh: ApplyCallback: " + m_originalGuid;
            apply_job.mainThread = true;
            apply_job.function = (_a) =>
            {
                // The mesh item and the container's mesh data both take the decimated GUID, so
                // later lookups refer to the new primitive.
                m_newGuid = mesh_container.primitiveID;
                m_meshItem.BradazaGuid = m_newGuid;
                mesh_container.MeshData.Id = m_newGuid;
                m_newMesh = new UnityEngine.Mesh();
                m_newMesh.name = mesh_container.MeshData.Name;
                m_newMesh.vertices = mesh_container.vertices;
                m_newMesh.normals = mesh_container.normals;
                m_newMesh.tangents = mesh_container.tangents;
                m_newMesh.colors = mesh_container.colors;
                int uvIndex = 0;
                // Copies UV channels 0 to 3 into uv through uv4. It stops at the end of uvList and
                // skips null or empty channels, which leaves that channel unset on the new mesh.
                for (uvIndex = 0; uvIndex <= 4; ++uvIndex)
                {
                    if (uvIndex + 1 > mesh_container.uvList.Count)
                        break;
                    if (mesh_container.uvList[uvIndex] != null && mesh_container.uvList[uvIndex].Length > 0)
                    {
                        if (uvIndex == 0)
                            m_newMesh.uv = mesh_container.uvList[uvIndex];
                        else if (uvIndex == 1)
                            m_newMesh.uv2 = mesh_container.uvList[uvIndex];
                        else if (uvIndex == 2)
                            m_newMesh.uv3 = mesh_container.uvList[uvIndex];
                        else if (uvIndex == 3)
                            m_newMesh.uv4 = mesh_container.uvList[uvIndex];
                    }
                }

                AvatarItem avatarItem = m_meshItem.FindAvatarItem();
                if (avatarItem != null)
                {
                    RigItem rigItem = null;
                    // Bone weights are copied only for skinned data when a rig is found, first on
                    // the avatar's body manager and otherwise under this object's parent. Bind
                    // poses are taken from the mesh the SkinnedMeshRenderer currently holds.
                    if (mesh_container.MeshData.IsSkinned)
                    {
                        rigItem = avatarItem.BodyManager.GetRigItem();
                        if (rigItem == null)
                        {
                            rigItem = transform.parent.GetComponentInChildren<RigItem>();
                        }
                        if (rigItem != null)
                        {
                            m_newMesh.boneWeights = mesh_container.boneWeights;
                            if (m_meshItem.SMR != null && m_meshItem.SMR.sharedMesh != null)
                            {
                                m_newMesh.bindposes = m_meshItem.SMR.sharedMesh.bindposes;
                            }
                        }
                    }
                }

                // Each submesh's triangles go to the slot that the item's SubmeshMap gives for its
                // GUID, not to its position in the list.
                m_newMesh.subMeshCount = mesh_container.submeshTriangles.Count;
                for (var i = 0; i < mesh_container.submeshTriangles.Count; ++i)
                {
                    m_newMesh.SetTriangles(mesh_container.submeshTriangles[i].triangles, m_meshItem.SubmeshMap.FromGUID(mesh_container.submeshTriangles[i].id).Slot);
                }

                // Both renderers are updated when present; the original mesh stays in
                // m_originalMesh for Revert.
                if (m_meshItem.SMR != null)
                    m_meshItem.SMR.sharedMesh = m_newMesh;
                if (m_meshItem.MF != null)
                    m_meshItem.MF.sharedMesh = m_newMesh;

                // final_job is passed as the dependent, so it also waits for the morphable scan
                // and the refresh jobs.
                UpdateMorphablesAndAICulling(updateMorphables, updateAICulling, m_meshItem, final_job, apply_job.id);
                return true;
            };
            // Clears m_firstArgs so the next Apply's request becomes the protected first request.
            // It thaws final_job whether or not the apply succeeded.
            apply_job.OnJobFinally += (a) =>
            {
                m_firstArgs = null;
                final_job.Thaw();
            };
            final_job.DependsOn(apply_job);
            MainQueue.Instance.Push(apply_job);
            MainQueue.Instance.Push(final_job);
            return apply_job;
        }

        /// <summary>
        /// Restores the captured mesh and GUID right away, then marks each morphable dirty and
        /// requests a component refresh. Each refresh's finally handler recalculates bounds and,
        /// for the base figure's first mesh, rebuilds the AI masks.
        /// </summary>
        public void Revert(int parentJobId = -1)
        {
            if (m_meshItem.SMR != null)
                m_meshItem.SMR.sharedMesh = m_originalMesh;
            if (m_meshItem.MF != null)
                m_meshItem.MF.sharedMesh = m_originalMesh;
            m_meshItem.BradazaGuid = m_originalGuid;

            AvatarItem avatarItem = m_meshItem.FindAvatarItem();
            if (avatarItem != null)
            {
                // need to remove any AI culling changes
                var allMorphableItems = avatarItem.MorphableManager.GetAllMorphableItems();
                foreach (var morph in allMorphableItems)
                {
                    morph.SetProjectionDirty();
                    morph.Refresh = true;
                    var job = morph.RefreshComponents(parentJobId);
                    job.mainThread = true;
                    job.OnJobFinally += (_b) =>
                    {
                        m_meshItem.RecalculateBounds(false);
                        if (m_meshItem == avatarItem.BodyManager.BaseFigure.Meshes.GetItemAtIndex<MeshItem>(0))
                        {
                            m_meshItem.DestroySnapshotTriangles();
                            avatarItem.AlphaMaskManager.ComputeAIMasks(false);
                        }
                    };
                }
            }
        }

        /// <summary>
        /// Copies every public setting into a new DecimationOptions message. CostScale is sent
        /// sparse: only vertices whose scale differs from the default become map entries keyed by
        /// vertex index, so scales [0, 2, 0] yield {1: 2}.
        /// </summary>
        public DecimationOptions ToProtobuf()
        {
            var options = new DecimationOptions();
            options.QuadricType = (DecimationOptions.Types.QuadricType)QuadricType;
            options.TriangleReduction = TriangleReduction;
            options.MaxCost = MaxCost;

            options.TriangleCullEnabled = TriangleCullEnabled;
            options.TriangleCullArea = TriangleCullArea;

            options.ObjectCullEnabled = ObjectCullEnabled;
            options.ObjectCullArea = ObjectCullArea;

            options.NormalTestEnabled = NormalTestEnabled;
            options.NormalTestAngle = NormalTestAngle;

            options.EdgeMovementEnabled = EdgeMovementEnabled;
            options.EdgeMovementScale = EdgeMovementScale;

            options.SeamMovementEnabled = SeamMovementEnabled;
            options.SeamMovementScale = SeamMovementScale;

            options.VertexWeldEnabled = VertexWeldEnabled;
            options.VertexWeldDistance = VertexWeldDistance;
            options.VertexWeldNormalTestAngle = VertexWeldNormalTestAngle;
            options.VertexWeldUvTestDist = VertexWeldUvTestDist;
            options.VertexWeldUv2TestDist = VertexWeldUv2TestDist;

            options.SpatialMergeEnabled = SpatialMergeEnabled;
            options.SpatialMergeDistance = SpatialMergeDistance;

            options.PreserveDetailEnabled = PreserveDetailEnabled;
            options.PreserveDetailExponent = PreserveDetailExponent;

            options.PreserveXAxisSymmetry = PreserveXAxisSymmetry;
            options.PreserveBoneWeightsEnabled = PreserveBoneWeightsEnabled;
            options.PreserveBoneWeightsScale = PreserveBoneWeightsScale;

            options.CostScale.Clear();
            // Without an original mesh, no cost scales are sent, and the map stays empty after the
            // Clear above.
            if (m_originalMesh != null)
            {
                for (int i = 0; i < m_originalMesh.vertexCount; i++)
                {
                    if (CostScale[i] != DEFAULT_COST_SCALE)
                    {
                        options.CostScale[i] = CostScale[i];
                    }
                }
            }

            options.TestOption = TestOption;

            return options;
        }

        /// <summary>
        /// Inverse of ToProtobuf. CostScale is rebuilt densely up to the original vertex count, so
        /// map {1: 2} over three vertices gives [0, 2, 0]. Keys at or past the vertex count are not
        /// copied, and with no original mesh the list is left empty.
        /// </summary>
        public void FromProtobuf(DecimationOptions options)
        {
            QuadricType = (int)options.QuadricType;
            TriangleReduction = options.TriangleReduction;
            MaxCost = options.MaxCost;

            TriangleCullEnabled = options.TriangleCullEnabled;
            TriangleCullArea = options.TriangleCullArea;

            ObjectCullEnabled = options.ObjectCullEnabled;
            ObjectCullArea = options.ObjectCullArea;

            NormalTestEnabled = options.NormalTestEnabled;
            NormalTestAngle = options.NormalTestAngle;

            EdgeMovementEnabled = options.EdgeMovementEnabled;
            EdgeMovementScale = options.EdgeMovementScale;

            SeamMovementEnabled = options.SeamMovementEnabled;
            SeamMovementScale = options.SeamMovementScale;

            VertexWeldEnabled = options.VertexWeldEnabled;
            VertexWeldDistance = options.VertexWeldDistance;
            VertexWeldNormalTestAngle = options.VertexWeldNormalTestAngle;
            VertexWeldUvTestDist = options.VertexWeldUvTestDist;
            VertexWeldUv2TestDist = options.VertexWeldUv2TestDist;

            SpatialMergeEnabled = options.SpatialMergeEnabled;
            SpatialMergeDistance = options.SpatialMergeDistance;

            PreserveDetailEnabled = options.PreserveDetailEnabled;
            PreserveDetailExponent = options.PreserveDetailExponent;

            PreserveXAxisSymmetry = options.PreserveXAxisSymmetry;
            PreserveBoneWeightsEnabled = options.PreserveBoneWeightsEnabled;
            PreserveBoneWeightsScale = options.PreserveBoneWeightsScale;

            if (m_originalMesh != null)
            {
                CostScale = new List<float>(m_originalMesh.vertexCount);

                for (int i = 0; i < m_originalMesh.vertexCount; ++i)
                {
                    if (options.CostScale.ContainsKey(i))
                    {
                        CostScale.Add(options.CostScale[i]);
                    }
                    else
                    {
                        CostScale.Add(DEFAULT_COST_SCALE);
                    }
                }
            }
            else
            {
                CostScale = new List<float>();
            }

            TestOption = options.TestOption;
        }

        /// <summary>
        /// Loads options from the Resources folder, trying in order a file named by the original
        /// GUID, then the parent compound's lower-cased region group when it is not "None", then
        /// "default". The first non-empty asset is parsed and applied via FromProtobuf. If no file
        /// is found, the current settings stay.
        /// </summary>
        public void FromSavedOptions()
        {
            string path = OptionsResourceFolder;

            // Resources.Load needs a path relative to a Resources folder with no extension, e.g.
            // "Bradaza/Resources/DecimationOptions" becomes "DecimationOptions".
            int rindex = path.LastIndexOf("Resources");
            int rdex = path.LastIndexOf('.');
            if (rindex != -1)
            {
                // Skips "Resources" and the slash after it. If the path has a dot, the substring
                // ends there so an extension is dropped.
                int i = rindex + "Resources".Length + 1;
                int length = rdex == -1 ? path.Length - i : rdex - i;
                path = path.Substring(rindex + "Resources".Length + 1, length);
            }
            else
            {
                // The path is then used unchanged, so Resources.Load receives the full folder
                // string.
                Debug.LogError("Unable to load DecimationOptions from non-resource folder " + OptionsResourceFolder);
            }
            List<string> revGUID = new List<string> { m_originalGuid };
            string revRegion = "None";

            // The region stays "None" without a parent compound, and then no region-specific file
            // is tried.
            if (m_meshItem.FindParentCompound() != null)
            {
                revRegion = m_meshItem.FindParentCompound().GetHELRegionGroup();
            }

            if (revRegion != "None")
            {
                revGUID.Add(revRegion.ToLower());
            }

            revGUID.Add("default");

            DecimationOptions decimationOptions = null;
            foreach (string _path in revGUID)
            {
                string _filePath = path + "/" + _path;
                TextAsset file = Resources.Load<TextAsset>(_filePath);
                if (file != null && file.bytes.Length > 0)
                {
                    decimationOptions = DecimationOptions.Parser.ParseFrom(file.bytes);
                    Debug.Log("Using saved decimation options " + _filePath + " for guid " + m_originalGuid + " and region " + revRegion.ToString().ToLower());
                }
                if (decimationOptions != null)
                {
                    break;
                }
            }
            if (decimationOptions != null)
            {
                FromProtobuf(decimationOptions);
            }
        }

        /// <summary>
        /// Writes the current options as binary protobuf to up to three .txt files in the options
        /// folder under Application.dataPath. The files are named by the original GUID, the
        /// lower-cased region group and "default", matching the names FromSavedOptions tries. Slots
        /// not selected, or a region that is not found, stay null and are skipped.
        /// </summary>
        public void ToSavedOptions(bool saveGUID, bool saveRegion, bool saveDefault)
        {
            var strings = new string[3];
            if (saveGUID)
            {
                strings[0] = OriginalGUID;
            }

            if (saveRegion)
            {
                string tag = "None";

                if (m_meshItem.FindParentCompound() != null)
                {
                    tag = m_meshItem.FindParentCompound().GetHELRegionGroup();
                    if (tag != "None")
                    {
                        strings[1] = tag.ToLower();
                    }
                }

                // Logged when region saving was requested but no region other than "None" was
                // found; the GUID and default files are still written.
                if (strings[1] == null)
                {
                    Debug.LogError("Failed to find region for saving decimation " + m_meshItem.name);
                }
            }

            if (saveDefault)
            {
                strings[2] = "default";
            }

            foreach (var name in strings)
            {
                if (!String.IsNullOrEmpty(name))
                {
                    // File.Create overwrites any existing file with that name and throws if the
                    // folder does not exist.
                    string filePath = Application.dataPath + "/" + OptionsResourceFolder + "/" + name + ".txt";
                    Debug.Log("Writing decimation options for " + m_meshItem.name + " to " + filePath);

                    using (var file = System.IO.File.Create(filePath))
                    {
                        ToProtobuf().WriteTo(file);
                    }
                }
            }
        }

        /// <summary>
        /// Sets every cost scale back to the default, one per original vertex, or empties the list
        /// when there is no original mesh.
        /// </summary>
        public void ResetCostScales()
        {
            if (m_originalMesh != null)
            {
                CostScale = new List<float>(m_originalMesh.vertexCount);

                for (int i = 0; i < m_originalMesh.vertexCount; ++i)
                {
                    CostScale.Add(DEFAULT_COST_SCALE);
                }
            }
            else
            {
                CostScale = new List<float>();
            }

        }
    }
}
