// Stand-in for the Post Processing Stack v1 plug-in (UnityEngine.PostProcessing: PostProcessingBehaviour,
// PostProcessingProfile, PostProcessingModel and the two models the code switches, GraphicsUtils.Destroy); not its code.
// Inert: nothing is rendered; the switches are kept as state. The project itself declares
// UnityEngine.PostProcessing.MaterialFactory, so this file does not.
namespace UnityEngine.PostProcessing
{
    public abstract class PostProcessingModel
    {
        bool m_Enabled;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public abstract void Reset();
    }

    public class ChromaticAberrationModel : PostProcessingModel
    {
        public override void Reset() { enabled = false; }
    }

    public class MotionBlurModel : PostProcessingModel
    {
        public override void Reset() { enabled = false; }
    }

    public class PostProcessingProfile : ScriptableObject
    {
        public ChromaticAberrationModel chromaticAberration = new ChromaticAberrationModel();
        public MotionBlurModel motionBlur = new MotionBlurModel();
    }

    /// <summary>Camera component of the v1 stack. In a scene its profile is an asset; the host sets it.</summary>
    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }

    /// <summary>The stack's helper that the project's own MaterialFactory.cs calls.</summary>
    public static class GraphicsUtils
    {
        /// <summary>Destroy in play mode, DestroyImmediate otherwise; null is ignored.</summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            if (Application.isPlaying) Object.Destroy(obj);
            else Object.DestroyImmediate(obj);
        }
    }
}
