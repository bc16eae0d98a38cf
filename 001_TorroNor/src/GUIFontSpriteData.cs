/*
 * Holds the layout record for one placed font glyph: its character id and width, quad and UV
 * rectangles, world position, texture page and channel, its line and position in the text, and an
 * optional GameObject.
 */
using UnityEngine;

public class GUIFontSpriteData
{
    #region Publics
    public int _charNumber;
    public int _lineNumber;
    public byte _pageNumber;
    public byte _channelNumber;
    public float _yOffset;
    public Rect _uvCoOrds;
    public Rect _quadCoOrds;
    public short _charId;
    public float _charWidth;
    public Vector2 _worldCoOrds;
    public GameObject _gameObject;
    public Rect _glyphRectWorld;
    public Rect _glyphRectScreen;
	#endregion

    #region Public Constructors
    internal GUIFontSpriteData()
    {
        _charNumber = 0;
        _lineNumber = 0;
        _pageNumber = 0;
        _channelNumber = 0;
        _yOffset = 0.0f;
        _uvCoOrds.Set(0, 0, 0, 0);
        _quadCoOrds.Set(0, 0, 0, 0);
        // -1 marks a record with no character assigned, while every other field starts at zero.
        _charId = -1;
        _charWidth = 0;
        _worldCoOrds.Set(0, 0);
        _gameObject = null;
    }

    /// <summary>
    /// Copies the arguments straight into the fields; _gameObject starts null, and the two glyph
    /// rectangles keep their zero defaults.
    /// </summary>
    public GUIFontSpriteData(short charId, float charWidth, Rect quadCoOrds, Rect uvCoOrds, Vector2 worldCoOrds, byte channelNum, int charNum = 0, int lineNum = 0, byte pageNum = 0, byte yOffset = 0)
    {
        _charNumber = charNum;
        _lineNumber = lineNum;
        _pageNumber = pageNum;
        _channelNumber = channelNum;
        _uvCoOrds = uvCoOrds;
        _quadCoOrds = quadCoOrds;
        _charId = charId;
        _charWidth = charWidth;
        _worldCoOrds = worldCoOrds;
        _gameObject = null;
    }
	#endregion
}
