/*
 * In edit mode only, builds the TorroNor layout, render and localisation facades from XML strings,
 * then collects the child screens and shows only the selected one. CreateLayout needs at least one
 * font and a GuiCamera carrying GUIEd_Camera, whose size becomes the layout's screen size. OnGUI
 * watches for a changed currentScreen, a resize, or a child object with no built _object. When one
 * is found, it rebuilds everything on the next Repaint event.
 */
using System.Collections.Generic;
using UnityEngine;
using TorroNor;




[ExecuteInEditMode()]
public class GUIEd_Layout : MonoBehaviour
{
  public Camera GuiCamera;
  private GUILayoutFacade _facade = null;
  public FontPack[] fonts;
  public string currentLanguage = "EN_UK";
  public string localisationXML = "http://localisation.example/screens.xml";
  public int currentScreen = 0;
  /// <summary>
  /// Holds the last screen index acted on; when it differs from currentScreen, UpdateNodeValues
  /// switches screens.
  /// </summary>
  private int _currentScreen = 0;
  public List<GUIEd_Screen> screens;
  public string[] screenNames;
  public bool refresh;
  public bool dirtyObject = false;

  private string _currentLanguage;
	
	void Start()
  {
	if ( Application.isPlaying )
		return;
	
    _currentScreen = currentScreen;
    _currentLanguage = currentLanguage;
    Refresh();
  }
	
  public void Refresh()
  {
	if ( Application.isPlaying )
		return;
	
    CreateLayout();
  }

  private void CreateLayout()
  {
    if (fonts == null || fonts.Length == 0)
    {
      Debug.LogError("Cannot create a ui layout facade with no fonts!");
      return;
    }

    GUIEd_Camera camera = GuiCamera.GetComponent<GUIEd_Camera>();

    Debug.Log("Creating layout: (" + camera.Width + ", " + camera.Height + ")");

    if (Facades<GUILayoutFacade>.Instance != null)
    {
      Debug.Log("Overwriting old facade");
    }

    // Some state will be left over, because this isn't coordinated with GUIInputControlExtension
    TorroNorApplicationBinder.StaticInitialise(fonts);

    // The first font becomes the default, and each font is registered under its own name.
    string layoutXml = string.Format("<GUILayoutFacade name=\"guiLayoutFacade\" debugMaterial=\"Materials/Debug/DebugRender\"><node name=\"root\"/>" +
      "<node name=\"fonts\" default=\"{0}\">", fonts[0].name);
    foreach (var f in fonts)
    {
      layoutXml += string.Format("<GUIFont name=\"{0}\" value=\"{0}\"/>", f.name);
    }
    layoutXml += "</node></GUILayoutFacade>";

    _facade = Neuron.generate(layoutXml) as GUILayoutFacade;
	
	// Initialise commands are executed after the input facade is registered
	_facade.message( "<node name=\"initialise\"/>" );
	
    Neuron.generate("<GUIRenderFacade name=\"guiRenderFacade\"><node name=\"guiCameras\" guiCamStartDepth=\"10\"/></GUIRenderFacade>");

    // Last because this is what the rest of the UI checks against
    Facades<GUILayoutFacade>.Register(_facade);

    // Once the commands have been executed, set the screen dimensions. This also prevents any
    // Pixel based openings being generated at run time, as they won't be created until screens are
    // built during play mode.
    Facades<GUILayoutFacade>.Instance.SetScreenDimensions(camera.Width, camera.Height);

    LocalisationFacade.StaticInitialise(currentLanguage);
    string lf = "<LocalisationFacade name=\"localisationFacade\">";
    lf = lf + "<node name=\"currentLanguage\" value=\"" + currentLanguage + "\" />";
    lf += "<node name=\"useWarnings\" value=\"false\" />";
    lf += "<node name=\"useDoubleText\" value=\"false\" />";
    lf = lf + "<xml name=\"localisationXML\" value=\"" + localisationXML + "\" create=\"self\" " +
      "nodesAsNames=\"true\"/>";
    lf += "</LocalisationFacade>";
    Neuron.generate(lf);

    // Find, activate and refresh children
    int n = this.transform.childCount;
    // Only children with a GUIEd_Screen are collected, in child order, so screen indices count
    // screens rather than all children.
    screens.Clear();
    int i = 0;
    for (i = 0; i < n; ++i)
    {
      GameObject obj = this.transform.GetChild(i).gameObject;
      GUIEd_Screen screen = obj.GetComponent<GUIEd_Screen>();
      if (screen != null)
      {
        screens.Add(screen);
      }
    }

    // Reset names
    if (screens.Count > 0)
    {
      i = 0;
      screenNames = new string[screens.Count];
      foreach (GUIEd_Screen s in screens)
      {
        screenNames[i++] = s.name;
      }
    }
    else
    {
      // A placeholder entry keeps the name list non-empty when there are no screens.
      screenNames = new string[] { "no screens" };
    }
    // Reset active state
    i = 0;
    foreach (GUIEd_Screen s in screens)
    {
      // The test uses _currentScreen, not currentScreen. For example, with three screens and index
      // 1, the second screen is activated and refreshed and the others are deactivated.
      if (i == _currentScreen)
      {
        s.gameObject.SetActiveRecursively(true);
        s.Refresh();
      }
      else
      {
        s.gameObject.SetActiveRecursively(false);
      }
      ++i;
    }

    GetLanguages();
  }

  /// <summary>
  /// Sets active states for the chosen screen and returns it, or null if the index is out of range;
  /// the Refresh that follows rebuilds the layout in edit mode.
  /// </summary>
  public GUIEd_Screen OnChangeScreen()
  {
    int i = 0;
    GUIEd_Screen newScreen = null;
    foreach (GUIEd_Screen s in screens)
    {
      s.gameObject.SetActiveRecursively(i == _currentScreen);
      if (i == _currentScreen) newScreen = s;
      ++i;
    }
    Refresh();
    return newScreen;
  }
	
	/// <summary>
	/// Splits the '|'-separated Languages metadata into entries, so "EN_UK|FR_FR" gives two. If the
	/// facade, the metadata or its text is missing, it returns a single placeholder string instead.
	/// </summary>
	public string[] GetLanguages()
	{
		if ( Facades<LocalisationFacade>.Instance != null )
		{		
			Neuron metadata = Facades<LocalisationFacade>.Instance.GetMetadata( "Languages", "list" );
			if ( metadata != null )
			{
				string languages = metadata.Text;
				if ( languages != null )
				{
					return languages.Split( '|' );
				}
				else
				{
					return new string[] { "language list empty" };
				}
			}
            else
            {
                Debug.Log(
                    Facades<LocalisationFacade>.Instance.serialize(Neuron.SerializationFormatting.PreserveWhitespace));
				return new string[] { "no languages list" };
            }            
		}                
		
		return new string[] { "loading languages..." };
	}

  private void UpdateNodeValues()
  {
    if (_facade == null)
      return;

    if (_currentScreen != currentScreen)
    {
      _currentScreen = currentScreen;
      OnChangeScreen();
    }
  }
  
  /// <summary>
  /// Screen size seen at the last OnGUI call. Both start at 0, so the first OnGUI counts as a
  /// resize.
  /// </summary>
  private float prevScreenWidth;
  private float prevScreenHeight;
  /// <summary>
  /// Time of the last size change; infinity means no refresh is pending.
  /// </summary>
  private float lastResizeTime = float.PositiveInfinity;

  private const float REFRESH_AFTER_RESIZE_DELAY = 1;

  private void OnGUI()
  {
	if( Application.isPlaying == false )
	{
		UpdateNodeValues();
	
	    if (prevScreenWidth != Screen.width || prevScreenHeight != Screen.height)
	    {
	      // Each further size change restarts the wait, so a drag-resize produces one refresh,
	      // about a second after it stops.
	      lastResizeTime = Time.realtimeSinceStartup;
	      prevScreenWidth = Screen.width;
	      prevScreenHeight = Screen.height;
	    }
	
	    // For example, a change at 5.0 s sets refresh on the first OnGUI call after 6.0 s.
	    if (Time.realtimeSinceStartup > lastResizeTime + REFRESH_AFTER_RESIZE_DELAY)
	    {
	      lastResizeTime = float.PositiveInfinity;
	      refresh = true;
	    }
	
	    // A child GUIEd_Object without a built object also forces a rebuild.
	    if (GetComponentInChildren<GUIEd_Object>() &&
		    GetComponentInChildren<GUIEd_Object>()._object == null)
	    {
	      refresh = true;
	    }
		
	    // Rebuilding only on Repaint limits it to once per frame rather than once per GUI event;
	    // dirtyObject records that a rebuild happened.
	    if (refresh && Event.current.type == EventType.Repaint)
	    {
	      Refresh();
	      refresh = false;
	      dirtyObject = true;
	    }
	}
  }
}
