// Stand-ins for UnityEngine's yield instructions: YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame, AsyncOperation.
using System.Collections;

namespace UnityEngine {
	public class YieldInstruction {}

	// a running StartCoroutine; yielding it waits until it has ended
	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal object wait;
		internal int frame; // the frame from which it may go on
		internal float until; // for WaitForSeconds
		internal bool done;

		internal Coroutine() {}
	}

	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction {}

	// done from the frame after it was made
	public class AsyncOperation : YieldInstruction {
		int doneFrame;

		internal AsyncOperation(int doneFrame) { this.doneFrame = doneFrame; }

		internal bool isDone { get { return Time.frameCount >= doneFrame; } }
	}
}
