using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Lean.Touch;

using System;
using DG.Tweening;
using UnityEngine.EventSystems;
using System.IO;
using System.Diagnostics;
using Bradaza.Asset;
using Debug = UnityEngine.Debug;

/// <summary>
/// Drives the viewer camera. Pitch and yaw spin the target, the camera's local Y pans and the field
/// of view or orthographic size zooms. Input is read and smoothed in LateUpdate, and screenshot
/// requests raised in Update are carried out there too.
/// </summary>
public class CameraController : MonoBehaviour
{
    #region SETTINGS

    // This tells the script if we can interact with it or not
    public bool canInteract = false;
    
    // This tells us if the camera is enabled or not
    public bool isEnabled;

    // This tells us if the camera is automatically moving somewhere - it shouldn't be rotatable while it moves to the new position!
    public bool isAutoMove;
    
    // Allows you to force rotation with a specific amount of fingers (0 = any)
    [Tooltip("Allows you to force rotation with a specific amount of fingers (0 = any)")]
    public int rotateFingerCount = 0;

    // Allows you to Zoom with a specific amount of fingers (0 = any)
    [Tooltip("Allows you to Zoom with a specific amount of fingers (0 = any)")]
    public int zoomFingerCount = 2;
    
    // Allows you to force pan with a specific amount of fingers (0 = any)
    [Tooltip("Allows you to force pan with a specific amount of fingers (0 = any)")]
    public int panFingerCount = 0;
    
    
    
    // How long it's going to take for the camera to move up/down
    public float autoPanTime = 0.25f;
    
    // How long it's going to take to rotate the camera
    public float autoRotTime = 0.25f;
    
    // How long it's going to take to zoom in or out
    public float autoZoomTime = 0.25f;

    // Ignore fingers with StartedOverGui?
    [Tooltip("Ignore fingers with StartedOverGui?")]
    public bool IgnoreGuiFingers;
    
    // Does translation require an object to be selected?
    [Tooltip("Does translation require an object to be selected?")]
    public LeanSelectable RequiredSelectable;

    // Common variables
    [Tooltip("Common variables")]
    [Space(10)]
    public Camera mainCamera;
    /// <summary>
    /// The transform that rotates for yaw and pitch. Auto moves also read its local Y angle back to
    /// seed Yaw.
    /// </summary>
    public Transform target;
    private Vector3 currentTargetRot;
    private Transform camTrans;
    public float startPanY;
    public float startRotY;
    public float startZoom;


    // Yaw of the rotation in degrees
    [Tooltip("Yaw of the rotation in degrees")]
    [Space(10)]
    public float Yaw;
    
    // The strength of the yaw changes with horizontal finger movement
    [Tooltip("The strength of the yaw changes with horizontal finger movement")]
    public float YawSensitivity = 0.25f;

    // Limit the yaw to min/max?
    [Tooltip("Limit the yaw to min/max?")]
    public bool YawClamp;

    // The minimum yaw angle in degrees
    [Tooltip("The minimum yaw angle in degrees")]
    public float YawMin = -45.0f;

    // The maximum yaw angle in degrees
    [Tooltip("The maximum yaw angle in degrees")]
    public float YawMax = 45.0f;

    // How sharp the rotation value changes update
    [Tooltip("How sharp the rotation value changes update")]
    private float currentYaw;


    // Pitch of the rotation in degrees
    [Tooltip("Pitch of the rotation in degrees")]
    [Space(10)]
    public float Pitch;
    
    // The strength of the pitch changes with vertical finger movement
    [Tooltip("The strength of the pitch changes with vertical finger movement")]
    public float PitchSensitivity = 0.25f;

    // Limit the pitch to min/max?
    [Tooltip("Limit the pitch to min/max?")]
    public bool PitchClamp = true;

    // The minimum pitch angle in degrees
    [Tooltip("The minimum pitch angle in degrees")]
    public float PitchMin = -90.0f;

    // The maximum pitch angle in degrees
    [Tooltip("The maximum pitch angle in degrees")]
    public float PitchMax = 90.0f;
    
    // How smoothly this object moves from its current rotation to its target one
    public float rotDampening = 3.0f;
    
    // Common variables
    private float currentPitch;


    // The distance from the camera the world drag delta will be calculated from (this only matters for perspective cameras)
    public float panDistance = 1.0f;
    
    // The sensitivity of the movement, use -1 to invert
    [Tooltip("The sensitivity of the movement, use -1 to invert")]
    public float panSensitivity = 1.0f;
    
    // How smoothly this object moves to its target position
    [Tooltip("How smoothly this object moves to its target position")]
    public float panDampening = 10.0f;
    
    //Limit Y movement?
    [Tooltip("The distance from the camera the world drag delta will be calculated from (this only matters for perspective cameras)")]
    [Space(10)]
    public bool panClamp = false;
    //Limit Y movement minimum?
    public float panYMin;
    //Limit Y movement maximum?
    public float panYMax;

    // The remaining pan delta and the last camera position
    private Vector3 remainingDelta;
    /// <summary>
    /// The camera's local position before this frame's pan input. SetSmoothPan measures this
    /// frame's drag against it, so it must be written before PanCamera moves the camera.
    /// </summary>
    private Vector3 oldCamPos;

    // The current zoom of the camera
    [Tooltip("The current FOV/Size")]
    public float Zoom = 50.0f;

    // If you want the mouse wheel to simulate pinching then set the strength of it here
    [Tooltip("If you want the mouse wheel to simulate pinching then set the strength of it here")]
    [Space(10)]
    [Range(-1.0f, 1.0f)]
    public float WheelSensitivity;
    
    // The minimum FOV/Size we want to zoom to
    [Tooltip("The minimum FOV/Size we want to zoom to")]
    public float ZoomMin = 10.0f;

    // The maximum FOV/Size we want to zoom to
    [Tooltip("The maximum FOV/Size we want to zoom to")]
    public float ZoomMax = 60.0f;
    
    // Limit the FOV/Size?
    [Tooltip("Limit the FOV/Size?")]
    public bool ZoomClamp;
    
    // How quickly the zoom reaches the target value
    [Tooltip("How quickly the zoom reaches the target value")]
    public float zoomDampening = 10.0f;

    /// <summary>
    /// The smoothed zoom that moves toward Zoom each frame. The dampen factor sets how far it
    /// moves.
    /// </summary>
    private float currentZoom;
    /// <summary>
    /// The last value passed to SetCameraZoom, whether by a tween or by smoothing. It is read back
    /// when an auto move ends or is interrupted, so Zoom continues from where the tween stopped.
    /// </summary>
    private float currentAutoZoom;

    #endregion
    
    #region CONTROLLER

    // These are the two things that you may want to get updated as the camera moves
    public delegate void CameraPosUpdated(float xPos);
    /// <summary>
    /// Raised with the spinner's new world X each time UpdateCharacterPosition runs.
    /// </summary>
    public event CameraPosUpdated OnCameraPosUpdated;
    
    /// <summary>
    /// Raised only for perspective cameras, and only when the field of view actually changes.
    /// </summary>
    public delegate void FOVUpdated(float fov);
    public event FOVUpdated OnFOVUpdated;
    
    // This variable tells us at what Y Position the camera is at so we can update the avatar position respectively
    public float panYPos;
    // This variable tells us what Rotation does the Avatar go to
    public float rotTo;
    // This variable tells us what Zoom the camera is at so we can update the avatars size respectively
    public float zoomTo;

    // This is the reference to the Avatar's Spinner
    public Transform CharacterSpinner;

    // The canvas and the side panel; input is only taken left of the side panel
    public RectTransform ReferenceCanvas;
    public RectTransform SidePanel;
    /// <summary>
    /// Nothing in this file reads this flag. Update recomputes canInteract every frame instead.
    /// </summary>
    public bool interactable;

    // Screenshot requests, handled in LateUpdate
    private bool captureClear;
    private bool capture;

    // Whether the spinner gets offset from the center of the view
    public bool ShouldOffsetSpinner = true;
    
    /// <summary>
    /// The number of auto-move tweens still running. Going through the property fires
    /// AutoMoveFullyComplete once it reaches 0 or below.
    /// </summary>
    protected int _autoMoveCounter;
    protected int autoMoveCounter
    {
        get
        {
            return _autoMoveCounter;
        }
        set
        {
            _autoMoveCounter = value;
            // This check is also met when 3 is assigned from a lower value. That matters only if a
            // caller assigns 0 or less.
            if (_autoMoveCounter <= 0)
            {
                AutoMoveFullyComplete();
            }
        }
    }
    
    /// <summary>
    /// True for autoPanTime seconds after Reset. LateUpdate then takes input even when canInteract
    /// is false.
    /// </summary>
    bool isStarting = false;
    
    /// <summary>
    /// Maps each instance ID to its layer before a transparent capture. RestoreLayerRecursive reads
    /// it, and it is cleared before and after each capture.
    /// </summary>
    protected Dictionary<int, int> nodeToLayer = new Dictionary<int, int>();
    Tweener pan;
    Tweener rot;
    Tweener zoom;

    // This gets called everytime you enable the game object
    void OnEnable()
    {
        currentPitch = Pitch;
        currentYaw   = Yaw;
        currentZoom  = Zoom;
        
        // Handlers are added and removed as a pair. The Pitch, Yaw and Zoom values above are
        // copied first so enabling never jumps the camera.
        LeanTouch.OnGesture += OnGesture;
    }

    // This gets called everytime you disable the game object
    void OnDisable()
    {
        LeanTouch.OnGesture -= OnGesture;
    }

    // This gets called with every finger input from LeanTouch
    void OnGesture(List<LeanFinger> fingers)
    {
    }

    // As soon as the controller gets activated, this method gets called
    void Start()
    {
        //  Make sure the camera isn't null, otherwise you broke something - if you did
        if (mainCamera != null)
        {
            // Grab the camera transform for our own record
            camTrans = mainCamera.transform;
            // We only want the camera to start moving when we know what it needs to look at, aka the target
            SetCameraEnabled(false);
        }
        else
        {
            // When the camera is null, camTrans stays null. Later pan and auto-move code
            // dereferences it.
            Debug.LogError("Camera is null!");
        }
        
    }
    
    // This sets the camera back to it's original starting position and Angle of zoom and rot for the target
    public void Reset(bool immediate=false)
    {
        // If we want to do this immediately no animation required, simply set the paramaters to teh starting values
        if(immediate)
        {
            // These setters apply the values at once. The fields below are then set so smoothing
            // does not lerp back to the old pose.
            SetPanYPosition(startPanY);
            SetTargetRotation(startRotY);
            SetCameraZoom(startZoom);

            // Because we overrode the rotation and zoom with the set methods, we need to update the vars so the controller doesn't
            // go back to previous values from before
            Zoom = startZoom;
            Yaw = startRotY;
            // Pitch is always reset to level, whatever the previous tilt was.
            Pitch = 0;
            currentPitch = Pitch;
            currentYaw = Yaw;
            currentZoom = Zoom;
        }
        else
        {
            // Tell the camera to move to it's original position
            SetPanRotateAndZoom(startPanY, startRotY, startZoom);
        }
        
        // This tells the update to wait a sec before hijacking the input away from the auto move
        StartCoroutine( WaitForATimeInBeginning());
        
    }

    // This gives a slight delay before the look and pan resume after returning to default
    IEnumerator WaitForATimeInBeginning()
    {
        // Marks the camera as starting
        isStarting=true;
        // Waits the time of teh auto pan and gives the other auto methods some time to actually complete
        yield return new WaitForSeconds(autoPanTime);
        // Then ends the starting state
        isStarting=false;
    }

    // Moves the target (avatar) up out of frame
    public void HideTarget(bool inMode)
    {
        // Just a simple check to see if the target is actually set
        if (target != null)
        {
            // If we're in customization, move it to view, everything else, leave \ bring off the screen
            if (inMode)
            {
                // 10 units up in the target's local space, which moves the target out of frame.
                target.localPosition = new Vector3(0, 10.0f, 0);
            }
            else
            {
                target.localPosition = Vector3.zero;
            }
        }
    }

    // Sets the camera's target
    public void SetTarget(Transform inTarget)
    {
        // Set the target
        target = inTarget;
        // Turn on the camera
        SetCameraEnabled(true);
        // Tell the camera to set back to default position immediately
        Reset(true);
    }

    // This determines if we can look and pan with the camera, regardless of enabled status
    public void SetCameraActive(bool inMode)
    {
        // Update overwrites this every frame from the mouse position, so it lasts at most until
        // the next Update.
        canInteract = inMode;
    }

    // This tells the camera that there is an avatar to move with
    public void SetCameraEnabled(bool inMode)
    {
        isEnabled = inMode;
    }

    // This tells the camera to move to a specific position between play and customization
    public void SetPanRotateAndZoom(float inPanYPos, float inRot, float inZoom)
    {
        // If the camera is already automoving, we want to kill all the animations and update the avatar
        if (isAutoMove)
        {
            // Kill the animations
            DOTween.Kill("panTween");
            // The IDs must match the SetId calls below, or the running tweens would keep writing
            // values.
            DOTween.Kill("rotTween");
            DOTween.Kill("zoomTween");
            
            // Then after reset all variables so there isn't any lag and fighting of controls
            rot = null;
            zoom = null;
            pan = null;

            
            // Take over the zoom and rotation the animations reached
            Zoom = currentAutoZoom;
            currentZoom = Zoom;
            // Keeps the angle the interrupted tween reached, so smoothing does not snap back to an
            // old Yaw.
            Yaw = target.localEulerAngles.y;
            currentYaw = Yaw;
            
            // No longer auto moving
            isAutoMove = false;
        }
        
        // Have to make sure we actually have a target to translate, rotate and zoom
        if (target != null)
        {
            // Only move if we don't already have the same values as the intent is
            if (camTrans.localPosition.y != inPanYPos || (target.localEulerAngles.y != inRot || currentZoom != inZoom))
            {
                // Turn off the ability to interact and turn on the auto motion routines
                isAutoMove = true;
                // canInteract is recomputed in Update. isEnabled is what stops LateUpdate
                // smoothing from fighting the tweens.
                canInteract = false;
                isEnabled = false;
                
                // Update these values as they were what we wanted to animate to
                panYPos = inPanYPos;
                rotTo = inRot;
                zoomTo = inZoom;

                // 3 auto motions (zoom, yaw, pan)
                autoMoveCounter = 3;
                
                // The previous tween references are dropped before new ones are made. Killing by
                // ID above is what stops the old ones.
                rot = null;
                zoom = null;
                pan = null;
                
                // Pan Up or down
                pan = DOVirtual.Float(camTrans.localPosition.y, panYPos, autoPanTime,SetPanYPosition)
                    .OnComplete(AutoMoveComplete)
                    .SetId("panTween");

                // Rotate our character left or right
                rot = DOVirtual.Float(target.localEulerAngles.y, rotTo, autoRotTime, SetTargetRotation)
                    .OnComplete(AutoMoveComplete)
                    .SetId("rotTween");

                // Zoom In and out
                zoom = DOVirtual.Float(Zoom, zoomTo, autoRotTime, SetCameraZoom)
                    .OnComplete(AutoMoveComplete)
                    .SetId("zoomTween");
            }
        }
    }

    void AutoMoveComplete()
    {
        autoMoveCounter--;
    }
    
    /// <summary>
    /// Runs when the counter hits zero. It copies the final tween values into the smoothing targets
    /// before giving control back.
    /// </summary>
    void AutoMoveFullyComplete()
    {
        Zoom  = currentAutoZoom;
        currentZoom = Zoom;
        // This dereferences target without a null check.
        Yaw = target.localEulerAngles.y;
        currentYaw = Yaw;
        
        // Give control back to the user
        canInteract = true;
        isEnabled = true;
        
        isAutoMove = false;
    }

    // Sets the camera's Y Pos to the bone of either the eyes, head, chest, hips or ground
    public void SetPanYPosition(float inYPos)
    {
        // Update the Y position
        Vector3 tempPos = new Vector3(camTrans.localPosition.x, inYPos, camTrans.localPosition.z);
        // Only Y changes, so X and Z keep the values set by the scene.
        camTrans.localPosition = tempPos;
    }

    // Sets the target's rotation so it can look towards the camera
    public void SetTargetRotation(float inRotY)
    {
        // Just a simple check to see if the target is actually set
        if (target != null)
        {
            // Update the rotation
            target.localEulerAngles = new Vector3(target.localEulerAngles.x, inRotY, target.localEulerAngles.z);
        }
    }

    // Sets the camera zoom Orth or Field of view depending on camera attributes  
    public void SetCameraZoom(float inZoom)
    {
        // Set a global temp auto zoom, so we can force update to another zoom
        currentAutoZoom = inZoom;
        
        // Make sure we have a camera
        if (mainCamera != null)
        {
            // Orthographic cameras use the size, perspective ones the field of view
            if (mainCamera.orthographic)
            {
                mainCamera.orthographicSize = inZoom;
            }
            else
            {
                // The guard skips the event and the re-centering when nothing changes. Smoothing
                // calls this every frame.
                if (inZoom != mainCamera.fieldOfView)
                {
                    mainCamera.fieldOfView = inZoom;
                    OnFOVUpdated?.Invoke(mainCamera.fieldOfView);
                    
                    // With this new position, update where the character actually is
                    UpdateCharacterPosition();
                }
            }
        }
    }

    // Scales the input sensitivity with the camera's field of view
    float GetSensitivity()
    {
        if (mainCamera != null && mainCamera.orthographic == false)
        {
            // Gives 1 at a 90 degree field of view, so a 45 degree view halves drag sensitivity.
            // Zoomed in spins slower.
            return mainCamera.fieldOfView / 90.0f;
        }
        
        return 1.0f;
    }

    public Vector3 GetCharacterSpinnerPos()
    {
        return CharacterSpinner.transform.position;
    }
    public Vector3 GetRotattion()
    {
        return CharacterSpinner.transform.localEulerAngles;
    }
    
    // This updates the character's position and rotation so that it is always in the center of the camera
    public void UpdateCharacterPosition()
    {
        // Get the Camera position
        Vector3 camPos = mainCamera.transform.position;
        
        // Make sure the camera is 0 on the y axis
        camPos.y = 0.0f;
        
        // Make sure we actually have a target to pan (aka our spinner avatar character)
        if (target == null)
        {
            return;
        }

        // Get the target position
        Vector3 tPos = target.transform.position;
        
        // Make sure the target is 0 on the y axis
        tPos.y = 0.0f;
        // X is zeroed too, so the depth is measured to the target's line at X = 0 rather than to
        // its actual position.
        tPos.x = 0.0f;
        
        // Find the distance between the camera's position and the centre of the avatar spinner
        float vPos = Vector3.Distance(camPos, tPos);
        
        // Take that distance and update the offset to keep the character burned to the legt side of the screen
        float viewPos = 0.35f;
        
        // The spinner keeps the same view position when it shouldn't be offset
        if (ShouldOffsetSpinner == false)
        {
            // Both branches give 0.35. ShouldOffsetSpinner currently makes no difference here.
            viewPos = 0.35f;
        }
        
        // Translate the distance from screen view to a world space vector 
        Vector3 viewPositon = mainCamera.ViewportToWorldPoint(new Vector3(viewPos, 1.0f, vPos));

        // Get the new x pos of the translated view position
        float newXPos = viewPositon.x;
        
        // Update the spinner's x axis position and leave it's starting point of y and z
        CharacterSpinner.transform.position = new Vector3(newXPos, CharacterSpinner.transform.position.y, CharacterSpinner.transform.position.z);
        
        // Update the spinner's rotation
        Vector3 lPos = new Vector3(mainCamera.transform.position.x,
            CharacterSpinner.transform.position.y, mainCamera.transform.position.z);
        
        // The look point uses the spinner's own Y, so it only turns around its vertical axis to
        // face the camera.
        CharacterSpinner.transform.LookAt(lPos);
        
        // This is just here to tell the avatar manager for sort point offset, so we can keep parallax in proper order regardless of position
        OnCameraPosUpdated?.Invoke(newXPos);
    }

    // This returns the current rotation so we don't snap to the rot angle of the camera or the target
    public Vector3 GetCurrentTargetRotation()
    {
        // This dereferences target without a null check.
        currentTargetRot = target.localEulerAngles;
        return currentTargetRot;
    }
    
    // This function handles the input for spinning our avatar around
    void RotateTarget()
    {
        // Grab all the fingers we've currently pressed
        List<LeanFinger> fingers = LeanTouch.GetFingers(IgnoreGuiFingers, rotateFingerCount, null);

        // Make sure we actually have fingers
        if (fingers != null && fingers.Count > 0)
        {
            // We're looking for how far we want to spin the avatar after every frame of touch on the screen
            Vector2 delta = LeanGesture.GetScaledDelta(fingers);

            // Scale by the field of view
            float sensitivity = GetSensitivity();

            // Rotate?
            Pitch += delta.y * PitchSensitivity * sensitivity;
            
            // Clamp the pitch from ever being longer than what we want
            if (PitchClamp)
            {
                Pitch = Mathf.Clamp(Pitch, PitchMin, PitchMax);
            }
            
            // The yaw, aka the axis we're looking for horizontal rotation
            Yaw -= delta.x * YawSensitivity * sensitivity;
            // Clamp the yaw
            if (YawClamp)
            {
                Yaw = Mathf.Clamp(Yaw, YawMin, YawMax);
            }
        }
    }

    // Once we release the finger from the screen we want to smooth out the rotation so it can ease you out instead of snapping you out
    void SetSmoothRotate()
    {
        // Define a factor so the mobile can smooth the current pitch towards the target
        var factor = LeanTouch.GetDampenFactor(rotDampening, Time.deltaTime);

        // Then reset or update current pitch and yaw
        currentPitch = Mathf.Lerp(currentPitch, Pitch, factor);
        currentYaw = Mathf.Lerp(currentYaw, Yaw, factor);

        if (target != null)
        {
            // Apply the new yaw and pitch z rotation
            target.localRotation = Quaternion.Euler(currentPitch, currentYaw, 0.0f);
        }
    }

    // This pans the camera up and down (Y) axis going from top to bottom
    void PanCamera()
    {
        // We want the old pos for cleaner smooth problem handling
        oldCamPos = camTrans.localPosition;
        
        // Make sure we have a camera
        if (mainCamera != null)
        {
            // Get our fingers so we know how much we moved
            List<LeanFinger> fingers = LeanTouch.GetFingers(IgnoreGuiFingers, panFingerCount, null);

            // Calculate the world delta
            // The distance from the camera the world drag delta will be calculated from (this only matters for perspective cameras)
            Vector3 worldDelta = LeanGesture.GetWorldDelta(fingers, panDistance, mainCamera);

            // Create a local world pan
            Vector3 localWorldDelta = new Vector3(0, worldDelta.y, 0);

            // The strength of the panning, multiply this with the 'localWorldDelta'
            Vector3 finalTranslation = localWorldDelta * panSensitivity;

            // Apply the new position
            camTrans.position -= finalTranslation;
        }
    }
    
    // Once we release the finger from the screen we want to smooth out the pan so it can ease you out instead of snapping you out
    void SetSmoothPan()
    {
        // Define the cams position for smooth-ness
        var targetPosition = new Vector3(0, camTrans.localPosition.y, camTrans.localPosition.z);
        // X is dropped on both sides, so the delta and the final position have X = 0. The camera's
        // local X is therefore always forced to 0 here.
        var targetCurrentPosition = new Vector3(0, oldCamPos.y, oldCamPos.z);

        // Add the new delta target onto the remaining delta
        remainingDelta += targetPosition - targetCurrentPosition;

        // Modify the remainingDelta
        var factor = LeanTouch.GetDampenFactor(panDampening, Time.deltaTime);
        // Each frame moves part of the remaining delta. The part not moved carries over and eases
        // out after the drag ends.
        var newRemainingDelta = Vector3.Lerp(remainingDelta, Vector3.zero, factor);

        // Calculate the next position based on the current and remainingDelta
        var finalPosition = targetCurrentPosition + remainingDelta - newRemainingDelta;
        
        // Apply the changes
        camTrans.localPosition = finalPosition;

        // Update the remainder
        remainingDelta = newRemainingDelta;


        // The clamp uses world Y after the local move. panYMin and panYMax are world heights.
        if (panClamp)
        {
            if (camTrans != null)
            {
                float yV = camTrans.position.y;
                // The pan tweens set Y without clamping, but this clamp pulls Y back as soon as
                // smoothing runs again.
                yV = Mathf.Clamp(yV, panYMin, panYMax);
                camTrans.position = new Vector3(camTrans.position.x, yV, camTrans.position.z);
            }

        }
    }

    // This function handles the input for pinch or zooming in and out
    void SetZoom()
    {
        // Grab all the fingers we've currently pressed
        List<LeanFinger> fingers = LeanTouch.GetFingers(IgnoreGuiFingers, zoomFingerCount, null);

        // See how far the fingers moved relative to the screen
        var pinchScale = LeanGesture.GetPinchRatio(fingers, WheelSensitivity);

        // Update the amount of zoom
        Zoom *= pinchScale;
    }

    // This preps and performs the zoom on the screen
    void SetSmoothZoom()
    {
        // Defines a factor for the mobile device dampening to serve a smooth zooming motion
        var factor = LeanTouch.GetDampenFactor(zoomDampening, Time.deltaTime);

        // If the zoom is limited
        if (ZoomClamp)
        {
            // Clamp the Zoom within a range
            Zoom = Mathf.Clamp(Zoom, ZoomMin, ZoomMax);
        }
        
        // Smooth the current zoom value moving towards the target
        currentZoom = Mathf.Lerp(currentZoom, Zoom, factor);

        // Apply the zoom to the camera
        SetCameraZoom(currentZoom);
    }

    // This translates a rect into a rect on screen
    public static Rect RectTransformToScreenSpace(RectTransform transform)
    {
        // Get the size of the rect
        Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);
        
        // Translate the rect to the screen space as a rect
        Rect rect = new Rect(transform.position.x, Screen.height - transform.position.y, size.x, size.y);
        // Moves from the pivot to the left edge. A pivot of 0.5 with width 200 shifts X left by
        // 100.
        rect.x -= (transform.pivot.x * size.x);
        
        // Account for the size we just translated
        rect.y -= ((1.0f - transform.pivot.y) * size.y);
        
        // Return the rect
        return rect;
    }

    // Captures a screenshot to the given path without opening it
    public void SetCapture(bool clear, string path)
    {
        if (clear)
        {
            Capture(false, true, path);
        }
        else
        {
            Capture(false, false, path);
        }
    }

    void Update()
    {
        // Update if we can interact (look, pan, zoom)
        canInteract = false;
        
        // Grab our screen position
        Vector3 mPos = Input.mousePosition;
        
        // Handles if we're out of screen space
        if (mPos.y > 0 && mPos.y < Screen.height && mPos.x > 0)
        {
            // If we are able to click on the screen and it's in the 2D space
            if (mPos.x < Screen.width - (Screen.width - RectTransformToScreenSpace(SidePanel).x))
            {
                canInteract = true;
            }
        }

        // Ctrl + P takes a screenshot, with Shift the background is cleared
        if (Input.GetKeyDown(KeyCode.P) && Input.GetKey(KeyCode.LeftControl))
        {
            if (Input.GetKey(KeyCode.LeftShift))
            {
                captureClear = true;
            }
            else
            {
                capture = true;
            }
        }

        // Print screen takes a screenshot
        if (Input.GetKeyDown(KeyCode.Print))
        {
            capture = true;
        }

        // In the editor P alone takes a screenshot, with Shift the background is cleared
        if (Application.isEditor && Input.GetKeyDown(KeyCode.P))
        {
            if (Input.GetKey(KeyCode.LeftShift))
            {
                captureClear = true;
            }
            else
            {
                capture = true;
            }
        }
    }

    // This is how we smooth a motion, so we don't get a hard snap, the scrip runs after all other update scripts so we loose/gain no motion
    void LateUpdate ()
    {
        // Only do any motion if we're enabled
        if (isEnabled)
        {
            // Record the camera position before this frame's input, so smoothing measures from here
            oldCamPos = camTrans.localPosition;
            // Take input if we can interact or the camera state is starting
            if (canInteract || isStarting)
            {
                // Rotation, translation, and zoom
                RotateTarget();
                // Pan input runs even without fingers, because it also records oldCamPos for
                // SetSmoothPan.
                PanCamera();
                SetZoom();   
            }

            // Just cuz we can't doesn't mean we shouldn't smooth our updates back to default, rotation, translation, and zoom
            SetSmoothRotate();
            // Smoothing keeps running without input, so drags ease out. It is the isEnabled check
            // that stops it while tweens move the camera.
            SetSmoothPan();
            SetSmoothZoom();            
        }

        //screenshot capture
        if (capture) {
            Capture (true);
            // Capture can return early when no avatar item exists. The flag is still cleared, so a
            // failed capture is not retried.
            capture = false;
        }
        
        if (captureClear) {
            Capture(true, true);
            captureClear = false;
        }
    }

    // This is our capture method
    public void Capture (bool open = true, bool clearBG = false, string oPath = "")
    {
        // If we don't have a path: default to the persistant data path (localstorage)
        string outPath = oPath;
        if(string.IsNullOrEmpty(outPath))
            outPath = Application.persistentDataPath;
        
        // Get the date and time
        DateTime curDateTime = DateTime.Now;
        
        // Get our screen width and height
        int saveWidth = Screen.width;
        // Screenshots are scaled so the longer side is 4096 pixels, keeping the aspect ratio. For
        // 1920x1080 the result is 4096x2304.
        int saveHeight = Screen.height;
        
        //  below is what we want the resize the screenshot to ().  It appears to keep everything
        // in proportion regardless of what is set
        int resizeSize = 4096;

        //resize to dimensions above
        if (saveWidth < resizeSize && saveHeight < resizeSize)
        {
            // Always keep the aspect ratio the same between screen and screenshot
            if (saveWidth >= saveHeight) {
                float aspectRatio = (float)resizeSize / saveWidth;
                saveHeight = (int)(saveHeight * aspectRatio);
                saveWidth = resizeSize;
            } else {
                float aspectRatio = (float)resizeSize / saveHeight;
                saveWidth = (int)(saveWidth * aspectRatio);
                saveHeight = resizeSize;
            }
        }

        // Identify and save the path as a global variable
        string path = outPath + "/capture-" + curDateTime.ToString("yyyy-MM-dd_HH-mm-ss")  + ".png";
        
        // Find the active avatar item to replace it's layer info if needed beforehand
        AvatarItem avItem = BradazaImplementationFramework.BradazaAppManager.GetCurrentAvatarItem();
        Debug.Log("Found avatar item: " + (avItem != null ? avItem.name : "null"));
        if (avItem == null)
        {
            Debug.LogError("Failed to find avatar item");
            return;
        }
        // The null check here is redundant, because the return above already handled null.
        int oldLayer = avItem != null ? avItem.gameObject.layer : -1;

        // Clone the main camera
        GameObject camObj = (GameObject)Instantiate(mainCamera.gameObject);
        // The clone is placed under the same parent with the same local pose, so it matches the
        // main camera's view exactly.
        camObj.transform.SetParent(mainCamera.transform.parent);
        camObj.transform.localPosition = mainCamera.transform.localPosition;
        camObj.transform.localRotation = mainCamera.transform.localRotation;
        camObj.transform.localScale    = mainCamera.transform.localScale;
        List<GameObject> removeObjects = new List<GameObject>();
        

        foreach (Transform child in camObj.transform)
        {
            removeObjects.Add(child.gameObject);
        }
        
        // Children are collected first, then destroyed, so the transform is not changed while it
        // is being iterated.
        foreach (GameObject g in removeObjects)
        {
            Destroy(g);
        }
        
        // This removes the cloned AudioListener so two listeners are not active together.
        Destroy(camObj.GetComponent<AudioListener>());
        Camera cam = camObj.GetComponent<Camera>();
        // Full viewport, so the clone fills the render texture even if the main camera uses a
        // sub-rectangle.
        cam.rect = new Rect(0f, 0f, 1f, 1f);
        
        // Clear the stored layers
        nodeToLayer.Clear();
        
        // Create the render texture and the area to read from
        RenderTexture rt = new RenderTexture(saveWidth, saveHeight, 24, RenderTextureFormat.ARGB32);
        Rect readRect = new Rect(0, 0, saveWidth, saveHeight);

        // Create pictures with alpha, a trick to remove shadows on a transparent background determined by LayerName
        if (clearBG)
        {
            // Clear to a solid transparent color
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = Color.clear;

            // This is the layer name we'll be culling to make sure everything else is uneffected
            string layerName = "CameraControllerVisible";
            
            
            // If the layer doesn't exist, NameToLayer returns -1 and we look for a free one
            int avatarLayer = LayerMask.NameToLayer(layerName);
            
            // We may also need the actual mask name as well so that the culling will work on the avatar
            int layerMask = LayerMask.GetMask(layerName);
            
            if (avatarLayer == -1)
            {
                // Layers 0 to 7 are Unity's built-in layers. The search takes the first unnamed
                // user layer, and layerMask must be set here because GetMask returns 0 for an
                // unknown name.
                for (int i = 8; i < 32; ++i)
                {
                    string layer = LayerMask.LayerToName(i);
                    if (layer.Length == 0)
                    {
                        avatarLayer = i;
                        layerMask = 1 << i;
                        break;
                    }
                }
                if (avatarLayer == -1)
                {
                    // This throws after the camera clone is made and layers are cleared. The clone
                    // is not destroyed on this path.
                    throw new UnityException("Unable to find a free layer for texture combination");
                }
            }
            cam.cullingMask = layerMask;

            if (avItem != null)
            {
                // The whole avatar hierarchy moves to the capture layer, so the culling mask
                // renders only the avatar.
                SetLayerRecursive(avItem.gameObject, avatarLayer);
            }
        }
        
        
        
        // Create an empty texture to store the screenshot
        Texture2D screenShot = new Texture2D(saveWidth, saveHeight, TextureFormat.ARGB32, false);
        cam.targetTexture = rt;

        // Check if the background is supposed to be cleared
        if (clearBG) {
            Texture2D image1 = new Texture2D (saveWidth, saveHeight, TextureFormat.ARGB32, false);
            Texture2D image2 = new Texture2D (saveWidth, saveHeight, TextureFormat.ARGB32, false);
            
            // Clear our color
            cam.backgroundColor = Color.black;
            
            // Render out to the camera
            cam.Render ();
            RenderTexture.active = rt;
            
            // Show in this image
            image1.ReadPixels (readRect, 0, 0);
            image1.Apply ();

            // Then try in white
            cam.backgroundColor = Color.white;
            
            // Render out to texture
            cam.Render ();
            RenderTexture.active = rt;
            image2.ReadPixels (readRect, 0, 0);
            image2.Apply ();

            // Clean up and write out to capture output + mask layer (definitely messy here)
            Destroy(screenShot);
            screenShot = image1;
            Color[] image1Cols = image1.GetPixels();
            Color[] image2Cols = image2.GetPixels();
            Destroy(image2);
            Color[] resultCols = screenShot.GetPixels();

            for (int px = 0; px < image1Cols.Length; px++) {
                // Alpha is estimated from the red channel: one minus how much the background
                // bleeds through. Opaque pixels read the same on black and white, giving dA = 1.
                // Fully transparent ones read 0 and 1, giving dA = 0.
                float dA = 1.0f - (image2Cols[px].r - image1Cols[px].r);
                Color deAlpha = Color.clear;
                if (dA >= 0.0001f) {
                    // Divides out the black render's premultiplication to recover the color. Below
                    // 0.0001 the pixel becomes clear, so there is no division near zero.
                    deAlpha = image1Cols[px] / dA;
                }
                deAlpha.a = dA;

                resultCols[px] = deAlpha;
            }

            // No Apply follows, but EncodeToPNG reads the CPU-side pixels that SetPixels wrote.
            screenShot.SetPixels(resultCols);
        } else {
            // Render normally and capture the output into the screenshot
            cam.Render ();
            RenderTexture.active = rt;
            screenShot.ReadPixels(readRect, 0, 0);
            
            // Reset the render texture
            cam.targetTexture = null;
        }
        
        // Reset everything, we're done with capture
        RenderTexture.active = null;
        cam.targetTexture = null;
        
        // Clean up
        rt.Release();
        Destroy (rt);
        Destroy (cam.gameObject);

        // Write to the output path
        byte[] bytes = screenShot.EncodeToPNG();
        Destroy(screenShot);
        // A write failure throws here, after cleanup but before the avatar's layers are restored.
        System.IO.File.WriteAllBytes(path, bytes);
        
        // Reset avatar to old layer
        if (clearBG && avItem != null)
        {
            // Only the root is set back directly. The recursive restore that follows sets the root
            // again and every child from the map.
            avItem.gameObject.layer = oldLayer;
            RestoreLayerRecursive(avItem.gameObject);
        }
        
        nodeToLayer.Clear();
        
        // Log the path and open the file if requested
        Debug.Log("Captured: " + path);
        if (open) {
            // Opens the PNG with the operating system's default handler for the file.
            // A machine without a viewer for PNG files keeps the file; the capture is not retried.
            try { Process.Start(new ProcessStartInfo(path) { UseShellExecute = true }); }
            catch (Exception e) { Debug.LogWarning("No viewer opened for " + path + ": " + e.Message); }
        }
    }

    // This sets the layer of the avatar so we can properly mask it
    protected void SetLayerRecursive (GameObject node, int layer) {
        // Keyed by instance ID. Restore expects exactly the same hierarchy, and a child added in
        // between would have no entry and throw.
        nodeToLayer[node.GetInstanceID()] = node.layer;
        node.layer = layer;
        for (int i = 0; i < node.transform.childCount; ++i) {
            Transform tr = node.transform.GetChild(i);
            SetLayerRecursive(tr.gameObject, layer);
        }
    }

    // This restores the layers of all the children from the avatar back from our layer number
    protected void RestoreLayerRecursive (GameObject node) {
        node.layer = nodeToLayer[node.GetInstanceID()];
        for (int i = 0; i < node.transform.childCount; ++i) {
            Transform tr = node.transform.GetChild(i);
            RestoreLayerRecursive(tr.gameObject);
        }
    }
    #endregion
}
