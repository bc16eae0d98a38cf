using System.Linq;
using TorroNor;
using UnityEngine;
using Xunit;

// Issue 5, job 4: AudioFacade plays effects and loops by name from the AudioLibrary, fades music on the
// tick it joins (as GamesMaker.Start has it join), and ToggleAllSound mutes and marks the SoundButtons.
public class AudioTests {
	static AudioFacade audio;

	static AudioSource[] Boot() {
		PlayerScene.Boot();
		audio = Facades<AudioFacade>.Instance;
		audio.RegisterTick();
		return Sources();
	}

	// the effects source, the music source, then one per loop
	static AudioSource[] Sources() {
		return audio.audioController.transform.GetComponentsInChildren<AudioSource>();
	}

	static void Send(string name, string sound = null) {
		Neuron message = Extensions.CreateMessage(name);
		if (sound != null) message.setValue("sound", sound);
		Facades<TorroNorRoot>.Instance.getChild("audio").message(message);
	}

	static void Frames(int n) {
		for (int i = 0; i < n; i++) Engine.Step(Player.FRAME);
	}

	[Fact]
	public void EffectsLoopsAndMusicPlayByNameAndTheToggleMutesThemAndMarksTheButtons() {
		AudioSource[] sources = Boot();
		AudioSource sfx = sources[0], music = sources[1];
		audio.PlaySound("cash");
		Send("play", "fur_pop");
		Assert.Equal(new[] { "cash", "fur_pop" }, sfx.oneShots.Select(s => s.Key.name));

		audio.StartLoop("toothbrush");
		Send("loopOn", "shower_loop");
		Assert.Equal(new[] { "toothbrush", "shower_loop" }, Sources().Skip(2).Where(s => s.isPlaying && s.loop).Select(s => s.clip.name));
		Send("loopOff", "toothbrush");
		Frames(1);
		Assert.Equal(new[] { "shower_loop" }, Sources().Skip(2).Select(s => s.clip.name));

		audio.StartMusic("music_menu");
		Assert.True(music.isPlaying && music.loop);
		Send("stopMusic");
		Frames(3);
		Assert.Equal(0.5f, music.volume, 2);
		Frames(3);
		Assert.Equal(0f, music.volume);
		Send("startMusic", "music_menu");
		Frames(6);
		Assert.Equal(1f, music.volume);

		SoundButton button = new GameObject("Sound").AddComponent<SoundButton>();
		button.enabled = false;
		audio.ToggleAllSound();
		Frames(1);
		Assert.False(audio.areAllSoundsEnabled);
		Assert.True(button.doUpdateCross);
		Assert.Equal(0f, sfx.volume);
		Assert.Equal(0f, music.volume);
		Assert.Equal("music_menu", audio.currentMusic);
	}

	[Fact]
	public void FadesStopAtTheTargetTheToggleRestoresAndSlowTimeMutesMusicOutsideThePause() {
		AudioSource[] sources = Boot();
		AudioSource sfx = sources[0], music = sources[1];
		// stopping music that isn't playing keeps the fade; a fade stops at its target
		audio.FadeMusic(0.4f, 1f);
		audio.StopMusic(0.2f);
		Assert.Equal(0.4f, audio.targetMusicVol);
		Frames(60);
		Assert.Equal(0.4f, audio.actualMusicVol, 4);
		Frames(1);
		Assert.Equal(0.4f, audio.actualMusicVol, 4);

		// the same clip keeps playing unless restarted
		audio.StartMusic("music_menu", 0.1f, 1f);
		music.Stop();
		audio.StartMusic("music_menu");
		Assert.False(music.isPlaying);
		audio.StartMusic("music_menu", 0.1f, 1f, true);
		Assert.True(music.isPlaying);
		Frames(60);

		audio.ToggleAllSound();
		audio.ToggleAllSound();
		Frames(1);
		Assert.True(audio.areAllSoundsEnabled && audio.sfxEnabled && audio.musicEnabled);
		Assert.Equal(1f, sfx.volume);
		Assert.Equal(1f, music.volume);

		Time.timeScale = 0.5f;
		Frames(1);
		Assert.Equal(0f, music.volume);
		Facades<FlowFacade>.Instance.CurrentLocation = "Pause Screen";
		Frames(1);
		Assert.Equal(1f, music.volume);
		Time.timeScale = 1f;
	}
}
