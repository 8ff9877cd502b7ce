/*
 * Spins CharacterSpinnerObject about its local Y axis from pointer input. While exactly one
 * pointer is over the object, dragging subtracts the horizontal delta from the Y angle, after
 * scaling it by rotateDampening and clamping it to ±maxRotSpeed. A press stops any spin already
 * under way. Releasing after a fast flick hands the motion to the object's Rigidbody as angular
 * velocity, which LateUpdate keeps within ±maxAngularVelocity.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class VRAvatarRotator : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
	public Transform CharacterSpinnerObject;

	public bool canDrag;

	public float rotateDampening = 1f;
	public float velocityDampening = .15f;
    public float maxRotSpeed = 10f;

	public int pointerCount;

    public float maxAngularVelocity = 10f;

	public void OnDrag(PointerEventData eventData)
	{
		float dragSpeedX = eventData.delta.x * rotateDampening;

        if(dragSpeedX > maxRotSpeed)
        {
            dragSpeedX = maxRotSpeed;
        }
        else if(dragSpeedX < -maxRotSpeed)
        {
            dragSpeedX = -maxRotSpeed;
        }

		if(pointerCount == 1)
		{			
			CharacterSpinnerObject.localEulerAngles = 
				new Vector3(CharacterSpinnerObject.localEulerAngles.x, CharacterSpinnerObject.localEulerAngles.y - dragSpeedX, CharacterSpinnerObject.localEulerAngles.z);
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		CharacterSpinnerObject.GetComponent<Rigidbody>().angularVelocity = new Vector3(0f, 0f);
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		pointerCount++;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		pointerCount--;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		VelocityDampening(eventData.delta.x);
	}

	/// <summary>
	/// Only a flick with |delta| above 20 starts a spin: a delta of 40 gives 40 × 0.15 = 6, so the
	/// angular velocity becomes (0, -6, 0). A slower release leaves the current velocity as it is.
	/// </summary>
	void VelocityDampening(float inAmount)
	{		
		float dampedAmout = inAmount * velocityDampening;		
		if(Mathf.Abs(inAmount) > 20f)
		{
			CharacterSpinnerObject.GetComponent<Rigidbody>().angularVelocity = 
				new Vector3(0f, -dampedAmout);
		}  
				
	}

	void OnDisable()
	{
		CharacterSpinnerObject.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
	}

	// Use this for initialization
	void Start () 
	{	

	}
	
	// Update is called once per frame
	void Update () 
	{

	}

	/// <summary>
	/// Clamps only the Y component; whenever it clamps, X and Z are set to zero.
	/// </summary>
	void LateUpdate()
	{
		if(CharacterSpinnerObject.GetComponent<Rigidbody>().angularVelocity.y < -maxAngularVelocity)
		{
			CharacterSpinnerObject.GetComponent<Rigidbody>().angularVelocity = new Vector3(0f, -maxAngularVelocity);
		}
		else if(CharacterSpinnerObject.GetComponent<Rigidbody>().angularVelocity.y > maxAngularVelocity)
		{
			CharacterSpinnerObject.GetComponent<Rigidbody>().angularVelocity = new Vector3(0f, maxAngularVelocity);
		}
	}
}
