/*
 * Writes text into the GUIEd_Object on this same GameObject.
 */
using UnityEngine;

public class CashTotal : MonoBehaviour 
{
	public void SetText(string text)
	{
		gameObject.GetComponent<GUIEd_Object>()._object.guiText = text.ToString();
	}
}
