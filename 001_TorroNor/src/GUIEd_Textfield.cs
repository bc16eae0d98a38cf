/*
 * An editable text field over a GUIEd_Object. Hover and selection recolour the label's corners and
 * swap its text. While entry is active, Update reads typed characters and mouse clicks, and OnGUI
 * handles the arrow and Delete keys. Text reads and writes selectedState.text, and the carat index
 * points into that string; EndEntry copies it into deselectedState and fires onEnterText. Start
 * must run before the other methods, since it caches the component and the original texts that
 * Clear restores.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using TorroNor;




/// <summary>
/// Holds one visual state: colours for the label's four corners, the label text and the carat
/// animation name.
/// </summary>
[Serializable]
public class TextFieldState
{
  public Color topLeft;
  public Color topRight;
  public Color bottomRight;
  public Color bottomLeft;
  public string text;
  public string caratAnimationName;
}




[RequireComponent(typeof(GUIEd_Object))]
public class GUIEd_Textfield : MonoBehaviour
{
  public TextfieldType type = TextfieldType.AlphaNumeric;
  public TextFieldState deselectedState;
  public TextFieldState selectedState;
  public int maxTextLength = 128;
  public SignalSender onEnterText;

  private GUIEd_Object _object = null;
  private bool _enteringText = false;
  private int _caratPosition = 0;
  private string _originalDeselectedText;
  private string _originalSelectedText;

  internal enum ClickEvent
  {
    None,
    ClickInside,
    ClickOutside
  }
  
  private void Start()
  {
    _object = GetComponent<GUIEd_Object>();
    _enteringText = false;
    _originalDeselectedText = deselectedState.text;
    _originalSelectedText = selectedState.text;
  }

  public void Clear()
  {
    deselectedState.text = _originalDeselectedText;
    // Writing through Text changes the label only during entry. The carat is then placed after the
    // last character.
    Text = _originalSelectedText;
    _caratPosition = Text.Length;
    ApplyState(deselectedState);
    ApplyTextState(deselectedState);
  }

  /// <summary>
  /// Each access resolves the chain again: GUIEd_Object._object, its "Text" child label, then that
  /// label's "Carat" child.
  /// </summary>
  private GUIObject guiObject
  {
    get { return _object._object; }
  }

  private GUIObject guiLabel
  {
    get
    {
      return guiObject.getChild("Text") as GUIObject;
    }
  }

  private GUIObject guiCarat
  {
    get
    {
      return guiLabel.getChild("Carat") as GUIObject;
    }
  }
    
  public string Text
  {
    get { return selectedState.text; }
    set 
    { 
      selectedState.text = value;
      // Outside entry the label shows the deselected text, so only the stored value changes.
      if (_enteringText)
        guiLabel.guiText = value;
    }
  }

  private void ApplyState(TextFieldState state)
  {
    guiLabel.vertexColours.topLeft.color = state.topLeft;
    guiLabel.vertexColours.topRight.color = state.topRight;
    guiLabel.vertexColours.bottomLeft.color = state.bottomLeft;
    guiLabel.vertexColours.bottomRight.color = state.bottomRight;
  }

  private void ApplyTextState(TextFieldState state)
  {
    guiLabel.guiText = state.text;
    // The carat animation cross-fades only if the carat object has an Animation component.
    if (guiCarat.monoObject.animation)
      guiCarat.monoObject.animation.CrossFade(state.caratAnimationName);
  }
  
  public void OnOver()
  {
    if (_enteringText)
      return;
    ApplyState(selectedState);
  }

  public void OnLeave()
  {
    if (_enteringText)
      return;
    ApplyState(deselectedState);
  }

  /// <summary>
  /// Applies the selected colours and text, then turns entry on; a repeated call during entry does
  /// nothing.
  /// </summary>
  public void BeginEntry()
  {
    if (_enteringText)
      return;
    ApplyState(selectedState);
    ApplyTextState(selectedState);
    _enteringText = true;
  }

  private void EndEntry()
  {
    if (!_enteringText)
      return;
    deselectedState.text = selectedState.text;
    ApplyState(deselectedState);
    ApplyTextState(deselectedState);
    _enteringText = false;
    // onEnterText receives this field, so its handlers can read Text.
    onEnterText.SendSignals(this);
  }
  
  private void Update()
  {
    if (!_enteringText)
      return;
    
    // A held mouse button outside the field ends entry; inside, it repositions the carat.
    switch (CheckMouse())
    {
      case ClickEvent.ClickOutside:
        EndEntry();
        break;
      case ClickEvent.ClickInside:
        MoveCaratByMousePosition();
        break;
      default:
        break;
    }

    if (Input.anyKey)
    {
      foreach (char c in Input.inputString)
      {
        // Enter ends entry and returns at once, so any characters after it in this frame's input
        // are dropped.
        if (c == '\n' || c == '\r')
        {
          EndEntry();
          return;
        }
        if (c == '\b')
        {
          // Backspace removes the character before the carat: "abc" with the carat at 2 becomes
          // "ac" with the carat at 1.
          if (Text.Length > 0 && _caratPosition > 0)
          {
            Text = Text.Substring(0, _caratPosition - 1) + Text.Substring(_caratPosition, Text.Length - _caratPosition);
            --_caratPosition;
          }
        }
        else
        {
          // Inserts at the carat when under maxTextLength and allowed by type: "ac" with the carat
          // at 1, typing 'b', gives "abc" with the carat at 2.
          if (Text.Length < maxTextLength && IsLegalCharacter(c))
          {
            Text = Text.Substring(0, _caratPosition) + TransformCharacter(c) + Text.Substring(_caratPosition, Text.Length - _caratPosition);
            ++_caratPosition;
          }
        }
      }
      MoveCarat(_caratPosition);
    }
  }

  private void OnGUI()
  {
    if (!_enteringText)
      return;
    
    // Arrow and Delete keys are read from GUI events because Input.inputString carries only
    // characters.
    if (Event.current.type == EventType.KeyDown)
    {
      if (Event.current.keyCode == KeyCode.LeftArrow)
      {
        if (_caratPosition > 0)
        {
          --_caratPosition;
          MoveCarat(_caratPosition);
        }
      }
      else if (Event.current.keyCode == KeyCode.RightArrow)
      {
        if (_caratPosition < Text.Length)
        {
          ++_caratPosition;
          MoveCarat(_caratPosition);
        }
      }
      else if (Event.current.keyCode == KeyCode.Delete)
      {
        if (_caratPosition < Text.Length)
        {
          // Delete removes the character after the carat without moving it: "abc" with the carat
          // at 1 becomes "ac".
          Text = Text.Substring(0, _caratPosition) + Text.Substring(_caratPosition + 1, Text.Length - _caratPosition - 1);
        }
      }
    }
  }

  private void MoveCaratByMousePosition()
  {
    var obj = guiLabel;
    Rect r = obj.screenBounds;
    Vector2 objPos = new Vector2(r.x, r.y);
    Vector2 mousePos = (Vector2)Input.mousePosition - objPos;
    int index = 0;
    for (int i = 0; i < Text.Length; ++i)
    {
      var v = obj.GetCharacterPosition(i);
      if (v.x > mousePos.x)
      {
        index = i;
        break;
      }
    }
    index = Text.Length;
    _caratPosition = index;
    MoveCarat(_caratPosition);
  }

  /// <summary>
  /// Sets the carat's x offset within the label. With empty text it follows the label alignment: 0,
  /// half the width, or the full width. Otherwise it uses the character position at that index,
  /// plus that index's width when the index is at or past the end.
  /// </summary>
  public void MoveCarat(int position)
  {
    var carat = guiCarat;
    var label = guiLabel;
    if (Text.Length == 0)
    {
      switch (label.textData.alignment)
      {
        case GUIObjectTextData.Alignment.LEFT:
          carat.bounds.xoffset = 0;
          break;
        case GUIObjectTextData.Alignment.RIGHT:
          carat.bounds.xoffset = label.bounds.width;
          break;
        case GUIObjectTextData.Alignment.CENTRE:
          carat.bounds.xoffset = label.bounds.width / 2.0f;
          break;
        default:
          carat.bounds.xoffset = 0;
          break;
      }
    }
    else
    {
      Vector2 vPos = label.GetCharacterPosition(position);
      if (position >= Text.Length)
        vPos.x += label.GetCharacterWidth(position);
      carat.bounds.xoffset = vPos.x;
    }
  }

  private bool IsLegalCharacter(char c)
  {
    switch (type)
    {
      case TextfieldType.AlphaNumeric: 
      case TextfieldType.AlphaNumericCaps:
        return true;
      case TextfieldType.Numeric:
        // Numeric accepts only a single character matching [0-9]; the other types accept any
        // character.
        return new Regex("[0-9]").IsMatch(c.ToString());
    }
    return true;
  }

  private string TransformCharacter(char c)
  {
    switch (type)
    {
      case TextfieldType.AlphaNumeric:
      case TextfieldType.Numeric:
        return c.ToString();
      case TextfieldType.AlphaNumericCaps:
        return c.ToString().ToUpper();
    }
    return c.ToString();
  }

  private ClickEvent CheckMouse()
  {
    if (Input.GetMouseButton(0))
    {
      Vector2 mousePos = Input.mousePosition;
      // Input.mousePosition counts y from the bottom, so it is flipped to count from the top
      // before the screenBounds test.
      mousePos.y = Screen.height - mousePos.y;
      if (guiObject.screenBounds.Contains(mousePos))
        return ClickEvent.ClickInside;
      else
        return ClickEvent.ClickOutside;
    }
    else
      return ClickEvent.None;
  }

  public enum TextfieldType
  {
    AlphaNumeric,
    AlphaNumericCaps,
    Numeric
  }
}
