/*
 * Caches the x and y child values as a Vector2, which onChange rebuilds. The setters write the
 * children, and SetVectorValue suppresses the rebuild while it writes both, then stores the value
 * directly.
 */
using UnityEngine;
using TorroNor;

public class GUIVector2 : Neuron {
    private Vector2 _vector;
    private bool _refreshEnabled = true;

    public GUIVector2 (Neuron parent, CreationParameters parameters)
    	: base (parent, parameters)
    {
        RefreshVectorValue ();
    }

    public Vector2 vector
    {
        get { return _vector; }
        set { SetVectorValue(value); }
    }

    public float x {
        get { return _vector.x; }
        set { setValue ("x", value); }
    }
    
    public float y {
        get { return _vector.y; }
        set { setValue ("y", value); }
    }

    private void SetVectorValue(Vector2 value)
    {
        // Off so that any onChange from writing x does not rebuild the cache with the old y.
        _refreshEnabled = false;
        x = value.x;
        y = value.y;
        _refreshEnabled = true;
        _vector = value;
    }
    
    private void RefreshVectorValue()
    {
        _vector = new Vector2((float)getNumber("x"), (float)getNumber("y"));
    }

    public override bool onChange (string changePath)
    {   
        if (_refreshEnabled)
        {
            RefreshVectorValue ();
        }
        return false;
    }
}
