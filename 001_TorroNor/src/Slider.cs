// Slides a GUIObject's GameObject in from an offset of its rest position, or out to one.
using UnityEngine;

public class Slider : MonoBehaviour
{
	public enum SlideMode
	{
		From,
		To
	}
	
	Vector3 _start;
	Vector3 _end;
	float _time;
	float _elapsed;
	bool _sliding;
	
	// The rest position is wherever the object is now. From starts at rest + (x, y) and returns to
	// rest over time seconds; To moves from rest to rest + (x, y) and stays there.
	public void Init(SlideMode mode, float x, float y, float time)
	{
		Vector3 rest = transform.localPosition;
		Vector3 away = rest + new Vector3(x, y, 0.0f);
		_start = (mode == SlideMode.From) ? away : rest;
		_end = (mode == SlideMode.From) ? rest : away;
		_time = time;
		_elapsed = 0.0f;
		_sliding = true;
		transform.localPosition = _start;
	}
	
	void Update()
	{
		if (!_sliding)
			return;
		
		_elapsed += Time.deltaTime;
		float t = (_time > 0.0f) ? Mathf.Clamp01(_elapsed / _time) : 1.0f;
		transform.localPosition = Vector3.Lerp(_start, _end, t);
		if (t >= 1.0f)
			_sliding = false;
	}
}
