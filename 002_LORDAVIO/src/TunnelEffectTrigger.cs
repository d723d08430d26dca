/*
 * When any collider enters, switches on every activateObjects entry and then switches off every
 * deactivateObjects entry, so an object in both lists ends up off.
 */
using UnityEngine;


public class TunnelEffectTrigger : MonoBehaviour
{
	public GameObject[] activateObjects;
	public GameObject[] deactivateObjects;

	void OnTriggerEnter(Collider other)
	{
		foreach (GameObject a in activateObjects)
		{
			a.SetActive(true);
		}

		foreach (GameObject d in deactivateObjects)
		{
			d.SetActive(false);
		}
	}
}
