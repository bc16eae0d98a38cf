/*
 * Keeps a cached Color in step with a neuron's r, g, b and a children (0 to 1) and its "#RRGGBBAA"
 * hash child. Writes go through setValue, and onChange rebuilds the cache from the channels or
 * from the hash. _refreshEnabled is dropped around the class's own writes so onChange skips them.
 */
using System;
using System.Globalization;
using TorroNor;
using UnityEngine;

public class GUIColor : Neuron {
	private Color _color;
	/// <summary>
	/// While false, onChange returns true at once without recomputing.
	/// </summary>
	private bool _refreshEnabled = true;
	// Constructors
	public GUIColor(Neuron parent, CreationParameters parameters) : base(parent, parameters)
	{
		
		// A true byte child means channels are given from 0 to 255, so 128 becomes about 0.502.
		Neuron bytes = this.tryGetChild("byte");
		if(bytes != null && bytes.Boolean == true)
		{
			_refreshEnabled = false;
			setValue("r", getNumber("r")/255.0);
			setValue("g", getNumber("g")/255.0);
			setValue("b", getNumber("b")/255.0);
			setValue("a", getNumber("a")/255.0);
			_refreshEnabled = true;
		}
	    
		
		merge("<color r=\"1.0\" g=\"1.0\" b=\"1.0\" a=\"1.0\"/>");
		
		// A hash child wins: its parsed values are written into the channels.
		Neuron hashColor = this.tryGetChild("hash");
		
		if(hashColor != null)
		{
			//No update needed yet as it will be set from the hash
			_refreshEnabled = false;
			hash = hashColor.Text;
			this.SetColorFromHash();
			_refreshEnabled = true;
		}
		else
		{
			this.RefreshColorValue(true, false);
		}
	}
	
	// Properties
	public Color color
	{
		get
		{
			return _color;
		}
		set
		{
			this.SetColorValue(value);
			this.RefreshColorValue(true, true);
		}
	}
	
	/// <summary>
	/// The getter reads the cache and the setter writes only the child, so a new value shows only
	/// after onChange rebuilds the cache.
	/// </summary>
	public float r
    {
        get
        {
            return _color.r;
        }
        set
        {
			setValue("r", (double)value);
        }
    }

	public float g
    {
        get
        {
            return _color.g;
        }
        set
        {
			setValue("g", (double)value);
        }
    }

	public float b
    {
        get
        {
            return _color.b;
        }
        set
        {
			setValue("b", (double)value);
        }
    }

	public float a
    {
        get
        {
            return _color.a;
        }
        set
        {
			setValue("a", (double)value);
        }
    }
	
	public string hash
	{
		get { return getText("hash"); }
		set { setValue("hash", value); }
	}
	
	//Class functions
	private void SetColorValue(UnityEngine.Color value)
	{
		//Disable refresh
		_refreshEnabled = false;
		this.r = value.r;
		this.g = value.g;
		this.b = value.b;
		this.a = value.a;
		this._color = value;
		_refreshEnabled = true;
	}
	
	private void RefreshColorValue(bool updateHash, bool onChangeEnabled)
	{
		double red;
		getChild("r").GetRefValue(out red);
		double green;
		getChild("g").GetRefValue(out green);
		double blue;
		getChild("b").GetRefValue(out blue);
		double alpha;
		getChild("a").GetRefValue(out alpha);
		
		this._color = new Color((float)red , (float)green, (float)blue, (float)alpha);

		//We also need to update the hash on color value change.
		if(updateHash)
		{
			_refreshEnabled = onChangeEnabled;
			this.hash = GUIColor.ColorToHash(this._color);
			_refreshEnabled = true;
		}
	}
	
	/// <summary>
	/// Scales each channel by 255, truncates, and packs red into the top byte: r=1, g=0.5, b=0, a=1
	/// gives 0xFF7F00FF.
	/// </summary>
	public static uint ColorToHashValue(UnityEngine.Color color)
	{
		return (uint)(color.r * 255.0f) << 24 & 0xff000000 |
				(uint)(color.g * 255.0f) << 16 & 0x00ff0000 |
				(uint)(color.b * 255.0f) << 8 & 0x0000ff00 |
				(uint)(color.a * 255.0f) & 0x000000ff;
	}

	public static string ColorToHash(UnityEngine.Color color)
	{
		//Formats the hash as '#' followed by eight hex digits (RRGGBBAA).
		return string.Format("#{0:X8}", ColorToHashValue(color));
	}

	/// <summary>
	/// Drops the leading '#' and divides each hex byte by 255; "#FF7F00FF" gives g of about 0.498,
	/// not 0.5.
	/// </summary>
	private void SetColorFromHash()
	{
		string valueStr = this.getText("hash").Substring(1);
		
		uint hashValue = uint.Parse(valueStr, NumberStyles.HexNumber);
		
		UnityEngine.Color parsedColor = new Color((float)((hashValue >> (3 * 8)) & 0xff) / 255.0f,
						 (float)((hashValue >> (2 * 8)) & 0xff) / 255.0f,
						 (float)((hashValue >> (1 * 8)) & 0xff) / 255.0f,
						 (float)((hashValue >> (0 * 8)) & 0xff) / 255.0f);

		this.SetColorValue(parsedColor);
	}
	
	public override bool onChange(string changePath)
	{
		// Only recompute the color data if we should be changing it
		if(_refreshEnabled)
		{
			// Rebuilds from the hash only when it no longer matches the cached color.
			if(changePath.Contains("hash") && this.hash != GUIColor.ColorToHash(this._color))
			{
				this.SetColorFromHash();
				this.RefreshColorValue(false, false);
			}
			else
			{
				this.RefreshColorValue(true, false);
			}
			return false;
		}
		else
			return true;
	}
}
