/*
 * Keeps one instance alive across scenes that forwards Unity log messages to the hosting page
 * through Application.ExternalCall, split into log, error and warning calls, and exposes methods
 * the page can call back. Later copies disable and destroy themselves in Awake. Restart and quit
 * both follow the Results link only when the flow is at the Game Screen location.
 */
using UnityEngine;

public class ExternalMessageHandler : MonoBehaviour
{
	
	void Awake()
	{//auto destory any copies of this object that get loaded after the first one
		if (FindSceneObjectsOfType(typeof(ExternalMessageHandler)).Length > 1)
		{
			enabled = false; // never enabled, so its OnDisable can't clear the first one's log callback
			Destroy(this.gameObject);
			return;
		}
		
		// Unity applies this to the component's whole GameObject, so the single instance survives
		// scene loads.
		DontDestroyOnLoad(this);
	}
	
	void OnEnable()
	{
		Application.RegisterLogCallback(OnLog);
	}
	
	void OnDisable()
	{
		Application.RegisterLogCallback(null);
	}
	
	void OnLog(string message, string stacktrace, LogType type)
	{
		switch (type)
		{
		case LogType.Log:
			// Assert and Exception are reported the same way as Error below.
			Application.ExternalCall("DebugLog", message);
			break;
		case LogType.Assert:
		case LogType.Error:
		case LogType.Exception:
			Application.ExternalCall("DebugError", message);
			break;
		case LogType.Warning:
			Application.ExternalCall("DebugWarning", message);
			break;
		}		
	}
	
	public void RestartGame(int arg)
	{
		Debug.Log("RestartGame " + arg);

		if (Facades<FlowFacade>.Instance.CurrentLocation == "Game Screen") {
				Facades<FlowFacade>.Instance.FollowLink("Results");
		}
	}
	
	public void QuitGame( int arg )
	{
		Debug.Log("QuitGame " + arg);
		
		if (Facades<FlowFacade>.Instance.CurrentLocation == "Game Screen") {
			Facades<FlowFacade>.Instance.FollowLink("Results");
		}
	}

	public void ClearLocalSave( int arg )
	{
		Debug.Log("ClearLocalSave" + arg);
		SaveDataFacade.ClearLocalSaveData();
	}

	public void OnLEGOSignInComplete( int success )
	{
		// Only a value of 1 counts as success; any other value just logs the failure.
		if (success == 1)
		{
			LegoAPI.Instance.DoLoginStuff(null);
		}
		else
		{
			Debug.Log("---------------failed to log in");
		}
	}
}
