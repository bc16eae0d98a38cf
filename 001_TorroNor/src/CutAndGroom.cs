/*
 * Registers itself as a static singleton and forwards its continue-button click to
 * Book.Instance.OnCutContinueClicked.
 */
using UnityEngine;

public class CutAndGroom : MonoBehaviour {
	
	public static CutAndGroom Instance;

	public GUIEd_Object continueButton;
	
	// Use this for initialization
	void Start () {
		Instance = this;

	}
	
	void OnContinueClicked(){
		Book.Instance.OnCutContinueClicked();
	}
}
