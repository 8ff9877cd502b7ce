/*
 * Stores a target transform and an on flag that LookAtOn and LookAtOff toggle, logging once when
 * no target is set.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UNOLookAtTarget : MonoBehaviour {
	public Transform target;
	public bool on = true;
	
	private void Start()
	{
		// The check runs only at start, so clearing the target afterwards is never reported.
		if (target == null)
			Debug.Log( transform.name + " has no target to look at" );
	}
	
	private void OnDrawGizmos()
	{
	}
	
	public void LookAtOn()
	{
		on = true;
	}
	
	public void LookAtOff()
	{
		on = false;
	}
}
