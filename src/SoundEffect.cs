using UnityEngine;

public class SoundEffect : MonoBehaviour
{
	public float InitialVolume;

	// Use this for initialization
	void Start ()
	{
		// Records the authored volume so a replay can undo a fade.
		InitialVolume = audio.volume;
	}
}
