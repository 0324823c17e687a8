using System.Collections.Generic;
using System.Linq;
using Il2CppSLZ.Marrow;
using LabFusion.Entities;
using UnityEngine;

namespace CoilHead;

/// <summary>
/// Finds the other players whose live gaze sees the local body's head, at most ten times a second.
/// </summary>
internal sealed class WatcherScanner
{
	private float _next;

	internal void Scan(float now, RigManager rig, List<NetworkPlayer> watchers)
	{
		if (now < _next) return;
		_next = now + .1f;
		Vector3 head = rig.physicsRig!.head!.position;
		watchers.Clear();
		// The player whose rep is the local rig is the local player.
		watchers.AddRange(NetworkPlayer.Players.Where(player => player.RigManager != rig && PlayerGaze.TryGet(player, out Vector3 eye, out Quaternion rotation) && SightQuery.Sees(eye, rotation * Vector3.forward, head)));
	}

	// The next call scans at once.
	internal void Clear() => _next = 0f;
}
