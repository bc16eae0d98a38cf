/*
 * A scene item made of several mesh renderers with an optional animation and two optional particle
 * systems. Showing it restarts the animation at time zero and speed zero; hiding it stops the
 * animation and both systems. Each frame while shown, the assigned particles emit at
 * particleEmissionRate times the rate they had when assigned, and the mouse-down system emits only
 * while the game runs and the left button is held.
 */
using UnityEngine;

public class ParlourItem : MonoBehaviour
{
		private const float _animLag = 0.15f;
		public MeshRenderer[] models;
		public Animation anim;
		public ParticleSystem mouseDownParticleSystem;
		public bool isMDPSEmissionBasedOnSpeed;
		public bool isMDPSColourBasedOnFurColour;
		private ParticleSystem _currentParticles = null;
		private float _initialEmissionRate;
		private float _initialMouseDownEmissionRate;
		private float _particleEmissionRate;
		private float _animVel;
		private bool _animating;
		private float _targetTime;
		private float _animationTime;
		
		private void Start() {
				visible = false;
				if (mouseDownParticleSystem) {
						_initialMouseDownEmissionRate = mouseDownParticleSystem.emissionRate;
				}
		}
		
		public bool visible {
				// Visibility is read from the first renderer only, so models needs at least one
				// entry.
				get { return models[0].enabled; }
				set {
						// Setting the current value again returns here, so the animation is not
						// restarted.
						if (value && visible || !value && !visible)
								return;
						foreach (MeshRenderer model in models) {
								model.enabled = value;
						}
						if (value) {
								if (anim) {
										foreach (AnimationState state in anim) {
												state.speed = 0;
												state.time = 0;
										}
										_animationTime = _targetTime = 0;
										anim.Play();
										_animating = true;
								}
								if (mouseDownParticleSystem && isMDPSColourBasedOnFurColour) {
										// Needs GamesMaker.Instance with a selected pet, whose fur
										// colour becomes the tint.
										mouseDownParticleSystem.renderer.material.SetColor("_TintColor", GamesMaker.Instance._pet.furColor);
								}
						}
						else {
								if (anim) {
										anim.Stop();
										_animating = false;
								}
								if (_currentParticles) {
										_currentParticles.Stop();
								}
								if (mouseDownParticleSystem) {
										mouseDownParticleSystem.Stop();
								}
						}
				}
		}
	
		public void SetTime(float t) {
				_targetTime = t;
		}
	
		public float particleEmissionRate {
				get { return _particleEmissionRate; }
				set {
						// Kept within 0 to 1, so 1.5 is stored as 1.
						_particleEmissionRate = Mathf.Clamp01(value);
				}
		}
		
		private void Update() {
				if (!visible)
						return;
				if (_currentParticles) {
						// A system assigned at 50 with particleEmissionRate 0.4 emits at 20.
						_currentParticles.emissionRate = particleEmissionRate * _initialEmissionRate;
						if (_currentParticles.emissionRate > 0 && !_currentParticles.isPlaying) {
								_currentParticles.Play();
						}
				}
				if (mouseDownParticleSystem) {
						// Speed-based systems follow particleEmissionRate while the button is
						// held; others use their full starting rate.
						mouseDownParticleSystem.emissionRate = _initialMouseDownEmissionRate * (Book.Instance._gameRunning && Input.GetMouseButton(0) ? (isMDPSEmissionBasedOnSpeed ? particleEmissionRate : 1) : 0);
						if (mouseDownParticleSystem.emissionRate > 0 && !mouseDownParticleSystem.isPlaying) {
								mouseDownParticleSystem.Play();
						}
				}
		}
	
	public float animSpeed {
		set {
				if (anim) {
						foreach (AnimationState state in anim) {
								// Setting a speed also forces every state to loop.
								state.wrapMode = WrapMode.Loop;
								state.speed = value;
						}
				}
		}
	}
	
	public ParticleSystem particles {
			set {
					if (value == null) {
							if (_currentParticles != null) {
									_currentParticles.gameObject.SetActiveRecursively(false);
									_currentParticles.emissionRate = _initialEmissionRate;
							}
							_currentParticles = null;
							return;
					}
					if (_currentParticles != null) {
							// The system let go of gets its original rate back, and stops
							// unless it is assigned again.
							_currentParticles.emissionRate = _initialEmissionRate;
							if (_currentParticles != value) _currentParticles.Stop();
					}
					_currentParticles = value;
					// The rate on assignment becomes the full rate Update scales from; emission
					// stays zero until Update raises it.
					_initialEmissionRate = _currentParticles.emissionRate;
					_currentParticles.emissionRate = 0;
			}
			get { return _currentParticles; }
	}
	
	public void Show() {
			visible = true;
	}
	
	public void Hide() {
			visible = false;
	}
}
