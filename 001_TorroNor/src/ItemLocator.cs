/*
 * Holds one GameObject reference; its lifecycle methods are all empty.
 */
using UnityEngine;

public class ItemLocator : MonoBehaviour
{
		public GameObject item;
		
		private void Awake() {
				
		}
		
		private void Start() {
			
		}
		
		private void Update() {
			
		}
		
		private void LateUpdate() {
			
		}
}
