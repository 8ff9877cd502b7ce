/*
 * Passes the app's camera requests on to one CameraController and keeps the avatar that is
 * currently selected, with its Animator, so that bone heights can be read. Setting a target
 * records the avatar first, then hands its transform to the controller. Pan, rotate and zoom
 * requests, resets and hiding go straight through without changes.
 */
using UnityEngine;


using Lean.Touch;

using DG.Tweening;
using UnityEngine.EventSystems;

public class CameraManager : VRSingleton<CameraManager>
{
    public CameraController cameraController;
    public bool camIsActive;

    public GameObject currentSelectedAvatar;
    public Animator currentAnimator;
    
    public GameObject isActiveMarker;

    public void ResetCamera(bool immediate = false)
    {
        cameraController.Reset(immediate);
    }

    public void HideAvatar(bool inMode)
    {
        cameraController.HideTarget(inMode);
    }
    
    public void SetCurrentAvatar(GameObject inAvatar)
    {
        currentSelectedAvatar = inAvatar;
        // currentAnimator is null when the avatar has no Animator. GetBoneTransform and
        // GetBoneYPosition handle that.
        currentAnimator = currentSelectedAvatar.GetComponent<Animator>();
    }

    /// <summary>
    /// SetTarget turns the camera on and resets it at once to its start pan, rotation and zoom.
    /// </summary>
    public void SetCameraTarget(Transform inTarget)
    {
        SetCurrentAvatar(inTarget.gameObject);
        cameraController.SetTarget(inTarget);
    }

    /// <summary>
    /// Acts only on a change of state, and the marker, when assigned, is shown or hidden to match.
    /// </summary>
    public void SetControllerActive(bool isActive)
    {
        if (camIsActive != isActive)
        {
            camIsActive = isActive;
            cameraController.SetCameraActive(camIsActive);
            
            if (isActiveMarker != null)
                isActiveMarker.SetActive(camIsActive);
        }
    }

    public void SetCameraEnabled(bool inEnabled)
    {
        cameraController.SetCameraEnabled(inEnabled);
    }

    public void SetCameraTargetPosition(float inPanY, float inRotY, float inZoom)
    {
        cameraController.SetPanRotateAndZoom(inPanY, inRotY, inZoom);
    }

    /// <summary>
    /// Recomputes the spinner position right away, since the controller otherwise only does this
    /// when a zoom changes the field of view.
    /// </summary>
    public void SetCameraToZero(bool setToZero)
    {
        cameraController.ShouldOffsetSpinner = !setToZero;
        cameraController.UpdateCharacterPosition();
    }

    public void SetCameraZoom(float inZoom)
    {
        cameraController.SetCameraZoom(inZoom);
    }

    public Transform GetBoneTransform(HumanBodyBones inBoneID)
    {
        Transform boneTransform = null;
        
        if (currentAnimator != null)
        {
            boneTransform = currentAnimator.GetBoneTransform(inBoneID);
        }
        
        return boneTransform;
    }

    public float GetBoneYPosition(HumanBodyBones inBoneID)
    {
        float yPos = 0;
        
        // No Animator or missing bones give 0.
        Transform boneTransform = GetBoneTransform(inBoneID);
        
        if (boneTransform != null)
        {
            // World-space height, not local to the avatar.
            yPos = boneTransform.position.y;
        }
        
        return yPos;
    }
}
