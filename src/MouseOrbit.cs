/*
 * Orbits the camera around a target at a fixed distance, turning it with mouse movement and
 * keeping pitch within a set range.
 */
using UnityEngine;

[AddComponentMenu("Camera-Control/Mouse Orbit")]
public class MouseOrbit : MonoBehaviour {
	public Transform target;
	public float distance = 10.0f;
	public float xSpeed = 250.0f;
	public float ySpeed = 120.0f;
	
	public float yMinLimit = -20;
	public float yMaxLimit = 80;
	
	private float _x = 0.0f;
	private float _y = 0.0f;
	
	void Start () {
	    Vector3 angles = transform.eulerAngles;
	    _x = angles.y;
	    _y = angles.x;
	
		// Make the rigid body not change rotation
	   	if (rigidbody)
			rigidbody.freezeRotation = true;
	}
	
	/// <summary>
	/// Runs after Update, so the target has already moved this frame; mouse deltas are scaled by a
	/// fixed 0.02, not by frame time.
	/// </summary>
	void LateUpdate () {
		if (target) {
			Vector2 mouseDelta = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
			
			_x += mouseDelta.x * xSpeed * 0.02f;
	       	_y -= mouseDelta.y * ySpeed * 0.02f;
	
	       	_y = ClampAngle(_y, yMinLimit, yMaxLimit);
	
	       	Quaternion rotation = Quaternion.Euler(_y, _x, 0);
	       
			// Rotating the offset (0,0,-distance) puts the camera behind the target along its view
			// direction.
			Vector3 position = rotation * new Vector3(0.0f, 0.0f, -distance) + target.position;	
	
	       	transform.rotation = rotation;     
	       	transform.position = position;	
		}
	}
	
	/// <summary>
	/// Wraps once by 360 and then clamps: -370 becomes -10, which lies inside -20..80.
	/// </summary>
	static float ClampAngle (float angle, float min, float max) {
		if (angle < -360)
			angle += 360;
		if (angle > 360)
			angle -= 360;
		return Mathf.Clamp (angle, min, max);
	}
}
