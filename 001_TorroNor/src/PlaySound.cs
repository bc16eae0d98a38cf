/*
 * Plays the named sound effect with a random pitch from 0.95 to 1.1 and a random second argument
 * from 0.2 to 1.
 */
using UnityEngine;

public class PlaySound : MonoBehaviour {

	public string sound;

	public void Play()
	{
		Facades<AudioFacade>.Instance.sfxPitch = Random.Range(0.95f, 1.1f);
		Facades<AudioFacade>.Instance.PlaySound( sound, Random.Range(0.2f, 1f) );
	}
}
