/*
 * When signalled, loads the scene named levelName additively and asynchronously, then fires
 * onLoadComplete with this loader.
 */
using System.Collections;
using UnityEngine;

public class AdditiveSceneLoader : MonoBehaviour
{
	public string levelName;
	public SignalSender onLoadComplete;
	
	void OnSignal()
	{
		Debug.Log("Adding scene: " + levelName);
		StartCoroutine(LoadLevel());
	}

	IEnumerator LoadLevel()
	{
		AsyncOperation levelLoader = Application.LoadLevelAdditiveAsync(levelName);
		
		yield return levelLoader;
		
		onLoadComplete.SendSignals(this);
	}
}
