/*
 * An empty class with only a parameterless constructor and no state.
 */
using UnityEngine;

public class FoodLocators
{
	public FoodLocators()
	{
	}
}
