// Stand-in for the HOTween plug-in (Holoville.HOTween: HOTween, TweenParms, Tweener, TweenEvent, EaseType); not its code.
// HOTween.To tweens the named properties or fields of its target (Vector3, Vector2, float, Color) by reflection,
// on the stand-in player loop's time (UnityEngine.StandIn.Engine.OnUpdate, Time.time).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Holoville.HOTween
{
    public delegate void TweenCallback();
    public delegate void TweenCallbackWParms(TweenEvent p_callbackData);

    public enum EaseType
    {
        Linear,
        EaseInSine, EaseOutSine, EaseInOutSine,
        EaseInQuad, EaseOutQuad, EaseInOutQuad,
        EaseInCubic, EaseOutCubic, EaseInOutCubic,
        EaseInQuart, EaseOutQuart, EaseInOutQuart,
        EaseInQuint, EaseOutQuint, EaseInOutQuint,
        EaseInExpo, EaseOutExpo, EaseInOutExpo,
        EaseInCirc, EaseOutCirc, EaseInOutCirc,
        EaseInElastic, EaseOutElastic, EaseInOutElastic,
        EaseInBack, EaseOutBack, EaseInOutBack,
        EaseInBounce, EaseOutBounce, EaseInOutBounce,
        AnimationCurve,
        EaseInStrong, EaseOutStrong, EaseInOutStrong
    }

    public enum CallbackType { OnStart, OnUpdate, OnStepComplete, OnComplete, OnPause, OnPlay, OnRewinded, OnPlayBackwards, OnPlayForward }

    public interface IHOTweenComponent
    {
        float duration { get; }
        float elapsed { get; }
        bool isComplete { get; }
        bool isPaused { get; }
        void Complete();
        void Kill();
        void Play();
        void Pause();
    }

    public class TweenEvent
    {
        readonly IHOTweenComponent _tween;
        readonly object[] _parms;
        readonly CallbackType _eventType;

        internal TweenEvent(IHOTweenComponent tween, object[] parms, CallbackType eventType)
        {
            _tween = tween;
            _parms = parms;
            _eventType = eventType;
        }

        public IHOTweenComponent tween { get { return _tween; } }
        public object[] parms { get { return _parms; } }
        public CallbackType eventType { get { return _eventType; } }
    }

    public class TweenParms
    {
        internal class PropData
        {
            internal string name;
            internal object endVal;
            internal bool isRelative;
        }

        internal readonly List<PropData> props = new List<PropData>();
        internal EaseType easeType = HOTween.defEaseType;
        internal float delay;
        internal TweenCallback onComplete, onStepComplete, onUpdate, onStart;
        internal TweenCallbackWParms onCompleteWParms, onStepCompleteWParms, onUpdateWParms;
        internal object[] onCompleteParms, onStepCompleteParms, onUpdateParms;
        internal object id;

        public TweenParms Prop(string p_propName, object p_endVal) { return Prop(p_propName, p_endVal, false); }

        public TweenParms Prop(string p_propName, object p_endVal, bool p_isRelative)
        {
            props.Add(new PropData { name = p_propName, endVal = p_endVal, isRelative = p_isRelative });
            return this;
        }

        public TweenParms Ease(EaseType p_easeType) { easeType = p_easeType; return this; }
        public TweenParms Id(object p_id) { id = p_id; return this; }
        public TweenParms OnStart(TweenCallback p_function) { onStart = p_function; return this; }
        public TweenParms OnUpdate(TweenCallback p_function) { onUpdate = p_function; return this; }
        public TweenParms OnUpdate(TweenCallbackWParms p_function, params object[] p_funcParms) { onUpdateWParms = p_function; onUpdateParms = p_funcParms; return this; }
        public TweenParms OnStepComplete(TweenCallback p_function) { onStepComplete = p_function; return this; }
        public TweenParms OnStepComplete(TweenCallbackWParms p_function, params object[] p_funcParms) { onStepCompleteWParms = p_function; onStepCompleteParms = p_funcParms; return this; }
        public TweenParms OnComplete(TweenCallback p_function) { onComplete = p_function; return this; }
        public TweenParms OnComplete(TweenCallbackWParms p_function, params object[] p_funcParms) { onCompleteWParms = p_function; onCompleteParms = p_funcParms; return this; }
    }

    public abstract class ABSTweenComponent : IHOTweenComponent
    {
        internal float _duration;
        internal float _elapsed;
        internal bool _isComplete;
        internal bool _isPaused;
        internal bool _killed;

        public float duration { get { return _duration; } }
        public float elapsed { get { return _elapsed; } }
        public bool isComplete { get { return _isComplete; } }
        public bool isPaused { get { return _isPaused; } }

        public abstract void Complete();

        public void Kill()
        {
            _killed = true;
            HOTween.Remove(this);
        }

        /// <summary>
        /// Play and Pause only flip the flag here, and no OnPlay or OnPause callback runs. HOTween
        /// calls those callbacks.
        /// </summary>
        public void Play() { _isPaused = false; }
        public void Pause() { _isPaused = true; }
    }

    public class Tweener : ABSTweenComponent
    {
        class PropTween
        {
            internal PropertyInfo prop;
            internal FieldInfo field;
            internal object start;
            internal object end;
            internal object endParm;
            internal bool relative;

            internal object Get(object target) { return prop != null ? prop.GetValue(target) : field.GetValue(target); }
            internal void Set(object target, object v) { if (prop != null) prop.SetValue(target, v); else field.SetValue(target, v); }
        }

        readonly object _target;
        readonly TweenParms _parms;
        readonly List<PropTween> _props = new List<PropTween>();
        float _delayElapsed;
        bool _started;
        internal float lastTime;

        internal Tweener(object target, float duration, TweenParms parms)
        {
            _target = target;
            _duration = duration;
            _parms = parms;
            var type = target.GetType();
            foreach (var p in parms.props)
            {
                var pt = new PropTween { endParm = p.endVal, relative = p.isRelative };
                pt.prop = type.GetProperty(p.name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (pt.prop == null) pt.field = type.GetField(p.name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (pt.prop == null && pt.field == null)
                {
                    Debug.LogWarning("HOTween: " + type.Name + " has no property or field named " + p.name + ": it will not be tweened");
                    continue;
                }
                _props.Add(pt);
            }
        }

        public object target { get { return _target; } }

        internal bool TargetIsGone()
        {
            var o = _target as UnityEngine.Object;
            return !ReferenceEquals(o, null) && o == null;
        }

        void Startup()
        {
            _started = true;
            foreach (var pt in _props)
            {
                pt.start = pt.Get(_target);
                pt.end = pt.relative ? Add(pt.start, pt.endParm) : pt.endParm;
            }
            Call(_parms.onStart, null, null, CallbackType.OnStart);
        }

        /// <summary>
        /// For a relative tween of any type other than these four, the end parameter is used as an
        /// absolute end value. HOTween adds it to the start value through the plug-in for that
        /// type.
        /// </summary>
        static object Add(object a, object b)
        {
            if (a is Vector3) return (Vector3)a + (Vector3)b;
            if (a is Vector2) return (Vector2)a + (Vector2)b;
            if (a is float) return (float)a + Convert.ToSingle(b);
            if (a is Color) return (Color)a + (Color)b;
            return b;
        }

        /// <summary>
        /// Only Vector3, Vector2, float and Color values are interpolated here. A property of any
        /// other type keeps its start value and jumps to the end value once the eased t reaches 1.
        /// HOTween's plug-ins also tween other types, such as Quaternion, int and Rect.
        /// </summary>
        static object Lerp(object a, object b, float t)
        {
            if (a is Vector3) return Vector3.LerpUnclamped((Vector3)a, (Vector3)b, t);
            if (a is Vector2) return Vector2.LerpUnclamped((Vector2)a, (Vector2)b, t);
            if (a is float) return Mathf.LerpUnclamped((float)a, Convert.ToSingle(b), t);
            if (a is Color) return Color.LerpUnclamped((Color)a, (Color)b, t);
            return t >= 1f ? b : a;
        }

        void Apply()
        {
            float t = _duration <= 0f ? 1f : _elapsed / _duration;
            float e = HOTween.Ease(_parms.easeType, t);
            foreach (var pt in _props) pt.Set(_target, Lerp(pt.start, pt.end, e));
        }

        void Call(TweenCallback cb, TweenCallbackWParms cbw, object[] parms, CallbackType type)
        {
            try
            {
                if (cb != null) cb();
                if (cbw != null) cbw(new TweenEvent(this, parms, type));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal void Step(float dt)
        {
            if (_killed || _isComplete || _isPaused) return;
            if (TargetIsGone()) { Kill(); return; }
            if (_delayElapsed < _parms.delay)
            {
                _delayElapsed += dt;
                if (_delayElapsed < _parms.delay) return;
                dt = _delayElapsed - _parms.delay;
            }
            if (!_started) Startup();
            _elapsed = Mathf.Min(_elapsed + dt, _duration);
            Apply();
            Call(_parms.onUpdate, _parms.onUpdateWParms, _parms.onUpdateParms, CallbackType.OnUpdate);
            if (_elapsed >= _duration) Finish();
        }

        void Finish()
        {
            // Complete before the callbacks, so IsTweening(target) is false inside them.
            _isComplete = true;
            HOTween.Remove(this);
            Call(_parms.onStepComplete, _parms.onStepCompleteWParms, _parms.onStepCompleteParms, CallbackType.OnStepComplete);
            Call(_parms.onComplete, _parms.onCompleteWParms, _parms.onCompleteParms, CallbackType.OnComplete);
        }

        /// <summary>Jumps to the end values and fires the completion callbacks.</summary>
        public override void Complete()
        {
            if (_killed || _isComplete) return;
            if (!_started) Startup();
            _elapsed = _duration;
            Apply();
            Finish();
        }
    }

    public static class HOTween
    {
        public static EaseType defEaseType = EaseType.EaseOutQuad;

        static readonly List<Tweener> s_Tweens = new List<Tweener>();
        static bool s_Hooked;

        /// <summary>Starts a tween of the named properties of p_target towards their end values over p_duration seconds.</summary>
        public static Tweener To(object p_target, float p_duration, TweenParms p_parms)
        {
            if (p_target == null) return null;
            if (!s_Hooked)
            {
                s_Hooked = true;
                UnityEngine.StandIn.Engine.OnUpdate += Update;
                UnityEngine.StandIn.Engine.OnReset += () => s_Tweens.Clear();
            }
            var t = new Tweener(p_target, p_duration, p_parms);
            t.lastTime = Time.time;
            s_Tweens.Add(t);
            return t;
        }

        /// <summary>True if a tween of p_target is running (not paused, not complete).</summary>
        public static bool IsTweening(object p_target)
        {
            foreach (var t in s_Tweens)
            {
                if (!t._killed && !t._isComplete && !t._isPaused && ReferenceEquals(t.target, p_target)) return true;
            }
            return false;
        }

        public static int Kill(object p_target)
        {
            int n = 0;
            foreach (var t in s_Tweens.ToArray())
            {
                if (ReferenceEquals(t.target, p_target)) { t.Kill(); n++; }
            }
            return n;
        }

        internal static void Remove(ABSTweenComponent t)
        {
            s_Tweens.Remove(t as Tweener);
        }

        static void Update()
        {
            if (s_Tweens.Count == 0) return;
            float now = Time.time;
            foreach (var t in s_Tweens.ToArray())
            {
                float dt = now - t.lastTime;
                t.lastTime = now;
                if (dt > 0f) t.Step(dt);
            }
        }

        /// <summary>HOTween's ease names are DOTween's with an "Ease" prefix; both use Penner's equations, computed once in the DOTween stand-in.</summary>
        internal static float Ease(EaseType ease, float t)
        {
            DG.Tweening.Ease e;
            string name = ease.ToString();
            if (name.StartsWith("Ease") && Enum.TryParse(name.Substring(4), out e)) return DG.Tweening.EaseMath.Evaluate(e, t);
            switch (ease)
            {
                case EaseType.Linear: return t;
                case EaseType.EaseInStrong: return DG.Tweening.EaseMath.Evaluate(DG.Tweening.Ease.InQuart, t);
                case EaseType.EaseOutStrong: return DG.Tweening.EaseMath.Evaluate(DG.Tweening.Ease.OutQuart, t);
                case EaseType.EaseInOutStrong: return DG.Tweening.EaseMath.Evaluate(DG.Tweening.Ease.InOutQuart, t);
                default: return t;
            }
        }
    }
}
