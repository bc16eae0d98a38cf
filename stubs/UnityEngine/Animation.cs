// Stand-in for UnityEngine.Animation (legacy): plays, fades and queues AnimationStates, advancing their time each frame; poses nothing.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class Animation : Behaviour, IEnumerable {
		List<AnimationState> states = new List<AnimationState>();
		List<KeyValuePair<AnimationState, float>> queued = new List<KeyValuePair<AnimationState, float>>(); // state, fade length
		bool autoPlayDone;

		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;

		// null for an unknown name
		public AnimationState this[string name] { get { return states.Find(s => s.name == name); } }

		public bool isPlaying { get { return states.Exists(s => s.enabled); } }
		public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }

		// a name already added gets the new clip
		public void AddClip(AnimationClip clip, string newName) {
			AnimationState s = this[newName];
			if (s == null) states.Add(new AnimationState(newName, clip));
			else { s.clip = clip; s.wrapMode = clip.wrapMode; }
		}

		public bool Play() {
			if (clip == null) return false;
			if (this[clip.name] == null) AddClip(clip, clip.name);
			return Play(clip.name);
		}

		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }

		// the Unity 2 form: AnimationPlayMode.Stop stops the others in the layer
		public bool Play(string animation, AnimationPlayMode mode) { return Play(animation, PlayMode.StopSameLayer); }

		bool Play(string animation, PlayMode mode) {
			AnimationState s = this[animation];
			if (s == null) return false;
			foreach (AnimationState o in states)
				if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) Stop(o);
			Begin(s);
			s.weight = 1f;
			s.fading = false;
			return true;
		}

		public void CrossFade(string animation) { CrossFade(animation, 0.3f, PlayMode.StopSameLayer); }
		public void CrossFade(string animation, float fadeLength) { CrossFade(animation, fadeLength, PlayMode.StopSameLayer); }

		// the state fades in to weight 1 while the others (in its layer, or all) fade out and then stop
		public void CrossFade(string animation, float fadeLength, PlayMode mode) {
			AnimationState s = this[animation];
			if (s == null) return;
			if (fadeLength <= 0f) { Play(animation, mode); return; }
			foreach (AnimationState o in states)
				if (o != s && o.enabled && (mode == PlayMode.StopAll || o.layer == s.layer)) Fade(o, 0f, fadeLength, true);
			Begin(s);
			Fade(s, 1f, fadeLength, false);
		}

		public void Blend(string animation, float targetWeight) { Blend(animation, targetWeight, 0.3f); }

		// fades one state's weight, leaving the others alone
		public void Blend(string animation, float targetWeight, float fadeLength) {
			AnimationState s = this[animation];
			if (s == null) return;
			Begin(s);
			if (fadeLength <= 0f) { s.weight = targetWeight; s.fading = false; }
			else Fade(s, targetWeight, fadeLength, false);
		}

		// starts once no other state in its layer plays (QueueMode.CompleteOthers); the queued state itself is returned, not a copy
		public AnimationState PlayQueued(string animation) { return Queue(animation, 0f); }
		public AnimationState CrossFadeQueued(string animation, float fadeLength) { return Queue(animation, fadeLength); }
		public AnimationState CrossFadeQueued(string animation, float fadeLength, QueueMode queue) { return Queue(animation, fadeLength); }

		AnimationState Queue(string animation, float fadeLength) {
			AnimationState s = this[animation];
			if (s != null) {
				queued.Add(new KeyValuePair<AnimationState, float>(s, fadeLength));
				StartQueued();
			}
			return s;
		}

		// stops and rewinds every state, and forgets the queue
		public void Stop() {
			foreach (AnimationState s in states) Stop(s);
			queued.Clear();
		}

		// (would line up the layer's states in time; nothing is posed, so there is nothing to do)
		public void SyncLayer(int layer) {}

		public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }

		void Begin(AnimationState s) {
			if (s.enabled) return;
			// a state that ran to its end starts over; a stopped state fades in from weight 0
			if (Ends(s) && (s.speed >= 0 ? s.time >= s.length : s.time <= 0)) s.time = s.speed >= 0 ? 0f : s.length;
			s.weight = 0f;
			s.enabled = true;
		}

		static void Stop(AnimationState s) {
			s.enabled = false;
			s.time = 0f;
			s.fading = false;
		}

		static void Fade(AnimationState s, float target, float length, bool stopAfter) {
			s.fadeTarget = target;
			s.fadeRate = Mathf.Abs(target - s.weight) / length;
			s.fading = true;
			s.stopAfterFade = stopAfter;
		}

		static bool Ends(AnimationState s) { return s.wrapMode == WrapMode.Once || s.wrapMode == WrapMode.Default; }

		void StartQueued() {
			while (queued.Count > 0) {
				AnimationState s = queued[0].Key;
				if (states.Exists(o => o != s && o.enabled && o.layer == s.layer)) return;
				float fade = queued[0].Value;
				queued.RemoveAt(0);
				if (fade > 0f) CrossFade(s.name, fade); else Play(s.name);
			}
		}

		// Once/Default: stops once past the end and keeps the time it reached (normalizedTime > 1), which is what
		// the callers poll for; Loop and ClampForever keep playing and their time keeps growing (the pose would wrap
		// or hold). Stop() rewinds.
		internal override void OnEngineFrame() {
			if (!autoPlayDone) {
				autoPlayDone = true;
				if (playAutomatically && clip != null) Play();
			}
			if (!enabled) return;
			float dt = Time.deltaTime;
			foreach (AnimationState s in states) {
				if (!s.enabled) continue;
				if (s.fading) {
					float step = s.fadeRate * dt;
					if (Mathf.Abs(s.fadeTarget - s.weight) <= step) {
						s.weight = s.fadeTarget;
						s.fading = false;
						if (s.stopAfterFade) { Stop(s); continue; }
					} else s.weight += s.fadeTarget > s.weight ? step : -step;
				}
				s.time += dt * s.speed;
				// strictly past the end, so a caller polling normalizedTime > 1 sees it
				if (Ends(s) && (s.speed >= 0 ? s.time > s.length : s.time < 0)) {
					s.enabled = false;
					s.fading = false;
				}
			}
			StartQueued();
		}

		protected internal override void OnInstantiated(Object original) {
			autoPlayDone = false;
			states = states.ConvertAll(s => s.Copy());
			queued = queued.ConvertAll(q => new KeyValuePair<AnimationState, float>(this[q.Key.name], q.Value));
		}
	}
}
