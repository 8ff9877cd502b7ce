// Stand-in for the Unity engine API (UnityEngine.Camera, Screen, Resolution); not Unity's code.
// Projection math is real (perspective/orthographic, viewport and screen points); Render() draws nothing
// but clears the target texture to the background color.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        static readonly List<Camera> s_Cameras = new List<Camera>();

        public Camera() { lock (s_Cameras) s_Cameras.Add(this); }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }
        public int targetDisplay { get; set; }
        public StereoTargetEyeMask stereoTargetEye { get; set; } = StereoTargetEyeMask.Both;
        public float aspect { get => m_Aspect > 0f ? m_Aspect : (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); set => m_Aspect = value; }
        float m_Aspect = -1f;

        int TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
        int TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public Rect pixelRect
        {
            get => new Rect(rect.x * TargetWidth, rect.y * TargetHeight, rect.width * TargetWidth, rect.height * TargetHeight);
            set => rect = new Rect(value.x / TargetWidth, value.y / TargetHeight, value.width / TargetWidth, value.height / TargetHeight);
        }
        public int pixelWidth => (int)Math.Round(rect.width * TargetWidth);
        public int pixelHeight => (int)Math.Round(rect.height * TargetHeight);

        public static Camera main
        {
            get
            {
                lock (s_Cameras)
                {
                    s_Cameras.RemoveAll(c => !c);
                    foreach (var c in s_Cameras) if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                }
                return null;
            }
        }

        /// <summary>
        /// Always null in this stub. In Unity it is the camera currently rendering while render
        /// callbacks run, and null otherwise.
        /// </summary>
        public static Camera current => null;

        Matrix4x4 CameraToWorld => Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = CameraToWorld.inverse.MultiplyPoint3x4(position);
            float z = local.z;
            if (orthographic)
            {
                float h = orthographicSize, w = h * aspect;
                return new Vector3(local.x / w * 0.5f + 0.5f, local.y / h * 0.5f + 0.5f, z);
            }
            float t = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
            if (Math.Abs(z) < 1e-12f) z = 1e-12f;
            return new Vector3(local.x / (z * t * aspect) * 0.5f + 0.5f, local.y / (z * t) * 0.5f + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float nx = position.x * 2f - 1f, ny = position.y * 2f - 1f, z = position.z;
            Vector3 local;
            if (orthographic)
            {
                float h = orthographicSize, w = h * aspect;
                local = new Vector3(nx * w, ny * h, z);
            }
            else
            {
                float t = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
                local = new Vector3(nx * z * t * aspect, ny * z * t, z);
            }
            return CameraToWorld.MultiplyPoint3x4(local);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            var pr = pixelRect;
            return new Vector3(pr.x + position.x * pr.width, pr.y + position.y * pr.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            var pr = pixelRect;
            return new Vector3(pr.width != 0 ? (position.x - pr.x) / pr.width : 0f, pr.height != 0 ? (position.y - pr.y) / pr.height : 0f, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        public Ray ViewportPointToRay(Vector3 pos)
        {
            var a = ViewportToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane));
            var b = ViewportToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane + 1f));
            return new Ray(a, b - a);
        }

        public Ray ScreenPointToRay(Vector3 pos) => ViewportPointToRay(ScreenToViewportPoint(pos));
        public Ray ScreenPointToRay(Vector2 pos) => ScreenPointToRay((Vector3)pos);

        /// <summary>No renderer: clears the target texture to the clear color (SolidColor/Skybox), as an empty scene would.</summary>
        public void Render()
        {
            var rt = targetTexture;
            // With no target texture this returns at once, while Unity renders such a camera to
            // the screen.
            if (rt == null) return;
            if (clearFlags == CameraClearFlags.SolidColor || clearFlags == CameraClearFlags.Skybox) rt.Fill(backgroundColor);
        }

        public void CopyFrom(Camera other)
        {
            if (other == null) return;
            fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane;
            orthographic = other.orthographic; orthographicSize = other.orthographicSize; rect = other.rect;
            clearFlags = other.clearFlags; backgroundColor = other.backgroundColor; cullingMask = other.cullingMask;
            depth = other.depth; targetTexture = other.targetTexture;
            if (transform != null && other.transform != null) { transform.position = other.transform.position; transform.rotation = other.transform.rotation; }
        }

        internal override void DestroyNow()
        {
            lock (s_Cameras) s_Cameras.Remove(this);
            base.DestroyNow();
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public sealed class Screen
    {
        /// <summary>
        /// In Unity, Screen.width and Screen.height have no setter and report the real window size.
        /// These start at 1920 by 1080 and change only when assigned.
        /// </summary>
        static int s_Width = 1920, s_Height = 1080;

        /// <summary>Screen size in pixels; a test or the host may set it.</summary>
        public static int width { get => s_Width; set => s_Width = value; }
        public static int height { get => s_Height; set => s_Height = value; }
        /// <summary>
        /// This mirrors the settable window size and fixes the refresh rate at 60. Unity reports
        /// the display's own resolution and refresh rate here, even when the player runs in a
        /// window.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = s_Width, height = s_Height, refreshRate = 60 };
    }
}
