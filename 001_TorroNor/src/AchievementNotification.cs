/*
 * Logs a completed achievement's name, read from the achievementName child of the message it
 * receives.
 */
using UnityEngine;

using TorroNor;

public class AchievementNotification : MonoBehaviour
{
	private void Start ()
	{

	}
	
	public void OnAchievementComplete( TorroNor.Neuron achievementMessage )
	{
		Debug.Log("Achievement " + achievementMessage.getChild("achievementName").Text + " Completed");
	}


}
