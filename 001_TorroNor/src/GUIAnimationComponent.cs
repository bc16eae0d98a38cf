/*
 * Binds a GUI element's public fields to values in a Neuron tree and keeps the two in step each
 * frame. AssignNeuron reads the element neuron's children once, copies each value into a field,
 * and wraps the animatable ones in an animationProperty bound to that child neuron. Each Update
 * pushes into its neuron any field changed since the last push. Only after RefreshFromNeurons has
 * raised the flag does it pull every bound neuron value back into the fields. Color and bounds
 * values are grouped into nested components that repeat the same push and pull per value.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using System;
using UnityEngine;
using TorroNor;

public class GUIAnimationComponent : MonoBehaviour {
	
	/// <summary>
	/// Pairs one property's last known value with its source neuron; that value is both what was
	/// last pushed and what was last pulled, so UpdateIfChanged only writes when a field has moved
	/// away from it.
	/// </summary>
	public class animationProperty<T> {
		private T _targetValue;
		private Neuron _baseNeuron;
		
		/// <summary>
		/// Holds default(T) and no neuron, so RefreshFromNeurons returns that default (0 or false)
		/// and UpdateIfChanged does nothing; these stand for properties the neuron tree did not
		/// supply.
		/// </summary>
		public animationProperty() {
		}
		
		public animationProperty(T target, Neuron baseNeuron, Neuron animationNeuron) {
			this._targetValue = target;
			this._baseNeuron = baseNeuron;
			// With a null neuron the property stays unbound; only bound ones register
			// animationNeuron through addObserver on the base neuron's value.
			if (baseNeuron != null) {
				this._baseNeuron.getValue().addObserver(animationNeuron);
			}
		}
		
		public T GetValue() {
			return this._targetValue;
		}
		
		/// <summary>
		/// Reads Number, Text or Boolean according to T and stores it; any other T keeps the stored
		/// value. For int, Convert.ChangeType rounds the double to the nearest integer, so 3.7
		/// becomes 4 and 2.5 becomes 2.
		/// </summary>
		public T RefreshFromNeurons() {
			if (_baseNeuron == null) {
				return _targetValue;
			}
			T v = (T)Convert.ChangeType(_targetValue, typeof(T));
			T newValue = v;
			if (typeof(T).Equals(typeof(float)) || typeof(T).Equals(typeof(int))) {
				newValue = (T)Convert.ChangeType(this._baseNeuron.Number, typeof(T));
			} else if (typeof(T).Equals(typeof(string))) {
				newValue = (T)Convert.ChangeType(this._baseNeuron.Text, typeof(T));
			} else if (typeof(T).Equals(typeof(bool))) {
				newValue = (T)Convert.ChangeType(this._baseNeuron.Boolean, typeof(T));
			}
			_targetValue = newValue;
			return _targetValue;
		}
		
		/// <summary>
		/// EqualityComparer compares floats exactly, so even 0.5f to 0.5001f is written back;
		/// numbers are widened to double for Number, so an int 12 is stored as 12.0.
		/// </summary>
		public void UpdateIfChanged(T target) {
			if (_baseNeuron == null) {
				return;
			}
			if (!EqualityComparer<T>.Default.Equals(target, this._targetValue)) {
				this._targetValue = target;
				if (typeof(float).Equals(typeof(T)) || typeof(int).Equals(typeof(T))) {
					this._baseNeuron.Number = (double)Convert.ChangeType(this._targetValue, typeof(double));
				} else if (typeof(string).Equals(typeof(T))) {
					this._baseNeuron.Text = (string)Convert.ChangeType(this._targetValue, typeof(string));
				} else if (typeof(bool).Equals(typeof(T))) {
					this._baseNeuron.Boolean = (bool)Convert.ChangeType(this._targetValue, typeof(bool));
				}
			}
		}
	}
	
	/// <summary>
	/// One binding per channel of each corner colour, all unbound until AssignColor replaces those
	/// the neuron tree names.
	/// </summary>
	public class ColorComponent {

		public animationProperty<float> tlR = new animationProperty<float>();
		public animationProperty<float> tlG = new animationProperty<float>();
		public animationProperty<float> tlB = new animationProperty<float>();
		public animationProperty<float> tlA = new animationProperty<float>();
		
		public animationProperty<float> trR = new animationProperty<float>();
		public animationProperty<float> trG = new animationProperty<float>();
		public animationProperty<float> trB = new animationProperty<float>();
		public animationProperty<float> trA = new animationProperty<float>();
		
		public animationProperty<float> blR = new animationProperty<float>();
		public animationProperty<float> blG = new animationProperty<float>();
		public animationProperty<float> blB = new animationProperty<float>();
		public animationProperty<float> blA = new animationProperty<float>();
		
		public animationProperty<float> brR = new animationProperty<float>();
		public animationProperty<float> brG = new animationProperty<float>();
		public animationProperty<float> brB = new animationProperty<float>();
		public animationProperty<float> brA = new animationProperty<float>();

		/// <summary>
		/// Refreshs current colours for each gui element
		/// </summary>
		/// <param name='animComponent'>
		/// Anim component.
		/// </param>
		public void RefreshFromNeurons(GUIAnimationComponent animComponent) {
			// Writes straight into the component's public Color fields; channels with an unbound
			// property receive 0 here.
			animComponent.colorTopLeft.r = this.tlR.RefreshFromNeurons();
			animComponent.colorTopLeft.g = this.tlG.RefreshFromNeurons();
			animComponent.colorTopLeft.b = this.tlB.RefreshFromNeurons();
			animComponent.colorTopLeft.a = this.tlA.RefreshFromNeurons();
			
			animComponent.colorTopRight.r = this.trR.RefreshFromNeurons();
			animComponent.colorTopRight.g = this.trG.RefreshFromNeurons();
			animComponent.colorTopRight.b = this.trB.RefreshFromNeurons();
			animComponent.colorTopRight.a = this.trA.RefreshFromNeurons();
			
			animComponent.colorBottomLeft.r = this.blR.RefreshFromNeurons();
			animComponent.colorBottomLeft.g = this.blG.RefreshFromNeurons();
			animComponent.colorBottomLeft.b = this.blB.RefreshFromNeurons();
			animComponent.colorBottomLeft.a = this.blA.RefreshFromNeurons();
			
			animComponent.colorBottomRight.r = this.brR.RefreshFromNeurons();
			animComponent.colorBottomRight.g = this.brG.RefreshFromNeurons();
			animComponent.colorBottomRight.b = this.brB.RefreshFromNeurons();
			animComponent.colorBottomRight.a = this.brA.RefreshFromNeurons();
		}
		
		public void Update(Color colorTL, Color colorTR, Color colorBL, Color colorBR) {	
			this.tlR.UpdateIfChanged(colorTL.r);
			this.tlG.UpdateIfChanged(colorTL.g);
			this.tlB.UpdateIfChanged(colorTL.b);
			this.tlA.UpdateIfChanged(colorTL.a);
			
			this.trR.UpdateIfChanged(colorTR.r);
			this.trG.UpdateIfChanged(colorTR.g);
			this.trB.UpdateIfChanged(colorTR.b);
			this.trA.UpdateIfChanged(colorTR.a);
			
			this.blR.UpdateIfChanged(colorBL.r);
			this.blG.UpdateIfChanged(colorBL.g);
			this.blB.UpdateIfChanged(colorBL.b);
			this.blA.UpdateIfChanged(colorBL.a);
			
			this.brR.UpdateIfChanged(colorBR.r);
			this.brG.UpdateIfChanged(colorBR.g);
			this.brB.UpdateIfChanged(colorBR.b);
			this.brA.UpdateIfChanged(colorBR.a);
		}
	}
	
	/// <summary>
	/// Same push and pull as ColorComponent, for the four values filled in by AssignBounds.
	/// </summary>
	public class BoundsComponent {
		public animationProperty<float> xOffsetRef = new animationProperty<float>();
		public animationProperty<float> yOffsetRef = new animationProperty<float>();
		public animationProperty<float> widthRef = new animationProperty<float>();
		public animationProperty<float> heightRef = new animationProperty<float>();
		
		public void RefreshFromNeurons(GUIAnimationComponent animComponent) {
			animComponent.boundsXOffset = this.xOffsetRef.RefreshFromNeurons();
			animComponent.boundsYOffset = this.yOffsetRef.RefreshFromNeurons();
			animComponent.boundsWidth = this.widthRef.RefreshFromNeurons();
			animComponent.boundsHeight = this.heightRef.RefreshFromNeurons();
		}
		
		public void Update(float xOffset, float yOffset, float width, float height) {
			this.xOffsetRef.UpdateIfChanged(xOffset);
			this.yOffsetRef.UpdateIfChanged(yOffset);
			this.widthRef.UpdateIfChanged(width);
			this.heightRef.UpdateIfChanged(height);
		}
		
	}
	
	/// <summary>
	/// Start unbound and are replaced in AssignNeuron when the matching child exists; shader,
	/// gradient, image, imageanchor, imagescale and imagefitting have no binding and are read only
	/// once.
	/// </summary>
	private animationProperty<float> zDepthRef = new animationProperty<float>();
	private animationProperty<int> gradientyRef = new animationProperty<int>();
	private animationProperty<float> imageoffsetxRef = new animationProperty<float>();
	private animationProperty<float> imageoffsetyRef = new animationProperty<float>();
	private animationProperty<bool> interactiveRef = new animationProperty<bool>();
	private animationProperty<bool> visibleRef = new animationProperty<bool>();
	
	/// <summary>
	/// Observer handed to every binding made by AssignNeuron, AssignBounds and AssignColor, so it
	/// must be set before they run.
	/// </summary>
	private Neuron _animationNeuron;
	private BoundsComponent bounds = new BoundsComponent();
	/// <summary>
	/// Stays null until a color or colour child is found, hence the null checks in Update and
	/// DoRefreshFromNeurons.
	/// </summary>
	private ColorComponent color;
	
	public float zDepth;
	public Shader shader;
	public Texture gradient;
	public int gradienty;
	public Texture image;
	public string imageanchor;
	public float imagescale;
	public float imageoffsetx;
	public float imageoffsety;
	public string imagefitting;
	public bool interactive;
	public bool visible;
	public float boundsXOffset;
	public float boundsYOffset;
	public float boundsWidth;
	public float boundsHeight;
	public Color colorTopRight;
	public Color colorTopLeft;
	public Color colorBottomLeft;
	public Color colorBottomRight;
	
    /// <summary>
    /// Set at the end of AssignNeuron; until then Update does nothing, so default field values are
    /// never pushed into neurons.
    /// </summary>
    private bool initialised = false;
    private bool isText = false;
    /// <summary>
    /// Raised by RefreshFromNeurons and cleared by DoRefreshFromNeurons after one pull.
    /// </summary>
    private bool _neuronWasModified;
    
    void Update() 
    {
        if (!initialised)
        {
            return;
        }
        
        if (this.isText)
		{
            // Clamped before the push: 0 becomes 1, and 2000 becomes 256 for a text element or
            // 1024 otherwise.
            this.gradienty = Mathf.Clamp(this.gradienty, 1, 256);
		}
        else
		{
            this.gradienty = Mathf.Clamp(this.gradienty, 1, 1024);
		}
        
        // Pushing comes first so edits made to the fields this frame reach the neurons before a
        // pull overwrites the fields.
        this.zDepthRef.UpdateIfChanged(zDepth);
        this.gradientyRef.UpdateIfChanged(gradienty);
        this.interactiveRef.UpdateIfChanged(interactive);
        this.visibleRef.UpdateIfChanged(visible);
        if (color != null) {
			color.Update(colorTopLeft, colorTopRight, colorBottomLeft, colorBottomRight);
		}
        bounds.Update(boundsXOffset, boundsYOffset, boundsWidth, boundsHeight);
        this.imageoffsetxRef.UpdateIfChanged(imageoffsetx);
        this.imageoffsetyRef.UpdateIfChanged(imageoffsety);

        DoRefreshFromNeurons();
    }
    
    /// <summary>
    /// Flags that we need to re-assign current gui component properties
    /// from neurons, on next Update()
    /// </summary>
    public void RefreshFromNeurons()
    {
        // Only raises a flag; the pull happens in the next Update after that frame's push, so
        // several calls in one frame give one pull.
        this._neuronWasModified = true;
    }
    
	/// <summary>
	/// Does nothing unless the flag is set; unbound properties then hand back the default they
	/// hold.
	/// </summary>
	public void DoRefreshFromNeurons() {
        
        if (!this._neuronWasModified)
        {
            return;
        }
	
        this.zDepth = this.zDepthRef.RefreshFromNeurons();
        this.gradienty = this.gradientyRef.RefreshFromNeurons();
        this.interactive = this.interactiveRef.RefreshFromNeurons();
        this.visible = this.visibleRef.RefreshFromNeurons();
        if (color != null) {
			color.RefreshFromNeurons(this);
		}
		this.bounds.RefreshFromNeurons(this);
        this.imageoffsetx = imageoffsetxRef.RefreshFromNeurons();
        this.imageoffsety = imageoffsetyRef.RefreshFromNeurons();
        
        this._neuronWasModified = false;
	}
	
    /// <summary>
    /// Expects children topLeft, topRight, bottomLeft and bottomRight, each with r, g, b and a
    /// children, joined as "topLeft-r" to pick the channel. Other names are ignored, and the new
    /// ColorComponent leaves unnamed channels unbound.
    /// </summary>
    private void AssignColor(Neuron colorNeuron) {
		List<Neuron> colorChildren = new List<Neuron>();
		colorNeuron.getChildren(colorChildren);
		color = new ColorComponent() ;
		foreach(Neuron child in colorChildren) {
			List<Neuron> colorValues = new List<Neuron>();
			child.getChildren(colorValues);
			foreach (Neuron colorVal in colorValues) {
				string assign = child.getName() + "-" + colorVal.getName();
				switch (assign) {
					case "topLeft-r":
						// The field is set before the binding is built from it, so both hold the
						// same value and the next Update pushes nothing for this channel.
						colorTopLeft.r = (float)colorVal.Number;
						color.tlR = new animationProperty<float>(colorTopLeft.r, colorVal, _animationNeuron);
						break;
					case "topLeft-g":
						colorTopLeft.g = (float)colorVal.Number;
						color.tlG = new animationProperty<float>(colorTopLeft.g, colorVal, _animationNeuron);
						break;
					case "topLeft-b":
						colorTopLeft.b = (float)colorVal.Number;
						color.tlB = new animationProperty<float>(colorTopLeft.b, colorVal, _animationNeuron);
						break;
					case "topLeft-a":
						colorTopLeft.a = (float)colorVal.Number;
						color.tlA = new animationProperty<float>(colorTopLeft.a, colorVal, _animationNeuron);
						break;
					case "topRight-r":
						colorTopRight.r = (float)colorVal.Number;
						color.trR = new animationProperty<float>(colorTopRight.r, colorVal, _animationNeuron);
						break;
					case "topRight-g":
						colorTopRight.g = (float)colorVal.Number;
						color.trG = new animationProperty<float>(colorTopRight.g, colorVal, _animationNeuron);
						break;
					case "topRight-b":
						colorTopRight.b = (float)colorVal.Number;
						color.trB = new animationProperty<float>(colorTopRight.b, colorVal, _animationNeuron);
						break;
					case "topRight-a":
						colorTopRight.a = (float)colorVal.Number;
						color.trA = new animationProperty<float>(colorTopRight.a, colorVal, _animationNeuron);
						break;
					case "bottomLeft-r":
						colorBottomLeft.r = (float)colorVal.Number;
						color.blR = new animationProperty<float>(colorBottomLeft.r, colorVal, _animationNeuron);
						break;
					case "bottomLeft-g":
						colorBottomLeft.g = (float)colorVal.Number;
						color.blG = new animationProperty<float>(colorBottomLeft.g, colorVal, _animationNeuron);
						break;
					case "bottomLeft-b":
						colorBottomLeft.b = (float)colorVal.Number;
						color.blB = new animationProperty<float>(colorBottomLeft.b, colorVal, _animationNeuron);
						break;
					case "bottomLeft-a":
						colorBottomLeft.a = (float)colorVal.Number;
						color.blA = new animationProperty<float>(colorBottomLeft.a, colorVal, _animationNeuron);
						break;
					case "bottomRight-r":
						colorBottomRight.r = (float)colorVal.Number;
						color.brR = new animationProperty<float>(colorBottomRight.r, colorVal, _animationNeuron);
						break;
					case "bottomRight-g":
						colorBottomRight.g = (float)colorVal.Number;
						color.brG = new animationProperty<float>(colorBottomRight.g, colorVal, _animationNeuron);
						break;
					case "bottomRight-b":
						colorBottomRight.b = (float)colorVal.Number;
						color.brB = new animationProperty<float>(colorBottomRight.b, colorVal, _animationNeuron);
						break;
					case "bottomRight-a":
						colorBottomRight.a = (float)colorVal.Number;
						color.brA = new animationProperty<float>(colorBottomRight.a, colorVal, _animationNeuron);
						break;
				}
			}
		}  
	}
	
	/// <summary>
	/// Reads xoffset, yoffset, width and height children into the bounds fields and binds them;
	/// other names are ignored, and missing ones stay unbound in the new BoundsComponent.
	/// </summary>
	private void AssignBounds(Neuron boundsNeuron) {
		List<Neuron> boundsProperties = new List<Neuron>();
		boundsNeuron.getChildren(boundsProperties);
		bounds = new BoundsComponent();
		foreach (Neuron boundProperty in boundsProperties) {
		    switch (boundProperty.getName())
            {            	
                case "xoffset":
                    boundsXOffset = (float)boundProperty.Number;
                    bounds.xOffsetRef = new animationProperty<float>(boundsXOffset, boundProperty, _animationNeuron);
                    break;
                case "yoffset":
                    boundsYOffset = (float)boundProperty.Number;
                    bounds.yOffsetRef = new animationProperty<float>(boundsYOffset, boundProperty, _animationNeuron);
                    break;
                case "width":
                    boundsWidth = (float)boundProperty.Number;
                    bounds.widthRef = new animationProperty<float>(boundsWidth, boundProperty, _animationNeuron);
                    break;
                case "height":
                    boundsHeight = (float)boundProperty.Number;
                    bounds.heightRef = new animationProperty<float>(boundsHeight, boundProperty, _animationNeuron);
                    break;
            }
		}
	}
	
    /// <summary>
    /// Call once per element before Update does any work. Children are matched by name; the int
    /// cast truncates Number, so 3.7 becomes 3, and unknown names are skipped.
    /// </summary>
    public void AssignNeuron(Neuron neuron, Neuron animationNeuron)
    {
		// Stored first because AssignBounds and AssignColor read this field, not the parameter.
		_animationNeuron = animationNeuron;
        List<Neuron> attr = new List<Neuron>();
        neuron.getChildren(attr);
        
        foreach(Neuron n in attr)
        {
            switch (n.getName())
            {
				case "zdepth":
					zDepth = (float)n.Number;
					zDepthRef = new animationProperty<float>(zDepth, n, _animationNeuron);
                    break;
                case "shader":
                    // Assets are looked up by the child's text; a failed lookup leaves the field
                    // null.
                    shader = Shader.Find(n.Text);
                    break;
                case "gradient":
                    gradient = Resources.Load(n.Text) as Texture;
                    break;
                case "gradienty":
                    gradienty = (int)n.Number;
                    gradientyRef = new animationProperty<int>(gradienty, n, _animationNeuron);
                    break;
                case "image":
                    image = Resources.Load(n.Text) as Texture;
                    break;
                case "imageanchor":
                    imageanchor = n.Text;
                    break;
                case "imagescale":
                    imagescale = (float)n.Number;
                    break;
                case "imageoffsetx":
                    imageoffsetx = (float)n.Number;
                    imageoffsetxRef = new animationProperty<float>(imageoffsetx, n, _animationNeuron); 
                    break;
                case "imageoffsety":
                    imageoffsety = (float)n.Number;
                    imageoffsetyRef = new animationProperty<float>(imageoffsety, n, _animationNeuron); 
                    break;
                case "imagefitting":
                    imagefitting = n.Text; 
                    break;                
                case "interactive":
                    interactive = n.Boolean;
                    interactiveRef = new animationProperty<bool>(interactive, n, _animationNeuron);
                    break;
                case "visible":
                    visible = n.Boolean;
                    visibleRef = new animationProperty<bool>(visible, n, _animationNeuron);
                    break;
                // Only the presence of textid matters; its value is not read.
                case "textid":
                	isText = true;
                	break;
                case "bounds":
					AssignBounds(n);
					break;
                case "color":
                case "colour":
                	AssignColor(n);
                	break;
				default:
					break;
            }
        }
        // Set last so Update starts pushing only once every field is loaded.
        this.initialised = true;
    }
}
