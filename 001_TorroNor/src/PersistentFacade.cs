/*
 * Base for neurons that load and save themselves through the registered SaveDataFacade, logging
 * each call with the neuron's name.
 */
using TorroNor;

public abstract class PersistentFacade: Neuron
{
	public PersistentFacade(Neuron parent, CreationParameters parameters) : base(parent, parameters)
	{
		
	}
	
	public void Load()
	{
		UnityEngine.Debug.Log(getName() + " Load");
		Facades<SaveDataFacade>.Instance.Load(this);
	}
	
	public void Save()
	{
		UnityEngine.Debug.Log(getName() + " Save");
		Facades<SaveDataFacade>.Instance.Save(this);
	}
}
