/*
 * Slides the sign-in popup in from an offset of 500 on arrival. SlideOut sends it to -500 and
 * hides the background, and Login and ExitLogin only log tracking metrics.
 */
using UnityEngine;

public class SignInScreen : MonoBehaviour
{
	public GUIEd_Object popup;
	public GUIEd_Object bg;
	public GUIEd_Object title;
	
	void OnLocationChange()
	{
		if (PlayerPrefs.HasKey("Previous Username"))
		{
			
		}
		
		popup.ResetPos();
		popup.Slide(Slider.SlideMode.From, -1, 500, 0.1f);
	}
	
	void SlideOut()
	{
		popup.ResetPos();
		popup.Slide(Slider.SlideMode.To, -1, -500, 0.1f);
		bg._object.visible = false;
	}
	
	void ExitLogin()
	{
		Facades<TrackingFacade>.Instance.LogCustomMetric("ExitLogin");
	}
	
	void Login()
	{
		Facades<TrackingFacade>.Instance.LogCustomMetric("Login");
	}
}
