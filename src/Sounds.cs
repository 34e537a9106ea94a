/*
 * Plays and stops sounds held as named children of one Sounds object, which is found once and
 * cached. PlaySound cancels any running fade and restores the volume SoundEffect recorded at
 * start. StopSound fades "Transfer" to silence over 0.5 seconds, then SoundStoppedFromTween stops
 * it. Other sounds stop at once.
 */
using UnityEngine;
using System.Collections;

public class Sounds : MonoBehaviour
{
	private static Sounds sInstance;

	public static Sounds Instance
	{
		get
		{
			if (sInstance == null)
			{
				sInstance = (Sounds) FindObjectOfType(typeof(Sounds));
				Logger.Assert(sInstance != null);
			}

			return sInstance;
		}
	}

	public static void PlaySound(string name)
	{
		Transform effect = Instance.transform.FindChild(name);
		if (!effect)
		{
			Logger.Error("Cannot find sound " + name);
			return;
		}

		// Cancels a pending "Transfer" fade so it cannot silence or stop the sound being
		// restarted.
		iTween.Stop(effect.gameObject);
		
		SoundEffect effectInfo = effect.GetComponent<SoundEffect>();

		if (effectInfo)
		{
			effect.audio.volume = effectInfo.InitialVolume;
		}
		
		effect.audio.Play();
	}
	
	public static void StopSound(string name)
	{
		Transform effect = Instance.transform.FindChild(name);
		if (!effect)
		{
			Logger.Error("Cannot find sound " + name);
			return;
		}
		
		if (name == "Transfer")
		{
			Hashtable parameters = new Hashtable();
			parameters.Add("volume", 0.0f);
			parameters.Add("time", 0.5f);
			parameters.Add("oncomplete", "SoundStoppedFromTween");
			parameters.Add("oncompletetarget", Instance.gameObject);
			parameters.Add("oncompleteparams", effect.gameObject); 
			iTween.AudioTo(effect.gameObject, parameters);
		}
		else
		{
			effect.audio.Stop();
		}
	}

	/// <summary>
	/// Called by iTween with the effect's GameObject passed as oncompleteparams.
	/// </summary>
	public void SoundStoppedFromTween(object args)
	{
		GameObject gameObj = (GameObject)args;
		gameObj.audio.Stop();
	}
}
