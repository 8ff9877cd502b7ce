using UnityEngine;

public class TouchCamera : MonoBehaviour {
	public Transform target;
	public bool rotateY;
	public bool rotateZ;
	private float zoomDistance;
	private float theta;
	private float fai;
	private float dx;
	private float dy;
	private float loc_x;
	private float loc_y;
	private float delta;

	public float zoomInDistance = 2f;
	public float zoomOutDistance = 7f;
	public float zoomStartdistance = 5f;
	public float XLeftRight = 4f;
	public float YUpDown = 4f;
	public bool rotateX = true;

	private Transform dm;
	private Vector3 savedPos;
	private Vector3 f0Dir=Vector3.zero;
	float deltaWeight = 0.05f;
	Vector2 curDist = Vector2.zero;
	Vector2 prevDist = Vector2.zero;
	Vector3 upVal = Vector3.zero;
	Vector3 pos=new Vector3(0,0,0);
	Vector3 rot=new Vector3(0,0,0);
	private Vector3 initialRotation;
	private Vector3 initialPosition;

	private bool firstframe;

	// Use this for initialization
	void Start () {
		savedPos = Vector3.zero;
		zoomDistance = zoomStartdistance;

	}

	public void Reset(){
		transform.position = initialPosition;
		target.transform.localEulerAngles = initialRotation;
		savedPos = Vector3.zero;
		zoomDistance = zoomStartdistance;
		theta = 0f;
		fai = 0f;
		dx=0f;
		dy=0f;
		loc_x=0f;
		loc_y=0f;
		delta=0f;
		deltaWeight = 0.05f;
		curDist = Vector2.zero;
		prevDist = Vector2.zero;
		upVal = Vector3.zero;
		pos=Vector3.zero;
		rot=Vector3.zero;
	}
	
	// Update is called once per frame
	void Update () {
#if UNITY_IPHONE || UNITY_ANDROID || UNITY_WP8 || UNITY_WP8_1
		if (Input.touchCount == 1) {					// Camera Rotation Touch Event
						Touch touch = Input.GetTouch (0);
						Vector3 curDelta = new Vector3 (touch.deltaPosition.x, -touch.deltaPosition.y, 0);
						
				if (touch.phase == TouchPhase.Moved) {
						if(rotateY)
							target.transform.Rotate (Mathf.Deg2Rad * curDelta.y * 30,0, 0, Space.World); // rotate vertically
						if(rotateX)
							target.transform.Rotate (0, -Mathf.Deg2Rad * curDelta.x * 30, 0, Space.World); // rotate horizontally
			 }
			
		} else if (Input.touchCount == 2) {          	// Move or Zoom Touch Event
			
				loc_x=0;
				loc_y=0;
						Touch a = Input.GetTouch (1);
						Touch b = Input.GetTouch (0);
						Vector3 aDelta = new Vector3 (-a.deltaPosition.x, -a.deltaPosition.y, 0);
						Vector3 bDelta = new Vector3 (-b.deltaPosition.x, -b.deltaPosition.y, 0);
						float angle = Vector3.Dot (aDelta, bDelta);
				
						if (b.phase == TouchPhase.Moved && a.phase == TouchPhase.Moved) {
								Vector2 currTouchPos = a.position - b.position;
								Vector2 prevTouchPos = (a.position - a.deltaPosition) - (b.position - b.deltaPosition);
								if (angle > 0) { 		
										f0Dir = Vector3.zero;
										dy += aDelta.y * 0.01f;
										dx += aDelta.x * 0.01f;
										loc_x=aDelta.x*0.01f;
										loc_y=aDelta.y*0.01f;
								 } 
								else {// Zoom
										curDist = a.position - b.position;
										prevDist = (a.position - a.deltaPosition) - (b.position - b.deltaPosition);

	
										float distDelta = curDist.magnitude - prevDist.magnitude;
										zoomDistance += -distDelta * deltaWeight;
										
								}
						}
		} else {
						f0Dir = Vector3.zero;
						loc_x=0;
						loc_y=0;

				}
#endif
		theta += Mathf.Deg2Rad * f0Dir.x * 1f;
		fai += -Mathf.Deg2Rad * f0Dir.y * 1f;
		if (zoomDistance < zoomInDistance) {
			zoomDistance = zoomInDistance;
		} else if (zoomDistance > zoomOutDistance) {
			zoomDistance = zoomOutDistance;
		}
		upVal.z = zoomDistance * Mathf.Cos (theta) * Mathf.Sin (fai + Mathf.PI / 2.0f);
		upVal.x = zoomDistance * Mathf.Sin (theta) * Mathf.Sin (fai + Mathf.PI / 2.0f);
		upVal.y = zoomDistance * Mathf.Cos (fai + Mathf.PI / 2.0f);
		transform.position = upVal;
		if (Input.touchCount > 1) {
			savedPos += Camera.main.transform.up * loc_y+ Camera.main.transform.right * loc_x;
	}
		transform.position += savedPos;
		bool outofrange=false;
		if (transform.position.x > XLeftRight) {
			transform.position = new Vector3 (XLeftRight, transform.position.y, transform.position.z); 
						outofrange = true;
			} else if (transform.position.x < -XLeftRight) {
			transform.position = new Vector3 (-XLeftRight, transform.position.y, transform.position.z); 
						outofrange = true;
				}
		if (transform.position.y < -YUpDown) {
			transform.position = new Vector3 (transform.position.x, -YUpDown, transform.position.z); 
						outofrange = true;
				} else if (transform.position.y > YUpDown) {
						outofrange = true;
			transform.position = new Vector3 (transform.position.x, YUpDown, transform.position.z); 
				}
				if (outofrange && Input.touchCount > 1) {
			savedPos -= Camera.main.transform.up * loc_y+ Camera.main.transform.right * loc_x;
		}

		if (rotateZ) {
			//SpinCharacterHorizontal
			Vector3 tempVector = target.transform.localEulerAngles;
			float newRotationZ = 0;
			DetectTouchMovement.Calculate ();
			if (Mathf.Abs(DetectTouchMovement.turnAngleDelta) > 0F) {						
				newRotationZ = -DetectTouchMovement.turnAngleDelta;
			}
			target.transform.Rotate(new Vector3 (0f, 0f , (newRotationZ*2)), Space.World);
		}
		if (!firstframe) {
			firstframe = true;
			initialRotation = target.transform.localEulerAngles;
			initialPosition = transform.position;
		}
	}
}
