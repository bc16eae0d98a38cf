/*
 * Boots the GUI scene with a Menu screen, then drives objects through slides, clips and
 * GUIAnimation nodes. Frames are stepped with Engine.Step and Scene.Run to check when values pass
 * between the GUIEd_Object or GUIAnimationComponent fields and the GUI nodes. Positions and times
 * are chosen so each step's result can be worked out by hand.
 */
using TorroNor;
using UnityEngine;
using Xunit;

// Issue 4, job 6: slides move an object's GameObject over time; clips push the GUIEd_Object's fields
// into its nodes while they play; GUIAnimation keeps its component's fields and the nodes in step.
public class SlideAnimationTests {
	[Fact]
	public void SlidesMoveTheObjectFromOrToAnOffsetOverTime() {
		GuiScene.Boot();
		GUIEd_Screen menu = GuiScene.Screen("Menu");
		GUIEd_Object header = GuiInput.Obj(menu, "Header", 0, 0, 100, 50);
		GuiScene.Start(menu);
		Transform t = header._object.gameObject.transform;
		// This is set after Start, so this position, not the laid-out one, is what the slides and
		// ResetPos work from.
		t.localPosition = new Vector3(10, 20, 0);

		header.ResetPos();
		// From starts at the offset and moves back: 20+150 = 170 at once, 20+75 = 95 halfway
		// through the second, and 20 once the time has passed.
		header.Slide(Slider.SlideMode.From, 0, 150, 1f);
		Assert.Equal(new Vector3(10, 170, 0), t.localPosition);
		Scene.Run(0.5f);
		Assert.Equal(new Vector3(10, 95, 0), t.localPosition);
		Scene.Run(0.6f);
		Assert.Equal(new Vector3(10, 20, 0), t.localPosition);

		// To ends at the offset: 10-500 = -490, which is reached within the one-second run since
		// the slide lasts 0.5 seconds.
		header.Slide(Slider.SlideMode.To, -500, 0, 0.5f);
		Scene.Run(1f);
		Assert.Equal(new Vector3(-490, 20, 0), t.localPosition);
		// back to where it first stood
		header.ResetPos();
		Assert.Equal(new Vector3(10, 20, 0), t.localPosition);
	}

	[Fact]
	public void AClipOnAnObjectPushesItsFieldsIntoTheNodesWhileItPlays() {
		GuiScene.Boot();
		GUIEd_Screen menu = GuiScene.Screen("Menu");
		AnimationClip pop = new AnimationClip { name = "pop", length = 0.5f };
		// The rect reads as 100,100,200,50, so a press at (150,120) falls inside it and plays the
		// press clip.
		GUIEd_Object play = GuiInput.Obj(menu, "Play", 100, 100, 200, 50, o => { o.onPressAnimation = pop; o.dragOnHeld = false; });
		GuiScene.Start(menu);
		GUIObject obj = play._object;

		// not playing: field edits stay in the inspector
		play.xoffset = 40;
		Engine.Step(0.1f);
		// This is still the value given at creation, because no clip is playing.
		Assert.Equal(100f, obj.bounds.xoffset);

		GuiInput.Mouse(150, 120, true);
		// The clip plays under the clip name joined to the object name.
		Assert.True(play.animation.IsPlaying("pop_Play"));
		Assert.Equal(new Rect(40, 100, 200, 50), obj.screenBounds);
		// what the clip drives reaches the nodes each frame
		play.topLeft = new Color(1, 1, 1, 0.5f);
		GuiInput.Mouse(150, 120, true);
		Assert.Equal(0.5, obj.vertexColours.topLeft.color.a, 2);

		Scene.Run(0.6f);
		// The 0.6 seconds pass the clip's 0.5 length, so it has stopped and the width edit below
		// must not reach the nodes.
		Assert.False(play.animating);
		play.width = 10;
		Engine.Step(0.1f);
		Assert.Equal(200f, obj.bounds.width);
	}

	[Fact]
	public void GUIAnimationKeepsItsComponentAndTheNodesInStep() {
		GuiScene.Boot();
		// The clip loops, so it is still playing across the frame steps below.
		Resources.Add("pulse", new AnimationClip { name = "pulse", length = 1f, wrapMode = WrapMode.Loop });
		GUIEd_Screen menu = GuiScene.Screen("Menu");
		GUIEd_Object panel = GuiInput.Obj(menu, "Panel", 0, 0, 400, 400);
		GuiScene.Start(menu);
		Neuron star = panel._object.add("<uiobj name=\"Star\"><rect name=\"bounds\" xoffset=\"10\" yoffset=\"20\" width=\"30\" height=\"40\"/>" +
			"<animation name=\"pulse\" playonawake=\"true\"/></uiobj>");
		// Star is added after Start, so it is initialised before GameObject.Find looks it up by
		// name.
		star.message(Extensions.CreateMessage("initialise", "down"));
		GameObject inspector = GameObject.Find("Star");
		GUIAnimationComponent comp = inspector.GetComponent<GUIAnimationComponent>();
		Neuron pulse = star.getChild("pulse");

		Assert.Equal(30f, comp.boundsWidth);
		Assert.True(inspector.animation.IsPlaying("pulse"));
		pulse.message(Extensions.CreateMessage("stop"));
		Assert.False(inspector.animation.isPlaying);
		pulse.message(Extensions.CreateMessage("play"));
		Assert.True(inspector.animation.IsPlaying("pulse"));

		// the clip drives the component's fields into the nodes, and node changes come back
		comp.boundsXOffset = 60;
		Engine.Step(0.1f);
		Assert.Equal(new Rect(60, 20, 30, 40), ((GUIObject)star).screenBounds);
		((GUIObject)star).bounds.height = 90;
		Engine.Step(0.1f);
		Assert.Equal(90f, comp.boundsHeight);
		// The xoffset stays 60: pulling node changes back into the component does not undo the
		// value pushed a frame earlier.
		Assert.Equal(60f, comp.boundsXOffset);

		((GUIObject)star).active = false;
		Assert.False(inspector.active);
	}

	[Fact]
	public void GUIAnimationOnAnObjectWithoutBoundsStillTakesNodeChanges() {
		GuiScene.Boot();
		GUIEd_Screen menu = GuiScene.Screen("Menu");
		GUIEd_Object panel = GuiInput.Obj(menu, "Panel", 0, 0, 400, 400);
		GuiScene.Start(menu);
		Neuron dot = panel._object.add("<uiobj name=\"Dot\" zdepth=\"3\"><animation name=\"pulse\"/></uiobj>");
		dot.message(Extensions.CreateMessage("initialise", "down"));

		// zdepth is set on the node as a double, yet it is read back as the component's float 7.
		dot.setValue("zdepth", 7.0);
		Engine.Step(0.1f);
		Assert.Equal(7f, GameObject.Find("Dot").GetComponent<GUIAnimationComponent>().zDepth);
	}
}
