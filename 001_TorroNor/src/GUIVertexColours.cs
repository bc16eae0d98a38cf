/*
 * Gives a quad four corner colour children, creates any that are missing when the node is
 * constructed, and exposes them as GUIColor.
 */
using UnityEngine;
using TorroNor;

public class GUIVertexColours : Neuron {
    private GUIColor _topLeft;
    private GUIColor _topRight;
    private GUIColor _bottomLeft;
    private GUIColor _bottomRight;


    public GUIVertexColours (Neuron parent, CreationParameters parameters)
    	: base (parent, parameters)
    {
        // The as cast gives null if an existing child with this name is not a GUIColor.
        _topLeft = VerifyColor("topLeft", 0) as GUIColor;
        _topRight = VerifyColor("topRight", 1) as GUIColor;
        _bottomLeft = VerifyColor("bottomLeft", 2) as GUIColor;
        _bottomRight = VerifyColor("bottomRight", 3) as GUIColor;
    }

    public GUIColor topLeft
    {
        get { return _topLeft; }
    }

    public GUIColor topRight
    {
        get { return _topRight; }
    }

    public GUIColor bottomLeft
    {
        get { return _bottomLeft; }
    }

    public GUIColor bottomRight
    {
        get { return _bottomRight; }
    }

    private Neuron VerifyColor(string corner, int index)
    {
        Neuron c = this.tryGetChild (corner);
        if (c == null)
        {
            // A missing corner is created as a color node, passing its corner index 0 to 3 as
            // text.
            c = Extensions.CreateNode(corner, "color", this, index.ToString());
        }
        return c;
    }

}
