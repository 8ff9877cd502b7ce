// Stand-in for the Unity engine API (UnityEngine.UI layout: LayoutElement, layout groups, AspectRatioFitter, LayoutRebuilder, GraphicRaycaster); not Unity's code.
// Layout is inert: the values are stored, no rectangle is computed.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }
        public float minWidth { get; set; } = -1f;
        public float minHeight { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
        public float flexibleWidth { get; set; } = -1f;
        public float flexibleHeight { get; set; } = -1f;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public TextAnchor childAlignment { get; set; }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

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

        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }

    /// <summary>Raycaster of a Canvas. There is no pointer device, so it never hits; eventCamera is settable for tests.</summary>
    public class GraphicRaycaster : BaseRaycaster
    {
        Camera m_EventCamera;

        public override Camera eventCamera { get { return m_EventCamera; } }

        /// <summary>Stand-in helper: the camera a screen-space-camera or world-space canvas would use.</summary>
        public void SetEventCamera(Camera camera) { m_EventCamera = camera; }
    }
}
