/*
 * Reads an atlas map text into a name-to-Rect dictionary so callers can look up areas of the
 * texture by name. Init must run first and succeed, because HasRect, GetRect and GetNames read
 * what CalculateRects built.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//atlas of pack images
public class TexturePack : MonoBehaviour {
	public Texture2D texture;
	public TextAsset map;
	//after init we have dictionary of names to rects
	private Dictionary<string, Rect> _rects;
	//names of the elements ordered alphabetically 
	private string[] _names;
	
	#region init
	public bool Init()
	{
		if (texture == null || map == null) return false;
		//read map and extract map rectangles to the rects dictionary
		return CalculateRects() > 0;
	}
	
	private int CalculateRects()
	{
		// Splitting on both \n and \r turns CRLF endings into an empty entry between lines; empty
		// lines are skipped but are not subtracted from count.
		string[] lines = map.text.Split(new char[]{"\n"[0], "\r"[0]});
		int count = lines.Length;
		if (count == 0) return 0;
		
		_rects = new Dictionary<string, Rect>(count);
		
		foreach (string line in lines)
		{
			if (line.Length == 0) continue;

			string[] nameValue = line.Split('=');
			if (nameValue.Length != 2)
			{
				Debug.LogError("Texture Pack Parse Error: " + texture.name);
				count--;
				continue;
			}
			string name = nameValue[0].Trim();
			string rectString = nameValue[1].Trim();
			// A line such as "icon = 0 0 32 32" gives Rect(0, 0, 32, 32). Values must be separated
			// by single spaces, and fields after the fourth are ignored.
			string[] rectParameters = rectString.Split(' ');
			float x;
			float y;
			float w;
			float h;
			if(rectParameters.Length < 4 || !float.TryParse(rectParameters[0],out x) || !float.TryParse(rectParameters[1],out y) || !float.TryParse(rectParameters[2],out w) || !float.TryParse(rectParameters[3],out h))
			{
				count--;
				continue;
			}
			Rect r = new Rect(x, y, w, h);
			
			// Add throws on a duplicate name.
			_rects.Add(name, r);
		}

		_names = new string[_rects.Count];
		int j = 0;
		foreach (KeyValuePair<string,Rect> kvp in _rects)
		{
			_names[j++] = kvp.Key;;
		}
		return count;
	}
	#endregion

	#region Inspectors
	public string[] GetNames()
	{
		return _names;
	}
	
	public bool HasRect(string name)
	{
		return _rects.ContainsKey(name);
	}
	
	public Rect GetRect(string name)
	{
		return _rects[name];
	}
	#endregion

}
