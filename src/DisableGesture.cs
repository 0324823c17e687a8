/*
 * Detects a double tap of both triggers and both B buttons together. Before each tap, every input
 * must be neutral for 0.04 s, and all four inputs must gather within 0.2 s. Each full press must
 * end within 0.4 s of its first input. The second tap must start within 0.65 s of the first
 * release. Tick returns true once, on the second complete press.
 */
namespace CoilHead;

internal sealed class DisableGesture
{
	private enum Phase { Neutral, Ready, Gathering, Held }
	private Phase _phase;
	private bool _leftDown, _rightDown, _firstTap;
	private double? _neutralSince;
	private double _pressStarted, _firstReleased;
	private double _last = double.NegativeInfinity;

	public bool Tick(bool available, float leftTrigger, float rightTrigger, bool y, bool b, double now)
	{
		if (!available || !double.IsFinite(now) || !float.IsFinite(leftTrigger) || !float.IsFinite(rightTrigger))
		{
			Reset();
			return false;
		}
		// A clock that moves backward, or a gap of more than 0.5 s between ticks, discards any
		// partial gesture.
		if (now < _last || (double.IsFinite(_last) && now - _last > .5)) Reset();
		_last = now;
		const float release = .55f, press = .8f;
		// Hysteresis: a trigger counts as down from 0.8 and stays down until it drops below 0.55.
		_leftDown = leftTrigger >= (_leftDown ? release : press);
		_rightDown = rightTrigger >= (_rightDown ? release : press);
		bool neutral = leftTrigger < release && rightTrigger < release && !y && !b;
		bool complete = _leftDown && _rightDown && y && b;
		if (_firstTap && now - _firstReleased > .65) _firstTap = false;
		if (_phase == Phase.Neutral)
		{
			_neutralSince = neutral ? _neutralSince ?? now : null;
			if (_neutralSince is not null && now - _neutralSince.Value >= .04) _phase = Phase.Ready;
			return false;
		}
		if (_phase == Phase.Ready)
		{
			if (!_leftDown && !_rightDown && !y && !b) return false;
			_pressStarted = now;
			_phase = Phase.Gathering;
		}
		if (_phase == Phase.Gathering)
		{
			if (now - _pressStarted > .2 || neutral) { CancelTap(); return false; }
			if (!complete) return false;
			if (_firstTap) { Reset(); return true; }
			_phase = Phase.Held;
		}
		if (_phase == Phase.Held)
		{
			if (now - _pressStarted > .4) { CancelTap(); return false; }
			if (neutral)
			{
				_firstTap = true;
				_firstReleased = now;
				// After the first release, the gesture returns to Neutral already timed from now,
				// so it is ready again 0.04 s later. Example: a release at 0.3 s and a full press
				// at 0.5 s is a second tap and returns true.
				_neutralSince = now;
				_phase = Phase.Neutral;
			}
		}
		return false;
	}

	private void CancelTap()
	{
		_phase = Phase.Neutral;
		_firstTap = false;
		_neutralSince = null;
	}

	public void Reset()
	{
		CancelTap();
		_leftDown = _rightDown = false;
		_pressStarted = _firstReleased = 0;
		_last = double.NegativeInfinity;
	}
}
