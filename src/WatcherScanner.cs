using System.Collections.Generic;
using System.Linq;
using Il2CppSLZ.Marrow;
using LabFusion.Entities;
using UnityEngine;

namespace CoilHead;

// Finds the other players whose live gaze sees the local body's head. The player whose rep is the
// local rig is the local player.
internal sealed class WatcherScanner : ThrottledScanner<NetworkPlayer>
{
	protected override IEnumerable<NetworkPlayer> Find(RigManager rig, Vector3 head) => NetworkPlayer.Players.Where(player => player.RigManager != rig && PlayerGaze.TryGet(player, out Vector3 eye, out Quaternion rotation) && SightQuery.Sees(eye, rotation * Vector3.forward, head));
}
