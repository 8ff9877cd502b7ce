using UnityEngine;

public class UNO_CameraOrbitReset : MonoBehaviour {

	// this object sets the camera rig's reset view and limits, then resets the camera to that view.
	// need to have the UNO Camera Rig in the scene for this to work.
	
	public UNO_CameraOrbit tempComp;
	public bool disableControls = false;

	public float xAngle = 0;
	public float yAngle = 0;
	public float Distance = 1;
	public float minZoomDist = 0.5f;
	public float maxZoomDist = 2f;
	public float limitYMin = 0;
	public float limitYMax = 50;
	
	void Start () {

	}

	void Update () {
	
	}

	/// <summary>
	/// Overwrites the rig's reset view, zoom range and pitch limits, then starts a smooth reset.
	/// Pan and X limits are kept. disableControls is not used here.
	/// </summary>
	public void Go() {
		if (tempComp != null) {
			tempComp.resetAngleX = xAngle;
			tempComp.resetAngleY = yAngle;
			tempComp.resetDistance = Distance;
			tempComp.zoomMinDistance = minZoomDist;
			tempComp.zoomMaxDistance = maxZoomDist;
			tempComp.rotateYLimitMin = limitYMin;
			tempComp.rotateyLimitMax = limitYMax;
			tempComp.ResetCamera (false, false);
		}
	}
}
