/*
 * Queues menu audio on start, the intro sound at two seconds and menu music at three, and
 * registers tick sounds straight away.
 */
using UnityEngine;

public class AudioAasdasd : MonoBehaviour
{
	void Start()
	{
		Invoke("PlayIntroSound", 2);
		Invoke("StartMusic", 3);
		
		// Register the GUI Manager for tick sound!
		Facades<AudioFacade>.Instance.RegisterTick();
	}

	
	void PlayIntroSound()
	{
		Facades<AudioFacade>.Instance.PlaySound("game_start");
	}
	
	void StartMusic()
	{
		Facades<AudioFacade>.Instance.StartMusic("music_menu", 0.1f);
	}
}
