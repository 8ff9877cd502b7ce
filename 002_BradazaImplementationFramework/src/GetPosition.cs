/*
 * Returns the screen position of this UI element's bottom-left world corner, projected through the
 * world camera of its parent canvas; it also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class GetPosition : MonoBehaviour
{
	public Vector3 GetPixelPosition()
	{
		var m_CanvasRect = GetComponent<RectTransform>();
		var m_Corners = new Vector3[4];
		m_CanvasRect.GetWorldCorners(m_Corners);

		var Canvas = GetComponentInParent<Canvas>().worldCamera;
		return Canvas.WorldToScreenPoint(m_Corners[0]);
	}

	void Start()
	{

	}

	void Update()
	{

	}
}
