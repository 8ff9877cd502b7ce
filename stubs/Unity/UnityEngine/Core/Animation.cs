// Stand-in for the Unity engine API (UnityEngine.AnimationCurve, Keyframe, AnimationClip, Animator, Avatar and the
// humanoid types); not Unity's code. AnimationCurve.Evaluate is real (Hermite with tangents, wrap modes);
// the Animator reports the clip of the state it was told to play, from its controller's states (one per clip in
// animationClips, named after it, the first the default state) or an override controller's clip in its place;
// no poses change.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Holds animation state without animating anything: AnimationCurve keeps its keys sorted by
    /// time and evaluates them as Hermite segments, the Animator stores parameters and the hash
    /// given to Play, and GetCurrentAnimatorClipInfo looks that hash up among the controller's
    /// clips.
    /// </summary>
    public struct Keyframe
    {
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) : this(time, value, inTangent, outTangent, 1f / 3f, 1f / 3f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent, float inWeight, float outWeight)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
            this.inWeight = inWeight; this.outWeight = outWeight; weightedMode = WeightedMode.None;
        }
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
        public float inWeight { get; set; }
        public float outWeight { get; set; }
        public WeightedMode weightedMode { get; set; }
    }

    [Serializable]
    public class AnimationCurve : IEquatable<AnimationCurve>
    {
        List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { if (keys != null) { m_Keys.AddRange(keys); Sort(); } }

        public Keyframe[] keys { get => m_Keys.ToArray(); set { m_Keys = new List<Keyframe>(value ?? new Keyframe[0]); Sort(); } }
        public Keyframe this[int index] => m_Keys[index];
        public int length => m_Keys.Count;
        public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
        public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

        void Sort() => m_Keys.Sort((a, b) => a.time.CompareTo(b.time));

        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));

        public int AddKey(Keyframe key)
        {
            foreach (var k in m_Keys) if (k.time == key.time) return -1;
            m_Keys.Add(key);
            Sort();
            return m_Keys.IndexOf(key);
        }

        public void RemoveKey(int index) => m_Keys.RemoveAt(index);

        static float Wrap(float t, float start, float end, WrapMode mode)
        {
            float len = end - start;
            if (len <= 0f) return start;
            switch (mode)
            {
                case WrapMode.Loop: return start + Mathf.Repeat(t - start, len);
                case WrapMode.PingPong: return start + Mathf.PingPong(t - start, len);
                default: return Mathf.Clamp(t, start, end);
            }
        }

        /// <summary>
        /// Weights and weightedMode are ignored and every segment is cubic Hermite, whereas Unity
        /// evaluates weighted keys as Bézier curves; e.g. Linear(0,0,1,10) has tangents 10, so
        /// Evaluate(0.5) = 0.125·10 + 0.5·10 − 0.125·10 = 5.
        /// </summary>
        public float Evaluate(float time)
        {
            int n = m_Keys.Count;
            if (n == 0) return 0f;
            if (n == 1) return m_Keys[0].value;
            float start = m_Keys[0].time, end = m_Keys[n - 1].time;
            if (time < start) time = Wrap(time, start, end, preWrapMode);
            else if (time > end) time = Wrap(time, start, end, postWrapMode);
            int i = 0;
            while (i < n - 2 && time > m_Keys[i + 1].time) i++;
            var a = m_Keys[i]; var b = m_Keys[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float t = (time - a.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            float m0 = a.outTangent * dt, m1 = b.inTangent * dt;
            return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * m0 + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * m1;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float tangent = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public bool Equals(AnimationCurve other)
        {
            if (other is null || other.m_Keys.Count != m_Keys.Count) return false;
            for (int i = 0; i < m_Keys.Count; i++) if (!m_Keys[i].Equals(other.m_Keys[i])) return false;
            return preWrapMode == other.preWrapMode && postWrapMode == other.postWrapMode;
        }
        public override bool Equals(object o) => o is AnimationCurve c && Equals(c);
        public override int GetHashCode() => m_Keys.Count;
    }

    public class Motion : Object { }

    public sealed class AnimationClip : Motion
    {
        /// <summary>
        /// length can be set here and alone decides empty; in Unity both are read-only and follow
        /// the clip's curves.
        /// </summary>
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
        public bool empty => length == 0f;
        public Bounds localBounds { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        /// <summary>The controller asset's states, one per clip and named after it; the first is the default state.</summary>
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> m_Overrides = new Dictionary<string, AnimationClip>();
        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimationClip this[string name]
        {
            get => m_Overrides.TryGetValue(name, out var c) ? c : null;
            set => m_Overrides[name] = value;
        }
        public AnimationClip this[AnimationClip clip]
        {
            get => clip != null ? this[clip.name] : null;
            set { if (clip != null) this[clip.name] = value; }
        }
    }

    public struct AnimatorStateInfo
    {
        internal int m_Hash;
        internal float m_Time;
        /// <summary>
        /// IsName, fullPathHash and shortNameHash all use the one hash given to Play, so only the
        /// name form that was played matches; Unity matches both the short name and the
        /// layer-qualified path.
        /// </summary>
        public bool IsName(string name) => Animator.StringToHash(name) == m_Hash;
        public int fullPathHash => m_Hash;
        public int shortNameHash => m_Hash;
        public float normalizedTime => m_Time;
        public float length => 0f;
        public float speed => 1f;
        public bool loop => false;
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }

    /// <summary>Parameters and the requested state are kept, and the state's clip reported; nothing is animated.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        readonly HashSet<int> m_Triggers = new HashSet<int>();
        int m_StateHash;
        float m_StateTime;

        public Avatar avatar { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool applyRootMotion { get; set; }
        public Vector3 rootPosition { get => transform.position; set => transform.position = value; }
        public int layerCount => runtimeAnimatorController != null ? 1 : 0;
        public float speed { get; set; } = 1f;
        public Vector3 deltaPosition => Vector3.zero;
        public Quaternion deltaRotation => Quaternion.identity;

        public static int StringToHash(string name) => name == null ? 0 : unchecked((int)Crc32(name));

        static uint Crc32(string s)
        {
            uint crc = 0xFFFFFFFF;
            foreach (char ch in s)
            {
                crc ^= (byte)ch;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return ~crc;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { m_Hash = m_StateHash, m_Time = m_StateTime };
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            var over = runtimeAnimatorController as AnimatorOverrideController;
            var states = (over != null ? over.runtimeAnimatorController : runtimeAnimatorController)?.animationClips;
            if (layerIndex != 0 || states == null || states.Length == 0) return new AnimatorClipInfo[0];
            var state = m_StateHash == 0 ? states[0] : Array.Find(states, c => c != null && StringToHash(c.name) == m_StateHash);
            var clip = over != null && state != null ? over[state] ?? state : state;
            return clip != null ? new[] { new AnimatorClipInfo { clip = clip, weight = 1f } } : new AnimatorClipInfo[0];
        }
        public int GetLayerIndex(string layerName) => layerName == "Base Layer" ? 0 : -1;
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => avatar != null ? avatar.FindBone(humanBoneId, transform) : null;

        public void Play(string stateName) => Play(StringToHash(stateName), -1, 0f);
        public void Play(string stateName, int layer) => Play(StringToHash(stateName), layer, 0f);
        public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash) => Play(stateNameHash, -1, 0f);
        public void Play(int stateNameHash, int layer) => Play(stateNameHash, layer, 0f);
        public void Play(int stateNameHash, int layer, float normalizedTime) { m_StateHash = stateNameHash; m_StateTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime; }
        /// <summary>
        /// fixedTime is dropped and the state starts at time 0, where Unity starts it fixedTime
        /// seconds in.
        /// </summary>
        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = 0f) => Play(StringToHash(stateName), layer, 0f);
        public void PlayInFixedTime(int stateNameHash, int layer, float fixedTime) => Play(stateNameHash, layer, 0f);

        /// <summary>
        /// Triggers are only collected, and nothing reads or clears them, while Unity resets a
        /// trigger once a transition consumes it.
        /// </summary>
        public void SetTrigger(string name) => m_Triggers.Add(StringToHash(name));
        public void SetTrigger(int id) => m_Triggers.Add(id);
        public void SetFloat(string name, float value) => m_Floats[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => m_Floats[id] = value;
        /// <summary>
        /// dampTime and deltaTime are ignored, so the value is set at once instead of easing toward
        /// it as in Unity.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
        public float GetFloat(string name) => m_Floats.TryGetValue(StringToHash(name), out var v) ? v : 0f;
        public float GetFloat(int id) => m_Floats.TryGetValue(id, out var v) ? v : 0f;

        /// <summary>
        /// Time grows in raw seconds, so normalizedTime is not divided by the clip length as in
        /// Unity, where 1 means one full cycle.
        /// </summary>
        public void Update(float deltaTime) { m_StateTime += deltaTime; }
    }

    public class Avatar : Object
    {
        internal HumanDescription m_Description;
        internal bool m_Human;
        public bool isValid => true;
        public HumanDescription humanDescription => m_Description;

        internal Transform FindBone(HumanBodyBones bone, Transform root)
        {
            if (!m_Human || root == null || m_Description.human == null) return null;
            int i = (int)bone;
            if (i < 0 || i >= HumanTrait.BoneName.Length) return null;
            string humanName = HumanTrait.BoneName[i];
            foreach (var hb in m_Description.human)
                if (hb.humanName == humanName)
                    foreach (var t in root.GetComponentsInChildren<Transform>(true))
                        if (t.name == hb.boneName) return t;
            return null;
        }
    }

    public static class AvatarBuilder
    {
        public static Avatar BuildHumanAvatar(GameObject go, HumanDescription humanDescription) =>
            new Avatar { m_Description = humanDescription, m_Human = true, name = go != null ? go.name : string.Empty };
    }

    public struct HumanLimit
    {
        public bool useDefaultValues { get; set; }
        public Vector3 min { get; set; }
        public Vector3 max { get; set; }
        public Vector3 center { get; set; }
    }

    public struct HumanBone
    {
        public HumanLimit limit;
        public string boneName { get; set; }
        public string humanName { get; set; }
    }

    public struct SkeletonBone
    {
        public string name;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;
    }

    public struct HumanDescription
    {
        public HumanBone[] human;
        public SkeletonBone[] skeleton;
        public float upperArmTwist { get; set; }
        public float lowerArmTwist { get; set; }
        public float upperLegTwist { get; set; }
        public float lowerLegTwist { get; set; }
        public float armStretch { get; set; }
        public float legStretch { get; set; }
        public float feetSpacing { get; set; }
        public bool hasTranslationDoF { get; set; }
    }

    public struct HumanPose
    {
        public float[] muscles;
    }

    /// <summary>Inert: GetHumanPose reports a neutral pose (all muscles 0); SetHumanPose keeps the last pose.</summary>
    public class HumanPoseHandler : IDisposable
    {
        HumanPose m_Pose;
        public HumanPoseHandler(Avatar avatar, Transform root)
        {
            m_Pose = new HumanPose { muscles = new float[HumanTrait.MuscleCount] };
        }
        /// <summary>
        /// Copies out the muscles last passed to SetHumanPose (zeros until then) rather than
        /// reading them from the bones as Unity does; SetHumanPose moves no transform.
        /// </summary>
        public void GetHumanPose(ref HumanPose humanPose)
        {
            humanPose.muscles = (float[])m_Pose.muscles.Clone();
        }
        public void SetHumanPose(ref HumanPose humanPose)
        {
            if (humanPose.muscles != null) m_Pose.muscles = (float[])humanPose.muscles.Clone();
        }
        public void Dispose() { }
    }

    public static class HumanTrait
    {
        /// <summary>Unity's human bone names, in HumanBodyBones order.</summary>
        public static string[] BoneName => (string[])s_BoneNames.Clone();

        static readonly string[] s_BoneNames =
        {
            "Hips", "LeftUpperLeg", "RightUpperLeg", "LeftLowerLeg", "RightLowerLeg", "LeftFoot", "RightFoot", "Spine", "Chest",
            "Neck", "Head", "LeftShoulder", "RightShoulder", "LeftUpperArm", "RightUpperArm", "LeftLowerArm", "RightLowerArm",
            "LeftHand", "RightHand", "LeftToes", "RightToes", "LeftEye", "RightEye", "Jaw",
            "Left Thumb Proximal", "Left Thumb Intermediate", "Left Thumb Distal",
            "Left Index Proximal", "Left Index Intermediate", "Left Index Distal",
            "Left Middle Proximal", "Left Middle Intermediate", "Left Middle Distal",
            "Left Ring Proximal", "Left Ring Intermediate", "Left Ring Distal",
            "Left Little Proximal", "Left Little Intermediate", "Left Little Distal",
            "Right Thumb Proximal", "Right Thumb Intermediate", "Right Thumb Distal",
            "Right Index Proximal", "Right Index Intermediate", "Right Index Distal",
            "Right Middle Proximal", "Right Middle Intermediate", "Right Middle Distal",
            "Right Ring Proximal", "Right Ring Intermediate", "Right Ring Distal",
            "Right Little Proximal", "Right Little Intermediate", "Right Little Distal",
            "UpperChest"
        };

        public static int BoneCount => s_BoneNames.Length;
        public static int MuscleCount => 95;

        /// <summary>The stand-in has no muscle limit table: every muscle ranges over -100..100 (degrees).</summary>
        public static float GetMuscleDefaultMin(int i) => -100f;
        public static float GetMuscleDefaultMax(int i) => 100f;
    }
}
