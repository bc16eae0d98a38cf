/*
 * Forwards the camera's post-render callback to the TorroNor root node once the behaviour and its
 * root both exist.
 */
using UnityEngine;
public sealed class TorroNorCameraPostRender : MonoBehaviour
{

    TorroNorBehaviour torroNor;

    void Start()
    {
        torroNor = (TorroNorBehaviour)GameObject.FindObjectOfType(typeof(TorroNorBehaviour));
    }

    void OnPostRender()
    {
        // The root is null if the root XML failed to generate, and torroNor is null if none was
        // found at Start.
        if (torroNor != null && torroNor.RootNeuron != null)
        {
            torroNor.RootNeuron.PostRender();
        }
    }
}
