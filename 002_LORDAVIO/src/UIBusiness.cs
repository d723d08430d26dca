/*
 * Lets the player edit the park ticket price locally and then commit it to the cloud. Start waits
 * for MyParkManager's cloud data and copies the current price. The buttons change only that local
 * copy, clamped to 0–100, and the confirm panel stays visible while it differs from the stored
 * price.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// MyPark business, controls the ticket price.
/// </summary>
public class UIBusiness : MonoBehaviour
{

	public GameObject rootConfirmTickets;
	public Text txtTicket;

	private MyParkManager _pm;
	/// <summary>
	/// -1 means the price is not loaded yet; every button ignores clicks in that state.
	/// </summary>
	private int ticketPrice = -1;

	IEnumerator Start()
	{
		rootConfirmTickets.SetActive(false);

        if(_pm == null)
        {
            _pm = FindObjectOfType<MyParkManager>();
        }
		while(!_pm.IsCloudReadyReadyForUpdates())
		{
			// Polls once per frame until the cloud data is ready.
			yield return new WaitForEndOfFrame();
		}
		ticketPrice = _pm.GetTicketPrice();
	}
	
	// Update is called once per frame
	void Update()
	{
        if (ticketPrice != -1)
        {
            if (ticketPrice == 0)
            {
                txtTicket.text = "FREE";
            }
            else
            {
                txtTicket.text = "$" + ticketPrice;
            }
            // Once the cloud accepts the new price, or Cancel restores it, the two values match
            // and the panel hides.
            rootConfirmTickets.SetActive(ticketPrice != _pm.GetTicketPrice());
        }
        else
        {
            txtTicket.text = "-";
        }
	}

    public void ClickIncreasePrice()
	{
		if(ticketPrice != -1)
		{
			ticketPrice++;
			if(ticketPrice > 100)
			{
				ticketPrice = 100;
            }
		}
	}

	public void ClickDecreasePrice()
	{
		if(ticketPrice != -1)
		{
			ticketPrice--;
			if(ticketPrice < 0)
			{
				ticketPrice = 0;
            }
		}
	}

	public void ClickConfirmPrice()
	{
		if(ticketPrice != -1 && _pm.IsCloudReadyReadyForUpdates())
		{
			_pm.CloudSetTicketPrice(ticketPrice);
		}
	}

	public void ClickCancelPrice()
	{
		if(ticketPrice != -1)
		{
			ticketPrice = _pm.GetTicketPrice();
		}
	}
}
