/*
 * Lays a set of GameObjects out evenly on a circle under a child "wheel" object, turns the wheel
 * so the selected item comes to the front, and slides the whole carousel between a shown and a
 * raised hidden position. Start creates the wheel and calls InitItemsList, so InitItemsList must
 * not run before Start. InitItemsList builds the current list, optionally filtered by enum names,
 * and records each item's rest scale. While visible, Update eases the wheel angle, each item's
 * scale and the carousel position every frame. Showing and hiding toggle Renderers instead of
 * deactivating objects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Carousel : MonoBehaviour
{
	/// <summary>
	/// Used both as the sway frequency in GetMovementRotation and as the SmoothDamp smooth time
	/// when sliding the carousel into place.
	/// </summary>
	private const float MOVEMENT_CYCLES_PER_SECOND = 0.3f;
	/// <summary>
	/// Sway amplitude in degrees, applied about the x axis.
	/// </summary>
	private const float MOVEMENT_RANGE = 10.0f;
	public enum EItemMovement
	{
		NONE,
		SWAY,
		ROTATE
	};

	public GameObject[] initialItems;
	public Vector3 itemsRotation;
	public bool enlargeItemOnRollover;
	public EItemMovement itemMovement;
	public float radius = 1.0f;
	public bool startHidden = true;
	public bool isPets = false;

	/// <summary>
	/// Kept within 0 to currentItems.Count - 1 by the selectedIndex setter.
	/// </summary>
	private int _selectedIndex = 0;
	
	private float rotVel;
	/// <summary>
	/// Set when the carousel becomes visible so the next Update jumps straight to the target angle
	/// instead of easing from a stale one.
	/// </summary>
	private bool doSnapRotation;
	private GameObject wheel;

	private Vector3 initPos;
	private Vector3 hiddenPos;
	private Vector3 targetPos;
	private Vector3 moveVel;
	/// <summary>
	/// Per-item SmoothDamp velocities, parallel to currentItems and initialScales by index.
	/// </summary>
	private List<Vector3> expandVels;
	private List<Vector3> initialScales;
	private List<GameObject> currentItems;
	private bool _visible = true;

	//**************************************************************************
	// MONOBEHAVIOUR
	//**************************************************************************

	void Start()
	{
		initPos = transform.position;
		// move hidden position up
		hiddenPos = initPos + Vector3.up * 4.0f;
		
		wheel = new GameObject("wheel");
		wheel.transform.parent = transform;

		wheel.transform.localPosition = Vector3.zero;
		wheel.transform.localEulerAngles = Vector3.zero;
		InitItemsList();

		// Hide all the current items, unless the carousel starts shown
		SetListVisibe(currentItems, !startHidden);

		if (startHidden)
		{
			transform.position = targetPos = hiddenPos;
			// _visible starts true, so this assignment runs the setter and hides the current
			// items.
			visible = false;
		}
		else
		{
			transform.position = targetPos = initPos;
		}
	}

	public void InitItemsList(List<System.Enum> onlyShowItems = null)
	{
		// Hide any existing items we have
		if (currentItems != null)
		{
			foreach (var item in currentItems)
				SetItemVisible(item, false);
		}

		currentItems = new List<GameObject>();

		foreach (var item in initialItems)
		{
			if (onlyShowItems == null || ItemIsInList(item, onlyShowItems))
			{
				currentItems.Add(item);
			}
		}
		// A list shorter than the selection starts again from its first item
		if (_selectedIndex >= currentItems.Count)
			_selectedIndex = 0;

		expandVels = new List<Vector3>();
		initialScales = new List<Vector3>();
		// Angle between neighbours; with 4 items it is PI/2, so for radius 1 item 0 sits at local
		// (0,0,-1) and item 1 at (1,0,0).
		float radians = Mathf.PI * 2.0f / currentItems.Count;
		
		for (int i = 0; i < currentItems.Count; ++i)
		{
			currentItems[i].transform.parent = wheel.transform;
			currentItems[i].transform.localPosition = Vector3.back * radius * Mathf.Cos(i * radians) +
					                                  Vector3.right * radius * Mathf.Sin(i * radians);
			expandVels.Add(Vector3.one);
			// This is the local scale at rest, measured after reparenting. Update eases toward it
			// (or 1.5 times it) and ResetScale restores it.
			initialScales.Add(currentItems[i].transform.localScale);
		}
		
		// Hide all the items, then show the current ones if the carousel is visible
		SetListVisibe(initialItems, false);
		// Hiding every initial item first keeps filtered-out items hidden. Only then are the kept
		// ones shown, while the carousel is visible.
		SetListVisibe(currentItems, visible);
	}

	void Update()
	{
		if (!visible)
			return;
		
		// With 4 items and selectedIndex 1 this is 90 degrees, which turns item 1 from (1,0,0) to
		// (0,0,-1), the spot item 0 holds at rest.
		float targetRot = selectedIndex * (360.0f / currentItems.Count);
		
		// SmoothDampAngle eases along the shortest way across the 0/360 wrap.
		float rot = Mathf.SmoothDampAngle(wheel.transform.localEulerAngles.y, targetRot, ref rotVel, 0.1f, 999.0f, Time.deltaTime);
		
		if (doSnapRotation)
		{
			doSnapRotation = false;
			rot = targetRot;
		}
		
		wheel.transform.localEulerAngles = Vector3.up * rot;
		
		for (int i = 0; i < currentItems.Count; ++i)
		{
			// World angles are set directly, so items keep facing the same way whatever the wheel
			// angle; the phase i/Count staggers the sway so neighbours are out of step.
			currentItems[i].transform.eulerAngles = Vector3.up * (-transform.eulerAngles.y + 180.0f) +
			                                        itemsRotation + 
			                                        GetMovementRotation((float)i/(float)currentItems.Count);
			
			// The velocity is copied out and written back because a list element cannot be passed
			// by ref.
			Vector3 vel = expandVels[i];
			currentItems[i].transform.localScale = Vector3.SmoothDamp(currentItems[i].transform.localScale, 
			                                                 		  initialScales[i] * (enlargeItemOnRollover && i == selectedIndex ? 1.5f : 1.0f), 
			                                                 		  ref vel, 0.1f, 999.0f, Time.deltaTime);
			expandVels[i] = vel;
		}
		
		// Stops easing once within 0.01 units of the target.
		if (Vector3.Distance(transform.position, targetPos) > 0.01f)
		{
			transform.position = Vector3.SmoothDamp(transform.position, targetPos, ref moveVel, MOVEMENT_CYCLES_PER_SECOND, 999.0f, Time.deltaTime);
		}

	}

	//**************************************************************************
	// PUBLIC
	//**************************************************************************

	public void Show()
	{
		// Jumps to the raised position first so the carousel always slides down into view.
		transform.position = hiddenPos;
		targetPos = initPos;
		visible = true;
		enlargeItemOnRollover = false;
	}

	public void Hide()
	{
		// Leaves targetPos unchanged; renderers go off at once and Update stops moving anything.
		visible = false;
	}

	//**************************************************************************
	// GET/SET
	//**************************************************************************

	private bool visible
	{
		get{ return _visible; }
		set
		{
			// The early return means doSnapRotation is set only on a hidden-to-shown transition.
			if (visible == value)
				return;

			_visible = value;

			SetListVisibe(currentItems, value);

			if (value == true)
			{
				doSnapRotation = true;
			}
		}
	}

	private void SetListVisibe(IEnumerable items, bool isVisible)
	{
		if (items == null)
			return;

		foreach (GameObject item in items)
			SetItemVisible(item, isVisible);
	}
	private void SetItemVisible(GameObject item, bool isVisible)
	{
		// GetComponentsInChildren includes the item's own Renderer as well as its descendants'.
		Renderer[] rs = item.transform.GetComponentsInChildren<Renderer>();
		foreach (Renderer r in rs)
			r.enabled = isVisible;
	}

	public GameObject selectedItem
	{
		get{ return currentItems[selectedIndex]; }
	}
	
	public Transform GetCloneOfSelectedItem()
	{
		// Restores the rest scale first so the clone is not copied at the enlarged rollover size.
		ResetScale();

		return ((GameObject)Object.Instantiate(selectedItem, selectedItem.transform.position, selectedItem.transform.rotation)).transform;
	}

	public void ResetScale()
	{
		selectedItem.transform.localScale = initialScales[selectedIndex];
	}

	//**************************************************************************
	// PRIVATE
	//**************************************************************************

	private Vector3 GetMovementRotation(float t)
	{
		switch (itemMovement)
		{
			case EItemMovement.ROTATE:
			{
				return Vector3.up * Time.time * 90.0f;
			}
			case EItemMovement.SWAY:
			{
				return Vector3.right * Mathf.Sin(Mathf.PI*2.0f * ((Time.time * MOVEMENT_CYCLES_PER_SECOND) + t)) * MOVEMENT_RANGE;
			}
		}

		return Vector3.zero;
	}

	public int selectedIndex
	{
		get{ return _selectedIndex; }
		set{
			// Wraps both ways: with 4 items, 5 becomes 1 and -1 becomes -1 and then 3.
			_selectedIndex = value % currentItems.Count;
			
			if (_selectedIndex < 0)
				_selectedIndex += currentItems.Count;
		}
	}

	private GameObject GetItemByName(string name)
	{
		foreach (GameObject go in initialItems)
		{
			// Returns the first item with a matching name, or null when none matches.
			if (go.name == name)
				return go;
		}
		return null;
	}

	private bool ItemIsInList(GameObject item, List<System.Enum> list)
	{
		foreach (System.Enum petEnum in list)
		{
			// Items are matched by GameObject name against the enum value's name.
			if (item.name == petEnum.ToString())
			{
				return true;
			}
		}

		return false;
	}
}
