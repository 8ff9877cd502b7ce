using Bradaza.Serialization;
using Bradaza.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Bradaza.Asset
{
    /// <summary>
    /// This class manages the AI masks for the AvatarItem class.
    /// This class has been extracted from AvatarItem and is meant to be relational to same.
    /// 
    /// The AvatarManagerBase class provides reference to the AvatarItem class.
    /// This is for AI purpose only and should not be confused with the micro mesh functionality.
    /// There is a publicly exposed method that can be used if micro meshing is utilized.
    /// </summary>
    public class AlphaMaskManager : AvatarManagerBase
    {
        #region Events

        public delegate void injectmorphableevent();

        public event injectmorphableevent InjectMorphableCompleteEvent;
        #endregion

        /// <summary>
        /// Only AvatarItem-side code constructs this manager; the item passed here is the one every
        /// mask lookup reads through avatarItem.
        /// </summary>
        internal AlphaMaskManager(AvatarItem avatarItem) : base(avatarItem)
        {
        }


        private void BroadcastInjectMorphableCompleteEvent()
        {
            // Raising with no subscribers does nothing, because of the null-conditional invoke.
            InjectMorphableCompleteEvent?.Invoke();
        }


        /// <param name="copyMasks">This paramater is not used. Masks are always copied.</param>
        public void ComputeAIMasks(bool copyMasks = false)
        {
            // If the base figure is null, supress the computation step and clear the ai dirty flags.
            if (avatarItem.BodyManager.BaseFigure == null)
            {
                // Clearing the dirty flag here stops the same request from being retried every
                // update while no base figure exists.
                avatarItem.SetAiMasksDirty(false);
                return;
            }

            // The mode is read before the masks are built, but the masks are always rebuilt first,
            // because culling samples the _AlphaTex that ComputeAIMasksInternal writes.
            PokethroughPreventionMode pokePrevMode = FeatureDetection.GetPokethroughPreventionMode();
            ComputeAIMasksInternal();

            switch (pokePrevMode)
            {
                case PokethroughPreventionMode.Cull:
                    // Culling replaces the renderer's mesh with a trimmed copy and keeps a
                    // snapshot of the original triangles.
                    ComputeCullableAITris();
                    break; ;
                case PokethroughPreventionMode.AlphaTest:
                default:

                    // Alpha testing needs the full triangle set, so any triangles cut by an
                    // earlier cull pass are put back from the snapshot.
                    MeshItem meshItem = avatarItem.BodyManager.BaseFigure.Meshes.GetItemAtIndex<MeshItem>(0);

                    // May be null if micro mesh has been applied.
                    if (meshItem.HasSnapshotTriangles())
                    {
                        // critically important to set the triangle restore 
                        meshItem.RestoreTriangles();
                        // The snapshot is dropped after restoring, so a later cull pass starts
                        // from a fresh snapshot.
                        meshItem.DestroySnapshotTriangles();
                    }

                    break;

            }


        }

        /// <summary>
        /// Only direct and nested children of the base figure are asked for masks, and items with
        /// no head mask add nothing.
        /// </summary>
        private List<Texture2D> GatherHeadMasks()
        {
            List<Texture2D> texList = new List<Texture2D>();

            foreach (CompoundItem citem in avatarItem.HelGraph.GetAllChildren(avatarItem.BodyManager.BaseFigure.BradazaInstanceId))
            {
                if (citem.AIHeadMask != null)
                    texList.Add(citem.AIHeadMask);
            }

            return texList;
        }

        private List<Texture2D> GatherBodyMasks()
        {
            List<Texture2D> texList = new List<Texture2D>();

            foreach (CompoundItem citem in avatarItem.HelGraph.GetAllChildren(avatarItem.BodyManager.BaseFigure.BradazaInstanceId))
            {
                if (citem.AIBodyMask != null)
                    texList.Add(citem.AIBodyMask);
            }

            return texList;
        }

        /// <summary>
        /// Collects masks that clothing assigns to one mesh part by its GUID. Null entries in a
        /// child's map are skipped, so an empty list means nothing covers that part.
        /// </summary>
        private List<Texture2D> GatherAIMasksForSubmesh(string submeshId)
        {
            List<Texture2D> texList = new List<Texture2D>();

            foreach (CompoundItem citem in avatarItem.HelGraph.GetAllChildren(avatarItem.BodyManager.BaseFigure.BradazaInstanceId))
            {
                if (citem.AISubmeshTextureMap.TryGetValue(submeshId, out Texture2D mask))
                {
                    if (mask != null)
                        texList.Add(mask);
                }
            }

            return texList;
        }

        /// <summary>
        /// This pauses and uses the last computed AI mask.
        /// </summary>
        internal void PauseComputeAIMasks()
        {
            _aiComputeFrozen = true;
        }

        internal void UnpauseComputeAIMasks()
        {
            _aiComputeFrozen = false;
        }

        /// <summary>
        /// Zero or below falls back to the platform's preferred mask size. Any positive value is
        /// used as the square output size.
        /// </summary>
        internal int MaxAIMaskDimension = 0;
        private bool _aiComputeFrozen = false;

        private Dictionary<string, bool> _aiTextureIsReadable = new Dictionary<string, bool>();

        private void ComputeAIMasksInternal()
        {
            if (avatarItem.BodyManager.BaseFigure == null)
                return;

            if (avatarItem.BodyManager.BaseFigure.Meshes == null)
                return;

            if (avatarItem.BodyManager.BaseFigure.Meshes.Count <= 0)
                return;

            // While frozen, the dirty flag stays set and the material keeps its last mask, so
            // unpausing and calling again applies the change that was skipped.
            if(_aiComputeFrozen)
            {
                // We are in a scen where we don't want to compute AI mask changes yet, but did not miss the call to gather.
                return;
            }

            // The flag is cleared before any work, so a part that is skipped or warned about below
            // is not retried until something marks the masks dirty again.
            avatarItem.SetAiMasksDirty(false);


            var useCompression = FeatureDetection.SupportsRuntimeCompression() && FeatureDetection.GetPreferredDynamicTextureCompression();

            MeshItem meshItem = avatarItem.BodyManager.BaseFigure.Meshes.GetItemAtIndex<MeshItem>(0);

            // The combined mask is always rendered square, maxDimension by maxDimension. For
            // example, 1024 gives a 1024x1024 target whatever the source mask sizes are.
            int maxDimension = MaxAIMaskDimension <= 0 ? FeatureDetection.GetPreferredTextureMaskMaxSize() : MaxAIMaskDimension;
            TextureFormat targetTextureFormat = TextureFormat.ARGB32;

            //read this for r8 background info https://forum.unity.com/threads/builtin-shaders-needed-for-porting-3-5-0-386.430585/

            RenderTextureFormat rtex = RenderTextureFormat.ARGB32;
        

            bool useGrayscaleTex = false;

            bool useCopyTextureExtension = false;

            bool supportsCopyRT2T = FeatureDetection.SupportsCopyTextureRTToTexture();
            bool supportsCopyTex = FeatureDetection.SupportsCopyTexture();
            bool supportsR8 = FeatureDetection.GPUSupportsR8();

            bool supportsFastReadableCheck = FeatureDetection.SupportsFastTextureIsReadable(false);

         

            // With R8 support and both copy paths available, a single-channel texture can be
            // copied straight from the GPU. Compression is dropped for that path, since the copy
            // cannot produce a compressed format.
            if (supportsR8)
            {
                // note that when runtime compression is turned off our output textures are non power of 2 if we run pixel checks, which results in a warning. It's boolean but not of apparent visual bump.
                if (supportsCopyTex)
                {
                    if (supportsCopyRT2T)
                    {
                        useCompression = false;
                    }
                }
            }

            if (!useCompression)
            {
                // R8 output is chosen only when every GPU copy path exists. Otherwise,
                // uncompressed RGB24 is read back.
                if (supportsR8 && supportsCopyTex != false && supportsCopyRT2T != false)
                {
                    targetTextureFormat = TextureFormat.R8;
                    rtex = RenderTextureFormat.R8;
                    useGrayscaleTex = true;
                }
                else
                {
                    targetTextureFormat = TextureFormat.RGB24;
                }
            }
            else
            {
                targetTextureFormat = TextureFormat.RGB24;

                // We pass one texture of the target type instead of the renderTextureFormat to avoid inducing slower styles.
                if (!supportsCopyTex)
                    useGrayscaleTex = false;
                else
                    useGrayscaleTex = supportsCopyRT2T;

                // On the compressed path, a grayscale copy needs a four-channel target, so ARGB32
                // replaces RGB24.
                if (useGrayscaleTex)
                {
                    targetTextureFormat = TextureFormat.ARGB32;
                }
            }


            // Submesh GUIDs must be known before the head and body GUID comparisons below can
            // match.
            avatarItem.BodyManager.BaseFigure.AutoDiscoverSubmeshGuids();


            for (int i = 0; i < meshItem.SubmeshMap.Count; i++)
            {
                SubmeshMapRecord overlayMetaData = meshItem.SubmeshMap.FromSlot(i);

                string subMeshId = overlayMetaData.GUID;

                List<Texture2D> texList = GatherAIMasksForSubmesh(subMeshId);

                // The head and body parts also receive the whole-head or whole-body masks on top
                // of any masks aimed at their own GUID.
                if (subMeshId == avatarItem.BodyManager.BaseFigure.AIHeadSubmeshGuid)
                    texList.AddRange(GatherHeadMasks());

                else if (subMeshId == avatarItem.BodyManager.BaseFigure.AIBodySubmeshGuid)
                    texList.AddRange(GatherBodyMasks());


                Material injectMat = avatarItem.BodyManager.BaseFigure.GetMaterialAtSubmeshId(subMeshId);

                RenderTexture rtex_container = null;

                Texture2D t2d = null;

                Texture2D existingAlpha = null;

                // When this is called to the second time, or when micro mesh has been applied, we store a reference to the existing _AlphaTex
                if (injectMat != null && injectMat.HasProperty("_AlphaTex"))
                {
                    existingAlpha = injectMat.GetTexture("_AlphaTex") as Texture2D;
                }


                if (existingAlpha != null)
                {

                    bool existingAlphaTexIsReadable = false;

                    if (supportsFastReadableCheck)
                    {
                        existingAlphaTexIsReadable = TextureUtilities.IsReadable(existingAlpha);
                    }
                    else
                    {
                        // Without a fast check, readability is known only from what this manager
                        // recorded on an earlier pass. An unknown part counts as unreadable, so
                        // its texture gets replaced.
                        if(!_aiTextureIsReadable.TryGetValue(subMeshId,out existingAlphaTexIsReadable))
                        {
                            existingAlphaTexIsReadable = false;
                        }
                    }

                    // An existing texture is reused as the copy destination only if it is readable
                    // and already in the target format. Otherwise it is destroyed, and a new one
                    // is made.
                    if (!existingAlphaTexIsReadable || targetTextureFormat !=  existingAlpha.format)
                    {
                        if (!Application.isPlaying)
                        {
                            UnityEngine.Object.DestroyImmediate(existingAlpha);
                        }
                        else
                        {
                            UnityEngine.Object.Destroy(existingAlpha);
                        }

                        existingAlpha = null;
                    }


                    if (!supportsFastReadableCheck)
                    {
                        // useCopyTextureExtension is false in this method, so this always records
                        // the part as readable for the next pass.
                        _aiTextureIsReadable[subMeshId] = !useCopyTextureExtension;
                    }

                }

                if (texList.Count <= 0)
                {
                    // Parts with no masks are recorded as null. Their material slot is also
                    // cleared further down.
                    avatarItem.BodyManager.BaseFigure.AISubmeshTextureMap[subMeshId] = null;
                }
                else
                {


                    // Without a material there is nothing to apply the masks to.
                    if (injectMat == null)
                    {
                        Debug.LogWarning("Unable to locate ai material");
                        continue;
                    }

                    if (!injectMat.HasProperty("_AlphaTex"))
                    {
                        // Do not apply masks, as we do not have a shader that supports them.
                        Debug.LogWarning("Attempting to use alpha testing on avatar but skin material does not have _AlphaTex slot for: " + avatarItem.name + " mat: " + injectMat.name);
                        continue;
                    }

                    // Must use runtime overlay if render texture is to have mipmaps. 
                    // gl_thread issues may be encoutered.
                 rtex_container = TextureUtilities.OverlayArrayOfTexturesGPU(texList.ToArray(),
                      "Unlit/AlphaCombiner", false, null, rtex, null, maxDimension, true
                      ,maxDimension//target.width
                      ,maxDimension//target.height
                      );

                    // R8 and Alpha8 are equivelant.
                 t2d = TextureUtilities.ConvertFromRenderTexture(rtex_container, targetTextureFormat, useCopyTextureExtension, useGrayscaleTex, true, existingAlpha);

                    //Shrink if possible to the material max.
                    if (maxDimension > 0 && t2d.width > maxDimension && useGrayscaleTex == false)
                    {
                        Texture2D qs = TextureUtilities.QuickScale(t2d, maxDimension, maxDimension,targetTextureFormat,false);
                        if (Application.isPlaying)
                            UnityEngine.Object.Destroy(t2d);
                        else
                            UnityEngine.Object.DestroyImmediate(t2d);

                        t2d = qs;
                    }

                    t2d.name = "AvatarItem:AlphaInjection:" + subMeshId;

                    // The render texture is released and destroyed on every pass. Otherwise each
                    // recompute would leak GPU memory.
                    rtex_container.Release();
                    if (!Application.isPlaying)
                        UnityEngine.Object.DestroyImmediate(rtex_container);
                    else
                        UnityEngine.Object.Destroy(rtex_container);

                    rtex_container = null;
                }

                // No injections attached, and we have a material to set it on, then replace it with a null
                if (injectMat != null && injectMat.HasProperty("_AlphaTex"))
                {
                    // With no new mask, the old texture is destroyed here, because SetTexture
                    // below would otherwise orphan it.
                    if (t2d == null && existingAlpha != null)
                    {
                        if (!Application.isPlaying)
                        {
                            UnityEngine.Object.DestroyImmediate(existingAlpha);
                        }
                        else
                        {
                            UnityEngine.Object.Destroy(existingAlpha);
                        }

                        existingAlpha = null;
                    }

                    injectMat.SetTexture("_AlphaTex", t2d);
                }
                else
                {
                    if (injectMat == null)
                    {
                        Debug.LogWarning("Unable to locate ai material");
                    }
                }
                t2d = null;

            }
        }

        /// <summary>
        /// This requires a base figure with at least one mesh, because it reads mesh 0 without
        /// checking.
        /// </summary>
        internal void ComputeCullableAITris()
        {
            Debug.Log("Culling AI polys");

            // We can only cull on the Alpha Data, since our body textures are materially opaque.
            MeshItem meshItem = avatarItem.BodyManager.BaseFigure.Meshes.GetItemAtIndex<MeshItem>(0);

            // Restoring before snapshotting makes the snapshot hold the full triangle set, even if
            // an earlier cull already trimmed the mesh.
            meshItem.RestoreTriangles();
            meshItem.SnapshotTriangles();

            avatarItem.BodyManager.BaseFigure.AutoDiscoverSubmeshGuids();

            for (int i = 0; i < meshItem.SubmeshMap.Count; i++)
            {

                SubmeshMapRecord overlayMetaData = meshItem.SubmeshMap.FromSlot(i);
                string subMeshId = overlayMetaData.GUID;
                int subMeshSlot = overlayMetaData.Slot;

                List<Texture2D> texList = GatherAIMasksForSubmesh(subMeshId);

                if (subMeshId == avatarItem.BodyManager.BaseFigure.AIHeadSubmeshGuid)
                    texList.AddRange(GatherHeadMasks());

                else if (subMeshId == avatarItem.BodyManager.BaseFigure.AIBodySubmeshGuid)
                    texList.AddRange(GatherBodyMasks());



                Material injectMat = avatarItem.BodyManager.BaseFigure.GetMaterialAtSubmeshId(subMeshId);

                string shaderTexSlot = "_AlphaTex";
                // Parts with no material, whose shader has no _AlphaTex, or that have no mask
                // texture assigned, keep all their triangles.
                if (injectMat == null || !injectMat.HasProperty(shaderTexSlot))
                {
                    continue;
                }

                Texture2D compTex = injectMat.GetTexture(shaderTexSlot) as Texture2D;

                if (compTex == null)
                    continue;

                // A readable ARGB32 copy is needed here, because GetPixels fails on GPU-only
                // textures such as the R8 output.
                compTex = TextureUtilities.GetReadableTexture(compTex, TextureFormat.ARGB32, true, false, false, true);

                Mesh original = meshItem.GetMeshComponent();

                // The shared mesh itself is not edited. A copy is trimmed and assigned, so the
                // original stays intact for RestoreTriangles.
                Mesh cpy = UnityEngine.Object.Instantiate(original);

                Vector3[] vertices = cpy.vertices;
                Vector2[] uvs = cpy.uv;

                //Assumptions: Full feature baseFigure with single submesh mapping to AI.

                // We are dealing with alpha clipping for our consumers, so remove triangles.
                List<int> tris = cpy.GetTriangles(subMeshSlot).ToList();

                Color[] pixels = compTex.GetPixels();


                Debug.Log("Mesh is: " + cpy.name + " mat: " + injectMat.name + " verts: " + vertices.Length.ToString() + " tris: " + (tris.Count / 3).ToString() + " pixels: " + pixels.Count().ToString());

                int tWid = compTex.width;
                int tHei = compTex.height;

                int triSize = tris.Count;

                // Walking backwards from the last triangle keeps the earlier indices valid while
                // RemoveRange shifts the list.
                for (int k = triSize - 3; k >= 0; k -= 3)
                {



                    int g1 = tris[k];
                    int g2 = tris[k + 1];
                    int g3 = tris[k + 2];



                    Color gpx = GetColorAtUV(uvs[g1], pixels, tWid, tHei);
                    Color gpx2 = GetColorAtUV(uvs[g2], pixels, tWid, tHei);
                    Color gpx3 = GetColorAtUV(uvs[g3], pixels, tWid, tHei);


                    // A triangle is removed only when all three corners sample dark, below 0.5 in
                    // every channel. A triangle with one visible corner stays whole.
                    if (gpx.r < 0.5f && gpx.g < 0.5f && gpx.b < 0.5f &&
                        gpx2.r < 0.5f && gpx2.g < 0.5f && gpx2.b < 0.5f &&
                        gpx3.r < 0.5f && gpx3.g < 0.5f && gpx3.b < 0.5f)
                    {
                        tris.RemoveRange(k, 3);


                    }
                }

                cpy.SetTriangles(tris.ToArray(), (int)subMeshSlot);
                meshItem.SMR.sharedMesh = cpy;


            }
        }

        /// <summary>
        /// Nearest-pixel lookup with wrapping UVs. For example, u=1.25 on a 512-wide texture gives
        /// x=(int)(0.25*512)=128.
        /// </summary>
        private Color GetColorAtUV(Vector2 uv, Color[] pixels, int width, int height)
        {
            {
                int x = (int)(Mathf.Repeat(uv.x, 1) * width);
                int y = (int)(Mathf.Repeat(uv.y, 1) * height);

                int slot = y * width + x;
                // Only indices past the end are caught. UV 1.0 wraps to 0 through Repeat, so a
                // negative slot cannot arise here.
                if (slot >= pixels.Count())
                {
                    Debug.LogWarning("Slot is out of range: " + slot + " pixels: " + pixels.Count() + " width: " + width + " height: " + height);

                    // White counts as visible, so a triangle with a sample out of range is never
                    // culled.
                    return Color.white;
                }
                return pixels[slot];
            }
        }
    }
}
