using System;
using System.Linq;
using Il2CppSLZ.Marrow;
using LabFusion.Entities;
using UnityEngine;

namespace CoilHead;

/// <summary>
/// Holds a body in the pose it had when captured: the physics bodies in fixed update, the avatar's
/// bones in late update. The outgoing lock also keeps the pose Fusion sends at the freeze's start.
/// </summary>
internal sealed class PoseLock
{
	// The lock whose pose goes out to the lobby, for the static Harmony postfix.
	private static PoseLock? _outgoing;
	private readonly string _owner;
	private readonly Action<string> _warn;
	private RigManager? _rig;
	private (Rigidbody, Vector3, Quaternion)[] _bodies = [];
	private (Transform, Vector3, Quaternion)[] _bones = [];
	private (Vector3, Quaternion)? _sent;
	private double _until, _renewed;

	internal PoseLock(string? owner, Action<string> warn, bool outgoing)
	{
		_owner = owner ?? "the local player";
		_warn = warn;
		if (outgoing) _outgoing = this;
	}

	// A hold ends by itself when its seconds run out or when it goes half a second unrenewed; a
	// millisecond of slack absorbs clock rounding.
	internal bool Active
	{
		get
		{
			if (_bodies.Length + _bones.Length == 0) return false;
			double now = Time.realtimeSinceStartupAsDouble;
			if (now <= _until + .001 && now - _renewed <= .5) return true;
			_warn($"Coilhead pose hold on {_owner} ended by itself.");
			Release();
			return false;
		}
	}

	internal void Track(RigManager rig) => _rig = rig;

	internal void StopTracking()
	{
		Release();
		_rig = null;
	}

	internal void Capture(RigManager rig, double seconds)
	{
		_bodies = (rig.physicsRig?.GetComponentsInChildren<Rigidbody>() ?? []).Select(body => (body, body.position, body.rotation)).ToArray();
		_bones = (rig.avatar?.GetComponentsInChildren<Transform>() ?? []).Select(bone => (bone, bone.localPosition, bone.localRotation)).ToArray();
		if (_bodies.Length + _bones.Length == 0) _warn($"Coilhead found nothing to hold on {_owner}.");
		_sent = null;
		_until = Time.realtimeSinceStartupAsDouble + seconds;
		Renew();
	}

	internal void Renew() => _renewed = Time.realtimeSinceStartupAsDouble;

	internal void Release()
	{
		_bodies = [];
		_bones = [];
		_sent = null;
	}

	internal void Hold()
	{
		if (!Active) return;
		foreach ((Rigidbody body, Vector3 position, Quaternion rotation) in _bodies)
		{
			body.position = position;
			body.rotation = rotation;
			body.velocity = body.angularVelocity = default;
		}
	}

	internal void HoldVisual()
	{
		if (!Active) return;
		foreach ((Transform bone, Vector3 position, Quaternion rotation) in _bones)
		{
			bone.localPosition = position;
			bone.localRotation = rotation;
		}
	}

	// Harmony postfix of RigPose.ReadSkeleton. While the outgoing lock tracks and holds, the first
	// pose read after the capture is kept and each later one is overwritten with it.
	public static void AfterReadSkeleton(RigPose __instance)
	{
		PoseLock? held = _outgoing;
		if (held?._rig == null || !held.Active) return;
		if (held._sent is not { } sent) held._sent = (__instance.HeadPosition, __instance.HeadRotation);
		else (__instance.HeadPosition, __instance.HeadRotation) = sent;
	}
}
