using System;
using UnityEngine;

/// <summary>
/// A utility class to encapsulate multiple fonts.
/// </summary>
public class FontPack : MonoBehaviour
{

  /// <summary>
  /// Font sets, each identified by the name of the set.
  /// </summary>
  public FontSet[] fontsets;
}

/// <summary>
/// Wrapper around a named font.
/// </summary>
[Serializable]
public class FontSet
{
  /// <summary>
  /// The key used to pick this font out of the pack.
  /// </summary>
  public string     name;
  public TextAsset  font;
}
