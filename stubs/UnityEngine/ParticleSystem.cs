// Stand-in for UnityEngine.ParticleSystem: keeps its emission settings and counts particles emitted; simulates nothing.
namespace UnityEngine {
	public sealed class ParticleSystem : Component {
		public float emissionRate { get; set; } = 10f;
		public bool enableEmission { get; set; } = true;

		// from Play() until Stop()
		public bool isPlaying { get; private set; }

		// Emit(count) adds to it, Clear() empties it
		public int particleCount { get; private set; }

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void Clear() { particleCount = 0; }
		public void Emit(int count) { particleCount += count; }
	}
}
