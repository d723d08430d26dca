/*
 * Ride tile that needs no cloud data: a ride counts as available if MyParkManager reports it owned
 * offline under the tile's GameObject name, or if unlocked is set. Start shows any child named
 * "locked" only while the ride is unavailable, and a click either opens the ride through
 * MainMenuManager or shows the teaser.
 */
using UnityEngine;

public class UIOfflineParkRideTile : MonoBehaviour {

    public bool unlocked;
    public GameObject rootTeaser;

	// Use this for initialization
	void Start () {
        for(int i=0; i<transform.childCount; i++)
        {
            if(transform.GetChild(i).gameObject.name == "locked")
            {
                transform.GetChild(i).gameObject.SetActive(!CheckAvailibility());
            }
        }
	}

    private bool CheckAvailibility()
    {
        return MyParkManager.CheckRideOwnershipOffline(gameObject.name) || unlocked;
    }
	
    public void ClickRide()
    {
        if(CheckAvailibility())
        {
            OpenRide();
        }
        else
        {
            OpenTeaser();
        }
    }

    private void OpenRide()
    {
        FindObjectOfType<MainMenuManager>().ClickMyParkRide(gameObject);
    }

    private void OpenTeaser()
    {
        rootTeaser.SetActive(true);
    }
}
