/*
 * Prints the number of frames rendered each time the accumulated frame time passes one second,
 * then starts counting again.
 */
using UnityEngine;

public class FPSCounter : MonoBehaviour {
	int m_iNumFrames;
	float m_fTime;

	void Start()
	{
		m_iNumFrames = 0;
		m_fTime = 0;
	}

	void Update() 
	{
		 m_iNumFrames++;
		 m_fTime += Time.deltaTime;
	
		 if (m_fTime > 1)
		 {
			 print(m_iNumFrames);
		 	
			 m_fTime = 0;
			 m_iNumFrames = 0;
		 }
	}
}
