/*
 * Drives blend-shape weights on this object's morphable components from an animation curve. The
 * curve's time comes either from a manual play clock or from the Animator's current state. The
 * first Update calls Initialize, which resolves the controller and Animator for non-manual modes
 * and matches m_morphableGuids against MorphableItem components on this GameObject. On each later
 * frame, Update works out a time and, only when it differs from the last sampled one, evaluates
 * the curve, scales it by 100 and writes it into every matched mesh's blend shape. Play, Pause,
 * Stop and SetTime change only the manual clock.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WelsaDex.Primitives;
using Bradaza.Serialization;
using Google.Protobuf;
using Bradaza.Asset;
using PlayMode = WelsaDex.Primitives.PlayMode;
using WrapMode = UnityEngine.WrapMode;

namespace Bradaza.Asset
{
    /// <summary>
    /// Unity also runs Update in edit mode, so blend shapes follow the curve while editing.
    /// </summary>
    [ExecuteInEditMode]
    class MorphableAnimationItem : ItemBase, IBradazaBaseInterface
    {
        public enum PlayState
        {
            Playing,
            Paused,
            Stopped
        }

        override public BradazaPrimitiveType PrimitiveType { get { return BradazaPrimitiveType.PrimMorphableAnimation; } }
        override public SchematicType SchematicType { get { return SchematicType.MorphableAnimationItem; } }
        /// <summary>
        /// Gives the fraction of the curve's span reached by the last sampled time, wrapped into
        /// one cycle; the span is the last key's time, or 1 for an empty curve. Example: last key
        /// at 2 and m_prevTime 3.5 gives 1.75 % 1 = 0.75.
        /// </summary>
        public float Progress { get {
                var duration = 1f;
                if(m_animationCurve != null && m_animationCurve.length > 0)
                {
                    duration = m_animationCurve.keys[m_animationCurve.length - 1].time;
                }
                return (m_prevTime / duration) % 1f;
            } }
        public float CurrentTime { get { return m_prevTime; } }
        public float CurrentValue { get { return m_animationCurve == null ? 0 : m_animationCurve.Evaluate(m_prevTime); } }
        public PlayState CurrentState { get { return m_playState; } }

        public PlayMode m_playMode = PlayMode.Manual;
        public List<string> m_morphableGuids = new List<string>();
        public string m_controllerId = "";
        public string m_controllerLayer = "Base Layer";
        public int m_controllerClip = 0;
        public AnimationCurve m_animationCurve = new AnimationCurve();

        public List<MorphableItem> m_detectedMorphables = new List<MorphableItem>();
        public List<MorphableItem> m_morphables = new List<MorphableItem>();

        public RuntimeAnimatorController m_controller = null;
        public Animator m_animator = null;
        public AnimatorStateInfo m_state;
        public int m_animLayer = 0;
        public AnimationClip m_clip = null;
        bool m_initialized = false;

        private PlayState m_playState = PlayState.Stopped;
        private float m_playTime = 0f;
        /// <summary>
        /// A value of -1 means nothing has been sampled yet, so a first time of 0 still differs and
        /// causes a write.
        /// </summary>
        private float m_prevTime = -1f;

        public MorphableAnimationItem()
        {
            BradazaGuid = System.Guid.NewGuid().ToString();
            BradazaName = "Morphable Animation: " + BradazaGuid;

            m_animationCurve.preWrapMode = WrapMode.Clamp;
            m_animationCurve.postWrapMode = WrapMode.Clamp;
        }

        #region Public Play Control
        public void Play()
        {
            m_playState = PlayState.Playing;
        }

        public void Pause()
        {
            m_playState = PlayState.Paused;
        }

        public void Stop()
        {
            m_playState = PlayState.Stopped;
            m_playTime = 0f;
        }

        /// <summary>
        /// Only Manual mode reads m_playTime, so this has no effect in the controller modes; while
        /// paused, the new time is still applied on the next Update.
        /// </summary>
        public void SetTime(float time)
        {
            m_playTime = time;
        }
        #endregion

        private void Start()
        {
            // Forces the next Update to rerun Initialize.
            m_initialized = false;
        }

        public void Initialize()
        {
            // Setup the controller inputs
            if(m_playMode != PlayMode.Manual)
            {
                // Returning here leaves m_initialized false, so Update retries Initialize every
                // frame; the two failures below disable the component instead.
                if(string.IsNullOrEmpty(m_controllerId))
                {
                    UnityEngine.Debug.LogError("MorphableAnimation: Missing controller id which is required for selected play mode.");
                    return;
                }
                m_controller = Resources.Load<RuntimeAnimatorController>(m_controllerId);
                m_animator = GetComponent<Animator>();
                if (m_controller == null)
                {
                    UnityEngine.Debug.LogError("MorphableAnimation: Failed to find RuntimeAnimatorController resource.");
                    this.enabled = false;
                    return;
                }
                if(m_animator == null)
                {
                    UnityEngine.Debug.LogError("MorphableAnimation: Failed to find Animator component.");
                    this.enabled = false;
                    return;
                }
                // An unknown layer name gives -1, which Update's range check rejects before
                // sampling.
                m_animLayer = m_animator.GetLayerIndex(m_controllerLayer);
            }
            else
            {
                m_playState = PlayState.Stopped;
            }
            // Resetting the last sampled time makes the next Update rewrite every weight.
            m_prevTime = -1f;

            // Find all morphable references
            GetComponents(m_detectedMorphables);
            m_morphables.Clear();
            // m_morphables keeps the order of m_morphableGuids; a guid with no matching component
            // is dropped, and a repeated guid adds the same component twice.
            foreach(var guid in m_morphableGuids)
            {
                var found = m_detectedMorphables.Find(x => x.BradazaGuid == guid);
                if (found != null) m_morphables.Add(found);
            }
            m_initialized = true;
        }

        private void Update()
        {
            if (!m_initialized) Initialize();
            if (!m_initialized) return;

            #region Get and validate timeline position
            float time = 0f;
            if (m_playMode != PlayMode.Manual)
            {
                if (m_controller == null || m_animator == null) return;
                // Sampling stops if the Animator is running some other controller or nothing was
                // matched.
                if (m_controller != m_animator.runtimeAnimatorController || m_morphables.Count == 0)
                {
                    return;
                }
                if (m_animLayer >= 0 && m_animLayer < m_animator.layerCount)
                {
                    m_state = m_animator.GetCurrentAnimatorStateInfo(m_animLayer);
                }
                else
                {
                    return;
                }

                if (m_playMode == PlayMode.Controller)
                {
                    // m_controllerClip selects one of the current state's clips, and the curve is
                    // read in seconds. Example: a looping state at normalizedTime 2.25 with a
                    // 4-second clip gives 0.25 * 4 = 1.
                    m_clip = m_animator.GetCurrentAnimatorClipInfo(m_animLayer)[m_controllerClip].clip;
                    time = (m_state.loop ? m_state.normalizedTime % 1f : m_state.normalizedTime) * m_clip.length;
                }
                else if (m_playMode == PlayMode.ControllerNormalized)
                {
                    // In this mode the normalized time is fed to the curve directly, so the curve
                    // keys are authored in 0..1 per loop. A looping state keeps only the fractional
                    // part, and a non-looping state clamps once past its last key.
                    time = m_state.loop ? m_state.normalizedTime % 1f : m_state.normalizedTime;
                }
            }
            else
            {
                if (m_playState == PlayState.Playing)
                {
                    // The manual clock grows without bound; the clamped curve holds its last key's
                    // value once past it.
                    m_playTime += Time.deltaTime;
                }
                time = m_playTime;
            }
            #endregion

            #region Update Blend Shapes
            // Skipping unchanged times means a paused or stopped clock writes nothing. Stop resets
            // the clock to 0, so it writes the curve's value at 0 once.
            if (m_animationCurve != null && time != m_prevTime)
            {
                foreach(var m in m_morphables)
                {
                    // Null check
                    if (m == null)
                    {
                        continue;
                    }
                    // The curve's value is scaled by 100, so a curve value of 0.5 gives a weight
                    // of 50.
                    float value = m_animationCurve.Evaluate(time) * 100;
                    UpdateBlendShapes(m, value);
                }
                m_prevTime = time;
            }
            #endregion
        }

        /// <summary>
        /// For each mesh, looks up its blend-shape index by the mesh's guid. A missing entry
        /// throws, which is caught as -1, and that mesh is skipped, as is any mesh without a
        /// SkinnedMeshRenderer.
        /// </summary>
        private void UpdateBlendShapes(MorphableItem mi, float value)
        {
            foreach (var kp in mi.meshItems)
            {
                MeshItem m = kp.Value;
                if (m.SMR == null)
                {
                    continue;
                }
                int index = -1;
                try
                {
                    index = mi.blendshapeIndexes[m.BradazaGuid];
                }
                catch (Exception) { index = -1; }
                if (index < 0)
                {
                    continue;
                }
                // Leaves the weight alone when it already matches, which avoids redundant writes.
                if (Mathf.Approximately(value, m.SMR.GetBlendShapeWeight(index)))
                {
                    continue;
                }
                m.SMR.SetBlendShapeWeight(index, value);
            }
        }
    }
}
