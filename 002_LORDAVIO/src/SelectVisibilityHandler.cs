/*
 * Switches a pair of objects between a selected look and an unselected look. SelectGroup applies
 * one state to every handler in the scene whose group matches, or to all handlers when the group
 * given is null or empty.
 */
using UnityEngine;


public class SelectVisibilityHandler : MonoBehaviour
{
	public bool startSelected;
	public GameObject showWhenSelcted;
	public GameObject showWhenUnselected;

	public string group;


	// Use this for initialization
	void Start ()
	{
		Select(startSelected);
	}

	public static void SelectGroup(string group, bool isSelected)
	{
		SelectVisibilityHandler[] objs = FindObjectsOfType<SelectVisibilityHandler>();

		foreach (SelectVisibilityHandler o in objs)
		{
			if (string.IsNullOrEmpty(group))
			{
				o.Select(isSelected);
			}
			else
			{
				if (group == o.group)
				{
					o.Select(isSelected);
				}
			}
		}
	}

	public void Select(bool isSelected)
	{
		// Either object may be left unassigned; only the assigned ones are switched.
		if (showWhenSelcted)
		{
			showWhenSelcted.SetActive(isSelected);
		}

		if (showWhenUnselected)
		{
			showWhenUnselected.SetActive(isSelected == false);
		}
	}
}
