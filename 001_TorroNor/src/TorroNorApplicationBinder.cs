using TorroNor;
using UnityEngine;

public class TorroNorApplicationBinder : MonoBehaviour
{
	public FontPack[] fonts;
	
    /// <summary>
    /// Reached through SendMessage in TorroNorBehaviour.Awake before the root XML is parsed, so
    /// every node type used in the XML must be registered here.
    /// </summary>
    protected virtual void BindApplicationNeurons()
    { 
        StaticInitialise(fonts);

        Debug.Log("Base application Neurons added to Neuron Factory");
        
        // SnS-CLO and game specific Neurons
        Debug.Log("SnS Neurons added to Neuron Factory");
        NeuronFactoryStore.add<AudioFacade>("AudioFacade");
    }
	
	/// <summary>
	/// Maps XML tag names to node types; node and Neuron both create NeuronEx.
	/// </summary>
	public static void StaticInitialise(FontPack[] fonts_)
	{
        // base DT Neurons
		NeuronFactoryStore.add<NeuronEx>("node");
        NeuronFactoryStore.add<NeuronEx>("Neuron");
        NeuronFactoryStore.add<EncryptedNeuron>("EncryptedNeuron");
        NeuronFactoryStore.add<TimelineNeuron>("Timeline");
        NeuronFactoryStore.add<Synapse>("synapse");
        NeuronFactoryStore.add<Sequence>("sequence");
        NeuronFactoryStore.add<Relay>("relay");
        NeuronFactoryStore.add<TorroNorRoot>("root");    
        NeuronFactoryStore.add<XMLLoader>("xml");
        
        // DT Facades
        NeuronFactoryStore.add<DtUplink.UplinkFacade>("UplinkFacade");
        NeuronFactoryStore.add<GUILayoutFacade>("GUILayoutFacade");
        NeuronFactoryStore.add<GUIRenderFacade>("GUIRenderFacade");
        
        // base application Neurons
        NeuronFactoryStore.add<TimelineCarousel>("TimelineCarousel");
        NeuronFactoryStore.add<VectorNeuron>("vector4");
        NeuronFactoryStore.add<TransformNeuron>("transform");
        
		// Same spec Neurons for all apps
		NeuronFactoryStore.add<SignalProcessorNeuron>("proc");
		
        // Initialise DT facades and Neurons
        BuildNumberWeb.StaticInitialise();
        // The facades are initialised after their types are registered, in this order.
        LocalisationFacade.StaticInitialise(null);
        GUILayoutFacade.StaticInitialise(-1, fonts_);
        GUIRenderFacade.StaticInitialise();
        TrackingFacade.StaticInitialise();
	}
}
