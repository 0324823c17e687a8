// Stand-in for LabFusion: the lobby, its players with their metadata, and the two pose methods
// that the mod patches (not inlined, so that the patches hold).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BoneLib;
using Il2CppSLZ.Marrow;
using UnityEngine;

namespace LabFusion.Network
{
	public static class NetworkInfo
	{
		public static bool HasServer;
	}
}

namespace LabFusion.Entities
{
	public sealed class NetworkPlayer
	{
		public static readonly List<NetworkPlayer> Players = [];
		public string Username = "";
		public RigManager? RigManager;
		public readonly Dictionary<string, string> Metadata = [];

		// Each pose a player sends moves its rep.
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void OnReceivePose(RigPose pose)
		{
			if (RigManager?.physicsRig?.head is not { } head) return;
			head.position = pose.HeadPosition;
			head.rotation = pose.HeadRotation;
		}
	}

	public sealed class RigPose
	{
		public Vector3 HeadPosition;
		public Quaternion HeadRotation = Quaternion.identity;

		// Reads the local headset before the pose is sent.
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ReadSkeleton()
		{
			HeadPosition = Player.Head.position;
			HeadRotation = Player.Head.rotation;
		}
	}
}
