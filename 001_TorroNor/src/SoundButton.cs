/*
 * A button that mutes or unmutes all audio and shows a "Cross" child while sound is off. An update
 * can also be requested through doUpdateCross.
 */
using UnityEngine;

public class SoundButton : Button
{
	[HideInInspector]
	public bool doUpdateCross;
	GUIEd_Object cross;
	
	protected override void Init()
	{
		// The Cross child is found and hidden before the base button set-up runs.
		cross = transform.Find("Cross").GetComponent<GUIEd_Object>();
		cross._object.visible = false;
		
		base.Init ();
	}
	
	protected override void OnRelease()
	{
		// Audio is toggled before the cross is updated, so the cross reflects the new state.
		Facades<AudioFacade>.Instance.ToggleAllSound();
		UpdateCross();
		base.OnRelease ();
	}
	
	public void UpdateCross()
	{
		// Returns quietly when the cross hasn't been found, for example before Init.
		if (!cross)
			return;
		
		cross._object.visible = !Facades<AudioFacade>.Instance.areAllSoundsEnabled;
	}
	
	protected override void Update()
	{
		base.Update ();
		
		// A request is served on a frame with a 5% chance, so it is handled after about 20 frames
		// on average.
		if (doUpdateCross && Random.value < 0.05f)
		{
			UpdateCross();
			doUpdateCross = false;
		}
	}
}
