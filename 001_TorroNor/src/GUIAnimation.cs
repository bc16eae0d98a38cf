/*
 * Binds a Neuron to a GUIObject and mirrors it with a Unity GameObject that carries a
 * GUIAnimationComponent and, after initialising, an AnimationClip loaded from Resources under this
 * Neuron's name. The constructor finds the GUIObject and creates the GameObject. onMessage then
 * routes named messages to it: "initialise" links the component and adds the clip, while "play",
 * "stop", "valueChanged", "activate" and "deactivate" act on the GameObject. Play and stop do
 * nothing until an initialise has loaded a clip, because the Animation component is only added
 * then.
 */
using UnityEngine;
using TorroNor;

public class GUIAnimation : Neuron
{
    private GUIObject _guiObject;
    private GameObject _inspectorObject;

    public GUIAnimation(Neuron parent, CreationParameters parameters)
        : base(parent, parameters)
    {
        // A "container" child points to the GUIObject through NeuronRef; without one, the parent
        // Neuron is used.
        Neuron container = tryGetChild("container");
        if (container == null)
        {
            _guiObject = getParent() as GUIObject;
        }
        else
        {
            _guiObject = container.NeuronRef as GUIObject;
        }

        if (_guiObject == null)
        {
            Debug.LogError("An Animation Element must be a child of a GUIObject");
        }
        else
        {
            // The GameObject takes the GUIObject's name and is kept across scene loads.
            _inspectorObject = new GameObject(_guiObject.getName(), new System.Type[] { typeof(GUIAnimationComponent) });
            Object.DontDestroyOnLoad(_inspectorObject);
        }

        VerifyProperty("enabled", true);
    }

    public override void onMessage(Neuron messageItem, Neuron resultItem)
    {
        base.onMessage(messageItem, resultItem);

        // Every handler uses _inspectorObject, which stays null when no GUIObject was found.
        if (_inspectorObject == null)
        {
            return;
        }
        string message = messageItem.getName();
        switch (message)
        {
            case "initialise":
                {
                    Initialise();
                }
                break;

            case "play":
                {
                    if (_inspectorObject.animation != null)
                    {
                        _inspectorObject.animation.Play();
                    }
                }
                break;

            case "stop":
                {
                    if (_inspectorObject.animation != null)
                    {
                        _inspectorObject.animation.Stop();
                    }
                }
                break;

            case "valueChanged":
                {
                    _inspectorObject.GetComponent<GUIAnimationComponent>().RefreshFromNeurons();
                }
                break;

            case "deactivate":
                {
                    _inspectorObject.active = false;
                }
                break;

            case "activate":
                {
                    _inspectorObject.active = true;
                }
                break;
        }
    }

    /// <summary>
    /// Like the "stop" message, this does nothing when no Animation was added.
    /// </summary>
    public void StopImmediately()
    {
        if (_inspectorObject != null && _inspectorObject.animation != null)
        {
            _inspectorObject.animation.Stop();
        }
    }

    private void Initialise()
    {
        GUIAnimationComponent animComp = _inspectorObject.GetComponent<GUIAnimationComponent>();
        animComp.AssignNeuron(_guiObject, this);

        // The clip is looked up by this Neuron's name; if none loads, no Animation is added and
        // play and stop do nothing.
        AnimationClip clip = Resources.Load(getName()) as AnimationClip;
        if (clip != null)
        {
            _inspectorObject.AddComponent<Animation>();
            _inspectorObject.animation.clip = clip;
            _inspectorObject.animation.AddClip(clip, clip.name);

            bool visible = false;
            // The GameObject is hidden from the hierarchy unless an "edit" child is true, and a
            // missing child counts as false.
            Neuron editableNeuron = tryGetChild("edit");
            if (editableNeuron != null)
            {
                visible = editableNeuron.Boolean;
            }

            if (!visible)
            {
                _inspectorObject.hideFlags = HideFlags.HideInHierarchy;
            }

            // Autoplay is on only when a "playonawake" child exists and is true, and in that case
            // playback also starts at once; in every other case playAutomatically is false.
            Neuron playOnAwake = tryGetChild("playonawake");
            if (playOnAwake != null)
            {
                if (playOnAwake.Boolean)
                {
                    _inspectorObject.animation.playAutomatically = true;
                    _inspectorObject.animation.Play();
                }
                else
                {
                    _inspectorObject.animation.playAutomatically = false;
                }
            }
            else
            {
                _inspectorObject.animation.playAutomatically = false;
            }
        }
    }
}
