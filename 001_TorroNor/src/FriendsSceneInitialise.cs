/*
 * Starts a scene: initialises the FlowLoader on this object, hooks the GUI layout facade to flow
 * location changes, sets the start location, then signals the ParlourLoader object to load the
 * parlour.
 */
using UnityEngine;

public class FriendsSceneInitialise : MonoBehaviour
{
	
	public void Initialise()
	{
		FlowLoader flowLoader = GetComponent<FlowLoader>();
		flowLoader.Initialise();
		
		Facades<FlowFacade>.Instance.AddLocationChangeTarget(Facades<GUILayoutFacade>.Instance);
		
		Debug.Log("Starting Flow");
		
		if (flowLoader != null)
		{
			flowLoader.SetStartLocation();
		}
		
		GameObject parlourLoader = GameObject.Find("ParlourLoader");
		if (parlourLoader == null)
		{
			Debug.LogError("No Parlour Loader, Cannot Load Parlour.");
			return;
		}
		
		Debug.Log("Loading Parlour");
		
		parlourLoader.GetComponent<SendSignalsByCode>().Send();

	}
	
}
