/*
 * Configures the attached camera as an orthographic GUI camera on Awake and again on every OnGUI
 * call, so its settings follow the current screen size. Width and Height return the screen size
 * read at the last Refresh. With bakeCamera set, it renders the GUIBake layer into bakeTarget.
 */
using UnityEngine;




[ExecuteInEditMode()]
public class GUIEd_Camera : MonoBehaviour
{
  public bool bakeCamera = false;
  public Rect pixelRect;
  public RenderTexture bakeTarget;

  private float _screenWidth;
  private float _screenHeight;

  
  private void Awake()
  {
    Refresh();
  }

  private void OnGUI()
  {
    Refresh();
  }

  public float Width
  {
    get { return _screenWidth; }
  }

  public float Height
  {
    get { return _screenHeight; }
  }
  
  public void Refresh()
  {
    _screenWidth = Screen.width;
    _screenHeight = Screen.height;
    
    // Camera setup
    if (bakeCamera)
    {
      camera.cullingMask = 1 << LayerMask.NameToLayer("GUIBake");
      camera.pixelRect = pixelRect;
      camera.targetTexture = bakeTarget;
    }
    else
    {
      camera.cullingMask = 1 << LayerMask.NameToLayer("GUI");
    }
    
    camera.orthographic = true;
    // Half the screen height makes one world unit equal one pixel, so a 768-pixel-high screen
    // gives a size of 384.
    camera.orthographicSize = _screenHeight * 0.5f;
    camera.depth = 10.0f;
    camera.clearFlags = CameraClearFlags.Depth;
    camera.nearClipPlane = 0.0f;
    camera.farClipPlane = 2.0f + 100f; // Because we can only have 100 screens/layers for now
    camera.rect = new Rect(0, 0, 1, 1); 
    camera.backgroundColor = Color.clear;
    camera.transform.position = new Vector3(0, 0, -1);
  }
}
