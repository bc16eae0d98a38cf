using UnityEngine;
using TorroNor;

/// <summary>
/// Opens the page before the normal button release handling runs.
/// </summary>
public class LinkButton : Button {
	
	/// <summary>
	/// The name of a child under the root's config neuron. That child's text is the address, and it
	/// is read fresh on every release.
	/// </summary>
	public string linkId;
	
	/// <summary>
	/// This code will open up a webpage when this button is pressed using the application.openURL call provided by unity's 
	/// application class. The website address this will open depends on the linkId that this button had been given preceeded
	/// by the HipHopShuffle's config folder address. It is through the config folder in the xml file that we have allocated
	/// the website addresses of all the books with active links.
	/// </summary>
	protected override void OnRelease()
	{
		// Get the child neuron of the torronor neuron.
		Neuron neuron = Facades<TorroNorRoot>.Instance.getChild("config");

		// Get the text of the child neuron, this is the website address to be opened.
		string address = neuron.getChild(linkId).Text;
		
		// Open the website with the unity method
		Application.OpenURL(address);
		
		// Continue with the normal button routine
		base.OnRelease();
	}
}
