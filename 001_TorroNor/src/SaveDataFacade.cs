/*
 * Holds the whole save tree as a neuron, mirrored to one PlayerPrefs string key, and registers
 * itself as the SaveDataFacade instance when created. Each saved node lives as a child named like
 * the node; Load refreshes from storage and then merges that child into the node, while Save
 * merges the node into the child before writing the whole tree back. A node with no matching child
 * is neither loaded nor saved.
 */
using UnityEngine;

using TorroNor;

public class SaveDataFacade : Neuron
{
	private const string LOCAL_SAVE_KEY = "ninjago2012Save";

	public SaveDataFacade(Neuron parent, CreationParameters parameters) : base(parent, parameters)
	{
		Debug.Log ("Save Data Facade Initialised");
		Facades<SaveDataFacade>.Register(this);
		LoadFromStorage();
	}
	
	public override void onMessage (Neuron messageItem, Neuron resultItem)
	{
		base.onMessage(messageItem, resultItem);
		switch (messageItem.getName())
		{
		case "load":
			Load(messageItem.getNeuronRef("node"));
			break;
		case "save":
			Save(messageItem.getNeuronRef("node"));
			break;
		}
	}
	
	public bool Load(TorroNor.Neuron node)
	{
		// Stored data is merged into the tree again before the node's child is read.
		LoadFromStorage();

		Neuron saveData;
		if (GetSaveNode(node, out saveData))
		{
			node.merge(saveData);
			return true;
		}
		return false;
	}
	
	public bool Save(TorroNor.Neuron node)
	{
		Neuron saveData;

		if (GetSaveNode(node, out saveData))
		{
			saveData.merge(node);
			// The whole tree is written, not just this node's child.
			SaveToStorage();
			return true;
		}
		return false;
	}
	
	public bool GetSaveNode(TorroNor.Neuron node, out TorroNor.Neuron saveDataForNode)
	{
		saveDataForNode = tryGetChild(node.getName());
		
		if( saveDataForNode == null ) {
			Debug.LogWarning("Save data does not contain " + node.getName() + ": " + this.serialize());
			return false;
		}
		
		return true;
	}

	public void LoadFromStorage()
	{
		if (PlayerPrefs.HasKey(LOCAL_SAVE_KEY))
		{
			string saveData = GetLocalSaveData();
			merge(saveData);
		}
	}
	
	public void SaveToStorage()
	{
		string saveData = this.serialize(Neuron.SerializationFormatting.Compact);

		PlayerPrefs.SetString(LOCAL_SAVE_KEY, saveData);
	}
	
	public static string GetLocalSaveData()
	{
		return PlayerPrefs.GetString(LOCAL_SAVE_KEY);
	}

	public static void ClearLocalSaveData()
	{
		PlayerPrefs.DeleteKey(LOCAL_SAVE_KEY);
	}
	
}
