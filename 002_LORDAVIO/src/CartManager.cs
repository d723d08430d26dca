/*
 * Holds a ride cart still until the lever is pulled. OnStartRide shows the lever UI after 5 s with
 * the reticle on; OnPullLever plays the lever animation, hides the UI and reticle, and 1 s later
 * clears the Rigidbody constraints and sets rideHasStarted.
 */
using CoreX;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using uAudio;

public class CartManager : MonoBehaviour {

	public GameObject rootLeverUI;
	public Animation leverAnimation;

	[HideInInspector]
	public bool rideHasStarted;
	private Rigidbody _rb;

    // Start is called before the first frame update
    void Start(){

		_rb                     = this.GetComponent<Rigidbody>();
		// Freezing every axis keeps physics from moving the cart until _StartCartMovement clears
		// the constraints.
		_rb.constraints         = RigidbodyConstraints.FreezeAll; 
		rootLeverUI.SetActive(false);
    }

	/// <summary>
	/// Подключается в компоненте Animation у Arm (Timeline)
	/// </summary>
	public void OnStartRide(){

		_rb.constraints         = RigidbodyConstraints.FreezeAll; 
		CxApi.VR.EnableReticle(true);
		StartCoroutine (_StartRide ());
	}
	IEnumerator _StartRide(){

		yield return new WaitForSeconds(5.0f);
		rootLeverUI.SetActive(true);
	}

	IEnumerator _StartCartMovement(){

		yield return new WaitForSeconds (1.0f);
		_rb.constraints             = RigidbodyConstraints.None; 
		rideHasStarted              = true;
	}

	public void OnPullLever(){
		
		leverAnimation.enabled      = true;
		rootLeverUI.SetActive(false);
		CxApi.VR.EnableReticle(false);
		StartCoroutine (_StartCartMovement ());
	}

}
