/*
 * Sizes a scroll area once, after the first frame. Its height is capped at the layout element's
 * preferred height, or shrinks to the content when the content is smaller. The layout groups are
 * then disabled to freeze the result. While the user drags, it also records the vertical scroll
 * position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class ScrollHeight : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
{
    public RectTransform Content;
    public LayoutElement layoutElement;
    public ScrollRect scroll;
    private int layoutMaxSize = 340;
    private bool isDragging = false;
    public float currentScrollVal = 1;

    public VerticalLayoutGroup viewport;
    public VerticalLayoutGroup content;
    void Start()
    {
        currentScrollVal = 1;
        scroll.onValueChanged.AddListener(ScrollValChanged);
        StartCoroutine(SetupView());
    }

    System.Collections.IEnumerator SetupView()
    {
        // The cap is read before waiting, while the preferred height still holds its configured
        // value.
        layoutMaxSize = (int)layoutElement.preferredHeight;
        // Waits for the end of the frame so the content has been laid out and sizeDelta is
        // meaningful.
        yield return new WaitForEndOfFrame();
        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
        // With a cap of 340, content of 500 keeps the height at 340 so the area scrolls. Content
        // of 200 lowers the cap to 200, so no empty space is left.
        if (Content.sizeDelta.y > layoutMaxSize)
        {
            layoutElement.enabled = true;
        }
        else
        {
            layoutElement.enabled = false;
            layoutMaxSize = (int)Content.sizeDelta.y;
        }

        GetComponent<VerticalLayoutGroup>().childControlHeight = false;
        GetComponent<VerticalLayoutGroup>().childControlHeight = true;

        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());

        layoutElement.enabled = true;
        layoutElement.preferredHeight = layoutMaxSize;

        // With these groups off, later changes to the content size are no longer laid out again
        // here.
        GetComponent<VerticalLayoutGroup>().enabled = false;
        viewport.enabled = false;
        content.enabled = false;

    }

    public void ScrollValChanged(Vector2 val)
    {
        // Only drag-driven changes are stored, so movement after release, such as inertia, does
        // not update currentScrollVal. A value of 1 means the top.
        if (isDragging)
        {
            currentScrollVal = (val.y);
        }

    }

    void Update()
    {
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        isDragging = true;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        isDragging = false;
    }

    public void OnDrag(PointerEventData eventData)
    {
        isDragging = true;
    }
}
