using UnityEngine;

public class StatisticsFacadeTest_ClickLogger : MonoBehaviour
{
	// Update is called once per frame
	void Update ()
	{
		if(Input.GetMouseButtonUp(0))
		{
			
		}
	}
}
