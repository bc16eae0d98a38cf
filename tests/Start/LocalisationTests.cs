using System.IO;
using UnityEngine;
using Xunit;

// Issue 5, job 3: the language comes from config/webLanguage and picks the font set; text is looked up
// as <root>/<textid>/<language> and reads unescaped; the languages list is metadata.
public class LocalisationTests {
	[Fact]
	public void TheConfiguredLanguagePicksFontSetStringsAndListsTheLanguages() {
		string resources = PlayerScene.ResourcesWithRoot("name=\"webLanguage\" value=\"EN_UK\"", "name=\"webLanguage\" value=\"DE\"");
		string file = Path.Combine(resources, "Localisation.xml");
		File.WriteAllText(file, File.ReadAllText(file).Replace("Tierladen", "Tier &amp; &lt;Laden&gt; &quot;Spa&quot;"));
		PlayerScene.Boot(resources);
		LocalisationFacade localisation = Facades<LocalisationFacade>.Instance;
		Assert.Equal("DE", localisation.Language);
		Assert.Equal("Tier & <Laden> \"Spa\"", localisation.GetString("MainMenu/Shop")); // escaped in the file
		Assert.Equal("default", localisation.CurrentFontSet);
		Assert.Contains("DebugLog(Using Font Set default)", Application.ExternalCalls);
		Assert.Equal("Spielen", localisation.GetNode("MainMenu").GetString("Play"));
		Assert.Equal("Apfel", localisation.GetString("Book/Apple"));
		Assert.Equal(new[] { "EN_UK", "DE" }, new GameObject("Layout").AddComponent<GUIEd_Layout>().GetLanguages());
	}

	[Fact]
	public void AsianLanguagesUseTheCJKFontsAndMissesGiveNullOrTheBracketedPath() {
		PlayerScene.Boot(PlayerScene.ResourcesWithRoot("name=\"webLanguage\" value=\"EN_UK\"", "name=\"webLanguage\" value=\"JP\""));
		LocalisationFacade localisation = Facades<LocalisationFacade>.Instance;
		Assert.Equal("CJK", localisation.CurrentFontSet);
		Assert.Contains("DebugLog(Using Font Set CJK)", Application.ExternalCalls);

		// no JP text: null, or the path under the node in brackets with warnings on; the description is read in any language
		LocalisationNode menu = localisation.GetNode("MainMenu");
		Assert.Null(menu.GetString("Play"));
		localisation.UseWarnings = true;
		Assert.Equal("[Play/JP]", menu.GetString("Play"));
		Assert.Null(menu.GetStringOrEmpty("Play"));
		Assert.Equal("main menu play button", menu.GetStringDescription("Play"));
		Assert.Null(localisation.GetNode("Nowhere"));
		Assert.Null(localisation.GetMetadata("Languages", "count"));

		// a node shares the facade's language; setting a language resets the font set
		localisation.CurrentFontSet = "custom";
		localisation.Language = "EN_UK";
		Assert.Equal("default", localisation.CurrentFontSet);
		Assert.Equal("Play", menu.GetString("Play"));
	}
}
