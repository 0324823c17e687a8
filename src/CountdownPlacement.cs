/*
 * Places the HUD inside the lower-right region both eyes can see, using each eye's projection
 * scale and offset terms.
 */
using System;
using UnityEngine;

namespace CoilHead;

internal static class CountdownPlacement
{
	internal static Vector3 Position(float distance, float lx, float lcx, float ly, float lcy, float rx, float rcx, float ry, float rcy)
	{
		// These are the tangents of the right and lower frustum edges at unit depth, taking the
		// narrower eye. A symmetric eye with scale 1 gives 1, so the HUD sits at x = 0.64·d and y
		// = -0.58·d.
		float nx = Math.Min((1f + lcx) / lx, (1f + rcx) / rx);
		float ny = Math.Min((1f - lcy) / ly, (1f - rcy) / ry);
		if (!float.IsFinite(nx) || !float.IsFinite(ny) || nx <= 0 || ny <= 0) return new Vector3(distance * .48f, -distance * .38f, distance);
		return new Vector3(distance * Math.Min(nx * .64f, .72f), -distance * Math.Min(ny * .58f, .65f), distance);
	}
}
