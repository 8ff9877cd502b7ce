// Stand-in for the Post Processing Stack v2 plug-in (UnityEngine.Rendering.PostProcessing: PostProcessLayer,
// PostProcessVolume, PostProcessProfile, PostProcessResources, FastApproximateAntialiasing); not its code.
// Inert: nothing is rendered. PostProcessLayer keeps its resources in the private field m_Resources, as the
// plug-in does, because CameraScaler.cs reads that field by reflection.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessResources : ScriptableObject { }

    public sealed class PostProcessProfile : ScriptableObject { }

    [System.Serializable]
    public sealed class FastApproximateAntialiasing
    {
        public bool fastMode = false;
    }

    public sealed class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing { None, FastApproximateAntialiasing, SubpixelMorphologicalAntialiasing, TemporalAntialiasing }

        public Transform volumeTrigger;
        public LayerMask volumeLayer;
        public Antialiasing antialiasingMode = Antialiasing.None;
        public FastApproximateAntialiasing fastApproximateAntialiasing = new FastApproximateAntialiasing();

        [SerializeField]
        private PostProcessResources m_Resources;

        public void Init(PostProcessResources resources)
        {
            if (resources != null) m_Resources = resources;
        }
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile sharedProfile;
        public bool isGlobal = false;
        public float weight = 1f;
        public float priority = 0f;

        PostProcessProfile m_InternalProfile;

        /// <summary>An instance of sharedProfile made on first read, as the plug-in does; setting it replaces the instance.</summary>
        public PostProcessProfile profile
        {
            get
            {
                if (m_InternalProfile == null && sharedProfile != null)
                {
                    m_InternalProfile = Object.Instantiate(sharedProfile);
                    m_InternalProfile.name = sharedProfile.name;
                }
                return m_InternalProfile;
            }
            set { m_InternalProfile = value; }
        }
    }
}
