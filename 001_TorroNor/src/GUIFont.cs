/*
 * Turns a bitmap font description into laid-out character sprites. LoadAndInitialise picks a
 * FontPack named by the node's text value. It takes the font set that matches the current
 * localisation font set, parses its XML into a Neuron tree and reads the padding. StaticInitialise
 * must run first, since it supplies the pack list and the uplink port counter that loading reads.
 * CreateSpriteList builds one sprite per found character, SeparateSpriteListIntoLines assigns
 * lines and word-wraps, and FormatSpriteBlock aligns and anchors those lines. Glyphs, page
 * textures and header values are read lazily into a shared cache that onChange empties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DtUplink; 
using TorroNor;

public class GUIFont : Neuron
{
    /// <summary>
    /// Each member indexes into _nodeName, so its position must match its string there.
    /// NUM_NODENAMES is the count (43), used as a loop bound and a table-length check, not as a
    /// real node.
    /// </summary>
    internal enum XML_NODE : int
    {
        FONT,
        INFO,
        COMMON,
        PAGES,
        PAGE,
        CHARS,
        CHAR,
        KERNINGS,
        KERNING,
        UPLINK_FACADE,
        FACE,
        SIZE,
        BOLD,
        ITALIC,
        CHARSET,
        UNICODE,
        STRETCH_H,
        SMOOTH,
        OUTLINE,
        LINE_HEIGHT,
        BASE,
        SCALE_W,
        SCALE_H,
        PACKED,
        ALPHA_CHNL,
        RED_CHNL,
        GREEN_CHNL,
        BLUE_CHNL,
        COUNT,
        ID,
        X,
        Y,
        WIDTH,
        HEIGHT,
        XOFFSET,
        YOFFSET,
        XADVANCE,
        CHNL,
        FIRST,
        SECOND,
        AMOUNT,
        FILE,
        DISTANCE,
		NUM_NODENAMES
    }

    /// <summary>
    /// Holds exactly 43 names; if the length ever differs from NUM_NODENAMES, NodeName returns
    /// "ERROR" for every node, so a new name needs a matching enum member placed before
    /// NUM_NODENAMES.
    /// </summary>
    internal static string[] _nodeName = new string[] // do not change the order of this without changing the enum above
    {
        "font",
        "info",
        "common",
        "pages",
        "page",
        "chars",
        "char",
        "kernings",
        "kerning",
        "fontUplinkFacade",
        "face",
        "size",
        "bold",
        "italic",
        "charset",
        "unicode",
        "stretchH",
        "smooth",
        "outline",
        "lineHeight",
        "base",
        "scaleW",
        "scaleH",
        "packed",
        "alphaChnl",
        "redChnl",
        "greenChnl",
        "blueChnl",
        "count",
        "id",
        "x",
        "y",
        "width",
        "height",
        "xoffset",
        "yoffset",
        "xadvance",
        "chnl",
        "first",
        "second",
        "amount",
        "file",
        "distance",
    };

    /// <summary>
    /// Only DISTANCE is optional. LookUpValueFromNode still returns the type's default for a
    /// missing optional node, but it skips the warning.
    /// </summary>
    internal static bool IsOptionalNode(XML_NODE nodeName)
    {         
        return (nodeName == XML_NODE.DISTANCE);
    }

	/// <summary>
	/// Shared by all fonts. A value of -1 disables uplink creation; otherwise each font that parses
	/// takes the current value as its port and bumps it by one, so a start of 10 gives the first
	/// three fonts 10, 11 and 12.
	/// </summary>
	private static int _nextLinkFacadePort = -1;
	/// <summary>
	/// Searched by asset name before falling back to Resources.Load; null until StaticInitialise
	/// runs.
	/// </summary>
	private static FontPack[] _fontAssetList = null;
	
    private Neuron _info;
	/// <summary>
	/// Built from the info node's padding child as four comma-separated numbers, or a zero rect
	/// when that child is absent.
	/// </summary>
	private Rect _padding;
    private Neuron _rootFontNeuron;
	/// <summary>
	/// Created on first use through _pCashedData and emptied by onChange.
	/// </summary>
	private GUIFontCashedData _cashedData;
    /// <summary>
    /// This font's uplink port; -1 while no uplink was added.
    /// </summary>
    private int _linkFacadePort = -1;

    public GUIFont(Neuron parent, CreationParameters parameters)
        : base(parent, parameters)
    {
    }

    /// <summary>
    /// Must run after StaticInitialise. The node's own text value names the FontPack. Each failure
    /// (no value, no pack, no matching font set, no parsed tree) logs and returns early; the
    /// failures before parsing leave the root tree as it was.
    /// </summary>
    public void  LoadAndInitialise()
    {
	    Debug.Log("Initialising Font " + getName());
        if (getValue() != null)
        {
			string fileName = getValue().getText();

			FontPack fontPack = null;
			
			// Try to find the font pack from the inspector reference
			if (_fontAssetList != null)
			{
				// The first pack whose asset name equals the file name wins.
				foreach (FontPack fp in _fontAssetList)
				{		
					if (fp.name == fileName)
					{
						fontPack = fp;
						Debug.Log("Got '" + fileName + "' via Unity inspector reference");
						break;
					}	
				}
			}
			
			if (fontPack == null)
			{
				Debug.Log("Got '" + fileName + "' from Resources");
				// Resources.Load takes a path relative to a Resources folder, without extension;
				// the as-cast gives null when the asset found is not a FontPack.
				fontPack = Resources.Load(fileName, typeof(FontPack)) as FontPack;
			}
			
            if (fontPack == null)
            {
                Debug.LogWarning("GFX - GUIFont::constructor() - could not find xml text file named in the core xml script. Font: " + getName() + " Filename: " + fileName);
                return;
            }

			// Find the relevant font set for the current language
			string currentFontSet = Facades<LocalisationFacade>.Instance.CurrentFontSet;
			
			Debug.Log("Using Font Set " + currentFontSet);
			TextAsset ta = null;
			// Only the first font set whose name equals the localisation facade's current set is
			// used; its TextAsset holds the font XML.
			foreach( FontSet fs in fontPack.fontsets )
			{
				if ( fs.name == currentFontSet )
				{
					ta = fs.font;
					break;
				}
			}
		
            if (ta == null)
            {
                Debug.LogWarning("GFX - GUIFont::constructor() - could not find xml text file in Font: " + getName() + " For Set: " + currentFontSet);
                return;
            }

			// Parses the XML text into the Neuron tree that every later lookup reads.
			_pRootFontNeuron = Neuron.generate(ta.text);

	        // Checked before the null test below, so a failed parse neither consumes a port nor
	        // gets an uplink child. The port is post-incremented: this font takes the current
	        // value and the next font gets the one after.
	        if (_nextLinkFacadePort > -1 && _pRootFontNeuron != null) 
			{
				_linkFacadePort = _nextLinkFacadePort++;
				_pRootFontNeuron.add("<UplinkFacade name=\"" + NodeName(XML_NODE.UPLINK_FACADE) + "\" port=\"" + _linkFacadePort + "\"/>");
			}
			
            if (_pRootFontNeuron == null)
            {
                Debug.LogError("GFX - GUIFont::constructor() - the xml text was not generated into Neurons for font " + getName());
                return;
            }

            _info = null;
            Neuron padding = null;
            // Takes the first top-level child of type info and stops there, even when that child
            // has no padding child.
            foreach (Neuron n in _pRootFontNeuron)
            {
                if (n.getType() == "info")
                {
                    _info = n;
                    padding = _info.tryGetChild("padding");
                    break;
                }
            }
            if (padding == null)
            {
                Debug.LogWarning("No padding info found for font: " + _pRootFontNeuron.serialize());
                _padding = Rect.MinMaxRect(0, 0, 0, 0);
            }
            else
            {
                // The value splits on commas into x, y, width and height, e.g. "1,2,3,4" gives
                // Rect(1,2,3,4). Fewer than four parts throws IndexOutOfRangeException, and
                // float.Parse follows the current culture.
                string[] coords = padding.Value.String.Split(',');
                _padding = new Rect(float.Parse(coords[0]), float.Parse(coords[1]), float.Parse(coords[2]), float.Parse(coords[3]));

                Debug.Log("Found padding for font: " + _padding);
            }
        }
        else
        {
            Debug.LogWarning("GFX - GUIFont::constructor() - could not find value or value is not a string for font " + getName());
        }
    }

    public Rect padding
    {
        get { return _padding; }
    }

    /// <summary>
    /// Sets the shared state that LoadAndInitialise reads and registers all 43 node names with
    /// NeuronFactoryStore as plain Neuron types. A start port of 0 or more turns on uplink
    /// creation.
    /// </summary>
    public static void StaticInitialise(int fontUplinkStartPort, FontPack[] fontAssetList)
    {
        _nextLinkFacadePort = fontUplinkStartPort;
		_fontAssetList = fontAssetList;
		
        for (int tmp = 0; tmp < (int)XML_NODE.NUM_NODENAMES; tmp++)
        {
            NeuronFactoryStore.add<Neuron>(GUIFont.NodeName((XML_NODE)tmp));
        }
    }

    /// <summary>
    /// Any change drops every cached glyph, page texture and header value, so the next lookup
    /// re-reads the Neuron tree.
    /// </summary>
    public override bool onChange(string changePath)
    {
		_pCashedData.ClearCashedData();
		
        return true;
    }

    /// <summary>
    /// The base handler runs first. A message named tick then drives Update with Unity's frame
    /// delta time; other names are ignored here.
    /// </summary>
    public override void onMessage(Neuron messageItem, Neuron resultItem)
    {
        base.onMessage(messageItem, resultItem);
        string message = messageItem.getName();
        switch (message)
        {
            case "tick":
                Update(Time.deltaTime);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Produces one sprite per character found in the font, in text order, each with line number 0.
    /// A character with no glyph is skipped with a warning and does not become previousChar, so
    /// kerning then pairs the last found glyph with the next one. charOffset is the running pen
    /// position in scaled units.
    /// </summary>
    public List<GUIFontSpriteData> CreateSpriteList(string text, float scale)
    {
        List<GUIFontSpriteData> spriteDataList = new List<GUIFontSpriteData>();
        int lineNumber = 0;
        float charOffset = 0.0f;
        GUIFontChar previousChar = null;

        foreach (char c in text)
        {
            // A UTF-16 code unit is cast to short, so code units above 32767 become negative ids.
            GUIFontChar thisChar = GetCharFromId((short)c);
            if (thisChar == null)
            {
                Debug.LogWarning("GFX - GUIFont::CreateSpriteList - the char supplied from the text sting cant be found in our font data. Char: " + c.ToString());
                continue;
            }

			// The atlas rect is normalised by dividing all four values by the page height
			// (scaleH), and y is flipped to 1 - y. For example, scaleH 256 with x 64, y 32 and
			// width 16 gives x 0.25, y 0.875 and width 0.0625.
			Rect quad = new Rect(thisChar._xCoOrd, thisChar._yCoOrd, thisChar._width, thisChar._height);
			float pageScale = 1.0f / _pFontScaleH;
			quad.x *= pageScale;
			quad.y *= pageScale;
			quad.y = 1.0f - quad.y;
			quad.width *= pageScale;
			quad.height *= pageScale;

			// Kerning is looked up on the previous glyph, keyed by this glyph's id, and shifts
			// this glyph's pen position before it is recorded. With scale 2, an amount of -1 moves
			// the glyph 2 units left.
			if(previousChar != null)
			{
				if(previousChar._kerningDictionary.ContainsKey(thisChar._charId))
				{
					charOffset += ((float)previousChar._kerningDictionary[thisChar._charId]) * scale;
				}
			}
			
			// Placement rect relative to the pen. Offsets and size are scaled, and the y offset is
			// negated so that positive font offsets go downward.
			Rect worldCoOrdinates = new Rect(
				thisChar._xOffset * scale, 
				-thisChar._yOffset * scale,
				thisChar._width * scale,
				thisChar._height * scale
			);

            // This width is xAdvance without the scale applied.
            if (c == ' ')
            {
                worldCoOrdinates.width = thisChar._xAdvance; // pump out full width for space chars to get around truncated GO mesh for rag detection
            }

            // The pen position travels separately as the Vector2, and the line number argument is
            // 0 until SeparateSpriteListIntoLines sets it. The y offset is cast to byte, so it
            // must lie in 0..255 to come through intact.
            GUIFontSpriteData spriteData = new GUIFontSpriteData(
				thisChar._charId,
				thisChar._width,
				worldCoOrdinates,
				quad,
				new Vector2(charOffset, 0.0f),
                thisChar._chnl,
				lineNumber,
				1,
                thisChar._page,
                (byte)thisChar._yOffset
				);

			spriteDataList.Add(spriteData);
			
			// Advances the pen by the scaled xAdvance; scale 2 and xAdvance 10 put the next glyph
			// 20 units further on, before any kerning.
			charOffset += thisChar._xAdvance * scale;
	
			previousChar = thisChar;
        }

        return spriteDataList;
    }

    /// <summary>
    /// True for space, hyphen, colon, semicolon, comma and full stop; the char-to-short comparison
    /// is numeric.
    /// </summary>
    private bool IsBreakCharacter(short charId)
    {
        char[] breaks = new char[] { ' ', '-', ':', ';', ',', '.' };
        foreach (char c in breaks)
        {
            if (c == charId)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Rewrites each sprite's line number and x/y in place. Lines are numbered from 1, and y steps
    /// down by lineHeight per line. Horizontal gaps come from differences between consecutive
    /// sprites' incoming x values, so the spacing and kerning from CreateSpriteList survive the
    /// relayout. Null or empty input is left as is.
    /// </summary>
    public void SeparateSpriteListIntoLines(ref List<GUIFontSpriteData> sprites, float availableWidth, float scale, float lineHeightScale, bool wordwrap)
    {
        if (sprites == null || sprites.Count == 0)
        {
            return;
        }

        int pos = 0;
        int lineNumber = 1;
        int lineBreakPos = -1;
        float xOffset = 0.0f;
        float yOffset = 0.0f;

        float worldXCoOrd = xOffset;
        // For example, lineHeight 32, scale 1 and lineHeightScale 1.5 give 48 units between lines.
        float lineHeight = ((float)_pFontLineHeight * scale * lineHeightScale);

        int count = sprites.Count;
        int last = count - 1;

        foreach (GUIFontSpriteData gfsd in sprites)
        {
            // worldXCoOrd still holds the previous sprite's incoming x, read before that sprite
            // was overwritten below, so charOffset is the original gap; for the first sprite it is
            // measured from 0.
            float charOffset = gfsd._worldCoOrds.x - worldXCoOrd;
            xOffset += charOffset;
                        
            worldXCoOrd = gfsd._worldCoOrds.x;
            
            // A newline that is not the last sprite ends the line. It keeps its own position and
            // takes the current line number, and the pen returns to x 0 one line lower. A newline
            // in the last slot falls through and is placed like any other sprite.
            if (pos != last && gfsd._charId == '\n')
            {
                gfsd._lineNumber = lineNumber;
                xOffset = 0.0f;
                yOffset -= lineHeight;
                lineNumber++;
                lineBreakPos = -1;

                pos++;
                continue;
            }
            
            // Wrapping needs a positive width, wordwrap on, a glyph whose scaled width would cross
            // the edge, and a sprite that is not the last; the last sprite never wraps.
            if (availableWidth > 0 && wordwrap && xOffset + (gfsd._charWidth * scale) > availableWidth && pos != last)
            {
                yOffset -= lineHeight;
                lineNumber++;
                xOffset = 0.0f;

                // With no space recorded on this line, a space at index 0, or a space directly
                // before this glyph, only the current glyph moves, and it starts the new line at x
                // 0.
                if (lineBreakPos == (pos - 1) || lineBreakPos <= 0)
                {
                    xOffset = 0.0f;
                }
                else
                {
                    // Otherwise the word after the last space moves down. Each sprite from space+1
                    // to just before this one shifts left by the first one's x and drops one line.
                    // E.g. space at pos 3, sprites 4 and 5 at x 40 and 50, glyph 6 at 60 with
                    // width 45 overflowing width 100: sprites 4 and 5 go to x 0 and 10, and glyph
                    // 6 lands at 10 plus its gap of 10, giving 20. The space stays on the previous
                    // line.
                    GUIFontSpriteData lastSpace = sprites[lineBreakPos + 1];
                    float lastCharStart = lastSpace._worldCoOrds.x;
                    float lineHeightChange = -(lineHeight);

                    for (int linePos = lineBreakPos + 1; linePos < pos; linePos++)
                    {
                        sprites[linePos]._lineNumber = lineNumber;
                        sprites[linePos]._worldCoOrds.y += lineHeightChange;
                        sprites[linePos]._worldCoOrds.x -= lastCharStart;

                        xOffset = sprites[linePos]._worldCoOrds.x;
                    }

                    xOffset += charOffset;
                }

                // Reset so a later wrap on this new line only considers spaces placed after it.
                lineBreakPos = -1;
            }

            gfsd._lineNumber = lineNumber;
            gfsd._worldCoOrds.x = xOffset;
            gfsd._worldCoOrds.y = yOffset;



            // Only spaces mark wrap points, and each is recorded after the space itself has been
            // placed.
            if (gfsd._charId == ' ')
            {
                lineBreakPos = pos;
            }

            pos++;
        }
    }

    public void FormatSpriteBlock(List<GUIFontSpriteData> sprites, Rect availableSpace, GUIObjectTextData.Alignment alignment, GUIObjectTextData.Anchor anchor, float scale, float lineHeightScale)
    {
        if (sprites.Count <= 0)
        {
            return;
        }

        int totalSpriteCount = sprites.Count;
        int numberOfLines = sprites[totalSpriteCount - 1]._lineNumber;
        int spritePos = 0;
        float lineHeight = ((float)_pFontLineHeight * scale * lineHeightScale);

        List<List<GUIFontSpriteData>> lines = new List<List<GUIFontSpriteData>>();
        for (int l = 1; l <= numberOfLines; l++)
        {
            List<GUIFontSpriteData> lineList = new List<GUIFontSpriteData>();

            // Takes the consecutive run of sprites that carry line number l; grouping stops at the
            // first sprite with a different number.
            for (; spritePos < totalSpriteCount && l == sprites[spritePos]._lineNumber; spritePos++)
            {
                 lineList.Add(sprites[spritePos]);
            }

            // strip off trailing line feeds
            if (lineList.Count > 0)
            {
                // Trailing newline sprites are dropped from the line list, so they neither set the
                // line width nor get shifted.
                while (lineList.Count > 0 && lineList[lineList.Count - 1]._charId == '\n')
                {
                    lineList.RemoveAt(lineList.Count - 1);
                }
            }
            lines.Add(lineList);
        }

        if (numberOfLines != lines.Count)
        {
            Debug.LogWarning("GFX - GUIFont::FormatSpriteBlock - we have a mismatch between line numbers we think we should have and actually do");
        }

        // available height in world space
        float beginHeight = availableSpace.y - sprites[0]._worldCoOrds.y + (sprites[0]._yOffset * scale);
        // beginHeight is the gap from the available top (availableSpace.y) to the first sprite's
        // top once its y offset is undone. endHeight is how far the last line's bottom, one
        // lineHeight below the last sprite, sits above the available bottom (y - height).
        float endHeight = sprites[totalSpriteCount - 1]._worldCoOrds.y + (sprites[totalSpriteCount - 1]._yOffset * scale) - lineHeight - (availableSpace.y - availableSpace.height);

        // BOTTOM subtracts endHeight and CENTRE adds (beginHeight - endHeight) / 2; any other
        // anchor adds beginHeight. E.g. beginHeight 10 and endHeight 4 give a centre shift of 3.
        float centreHeight = ((endHeight + beginHeight) * 0.5f) - endHeight;
        float heightOffset = beginHeight;

        if (anchor == GUIObjectTextData.Anchor.BOTTOM)
        {
            heightOffset = -endHeight;
        }
        else if (anchor == GUIObjectTextData.Anchor.CENTRE)
        {
            heightOffset = centreHeight;
        }

        // work out padding for each line
        for (int whichLine = 0; whichLine < numberOfLines; whichLine++)
        {
            int spritesforThisLine = lines[whichLine].Count;
            if (spritesforThisLine <= 0)
            {
                continue;
            }

            // text alignment left | centre | right
            // left = default = nothing to do
            // right = if (availableWidth > lineWidth) offset all sprites in the line by availableWidth-lineWidth

            float lineWidth = lines[whichLine][spritesforThisLine - 1]._worldCoOrds.x + lines[whichLine][spritesforThisLine - 1]._quadCoOrds.width;
            // The line width runs from 0 to the right edge of the line's last sprite (x plus quad
            // width); padding is the unused width, e.g. 200 - 120 = 80.
            float padding = availableSpace.width - lineWidth;
            float extraPadding = 0.0f;

            float xOffset = availableSpace.x;
            // CENTRE starts the line at x + width/2 - lineWidth/2 and RIGHT at x + padding; with x
            // 0, width 200 and line width 120 these are 40 and 80. Any other alignment stays at
            // availableSpace.x, since extraPadding is 0.
            if (alignment == GUIObjectTextData.Alignment.CENTRE)
            {
                float lineCentre = lineWidth * 0.5f;
                float availableArea = availableSpace.width * 0.5f;
                xOffset += availableArea - lineCentre;
            }
            else if (alignment == GUIObjectTextData.Alignment.RIGHT)
            {
                xOffset += padding;
            }
            else
            {
                xOffset -= extraPadding;
            }

            // Both offsets are added to the existing positions, so calling this twice on the same
            // list shifts the block twice.
            for (int whichSprite = 0; whichSprite < spritesforThisLine; whichSprite++)
            {
                lines[whichLine][whichSprite]._worldCoOrds.x += xOffset;
                lines[whichLine][whichSprite]._worldCoOrds.y += heightOffset;
            }
        }
    }

    /// <summary>
    /// Returns the cached glyph for an id and builds it on a cache miss by a linear search of the
    /// first chars branch. Misses are cached as null, so a missing glyph is searched for and warned
    /// about once until onChange clears the cache.
    /// </summary>
    private GUIFontChar GetCharFromId(short charId)
    {
        if (_pCashedData._charDictionary == null || !_pCashedData._charDictionary.ContainsKey(charId))
        {
            if (_pCashedData._charDictionary == null)
                Debug.LogError("GFXDEBUG WTF!!!");
            List<Neuron> charsNode = new List<Neuron>();
            _pRootFontNeuron.getChildren(NodeName(XML_NODE.CHARS), charsNode);

            if (charsNode.Count > 0)
            {
                List<Neuron> charsList = new List<Neuron>();

                charsNode[0].getChildren(NodeName(XML_NODE.CHAR), charsList);
                if (charsList.Count > 0)
                {
                    Neuron wantedCharNode = null;
                    foreach( Neuron n in charsList)
                    {
                        // Ids are compared as shorts, and the first char node with a matching id
                        // wins.
                        short thisId = (short)LookUpValueFromNode(XML_NODE.ID, typeof(short), n);
                        if (thisId == charId)
                        {
                            wantedCharNode = n;
                            break;
                        }
                    }

                    if (wantedCharNode != null)
                    {
                        GUIFontChar newChar = new GUIFontChar();

                        // Each value is unboxed with the same type it was requested as from
                        // LookUpValueFromNode; a mismatch would throw InvalidCastException.
                        // Missing fields come back as 0.
                        newChar._page = (byte)LookUpValueFromNode(XML_NODE.PAGE, typeof(byte), wantedCharNode);
                        newChar._chnl = (byte)LookUpValueFromNode(XML_NODE.CHNL, typeof(byte), wantedCharNode);
                        newChar._charId = (short)charId;

                        newChar._xOffset = (float)LookUpValueFromNode(XML_NODE.XOFFSET, typeof(float), wantedCharNode);
                        newChar._yOffset = (float)LookUpValueFromNode(XML_NODE.YOFFSET, typeof(float), wantedCharNode);
                        newChar._xCoOrd = (float)LookUpValueFromNode(XML_NODE.X, typeof(float), wantedCharNode);
                        newChar._yCoOrd = (float)LookUpValueFromNode(XML_NODE.Y, typeof(float), wantedCharNode);
                        newChar._width = (float)LookUpValueFromNode(XML_NODE.WIDTH, typeof(float), wantedCharNode);
                        newChar._height = (float)LookUpValueFromNode(XML_NODE.HEIGHT, typeof(float), wantedCharNode);
                        newChar._xAdvance = (float)LookUpValueFromNode(XML_NODE.XADVANCE, typeof(float), wantedCharNode);

						// look through kernings for char pairings
						List<Neuron> kerningList = new List<Neuron>();
						// Collects this glyph's kerning pairs from the first kernings branch,
						// keyed by the second character's id.
						_pRootFontNeuron.getChildren(NodeName(XML_NODE.KERNINGS), kerningList);
						if (kerningList.Count > 0)
						{
							List<Neuron> kPairs = new List<Neuron>();
							kerningList[0].getChildren(NodeName(XML_NODE.KERNING), kPairs);
							if (kPairs.Count > 0)
							{
								foreach( Neuron n in kPairs )
								{
									short firstId = (short)LookUpValueFromNode(XML_NODE.FIRST, typeof(short), n);
									// The scan stops at the first entry whose first id is greater,
									// so kerning entries must be sorted by first id in ascending
									// order, or later pairs are missed.
									if (firstId > charId)
									{
										break;
									}
									
									if (firstId == charId)
									{
										short secondId = (short)LookUpValueFromNode(XML_NODE.SECOND, typeof(short), n);
										sbyte kerning = (sbyte)LookUpValueFromNode(XML_NODE.AMOUNT, typeof(sbyte), n);
										// Pairs with a second id of 0 or an amount of 0 are not
										// stored. The amount is held as an sbyte, so it must lie
										// between -128 and 127, and a repeated pair keeps the last
										// amount.
										if ( secondId != 0 && kerning != 0)
										{
											newChar._kerningDictionary[secondId] = kerning;
										}
									}
								}
							}
						}

                        _pCashedData._charDictionary[charId] = newChar;
                    }
                    else
                    {
                        Debug.LogWarning("GFX - GUIFont::GetCharFromId - char requested can not be found. char: " + charId.ToString() + " Font: " + _pFontName);
                        _pCashedData._charDictionary[charId] = null;
                    }
                }
                else
                {
                    Debug.LogWarning("GFX - GUIFont::GetCharFromId - we have no chars in this font: " + _pFontName);
                    _pCashedData._charDictionary[charId] = null;
                }
            }
            else
            {
                Debug.LogError("GFX - GUIFont::GetCharFromId - cant find the chars branch of the font neuron tree");
                _pCashedData._charDictionary[charId] = null;
            }
        }

        return _pCashedData._charDictionary[charId];
    }

    /// <summary>
    /// Uses the same caching scheme as GetCharFromId, for page textures. A null texture or a
    /// missing page is cached, so loading is not retried until the cache is cleared.
    /// </summary>
    public Texture GetPageFromId(byte pageId)
    {
        if (_pCashedData._pageDictionary == null || !_pCashedData._pageDictionary.ContainsKey(pageId))
        {
            List<Neuron> pagesNode = new List<Neuron>();
			_pRootFontNeuron.getChildren(NodeName(XML_NODE.PAGES), pagesNode);

            if (pagesNode.Count > 0)
            {
                List<Neuron> pagesList = new List<Neuron>();
                pagesNode[0].getChildren(NodeName(XML_NODE.PAGE), pagesList);
                if (pagesList.Count > 0)
                {
                    Neuron wantedPageNode = null;
                    
                    foreach (Neuron n in pagesList)
                    {
                        // Page ids are read as short and compared with the byte argument.
                        short thisId = (short)LookUpValueFromNode(XML_NODE.ID, typeof(short), n);
                        if (thisId == pageId)
                        {
                            wantedPageNode = n;
                            break;
                        }
                    }

                    if (wantedPageNode != null)
                    {
                        // The extension is cut at the first dot, so "font_0.png" loads "font_0"
                        // from Resources. The value must contain a dot, since IndexOf returns -1
                        // otherwise and Remove(-1) throws.
                        string fileName = (string)LookUpValueFromNode(XML_NODE.FILE, typeof(string), wantedPageNode);
                        int pos = fileName.IndexOf(".");
                        Texture pageTexture = Resources.Load(fileName.Remove(pos), typeof(Texture)) as Texture;
                        if (pageTexture == null)
                        {
                            Debug.LogError("GFX - GUIFont::GetPageFromId - a font texture was not created successfully, is the image " + fileName.Remove(pos) + " in a resources folder? ");
                        }

                        _pCashedData._pageDictionary[pageId] = pageTexture;
                    }
                    else
                    {
                        Debug.LogWarning("GFX - GUIFont::GetPageFromId - page requested can not be found. page: " + pageId.ToString() + " Font: " + _pFontName);
                        _pCashedData._pageDictionary[pageId] = null;
                    }
                }
                else
                {
                    Debug.LogWarning("GFX - GUIFont::GetPageFromId - we have no pages in this font: " + _pFontName);
                    _pCashedData._pageDictionary[pageId] = null;
                }
            }
            else
            {
                Debug.LogError("GFX - GUIFont::GetPageFromId - cant find the pages branch of the font neuron tree");
                _pCashedData._pageDictionary[pageId] = null;
            }
        }

        return _pCashedData._pageDictionary[pageId];
    }

    /// <summary>
    /// Relays the tick to the uplink child added in LoadAndInitialise. A font loaded with uplinks
    /// disabled has no such child and does nothing. The cast throws if a child with that name is
    /// not an UplinkFacade.
    /// </summary>
    private void Update(float fTimeStep)
    {
        if (_pRootFontNeuron != null)
        {
            UplinkFacade uplink = (UplinkFacade)_pRootFontNeuron.tryGetChild(NodeName(XML_NODE.UPLINK_FACADE));
            if (uplink != null)
            {
                uplink.message("<Neuron name=\"tick\" />");
            }
        }
    }

    /// <summary>
    /// Finds the named node under parentNode, or under the root when none is given, and returns its
    /// value boxed as exactly returnType. Any failure (no root, node missing, node without a value)
    /// returns "ERROR", false or a zero of that type, with a warning unless the node is optional.
    /// An unhandled type returns a boxed int 0.
    /// </summary>
    private object LookUpValueFromNode(XML_NODE nodeName, Type returnType, Neuron parentNode = null)
    {
        bool bFailed = false;
        if (parentNode == null)
        {
            parentNode = _pRootFontNeuron;
        }

        if (parentNode == null)
        {
            Debug.LogWarning("GFX - GUIFont::LookUpValueStringFromNode() - we dont seem to have a root node, no data will be found");
            bFailed = true;
        }

        Neuron wantedNode = null;
        if (!bFailed)
        {
            wantedNode = parentNode.tryFind(NodeName(nodeName));
            if (wantedNode == null)
            {
                if (!IsOptionalNode(nodeName))
                {
                    Debug.LogWarning("GFX - GUIFont::LookUpValueStringFromNode() - cant find the node requested: " + nodeName.ToString());
                }
                bFailed = true;
            }

            // Reached only after the node was found, so wantedNode is non-null here.
            if (!bFailed && wantedNode.getValue() == null)
            {
                if (!IsOptionalNode(nodeName))
                {
                    Debug.LogWarning("GFX - GUIFont::LookUpValueStringFromNode() - node requested has no value set: " + nodeName.ToString());
                }
                bFailed = true;
            }
        }

        if (returnType == typeof(string))
        {
            return bFailed ? (object)"ERROR" : (object)wantedNode.getValue().getText();
        }
        if (returnType == typeof(bool))
        {
            return bFailed ? (object)false : (object)wantedNode.getValue().getBoolean();
        }
        if (returnType == typeof(double))
        {
            return bFailed ? (object)0.0 : (object)wantedNode.getValue().getNumber();
        }
        if (returnType == typeof(float))
        {
            return bFailed ? (object)0.0f : (object)(float)wantedNode.getValue().getNumber();
        }
        if (returnType == typeof(int))
        {
            return bFailed ? (object)0 : (object)(int)wantedNode.getValue().getNumber();
        }
        if (returnType == typeof(byte))
        {
            return bFailed ? (object)(byte)0 : (object)(byte)wantedNode.getValue().getNumber();
        }
        if (returnType == typeof(sbyte))
        {
            return bFailed ? (object)(sbyte)0 : (object)(sbyte)wantedNode.getValue().getNumber();
        }
        if (returnType == typeof(ushort))
        {
            return bFailed ? (object)(ushort)0 : (object)(ushort)wantedNode.getValue().getNumber();
        }
        if (returnType == typeof(short))
        {
            return bFailed ? (object)(short)0 : (object)(short)wantedNode.getValue().getNumber();
        }
        
		Debug.LogWarning("GFX - GUIFont::LookUpValueStringFromNode() - return type unhandled, we will need to add another clause to return statement: " + returnType.ToString());
        return 0;
    }

    /// <summary>
    /// Public read and private write; null until LoadAndInitialise parses a font, and every lookup
    /// goes through it.
    /// </summary>
    public Neuron _pRootFontNeuron
    {
        get { return _rootFontNeuron; }
        private set { _rootFontNeuron = value; }
    }
    /// <summary>
    /// Creates the cache on first access, so callers never see it null, including onChange before
    /// any lookup.
    /// </summary>
    private GUIFontCashedData _pCashedData
    {
        get
        {
            if (_cashedData == null)
            {
                _cashedData = new GUIFontCashedData();
            }
            return _cashedData;
        }
    }
    /// <summary>
    /// Each header property reads its node through the root's tryFind on first access. It keeps the
    /// boxed result, including a failure default, until onChange clears the cache.
    /// </summary>
    public bool _pFontBold
    {
        get
        {
            if (_pCashedData._fontBold == null)
            {
                _pCashedData._fontBold = LookUpValueFromNode(XML_NODE.BOLD, typeof(bool));
            }
            return (bool)_pCashedData._fontBold;
        }
    }
    public bool _pFontItalic
    {
        get
        {
            if (_pCashedData._fontItalic == null)
            {
                _pCashedData._fontItalic = LookUpValueFromNode(XML_NODE.ITALIC, typeof(bool));
            }
            return (bool)_pCashedData._fontItalic;
        }
    }
    public bool _pFontUnicode
    {
        get
        {
            if (_pCashedData._fontUnicode == null)
            {
                _pCashedData._fontUnicode = LookUpValueFromNode(XML_NODE.UNICODE, typeof(bool));
            }
            return (bool)_pCashedData._fontUnicode;
        }
    }
    public bool _pFontSmooth
    {
        get
        {
            if (_pCashedData._fontSmooth == null)
            {
                _pCashedData._fontSmooth = LookUpValueFromNode(XML_NODE.SMOOTH, typeof(bool));
            }
            return (bool)_pCashedData._fontSmooth;
        }
    }
    public bool _pFontOutline
    {
        get
        {
            if (_pCashedData._fontOutline == null)
            {
                _pCashedData._fontOutline = LookUpValueFromNode(XML_NODE.OUTLINE, typeof(bool));
            }
            return (bool)_pCashedData._fontOutline;
        }
    }
    public bool _pFontPacked
    {
        get
        {
            if (_pCashedData._fontPacked == null)
            {
                _pCashedData._fontPacked = LookUpValueFromNode(XML_NODE.PACKED, typeof(bool));
            }
            return (bool)_pCashedData._fontPacked;
        }
    }
    public int _pFontSize
    {
        get
        {
            if (_pCashedData._fontSize == null)
            {
                _pCashedData._fontSize = LookUpValueFromNode(XML_NODE.SIZE, typeof(int));
            }
            return (int)_pCashedData._fontSize;
        }
    }
    public int _pFontStretchH
    {
        get
        {
            if (_pCashedData._fontStretchH == null)
            {
                _pCashedData._fontStretchH = LookUpValueFromNode(XML_NODE.STRETCH_H, typeof(int));
            }
            return (int)_pCashedData._fontStretchH;
        }
    }
    public int _pFontLineHeight
    {
        get
        {
            if (_pCashedData._fontLineHeight == null)
            {
                _pCashedData._fontLineHeight = LookUpValueFromNode(XML_NODE.LINE_HEIGHT, typeof(int));
            }
            return (int)_pCashedData._fontLineHeight;
        }
    }
    public int _pFontBase
    {
        get
        {
            if (_pCashedData._fontBase == null)
            {
                _pCashedData._fontBase = LookUpValueFromNode(XML_NODE.BASE, typeof(int));
            }
            return (int)_pCashedData._fontBase;
        }
    }
    public int _pFontScaleW
    {
        get
        {
            if (_pCashedData._fontScaleW == null)
            {
                _pCashedData._fontScaleW = LookUpValueFromNode(XML_NODE.SCALE_W, typeof(int));
            }
            return (int)_pCashedData._fontScaleW;
        }
    }
    public int _pFontScaleH
    {
        get
        {
            if (_pCashedData._fontScaleH == null)
            {
                _pCashedData._fontScaleH = LookUpValueFromNode(XML_NODE.SCALE_H, typeof(int));
            }
            return (int)_pCashedData._fontScaleH;
        }
    }
    /// <summary>
    /// Reads the node named pages as an int; this is the same name GetPageFromId uses for the page
    /// container.
    /// </summary>
    public int _pFontPages
    {
        get
        {
            if (_pCashedData._fontPages == null)
            {
                _pCashedData._fontPages = LookUpValueFromNode(XML_NODE.PAGES, typeof(int));
            }
            return (int)_pCashedData._fontPages;
        }
    }
    public int _pFontAlphaChnl
    {
        get
        {
            if (_pCashedData._fontAlphaChnl == null)
            {
                _pCashedData._fontAlphaChnl = LookUpValueFromNode(XML_NODE.ALPHA_CHNL, typeof(int));
            }
            return (int)_pCashedData._fontAlphaChnl;
        }
    }
    public int _pFontRedChnl
    {
        get
        {
            if (_pCashedData._fontRedChnl == null)
            {
                _pCashedData._fontRedChnl = LookUpValueFromNode(XML_NODE.RED_CHNL, typeof(int));
            }
            return (int)_pCashedData._fontRedChnl;
        }
    }
    public int _pFontGreenChnl
    {
        get
        {
            if (_pCashedData._fontGreenChnl == null)
            {
                _pCashedData._fontGreenChnl = LookUpValueFromNode(XML_NODE.GREEN_CHNL, typeof(int));
            }
            return (int)_pCashedData._fontGreenChnl;
        }
    }
    public int _pFontBlueChnl
    {
        get
        {
            if (_pCashedData._fontBlueChnl == null)
            {
                _pCashedData._fontBlueChnl = LookUpValueFromNode(XML_NODE.BLUE_CHNL, typeof(int));
            }
            return (int)_pCashedData._fontBlueChnl;
        }
    }
    public int _pFontCharCount
    {
        get
        {
            if (_pCashedData._fontCharCount == null)
            {
                _pCashedData._fontCharCount = LookUpValueFromNode(XML_NODE.COUNT, typeof(int));
            }
            return (int)_pCashedData._fontCharCount;
        }
    }
    /// <summary>
    /// The Neuron's own name, used in log messages; the face name from the XML comes from
    /// _pFontFace instead.
    /// </summary>
    public string _pFontName
    {
        get { return getName(); }
    }
    public string _pFontFace
    {
        get
        {
            // The face name is cached in the _fontName slot, and a failed lookup caches "ERROR".
            if (_pCashedData._fontName == null)
            {
                _pCashedData._fontName = (string)LookUpValueFromNode(XML_NODE.FACE, typeof(string));
            }
            return _pCashedData._fontName;
        }
    }
    public string _pFontCharset
    {
        get
        {
            if (_pCashedData._fontCharset == null)
            {
                _pCashedData._fontCharset = (string)LookUpValueFromNode(XML_NODE.CHARSET, typeof(string));
            }
            return _pCashedData._fontCharset;
        }
    }
    /// <summary>
    /// DISTANCE is the one optional node, so a font without it reads false with no warning.
    /// </summary>
    public bool _pFontDistance
    {
        get
        {
            if (_pCashedData._fontDistance == null)
            {
                _pCashedData._fontDistance = LookUpValueFromNode(XML_NODE.DISTANCE, typeof(bool));
            }
            return (bool)_pCashedData._fontDistance;
        }
    }

    /// <summary>
    /// Returns the XML name for a node, or "ERROR" when the index is out of range or the name
    /// table's length does not match the enum count.
    /// </summary>
    internal static string NodeName(XML_NODE nodeName)
    {
        int index = (int)nodeName;
        if (index >= 0 && index < (int)XML_NODE.NUM_NODENAMES && _nodeName.Length == (int)XML_NODE.NUM_NODENAMES) 
        {
            return _nodeName[index];
        }
        Debug.LogError("GFX - GUIFont::NodeName - the index passed for a name was invalid, or we have a data mismatch, returning error string. Node: " + nodeName.ToString());
        return "ERROR";
    }
}


/// <summary>
/// Holds one glyph's metrics as read from the font XML, in font pixel units, plus kerning amounts
/// keyed by the id of the character that follows it.
/// </summary>
internal class GUIFontChar
{
    internal byte _page;
    internal byte _chnl;
    internal short _charId;
    internal float _xOffset;
    internal float _yOffset;
    internal float _xCoOrd;
    internal float _yCoOrd;
    internal float _width;
    internal float _height;
    internal float _xAdvance;
	/// <summary>
	/// Keyed by the following character's id; GetCharFromId stores only non-zero amounts.
	/// </summary>
	internal Dictionary<short, sbyte> _kerningDictionary;

    internal GUIFontChar()
    {
		// Created before InitialiseData, because that method clears it.
		_kerningDictionary = new Dictionary<short, sbyte>();
        InitialiseData();
    }

    /// <summary>
    /// Zeroes every metric and empties the kerning pairs, keeping the same dictionary instance.
    /// </summary>
    internal void InitialiseData()
    {
        _page = 0;
        _chnl = 0;
        _charId = 0;
        _xOffset = 0;
        _yOffset = 0;
        _xCoOrd = 0;
        _yCoOrd = 0;
        _width = 0;
        _height = 0;
        _xAdvance = 0;
		_kerningDictionary.Clear();
    }
	
	/// <summary>
	/// True only when at least one kerning pair was stored.
	/// </summary>
	internal bool HasKerningPairs()
	{
		return (_kerningDictionary != null && _kerningDictionary.Count > 0);
	}
}
