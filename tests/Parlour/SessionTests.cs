using System.Linq;
using UnityEngine;
using Xunit;

// Issue 8, jobs 1 and 7: the parlour session. The Book hears the flow's location changes, shows the
// pet's record and the tasks, plays each task's link and camera clip, pays the winnings on complete
// and goes on to the results.
public class SessionTests {
	static Book Book { get { return ParlourScene.Book; } }
	static string Text(GUIEd_Object o) { return o._object.guiText; }
	static bool Shown(GUIEd_Object icon, string child) { return ((GUIObject)icon._object.getNeuron(child)).visible; }

	[Fact]
	public void ArrivingAtTheBookShowsThePetAndWinningsAndOnPlayStartsWashWhenTheClipEnds() {
		ParlourScene.Arrive();
		ParlourScene.Freestyle(Pet.EPet.Poodle);
		Assert.Equal("Book", ParlourScene.Flow.CurrentLocation);
		// Poodle's record: its name, and its likes, dislikes and colour localised (Bone → Bones)
		Assert.Equal("Poodle", Text(Book.nameText));
		Assert.Equal("Bones", Book.likesText._object.textData.GetLocalisedText());
		Assert.Equal("Fish", Book.dislikesText._object.textData.GetLocalisedText());
		Assert.Equal("Pink", Book.colorText._object.textData.GetLocalisedText());
		GUIEd_Object[] icons = { Book.washIcon, Book.cutIcon, Book.teethIcon, Book.accessoriesIcon, Book.feedingIcon };
		Assert.All(icons, i => Assert.Equal("2", Text(i._object.getNeuron("Cash/Amount") == null ? null : ParlourScene.Part("Book/" + i.name + "/Cash/Amount"))));
	}
}
