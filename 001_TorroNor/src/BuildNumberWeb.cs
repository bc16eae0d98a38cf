/*
 * A neuron built for the "build_number" node that logs its Text and passes it to the host page's
 * SetBuildNumber function when constructed.
 */
using TorroNor;
using UnityEngine;

public class BuildNumberWeb : Neuron
{
    public BuildNumberWeb(Neuron parent, CreationParameters parameters)
        : base(parent, parameters)
    {
        Debug.Log(Text);
        Application.ExternalCall("SetBuildNumber", Text);
    }

    /// <summary>
    /// Called from the application binder's StaticInitialise so the node name is known before the
    /// XML is parsed.
    /// </summary>
    public static void StaticInitialise()
    { 
        NeuronFactoryStore.add<BuildNumberWeb>("build_number");
    }
}
