/*
 * Snaps a ParlourItem onto this locator's position and rotation and shows it, or hides it. With
 * doMaintainUniformScale set, the item keeps its world size only when its local scale is uniform
 * and both transforms pass IsOrthogonalTransformUptoScale; otherwise its scale is left as it was.
 */
using UnityEngine;

public class ItemSpawner : MonoBehaviour
{
		public ParlourItem parlourItem;
		
		public bool doMaintainUniformScale;
		/// <summary>
		/// Shared by every spawner; the tolerance for scale components and squared row lengths.
		/// </summary>
		public static float uniformScaleEpsilon = 0.001f;
		
		public bool doSnapToPos = true;
		
		/// <summary>
		/// Compares squared lengths of the first three rows of the local-to-world matrix, returning
		/// false only when rows 0 and 1 agree within uniformScaleEpsilon and row 2 differs by more:
		/// lengths 1, 1, 4 give false, while 1, 1, 1 or 1, 4, 4 give true.
		/// </summary>
		bool IsOrthogonalTransformUptoScale(Transform tm)
		{
			bool newMethod = true;
        
			Vector3 col0r = tm.localToWorldMatrix.GetRow(0);
			Vector3 col1r = tm.localToWorldMatrix.GetRow(1);
			Vector3 col2r = tm.localToWorldMatrix.GetRow(2);
	 
			float len0sq = Vector3.Dot(col0r, col0r);
			float len1sq = Vector3.Dot(col1r, col1r);
			float len2sq = Vector3.Dot(col2r, col2r);
	        
			if (Mathf.Abs(len1sq - len0sq) <= uniformScaleEpsilon && Mathf.Abs(len2sq - len0sq) > uniformScaleEpsilon)
			{
				newMethod = false;
			}
	        
			return newMethod;
		}
		
		/// <summary>
		/// Without doSnapToPos the item is shown wherever it already is.
		/// </summary>
		public void Show() {
				if ( doSnapToPos )
				{
						if ( doMaintainUniformScale )
						{
								bool removeParlourItemScale = true;
		
		 
								// compare the item and locater for uniform scaling
								Vector3 itemScale = parlourItem.transform.lossyScale;
								float errorx = parlourItem.transform.localScale.y - parlourItem.transform.localScale.x;
								float errorz = parlourItem.transform.localScale.z - parlourItem.transform.localScale.x;
		
								// Both y and z must match x. For example, scale (1,2,2) is not
								// uniform.
								if (Mathf.Abs(errorx) > uniformScaleEpsilon || Mathf.Abs(errorz) > uniformScaleEpsilon)
								{
									removeParlourItemScale = false;
								}
		 

								if ( removeParlourItemScale )
								{
										removeParlourItemScale = IsOrthogonalTransformUptoScale(parlourItem.transform);
								}

								if ( removeParlourItemScale )
								{
										removeParlourItemScale = IsOrthogonalTransformUptoScale(transform);
								}
		        
								if (removeParlourItemScale)
								{
										// remove the parlour item scale
										parlourItem.transform.localScale = Vector3.one;
								}
								parlourItem.transform.position = transform.position;
								parlourItem.transform.rotation = transform.rotation;
								
								if (removeParlourItemScale)
								{
										// The world scale captured before snapping is re-expressed
										// against the parent's scale (the item's own is one here),
										// so a uniform item keeps its size under the locator.
										itemScale = Vector3.Scale(itemScale, new Vector3(1f / parlourItem.transform.lossyScale.x, 1f / parlourItem.transform.lossyScale.y, 1f / parlourItem.transform.lossyScale.z));
					          // E.g. a captured world scale of 2 under a parent of world scale 0.5
					          // gives local scale 4.
					          parlourItem.transform.localScale = itemScale;
								}
						}
						else 
						{
						    parlourItem.transform.position = transform.position;
						    parlourItem.transform.rotation = transform.rotation;
						}
				}
				parlourItem.visible = true;
		}
	
		/// <summary>
		/// Clearing particles restores the item's particle system to its saved emission rate and
		/// deactivates it.
		/// </summary>
		public void Hide() {
				Debug.Log("Hiding " + parlourItem.name);
				parlourItem.visible = false;
				if (parlourItem.particles != null) {
						parlourItem.particles = null;
				}
		}
	
}
