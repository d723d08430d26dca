/*
 * Exit button that ends the ride through the scene's MyParkRideManager and does nothing if the
 * scene has none.
 */
using UnityEngine;

public class UIParkRideExitButton : MonoBehaviour {

    public void ClickExit()
    {
        MyParkRideManager rideManager = FindObjectOfType<MyParkRideManager>();
        if(rideManager)
        {
            rideManager.ClickExitRide();
        }
    }	
}
