/*
 * Checks that game metrics reach the Playtomic log, which records each call as text. Boot
 * initialises the tracker from the root's config and sends its opening calls. Metric data set
 * beforehand goes out just ahead of the next metric, and a path value is replaced by that node's
 * text. Without the playtomic config node nothing is recorded at all.
 */
using TorroNor;
using UnityEngine;
using Xunit;

// Issue 5, job 6: the flow's location metrics and the game's custom metrics reach Playtomic through the
// PlaytomicTracker under the TrackingFacade, configured from config/playtomic (the location metrics are
// FlowNavigationTests').
public class TrackingTests {
	[Fact]
	public void CustomMetricsReachPlaytomicConfiguredFromTheRoot() {
		PlayerScene.Boot();
		Assert.Equal(new[] { "Initialise(1,placeholder-guid,placeholder-key,)", "View()", "Play()", "ForceSend()" }, Playtomic.Log.Calls);
		// Clearing drops the boot calls so only the calls below are compared.
		Playtomic.Log.Calls.Clear();

		new GameObject("SignIn").AddComponent<SignInScreen>().SendMessage("Login");
		// feeding a pet chosen in the shop
		GameDataFacade data = Facades<GameDataFacade>.Instance;
		data.isFreestyle = true;
		data.freestylePet = Pet.EPet.Cat;
		// With a freestyle cat, a liked bone logs the food with its "food" key, then FeedCat, then
		// one ForceSend.
		data.LikesFood(GameDataFacade.Food.Bone);
		Assert.Equal(new[] { "CustomMetric(Login,)", "ForceSend()", "CustomMetric(Bone,food)", "CustomMetric(FeedCat,)", "ForceSend()" }, Playtomic.Log.Calls);
	}

	[Fact]
	public void MetricDataGoesWithOneMetricAndResolvesPathsAndNothingIsSentWithoutConfig() {
		PlayerScene.Boot();
		TrackingFacade tracking = Facades<TrackingFacade>.Instance;
		Playtomic.Log.Calls.Clear();
		tracking.setMetricData("language", "/config/webLanguage");
		tracking.setMetricData("accessory", "Bow");
		// A second value for the same key replaces the first, so only Hat is sent.
		tracking.setMetricData("accessory", "Hat");
		tracking.LogCustomMetric("PurchaseAccessory");
		// Login carries no data, so the data went only with PurchaseAccessory.
		tracking.LogCustomMetric("Login");
		Assert.Equal(new[] { "CustomMetric(EN_UK,language)", "CustomMetric(Hat,accessory)", "CustomMetric(PurchaseAccessory,)", "ForceSend()",
			"CustomMetric(Login,)", "ForceSend()" }, Playtomic.Log.Calls);

		// Renaming the config node leaves the tracker unconfigured, so neither the location metric
		// nor the custom metric is recorded.
		PlayerScene.Boot(PlayerScene.ResourcesWithRoot("name=\"playtomic\"", "name=\"noPlaytomic\""));
		Facades<FlowFacade>.Instance.FollowLink("Main Menu");
		Facades<TrackingFacade>.Instance.LogCustomMetric("Login");
		Assert.Empty(Playtomic.Log.Calls);
	}
}
