using System.Collections.Generic;
using LabFusion.Entities;
using UnityEngine;

namespace CoilHead;

/// <summary>
/// Each player's live gaze: the head of the pose that player last sent. A gaze older than one
/// second no longer counts.
/// </summary>
internal static class PlayerGaze
{
	private static readonly Dictionary<NetworkPlayer, (Vector3 Position, Quaternion Rotation, float Received)> Gazes = [];

	// Harmony postfix of NetworkPlayer.OnReceivePose.
	public static void OnReceivePose(NetworkPlayer __instance, RigPose pose) => Gazes[__instance] = (pose.HeadPosition, pose.HeadRotation, Time.unscaledTime);

	internal static bool TryGet(NetworkPlayer player, out Vector3 position, out Quaternion rotation)
	{
		bool live = Gazes.TryGetValue(player, out var gaze) && Time.unscaledTime - gaze.Received <= 1f;
		(position, rotation, _) = gaze;
		return live;
	}
}
