/*
 * Extends the base binder's neuron registration by adding this application's facades and item
 * types to NeuronFactoryStore, each under a string key equal to its type name.
 */
using UnityEngine;

using TorroNor;

public class FriendsApplicationBinder : TorroNorApplicationBinder
{
	protected override void BindApplicationNeurons()
	{
		// Base registrations run first, so these additions follow them.
		base.BindApplicationNeurons();
		TorroNor.NeuronFactoryStore.add<GameItemFacade>("GameItemFacade");
		TorroNor.NeuronFactoryStore.add<GameDataFacade>("GameDataFacade");
		TorroNor.NeuronFactoryStore.add<PlayerDataFacade>("PlayerDataFacade");
		TorroNor.NeuronFactoryStore.add<SaveDataFacade>("SaveDataFacade");
		TorroNor.NeuronFactoryStore.add<AvatarFacade>("AvatarFacade");
		TorroNor.NeuronFactoryStore.add<ApparelItem>("ApparelItem");
		TorroNor.NeuronFactoryStore.add<AvatarItem>("AvatarItem");
		TorroNor.NeuronFactoryStore.add<UserAccountFacade>("UserAccountFacade");

		Debug.Log("Friends application Neurons added to Neuron Factory");
	}
}
