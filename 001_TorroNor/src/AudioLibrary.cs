/*
 * Keeps the scene's clip list in a static instance that persists across scene loads. Finds a clip
 * by exact name, and logs and returns null when none matches.
 */
using UnityEngine;

public class AudioLibrary : MonoBehaviour
{	
	public static AudioLibrary Instance;
	
	public AudioClip[] audioClips;
	
	// Use this for initialization
	void Awake ()
	{
		MonoBehaviour.DontDestroyOnLoad(gameObject);
		Instance = this;
	}
	
	public AudioClip GetSound(string id)
	{
		foreach(AudioClip audioClip in Instance.audioClips)
		{
			if(audioClip && audioClip.name == id)
			{
				return audioClip;
			}
		}
		Debug.LogError("Sound " + id + " not found...");
		return null;
	}
}
