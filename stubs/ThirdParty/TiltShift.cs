// Stands for the engine's standard-asset TiltShift image effect; it blurs nothing, it only keeps its settings.
using UnityEngine;

public class TiltShift : MonoBehaviour
{
	public float maxBlurSpread;
}
