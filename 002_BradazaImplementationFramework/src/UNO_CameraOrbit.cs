/*
 * Drives an orbit camera rig made of a dolly transform, a holster placed behind it, and a look-at
 * target. The dolly carries yaw, pitch and a vertical pan height, and the holster sits
 * zoomCurrentDistance behind the dolly along its facing. Each Update turns mouse, keyboard,
 * joystick and touch input into rotation, pan and zoom velocities, clamps them against limits and
 * integrates them. It then either places the rig directly while input is active or lets the
 * velocities decay when idle. LateUpdate copies the holster position onto the real camera and onto
 * any mirrored cameras, and ResetCamera and camMoveIntoDolly tween the rig or the camera into
 * place. CreateNodes, called from Start, must supply the holster and target before Update or
 * LateUpdate place anything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;

public class UNO_CameraOrbit : MonoBehaviour {

	/// <summary>
	/// Action a mouse button performs while held; with none, holding the button still sets
	/// interacting and stops auto-rotation but changes no velocity.
	/// </summary>
	public enum mouseButton_Types {none,rotate,zoom,pan} 

	/// <summary>
	/// Master switch checked by the input branches in Update and by LateUpdate; LateUpdate clears
	/// it when a reset asked for turnOffAfter.
	/// </summary>
	public bool on = true;
	public bool rotate = true;
	public bool pan = true;
	public bool zoom = true;
	/// <summary>
	/// When true, LateUpdate turns cam toward camLookAtTarget every frame; camMoveIntoDolly
	/// switches it on.
	/// </summary>
	public bool camLookAt = false;
	public Camera cam;
	public float moveTime = 0.5f;
	/// <summary>
	/// While true, LateUpdate stops snapping cam to the holster so the HOTween move can drive it;
	/// OnComplete clears it.
	/// </summary>
	public bool camMovingIntoDolly = false;
	public Transform camDolly;
	public Transform camHolster;
	public Transform camLookAtTarget;
	public EaseType moveEase;

	[System.Serializable]
	public class CameraPositionData {
		public string name;
		public Vector3 position;
		public Vector3 rotation;
		public Vector3 rotationXLimit;
		public Vector3 rotationYLimit;
	}

	[System.Serializable]
	public class CameraList {
		public Camera useCamera;
		public bool useOffset = false;
		public Transform offsetTransform;
	}

	public List<CameraPositionData> camPositions;
	public List<CameraList> mirroredCameras;

	[HideInInspector]
	public bool interacting = false;
	public float targetDistance;
	/// <summary>
	/// Start copies the initial values into the reset values, and the edit-mode branch of
	/// ResettingCamera reloads them.
	/// </summary>
	public float initialDistance = 1.5f;
	public float initialPanPosition = 1f;
	public float initialAngleX = 0f;
	public float initialAngleY;
	[HideInInspector]
	public bool resetting = false;
	public float resetTimer = 0f;
	public float resetTime = 2f;
	public float resetDistance = 1.5f;
	public float resetPanPosition = 1f;
	public float resetAngleX;
	public float resetAngleY;
	/// <summary>
	/// Degrees of yaw velocity for a drag across the full screen width, e.g. 480 px on a 1920 px
	/// screen gives (480/1920)*200 = 50.
	/// </summary>
	public float rotateSpeedX = 200f;
	public float rotateSpeedY = 100f;
	/// <summary>
	/// Idle decay rates: each frame the velocity is lerped toward zero by deltaTime times this,
	/// e.g. 5/60 ≈ 0.083 at 60 fps, so velocity 6 drops to about 5.5.
	/// </summary>
	public float rotateHaltX = 5f;
	public float rotateHaltY = 5f;
	/// <summary>
	/// Distance from dolly to holster; clamped to zoomMinDistance..zoomMaxDistance and shortened by
	/// the collision spherecast.
	/// </summary>
	public float zoomCurrentDistance = 3f;
	/// <summary>
	/// Degrees added per frame to currentXAngle (x) and currentYAngle (y); kept between frames so
	/// motion coasts after input stops.
	/// </summary>
	private Vector2 rotateVelocity;
	private float zoomVelocity = 0f;

	// Zoom
	public float zoomMinDistance = 1f;
	public float zoomMaxDistance = 5f;
	public float zoomSpeed = 75f;
	public float zoomHalt = 5f;
	public float maxDistance;
	public float minDistance;
	public float currentDistance;

	// Pan
	public float panSpeed = 20f;
	/// <summary>
	/// Range for panCurrentPosition, which is written straight into the dolly's world y.
	/// </summary>
	public float panUpLimit = 1f;
	public float panDownLimit = 0f;
	[HideInInspector]
	public bool isPanning = false;
	public float panHalt = 2f;
	private float panVelocity = 0f;
	public float panCurrentPosition = 0f;
	/// <summary>
	/// Start values for the reset tweens in ResetCamera.
	/// </summary>
	private float captureZoomDistance;
	private float capturePanPosition;

	// Limits
	public bool rotateXLimit;
	public bool rotateYLimit = true;
	public float rotateYLimitMin = -5f;
	public float rotateyLimitMax = 60f;
	public float rotateXLimitMin = -60f;
	public float rotateXLimitMax = 60f;

	// Touch
	public Vector2 touchPos;
	public Vector2 touchLastPos;
	public bool useTouch = true;

	// Mouse
	public bool useMouse = true;
	public bool useScrollWheel = true;
	public bool mouseRotateInvertX = false;
	public bool mouseRotateInvertY = false;
	public float mouseSpeedX = 1f;
	public float mouseSpeedY = 1f;
	public bool mouseInvertZoom = false;
	public bool mouseInvertPan = false;
	/// <summary>
	/// Buttons are handled left, right, middle, so if two held buttons map to the same action, the
	/// later one's velocity wins.
	/// </summary>
	public mouseButton_Types mouseLeftButton = mouseButton_Types.rotate;
	public mouseButton_Types mouseMiddleButton = mouseButton_Types.pan;
	public mouseButton_Types mouseRightButton = mouseButton_Types.zoom;
	/// <summary>
	/// Drag delta for this frame; mouseLastPos is refreshed on press and after each handled drag.
	/// </summary>
	private Vector2 mousePos;
	private Vector2 mouseLastPos;

	// Keys
	public bool useKeyboard = true;
	public KeyCode keyZoomIn = KeyCode.Equals;
	public KeyCode keyZoomOut = KeyCode.Minus;
	public KeyCode keyRotateLeft = KeyCode.LeftArrow;
	public KeyCode keyRotateRight = KeyCode.RightArrow;
	public KeyCode keyRotateUp = KeyCode.UpArrow;
	public KeyCode keyRotateDown = KeyCode.DownArrow;
	public KeyCode keyResetCamera = KeyCode.Space;

	public bool keyInvertX;
	public bool keyInvertY;
	public bool keyInvertZoom;

	// Joystick
	public string joyPanAxisX = "Joy2_X";
	public string joyPanAxisY = "Joy2_Y";
	public string joyZoomAxis = "Joy1_Y";
	public bool useJoystick = false;
	public bool joyInvertX = true;
	public bool joyInvertY = false;
	public bool joyInvertZoom = false;

	// -Auto Rotation
	public bool autoRotate = false;
	public float autoRotateSpeed = 5f;
	public float autoRotateTimer = 1f;
	public bool autoRotateInvert = false;
	private int autoRotationInvert = 1;
	private bool autoRotating = false;
	/// <summary>
	/// Dolly euler x (pitch) captured at reset start; captureXAngle holds euler y (yaw), matching
	/// the X-is-yaw naming used throughout.
	/// </summary>
	private float captureYAngle;
	private float captureXAngle;

	// anti-object intersection
	public bool cameraCollision;
	public float collisionRadius = .25f;

	// private vars
	private float currentXAngle;
	private float currentYAngle;
	/// <summary>
	/// World position that mirrored cameras are moved to.
	/// </summary>
	private Vector3 position;
	private Ray ray;
	private RaycastHit hit;
	/// <summary>
	/// Finger separation in pixels from the previous frame; zero means no pinch is running, so the
	/// first two-finger frame only records it.
	/// </summary>
	private float pinchDist;
	[HideInInspector]
	public float timer = 0f;

	/// <summary>
	/// One-shot request read by LateUpdate, which then sets on to false.
	/// </summary>
	private bool TurnOffAfter;

	/// <summary>
	/// Destination for camMoveIntoDolly; tempCamLookAtTargetPos is the target's local position that
	/// it tweens back to.
	/// </summary>
	private Vector3 tempCamPos;
	private Vector3 tempCamLookAtNoTargetPos;
	private Vector3 tempCamLookAtTargetPos;

	/// <summary>
	/// Loads the reset values, falls back to Camera.main, builds missing rig nodes, and freezes the
	/// rotation of an attached Rigidbody so physics cannot spin the rig.
	/// </summary>
	void Start() {

		resetAngleX = initialAngleX;
		resetAngleY = initialAngleY;
		resetDistance = initialDistance;
		resetPanPosition = initialPanPosition;

		if (cam == null) {
			cam = Camera.main;
		}

		CreateNodes ();

		if (GetComponent<Rigidbody>() != null) {
			GetComponent<Rigidbody>().freezeRotation = true;
		}
	}

	/// <summary>
	/// Builds only the missing nodes, so assigned transforms are kept: CamDolly as a child of this
	/// object, and CamHolster and CamLookAtTarget as children of the dolly, each with a zeroed
	/// local pose. Update later moves the holster out to the zoom distance.
	/// </summary>
	public void CreateNodes() {
		
		if (camDolly == null) {
			camDolly = new GameObject ("CamDolly").transform;
			camDolly.transform.parent = this.transform;
			camDolly.transform.localPosition = new Vector3 (0f, 0f, 0f);
			camDolly.transform.localEulerAngles = new Vector3 (0f, 0f, 0f);
		}

		if (camDolly != null) {

			if (camHolster == null) {
				camHolster = new GameObject ("CamHolster").transform;
				camHolster.transform.parent = camDolly.transform;
				camHolster.transform.localPosition = new Vector3 (0f, 0f, 0f);
				camHolster.transform.localEulerAngles = new Vector3 (0f, 0f, 0f);
			}

			if (camLookAtTarget == null) {
				camLookAtTarget = new GameObject ("CamLookAtTarget").transform;
				camLookAtTarget.transform.parent = camDolly.transform;
				camLookAtTarget.transform.localPosition = new Vector3 (0f, 0f, 0f);
				camLookAtTarget.transform.localEulerAngles = new Vector3 (0f, 0f, 0f);
			}
		}
	}

	/// <summary>
	/// Order per frame: gather input, clamp, integrate, place the rig or ease, run collision, then
	/// AutoRotation, whose velocity is used the next frame.
	/// </summary>
	void Update() {

		if (camDolly != null) {

			// Cleared each frame so that easing takes over on the first frame without input.
			interacting = false;

			#region Get Mouse Input

			if (useMouse) {
				if (Input.GetMouseButtonDown (0) || Input.GetMouseButtonDown (1) || Input.GetMouseButtonDown (2) && on) {
					// Capturing the press position makes the first drag delta start at the press
					// point, not at the last release.
					mouseLastPos = Input.mousePosition;
				}

				// Default signs: vertical drag is negated for pitch and zoom, so dragging up
				// lowers currentYAngle and shrinks the distance; the invert flags flip each sign.
				int rotInvertX = 1;
				int rotInvertY = -1;
				int mouseInvertZ = -1;
				int mouseInvertP = 1;

				if (mouseRotateInvertX == true) {
					rotInvertX = -1;
				}
				if (mouseRotateInvertY == true) {
					rotInvertY = 1;
				}
				if (mouseInvertZoom == true) {
					mouseInvertZ = 1;
				}
				if (mouseInvertPan == true) {
					mouseInvertP = -1;
				}

				if (Input.GetMouseButton (0) && on) { // Left

					interacting = true;

					// rotate
					if (mouseLeftButton == mouseButton_Types.rotate && rotate) {
						mousePos.x = Input.mousePosition.x - mouseLastPos.x;
						mousePos.y = Input.mousePosition.y - mouseLastPos.y;
						rotateVelocity.x = ((mousePos.x / Screen.width) * rotateSpeedX) * rotInvertX;
						rotateVelocity.y = ((mousePos.y / Screen.height) * rotateSpeedY) * rotInvertY;
						mouseLastPos = Input.mousePosition;
					}
					// zoom
					if (mouseLeftButton == mouseButton_Types.zoom && zoom) {
						mousePos.y = Input.mousePosition.y - mouseLastPos.y;
						// Fraction of screen height times zoomSpeed/100, e.g. 108 px on a 1080 px
						// screen gives 0.1*0.75 = 0.075, negated to -0.075, which moves the camera
						// closer.
						zoomVelocity = ((mousePos.y / Screen.height) * (zoomSpeed / 100f)) * mouseInvertZ;
						mouseLastPos = Input.mousePosition;
					}
					// pan
					if (mouseLeftButton == mouseButton_Types.pan && pan) {
						// The delta is negated, so dragging up moves the dolly down, e.g.
						// 108/1080*0.2 = 0.02 becomes -0.02.
						mousePos.y = -(Input.mousePosition.y - mouseLastPos.y);
						panVelocity = ((mousePos.y / Screen.height) * (panSpeed / 100f)) * mouseInvertP;
						mouseLastPos = Input.mousePosition;
					}

					// A held button cancels auto-rotation, and because interacting is true,
					// AutoRotation also resets its timer.
					autoRotating = false;
				}

				if (Input.GetMouseButton (1) && on) { // Right

					interacting = true;

					// rotate
					if (mouseRightButton == mouseButton_Types.rotate && rotate) {
						mousePos.x = Input.mousePosition.x - mouseLastPos.x;
						mousePos.y = Input.mousePosition.y - mouseLastPos.y;
						rotateVelocity.x = ((mousePos.x / Screen.width) * rotateSpeedX) * rotInvertX;
						rotateVelocity.y = ((mousePos.y / Screen.height) * rotateSpeedY) * rotInvertY;
						mouseLastPos = Input.mousePosition;
					}
					// zoom
					if (mouseRightButton == mouseButton_Types.zoom && zoom) {
						mousePos.y = Input.mousePosition.y - mouseLastPos.y;
						zoomVelocity = ((mousePos.y / Screen.height) * (zoomSpeed / 100f)) * mouseInvertZ;
						mouseLastPos = Input.mousePosition;
					}
					// pan
					if (mouseRightButton == mouseButton_Types.pan && pan) {
						mousePos.y = -(Input.mousePosition.y - mouseLastPos.y);
						panVelocity = ((mousePos.y / Screen.height) * (panSpeed / 100f)) * mouseInvertP;
						mouseLastPos = Input.mousePosition;
					}

					autoRotating = false;
				}

				if (Input.GetMouseButton (2) && on) { // Middle

					interacting = true;

					// rotate
					if (mouseMiddleButton == mouseButton_Types.rotate && rotate) {
						mousePos.x = Input.mousePosition.x - mouseLastPos.x;
						mousePos.y = Input.mousePosition.y - mouseLastPos.y;
						rotateVelocity.x = ((mousePos.x / Screen.width) * rotateSpeedX) * rotInvertX;
						rotateVelocity.y = ((mousePos.y / Screen.height) * rotateSpeedY) * rotInvertY;
						mouseLastPos = Input.mousePosition;
					}
					// zoom
					if (mouseMiddleButton == mouseButton_Types.zoom && zoom) {
						mousePos.y = Input.mousePosition.y - mouseLastPos.y;
						zoomVelocity = ((mousePos.y / Screen.height) * (zoomSpeed / 100f)) * mouseInvertZ;
						mouseLastPos = Input.mousePosition;
					}
					// pan
					if (mouseMiddleButton == mouseButton_Types.pan && pan) {
						mousePos.y = -(Input.mousePosition.y - mouseLastPos.y);
						panVelocity = ((mousePos.y / Screen.height) * (panSpeed / 100f)) * mouseInvertP;
						mouseLastPos = Input.mousePosition;
					}

					autoRotating = false;
				}

				// mouse scrollwheel
				if (zoom && useScrollWheel) {
					if (Input.GetAxis ("Mouse ScrollWheel") != 0 && on) {
						// Axis times zoomSpeed/500, e.g. 0.1*0.15 = 0.015, negated by default.
						// Scrolling does not set interacting, so the rig applies this velocity
						// through the easing branch.
						zoomVelocity = (Input.GetAxis ("Mouse ScrollWheel") * (zoomSpeed / 500f)) * mouseInvertZ;
					}
				}
			}

			#endregion

			#region Get Keyboard Input

			if (useKeyboard) {

				// Keyboard rotation is not inverted by default, while zoom is, so the zoom-in key
				// shrinks the distance.
				int rotInvertX = 1;
				int rotInvertY = 1;
				int keyInvertZ = -1;

				if (keyInvertX == true) {
					rotInvertX = -1;
				}
				if (keyInvertY == true) {
					rotInvertY = -1;
				}
				if (keyInvertZoom == true) {
					keyInvertZ = 1;
				}

				if (rotate && on) {

					// Keys write a fixed per-frame step not scaled by deltaTime, e.g. 200/100 = 2
					// degrees. When opposite keys are both held, the later check wins (right over
					// left, down over up).
					if (Input.GetKey (keyRotateLeft)) {
						interacting = true;
						rotateVelocity.x = (rotateSpeedX / 100f) * rotInvertX;
					}
					if (Input.GetKey (keyRotateRight)) {
						interacting = true;
						rotateVelocity.x = ((rotateSpeedX / 100f) * rotInvertX) * -1;
					}
					if (Input.GetKey (keyRotateUp)) {
						interacting = true;
						rotateVelocity.y = (rotateSpeedY / 100f) * rotInvertY;
					}
					if (Input.GetKey (keyRotateDown)) {
						interacting = true;
						rotateVelocity.y = ((rotateSpeedY / 100f) * rotInvertY) * -1;
					}
				}

				if (zoom && on) {

					if (Input.GetKey (keyZoomIn)) {
						interacting = true;
						// 75/1000 = 0.075 units per frame, negated by default so zoom-in reduces
						// the distance.
						zoomVelocity = (zoomSpeed / 1000f) * keyInvertZ;
					}
					if (Input.GetKey (keyZoomOut)) {
						interacting = true;
						zoomVelocity = ((zoomSpeed / 1000f) * keyInvertZ) * -1;
					}
				}
			}

			#endregion

			#region Get Joystick Input

			if (useJoystick) {

				int invertX = 1;
				int invertY = 1;
				int invertZoom = 1;

				if (joyInvertX == true) {
					invertX = -1;
				}
				if (joyInvertY == true) {
					invertY = -1;
				}
				if (joyInvertZoom == true) {
					invertZoom = -1;
				}

				#region Rotation Input

				if (rotate && on) {
					// The Joy2 axes drive rotation even though their names say pan. The unscaled
					// raw value times rotateSpeedX is scaled by frame time, giving up to 200 degrees per second at full tilt.
					if (Input.GetAxis (joyPanAxisX) != 0 || Input.GetAxis (joyPanAxisY) != 0) {
						interacting = true;
						rotateVelocity.x = (Input.GetAxisRaw (joyPanAxisX) * rotateSpeedX * Time.deltaTime) * invertX;
						rotateVelocity.y = (Input.GetAxisRaw (joyPanAxisY) * rotateSpeedY * Time.deltaTime) * invertY;
						autoRotating = false;
					}
					// The Vertical axis drives zoom at up to zoomSpeed/100 = 0.75 per frame; it
					// sits inside the rotate check, so turning off rotate disables it too.
					if (Input.GetAxis ("Vertical") != 0) {
						interacting = true;
						autoRotating = false;
						zoomVelocity = ((-Input.GetAxis ("Vertical") * (zoomSpeed / 100f)) * invertZoom);
					}
				}
				#endregion
			}

			#endregion

			#region Get Touch Input

			if (useTouch) {

				// Touch shares the mouse invert flags but starts from different signs: a swipe to
				// the right gives negative yaw velocity by default.
				int rotInvertX = -1;
				int rotInvertY = -1;
				int mouseInvertZ = 1;

				if (mouseRotateInvertX == true) {
					rotInvertX = 1;
				}
				if (mouseRotateInvertY == true) {
					rotInvertY = 1;
				}
				if (mouseInvertZoom == true) {
					mouseInvertZ = -1;
				}

				if (Input.touches.Length == 1 && rotate && on) { //if one finger touching screen, rotate

					interacting = true;
					autoRotating = false;

					// detect pan (moving up and down)
					Vector2 deltaPos = Input.GetTouch (0).deltaPosition;
					// Example: a delta of (0.5, 2) pans, and a later delta of (1, 0.3) switches
					// back to rotation; deltas below both thresholds keep the previous mode.
					if (Mathf.Abs (deltaPos.y) > 1.5f) {
						isPanning = true;
					} else if (Mathf.Abs (deltaPos.x) > 0.25f) {
						isPanning = false;
					}

					if (isPanning) {
						// Pan uses a fixed -1 sign here and ignores mouseInvertPan.
						panVelocity = ((Input.GetTouch (0).deltaPosition.y / Screen.height) * (panSpeed / 100)) * -1;
					} else {
						// One-finger rotation drives yaw only; touch never sets pitch velocity.
						rotateVelocity.x = (Input.GetTouch (0).deltaPosition.x / Screen.width) * rotateSpeedX * rotInvertX;
					}

					if (Input.GetTouch (0).phase == TouchPhase.Ended) {
						isPanning = false;
					}
				}
				if (Input.touchCount == 2 && zoom && on) { // if two fingers touching screen, zoom
					interacting = true;
					autoRotating = false;
					if (pinchDist == 0) {
						pinchDist = Vector2.Distance (Input.GetTouch (0).position, Input.GetTouch (1).position);
					} else {
						float dist = Vector2.Distance (Input.GetTouch (0).position, Input.GetTouch (1).position);
						// Example: fingers move apart from 400 to 440 px, giving (400-440)*0.0075
						// = -0.3, so the distance shrinks by 0.3.
						zoomVelocity = (pinchDist - dist) * (zoomSpeed / 10000) * mouseInvertZ;
						pinchDist = Vector2.Distance (Input.GetTouch (0).position, Input.GetTouch (1).position);
					}
				} else {
					// Reset whenever the two-finger zoom branch is not taken, so the next pinch
					// starts from a fresh baseline instead of jumping.
					pinchDist = 0;
				}

			}

			#endregion

			// Limit rotation
			if (rotateXLimit == true) {
				// The predicted angle is checked; when it would cross a bound, the velocity is
				// zeroed and the angle pinned, e.g. current 55 with velocity 10 and max 60 becomes
				// 60 with velocity 0.
				if (currentXAngle + rotateVelocity.x < rotateXLimitMin) {
					rotateVelocity.x = 0;
					currentXAngle = rotateXLimitMin;
				} else if (currentXAngle + rotateVelocity.x > rotateXLimitMax) {
					rotateVelocity.x = 0;
					currentXAngle = rotateXLimitMax;
				}
			}

			// Intergrate rotation
			currentXAngle += rotateVelocity.x;

			if (rotateYLimit == true) {
				if (currentYAngle + rotateVelocity.y < rotateYLimitMin) {
					rotateVelocity.y = 0f;
					currentYAngle = rotateYLimitMin;
				} else if (currentYAngle + rotateVelocity.y > rotateyLimitMax) {
					rotateVelocity.y = 0f;
					currentYAngle = rotateyLimitMax;
				}
			}

			// Intergrate rotation
			currentYAngle += rotateVelocity.y;

			// Limit Pan
			if (panCurrentPosition + panVelocity < panDownLimit) {
				panVelocity = 0f;
				panCurrentPosition = panDownLimit;
			} else if (panCurrentPosition + panVelocity > panUpLimit) {
				panVelocity = 0f;
				panCurrentPosition = panUpLimit;
			}
			// Intergrate Pan
			panCurrentPosition += panVelocity;

			// Limit Zoom
			if (zoomCurrentDistance + zoomVelocity < zoomMinDistance) {
				zoomVelocity = 0f;
				zoomCurrentDistance = zoomMinDistance;
			} else if (zoomCurrentDistance + zoomVelocity > zoomMaxDistance) {
				zoomVelocity = 0f;
				zoomCurrentDistance = zoomMaxDistance;
			}
			// Intergrate Zoom
			zoomCurrentDistance += zoomVelocity;

			// Apply Calculations
			if (resetting == true) { // Reset
				ResettingCamera ();
			} else {
				if (interacting == true) { // Orbit
					// Dolly eulers are (pitch, yaw, 0). The holster goes zoomCurrentDistance back
					// along its own rotation, which follows the dolly when it is the child
					// CreateNodes makes.
					camDolly.transform.localEulerAngles = new Vector3 (currentYAngle, currentXAngle, 0);
					camDolly.position = new Vector3(camDolly.position.x, panCurrentPosition, camDolly.position.z);
					camHolster.position = (camHolster.transform.rotation * new Vector3(0.0f, 0.0f, -zoomCurrentDistance)) + camDolly.position;
				} else { // Ease into position

					// With no input, each velocity is lerped toward zero, and the lerped amount is
					// integrated into the angle, pan and distance before placement.
					float rotateStepX = Time.deltaTime * rotateHaltX;
					float rotateStepY = Time.deltaTime * rotateHaltY;
					rotateVelocity.x = Mathf.Lerp (rotateVelocity.x, 0, rotateStepX);
					rotateVelocity.y = Mathf.Lerp (rotateVelocity.y, 0, rotateStepY);
					// Intergrate rotation
					currentXAngle += Mathf.Lerp (rotateVelocity.x, 0, rotateStepX);
					currentYAngle += Mathf.Lerp (rotateVelocity.y, 0, rotateStepY);
					camDolly.transform.localEulerAngles = new Vector3 (currentYAngle, currentXAngle, 0);

					float panStep = Time.deltaTime * panHalt;
					panVelocity = Mathf.Lerp (panVelocity, 0, panStep);
					// Intergrate Pan
					panCurrentPosition += Mathf.Lerp (panVelocity, 0, panStep);
					camDolly.position = new Vector3(camDolly.position.x, panCurrentPosition, camDolly.position.z);

					float zoomStep = Time.deltaTime * zoomHalt;
					zoomVelocity = Mathf.Lerp (zoomVelocity, 0, zoomStep);
					// Intergrate Zoom
					zoomCurrentDistance += Mathf.Lerp (zoomVelocity, 0, zoomStep);
					camHolster.position = (camHolster.transform.rotation * new Vector3 (0.0f, 0.0f, -zoomCurrentDistance)) + camDolly.position;
				}

				// The hit distance changes zoomCurrentDistance after the holster is placed, so it
				// shows the next frame, and the zoom clamp may then raise it to zoomMinDistance.
				if (cameraCollision == true) {
					ray = new Ray(camDolly.position, (camHolster.transform.position - camDolly.position).normalized);
					if (Physics.SphereCast (ray.origin, collisionRadius, ray.direction, out hit, zoomCurrentDistance)) {
						zoomCurrentDistance = hit.distance;
					}
				}
			}
			AutoRotation ();
		}
	}

	/// <summary>
	/// Counts idle time and, once past autoRotateTimer, feeds a constant yaw velocity; any input
	/// zeroes the timer and stops rotation.
	/// </summary>
	void AutoRotation() {
		// Auto Rotation
		if (autoRotate == true && interacting == false) {
			if (autoRotateInvert == true) {
				autoRotationInvert = -1;
			}
			timer += Time.deltaTime;
			if (timer > autoRotateTimer) {
				autoRotating = true;
			}
			if (autoRotating == true) {
				rotateVelocity.x = (autoRotateSpeed * autoRotationInvert * Time.deltaTime);
			}
		} else {
			timer = 0f;
			autoRotating = false;
		}
	}

	// Reset Camera
	public void ResetCamera(bool immediate = false, bool turnOffAfter = false) {

		// Acts only in play mode and only when resetting is false; outside play mode it defers to
		// the edit-mode branch of ResettingCamera.
		if (Application.isPlaying) {
			if (!resetting) {
				if (!immediate) {

					// Start values come from the dolly's euler angles, which Unity reports in
					// 0–360, rather than from currentXAngle and currentYAngle.
					captureZoomDistance = zoomCurrentDistance;
					capturePanPosition = panCurrentPosition;	
					captureYAngle = camDolly.transform.localEulerAngles.x;
					captureXAngle = camDolly.transform.localEulerAngles.y;

					// Four DOTween virtual floats run for resetTime and write the same fields
					// Update integrates, so input during the tween also moves them.
					DG.Tweening.DOVirtual.Float(captureXAngle, resetAngleX, resetTime, delegate(float args) {
						currentXAngle = args;
						camDolly.transform.localEulerAngles = new Vector3(camDolly.transform.localEulerAngles.x, currentXAngle, 0);
					});
					DG.Tweening.DOVirtual.Float(captureYAngle, resetAngleY, resetTime, delegate(float args) {
						currentYAngle = args;
						camDolly.transform.localEulerAngles = new Vector3(currentYAngle, camDolly.transform.localEulerAngles.y, 0);
					});
					DG.Tweening.DOVirtual.Float(captureZoomDistance, resetDistance, resetTime, delegate(float args) {
						zoomCurrentDistance = args;
					});
					DG.Tweening.TweenSettingsExtensions.OnComplete(DG.Tweening.DOVirtual.Float(capturePanPosition, resetPanPosition, resetTime, delegate(float args) {
						panCurrentPosition = args;
					}), delegate() {
						// TurnOffAfter is set when the pan tween completes, so LateUpdate
						// switches the rig off once the reset has finished.
						if (turnOffAfter) {
							TurnOffAfter = true;
						}
					});
				} else {
					// Immediate reset: the values snap, and Update and LateUpdate move the holster
					// and camera on the next frames.
					currentYAngle = resetAngleY;
					currentXAngle = resetAngleX;
					camDolly.transform.localEulerAngles = new Vector3(currentYAngle, currentXAngle, 0);
					zoomCurrentDistance = resetDistance;
					panCurrentPosition = resetPanPosition;
					if (turnOffAfter) {
						TurnOffAfter = true;
					}
				}
			}
		} else {
			ResettingCamera();
		}
	}

	/// <summary>
	/// In play mode, each frame lerps the current values toward the reset values by
	/// resetTimer/resetTime, starting from the already moved values, so the approach speeds up,
	/// e.g. t ≈ 0.008 on the first frame at 60 fps with resetTime 2. Past resetTime it ends the
	/// reset and zeroes rotation velocity.
	/// </summary>
	public void ResettingCamera() {


		if (Application.isPlaying) {
			resetTimer += Time.deltaTime;
			if (resetTimer > resetTime) {
				resetting = false;
				rotateVelocity.x = 0;
				rotateVelocity.y = 0;
			} else {
				camDolly.transform.localEulerAngles = new Vector3(currentYAngle, currentXAngle, 0);
				// LerpAngle takes the shorter way around 360, unlike the plain Lerp used for
				// distance and pan.
				currentXAngle = Mathf.LerpAngle(currentXAngle, resetAngleX, resetTimer / resetTime);
				currentYAngle = Mathf.LerpAngle(currentYAngle, resetAngleY, resetTimer / resetTime);
				zoomCurrentDistance = Mathf.Lerp (zoomCurrentDistance, resetDistance, resetTimer / resetTime);
				panCurrentPosition = Mathf.Lerp (panCurrentPosition, resetPanPosition, resetTimer / resetTime);
			}
		} else {
			resetAngleX = initialAngleX;
			resetAngleY = initialAngleY;
			resetDistance = initialDistance;
			resetPanPosition = initialPanPosition;
			camDolly.transform.localEulerAngles = new Vector3(resetAngleY, resetAngleX, 0);
			// position is set here outside play mode; in play mode LateUpdate takes it from the
			// holster each frame for the mirrored cameras.
			position = camHolster.transform.localRotation * new Vector3(0.0f, 0.0f, -resetDistance) + camDolly.position;
			panCurrentPosition = resetPanPosition;
			camDolly.position = new Vector3(camDolly.position.x, panCurrentPosition, camDolly.position.z);
		}
	}

	void LateUpdate() {

		if (on) {
			// All three references are needed before the camera is moved or aimed.
			if (cam != null & camHolster != null & camLookAtTarget != null) {
				if (!camMovingIntoDolly) {
					cam.transform.position = camHolster.transform.position;	
				}

				if (camLookAt) {
					cam.transform.LookAt (camLookAtTarget);
				}
			}

			if (camHolster != null) {
				position = camHolster.transform.position;
			}

			// Move mirrored cameras
			for (int i = 0; i < mirroredCameras.Count; i++) {

				Vector3 mOffset = new Vector3(0f, 0f, 0f);

				if (mirroredCameras[i].offsetTransform != null) {
					mOffset = mirroredCameras[i].offsetTransform.position;
				}

				Quaternion mRot = cam.transform.rotation;
				
				Camera mCam = mirroredCameras[i].useCamera;

				if (mirroredCameras[i].useOffset == true) {
					mCam.transform.position = position + mOffset;
				} else {
					mCam.transform.position = position;
				}

				mCam.transform.rotation = mRot;
				mCam.fieldOfView = cam.fieldOfView;
			}

			// Runs after this frame's placement, so the final pose is written before the rig
			// switches off.
			if (TurnOffAfter) {
				TurnOffAfter = false;
				on = false;
			}
		}
	}

	/// <summary>
	/// Uses the holster's current position as the destination, and moves the look-at target 10
	/// units along world +Z from the camera so LookAt keeps a forward view during the move. In play
	/// mode it tweens the camera to the holster and the target back to its local spot over
	/// moveTime, starting each tween only if that transform isn't already tweening. In edit mode it
	/// jumps there.
	/// </summary>
	public void camMoveIntoDolly() {

		camMovingIntoDolly = true;

		if (cam != null & camLookAtTarget != null) {

			tempCamPos = camHolster.transform.position;
			tempCamLookAtTargetPos = camLookAtTarget.localPosition;

			// offset lookAtTarget from the main camera
			tempCamLookAtNoTargetPos = cam.transform.position + new Vector3(0, 0, 10);
			camLookAtTarget.transform.position = tempCamLookAtNoTargetPos;
		
		}

		camLookAt = true;

		if (Application.isPlaying) {			 
			if (!HOTween.IsTweening(cam.transform)) {
				thisTween = HOTween.To(cam.transform, moveTime, new TweenParms().Prop("position", tempCamPos).Ease(moveEase).OnStepComplete(OnComplete));
			}
			if (!HOTween.IsTweening(camLookAtTarget.transform)) {
				thisTween = HOTween.To(camLookAtTarget.transform, moveTime, new TweenParms().Prop("localPosition", tempCamLookAtTargetPos).Ease(moveEase).OnStepComplete(OnComplete));
			}
		} else {
			cam.transform.position = tempCamPos;
			OnComplete();
		}
	}

	/// <summary>
	/// Holds the most recently created tweener.
	/// </summary>
	private Tweener thisTween;

	/// <summary>
	/// Called by either tween at step completion, handing camera placement back to LateUpdate.
	/// </summary>
	private void OnComplete(){
		camMovingIntoDolly = false;
	}
}
