using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;
using CoreX;

public class AlignVRMenu : MonoBehaviour {

	private Transform alignWith;

	/// <summary>
	/// Needs a UniversalVRViewer with a Camera component in the scene, or alignWith stays unset.
	/// </summary>
	void Start () {
        UniversalVRViewer camera = GameObject.FindObjectOfType<UniversalVRViewer>();
        alignWith = camera.GetComponent<Camera>().transform;
	}
	
	void Update () {
		transform.rotation = alignWith.rotation;
        // TransformDirection rotates the offset only, so this is a point 0.4 units along the
        // camera's up axis from the camera.
        Vector3 controlPos = alignWith.position + alignWith.transform.TransformDirection(0,0.4f,0);
        transform.position = controlPos;
	}
}
