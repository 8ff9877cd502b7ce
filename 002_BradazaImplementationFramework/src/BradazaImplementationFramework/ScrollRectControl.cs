/*
 * Keeps a ScrollRect from scrolling until a drag has moved farther than Threshold, so short
 * presses behave as clicks and longer ones scroll. Start saves the ScrollRect's original axis
 * flags and turns both axes off. OnDrag restores them once the threshold is passed, and OnEndDrag
 * turns them off again. Pointer and drag events are relayed to subscribers only while use is true.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BradazaImplementationFramework
{
    public class ScrollRectControl : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler, IInitializePotentialDragHandler
    {
        public delegate void PointerDown();
        public delegate void PointerUp();
        public delegate void DragBegin();
        public delegate void DragEnd();
        public delegate void Dragged();
        public delegate void PotentialDrag();

        public event PointerDown OnPointerIsDown;
        public event PointerUp OnPointerIsUp;
        public event DragBegin OnDragBegin;
        public event DragEnd OnDragEnd;
        public event Dragged OnDragged;
        public event PotentialDrag OnPotentialDrag;

        /// <summary>
        /// Gates only the event relays; the threshold logic runs regardless. Being non-serialized,
        /// it starts true on every load.
        /// </summary>
        [System.NonSerialized]
        public bool use = true;
        /// <summary>
        /// Measured in screen pixels, since it is compared with distances between
        /// eventData.position values.
        /// </summary>
        public float Threshold = 50f;

        protected Vector2 posStart, posCurrent, posStop;
        protected float distance = 0f;
        protected float distanceCurrent = 0f;
        protected bool isPressed = false;
        protected float clickTimeLast;
        public bool isDragging = false;

        protected ScrollRect _scrollRect = null;
        protected bool _scrollRectHorizontal = false;
        protected bool _scrollRectVertical = false;

        /// <summary>
        /// Requires a ScrollRect on the same GameObject. The flags saved here are what
        /// EnableScrolling restores.
        /// </summary>
        public void Start()
        {
            _scrollRect = this.gameObject.GetComponent<ScrollRect>();
            _scrollRectHorizontal = _scrollRect.horizontal;
            _scrollRectVertical = _scrollRect.vertical;
            DisableScrolling();
        }

        protected void EnableScrolling()
        {
            _scrollRect.horizontal = _scrollRectHorizontal;
            _scrollRect.vertical = _scrollRectVertical;
        }

        protected void DisableScrolling()
        {
            _scrollRect.horizontal = false;
            _scrollRect.vertical = false;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (use && OnPointerIsDown != null)
            {
                UnityEngine.Debug.Log("Pointer Down!");
                OnPointerIsDown();
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            isPressed = false;

            if (use && OnPointerIsUp != null)
            {
                OnPointerIsUp();
            }
        }

        public void OnMove(PointerEventData eventData)
        {
        }

        /// <summary>
        /// Resets per-gesture state so each drag is measured from its own start point.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            isPressed = true;
            posStart = eventData.position;
            posStop = eventData.position;
            distance = 0f;
            distanceCurrent = 0f;
            isDragging = false;

            if (use && OnDragBegin != null)
            {
                OnDragBegin();
            }
        }

        /// <summary>
        /// distanceCurrent keeps the farthest distance reached, so moving back does not lower it.
        /// With Threshold 50, a move from (0,0) to (30,40) is exactly 50 and stays blocked, while
        /// (31,40) is about 50.6 and unlocks scrolling. OnDragged fires only until the threshold is
        /// crossed.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            // Stop the gallery scrolling if it hasn't reached a distance yet
            if (!isDragging)
            {
                posCurrent = eventData.position;
                float tempDist = (posCurrent - posStart).magnitude;

                if (tempDist > distanceCurrent)
                {
                    distanceCurrent = tempDist;

                    if (distanceCurrent > Threshold)
                    {
                        isDragging = true;
                        EnableScrolling();
                    }
                }

                if (use && OnDragged != null)
                {
                    OnDragged();
                }

                if (!isDragging)
                {
                    // Stop the scroll event completely, the only way to do this is to set dragging param to false
                    eventData.dragging = false;
                }
            }
        }

        /// <summary>
        /// A drag that never passed the threshold is logged as a click. Scrolling is disabled again
        /// so the next gesture starts blocked.
        /// </summary>
        public void OnEndDrag(PointerEventData eventData)
        {
            isPressed = false;
            posStop = eventData.position;
            distance = (posStop - posStart).magnitude;

            if(!isDragging)
            {
                UnityEngine.Debug.LogError("This is a click event");
            }

            isDragging = false;

            DisableScrolling();

            if (use && OnDragEnd != null)
            {
                OnDragEnd();
            }
        }

        public void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (use && OnPotentialDrag != null)
            {
                OnPotentialDrag();
            }
        }
    }
}
