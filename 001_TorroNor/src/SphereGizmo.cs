/*
 * Draws a coloured editor gizmo sphere of the given radius at this object's position.
 */
using UnityEngine;

public class SphereGizmo : MonoBehaviour
{
	public Color colour = Color.red;
	public float size = 0.3f;
	
	void OnDrawGizmos()
	{
		Gizmos.color = colour;
		Gizmos.DrawSphere(transform.position, size);
	}
}
