/*
 * Swaps the visible scene section when a collider enters this trigger. It activates its own
 * section, sets track visibility and the skybox, and deactivates the section of every other
 * trigger. Only start sections are active after Start.
 */
using UnityEngine;


public class SectionTrigger : MonoBehaviour
{
	public GameObject attachedSection;
	public bool showTrack = true;
	public Material skybox;

	public bool startSection;

	GameObject _tracks;

	// Use this for initialization
	void Start ()
	{
		attachedSection.SetActive(startSection);

		_tracks = GameObject.Find("@tracks@");
		if (startSection)
		{
			_tracks.SetActive(showTrack);
		}
	}

	void OnTriggerEnter(Collider other)
	{
		// Re-entering a section that is already active does nothing, so the skybox and tracks
		// change only when the section changes.
		if (attachedSection.activeSelf) return;

		attachedSection.SetActive(true);
		_tracks.SetActive(showTrack);


		RenderSettings.skybox = skybox;


		SectionTrigger[] triggers = FindObjectsOfType<SectionTrigger>();
		foreach (SectionTrigger t in triggers)
		{
			// inactivate all other sections
			if (t != this)
			{
				t.attachedSection.SetActive(false);
			}
		}
	}
}
