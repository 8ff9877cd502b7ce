/*
 * Caches graphics and platform capabilities in static fields and turns them into texture-format
 * and texture-size choices. Init must run first: it queries SystemInfo for compressed-format
 * support, maximum texture size and copy-texture support, and until it runs the matching getters
 * report false, 0 or None. The render-pipeline checks find RenderPipelineManager.currentPipeline
 * by reflection and test its ToString text. Each pipeline answer is kept in a nullable field that
 * is recomputed only when refresh is true. The preferred format and size methods combine the
 * cached format flags, the mobile flag, graphics memory and a stored preference, while the toggles
 * hold settings that other code reads back.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using Bradaza.Core;

namespace Bradaza.Utils
{
    public class FeatureDetection
    {
        /// <summary>
        /// SRC is the fallback that GetPreferredTextureFormat returns when no compressed format is
        /// supported; the other members name compressed formats.
        /// </summary>
        public enum PREFERRED_TEXTURE_FORMAT { SRC = 1, DXT1 = 2, ETC1 = 3, PVR = 4, DXT5 = 5, ETC2 = 6 }

        /// <summary>
        /// Init is the only writer of these five flags. Before it runs they stay false, so
        /// GetPreferredTextureFormat falls through to SRC.
        /// </summary>
        protected static bool _supportsPowerVR = false;
        protected static bool _supportsETC2 = false;
        protected static bool _supportsETC1 = false;
        protected static bool _supportsDXT5 = false;
        protected static bool _supportsDXT1 = false;

        protected static bool _supportsCompression = false;
        /// <summary>
        /// Null means not yet computed. SupportsFastTextureIsReadable fills it, and
        /// ToggleFastTextureIsReadable overwrites it directly.
        /// </summary>
        protected static bool? _supportsFastTextureIsReadable = null;

        /// <summary>
        /// Stays 0 until Init copies SystemInfo.maxTextureSize.
        /// </summary>
        protected static int _maxTextureSize = 0;

        /// <summary>
        /// Holds flags that the SupportsCopyTexture methods test bit by bit. While it is still None
        /// before Init, they all report false.
        /// </summary>
        protected static CopyTextureSupport _copyTextureSupport = CopyTextureSupport.None;

        protected static bool _compressDynamicTextures = true;

        /// <summary>
        /// Once _isMobileSet is true, IsMobile returns _isMobile without asking Application again.
        /// This holds whether the value came from ForceIsMobile or from the first IsMobile call.
        /// </summary>
        protected static bool _isMobileSet = false;
        protected static bool _isMobile = false;

        protected static bool _decalsUseNormals = true;

        /// <summary>
        /// Each stays null until its Is... method first runs, then holds that answer until a call
        /// passes refresh as true.
        /// </summary>
        protected static bool? _isSRP = null;
        protected static bool? _isURP = null;
        protected static bool? _isHDRP = null;
        protected static bool? _isLegacyPipeline = null;

        /// <summary>
        /// Both start false, and Init turns both on, overwriting any earlier toggle.
        /// </summary>
        protected static bool _autoReplaceLegacyShadersWithHDRP = false;
        protected static bool _autoReplaceLegacyShadersWithURP = false;

        protected static PokethroughPreventionMode _pokethroughPreventionMode = PokethroughPreventionMode.AlphaTest;

        public static PokethroughPreventionMode GetPokethroughPreventionMode()
        {
            return _pokethroughPreventionMode;
        }
        public static void SetPokethroughPreventionMode(PokethroughPreventionMode mode)
        {
            _pokethroughPreventionMode = mode;
        }

        public static void ToggleDecalsUseNormals(bool enabled)
        {
            _decalsUseNormals = enabled;
        }

        public static bool GetDecalsUseNormals()
        {
            return _decalsUseNormals;
        }

        /// <summary>
        /// Any non-null pipeline string counts as SRP, so a custom scriptable pipeline qualifies as
        /// well as URP and HDRP.
        /// </summary>
        public static bool IsSRP(bool refresh = false)
        {
            // already called and not refreshing
            if (!refresh && _isSRP != null)
                return (bool)_isSRP;            

            var s = GetRenderPipeline();
            _isSRP = s != null;            
            return (bool)_isSRP;
        }


        public static bool IsHDRP(bool refresh = false)
        {
            // already called and not refreshing
            if (!refresh && _isHDRP != null)
                return (bool)_isHDRP;

            // Passing refresh along recomputes the SRP cache too. When there is no SRP, the answer
            // is false without a second reflection lookup.
            if (!IsSRP(refresh))
            {
                _isHDRP = false;
            }
            else
            {
                var s = GetRenderPipeline();
                // This is a substring test on the pipeline's ToString text, so any text containing
                // this name matches.
                _isHDRP = s != null && s.Contains("HDRenderPipeline");
            }
            return (bool)_isHDRP;
        }


        public static bool IsURP(bool refresh = false)
        {
            // already called and not refreshing
            if (!refresh && _isURP != null)
                return (bool)_isURP;

            if (!IsSRP(refresh))
            {
                _isURP = false;
            }
            else
            {
                var s = GetRenderPipeline();
                // Uses the same substring test as IsHDRP, with the URP name instead.
                _isURP = s != null  && s.Contains("UniversalRenderPipeline");
            }
            return (bool)_isURP;
        }

        public static bool IsLegacyPipeline(bool refresh = false)
        {
            // already called and not refreshing
            if (!refresh && _isLegacyPipeline != null)
                return (bool)_isLegacyPipeline;

            // returns false for URP and HDRP, built in renderer or custom pipe
            _isLegacyPipeline = !IsSRP();
            return (bool)_isLegacyPipeline;
        }
        public static bool IsBuiltinRenderPipeline(bool refresh = false)
        {
            return IsLegacyPipeline(refresh);
        }

        /// <summary>
        /// The type is looked up by name, so the method returns null instead of failing when
        /// neither namespace has RenderPipelineManager. A missing currentPipeline property or a
        /// null current pipeline also gives null, which IsSRP reads as no scriptable pipeline.
        /// </summary>
        public static string GetRenderPipeline()
        {
            // Unity 7.3.1 or newer (https://blogs.unity3d.com/2019/11/15/srp-1-0-release-what-you-need-to-know/)
            var renderPipelineManager = Type.GetType("UnityEngine.Rendering.RenderPipelineManager, UnityEngine");

            // pre-7.3.1
            if (renderPipelineManager == null)
            {
                // This fallback name is tried only when the first lookup finds no type.
                renderPipelineManager = Type.GetType("UnityEngine.Experimental.Rendering.RenderPipelineManager, UnityEngine");
                if (renderPipelineManager == null)
                {
                    return null;
                }
            }

            var p = renderPipelineManager.GetProperty("currentPipeline",
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);

            if (p == null)
            {
                return null;
            }

            var currPipeline = p.GetValue(null, null);
            if (currPipeline == null)
            {
                return null;
            }

            // Callers get the object's ToString text, not its type, so IsHDRP and IsURP match on
            // that text.
            var typS = currPipeline.ToString();

            return typS;
        }

        public static void ToggleShaderSwapToHDRP(bool enable)
        {
            _autoReplaceLegacyShadersWithHDRP = enable;
        }

        /// <summary>
        /// Both the toggle and an HDRP pipeline are required. Init sets the toggle, so after Init
        /// this follows IsHDRP alone unless ToggleShaderSwapToHDRP(false) is called.
        /// </summary>
        public static bool ShouldReplaceShaderWithHDRP()
        {
            return _autoReplaceLegacyShadersWithHDRP && IsHDRP();
        }

        public static void ToggleShaderSwapToURP(bool enable)
        {
            _autoReplaceLegacyShadersWithURP = enable;
        }

        public static bool ShouldReplaceShaderWithURP()
        {
            return _autoReplaceLegacyShadersWithURP && IsURP();
        }

        /// <summary>
        /// Also sets _isMobileSet, so from then on IsMobile returns this value instead of
        /// Application.isMobilePlatform.
        /// </summary>
        public static void ForceIsMobile(bool isMobile)
        {
            _isMobileSet = true;
            _isMobile = isMobile;
        }

        /// <summary>
        /// Every cached getter reads values set here. Calling Init again recomputes them and
        /// overwrites earlier calls to ToggleFastTextureIsReadable, ToggleShaderSwapToHDRP and
        /// ToggleShaderSwapToURP.
        /// </summary>
        internal static void Init()
        {
            _supportsPowerVR = _GPUSupportsPowerVR();
            _supportsETC2 = _GPUSupportsETC2();
            _supportsETC1 = _GPUSupportsETC1();
            _supportsDXT5 = _GPUSupportsDXT5();
            _supportsDXT1 = _GPUSupportsDXT1();
            // This must stay after the DXT1 line. _SupportsRuntimeCompression reads the cached
            // flag through GPUSupportsDXT1, so swapping the two lines would make compression
            // report false after the first Init.
            _supportsCompression = _SupportsRuntimeCompression();
            _maxTextureSize = _GPUMaxTextureSize();
            _copyTextureSupport = SystemInfo.copyTextureSupport;
            // Because refresh is true, the field is recomputed here and ends up false.
            _supportsFastTextureIsReadable = SupportsFastTextureIsReadable(true);

            ToggleShaderSwapToHDRP(true);
            ToggleShaderSwapToURP(true);
        }

        protected static bool _GPUSupportsPowerVR()
        {
            return SystemInfo.SupportsTextureFormat(UnityEngine.TextureFormat.PVRTC_RGBA4);
        }

        protected static bool _GPUSupportsETC2()
        {
            return SystemInfo.SupportsTextureFormat(UnityEngine.TextureFormat.ETC2_RGBA8);
        }

        protected static bool _GPUSupportsETC1()
        {
            return SystemInfo.SupportsTextureFormat(UnityEngine.TextureFormat.ETC_RGB4);
        }

        protected static bool _GPUSupportsDXT5()
        {
            return SystemInfo.SupportsTextureFormat(UnityEngine.TextureFormat.DXT5);
        }

        protected static bool _GPUSupportsDXT1()
        {
            return SystemInfo.SupportsTextureFormat(UnityEngine.TextureFormat.DXT1);
        }

        /// <summary>
        /// Reads the cached DXT1 flag rather than SystemInfo, so its result depends on where it is
        /// called within Init.
        /// </summary>
        protected static bool _SupportsRuntimeCompression()
        {
            return GPUSupportsDXT1();
        }

        protected static int _GPUMaxTextureSize()
        {
            return SystemInfo.maxTextureSize;
        }

        public static bool GPUSupportsPowerVR()
        {
            return _supportsPowerVR;
        }

        public static bool GPUSupportsETC2()
        {
            return _supportsETC2;
        }

        public static bool GPUSupportsETC1()
        {
            return _supportsETC1;
        }

        public static bool GPUSupportsDXT5()
        {
            return _supportsDXT5;
        }

        public static bool GPUSupportsDXT1()
        {
            return _supportsDXT1;
        }

        public static bool SupportsRuntimeCompression()
        {
            return _supportsCompression;
        }

        public static int GPUMaxTextureSize()
        {
            return _maxTextureSize;
        }

        /// <summary>
        /// Not cached: it asks SystemInfo on every call and needs R8 support both as a render
        /// texture and as a texture format.
        /// </summary>
        public static bool GPUSupportsR8()
        {
            return SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.R8) && SystemInfo.SupportsTextureFormat(UnityEngine.TextureFormat.R8);
        }

        /// <summary>
        /// Only the macOS player or editor on an OpenGL ES 2, OpenGL ES 3 or OpenGL Core device
        /// gets false. Every other platform and device, Windows included, gets true.
        /// </summary>
        public static bool SupportsConvertTexture()
        {
            GraphicsDeviceType d = SystemInfo.graphicsDeviceType;

            bool use_convert_texture = true;
            bool no_convert_platform = (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor);
            bool no_convert_windows = (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor);

            if (no_convert_platform)
            {
                switch (d)
                {
                    // openGLES offten fails during ConvertTexture
                    case UnityEngine.Rendering.GraphicsDeviceType.OpenGLES2: // 8
                    case UnityEngine.Rendering.GraphicsDeviceType.OpenGLES3: // 11
                    case UnityEngine.Rendering.GraphicsDeviceType.OpenGLCore: // 17
                        use_convert_texture = false;
                        break;
                }
            }
            else if (no_convert_windows)
            {
                // there are none yet but we can put them here should we discover any issues
            }

            return use_convert_texture;
        }

        /// <summary>
        /// Non-Windows platforms always get false. On Windows, true means Init found at least one
        /// copy-texture capability.
        /// </summary>
        public static bool SupportsCopyTexture()
        {
            bool is_windows = (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor);

            if (!is_windows)
            {
                return false;
            }

            return _copyTextureSupport != CopyTextureSupport.None;
        }

        /// <summary>
        /// A bit test on the cached flags that, unlike SupportsCopyTexture, does not check the
        /// platform. Before Init, both this and SupportsCopyTextureDifferentTypes return false.
        /// </summary>
        public static bool SupportsCopyTextureRTToTexture()
        {
            return (_copyTextureSupport & CopyTextureSupport.RTToTexture) == CopyTextureSupport.RTToTexture;
        }

        public static bool SupportsCopyTextureDifferentTypes()
        {
            return (_copyTextureSupport & CopyTextureSupport.DifferentTypes) == CopyTextureSupport.DifferentTypes;
        }

        public static bool SupportsFastTextureIsReadable(bool refresh = false)
        {
            // already called and not refreshing
            if (!refresh && _supportsFastTextureIsReadable != null)
                return (bool)_supportsFastTextureIsReadable;

            // there is no guarantee that SetPixels works correctly when a texture is read/write enabled, so it is disabled
            _supportsFastTextureIsReadable = false;

            // Every computation stores false, so this returns true only after
            // ToggleFastTextureIsReadable(true), and Init's refresh call clears such a toggle.
            return (bool)_supportsFastTextureIsReadable;
        }

        public static void ToggleFastTextureIsReadable(bool flag)
        {
            _supportsFastTextureIsReadable = flag;
        }

        public static bool IsMobile()
        {
            // cached
            if (_isMobileSet)
                return _isMobile;

            // The first call caches the platform answer for the rest of the run, and only
            // ForceIsMobile changes it afterwards.
            _isMobileSet = true;
            _isMobile = Application.isMobilePlatform;
            return _isMobile;
        }

        protected static bool? _isIOS = null;
        /// <summary>
        /// Computed once and then cached, with no refresh option.
        /// </summary>
        public static bool isIOS()
        {
            // already called
            if (_isIOS != null)
                return (bool)_isIOS;

            _isIOS = Application.platform == RuntimePlatform.IPhonePlayer;

            return (bool)_isIOS;
        }

        /// <summary>
        /// Mobile PVR support wins first; otherwise the order is DXT5, PVR, ETC2, ETC1, DXT1. For
        /// example, a desktop GPU supporting both DXT5 and PVR gets DXT5, while a mobile one
        /// supporting both gets PVR. If called before Init, every flag is false, so it logs the
        /// warning and returns SRC.
        /// </summary>
        public static PREFERRED_TEXTURE_FORMAT GetPreferredTextureFormat()
        {
            if (FeatureDetection.IsMobile() && GPUSupportsPowerVR())
            {
                return PREFERRED_TEXTURE_FORMAT.PVR;
            }
            else if (GPUSupportsDXT5())
            {
                return PREFERRED_TEXTURE_FORMAT.DXT5;
            }
            else if (GPUSupportsPowerVR())
            {
                return PREFERRED_TEXTURE_FORMAT.PVR;
            }
            else if (GPUSupportsETC2())
            {
                return PREFERRED_TEXTURE_FORMAT.ETC2;
            }
            else if (GPUSupportsETC1())
            {
                return PREFERRED_TEXTURE_FORMAT.ETC1;
            }
            else if (GPUSupportsDXT1())
            {
                return PREFERRED_TEXTURE_FORMAT.DXT1;
            }

            UnityEngine.Debug.LogWarning("No GPU compression format found, we need to add a new format, device: " + SystemInfo.deviceName + " gpu: " + SystemInfo.graphicsDeviceName);
            return PREFERRED_TEXTURE_FORMAT.SRC;
        }

        /// <summary>
        /// On mobile, 2048 MB of graphics memory gives 1024 and 512 MB gives 512. On desktop, 8192
        /// MB gives 0, 2048 MB gives 2048, and 512 MB keeps the 1024 default. The mask and decal
        /// size methods treat 0 as no set size and replace it with 1024 and 2048.
        /// </summary>
        public static int GetPreferredTextureMaxSize()
        {
            int gpu_mem = UnityEngine.SystemInfo.graphicsMemorySize;
            int size = 1024;
            if (FeatureDetection.IsMobile())
            {
                if (gpu_mem >= 1024)
                    size = 1024;
                else
                    size = 512;
            }
            else
            {
                if (gpu_mem >= 4096)
                    size = 0;
                else if (gpu_mem >= 1024)
                    size = 2048;
            }

            var max = Preferences.bradaza_preferences_get_texture_max_size();

            // A stored maximum of 0 or less leaves the size alone. Because size > max is never
            // true for size 0, a desktop 0 stays 0 even under a 1024 cap, while a 2048 result
            // under that cap becomes 1024.
            if (max > 0 && size > max)
                size = max;

            return size;
        }

        public static void OverridePreferredTextureMaxSize(int preferredTextureMaxSize)
        {
            Preferences.bradaza_preferences_set_texture_max_size(preferredTextureMaxSize);
        }

        /// <summary>
        /// Halves anything above 512, then caps at 1024 and maps 0 to 1024. So 2048 gives 1024,
        /// 1024 gives 512, 512 stays 512, and 0 gives 1024.
        /// </summary>
        public static int GetPreferredTextureMaskMaxSize()
        {
            int size = GetPreferredTextureMaxSize();
            if (size > 512)
                size /= 2;

            if (size > 1024 || size == 0)
                size = 1024;

            return size;
        }

        /// <summary>
        /// Zero or negative values, and anything above 2048, become 2048, while 1024 and 512 pass
        /// through.
        /// </summary>
        public static int GetPreferredTextureDecalMaxSize()
        {
            int size = GetPreferredTextureMaxSize();

            if (size <= 0 || size > 2048)
                size = 2048;

            return size;
        }

        /// <summary>
        /// Chosen by the mobile flag alone, not by graphics memory or preferences.
        /// </summary>
        public static int GetPreferredTextureThumbnailMaxSize()
        {
            if (FeatureDetection.IsMobile())
            {
                return 512;
            }
            else
            {
                return 1024;
            }
        }

        public static int GetPreferredSlabIconSize()
        {
            if (FeatureDetection.IsMobile())
            {
                return 128;
            }
            else
            {
                return 256;
            }
        }

        /// <summary>
        /// Only stored here; in this class nothing but the getter reads it.
        /// </summary>
        public static void PreferDynamicTextureCompression(bool enable)
        {
            _compressDynamicTextures = enable;
        }

        public static bool GetPreferredDynamicTextureCompression()
        {
            return _compressDynamicTextures;
        }

        /// <summary>
        /// Both methods pass straight through to Preferences, so the setter returns whatever
        /// Preferences reports.
        /// </summary>
        public static bool GetSupportsPackedMesh()
        {
            return Preferences.bradaza_preferences_get_supports_packed_mesh();
        }

        public static bool SetSupportsPackedMesh(bool enable)
        {
            return Preferences.bradaza_preferences_set_supports_packed_mesh(enable);
        }

    }
}
