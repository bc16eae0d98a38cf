/*
 * Drives a GUIEd_Object button through rollover, down and locked visuals, playing a named sound on
 * each pointer event. Setup is lazy: the first Update or isLocked assignment runs Init, which
 * wires the pointer callbacks and finds the child objects named Rollover, Down and, optionally,
 * Locked and Indicator. While locked, the pointer handlers return early without changing visuals
 * or playing sounds. The static showIndicators flag is shared by every Button, and each frame the
 * indicator bobs up and down around its starting spot.
 */
using UnityEngine;

public class Button : MonoBehaviour
{
	public string overSound;
	public string downSound;
	public string releaseSound;
	public string outSound;
	
	private bool _isLocked;
	private GUIEd_Object overState;
	private GUIEd_Object downState;
	private GUIEd_Object lockedState;
	
	private Transform indicatorTransform;
	private GUIEd_Object indicatorObj;

	private Vector3 initIndicatorPos;

	private bool hasInited = false;

	[HideInInspector]
	public bool showIndicatorOverride=false;

	//indicators which are active by default
	public static bool showIndicators = true;
	
	/// <summary>
	/// Init needs Rollover and Down children carrying a GUIEd_Object, since their _object is used
	/// straight away; Locked and Indicator are optional.
	/// </summary>
	protected virtual void Init()
	{
		hasInited = true;

		// Setup Event Handlers
		GUIEd_Object guiObj = transform.GetComponent<GUIEd_Object>();
		guiObj.OnPress = OnPress;
		guiObj.OnRelease = OnRelease;
		guiObj.OnMouseOver = OnMouseOver;
		guiObj.OnMouseOut = OnMouseOut;
		
		// Setup Over state
		overState = transform.Find("Rollover").GetComponent<GUIEd_Object>();
		overState._object.visible = false;

		// Setup Down state
		downState = transform.Find("Down").GetComponent<GUIEd_Object>();
		downState._object.visible = false;
		
		// Setup Locked state
		Transform lockedTransform = transform.Find("Locked");
		if (lockedTransform)
		{
			lockedState = lockedTransform.GetComponent<GUIEd_Object>();
			lockedState._object.visible = false;
		}

		indicatorTransform = transform.Find("Indicator");
		if (indicatorTransform)
		{
			indicatorObj = indicatorTransform.GetComponent<GUIEd_Object>();

			// Later movement applies to the transform of the indicator's underlying _object, not
			// to the child found by name.
			indicatorTransform = indicatorObj._object.gameObject.transform;

			initIndicatorPos = indicatorTransform.localPosition;
		}
	}
	
	protected virtual void OnPress()
	{
		if (_isLocked) return;
		overState._object.visible = false;
		downState._object.visible = true;
		Facades<AudioFacade>.Instance.PlaySound(downSound, 1.0f);
	}
	
	protected virtual void OnRelease()
	{
		if (_isLocked) return;
		downState._object.visible = false;
		Facades<AudioFacade>.Instance.PlaySound(releaseSound, 1.0f);
	}
	
	protected virtual void OnMouseOver()
	{
		if (_isLocked) return;
		overState._object.visible = true;
		Facades<AudioFacade>.Instance.PlaySound(overSound, 1.0f);
	}
	
	protected virtual void OnMouseOut()
	{
		if (_isLocked) return;
		overState._object.visible = false;
		downState._object.visible = false;
		Facades<AudioFacade>.Instance.PlaySound(outSound, 1.0f);
	}
	
	protected virtual void Update()
	{
		if (!hasInited)
		{
			Init();
		}

		if (indicatorTransform)
		{
			indicatorObj.isVisible = showIndicators;

			// showIndicatorOverride can show this button's indicator object while the global flag
			// is off, but isVisible follows only the global flag.
			indicatorObj._object.visible = showIndicators || showIndicatorOverride;

			// Sine of time times 2π gives one full bob per second, 10 units either side of the
			// start; at 0.25 s it sits 10 above it, at 0.75 s 10 below.
			indicatorTransform.localPosition = initIndicatorPos + Vector3.up * Mathf.Sin(Time.time * Mathf.PI * 2.0f) * 10.0f;
		}
	}
	
	public bool isLocked
	{
		get
		{
			return _isLocked;
		}
		set
		{
			if (!hasInited)
			{
				Init();
			}
			_isLocked = value;
			if (lockedState)
			{
				lockedState._object.visible = value;
			}
			
			// Any lock change clears the rollover and down visuals, so no pressed or hovered look
			// is left behind.
			overState._object.visible = false;
			downState._object.visible = false;
		}
	}
}
