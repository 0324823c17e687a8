using System.Collections.Generic;
using System.Linq;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.AI;
using UnityEngine;

namespace CoilHead;

/// <summary>
/// Finds the living NPCs that see the local body's head, at most ten times a second.
/// </summary>
internal sealed class NpcWatcherScanner
{
	private float _next;

	internal void Scan(float now, RigManager rig, List<AIBrain> watchers)
	{
		if (now < _next) return;
		_next = now + .1f;
		Vector3 head = rig.physicsRig!.head!.position;
		watchers.Clear();
		watchers.AddRange(Object.FindObjectsOfType<AIBrain>().Where(brain => !brain.isDead && SightQuery.Sees(brain.transform.position, brain.transform.forward, head)));
	}

	// The next call scans at once.
	internal void Clear() => _next = 0f;
}
