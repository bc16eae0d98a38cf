/*
 * Wraps four numeric child properties as a cached Unity Rect. The constructor creates or reads
 * xoffset, yoffset, width and height, and RefreshRectValue rebuilds _rect from them whenever
 * onChange runs with refresh enabled. The getters read the cache, while the setters write the
 * child values and rely on change notification to update it. SetRectValue turns refresh off while
 * it writes all four, so the cache is not rebuilt from a half-written set, then stores the whole
 * value. A static helper draws a rect outline for debugging.
 */
using UnityEngine;
using TorroNor;

public class GUIRect : Neuron {
    private Rect _rect;
    private Neuron _xoffset = null;
    private Neuron _yoffset = null;
    private Neuron _width = null;
    private Neuron _height = null;
    private bool _refreshEnabled = true;

    public GUIRect (Neuron parent, CreationParameters parameters)
    	: base (parent, parameters)
    {
        // Refresh stays off until all four fields are assigned, because RefreshRectValue reads
        // each of them; a single refresh then runs at the end.
        _refreshEnabled = false;
        _xoffset = this.VerifyProperty ("xoffset", 0.0);
        _yoffset = this.VerifyProperty ("yoffset", 0.0);
        _width = this.VerifyProperty ("width", 0.0);
        _height = this.VerifyProperty ("height", 0.0);
        _refreshEnabled = true;
        RefreshRectValue ();
    }

    public Rect rect {
        get { return _rect; }
        set { SetRectValue (value); }
    }

    public float xoffset {
        get { return _rect.x; }
        set { _xoffset.SetRefValue (value); }
    }

    public float yoffset {
        get { return _rect.y; }
        set { _yoffset.SetRefValue (value); }
    }

    public float width {
        get { return _rect.width; }
        set { _width.SetRefValue (value); }
    }

    public float height {
        get { return _rect.height; }
        set { _height.SetRefValue (value); }
    }

    public static GUIRect FullScreenBounds ()
    {
        // Builds the node from markup sized to the layout facade's screen width and height; the as
        // cast yields null if the generated node is not a GUIRect.
        return Neuron.generate("<rect name=\"bounds\" xoffset=\"0\" yoffset=\"0\" width=\"" + Facades<GUILayoutFacade>.Instance.ScreenWidth.ToString() + "\" height=\"" + Facades<GUILayoutFacade>.Instance.ScreenHeight.ToString() + "\"/>") as GUIRect;
    }

    private void SetRectValue(Rect value)
    {
        _refreshEnabled = false;
        xoffset = value.x;
        yoffset = value.y;
        width = value.width;
        height = value.height;
        _refreshEnabled = true;
        // Stored directly, so the cache matches the requested value even though refreshes from the
        // four setters were skipped.
        _rect = value;
    }

    private void RefreshRectValue()
    {
        double xo;
        _xoffset.GetRefValue(out xo);
        double yo;
        _yoffset.GetRefValue(out yo);
        double w;
        _width.GetRefValue(out w);
        double h;
        _height.GetRefValue(out h);
        _rect = new Rect((float)xo, (float)yo, (float)w, (float)h);
    }

    public override bool onChange (string changePath)
    {   
        if (_refreshEnabled)
        {
            RefreshRectValue ();
        }
        return false;
    }

	public static void DrawDebugRectangle (Rect rect, Color color)
	{
		var mat = Facades<GUILayoutFacade>.Instance.debugMaterial;
		
		if (mat == null) return;
		
		GL.PushMatrix ();
		mat.SetPass (0);
		// LoadOrtho maps 0 to 1 across the screen on both axes, so the rect is expected in
		// normalised coordinates.
		GL.LoadOrtho ();
		// With GL.LINES each pair of vertices is one segment: the first four pairs draw the edges
		// and the last two draw both diagonals.
		GL.Begin (GL.LINES);
		GL.Color (color);
		GL.Vertex (new Vector3 (rect.xMin, rect.yMin, 0));
		GL.Vertex (new Vector3 (rect.xMax, rect.yMin, 0));
		GL.Vertex (new Vector3 (rect.xMax, rect.yMin, 0));
		GL.Vertex (new Vector3 (rect.xMax, rect.yMax, 0));
		GL.Vertex (new Vector3 (rect.xMax, rect.yMax, 0));
		GL.Vertex (new Vector3 (rect.xMin, rect.yMax, 0));
		GL.Vertex (new Vector3 (rect.xMin, rect.yMax, 0));
		GL.Vertex (new Vector3 (rect.xMin, rect.yMin, 0));
	
		GL.Vertex (new Vector3 (rect.xMin, rect.yMin, 0));
		GL.Vertex (new Vector3 (rect.xMax, rect.yMax, 0));
		GL.Vertex (new Vector3 (rect.xMin, rect.yMax, 0));
		GL.Vertex (new Vector3 (rect.xMax, rect.yMin, 0));
		
		GL.End ();
		GL.PopMatrix ();
	}
}
