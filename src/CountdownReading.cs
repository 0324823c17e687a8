/*
 * Converts the timer into what the HUD shows. For example, 4.2 s left out of 20 gives Seconds 5
 * and Fraction 0.21.
 */
using System;

namespace CoilHead;

internal readonly record struct CountdownReading(bool Visible, int Seconds, float Fraction)
{
	internal static CountdownReading Read(bool enabled, WatchTimer timer)
	{
		if (!enabled || !timer.CountdownActive || timer.FreezeRemaining <= 0) return default;
		double seconds = timer.FreezeRemaining;
		return new CountdownReading(true, (int)Math.Ceiling(seconds), (float)Math.Clamp(seconds / timer.FreezeSeconds, 0, 1));
	}
}
