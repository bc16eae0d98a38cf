using UnityEngine;
using TorroNor;
using System.Xml;

/// <summary>
/// Supporting class for cloud savegame status.
/// Works out if we have logged in to cloud savegame successfully or not.  
/// </summary>
public class UserAccountFacade : Neuron 
{
	public const string PLAYER_PREFAB_NAME = "PCWorker";
	//init is we have loaded the game or loaded the fact there is no data, do we have anything in the savegame XML.
	public bool hasCompleted = false;

	public UserAccountFacade(Neuron parent, CreationParameters parameters) : base(parent, parameters)
	{
		Facades<UserAccountFacade>.Register(this);
	}

	public void CheckLogIn(LegoAPI.ReturnFunction onNotLoggedIn = null)
	{
		LegoAPI.Instance.DoLoginStuff(onNotLoggedIn);
	}
	
	/// <summary>
	/// Load the game's data from the cloud, even if it is the first time they have loaded/you have implemented LoadGame.
	/// </summary>
	public void LoadGame()
	{
		// Nothing is requested when not signed in, so hasCompleted keeps its current value.
		if (!LegoAPI.Instance.IsSignedIn)
			return;

		Debug.Log("Loading Game ...");
		// call the API function, supply it the functions to the events it should call back to.
		LegoAPI.Instance.LoadCommonGame(onLoadCommonSuccess, onLoadCommonFail);
		
	}
	
	/// <summary>
	/// Is the cloud savegame load common data complete success.
	/// If you got here the load of common data game was a success.
	/// </summary>
	private void onLoadCommonSuccess()
	{	
		Debug.Log("-------------LoadCommon success");
		//we always overwrite the avatar every load whether we currently have one or not.
		if(LegoAPI.Instance.xmlStringLoaded != null && LegoAPI.Instance.xmlStringLoaded != string.Empty)
		{
			Debug.Log ("common save data: " + LegoAPI.Instance.xmlStringLoaded);
			//We need to set the flag to go to the custom until we determine otherwise
			Facades<AvatarFacade>.Instance.LoadAvatar(LegoAPI.Instance.xmlStringLoaded, new SetAvatarOnGirl("Custom", PLAYER_PREFAB_NAME));

		}
		// call the API function, supply it the functions to the events it should call back to.
		LegoAPI.Instance.LoadParlourGame(onLoadParlourSuccess, onLoadParlourFail);
	}
	/// <summary>
	/// Is the cloud savegame load common data complete fail.
	/// If you got here the load common data game was not a success.
	/// </summary>
	private void onLoadCommonFail()
	{
		Debug.LogError ("-------------LoadCommon fialed");
	}
	/// <summary>
	/// Is the cloud savegame load parlour data complete success.
	/// If you got here the load of parlour data game was a success.
	/// </summary>
	private void onLoadParlourSuccess()
	{	
		Debug.Log ("-------------LoadParlour success");
		if(LegoAPI.Instance.xmlStringGameLoaded != null && LegoAPI.Instance.xmlStringGameLoaded != string.Empty)
		{
			Debug.Log ("parlour save data: " + LegoAPI.Instance.xmlStringGameLoaded);
			Facades<GameDataFacade>.Instance.LoadFreestylePets();
			Facades<GameDataFacade>.Instance.LoadFreestyleAccessories();
			// The flag is set from whether any Completed element exists at all, whatever its text.
			hasCompleted = LegoAPI.Instance.loadedGameXml.GetElementsByTagName("Completed").Count > 0;
			Debug.Log("hasCompleted: " + hasCompleted);
		}
	}
	/// <summary>
	/// Is the cloud savegame load Parlour data complete fail.
	/// If you got here the load parlour data game was not a success.
	/// </summary>
	private void onLoadParlourFail()
	{
		Debug.LogError ("-------------LoadCommon fialed");
    }
	
	/// <summary>
	/// set the current savedta 'hasCompleted' node to true, saves to cloud.
	/// </summary>
	public void LogCompleted()
	{
		// The local flag is set even when offline, but the cloud copy is only written while signed
		// in.
		hasCompleted = true;
		
		if (!LegoAPI.Instance.IsSignedIn) 
			return;
		
		XmlElement friendsElement;
		// Assumes the game XML was already loaded and has a document element; a Completed element
		// is created once and reused after that.
		XmlNodeList CompletedNodes = LegoAPI.Instance.loadedGameXml.GetElementsByTagName("Completed"); 
		if (CompletedNodes.Count == 0) 
		{ 
			Debug.Log ("---------------------------Completed element does not exist, creating");
			friendsElement = LegoAPI.Instance.loadedGameXml.CreateElement("Completed"); 
			LegoAPI.Instance.loadedGameXml.DocumentElement.AppendChild(friendsElement); 
		}
		else
		{
			friendsElement = (XmlElement)CompletedNodes[0]; 
		}
		
		friendsElement.InnerText = "true"; 
		
		LegoAPI.Instance.SaveParlourGame(LegoAPI.Instance.loadedGameXml, () => {Debug.Log ("-------------'Completed' set to true"); return;}, () => {Debug.Log ("-------------'Completed' set failed"); return;});
	}
}
