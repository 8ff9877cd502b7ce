using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Press-and-hold and hover for a Button on the same object: OnLongClick fires once the pointer has
/// been held down longClickTime seconds and again every repeatTime while it stays down (the zoom
/// buttons zoom on while held); OnHoverStarted/OnHoverEnded follow the pointer entering and leaving.
/// </summary>
[RequireComponent(typeof(Button))]
public class ButtonTouchControl : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    public delegate void ButtonEvent(Button btn);
    public event ButtonEvent OnLongClick;
    public event ButtonEvent OnHoverStarted;
    public event ButtonEvent OnHoverEnded;

    public float longClickTime = 0.5f;
    public float repeatTime = 0.1f;

    Button button;
    bool isDown;
    float nextFire;

    void Awake()
    {
        button = GetComponent<Button>();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        isDown = true;
        nextFire = Time.time + longClickTime;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isDown = false;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (OnHoverStarted != null) OnHoverStarted(button);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isDown = false;
        if (OnHoverEnded != null) OnHoverEnded(button);
    }

    void Update()
    {
        if (isDown && button.interactable && Time.time >= nextFire)
        {
            nextFire = Time.time + repeatTime;
            if (OnLongClick != null) OnLongClick(button);
        }
    }

    /// <summary>
    /// Scrolls the ScrollRect holding this button so that the button sits at the start (left) of the
    /// view; KeepSubcatInRightSpot calls it every frame for the selected sub-category.
    /// </summary>
    public void MoveToRightSpot()
    {
        var scroll = GetComponentInParent<ScrollRect>();
        if (scroll == null || scroll.content == null || transform.parent != scroll.content)
        {
            return;
        }
        var rect = (RectTransform)transform;
        var position = scroll.content.anchoredPosition;
        position.x = -(rect.anchoredPosition.x - rect.rect.width * rect.pivot.x);
        scroll.content.anchoredPosition = position;
    }
}
