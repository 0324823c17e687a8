using System.Collections.Generic;
using Il2CppSLZ.Marrow;
using UnityEngine;

namespace CoilHead;

/// <summary>
/// Refills a list of watchers that see the local body's head, at most ten times a second.
/// </summary>
internal abstract class ThrottledScanner<T>
{
	private float _next;

	internal void Scan(float now, RigManager rig, List<T> watchers)
	{
		if (now < _next) return;
		_next = now + .1f;
		Vector3 head = rig.physicsRig!.head!.position;
		watchers.Clear();
		watchers.AddRange(Find(rig, head));
	}

	protected abstract IEnumerable<T> Find(RigManager rig, Vector3 head);

	// The next call scans at once.
	internal void Clear() => _next = 0f;
}
