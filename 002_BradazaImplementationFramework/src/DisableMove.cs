/*
 * On pointer enter, sets the camera controller's active state to reverse. On exit, it sets the
 * opposite unless allowOff is set, which leaves it as entering left it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DisableMove : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	public bool reverse;
	public bool allowOff;
	public void OnPointerEnter(PointerEventData eventData)
	{
		VRSingleton<CameraManager>.Instance.SetControllerActive(reverse);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if (!allowOff)
		{
			VRSingleton<CameraManager>.Instance.SetControllerActive(!reverse);
		}
	}
}
