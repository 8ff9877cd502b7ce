// Stand-in for the Unity engine API (UnityEngine.Rendering: BlendMode, CopyTextureSupport, GraphicsDeviceType,
// AsyncGPUReadback, AsyncGPUReadbackRequest); not Unity's code. Enum values are Unity's.
// AsyncGPUReadback reads the texture on the CPU (the engine stand-in keeps every texture in memory) and calls back on
// the next frame of the player loop, as Unity calls back some frames after the request.
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace UnityEngine.Rendering
{
    public enum BlendMode
    {
        Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6,
        DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10
    }

    [Flags]
    public enum CopyTextureSupport { None = 0, Basic = 1, Copy3D = 2, DifferentTypes = 4, TextureToRT = 8, RTToTexture = 16 }

    public enum GraphicsDeviceType
    {
        OpenGL2 = 0, Direct3D9 = 1, Direct3D11 = 2, PlayStation3 = 3, Null = 4, Xbox360 = 6, OpenGLES2 = 8, OpenGLES3 = 11,
        PlayStationVita = 12, PlayStation4 = 13, XboxOne = 14, PlayStationMobile = 15, Metal = 16, OpenGLCore = 17,
        Direct3D12 = 18, N3DS = 19, Vulkan = 21, Switch = 22, XboxOneD3D12 = 23
    }

    public struct AsyncGPUReadbackRequest
    {
        internal sealed class State
        {
            internal byte[] data;
            internal int width, height;
            internal bool done, hasError;
        }

        internal State m_State;

        public bool done { get { return m_State != null && m_State.done; } }
        public bool hasError { get { return m_State == null || m_State.hasError; } }
        public int width { get { return m_State != null ? m_State.width : 0; } }
        public int height { get { return m_State != null ? m_State.height : 0; } }
        public int depth { get { return 1; } }
        public int layerCount { get { return 1; } }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, where it refreshes the request's status; here
        /// done turns true only when the player loop runs the scheduled callback on the next frame.
        /// </summary>
        public void Update() { }

        /// <summary>
        /// Returns at once in this stub, unlike Unity, which blocks until the data is ready, so
        /// done stays false and GetData still throws until the next frame.
        /// </summary>
        public void WaitForCompletion() { }

        /// <summary>The read bytes of layer 0; only byte views are supported by the stand-in for other element types' size.</summary>
        public NativeArray<T> GetData<T>(int layer = 0) where T : struct
        {
            if (m_State == null || !m_State.done || m_State.hasError) throw new InvalidOperationException("Cannot access the data as it is not available");
            if (layer != 0) throw new ArgumentException("Layer index is out of range");
            if (typeof(T) == typeof(byte)) return new NativeArray<T>((T[])(object)m_State.data, 0, m_State.data.Length);
            int size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
            var arr = new T[m_State.data.Length / size];
            System.Buffer.BlockCopy(m_State.data, 0, arr, 0, arr.Length * size);
            return new NativeArray<T>(arr, 0, arr.Length);
        }
    }

    public static class AsyncGPUReadback
    {
        static readonly List<Action> s_Pending = new List<Action>();
        static bool s_Hooked;

        /// <summary>
        /// mipIndex is passed on but never read, so the full-size level is always copied, unlike
        /// Unity, which reads the requested mip level.
        /// </summary>
        public static AsyncGPUReadbackRequest Request(Texture src, int mipIndex = 0, Action<AsyncGPUReadbackRequest> callback = null)
        {
            return Request(src, mipIndex, TextureFormat.RGBA32, callback);
        }

        /// <summary>Copies the texture's pixels, converted to dstFormat, and calls back on the next frame.</summary>
        public static AsyncGPUReadbackRequest Request(Texture src, int mipIndex, TextureFormat dstFormat, Action<AsyncGPUReadbackRequest> callback = null)
        {
            var state = new AsyncGPUReadbackRequest.State();
            var req = new AsyncGPUReadbackRequest { m_State = state };
            try
            {
                state.data = ReadBytes(src, dstFormat, out state.width, out state.height);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                state.data = null;
            }
            state.hasError = state.data == null;
            Schedule(() =>
            {
                state.done = true;
                if (callback != null) callback(req);
            });
            return req;
        }

        static byte[] ReadBytes(Texture src, TextureFormat dstFormat, out int w, out int h)
        {
            w = h = 0;
            if (src == null) return null;
            w = src.width;
            h = src.height;
            var tex2D = src as Texture2D;
            var rt = src as RenderTexture;
            var dst = new Texture2D(w, h, dstFormat, false);
            if (tex2D != null)
            {
                dst.SetPixels32(tex2D.GetPixels32());
            }
            else if (rt != null)
            {
                var prev = RenderTexture.active;
                RenderTexture.active = rt;
                dst.ReadPixels(new Rect(0, 0, w, h), 0, 0);
                RenderTexture.active = prev;
            }
            else
            {
                return null;
            }
            dst.Apply();
            byte[] bytes = dst.GetRawTextureData();
            Object.DestroyImmediate(dst);
            return bytes;
        }

        static void Schedule(Action a)
        {
            if (!s_Hooked)
            {
                s_Hooked = true;
                UnityEngine.StandIn.Engine.OnUpdate += Run;
                UnityEngine.StandIn.Engine.OnReset += () => s_Pending.Clear();
            }
            s_Pending.Add(a);
        }

        static void Run()
        {
            if (s_Pending.Count == 0) return;
            var now = s_Pending.ToArray();
            s_Pending.Clear();
            foreach (var a in now)
            {
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
