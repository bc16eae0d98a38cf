/*
 * On start, sets every animation state's start time and speed; a value of -1 picks a random start
 * time or a random speed between 0.9 and 1.1.
 */
using System;
using UnityEngine;

public class AnimationOffsetter : MonoBehaviour
{
	public float offset = 0.0f;
	public float timescale = 1.0f;

	private void Start()
	{
		foreach(AnimationState aniState in animation)
		{
			aniState.normalizedTime = (offset == -1.0f) ? UnityEngine.Random.value : offset;
			aniState.speed = (timescale == -1.0f) ? UnityEngine.Random.Range(0.9f, 1.1f) : timescale;
		}
	}
}
