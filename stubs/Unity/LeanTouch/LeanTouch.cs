// Stand-in for the Lean Touch plug-in (Lean.Touch: LeanTouch, LeanFinger, LeanGesture, LeanSelectable); not its code.
// No touch device: LeanTouch.Fingers stays empty and OnGesture never fires unless a test adds fingers and calls
// RaiseGesture. The gesture math over the fingers and the dampening factor are real.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lean.Touch
{
    public class LeanFinger
    {
        public int Index;
        public bool Set;
        public bool StartedOverGui;
        public Vector2 StartScreenPosition;
        public Vector2 LastScreenPosition;
        public Vector2 ScreenPosition;

        public Vector2 ScreenDelta { get { return ScreenPosition - LastScreenPosition; } }

        /// <summary>Delta scaled to the reference DPI; the stand-in's screen scale is 1.</summary>
        public Vector2 ScaledDelta { get { return ScreenDelta; } }

        public Vector3 GetWorldPosition(float distance, Camera camera)
        {
            if (camera == null) return Vector3.zero;
            return camera.ScreenToWorldPoint(new Vector3(ScreenPosition.x, ScreenPosition.y, distance));
        }

        public Vector3 GetLastWorldPosition(float distance, Camera camera)
        {
            if (camera == null) return Vector3.zero;
            return camera.ScreenToWorldPoint(new Vector3(LastScreenPosition.x, LastScreenPosition.y, distance));
        }
    }

    public class LeanSelectable : MonoBehaviour
    {
        public bool IsSelected;
    }

    public class LeanTouch : MonoBehaviour
    {
        public static List<LeanFinger> Fingers = new List<LeanFinger>();

        public static event Action<List<LeanFinger>> OnGesture;

        /// <summary>Stand-in helper: sends the current fingers to OnGesture, as the plug-in does each frame when fingers are down.</summary>
        public static void RaiseGesture()
        {
            if (OnGesture != null) OnGesture(GetFingers(false, 0, null));
        }

        /// <summary>The fingers down, or an empty list if requiredFingerCount (when above 0) is not met or requiredSelectable is not selected.</summary>
        public static List<LeanFinger> GetFingers(bool ignoreIfStartedOverGui, int requiredFingerCount = 0, LeanSelectable requiredSelectable = null)
        {
            var list = new List<LeanFinger>();
            foreach (var f in Fingers)
            {
                if (ignoreIfStartedOverGui && f.StartedOverGui) continue;
                list.Add(f);
            }
            if (requiredFingerCount > 0 && list.Count != requiredFingerCount) list.Clear();
            if (requiredSelectable != null && !requiredSelectable.IsSelected) list.Clear();
            return list;
        }

        /// <summary>Exponential smoothing factor for the frame: 1 - e^(-dampening * deltaTime); 1 when dampening is negative.</summary>
        public static float GetDampenFactor(float dampening, float deltaTime)
        {
            if (dampening < 0.0f) return 1.0f;
            return 1.0f - Mathf.Exp(-dampening * deltaTime);
        }
    }

    public static class LeanGesture
    {
        public static Vector2 GetScreenCenter(List<LeanFinger> fingers)
        {
            var c = Vector2.zero;
            if (fingers == null || fingers.Count == 0) return c;
            foreach (var f in fingers) c += f.ScreenPosition;
            return c / fingers.Count;
        }

        public static Vector2 GetLastScreenCenter(List<LeanFinger> fingers)
        {
            var c = Vector2.zero;
            if (fingers == null || fingers.Count == 0) return c;
            foreach (var f in fingers) c += f.LastScreenPosition;
            return c / fingers.Count;
        }

        /// <summary>Average scaled movement of the fingers this frame.</summary>
        public static Vector2 GetScaledDelta(List<LeanFinger> fingers)
        {
            var d = Vector2.zero;
            if (fingers == null || fingers.Count == 0) return d;
            foreach (var f in fingers) d += f.ScaledDelta;
            return d / fingers.Count;
        }

        /// <summary>Average world-space movement of the fingers at distance from the camera.</summary>
        public static Vector3 GetWorldDelta(List<LeanFinger> fingers, float distance, Camera camera = null)
        {
            var d = Vector3.zero;
            if (fingers == null || fingers.Count == 0) return d;
            if (camera == null) camera = Camera.main;
            if (camera == null) return d;
            foreach (var f in fingers) d += f.GetWorldPosition(distance, camera) - f.GetLastWorldPosition(distance, camera);
            return d / fingers.Count;
        }

        /// <summary>Ratio of last to current spread of the fingers around their center (1 with fewer than two fingers).</summary>
        public static float GetPinchRatio(List<LeanFinger> fingers, float wheelSensitivity = 0.0f)
        {
            if (fingers == null || fingers.Count < 2) return 1.0f;
            var center = GetScreenCenter(fingers);
            var lastCenter = GetLastScreenCenter(fingers);
            float dist = 0f, lastDist = 0f;
            foreach (var f in fingers)
            {
                dist += Vector2.Distance(f.ScreenPosition, center);
                lastDist += Vector2.Distance(f.LastScreenPosition, lastCenter);
            }
            if (dist <= 0f || lastDist <= 0f) return 1.0f;
            return lastDist / dist;
        }
    }
}
