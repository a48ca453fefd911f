using UnityEngine;

/// <summary>
/// Billboard label that turns to face the camera each frame and destroys itself after aliveTime
/// seconds.
/// </summary>
public class alertStatusUpdate : MonoBehaviour
{
	private float startTime;
	public float aliveTime = 2f;
	private Camera cam;

	// Use this for initialization
	void Start ()
	{
		startTime = Time.timeSinceLevelLoad;

	}
	
	// Update is called once per frame
	void Update ()
	{
		if (!cam) {
			cam = Camera.main;
			return;
		}
		// Do the look at camera function
		transform.LookAt(cam.transform);
		// Keeps only the yaw, turned 180 degrees from LookAt, so the label stays upright.
		transform.rotation = Quaternion.Euler(new Vector3(0, transform.eulerAngles.y - 180, 0));
		
		if (Mathf.Abs(startTime - Time.timeSinceLevelLoad) > aliveTime) {
			Destroy(gameObject);
		}
	}
}
