/*
 * Pulses two icons' scales between zero and the first icon's starting scale.
 */
using UnityEngine;

using UnityEngine.UI;



public class LoadingIcon : MonoBehaviour

{

	public RectTransform objectOne;

	public RectTransform objectTwo;

	public float startScale;

	public void Start()

	{

		startScale = objectOne.localScale.x;

	}



	void Update()

	{

		float s = Mathf.PingPong(Time.time, startScale);

		// The one-second offset keeps the two icons out of step.
		float c = Mathf.PingPong(Time.time + 1, startScale);



		this.objectOne.localScale = new Vector3(s, s, 1);

		this.objectTwo.localScale = new Vector3(c, c, 1);

	}

}
