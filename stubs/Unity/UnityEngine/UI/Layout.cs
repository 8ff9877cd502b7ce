// Stand-in for the Unity engine API (UnityEngine.UI layout: LayoutElement, layout groups, AspectRatioFitter, LayoutRebuilder, GraphicRaycaster); not Unity's code.
// Layout is inert: the values are stored, no rectangle is computed.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
    }

    public abstract class LayoutGroup : UIBehaviour { }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childControlHeight { get; set; } = true;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }

        public AspectMode aspectMode { get; set; }
        public float aspectRatio { get; set; } = 1f;
    }

    public static class LayoutRebuilder
    {
        /// <summary>No layout engine: nothing to rebuild.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    /// <summary>Raycaster of a Canvas. There is no pointer device, so it never hits; eventCamera is settable for tests.</summary>
    public class GraphicRaycaster : BaseRaycaster
    {
        Camera m_EventCamera;

        public override Camera eventCamera { get { return m_EventCamera; } }
    }
}
