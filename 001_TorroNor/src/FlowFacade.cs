/*
 * Tracks navigation between named locations. Each location is a child neuron of the facade, its
 * own children are links, and a link's text names the location it leads to. Moving forward pushes
 * the old location onto a history stack, GoBack pops it, and no forward history is kept. Every
 * move refreshes the cached link list and sends one "onLocationChange" message to each registered
 * target. A debug menu drawn on GUI messages shows the links as buttons.
 */
using System.Collections.Generic;

using TorroNor;
using UnityEngine;


public class FlowFacade : Neuron
{
	public bool ShowFlowDebug = true;
	
	private List<Neuron> _locationChangeTargets;
	private Neuron _currentLocation;
	private List<Neuron> _links;
	private Stack<Neuron> _previousLocations = new Stack<Neuron>();
	private Neuron _locationChangeMessage;
	
	public FlowFacade(Neuron parent, CreationParameters parameters) : base(parent, parameters)
	{
		_locationChangeMessage = Extensions.CreateMessage("onLocationChange", "down");
	}
	
	public void AddLocationChangeTarget(Neuron target)
	{
		if(_locationChangeTargets == null)
		{
			_locationChangeTargets = new List<Neuron>();
		}
		_locationChangeTargets.Add(target);
	}
	
	public void RemoveLocationChangeTarget(Neuron target)
	{
		if(_locationChangeTargets == null)
		{
			return;
		}
		_locationChangeTargets.Remove(target);
	}
	
	/// <summary>
	/// The same message neuron is reused for every notification, and its three values are
	/// overwritten each time.
	/// </summary>
	private void NotifyLocationChangeTargets(string previous, string current, string link)
	{
		if(_locationChangeTargets == null) { return; }
		
		_locationChangeMessage.setValue("previousLocation", previous);
		_locationChangeMessage.setValue("currentLocation", current);
		_locationChangeMessage.setValue("link", link);
		
		foreach(Neuron target in _locationChangeTargets)
		{
			target.message(_locationChangeMessage);
		}
	}
	
	public string CurrentLocation
	{
		get
		{
			return _currentLocation == null ? string.Empty : _currentLocation.getName();
		}
		set
		{
			// Setting the name that is already current does nothing, so no history entry or
			// notification is made.
			if(_currentLocation != null && _currentLocation.getName() == value) { return; }
			
			Neuron location = tryGetChild(value);
			
			if(location == null)
			{
				Debug.Log("Flow: cannot change to unknown location: " + value);
				return;
			}
			
			AddLocation(location, "FlowFacade.CurrentLocation");
		}
	}
	
	public string PreviousLocation
	{
		get
		{
			// Returns null, not empty, when the history is empty; GoBack and the debug back button
			// test for that.
			return _previousLocations.Count == 0 ? null : _previousLocations.Peek().getName();
		}
	}
	
	private void AddLocation(Neuron location, string link)
	{
		if(_currentLocation != null)
		{
			_previousLocations.Push(_currentLocation);
		}
		SetCurrentLocation(location, link);
	}
	
	/// <summary>
	/// The previous location reported here is the top of the history, which AddLocation has just
	/// pushed: moving from A to B reports previous A and current B. A location with a
	/// trackerManager child also logs that child's text as a metric.
	/// </summary>
	private void SetCurrentLocation(Neuron location, string link)
	{
		_currentLocation = location;
		_links = new List<Neuron>();
		_currentLocation.getChildren(_links);
		
		if(location.tryGetChild("trackerManager") != null)
		{
			Facades<TrackingFacade>.Instance.LogMetric(location.getText("trackerManager"));
		}
		NotifyLocationChangeTargets(PreviousLocation, CurrentLocation, link);
	}
	
	/// <summary>
	/// Restores the popped location without pushing the one being left, so repeated calls walk back
	/// toward the first location. Unlike forward moves, no tracker metric is logged.
	/// </summary>
	public void GoBack(string link = "")
	{
		if(PreviousLocation == null) { return; }
		string previousLocation = CurrentLocation;
		_currentLocation = _previousLocations.Pop();
		
		_links = new List<Neuron>();
		_currentLocation.getChildren(_links);
		NotifyLocationChangeTargets(previousLocation, CurrentLocation, link);
	}
	
	public void ClearHistory()
	{
		Debug.Log("Clearing flow history");
		_previousLocations.Clear();
	}
	
	/// <summary>
	/// Needs a current location, since the link is looked up on it. A link named "Options" is never
	/// followed and returns false.
	/// </summary>
	public bool FollowLink(string name)
	{
		Neuron linkNeuron = _currentLocation.tryGetChild(name);
		
		if(name == "Options")
		{
			return false;
		}
		
		if(linkNeuron == null)
		{
			Debug.LogWarning("Cannot follow unknown link: " + name);
			return false;
		}
		
		// The link's text, not its name, picks the target among the facade's own children.
		Neuron location = tryGetChild(linkNeuron.Text);
		
		if(location == null)
		{
			Debug.LogWarning("Unknown location: " + linkNeuron.Text);
			return false;
		}
		
		AddLocation(location, name);
		
		return true;
	}
	
	public override void onMessage (Neuron messageItem, Neuron resultItem)
	{
		base.onMessage (messageItem, resultItem);
		
		string messageName = messageItem.getName();
		switch(messageName)
		{
		case "guiEvent":
			OnGuiEvent();
			break;
		case "guiRepaint":
			OnGuiRepaint();
			break;
		case "followLink":
			OnFollowLink(messageItem);
			break;
        case "back":
            OnGoBack(messageItem);
			break;
        case "clearHistory":
            OnClearHistory(messageItem);
			break;
		}
	}
	
	private void OnFollowLink(Neuron messageItem)
	{
		Debug.Log("FOLLOW LINK " + messageItem.getText("link"));
		FollowLink(messageItem.getText("link"));
	}
	
	private void OnGoBack(Neuron messageItem)
	{
        string link = string.Empty;
        Neuron linkNeuron = messageItem.tryGetChild("link");
        if(linkNeuron != null)
        {
            link = linkNeuron.Text;
        }
        GoBack(link);
	}

    private void OnClearHistory(Neuron messageItem)
    {
        ClearHistory();
    }
	
	public override bool onChange(string changePath)
	{
		_currentLocation.getChildren(_links);
		
		return true;
	}
	
	private void OnGuiEvent()
	{
		if(!ShowFlowDebug)
		{
			return;
		}
		
		GUILayout.BeginVertical();
		
		GUILayout.Label("Current Location: " + CurrentLocation);
		
		// The back button is greyed out when there is no history. GUI.enabled is then restored so
		// the link buttons stay usable.
		GUI.enabled = PreviousLocation != null;
		
		if (GUILayout.Button("../"))
		{
			GoBack();
		}
		GUI.enabled = true;
		
		if(_links != null && _links.Count > 0)
		{
			foreach(Neuron link in _links)
			{
				if(GUILayout.Button(link.getName()))
				{
					FollowLink(link.getName());
				}
			}
		}
		
		GUILayout.EndVertical();
	}
	
	private void OnGuiRepaint()
	{
		OnGuiEvent();
	}
}
