/*
 * A carousel item tagged with a food type, which is None until assigned.
 */
using UnityEngine;

public class FoodItem : CarouselItem
{
	//description of food item
	public GameDataFacade.Food _type = GameDataFacade.Food.None;
	public GameDataFacade.Food foodtype { get { return _type; } set { _type = value; } }
}
