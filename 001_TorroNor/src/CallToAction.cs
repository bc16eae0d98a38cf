/*
 * When its location becomes current, shows the player's cash and slides the play button in.
 */
using UnityEngine;

public class CallToAction : MonoBehaviour
{
	public GUIEd_Object cashTotal;
	public GUIEd_Object playButton;
	
	void OnLocationChange()
	{
		cashTotal._object.guiText = Facades<GameDataFacade>.Instance.cash.ToString();
		
		playButton.ResetPos();
		playButton.Slide(Slider.SlideMode.From, -1, -150, 0.3f);
		
	}
}
