// Stand-in for the DOTween plug-in (DG.Tweening: DOTween, DOVirtual, Tween/Tweener, the extension methods the code calls); not its code.
// Tweens advance on the stand-in player loop's time (UnityEngine.StandIn.Engine.OnUpdate, Time.time):
// a tween made in a frame starts counting from that frame's time, so it never finishes before its
// delay + duration of loop time has passed. Extension calls on a null tween do nothing, as in DOTween.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce, Flash, InFlash, OutFlash, InOutFlash, INTERNAL_Zero, INTERNAL_Custom
    }

    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

    public abstract class Tween
    {
        public object id;
        public string stringId;
        public object target;
        public TweenCallback onComplete;
        public TweenCallback onUpdate;
        public TweenCallback onStepComplete;

        internal float duration;
        internal float delay;
        internal float position;      // seconds into the tween, after the delay
        internal float delayElapsed;
        internal Ease ease = DOTween.defaultEaseType;
        internal bool isPlaying = true;
        internal bool active = true;
        internal bool started;
        internal float lastTime;

        /// <summary>Reads the start value (when the delay has passed).</summary>
        internal virtual void Startup() { }

        /// <summary>Applies the value at eased fraction t (0..1).</summary>
        internal abstract void Apply(float easedT);

        /// <summary>The target is a destroyed Unity object (DOTween's safe mode then kills the tween).</summary>
        internal bool TargetIsGone()
        {
            var o = target as UnityEngine.Object;
            return !ReferenceEquals(o, null) && o == null;
        }

        internal void Goto(float pos)
        {
            if (!started) { started = true; Startup(); }
            position = Mathf.Clamp(pos, 0f, duration);
            float t = duration <= 0f ? 1f : position / duration;
            Apply(EaseMath.Evaluate(ease, t));
            Call(onUpdate);
        }

        /// <summary>Goes to the end, kills the tween and fires its completion callbacks (DOTween fires a
        /// tween's own OnComplete on Complete whatever withCallbacks says; that flag is for a Sequence's nested callbacks).</summary>
        internal void Finish()
        {
            Goto(duration);
            active = false;
            DOTween.Remove(this);
            Call(onStepComplete);
            Call(onComplete);
        }

        internal void Kill()
        {
            active = false;
            DOTween.Remove(this);
        }

        internal void Call(TweenCallback cb)
        {
            if (cb == null) return;
            try { cb(); }
            catch (Exception e)
            {
                // DOTween's safe mode logs a callback's error and goes on.
                Debug.LogWarning("DOTween: an error inside a tween callback was caught: " + e);
            }
        }

        /// <summary>One frame: dt seconds of loop time.</summary>
        internal void Step(float dt)
        {
            if (!active || !isPlaying) return;
            if (TargetIsGone()) { Kill(); return; }
            if (delayElapsed < delay)
            {
                delayElapsed += dt;
                if (delayElapsed < delay) return;
                dt = delayElapsed - delay;
                delayElapsed = delay;
            }
            float p = position + dt;
            if (p >= duration) Finish();
            else Goto(p);
        }
    }

    public class Tweener : Tween
    {
        internal Action startup;
        internal Action<float> apply;

        internal override void Startup() { if (startup != null) startup(); }

        internal override void Apply(float easedT) { if (apply != null) apply(easedT); }
    }

    public class Sequence : Tween
    {
        internal override void Apply(float easedT) { }
    }

    public static class DOTween
    {
        public static Ease defaultEaseType = Ease.OutQuad;

        static readonly List<Tween> s_Tweens = new List<Tween>();
        static bool s_Hooked;

        internal static void Add(Tween t)
        {
            if (!s_Hooked)
            {
                s_Hooked = true;
                UnityEngine.StandIn.Engine.OnUpdate += Update;
                UnityEngine.StandIn.Engine.OnReset += () => s_Tweens.Clear();
            }
            t.lastTime = Time.time;
            s_Tweens.Add(t);
        }

        internal static void Remove(Tween t)
        {
            s_Tweens.Remove(t);
        }

        static void Update()
        {
            if (s_Tweens.Count == 0) return;
            float now = Time.time;
            foreach (var t in s_Tweens.ToArray())
            {
                float dt = now - t.lastTime;
                t.lastTime = now;
                if (t.active && dt > 0f) t.Step(dt);
            }
        }

        /// <summary>Kills every tween whose id, string id or target equals targetOrId; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            if (targetOrId == null) return 0;
            int n = 0;
            foreach (var t in s_Tweens.ToArray())
            {
                if (!t.active) continue;
                bool match = targetOrId.Equals(t.id) || targetOrId.Equals(t.target) || (targetOrId is string && (string)targetOrId == t.stringId);
                if (!match) continue;
                if (complete) t.Finish();
                else t.Kill();
                n++;
            }
            return n;
        }

        public static Sequence Sequence()
        {
            var s = new Sequence();
            Add(s);
            return s;
        }
    }

    public static class DOVirtual
    {
        /// <summary>Calls onVirtualUpdate with the eased value each frame for duration seconds.</summary>
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            var t = new Tweener();
            t.duration = duration;
            t.apply = e =>
            {
                if (onVirtualUpdate != null) onVirtualUpdate(from + (to - from) * e);
            };
            DOTween.Add(t);
            return t;
        }

        /// <summary>Calls callback once delay seconds of loop time have passed.</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            // The ignoreTimeScale argument is ignored in this stub, so the call waits on the same
            // Time.time as every other tween, whereas DOTween with ignoreTimeScale true counts
            // unscaled time.
            var s = new Sequence();
            s.duration = delay;
            s.ease = Ease.Linear;
            s.onStepComplete = callback;
            DOTween.Add(s);
            return s;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            var t = new Tweener();
            t.target = target;
            t.duration = duration;
            Vector3 start = Vector3.zero;
            t.startup = () => start = target.localScale;
            t.apply = e => target.localScale = Vector3.LerpUnclamped(start, endValue, e);
            DOTween.Add(t);
            return t;
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            var t = new Tweener();
            t.target = target;
            t.duration = duration;
            Vector3 start = Vector3.zero, change = Vector3.zero;
            t.startup = () =>
            {
                start = target.localEulerAngles;
                if (mode == RotateMode.Fast)
                {
                    // Shortest way per axis, as DOTween does for RotateMode.Fast.
                    change = new Vector3(Mathf.DeltaAngle(start.x, endValue.x), Mathf.DeltaAngle(start.y, endValue.y), Mathf.DeltaAngle(start.z, endValue.z));
                }
                else if (mode == RotateMode.FastBeyond360) change = endValue - start;
                else change = endValue;
            };
            t.apply = e => target.localRotation = Quaternion.Euler(start + change * e);
            DOTween.Add(t);
            return t;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.onComplete = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.onUpdate = action;
            return t;
        }

        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.onStepComplete = action;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t == null || !t.active || t.started) return t;
            t.delay = delay;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.ease = ease;
            return t;
        }

        public static T SetId<T>(this T t, object objectId) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.id = objectId;
            return t;
        }

        public static T SetId<T>(this T t, string stringId) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.stringId = stringId;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.target = target;
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static T Pause<T>(this T t) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.isPlaying = false;
            return t;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.isPlaying = true;
            return t;
        }

        /// <summary>Jumps to the end, fires OnComplete and kills the tween.</summary>
        public static void Complete(this Tween t, bool withCallbacks)
        {
            if (t == null || !t.active) return;
            t.Finish();
        }

        public static void Complete(this Tween t)
        {
            Complete(t, false);
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active) return;
            if (complete) t.Finish(); else t.Kill();
        }

        public static bool IsActive(this Tween t)
        {
            return t != null && t.active;
        }

        public static float Duration(this Tween t, bool includeLoops = true)
        {
            // The includeLoops argument is ignored, since tweens in this stub have no loops; the
            // result is the duration alone.
            return t == null ? 0f : t.duration;
        }
    }

    /// <summary>Robert Penner's easing equations, as DOTween uses them (overshoot 1.70158, period 0 for elastic).</summary>
    internal static class EaseMath
    {
        const float PiOver2 = Mathf.PI * 0.5f;
        const float TwoPi = Mathf.PI * 2f;
        const float Overshoot = 1.70158f;

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - Mathf.Cos(t * PiOver2);
                case Ease.OutSine: return Mathf.Sin(t * PiOver2);
                case Ease.InOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.Unset:
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: { float u = t - 1f; return u * u * u + 1f; }
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : (t - 1f) * (2f * t - 2f) * (2f * t - 2f) + 1f;
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: { float u = t - 1f; return -(u * u * u * u - 1f); }
                case Ease.InOutQuart: { if (t < 0.5f) return 8f * t * t * t * t; float u = t - 1f; return 1f - 8f * u * u * u * u; }
                case Ease.InQuint: return t * t * t * t * t;
                case Ease.OutQuint: { float u = t - 1f; return u * u * u * u * u + 1f; }
                case Ease.InOutQuint: { if (t < 0.5f) return 16f * t * t * t * t * t; float u = t - 1f; return 1f + 16f * u * u * u * u * u; }
                case Ease.InExpo: return t == 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
                case Ease.OutExpo: return t == 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
                case Ease.InOutExpo:
                    if (t == 0f || t == 1f) return t;
                    return t < 0.5f ? 0.5f * Mathf.Pow(2f, 20f * t - 10f) : 0.5f * (2f - Mathf.Pow(2f, -20f * t + 10f));
                case Ease.InCirc: return -(Mathf.Sqrt(1f - t * t) - 1f);
                case Ease.OutCirc: { float u = t - 1f; return Mathf.Sqrt(1f - u * u); }
                case Ease.InOutCirc:
                    return t < 0.5f ? 0.5f * (1f - Mathf.Sqrt(1f - 4f * t * t)) : 0.5f * (Mathf.Sqrt(1f - (2f * t - 2f) * (2f * t - 2f)) + 1f);
                case Ease.InBack: return t * t * ((Overshoot + 1f) * t - Overshoot);
                case Ease.OutBack: { float u = t - 1f; return u * u * ((Overshoot + 1f) * u + Overshoot) + 1f; }
                case Ease.InOutBack:
                    {
                        float s = Overshoot * 1.525f;
                        float u = t * 2f;
                        if (u < 1f) return 0.5f * (u * u * ((s + 1f) * u - s));
                        u -= 2f;
                        return 0.5f * (u * u * ((s + 1f) * u + s) + 2f);
                    }
                case Ease.InElastic:
                    if (t == 0f || t == 1f) return t;
                    return -Mathf.Pow(2f, 10f * (t - 1f)) * Mathf.Sin((t - 1.075f) * TwoPi / 0.3f);
                case Ease.OutElastic:
                    if (t == 0f || t == 1f) return t;
                    return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - 0.075f) * TwoPi / 0.3f) + 1f;
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - OutBounce(1f - 2f * t)) * 0.5f : OutBounce(2f * t - 1f) * 0.5f + 0.5f;
                case Ease.INTERNAL_Zero: return 1f;
                // Flash, InFlash, OutFlash, InOutFlash, InOutElastic and INTERNAL_Custom land here
                // and ease as OutQuad in this stub, whereas DOTween gives the flash eases and
                // InOutElastic curves of their own.
                default: return -t * (t - 2f);
            }
        }

        static float OutBounce(float t)
        {
            if (t < 1f / 2.75f) return 7.5625f * t * t;
            if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }
    }
}
