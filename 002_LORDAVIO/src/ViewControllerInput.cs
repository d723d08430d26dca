/*
 * Turns this object with the Horizontal axis (yaw) and the Vertical axis (pitch) at speed degrees
 * per second, scaled by frame time.
 */
using UnityEngine;

using CoreX;


public class ViewControllerInput : MonoBehaviour
{
	public float speed = 10f;

	// Update is called once per frame
	void Update ()
	{
		float x = CxApi.Input.GetAxis("Horizontal");
		float y = CxApi.Input.GetAxis("Vertical");

		transform.Rotate(-y * Time.deltaTime * speed, 0, 0, Space.Self);
		transform.Rotate(0, x * Time.deltaTime * speed, 0, Space.Self);

		Vector3 eul = transform.localEulerAngles;
		// Rotating about two local axes builds up roll, so the Z angle is zeroed every frame to
		// keep the view level.
		eul.z = 0f;
		transform.localEulerAngles = eul;
	}
}
