/*
 * Keeps this GameObject alive across scene loads, flagged once in Awake.
 */
using System;
using UnityEngine;

public class DontDestroyOnLoad : MonoBehaviour {
	void Awake() {
		UnityEngine.Object.DontDestroyOnLoad(gameObject);
	}
}
