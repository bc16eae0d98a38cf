/*
 * Registers its GameObject by name with the game item facade and plays named animations, invoking
 * a callback once the played clip reaches its end.
 */
using LUFAPI;
using UnityEngine;

public class RegisterGameItem : MonoBehaviour
{
	private OnAnimationComplete _onComplete;
	private AnimationState _currentAnimation;
	private bool _playingAnimation;
	
	private void Start()
	{
		Facades<GameItemFacade>.Instance[name] = this;
	}

	public void PlayAnimation(string animationName, OnAnimationComplete onComplete = null, float crossfadeTime = 0, float speed = 1)
	{
		_currentAnimation = animation[animationName];
		if(!_currentAnimation)
		{
			Debug.LogError("Animation " + animationName + " not found");
			_playingAnimation = false;
			return;
		}
		_currentAnimation.normalizedTime = 0;
		_currentAnimation.speed = speed;
		if (crossfadeTime == 0) animation.Play(animationName);
		else animation.CrossFade(animationName, crossfadeTime);
		_onComplete = onComplete;
		_playingAnimation = true;
	}
	
	public void SetAnimTime(float time) {
		animation[animation.clip.name].normalizedTime = time;
	}

	private void Update () 
	{
		if(!_playingAnimation) return;
		// Fires once, since the flag clears afterwards; a clip with zero or negative speed never
		// reaches 1 and never calls back.
		if (_currentAnimation.normalizedTime >= 1)
		{
			if(_onComplete != null) _onComplete();
			_playingAnimation = false;
		}
	}
}
