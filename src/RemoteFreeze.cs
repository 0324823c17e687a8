using System.Collections.Generic;
using System.Linq;
using BoneLib;
using Il2CppSLZ.Marrow;
using LabFusion.Entities;
using LabFusion.Network;
using MelonLoader;

namespace CoilHead;

/// <summary>
/// Shares freezes through Fusion player metadata: publishes the local state, and holds each peer
/// that publishes a freeze on this client for at most its segment.
/// </summary>
internal sealed class RemoteFreeze
{
	private const string Key = "Coilhead.Freeze";
	private readonly Dictionary<NetworkPlayer, PoseLock> _held = [];
	private string? _published;

	// Writes only on a change. With no lobby it forgets what it wrote, so a new lobby gets it afresh.
	internal void Publish(bool active, bool frozen, int seconds)
	{
		if (!NetworkInfo.HasServer) { _published = null; return; }
		string state = $"{active},{frozen},{seconds}";
		if (state == _published || NetworkPlayer.Players.Find(player => player.RigManager == Player.RigManager) is not { } local) return;
		local.Metadata[Key] = _published = state;
	}

	// A peer is captured once when it starts to publish a freeze and renewed while it still does.
	internal void Update(RigManager? rig)
	{
		foreach (NetworkPlayer player in NetworkPlayer.Players)
		{
			if (player.RigManager == rig || player.RigManager is null) continue;
			if (player.Metadata.GetValueOrDefault(Key, "").Split(',') is not [_, "True", string seconds]) Drop(player);
			else if (_held.TryGetValue(player, out PoseLock? held)) held.Renew();
			else (_held[player] = new PoseLock(player.Username, MelonLogger.Warning, false)).Capture(player.RigManager, int.Parse(seconds));
		}
		foreach (NetworkPlayer gone in _held.Keys.Except(NetworkPlayer.Players).ToList()) Drop(gone);
	}

	internal void HoldFixed()
	{
		foreach (PoseLock held in _held.Values) held.Hold();
	}

	internal void ResetPeers()
	{
		foreach (NetworkPlayer player in _held.Keys.ToList()) Drop(player);
	}

	private void Drop(NetworkPlayer player)
	{
		if (_held.Remove(player, out PoseLock? held)) held.Release();
	}
}
