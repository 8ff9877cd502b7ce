/*
 * Shows and hides a GameObject by tweening its scale, rotation or position with HOTween, chosen by
 * animType. In play mode, On starts a coroutine that waits delayTime, and Off starts one without a
 * delay. With interrupt set, each coroutine first completes any tween running on this transform,
 * then calls AnimateIn or AnimateOut, which dispatch to the matching Scale, Rotate or Move method.
 * A play-mode tween ends in OnComplete, which sets on and sends messages, or OffComplete, which
 * clears on and may deactivate the object; outside play mode the end value is applied at once.
 * OnTweenHappening listeners get progress from 0 to 1 and the direction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine.UI;

public class UNOui_Animate : MonoBehaviour
{

    public bool scriptInspect;
    public UNOui_Panel parentPanel;
    /// <summary>
    /// When true, hiding leaves the object active in its hidden pose instead of deactivating it in
    /// OffComplete or in edit-mode AnimateOut.
    /// </summary>
    public bool stayActiveAtOff = false;
    public bool ignorePanel;
    /// <summary>
    /// On and Off test this flag to ignore repeated calls. It is set at the start of an
    /// interrupting show or hide, and otherwise when the tween completes.
    /// </summary>
    public bool on = false;
    public bool isFullyOn = false;
    /// <summary>
    /// With None, no tween starts, so in play mode OnComplete and OffComplete never run and hiding
    /// never deactivates the object.
    /// </summary>
    public enum animTypes { None, Scale, Rotate, Move };
    public animTypes animType;
    /// <summary>
    /// Seconds IE_On waits before showing; the hide path has no delay.
    /// </summary>
    public float delayTime = 0;
    /// <summary>
    /// Every Scale, Rotate and Move method refuses to start while the transform is already
    /// tweening, so without this a show or hide issued mid-tween starts no motion.
    /// </summary>
    public bool interrupt = true;

    //SCALE
    //------------------------------------------------
    public float ScaleTime = 0.75f;
    /// <summary>
    /// Hidden scale; initialize applies it when the object starts hidden.
    /// </summary>
    public Vector3 scaledDown;
    /// <summary>
    /// Shown scale; initialize replaces a zero vector with the current localScale, so a zero shown
    /// scale can't be configured.
    /// </summary>
    public Vector3 scaledUp;
    public EaseType ScaleUpEase = EaseType.EaseOutExpo;
    public EaseType ScaleDownEase = EaseType.EaseOutExpo;
    //------------------------------------------------

    public bool onClickOn;

    //ROTATE
    //------------------------------------------------
    public Vector3 rotateFrom;
    private Vector3 rotateByResult;
    /// <summary>
    /// Shown rotation; initialize overwrites it from localEulerAngles, and RotateUp tweens back to
    /// it.
    /// </summary>
    public Vector3 rotateOriginal;
    public float rotateFromTime = 1.5f;
    public float rotateBackTime = 0.5f;
    //------------------------------------------------

    //MOVE
    //------------------------------------------------
    public Vector3 posIn;
    public EaseType moveInEase = EaseType.Linear;
    /// <summary>
    /// Hidden position, treated as anchoredPosition3D when a RectTransform is present and as world
    /// position otherwise; posIn is read the same way.
    /// </summary>
    public Vector3 posOut;
    public EaseType moveOutEase = EaseType.Linear;
    public float MoveInTime = 0.5f;
    public float MoveOutTime = 0.5f;
    //------------------------------------------------

    private Tweener thisTween;
    public bool dragable = false;
    
    /// <summary>
    /// percentage is elapsed over duration for the current tween, from 0 at the start to 1 on
    /// completion; goingIn is true for showing and false for hiding.
    /// </summary>
    public delegate void TweenHappening(float percentage, bool goingIn = true);
    public event TweenHappening OnTweenHappening;

    /// <summary>
    /// Pairs a target object with a method name; OnComplete sends that name to the target with
    /// SendMessage when a show finishes.
    /// </summary>
    [Serializable]
    public class messageData
    {
        public GameObject receiver;
        public string message;
    }
    public List<messageData> messageObjects = new List<messageData>();

    /// <summary>
    /// The same pairing for the hide side, read by IE_SendMessageOff.
    /// </summary>
    [Serializable]
    public class messageDataOff
    {
        public GameObject receiver;
        public string message;
    }
    public List<messageDataOff> messageObjectsOff = new List<messageDataOff>();


    void Awake()
    {
    }


    void Update()
    {
    }

    /// <summary>
    /// Calls the show method directly, so it skips On's delay, the interrupt handling, the on check
    /// and the initial progress report.
    /// </summary>
    public void OnClick()
    {
        if (onClickOn)
        {
            switch (animType)
            {
                case animTypes.None:
                    break;
                case animTypes.Scale:
                    ScaleUp();
                    break;
                case animTypes.Rotate:
                    RotateUp();
                    break;
                case animTypes.Move:
                    MoveIn();
                    break;
                default:
                    Debug.LogError("something is broken");
                    break;
            }
        }
    }

    /// <summary>
    /// Captures the shown scale and rotation from the current transform, then, if on is false,
    /// snaps the object to its hidden pose so the first show has somewhere to animate from. Call it
    /// while the object sits at its shown rotation, since rotateOriginal is read from the current
    /// angles.
    /// </summary>
    public void initialize()
    {
        if (scaledUp == new Vector3(0, 0, 0))
        {
            scaledUp = transform.localScale;
        }
        rotateOriginal = transform.localEulerAngles;
        RectTransform useRT = transform.GetComponent<RectTransform>();

        if (!on)
        {

            if (animType == animTypes.Scale)
            {
                transform.localScale = scaledDown;
            }
            if (animType == animTypes.Rotate)
            {
                transform.localEulerAngles = rotateFrom;
            }
            if (animType == animTypes.Move)
            {
                if (useRT != null)
                {
                    useRT.anchoredPosition3D = posOut;
                }
                else
                {
                    transform.position = posOut;
                }
            }
        }
    }



    //---------------------------------------------------------------------------------------
    public void Toggle()
    {
        // Outside play mode the object is activated first so that Off's activeSelf check can pass.
        if (!Application.isPlaying)
        {
            gameObject.SetActive(true);
        }
        if (on)
        {
            Off();
        }
        else
        {
            On();
        }
    }
    public void On()
    {
        // The object is activated before the coroutine starts, because Unity won't run coroutines
        // or show tweens on an inactive GameObject.
        if (!on)
        {
            gameObject.SetActive(true);
            if (Application.isPlaying)
            {
                StartCoroutine(IE_On());
            }
            else
            {
                AnimateIn();
            }
        }
    }

    IEnumerator IE_On()
    {
        if (delayTime > 0)
        {
            yield return new WaitForSeconds(delayTime);
        }
        // Setting on before animating makes a second On during this show return early.
        if (interrupt)
        {
            on = true;
            if (HOTween.IsTweening(transform))
            {
                // Completing a running hide fires OffComplete, which clears on and may deactivate
                // the object, so both are restored before animating in.
                thisTween.Complete();
                gameObject.SetActive(true);
                on = true;
                AnimateIn();
            }
            else
            {
                AnimateIn();
            }
        }
        else
        {
            // Without interrupt, AnimateIn still runs, but if a tween is in progress the guard in
            // ScaleUp, RotateUp or MoveIn starts nothing.
            AnimateIn();
        }
        yield return null;
    }
    //---------------------------------------------------------------------------------------
    public void Off()
    {
        // Acts only when shown and active.
        if (on && gameObject.activeSelf)
        {
            StartCoroutine(IE_Off());
        }
    }
    IEnumerator IE_Off()
    {
        if (gameObject.activeSelf)
        {
            if (interrupt)
            {
                on = false;
                if (HOTween.IsTweening(transform))
                {
                    // Completing a running show fires OnComplete, which sends the show messages
                    // and sets on back to true until this hide's OffComplete clears it.
                    thisTween.Complete();
                    AnimateOut();
                }
                else
                {
                    AnimateOut();
                }
            }
            else
            {
                AnimateOut();
            }
        }
        yield return null;
    }
    //---------------------------------------------------------------------------------------
    public void AnimateIn()
    {
        // Progress 0 is reported before dispatch, even when the guard ends up starting no tween.
        if (OnTweenHappening != null)
            OnTweenHappening(0f);
        switch (animType)
        {
            case animTypes.None:
                break;
            case animTypes.Scale:
                ScaleUp();
                break;
            case animTypes.Rotate:
                RotateUp();
                break;
            case animTypes.Move:
                MoveIn();
                break;
            default:
                Debug.LogError("something is broken");
                break;
        }
        // The edit-mode snap is already final and no completion callback fires, so on is set here
        // instead.
        if (!Application.isPlaying)
        {
            on = true;
        }
    }
    public void AnimateOut()
    {
        if (OnTweenHappening != null)
            OnTweenHappening(0f, false);
        switch (animType)
        {
            case animTypes.None:
                break;
            case animTypes.Scale:
                ScaleDown();
                break;
            case animTypes.Rotate:
                RotateDown();
                break;
            case animTypes.Move:
                MoveOut();
                break;
            default:
                Debug.LogError("something is broken");
                break;
        }
        // Edit mode has no OffComplete, so deactivation and clearing on happen here.
        if (!Application.isPlaying)
        {
            if (!stayActiveAtOff)
            {
                gameObject.SetActive(false);
            }
            on = false;
        }
    }

    void TweenUpdated(TweenEvent data)
    {
        // Example: 0.25 s into a 0.75 s scale tween gives 0.25 / 0.75 = 0.333. parms[0] is the
        // bool passed to OnUpdate, true for show tweens and false for hide.
        float percent = (data.tween.elapsed / data.tween.duration);
        if (OnTweenHappening != null)
            OnTweenHappening(percent, (bool) data.parms[0]);
    }

    /// <summary>
    /// In play mode a call made while another tween runs on this transform is dropped. The new
    /// tween is kept in thisTween so IE_On and IE_Off can complete it.
    /// </summary>
    public void ScaleUp()
    {
        if (Application.isPlaying)
        {
            if (!HOTween.IsTweening(transform))
            {
                thisTween = HOTween.To(transform, ScaleTime, new TweenParms()
                    .Prop("localScale", scaledUp).Ease(ScaleUpEase).OnUpdate(TweenUpdated, true).OnStepComplete(OnComplete));
            }
        }
        else
        {
            transform.localScale = scaledUp;
        }
    }
    public void ScaleDown()
    {
        if (Application.isPlaying)
        {
            if (!HOTween.IsTweening(transform))
            {
                thisTween = HOTween.To(transform, ScaleTime, new TweenParms()
               .Prop("localScale", scaledDown).Ease(ScaleDownEase).OnUpdate(TweenUpdated,false).OnStepComplete(OffComplete));
            }
        }
        else
        {
            transform.localScale = scaledDown;
        }
    }

    public void RotateUp()
    {
        if (!Application.isPlaying)
        {
            transform.localEulerAngles = rotateOriginal;
        }
        else if (!HOTween.IsTweening(transform))
        {
            // The angles are absolute, so the tween ends at the stored shown rotation.
            thisTween = HOTween.To(transform, rotateFromTime, new TweenParms()
            .Prop("localEulerAngles", rotateOriginal).Ease(EaseType.EaseOutExpo).OnUpdate(TweenUpdated, true).OnStepComplete(OnComplete));
        }
    }
    /// <summary>
    /// Returns to rotateFrom over rotateBackTime with a fixed EaseInExpo; the hide is tied to
    /// OffComplete.
    /// </summary>
    public void RotateDown()
    {
        if (Application.isPlaying)
        {
            if (!HOTween.IsTweening(transform))
            {
                thisTween = HOTween.To(transform, rotateBackTime, new TweenParms()
               .Prop("localEulerAngles", rotateFrom).Ease(EaseType.EaseInExpo).OnUpdate(TweenUpdated, false).OnStepComplete(OffComplete));
            }
        }
        else
        {
            transform.localEulerAngles = rotateFrom;
        }
    }
    /// <summary>
    /// Reads position in the same space MoveIn and MoveOut write: anchoredPosition3D on UI objects,
    /// world position otherwise.
    /// </summary>
    public void getCurrentPosition(out Vector3 position)
    {
        RectTransform useRT = transform.GetComponent<RectTransform>();
        if (useRT != null)
        {
            position = useRT.anchoredPosition3D;
        }
        else
        {
            position = transform.position;
        }
    }
    public void getCurrentScale(out Vector3 position)
    {
        position = transform.localScale;
    }


    /// <summary>
    /// Which property is tweened depends on whether a RectTransform is present, matching initialize
    /// and MoveOut, so posIn and posOut must be anchored coordinates for UI and world coordinates
    /// otherwise.
    /// </summary>
    public void MoveIn()
    {
        if (Application.isPlaying)
        {
            RectTransform useRT = transform.GetComponent<RectTransform>();
            if (useRT != null)
            {
                if (!HOTween.IsTweening(transform))
                {
                    thisTween = HOTween.To(transform, MoveInTime, new TweenParms()
                       .Prop("anchoredPosition3D", posIn).Ease(EaseType.EaseOutExpo).Ease(moveInEase).OnUpdate(TweenUpdated, true).OnStepComplete(OnComplete));
                }
            }
            else
            {
                if (!HOTween.IsTweening(transform))
                {
                    thisTween = HOTween.To(transform, MoveInTime, new TweenParms()
                       .Prop("position", posIn).Ease(moveInEase).OnUpdate(TweenUpdated, true).OnStepComplete(OnComplete));
                }
            }
        }
        else
        {
            RectTransform useRT = transform.GetComponent<RectTransform>();
            if (useRT != null)
            {
                useRT.anchoredPosition3D = posIn;
            }
            else
            {
                transform.position = posIn;
            }
        }
    }
    public void MoveOut()
    {
        if (Application.isPlaying)
        {
            RectTransform useRT = transform.GetComponent<RectTransform>();
            if (useRT != null)
            {
                if (!HOTween.IsTweening(transform))
                {
                    thisTween = HOTween.To(transform, MoveOutTime, new TweenParms()
                   .Prop("anchoredPosition3D", posOut).Ease(moveOutEase).OnUpdate(TweenUpdated, false).OnStepComplete(OffComplete));
                }
            }
            else
            {
                if (!HOTween.IsTweening(transform))
                {
                    thisTween = HOTween.To(transform, MoveOutTime, new TweenParms()
                   .Prop("position", posOut).Ease(moveOutEase).OnUpdate(TweenUpdated, false).OnStepComplete(OffComplete));
                }
            }
        }
        else
        {
            RectTransform useRT = transform.GetComponent<RectTransform>();
            if (useRT != null)
            {
                useRT.anchoredPosition3D = posOut;
            }
            else
            {
                transform.position = posOut;
            }
        }
    }
    //---------------------------------------------------------------------------------------
    void OffComplete()
    {
        // Clearing on here is what lets a later On pass its check once the hide has finished.
        on = false;
        if (!stayActiveAtOff)
        {
            gameObject.SetActive(false);
        }

        if (OnTweenHappening != null)
            OnTweenHappening(1.0f, false);
    }

    void OnComplete()
    {
        // Entries with a null receiver or message are skipped, and DontRequireReceiver makes a
        // missing method a silent no-op.
        on = true;
        for (int i = 0; i < messageObjects.Count; i++)
        {
            if (messageObjects[i].receiver != null)
            {
                GameObject useOject = messageObjects[i].receiver;
                if (messageObjects[i].message != null)
                {
                    useOject.SendMessage(messageObjects[i].message, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
        // Final progress of 1 with goingIn defaulting to true, matching the OffComplete report for
        // the hide side.
        if (OnTweenHappening != null)
            OnTweenHappening(1.0f);
    }

    IEnumerator IE_SendMessage()
    {
        for (int i = 0; i < messageObjects.Count; i++)
        {
            if (messageObjects[i].receiver != null)
            {
                GameObject useOject = messageObjects[i].receiver;
                if (messageObjects[i].message != null)
                {
                    useOject.SendMessage(messageObjects[i].message, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
        yield return null;
    }

    IEnumerator IE_SendMessageOff()
    {
        for (int i = 0; i < messageObjectsOff.Count; i++)
        {
            if (messageObjectsOff[i].receiver != null)
            {
                GameObject useOject = messageObjectsOff[i].receiver;
                if (messageObjectsOff[i].message != null)
                {
                    useOject.SendMessage(messageObjectsOff[i].message, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
        yield return null;
    }


    public void FindParentPanel()
    {
        // Searches this object and its ancestors; parentPanel becomes null when no UNOui_Panel is
        // found.
        parentPanel = transform.GetComponentInParent<UNOui_Panel>();
    }
}
