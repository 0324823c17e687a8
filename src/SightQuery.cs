using UnityEngine;

namespace CoilHead;

internal static class SightQuery
{
	// The full cone around the watcher's forward, in degrees.
	internal static float ViewAngle = 60f;

	internal static bool Sees(Vector3 eye, Vector3 look, Vector3 target) => Vector3.Angle(look, target - eye) <= ViewAngle / 2f;
}
