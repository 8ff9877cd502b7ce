using UnityEngine;

/// <summary>
/// Turns the object about world-up at 30 degrees per second, independent of frame rate.
/// </summary>
public class SlowRotate : MonoBehaviour 
{	
	// Use this for initialization
	void Start () 
	{	        		
	}
	
	// Update is called once per frame
	void Update () 
	{        
        transform.Rotate (Vector3.up * Time.deltaTime * 30);
    }	    
}
