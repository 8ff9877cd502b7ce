/*
 * Asks for confirmation before resetting the avatar. The reset button opens the popup and disables
 * camera control, and cancel closes it and re-enables the camera. Confirm subscribes to the
 * avatar-loaded event and starts a soft reset. When the reloaded avatar arrives, the handler
 * unsubscribes, re-enables the camera and repositions it, so it runs once per reset.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResetAvatar : MonoBehaviour
{
	public Button ResetButton;
	public GameObject ResetConfirmPopup;
	public Button CancelButton;
	public Button ConfirmButton;
	public CameraController cameraControl;
	bool isShowing;
	void Start()
	{
		ResetButton.onClick.AddListener(ResetButtonClicked);
		CancelButton.onClick.AddListener(CancelButtonClicked);
		ConfirmButton.onClick.AddListener(ConfirmButtonClicked);
	}

	private void CancelButtonClicked()
	{
		isShowing = false;
		ResetConfirmPopup.SetActive(false);
		cameraControl.isEnabled = true;
	}

	private void ConfirmButtonClicked()
	{
		ResetConfirmPopup.SetActive(false);
		BaseFigure.OnAvatarLoaded += AvatarLoaded;
		BaseFigure._instance.DoSoftAvatarReset();
	}

	private void AvatarLoaded()
	{
		BaseFigure.OnAvatarLoaded -= AvatarLoaded;
		cameraControl.isEnabled = true;
		isShowing = false;
        cameraControl.UpdateCharacterPosition();
	}

	private void ResetButtonClicked()
	{
		if (!isShowing)
		{
			isShowing = true;
			ResetConfirmPopup.SetActive(true);
			cameraControl.isEnabled = false;
		}
	}
}
