using System;

namespace CoilHead;

/// <summary>
/// Look time, freeze, countdown and cooldown. Look time counts only while seen, and each freeze
/// needs its own. The first freeze starts the countdown, which runs on whether frozen or not.
/// </summary>
internal sealed class WatchTimer
{
	private int _cooldownSeconds;
	private double _last = double.NegativeInfinity;
	internal int FreezeSeconds { get; private set; }
	internal float LookSeconds { get; private set; }
	internal bool Frozen { get; private set; }
	internal bool CountdownActive { get; private set; }
	internal double FreezeRemaining { get; private set; }
	internal double CooldownRemaining { get; private set; }
	internal double LookElapsed { get; private set; }

	internal void Configure(int freezeSeconds, int cooldownSeconds, float lookSeconds)
	{
		FreezeSeconds = freezeSeconds;
		_cooldownSeconds = cooldownSeconds;
		LookSeconds = lookSeconds;
	}

	internal bool Tick(bool active, bool seen, double now)
	{
		if (!active) { Reset(); return false; }
		// The first tick, and a clock that runs backwards, count no time.
		double elapsed = double.IsFinite(_last) && now > _last ? now - _last : 0;
		_last = now;
		if (CountdownActive)
		{
			FreezeRemaining -= elapsed;
			if (FreezeRemaining <= 0)
			{
				Frozen = CountdownActive = false;
				FreezeRemaining = LookElapsed = 0;
				CooldownRemaining = _cooldownSeconds;
				return false;
			}
		}
		else if (CooldownRemaining > 0)
		{
			// No look time counts during the cooldown.
			CooldownRemaining = Math.Max(0, CooldownRemaining - elapsed);
			return false;
		}
		// Unseen releases at once and pauses look time; the countdown goes on.
		if (!seen) return Frozen = false;
		// No new freeze starts in the countdown's final 5 seconds.
		if (Frozen || (CountdownActive && FreezeRemaining <= 5)) return Frozen;
		LookElapsed += elapsed;
		if (LookElapsed < LookSeconds) return false;
		LookElapsed = 0;
		if (!CountdownActive)
		{
			CountdownActive = true;
			FreezeRemaining = FreezeSeconds;
		}
		return Frozen = true;
	}

	internal void Reset()
	{
		Frozen = CountdownActive = false;
		FreezeRemaining = CooldownRemaining = LookElapsed = 0;
		_last = double.NegativeInfinity;
	}
}
