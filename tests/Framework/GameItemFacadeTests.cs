/*
 * Checks that messages to the GameItemFacade node play, time and crossfade animations on a scene
 * object and call its scripts through SendMessage. It also checks that a callback passed to
 * PlayAnimation runs once, when the clip ends. Boot builds the node tree with one synapse per
 * facade message, then a Girl object with a one second wave clip, a RegisterGameItem component and
 * an Echo script. Fire sends a synapse, found by path, its send message.
 */
using System.Collections.Generic;
using TorroNor;
using UnityEngine;
using Xunit;

public class GameItemFacadeTests {
	// a scene script that takes the facade's SendMessage calls
	public class Echo : MonoBehaviour {
		public List<string[]> calls = new List<string[]>();
		void Wave(string[] args) { calls.Add(args); }
	}

	TorroNorRoot root;

	// the tree with the facade and the synapses data would fire, and a registered "Girl" with a one second clip
	Animation Boot() {
		root = Scene.Root("<root name=\"root\"><node name=\"tick\"/><GameItemFacade name=\"gameItems\"/>"
			+ "<synapse name=\"PlayAnimation\" target=\"/gameItems\" gameObject=\"Girl\" animation=\"wave\" speed=\"2\"/>"
			+ "<synapse name=\"SetAnimTime\" target=\"/gameItems\" gameObject=\"Girl\" time=\"0.25\"/>"
			+ "<synapse name=\"SendMessage\" target=\"/gameItems\" gameObject=\"Girl\" message=\"Wave\"/>"
			+ "<synapse name=\"SendMessage_1StringArg\" target=\"/gameItems\" gameObject=\"Girl\" message=\"Wave\" arg0=\"hello\"/>"
			+ "<node name=\"fade\"><synapse name=\"PlayAnimation\" target=\"/gameItems\" gameObject=\"Girl\" animation=\"wave\" crossfadeTime=\"0.5\"/></node>"
			+ "<node name=\"noSuchItem\"><synapse name=\"PlayAnimation\" target=\"/gameItems\" gameObject=\"Boy\" animation=\"wave\"/></node>"
			+ "<node name=\"noAnimation\"><synapse name=\"PlayAnimation\" target=\"/gameItems\" gameObject=\"Girl\"/></node></root>");
		GameObject girl = new GameObject("Girl");
		Animation animation = girl.AddComponent<Animation>();
		AnimationClip wave = new AnimationClip();
		wave.name = "wave";
		wave.length = 1f;
		animation.clip = wave;
		animation.playAutomatically = false;
		animation.AddClip(wave, "wave");
		girl.AddComponent<RegisterGameItem>();
		girl.AddComponent<Echo>();
		Engine.Step(0.1f);
		return animation;
	}

	void Fire(string synapse) {
		root.getNeuron(synapse).message(Extensions.CreateMessage("send"));
	}

	[Fact]
	public void MessagesPlayAndSetAnimationsAndReachTheRegisteredObject() {
		Animation animation = Boot();
		// At speed 2, running for 0.2 seconds moves the clip to 0.2 × 2 = 0.4 seconds.
		Fire("PlayAnimation");
		Scene.Run(0.2f);
		Assert.True(animation.IsPlaying("wave"));
		Assert.Equal(0.4f, animation["wave"].time, 3);
		Fire("SetAnimTime");
		// A time of 0.25 on a one second clip is also 0.25 of its length.
		Assert.Equal(0.25f, animation["wave"].normalizedTime, 3);

		Fire("SendMessage");
		Fire("SendMessage_1StringArg");
		List<string[]> calls = animation.GetComponent<Echo>().calls;
		Assert.Equal(2, calls.Count);
		Assert.Empty(calls[0]);
		Assert.Equal(new[] { "hello" }, calls[1]);

		int completions = 0;
		Facades<GameItemFacade>.Instance.PlayAnimation("Girl", "wave", () => completions++);
		// The callback waits for the clip's full second: none after 0.9 seconds, one by 1.2, and
		// no second call once the clip has ended.
		Scene.Run(0.9f);
		Assert.Equal(0, completions);
		Scene.Run(0.3f);
		Assert.Equal(1, completions);
		Scene.Run(2f);
		Assert.Equal(1, completions);
	}

	[Fact]
	public void CrossfadesBlendInAndOnlyTheLatestPlayCallsBackOnce() {
		Animation animation = Boot();
		Fire("fade/PlayAnimation");
		Engine.Step(0.1f);
		// With a crossfade time of 0.5, the weight after 0.1 seconds is 0.1 / 0.5 = 0.2.
		Assert.Equal(0.2f, animation["wave"].weight, 3);

		// a missing object or animation name plays nothing
		animation.Stop();
		Fire("noSuchItem/PlayAnimation");
		Fire("noAnimation/PlayAnimation");
		Engine.Step(0.1f);
		Assert.False(animation.isPlaying);

		int first = 0, second = 0;
		GameItemFacade items = Facades<GameItemFacade>.Instance;
		items.PlayAnimation("Girl", "wave", () => first++);
		Scene.Run(0.5f);
		// Playing again 0.5 seconds into the first play drops the first callback. The second fires
		// only after its own full second, and just once.
		items.PlayAnimation("Girl", "wave", () => second++);
		Scene.Run(0.9f);
		Assert.Equal(0, second);
		Scene.Run(3f);
		Assert.Equal(0, first);
		Assert.Equal(1, second);
	}
}
