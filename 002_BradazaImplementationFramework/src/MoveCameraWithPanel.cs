/*
 * Resizes the camera's viewport width along with a panel's tween. As percent runs from 0 to 1, the
 * width grows from its starting value to 1 when on is false, and shrinks from 1 back to that value
 * when on is true.
 */
using UnityEngine;

public class MoveCameraWithPanel : MonoBehaviour
{
	public UNOui_Animate AnimationPanel;
	public Camera Camera;

	private float amountToTweenTo = 1f;
	Rect cameraRect;
	float initialWidth;
	void Start()
	{
		cameraRect = Camera.rect;
		initialWidth = Camera.rect.size.x;
		AnimationPanel.OnTweenHappening += TweenIsUpdating;
	}

	private void TweenIsUpdating(float percent, bool on)
	{
		var widthDelta = (amountToTweenTo - initialWidth) * percent;
		if (!on)
		{
			cameraRect.size = new Vector2(widthDelta + initialWidth, cameraRect.size.y);
		}
		else
		{
			cameraRect.size = new Vector2(amountToTweenTo - widthDelta, cameraRect.size.y);
		}
		Camera.rect = cameraRect;
	}

	void Update()
	{

	}
}
