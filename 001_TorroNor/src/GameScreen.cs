/*
 * Controls the in-game HUD. Awake looks up its buttons, timer and help graphics by child path.
 * StartIntro, StartGame and EndGame switch the left and right footer buttons between phases, while
 * SetProgress drives the timer's "_Angle" shader value. Every LateUpdate also turns the main
 * camera toward GamesMaker.currentLookat when one is set.
 */
using UnityEngine;

public class GameScreen : MonoBehaviour
{
	
	private GUIEd_Object _leftButton;
	private GUIEd_Object _rightButton;	
	private GUIEd_Object _timer;
	private Material _timerMaterial;
	
	[HideInInspector]
	public GUIEd_Object help;
	
	[HideInInspector]
	public GUIEd_Object mouseDown;	
	
	[HideInInspector]
	public GUIEd_Object mouseUp;		
	
	
	void Awake()
	{
    	_leftButton = FindObject("Footer/Left");
    	_rightButton = FindObject("Footer/Right");
		_timer = FindObject("Header/Paw/Timer");
		help = FindObject("Help");
		mouseUp = FindObject("Help/mouse");
		mouseDown = FindObject("Help/mouseDown");
	}

    /// <summary>
    /// Looks a child up by a slash-separated path and returns its GUIEd_Object. A missing child
    /// logs a warning and gives null.
    /// </summary>
    private GUIEd_Object FindObject(string obj)
    {
        Transform tran = transform.Find(obj);
       
        if (tran == null)
        {
            Debug.LogWarning("Could not find " + obj + " on the game screen: " + name);
            return null;
        }
        else
        {
            return tran.gameObject.GetComponent<GUIEd_Object>();
        }

    }


	
	public void StartIntro()
	{
		_leftButton._object.active = false;
		_rightButton._object.active = false;
		
		// The timer is optional: a null result from FindObject makes this check false, so timer
		// work is skipped.
		if (_timer)
		{
			_timer._object.active = false;
		}
	}
	
	public void StartGame()
	{
		if (_timer)
		{
			_timer._object.active = true;
			// Resets the timer shader's values and colour. The timer then stays hidden until
			// SetProgress gets a value above zero.
			_timer._object.imageData.material.SetFloat("_AA", 0.005f);
			_timer._object.imageData.material.SetFloat("_Angle", 0.0f);
			_timer._object.uniformColor = new Color(1, 0.3f, 0.6f);
			_timer._object.active = false;
		}
		_leftButton._object.active = true;
		_rightButton._object.active = false;
	}
	
	public void SetProgress(float t)
	{
		if (_timer)
		{
			// The timer shows only for positive progress. For example, t = 0 hides it and t = 0.4
			// shows it with _Angle set to 0.4.
			_timer._object.active = t > 0.0f;
			_timer._object.imageData.material.SetFloat("_Angle", t);
		}
	}
	
	public void EndGame()
	{
		_leftButton._object.active = false;
		_rightButton._object.active = true;
		
		_rightButton.ResetPos();
		// Slides the right button in from an offset of 500 over 0.1 seconds after ResetPos puts it
		// back at its rest position.
		_rightButton.Slide(Slider.SlideMode.From, 500.0f, 0.0f, 0.1f);
		Camera.main.GetComponent<TiltShift>().maxBlurSpread = 1.0f;
	}

    /// <summary>
    /// LateUpdate runs after every Update, so the camera aims at where the target ended up this
    /// frame.
    /// </summary>
    private void LateUpdate()
    {
        if (GamesMaker.currentLookat != null)
        {
            Camera.main.transform.LookAt(GamesMaker.currentLookat);
        }
    }

}
