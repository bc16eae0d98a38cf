/*
 * Moves the sign-in popup and CallToAction through the flow facade and the layout facade's screen
 * messages. Each slide is checked at its offset from a rest position captured beforehand, then
 * again once the slide's time has passed.
 */
using UnityEngine;
using Xunit;

// Issue 7, job 3: the sign-in popup slides in on arrival and out on SlideOut, logging Login and
// ExitLogin; CallToAction shows the cash and slides its play button in.
public class SignInAndCallToActionTests {
	[Fact]
	public void ThePopupSlidesInAndOutAndLogsAndCallToActionShowsTheCashAndItsPlayButton() {
		StoryScene.Arrive();
		StoryScene.Flow.FollowLink("Main Menu");
		GameObject screen = GameObject.Find("Sign In");
		SignInScreen sign = screen.GetComponent<SignInScreen>();
		// Captured on the menu, before the Sign In link moves the popup.
		Vector3 rest = StoryScene.Pos(sign.popup);

		StoryScene.Flow.FollowLink("Sign In");
		Assert.Equal(rest + new Vector3(-1, 500, 0), StoryScene.Pos(sign.popup));
		Scene.Run(0.2f, Player.FRAME);
		Assert.Equal(rest, StoryScene.Pos(sign.popup));
		Playtomic.Log.Calls.Clear();
		StoryScene.ToScreen("Sign In", "Login");
		StoryScene.ToScreen("Sign In", "SlideOut");
		StoryScene.ToScreen("Sign In", "ExitLogin");
		// Each metric is followed by its own forced send, and SlideOut adds no call.
		Assert.Equal(new[] { "CustomMetric(Login,)", "ForceSend()", "CustomMetric(ExitLogin,)", "ForceSend()" }, Playtomic.Log.Calls);
		Assert.False(sign.bg._object.visible);
		Scene.Run(0.2f, Player.FRAME);
		Assert.Equal(rest + new Vector3(-1, -500, 0), StoryScene.Pos(sign.popup));

		StoryScene.Flow.FollowLink("Main Menu");
		CallToAction call = GameObject.Find("CallToAction").GetComponent<CallToAction>();
		Vector3 play = StoryScene.Pos(call.playButton);
		// The cash is set before the Play link, so the screen reads it on arrival.
		StoryScene.Data.cash = 7;
		StoryScene.Flow.FollowLink("Play");
		Assert.Equal("7", call.cashTotal._object.guiText);
		Assert.Equal(play + new Vector3(-1, -150, 0), StoryScene.Pos(call.playButton));
		Scene.Run(0.4f, Player.FRAME);
		Assert.Equal(play, StoryScene.Pos(call.playButton));
	}
}
