/*
 * Scales a list of objects along Y in time with detected beats, and moves each one so that its
 * base stays in place. The static beat event stores the latest beat volume. Update feeds that
 * volume to ProcessScale and then lowers it by 0.01 each frame until it reaches zero. Each
 * object's starting scale and position are captured once in Start, in the same order as objects.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using AudioVisualizer;


public class OnMusicEvent : MonoBehaviour
{
	public List<GameObject> objects;
	public float maxHeight = 1.2f;
	public float lerpSpeed = 1f;


	AudioEventListener audioEvents;
	/// <summary>
	/// Index-aligned with objects and filled once in Start; ProcessScale looks up both lists by the
	/// same index.
	/// </summary>
	List<Vector3> startingScales;
	List<Vector3> startingPositions;

	float beatVolume = 0f;


	// Use this for initialization
	void Start ()
	{
		audioEvents = FindObjectOfType<AudioEventListener>();
		// The handler goes on a static event, so it is reached through the class rather than the
		// found instance.
		AudioEventListener.OnBeatRecognized += new AudioEventListener.BeatEvent(OnBeat);

		startingScales = new List<Vector3>();
		startingPositions = new List<Vector3>();

		foreach (GameObject g in objects)
		{
			startingScales.Add(g.transform.localScale);
			startingPositions.Add(g.transform.position);
		}
	}

	public void OnBeat(Beat beat)
	{
		beatVolume = beat.volume;
	}

	void Update()
	{
		ProcessScale(beatVolume);

		// The decay is per frame, not per second: a beat of volume 0.5 reaches zero after 50
		// frames.
		beatVolume = beatVolume - 1f * 0.01f;

		if (beatVolume < 0f)
		{
			beatVolume = 0;
		}
	}

	void ProcessScale(float beatVolume)
	{
		for (int i = 0; i < objects.Count; i++)
		{
			float delta = beatVolume;
			float val = delta * maxHeight;
			// The target height is the starting scale plus volume times maxHeight; for example,
			// volume 0.5 with maxHeight 1.2 adds 0.6.
			Vector3 targetScale = startingScales[i] + val * transform.InverseTransformDirection(Vector3.up);
			objects[i].transform.localScale = Vector3.Lerp(objects[i].transform.localScale, targetScale, Time.smoothDeltaTime * lerpSpeed);

			Vector3 diff = objects[i].transform.localScale - startingScales[i];
			float scaleDiff = diff.y;
			Vector3 upVector = objects[i].transform.TransformDirection(Vector3.up);
			// The position moves by half the Y scale change along the object's up axis, so a
			// centre-pivoted object keeps its bottom in place; a growth of 0.4 lifts it by 0.2.
			objects[i].transform.position = startingPositions[i] + scaleDiff * upVector * 0.5f;
		}
	}
}
