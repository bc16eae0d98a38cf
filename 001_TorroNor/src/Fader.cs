/*
 * Fades a GUIEd_Object's alpha from alphaStart to alphaEnd over fadeDuration seconds once OnFade
 * runs, with smooth or linear easing, then snaps to alphaEnd when done.
 */
using UnityEngine;

public class Fader : MonoBehaviour
{
	public enum FadeType
	{
		Linear,
		Smooth
	};

	public float alphaStart = 1.0f;
	public float alphaEnd;
	public float fadeDuration = 1.0f;
	public FadeType fadeType = FadeType.Smooth;
	private bool _fade;
	private float _fadeStart;
	private GUIEd_Object _gui;

	private void OnFade()
	{
		_gui = gameObject.GetComponent<GUIEd_Object>();
		if (_gui == null)
		{
			Debug.LogError("Fader only works on a GUIEd_Object");
			return;
		}
		_fadeStart = Time.time;
		_fade = true;
	}
	
	private void Update()
	{
		if (_fade)
		{
			// Normalised progress; e.g. 0.5 s into a 2 s fade gives 0.25, so Linear sets alpha a
			// quarter of the way to alphaEnd.
			float elapsed = (Time.time - _fadeStart) / fadeDuration;
			if (elapsed > 1.0f)
			{
				_gui._object.alpha = alphaEnd;
				_fade = false;
			}
			else
			{
				switch (fadeType)
				{
					case FadeType.Smooth:
						_gui._object.alpha = Mathf.SmoothStep(alphaStart, alphaEnd, elapsed);
						break;
					case FadeType.Linear:
					default:
						_gui._object.alpha = Mathf.Lerp(alphaStart, alphaEnd, elapsed);
						break;
				}
			}
		}
	}
}
