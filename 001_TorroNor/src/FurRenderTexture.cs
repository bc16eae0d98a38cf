using System.Collections.Generic;
using UnityEngine;

public class FurRenderTexture : MonoBehaviour {
	
	private List<GameObject> cutaways = new List<GameObject>();
	
	private const float MIN_ALLOWED_DIST = 0.07f;
	
	/// <summary>
	/// One instance per pet; the GameObject name must parse to a pet, and a second one for the same
	/// pet throws while the first lives. Each removes itself when destroyed.
	/// </summary>
	public static Dictionary<Pet.EPet,FurRenderTexture> Instance = new Dictionary<Pet.EPet,FurRenderTexture>(3);
	
	void Start() {
		Instance.Add(Pet.StringToEPet(name), this);
	}
	
	void OnDestroy() {
		Instance.Remove(Pet.StringToEPet(name));
	}
	
	public bool AddCutaway(float x, float y) {
		
		if (!CanPlaceCutaway(x, y))
			return false;
		
		GameObject newCutaway = (GameObject) Instantiate( Resources.Load("FurCutaway") );
		
		cutaways.Add(newCutaway);
		
		newCutaway.transform.parent = transform;
		
		// Set the local x,y
		newCutaway.transform.localPosition = Vector3.right * x + Vector3.forward * y;
		
		return true;
	}
	
	public void ClearCutaways() {
		
		foreach (GameObject cutaway in cutaways) {
			Destroy(cutaway);
		}
		
		cutaways.Clear();
	}
	
	private bool CanPlaceCutaway(float x, float y) {
		
		foreach (GameObject cutaway in cutaways) {
			// Cutaways closer than 0.07 in local x and z are refused; for example (0,0) and
			// (0.05,0.05) are about 0.071 apart, so that placement is allowed.
			float dist	=	Mathf.Sqrt(Mathf.Pow(x - cutaway.transform.localPosition.x, 2) + 
										Mathf.Pow(y - cutaway.transform.localPosition.z, 2));
			
			if (dist < MIN_ALLOWED_DIST)
				return false;
			
		}
		
		return true;
	}
	
}
