/*
 * Rotates this object from mouse drags, touch and direction hotkeys. Rotation has momentum that
 * eases out, an automatic spin after idle time, and an eased return to the starting rotation on
 * double tap or the reset key. Pointer handlers set isDragging, so with useCollider input counts
 * only after a press on the object through the event system. Each frame, Update turns input into
 * velocity or decays it, advances any reset, then TumbleObject applies velocity and AutoRotation
 * adds idle spin. Start records the local rotation and OnEnable restores it whenever the component
 * is re-enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;


public class UNO_ObjectTumble : MonoBehaviour, IPointerDownHandler, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerClickHandler
{

    /// <summary>
    /// invertX true makes the drag sign multiplier tempX equal 1, and false makes it -1. invertY
    /// works the same way for tempY.
    /// </summary>
    public bool invertX = true;
    public bool invertY;
    public bool useCollider;
    public float speedX = 10;
    public float speedY = 10;
    /// <summary>
    /// Previous pointer position, used to compute each frame's mouse delta.
    /// </summary>
    Vector2 mouseLastPos;
    Vector2 mousePos;
    public bool isDragging = false;
    public bool touchStop = true;
    public float lerpSpeed = 2f;
    public Space tumbleAxis;
    public bool lockY = false;
    /// <summary>
    /// lockY false lets velocity.x turn the object about y. lockX false lets velocity.y turn it
    /// about x, which is blocked by default.
    /// </summary>
    public bool lockX = true;
    KeyCode hotkeyTemp;
    public KeyCode hotkeyReset = KeyCode.Space;
    public KeyCode hotkeyLeft = KeyCode.LeftArrow;
    public KeyCode hotkeyRight = KeyCode.RightArrow;
    public KeyCode hotkeyUp = KeyCode.UpArrow;
    public KeyCode hotkeyDown = KeyCode.DownArrow;
    public bool resetting = false;
    float resetTimer = 0;
    public float resetTime = .5f;

    public bool autoSpin = true;
    public float spinnerSpeed = 30f;
    public float SpinnerResumeTime = 2.5f;
    /// <summary>
    /// velocity.x drives rotation about y and velocity.y about x. TumbleObject multiplies each by
    /// its speed again.
    /// </summary>
    public Vector3 velocity;
    Vector3 avgSpeed;
    Vector3 targetSpeedX;
    Vector3 originalRotation;
    /// <summary>
    /// OnEnable runs before Start on first enable, so this flag stops it applying a rotation that
    /// has not been recorded yet.
    /// </summary>
    bool originalRecorded;
    Vector3 currentRotation;
    public bool spinning = false;
    float spinTimer;
    bool tapped;
    float tapCurrentTime;
    /// <summary>
    /// Maximum seconds between two presses for them to count as a double tap and trigger a reset.
    /// </summary>
    public float doubleTapTime = .2f;

    // Use this for initialization
    public void Start()
    {
        originalRotation = this.transform.localEulerAngles;
        originalRecorded = true;
    }

    public void OnEnable()
    {
        if (originalRecorded)
        {
            this.transform.localEulerAngles = originalRotation;
        }
    }

    public void OnPointerDown(PointerEventData data)
    {
        // A press within doubleTapTime of the last recorded tap starts a reset. Otherwise the
        // press is recorded as a tap and the idle-spin timer restarts.
        if (useCollider)
        {
            if (Input.GetMouseButtonDown(0))
            {


                isDragging = true;
                if (tapped && Time.time <= tapCurrentTime + doubleTapTime)
                {
                    //If there was a tap and time is less than the max delay
                    ResetRotation();
                }
                else
                {
                    tapped = true;
                    tapCurrentTime = Time.time;
                    spinTimer = 0;
                }
            }
        }
        else
        {
            isDragging = true;
        }

    }

    public void OnDrag(PointerEventData data)
    {
        // GetMouseButtonDown is true only on the frame of the press.
        if (Input.GetMouseButtonDown(0))
        {
           
            isDragging = true;
        }

    }

    public void OnBeginDrag(PointerEventData eventData)
    {

    }



    public void OnEndDrag(PointerEventData eventData)
    {
        // With useCollider, Update stops taking input once this clears isDragging.
        isDragging = false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
    }

    // Update is called once per frame
    void Update()
    {

        // -1 by default and 1 when inverted. These apply only to mouse and touch deltas, not to
        // hotkeys.
        int tempX = -1;
        int tempY = -1;
        if (invertX)
        {
            tempX = 1;
        }
        if (invertY)
        {
            tempY = 1;
        }
        // anyKeyDown includes mouse buttons, so on the press frame the last position is reset and
        // the first drag delta starts from the press point.
        if (Input.anyKeyDown)
        {
            mouseLastPos = Input.mousePosition;
        }
        // Input is processed while any key or button is held, and only when dragging if
        // useCollider is set. Otherwise velocity decays.
        if ((Input.anyKey == true) && ((useCollider && isDragging) || (useCollider == false)))
        {
            spinTimer = 0;
            if (Input.GetKey(hotkeyReset))
            {
                ResetRotation();
            }
            if (Input.GetKey(hotkeyLeft))
            {
                // Hotkeys set a fixed velocity of speed / 100. For example, speedX 10 gives 0.1.
                velocity.x = (speedX / 100);
            }
            if (Input.GetKey(hotkeyRight))
            {
                velocity.x = (speedX / 100) * -1;
            }

            if (Input.GetKey(hotkeyUp))
            {
                velocity.y = (speedY / 100) * -1;
            }
            if (Input.GetKey(hotkeyDown))
            {
                velocity.y = (speedY / 100);
            }
            if (Input.GetMouseButton(0))
            {

                // Negated pixel movement since the last frame.
                mousePos.x = -(Input.mousePosition.x - mouseLastPos.x);
                mousePos.y = -(Input.mousePosition.y - mouseLastPos.y);

                if (touchStop)
                {
                    // Velocity is replaced each frame by the delta as a fraction of the screen
                    // times speed. Example: a 96 px move right on a 1920 px screen with speedX 10
                    // and invertX gives mousePos.x -96 and velocity.x -0.5. TumbleObject then
                    // turns -5 degrees about y.
                    velocity.x = ((mousePos.x / Screen.width) * speedX) * tempX;
                    velocity.y = ((mousePos.y / Screen.height) * speedY) * tempY;
                }
                else
                {
                    // Without touchStop, one fiftieth of that amount is added each frame, so
                    // velocity builds up as momentum.
                    velocity.x = velocity.x + ((mousePos.x / Screen.width) * speedX) * tempX / 50;
                    velocity.y = velocity.y + ((mousePos.y / Screen.height) * speedY) * tempY / 50;
                }
                mouseLastPos = Input.mousePosition;
            }
            if (Input.touchCount > 0)
            {
                // Touch overwrites any mouse-derived velocity. Its delta is not negated, unlike
                // the mouse delta.
                velocity.x = ((Input.GetTouch(0).deltaPosition.x / Screen.width) * speedX) * tempX;
                velocity.y = ((Input.GetTouch(0).deltaPosition.y / Screen.height) * speedY) * tempY;
            }
            if (useCollider == false)
            {
                // Without a collider, double taps are detected here from any left press, using the
                // same rule as OnPointerDown.
                if (Input.GetMouseButtonDown(0))
                {
                    if (tapped && Time.time <= tapCurrentTime + doubleTapTime)
                    {
                        //If there was a tap and time is less than the max delay
                        ResetRotation();
                    }
                    else
                    {

                        tapped = true;
                        tapCurrentTime = Time.time;
                        spinTimer = 0;
                    }
                }
            }
        }
        else
        {
            //spin down
            float tempLerp = Time.deltaTime * lerpSpeed;
            // Each frame removes a deltaTime * lerpSpeed share of the velocity. At 60 fps with
            // lerpSpeed 2, that is about 3.3% per frame.
            velocity = Vector3.Lerp(velocity, Vector3.zero, tempLerp);
        }


        // A reset started earlier continues here every frame until resetTime has passed.
        if (resetting == true)
        {
            ResettingRotation();
        }


        TumbleObject();
        AutoRotation();
    }
    void TumbleObject()
    {
        if (lockY == false)
        {
            // Speed is applied twice, once in velocity and again here. A hotkey with speedX 10
            // gives 10 / 100 * 10 = 1 degree per frame.
            transform.Rotate(new Vector3(0, 1, 0) * velocity.x * speedX, tumbleAxis);
        }
        if (lockX == false)
        {
            transform.Rotate(new Vector3(-1, 0, 0) * velocity.y * speedY, tumbleAxis);
        }
    }
    void AutoRotation()
    {
        if (autoSpin && !resetting)
        {

            spinTimer += Time.deltaTime;
            // spinTimer is zeroed by any input in Update and by taps. After SpinnerResumeTime
            // seconds without input, the object turns about its local y at spinnerSpeed degrees
            // per second, independent of tumbleAxis.
            if (spinTimer > SpinnerResumeTime)
            {
                spinning = true;
                transform.Rotate(0.0f, Time.deltaTime * spinnerSpeed, 0.0f);
            }
            else
            {
                spinning = false;
            }
        }
    }
    void ResetRotation()
    {

        resetting = true;
        resetTimer = 0f;
        // Records the current local rotation as the start of the eased return.
        currentRotation = transform.localRotation.eulerAngles;
        // Runs the first step right away, so the return starts on the same frame as the trigger.
        ResettingRotation();
    }
    void ResettingRotation()
    {
        resetTimer += Time.deltaTime;
        if (resetTimer > resetTime)
        {
            resetting = false;
        }
        else
        {
            // Update calls this after input handling, so velocity set from input that frame is
            // cleared before TumbleObject runs.
            velocity = new Vector3(0, 0, 0);
            // Moves from the recorded rotation to the Start rotation over resetTime seconds; the
            // Start angles are local and are applied here as local rotation.
            transform.localRotation = Quaternion.Slerp(Quaternion.Euler(currentRotation), Quaternion.Euler(originalRotation), resetTimer / resetTime);
        }
    }

}
