/*
 * A MonoBehaviour that runs in both edit and play mode and turns its inspector fields into a
 * GUIScreenDock Neuron built from dock markup. Refresh rebuilds that dock, refreshes each
 * GUIEd_Object found beneath this transform with the GUI camera, and then applies isActive. In
 * play mode, Start does this once and registers the dock with the layout facade, and Awake keeps
 * the component across scene loads. The camera comes from the render facade when playing and from
 * the parent GUIEd_Layout in the editor. Static helpers map a top-left-origin normalized rect into
 * the camera's world space and draw it as gizmo lines.
 */
using UnityEngine;
using System.Linq;

[ExecuteInEditMode]
public class GUIEd_Screen : MonoBehaviour
{
    public bool overlay = false;
    public bool modal = false;

    public bool isActive = true;
    public bool interactive = true;
    public string localisationRoot = string.Empty;

    /// <summary>
    /// This is not serialized, so it is null after a reload until Refresh builds it again. In edit
    /// mode Start returns early, so no screen gizmo is drawn until Refresh is called.
    /// </summary>
    [System.NonSerialized]
    public GUIScreenDock _object = null;
    
    private Camera _guiCamera = null;

    public void Awake()
    {
        if (Application.isPlaying)
        {
            DontDestroyOnLoad(this);
        }
    }

    private void Start()
    {
        if (!Application.isPlaying)
        {
            return;
        }

        Refresh();

        // make sure the screen has been added to the facade
        Facades<GUILayoutFacade>.Instance.AddScreenDock(_object);
    }

    public Camera GuiCamera
    {
        get
        {
            // The camera is cached once found. In the editor, a missing parent or GUIEd_Layout
            // returns null without caching, so the lookup is retried on the next call.
            if (_guiCamera == null)
            {
                if (Application.isPlaying)
                {
                    _guiCamera = Facades<GUIRenderFacade>.Instance.GetCamera("gui00");
                }
                else
                {
                    if (transform.parent == null)
                    {
                        return null;
                    }

                    GUIEd_Layout layout = transform.parent.GetComponent<GUIEd_Layout>();
                    if (layout == null)
                    {
                        return null;
                    }

                    _guiCamera = layout.GuiCamera;
                }
            }

            return _guiCamera;
        }
    }

    public void Refresh()
    {
        // Each call generates a new dock from the current field values and replaces _object.
        CreateObject();  // create the screen object

        // get the camera to refresh with
        Camera camera = GuiCamera;

        // refresh all children on the screen
        GUIEd_Object[] children = transform.GetComponentsInChildren<GUIEd_Object>()
            .ToArray();

        if (children != null && children.Length > 0)
        {
            foreach (GUIEd_Object child in children)
            {
                child.Refresh(camera);
            }
        }

        // This runs last so it acts on the dock just created.
        RefreshActive();
    }

    private void CreateObject()
    {
        // Booleans become "true" or "false", and the "(Clone)" suffix that Unity adds to
        // instantiated objects is removed so clones get the same dock name.
        string xml = string.Format(
            "<dock " +
            "name=\"{0}\" isActive=\"{1}\" overlay=\"{2}\" modal=\"{3}\" interactive=\"{4}\" localisationRoot=\"{5}\">" +
            "</dock>",
            name.Replace("(Clone)", string.Empty), 
            isActive.ToString().ToLower(), 
            overlay.ToString().ToLower(),
            modal.ToString().ToLower(),
            interactive.ToString().ToLower(),
            localisationRoot
        );

        _object = TorroNor.Neuron.generate(xml) as GUIScreenDock;
        _object.MonoScreen = this;  // assign this script to the screen for localisation purposes
    }

    /// <summary>
    /// Sets a screen to be active
    /// </summary>
    private void RefreshActive()
    {
        Debug.Log("Setting screen " + _object.getName() + " to active state: " + isActive);

        _object.active = isActive;
    }

    #region Visualisation

    public enum EditorDrawStyle
    {
        Box,
        BoxCross,
        Text,
        Screen
    };

    private void OnDrawGizmos()
    { 
        if (transform.parent == null)
            return;

        Camera guiCamera = GuiCamera;
        if (guiCamera == null)
            return;

        if (_object != null)
        {
            DrawGizmos(guiCamera, _object.GetNormalizedScreenRect(ScreenSpace.TLOrigin), Color.red, EditorDrawStyle.Screen);
        }
    }

    public static Rect GetWorldSpaceRectFromCamera(Camera camera, Rect rect)
    {
        if (camera == null)
        {
            return Rect.MinMaxRect(0, 0, 0, 0);
        }

        // The orthographic size is half the view height. For example, size 5 and aspect 2 give a
        // 20 by 10 view whose top-left is (-10, 5), so rect (0.25, 0.5, 0.5, 0.2) maps to x -5,
        // top 0 and size 10 by 2.
        float camHeight = camera.orthographicSize * 2f;
        float camWidth = camHeight * camera.aspect;
        Vector2 worldRect = new Vector2(-(camWidth * 0.5f), camHeight * 0.5f);
        rect.x = worldRect.x + (rect.x * camWidth);
        rect.y = worldRect.y - (rect.y * camHeight);
        camWidth *= rect.width;
        camHeight *= rect.height;

        // y moves from the top edge to the bottom because world y grows upward, so the example
        // becomes (-5, -2, 10, 2).
        rect.Set(rect.x, rect.y - camHeight, camWidth, camHeight);
        return rect;
    }

    public static void DrawGizmos(Camera camera, Rect bounds, Color color, EditorDrawStyle drawStyle)
    {
        if (camera == null)
        {
            return;
        }

        // Text outlines get half the alpha, and every other style gets three quarters.
        if (drawStyle == EditorDrawStyle.Text)
        {
            color.a *= 0.5f;
        }
        else
        {
            color.a *= 0.75f;
        }

        Rect rect = GetWorldSpaceRectFromCamera(camera, bounds);

        Gizmos.color = color;
        Vector3 tl, br, tr, bl;

        // In Screen style, the yMin and xMax edges are pulled in by one world unit.
        if (drawStyle == EditorDrawStyle.Screen)
        {
            tl = new Vector3(rect.xMin, rect.yMin + 1f, 0.0f);
            br = new Vector3(rect.xMax - 1f, rect.yMax, 0.0f);
            tr = new Vector3(rect.xMax - 1f, rect.yMin + 1f, 0.0f);
            bl = new Vector3(rect.xMin, rect.yMax, 0.0f);
        }
        else
        {
            tl = new Vector3(rect.xMin, rect.yMin, 0.0f);
            br = new Vector3(rect.xMax, rect.yMax, 0.0f);
            tr = new Vector3(rect.xMax, rect.yMin, 0.0f);
            bl = new Vector3(rect.xMin, rect.yMax, 0.0f);
        }

        Gizmos.DrawLine(tl, tr);
        Gizmos.DrawLine(tr, br);
        Gizmos.DrawLine(br, bl);
        Gizmos.DrawLine(bl, tl);

        if (drawStyle == EditorDrawStyle.BoxCross)
        {
            color.a *= 0.5f;

            // This draws two diagonals, each 18 units wide and tall, through the centre. With
            // centre (0, 0), the first runs from (-9, -9) to (9, 9), and swapping the x offsets
            // gives (9, -9) to (-9, 9).
            Vector3 centre = (tl + br) * 0.5f;
            Vector3 size = new Vector3(9f, 9f, 0.0f);
            Vector3 p1 = centre - size;
            Vector3 p2 = centre + size;

            Gizmos.DrawLine(p1, p2);
            p1.x += size.x * 2f;
            p2.x -= size.x * 2f;
            Gizmos.DrawLine(p1, p2);
        }
    }

    #endregion
}
