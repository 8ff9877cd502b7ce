/*
 * Drives a two-axis picker inside this rect. While the pointer is held, Update maps the mouse into
 * the rect's local space each frame. It clamps the point to a 182-unit square centred on the
 * origin, moves the SelectionImage marker there, and stores the 0..1 position in XY before raising
 * SVChanged. SetSV runs the same path starting from given s and v values. Pointer down and drag
 * set the held flag and pointer up clears it. Start must have cached the parent GraphicRaycaster
 * first, because its eventCamera is used for the conversion.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using Camera = UnityEngine.Camera;

namespace CollapsibleUI
{
    public class ColorInputControl : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        private bool clicked = false;
        public RectTransform SelectionImage;
        public Vector2 XY;
        public UnityEvent SVChanged;
        private GraphicRaycaster ray;
    
        void Awake()
        {
         
        }
        void Start()
        {
            XY = new Vector2(0, 0);
            ray = GetComponentInParent<UnityEngine.UI.GraphicRaycaster>();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            Vector2 localPosition;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform,
                Input.mousePosition, ray.eventCamera, out localPosition);
            clicked = true;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            clicked = false;
        }


        public void SetSV(float s, float v)
        {

            // Example: s = 0.5 gives 0.5 * 182 - 91 = 0, the centre; s = 1 gives 91, the right
            // edge.
            float x = s * 182 - (91f);
            float y = v * 182 - (91f);
            Vector2 position = new Vector2(x, y);
            ProcessMovement(position);
        }

        private void ProcessMovement(Vector2 i_position)
        {
            Vector2 position = i_position;
            float x = position.x;
            float y = position.y;
            // The clamp keeps the marker inside the square even when the mouse leaves the rect
            // during a drag.
            if (x < -91f)
            {
                x = -91f;
            }
            if(x>91f)
            {
                x = 91f;
            }
            if (y < -91f)
            {
                y = -91f;
            }
            if (y > 91f)
            {
                y = 91f;
            }
            SelectionImage.anchoredPosition = new Vector2(x, y);
            // Maps the clamped -91..91 range back to 0..1; x = 0 gives (0 + 91) / 182 = 0.5.
            x = (x-(-91)) / 182;
            y = (y-(-91)) / 182;

            XY.x = x;
            XY.y = y;

            SVChanged?.Invoke();

        }

        void Update()
        {   
            // Tracking happens here rather than in OnDrag, so the marker follows the mouse every
            // frame from the first press, before any drag begins.
            if (clicked)
            {
                Vector2 localPosition;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform,
                Input.mousePosition, ray.eventCamera, out localPosition);
                ProcessMovement(localPosition);
            }
               
        }

        public void OnDrag(PointerEventData eventData)
        {
            clicked = true;
        }
    }
}
