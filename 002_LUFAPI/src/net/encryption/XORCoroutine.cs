// Encrypts a request's input in a coroutine and calls back when done (written for the missing class).
using System;
using System.Collections;
using UnityEngine;

namespace LUFAPI.net.encryption {
  public class XORCoroutine : MonoBehaviour {
    private static XORCoroutine instance;

    public static XORCoroutine Instance {
      get {
        if (instance == null) {
          GameObject go = new GameObject("XORCoroutine");
          DontDestroyOnLoad(go);
          instance = go.AddComponent<XORCoroutine>();
        }
        return instance;
      }
    }

    // Each call runs its own coroutine, so overlapping requests each get their own callback.
    public void encrypt(string text, string key, Action<string> onComplete) {
      StartCoroutine(run(text, key, onComplete));
    }

    private IEnumerator run(string text, string key, Action<string> onComplete) {
      yield return null;
      onComplete(XOR.encrypt(text, key));
    }
  }
}
