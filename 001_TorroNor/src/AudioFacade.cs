/*
 * Plays game audio in response to named messages. One-shot effects and a looping music track share
 * a controller object that survives scene loads, and each looping sound id gets its own extra
 * source. initialise must run first, because it creates the controller and both sources that every
 * other method uses. Music volume is never set directly: StartMusic, StopMusic and FadeMusic set a
 * target and a fade time. Update then steps toward that target on each "tick" message, which only
 * arrives once RegisterTick has joined the tick relay list.
 */
using System;
using TorroNor;

using UnityEngine;

using System.Collections.Generic;


public class AudioFacade : Neuron
{
	public GameObject audioController;
	public float targetMusicVol = 1f;
	public float actualMusicVol = 1f;
	public float musicFadeTime = 0.1f;
	public const float STOP_MUSIC_FADE_TIME = 0.1f;
	private bool isMusicEnabled = true;
	private AudioSource sfxSource;
	private AudioSource musicSource;
	public float musicVol = 1f;
	private GameObject oneShotAudio;
	
	public AudioFacade(Neuron parent, CreationParameters parameters) : base(parent, parameters)
	{
	}
	
	public void initialise()
	{
		// Registration comes first, so Facades can find this facade. The controller is kept across
		// scene loads and holds the listener and both sources.
		Facades<AudioFacade>.Register(this);
		audioController = new GameObject("Audio Controller");
		MonoBehaviour.DontDestroyOnLoad(audioController);
		
		audioController.AddComponent<AudioListener>();
		
		sfxSource = audioController.AddComponent<AudioSource>();
		sfxSource.bypassEffects = true;
		musicSource = audioController.AddComponent<AudioSource>();
		musicSource.bypassEffects = true;
		musicSource.loop = true;
		oneShotAudio = (GameObject)Resources.Load("OneShotAudio", typeof(GameObject));
	}
	
	public void RegisterTick()
	{
		// get the default tick list
		Neuron tickList = Facades<TorroNorRoot>.Instance.GetTickRelayList();
		
		// add a relay to the tick list, which sends onTick messages to us
		Relay tickRelay = Extensions.CreateNode(string.Format("{0}_relay", getName()), "relay", tickList, string.Empty) as Relay;
		tickRelay.SetTarget(this);
	}
	
	/// <summary>
	/// Dispatches on the message name after the base handling. "play" uses volume 1, "startMusic"
	/// uses the default fade and full volume, and any other name is logged as an error.
	/// </summary>
	public override void onMessage(Neuron messageItem, Neuron resultItem)
	{
		base.onMessage(messageItem, resultItem);
		string s = messageItem.getName();
		switch (s)
		{
		case "initialise":
			initialise();
			break;
		case "tick":
			Update();
			break;
		case "play":
			PlaySound(messageItem.getText("sound"), 1f);
			break;
		case "loopOn":
			StartLoop(messageItem.getText("sound"));
			break;
		case "loopOff":
			StopLoop(messageItem.getText("sound"));
			break;
		case "startMusic":
			StartMusic(messageItem.getText("sound"), STOP_MUSIC_FADE_TIME, 1f, false);
			break;
		case "stopMusic":
			StopMusic(STOP_MUSIC_FADE_TIME);
			break;
		default:
			Debug.LogError("AudioFacade recieved unrecognised message: " + messageItem.getName());
			break;
		}
	}
	
	Vector3 position
	{
		get
		{
			return sfxSource.transform.position;
		}
	}
	
	void Update()
	{
		if(actualMusicVol != targetMusicVol)
		{
			// Moves the volume toward the target by deltaTime/musicFadeTime per frame, ending on the
			// target, kept within 0..1. With a fade time of 0.1s at 60fps the step is about 0.167, so
			// a fade from 1 to 0 takes about 6 frames.
			float step = Time.deltaTime / musicFadeTime;
			actualMusicVol = Mathf.Clamp(actualMusicVol + Mathf.Clamp(targetMusicVol - actualMusicVol, -step, step), 0f, 1f);
		}		
		// The user's music volume scales the faded value. The result is forced to 0 when music is
		// disabled, or when time runs slower than normal while effects are on and the flow is not
		// on "Pause Screen".
		musicSource.volume = actualMusicVol * musicVol;
		if(!isMusicEnabled || (Time.timeScale < 1f && sfxEnabled && Facades<FlowFacade>.Instance.CurrentLocation != "Pause Screen"))
		{
			musicSource.volume = 0f;		
		}
	}
	
	public void setSoundsEnabledFromPlayerDataFacade()
	{		
		sfxEnabled = Facades<PlayerDataFacade>.Instance.SfxOn;
		musicEnabled = Facades<PlayerDataFacade>.Instance.MusicOn;
	}
	
	
	/// <summary>
	/// Flips each flag on its own rather than setting all three to one value. So if effects are on
	/// and music is off, a toggle leaves effects off and music on. Sound buttons are then marked to
	/// redraw their cross.
	/// </summary>
	public void ToggleAllSound()
	{		
		_areAllSoundsEnabled = !_areAllSoundsEnabled;
		sfxEnabled = !sfxEnabled;
		musicEnabled = !musicEnabled;
		foreach(SoundButton button in UnityEngine.Object.FindObjectsOfType(typeof(SoundButton)))
			button.doUpdateCross = true;
	}
	
	
	//Check if sfx and music are on:	
	private bool _areAllSoundsEnabled = true;
	public bool areAllSoundsEnabled
	{
		get
		{
			return _areAllSoundsEnabled;
		}
	}
	
	public void PlaySound(string id, float vol = 1)
	{
		if(id == null || id == string.Empty)
		{
			return;
		}
		
		sfxSource.PlayOneShot(AudioLibrary.Instance.GetSound(id), vol);		
	}
	
	public void PlaySound(AudioClip clip, float vol = 1)
	{
		sfxSource.PlayOneShot(clip, vol);	
	}
	
	Dictionary<string,AudioSource> loops = new Dictionary<string, AudioSource>();
	
	public AudioSource StartLoop(string id)
	{
		// Each id can have only one active loop; starting it again returns the one already playing.
		if(loops.ContainsKey(id)) return loops[id];
		AudioSource source = audioController.AddComponent<AudioSource>();
		source.loop = true;
		source.clip = AudioLibrary.Instance.GetSound(id);
		source.Play();
		loops.Add(id, source);
		return source;
	}
	
	/// <summary>
	/// The id must have an active loop from StartLoop, since the dictionary indexer throws
	/// otherwise. The source component is destroyed, so a later StartLoop for the same id builds a
	/// new one.
	/// </summary>
	public void StopLoop(string id)
	{
		loops[id].Stop();
		MonoBehaviour.Destroy(loops[id]);
		loops.Remove(id);
	}
	
	public bool sfxEnabled
	{
		get
		{
			// Reads as on only when the volume is exactly 1, which matches the 1 or 0 that the
			// setter writes.
			return sfxSource.volume == 1f;
		}
		set
		{
			sfxSource.volume = value?1:0;
		}
	}
	
	public float sfxPitch
	{
		set
		{
			sfxSource.pitch = value;
		}
	}
		
	public void StartMusic(string id, float fadeTime = STOP_MUSIC_FADE_TIME, float vol = 1, bool doRestart = false)
	{
		musicFadeTime = fadeTime;
		targetMusicVol = vol;
		
		// The track restarts only when no clip is set, when the id differs from the current clip's
		// name, or when doRestart is set. Asking for the track already playing just changes the
		// fade target.
		if(musicSource.clip == null || id != musicSource.clip.name || doRestart)
		{
			musicSource.Stop();
			musicSource.clip = AudioLibrary.Instance.GetSound(id);
			musicSource.Play();
		}
	}
	
	public string currentMusic
	{
		get
		{
			return musicSource.clip ? musicSource.clip.name : string.Empty;
		}
	}
	
	public void StopMusic(float fadeTime = STOP_MUSIC_FADE_TIME)
	{
		// Music is faded to 0 through Update rather than stopped, so the source keeps playing
		// silently. StartMusic with the same id then fades it back in without restarting.
		if(!musicSource.isPlaying) return;
		
		musicFadeTime = fadeTime;
		targetMusicVol = 0f;
	}
	
	public bool musicEnabled
	{
		get
		{
			return isMusicEnabled;
		}
		set
		{
			isMusicEnabled = value;
		}
	}
	
	public void FadeMusic(float to, float time)
	{
		targetMusicVol = to;
		musicFadeTime = time;
	}
	
}
