/*
 * Keeps a four-bit anchor mask (left, top, right, bottom) in step with the boolean children of a
 * Neuron. It also holds a lock ratio, a lock aspect, and horizontal and vertical anchor modes
 * stored as text. Setters write child values through setValue, while the edge getters read the
 * cached _mask, which RefreshMask rebuilds from the children. onChange reruns RefreshMask and
 * rereads both Mode texts only while _refreshEnabled is set, so code that writes several children
 * in a row clears it first. The constructor must fill in missing children before the mask is first
 * built.
 */
using System;
using TorroNor;

public class GUIAnchor : Neuron
{
    /// <summary>
    /// Bit values are 1, 2, 4 and 8, so anchorHorizontal is 5 and anchorVertical is 10; a mask of
    /// 15 sets all four edges.
    /// </summary>
    public const int anchorLeft = (1 << 0);
    public const int anchorTop = (1 << 1);
    public const int anchorRight = (1 << 2);
    public const int anchorBottom = (1 << 3);
    public const int anchorHorizontal = (anchorLeft | anchorRight);
    public const int anchorVertical = (anchorTop | anchorBottom);
    
    /// <summary>
    /// The edge getters read this cache rather than the children, so it is stale until RefreshMask
    /// runs.
    /// </summary>
    private int _mask = 0;
    /// <summary>
    /// While this is false, onChange skips RefreshMask and the Mode refreshes, so a batch of writes
    /// goes through without rebuilding the cache after each one.
    /// </summary>
    private bool _refreshEnabled = true;
    private Mode _anchorModeH;
    private Mode _anchorModeV;

    private LockAspect _aspect = LockAspect.None;

    #region Functions

    public GUIAnchor(Neuron parent, CreationParameters parameters)
        : base(parent, parameters)
    {
        ValidateChildren();
        // This runs after ValidateChildren because RefreshMask reads all four edge children
        // through getBoolean.
        RefreshMask();

        // Each Mode keeps the node returned by VerifyProperty, with "center" passed as the
        // default, and reads its text at once through SetNode.
        _anchorModeH.SetNode(this.VerifyProperty("anchorModeH", "center"));
        _anchorModeV.SetNode(this.VerifyProperty("anchorModeV", "center"));
    }

    #endregion

    #region Public Properties

    public int mask
    {
        get { return _mask; }
        set { SetMask(value); }
    }

    public bool left
    {
        get { return (_mask & anchorLeft) != 0; }
        set { setValue("left", value); }
    }

    public bool top
    {
        get { return (_mask & anchorTop) != 0; }
        set { setValue("top", value); }
    }

    public bool right
    {
        get { return (_mask & anchorRight) != 0; }
        set { setValue("right", value); }
    }

    public bool bottom
    {
        get { return (_mask & anchorBottom) != 0; }
        set { setValue("bottom", value); }
    }

    public bool horizontal
    {
        get { return (_mask & anchorHorizontal) == anchorHorizontal; }
        set 
        {
            // Refresh is off for the first write only, so an onChange raised by that write skips
            // the rebuild and only the second write can trigger it.
            _refreshEnabled = false;
            setValue("right", value);
            _refreshEnabled = true;
            setValue("left", true);
        }
    }

    public bool vertical
    {
        get { return (_mask & anchorVertical) == anchorVertical; }
        set
        {
            // This follows the same pattern as horizontal, with top written first while refresh is
            // suppressed.
            _refreshEnabled = false;
            setValue("top", true);
            _refreshEnabled = true;
            setValue("bottom", value);
        }
    }

    public float lockratio
    {
        get { return getChild("lockratio").Value.Float; }
        set { setValue("lockratio", value); }
    }

    public LockAspect lockaspect
    {
        get 
        { 
            // Text that matches none of the cases, including a missing or differently cased value,
            // yields None.
            switch (getText("lockaspect"))
            {
                case "none": default: return LockAspect.None;
                case "horizontal": return LockAspect.Horizontal;
                case "vertical": return LockAspect.Vertical;
            }
        }

        // The enum name is lowercased, so Horizontal becomes "horizontal", which is the form the
        // getter matches.
        set { setValue("lockaspect", value.ToString().ToLower()); }
    }

    #endregion

    #region Anchor Mode Wrappers

    public AnchorMode anchorModeH
    {
        get { return this._anchorModeH.ModeValue; }
        set { this._anchorModeH.ModeValue = value; }
    }

    public AnchorMode anchorModeV
    {
        get { return this._anchorModeV.ModeValue; }
        set { this._anchorModeV.ModeValue = value; }
    }

    #endregion

    #region Protected Functions

    private void ValidateChildren()
    {
        // Refresh stays off while defaults are written, and the constructor builds the mask once
        // afterward.
        _refreshEnabled = false;
        
        // make sure all children are valid
        if (tryGetChild("bottom") == null)
        {
            bottom = false;
        }

        if (tryGetChild("top") == null)
        {
            // bottom is settled first because top defaults to its negation, and left is derived
            // from right the same way. An element with no edge children therefore gets left and
            // top, a mask of 1 | 2 = 3.
            top = !getBoolean("bottom");
        }

        if (tryGetChild("right") == null)
        {
            right = false;
        }

        if (tryGetChild("left") == null)
        {
            left = !getBoolean("right");
        }

        if (tryGetChild("lockratio") == null)
        {
            lockratio = 1.0f;
        }

        if (tryGetChild("lockaspect") == null)
        {
            lockaspect = LockAspect.None;
        }

        _refreshEnabled = true;
    }

    private void SetMask(int value)
    {
        // This stores the new bits, then writes each flag back to itself: each getter reads the
        // new _mask and each setter pushes that bit to its child. Refresh stays off so RefreshMask
        // cannot overwrite _mask from half-updated children. For a value of 5, the children become
        // left true, top false, right true and bottom false.
        _mask = value;
        _refreshEnabled = false;
        left = left;
        top = top;
        right = right;
        bottom = bottom;
        _refreshEnabled = true;
    }

    private void RefreshMask()
    {
        // The mask is rebuilt from the children; for example, left and bottom true give 1 | 8 = 9.
        _mask = (getBoolean("left") ? anchorLeft : 0)
            | (getBoolean("top") ? anchorTop : 0)
            | (getBoolean("right") ? anchorRight : 0)
            | (getBoolean("bottom") ? anchorBottom : 0);
    }

    #endregion

    #region Overrides

    public override bool onChange(string changePath)
    {
        if (_refreshEnabled)
        {
            RefreshMask();
            _anchorModeH.Refresh();
            _anchorModeV.Refresh();
        }

        // This returns false on every call, whether or not the refresh ran.
        return false;
    }

    #endregion

    public enum LockAspect
    {
        None,
        Horizontal,
        Vertical
    }

    /// <summary>
    /// Mode is a struct, but GUIAnchor calls it straight through its fields, so SetNode and Refresh
    /// update the stored values rather than copies.
    /// </summary>
    public struct Mode
    {
        private AnchorMode _mode;
        private Neuron _anchorNode;
        
        #region Functions

        public void SetNode(Neuron node)
        {
            _anchorNode = node;
            Refresh();
        }

        #endregion

        #region Public Properties

        public AnchorMode ModeValue
        {
            get { return _mode; }
            set
            {
                // Without a node, nothing is written; this is the case when SetNode has not been
                // called first.
                if (_anchorNode == null)
                {
                    UnityEngine.Debug.LogError("_anchorNode should not be null");
                    return;
                }

                // Only the node text changes here; _mode keeps its old value until Refresh reads
                // the text back, for example from GUIAnchor.onChange.
                switch (value)
                {
                    case AnchorMode.Center: _anchorNode.Text = "center"; break;
                    case AnchorMode.Stretch: _anchorNode.Text = "stretch"; break;
                    case AnchorMode.Dock: _anchorNode.Text = "dock"; break;
                }
            }
        }

        #endregion

        public void Refresh()
        {
            if (_anchorNode == null)
            {
                _mode = AnchorMode.Center;
                return;
            }

            // Text matching none of the cases leaves _mode at its previous value.
            switch (_anchorNode.Text)
            {
                case "stretch": _mode = AnchorMode.Stretch; break;
                case "center": _mode = AnchorMode.Center; break;
                case "dock": _mode = AnchorMode.Dock; break;
            }
        }
    }
}
