/*
 * A MelonLoader mod that freezes the local player's pose while they are being watched. Depending
 * on the mode, watchers are networked players, NPCs, or both. Each OnUpdate runs these steps in
 * order: check the disable gesture, build the menu, detect a rig or avatar change, decide whether
 * the mod is active, scan for watchers, then tick the timer, which decides when to capture, renew
 * or drop the locked pose. OnFixedUpdate and OnLateUpdate keep the pose held while the timer
 * reports frozen, and OnLateUpdate also draws the HUD and outlines. Any exception in the main
 * update paths goes to Fail, which disables the mod and clears all state.
 */
using MelonLoader;
using HarmonyLib;
using BoneLib;
using BoneLib.BoneMenu;
using LabFusion.Network;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.AI;
using Il2CppSLZ.Marrow.Input;
using Il2CppSLZ.Marrow.Utilities;
using UnityEngine;
using System;
using System.Collections.Generic;

[assembly: MelonInfo(typeof(CoilHead.CoilHeadMod), "Coilhead mod", "1.2.5", null)]

namespace CoilHead;

public sealed class CoilHeadMod : MelonMod
{
	/// <summary>
	/// Gold marks the frozen state in the status line and Mint marks cooldown; both also tint the
	/// menu pages.
	/// </summary>
	internal static readonly Color Gold = new(1f, .9f, .08f);
	internal static readonly Color Mint = new(.2f, 1f, .72f);
	private readonly WatchTimer _timer = new();
	private readonly ModSettings _settings = new();
	private readonly PoseLock _pose = new(null, message => MelonLogger.Warning(message), true);
	/// <summary>
	/// Both watcher lists are refilled by their scanners every update, and their combined count is
	/// what the timer treats as being seen.
	/// </summary>
	private readonly List<LabFusion.Entities.NetworkPlayer> _watchers = [];
	private readonly List<AIBrain> _npcWatchers = [];
	private readonly NpcWatcherScanner _npcScanner = new();
	private readonly WatcherOutline _outline = new();
	private readonly WatcherScanner _scanner = new();
	private readonly DisableGesture _gesture = new();
	private readonly CountdownHud _hud = new();
	private readonly RemoteFreeze _remote = new();
	private bool _showHud = true;
	private bool _showHighlights = true;
	/// <summary>
	/// Whole seconds of the current freeze, sent through _remote.Publish; 20 matches the value
	/// Reset publishes.
	/// </summary>
	private int _freezeSegmentSeconds = 20;
	private ObserverMode _mode;
	/// <summary>
	/// Earliest unscaled times to retry the outlines and the HUD after they fail; 0 means try now.
	/// </summary>
	private float _nextVisualRetry;
	private float _nextHudRetry;
	/// <summary>
	/// The root page the menu was last built under, so the menu is built once per root rather than
	/// every frame.
	/// </summary>
	private Page? _menuRoot;
	private BoolElement? _toggle;
	private FunctionElement? _status;
	private RigManager? _rig;
	private Transform? _avatar;
	private bool _enabled;
	/// <summary>
	/// Guards the Harmony patches so they are applied at most once per session and never stacked.
	/// </summary>
	private bool _poseHookReady;
	private float _nextStatus;

	public override void OnInitializeMelon()
	{
		// Settings are loaded and pushed into the timer and into the static SightQuery cone before
		// the first update reads them.
		_settings.Load();
		_timer.Configure(_settings.FreezeSeconds, _settings.CooldownSeconds, _settings.LookSeconds);
		SightQuery.ViewAngle = _settings.ViewAngle;
		LoggerInstance.Msg("Coilhead mod 1.2.5 loaded. Live gaze, saved settings, pose-only freezing; no native rig detours.");
	}

	private void Menu()
	{
		// If BoneMenu replaces its root page, the comparison fails and the whole menu is built
		// again under the new root.
		if (Page.Root is null || _menuRoot == Page.Root)
		{
			return;
		}

		Page page = Page.Root.CreatePage("Coilhead mod", Gold, 0, true);
		_status = page.CreateFunction("OFF  /  COILHEAD", Color.gray, delegate { });
		_status.SetTooltip("Gold: frozen. Mint: cooldown, free to move. White: ready.");
		_toggle = page.CreateBool("Enable Coilhead", Gold, _enabled, SetEnabled);
		_toggle.SetTooltip("Combined look time qualifies each freeze. Looking away releases immediately; the countdown continues. No new freeze in its final 5 seconds.");
		// Switching the mode resets first, so watchers and look time from the old mode never count
		// toward a freeze in the new one.
		page.CreateEnum("Who can freeze you", Gold, _mode, value =>
		{
			Reset();
			_mode = (ObserverMode)value;
		});
		page.CreateFunction("Emergency release / disable", Color.red, () => SetEnabled(false));
		Page settings = page.CreatePage("Settings", Mint, 0, true);
		// Every timing setting resets before it reconfigures the timer, so an ongoing look, freeze
		// or cooldown is dropped rather than rescaled. The allowed ranges are look 0–10 s in steps
		// of 0.25, freeze 1–120 s, cooldown 0–120 s and cone 20–100 degrees in steps of 5.
		settings.CreateFloat("Look time before freezing", Color.white, _settings.LookSeconds, .25f, 0f, 10f, value =>
		{
			Reset();
			_settings.LookSeconds = value;
			_timer.Configure(_settings.FreezeSeconds, _settings.CooldownSeconds, _settings.LookSeconds);
		}).SetTooltip("Seconds of combined looks needed before each freeze. Pauses while unseen. Default 2.5s; 0 freezes instantly.");
		settings.CreateInt("Freeze duration (seconds)", Color.white, _settings.FreezeSeconds, 1, 1, 120, value =>
		{
			Reset();
			_settings.FreezeSeconds = value;
			_timer.Configure(_settings.FreezeSeconds, _settings.CooldownSeconds, _settings.LookSeconds);
		});
		settings.CreateInt("Cooldown (seconds)", Color.white, _settings.CooldownSeconds, 1, 0, 120, value =>
		{
			Reset();
			_settings.CooldownSeconds = value;
			_timer.Configure(_settings.FreezeSeconds, _settings.CooldownSeconds, _settings.LookSeconds);
		});
		settings.CreateInt("View cone (degrees)", Color.white, _settings.ViewAngle, 5, 20, 100, value =>
		{
			Reset();
			_settings.ViewAngle = value;
			SightQuery.ViewAngle = _settings.ViewAngle;
		}).SetTooltip("Full cone around headset forward. Lower values require a more direct look. Default: 60 degrees.");
		// Changing the outline colour only stores the choice; the next Draw call picks it up and
		// nothing is reset.
		settings.CreateEnum("Outline color", _settings.Color, _settings.ColorChoice, value => _settings.ColorChoice = (OutlineColor)value);
		Page display = page.CreatePage("Display & highlights", Mint, 0, true);
		display.CreateBool("VR countdown", Color.white, _showHud, value =>
		{
			_showHud = value;
			if (!value) _hud.Hide();
		});
		display.CreateBool("Watcher outlines", Gold, _showHighlights, value =>
		{
			_showHighlights = value;
			if (!value) _outline.Clear();
		});
		_menuRoot = Page.Root;
	}

	private void SetEnabled(bool value)
	{
		// Reset runs with the mod off in every case, so enabling also starts from a clean timer,
		// gesture and pose.
		_enabled = false;
		Reset();
		_enabled = value;
		// Keeps the menu checkbox in step when the change comes from the gesture or the emergency
		// button.
		if (_toggle is not null) _toggle.Value = value;
		LoggerInstance.Msg(value ? $"Coilhead enabled. Look time {_settings.LookSeconds}s; freeze {_settings.FreezeSeconds}s; cooldown {_settings.CooldownSeconds}s." : "Coilhead disabled; released.");
	}

	public override void OnUpdate()
	{
		try
		{
			if (_enabled)
			{
				XRApi? xr = MarrowGame.xr;
				XRController? left = xr?.LeftController;
				XRController? right = xr?.RightController;
				// The gesture sees real input only when both XR controllers and both rig
				// controllers are present and active. Otherwise it receives zeros, which resets
				// it.
				bool hands = left is not null && right is not null && Player.LeftController != null && Player.RightController != null && Player.LeftController.isActiveAndEnabled && Player.RightController.isActiveAndEnabled;
				// The left B button is passed as the gesture's y input. A true result turns the
				// mod off; the check runs only while the mod is enabled.
				if (_gesture.Tick(hands, hands ? left!.Trigger : 0f, hands ? right!.Trigger : 0f, hands && left!.BButton, hands && right!.BButton, Time.realtimeSinceStartupAsDouble)) SetEnabled(false);
			}
			Menu();
			RigManager? rig = Player.RigManager;
			// A captured pose belongs to one rig and avatar, so swapping either resets everything
			// before the new references are stored.
			if (_rig != rig || (rig != null && _avatar != rig.avatar?.transform))
			{
				Reset();
				_rig = rig;
				_avatar = rig != null && rig.avatar != null ? rig.avatar.transform : null;
			}
			// Active requires the mod to be enabled and a server to exist when only players can
			// freeze. It also needs the rig, physics rig, avatar and head to be present, and
			// health to be absent or above zero, so a dead player never freezes.
			bool active = _enabled && (_mode != ObserverMode.Players || NetworkInfo.HasServer) && _rig != null && _rig.physicsRig != null && _avatar != null && Player.Head != null && (_rig.health == null || _rig.health.curr_Health > 0f);
			// Two Harmony postfixes go in on the first active networked frame:
			// PoseLock.AfterReadSkeleton on RigPose.ReadSkeleton and PlayerGaze.OnReceivePose on
			// NetworkPlayer.OnReceivePose. They are never removed.
			if (active && NetworkInfo.HasServer && !_poseHookReady)
			{
				LoggerInstance.Msg("Installing managed Fusion outgoing-pose hook.");
				HarmonyInstance.Patch(AccessTools.Method(typeof(LabFusion.Entities.RigPose), nameof(LabFusion.Entities.RigPose.ReadSkeleton)), postfix: new HarmonyMethod(AccessTools.Method(typeof(PoseLock), nameof(PoseLock.AfterReadSkeleton))));
				HarmonyInstance.Patch(AccessTools.Method(typeof(LabFusion.Entities.NetworkPlayer), nameof(LabFusion.Entities.NetworkPlayer.OnReceivePose)), postfix: new HarmonyMethod(AccessTools.Method(typeof(PlayerGaze), nameof(PlayerGaze.OnReceivePose))));
				_poseHookReady = true;
			}
			if (active) _pose.Track(_rig!); else _pose.StopTracking();
			// The player scan runs only online and outside NPC-only mode, and the NPC scan runs
			// outside players-only mode. A skipped scan empties its list so stale watchers stop
			// counting.
			if (active && NetworkInfo.HasServer && _mode != ObserverMode.NPCs) _scanner.Scan(Time.unscaledTime, _rig!, _watchers); else { _watchers.Clear(); _scanner.Clear(); }
			if (active && _mode != ObserverMode.Players) _npcScanner.Scan(Time.unscaledTime, _rig!, _npcWatchers); else { _npcWatchers.Clear(); _npcScanner.Clear(); }
			int total = _watchers.Count + _npcWatchers.Count;
			// Frozen is read before Tick so the edges into and out of a freeze can be detected.
			bool wasFrozen = _timer.Frozen;
			bool frozen = _timer.Tick(active, total > 0, Time.realtimeSinceStartupAsDouble);
			// While frozen, the pose is captured once per freeze and renewed every frame. On the
			// frame of release, or while a pose is still active, tracking stops; otherwise the
			// pose is only released.
			if (frozen)
			{
				// Rising edge only: 7.3 s remaining gives 8, 0.4 s gives 1, and values above 120
				// are capped.
				if (!wasFrozen) _freezeSegmentSeconds = Math.Clamp((int)Math.Ceiling(_timer.FreezeRemaining), 1, 120);
				if (!_pose.Active) _pose.Capture(_rig!, _timer.FreezeRemaining);
				_pose.Renew();
			}
			else if (wasFrozen || _pose.Active) _pose.StopTracking();
			else _pose.Release();
			// Logs once per transition; a release with watchers still present is reported as the
			// freeze limit.
			if (frozen != wasFrozen) LoggerInstance.Msg(frozen ? $"Frozen: {_watchers.Count} player(s), {_npcWatchers.Count} NPC(s)." : $"Released: {(total == 0 ? "unseen" : "freeze limit")}; pose callbacks cleared.");
			// Publishes every frame whether this client is active online, whether its pose is
			// locked, and the freeze length.
			_remote.Publish(active && NetworkInfo.HasServer, _pose.Active, _freezeSegmentSeconds);
			_remote.Update(_rig!);
			// Refreshes the status line five times a second.
			if (Time.unscaledTime >= _nextStatus)
			{
				_nextStatus = Time.unscaledTime + .2f;
				if (_status is not null)
				{
					// Checked in priority order: off, waiting, frozen, cooldown, countdown, look
					// time, ready. For example, a cooldown with 3.2 s left reads "FREE TO MOVE /
					// 3.2s".
					_status.ElementName = !_enabled ? "OFF  /  COILHEAD" : !active ? "WAITING  /  PLAYER OR LOBBY" : _pose.Active ? $"FROZEN  /  {_timer.FreezeRemaining:F1}s  /  {total} watching" : _timer.CooldownRemaining > 0 ? $"FREE TO MOVE  /  {_timer.CooldownRemaining:F1}s" : _timer.CountdownActive ? $"FREE  /  COUNTDOWN {_timer.FreezeRemaining:F1}s" : _timer.LookElapsed > 0 || total > 0 ? $"LOOK TIME  /  {_timer.LookElapsed:F2} / {_timer.LookSeconds:F2}s" : "READY  /  UNSEEN";
					_status.ElementColor = !_enabled ? Color.gray : _pose.Active ? Gold : _timer.CooldownRemaining > 0 ? Mint : Color.white;
				}
			}
		}
		catch (Exception ex)
		{
			Fail(ex);
		}
	}

	public override void OnFixedUpdate()
	{
		try
		{
			// Holds the pose during physics steps while frozen and releases it otherwise;
			// OnLateUpdate repeats the check for the visual hold.
			if (_enabled && _timer.Frozen) _pose.Hold(); else _pose.Release();
			_remote.HoldFixed();
		}
		catch (Exception ex) { Fail(ex); }
	}

	public override void OnLateUpdate()
	{
		try
		{
			if (_enabled && _timer.Frozen) _pose.HoldVisual(); else _pose.Release();
		}
		catch (Exception ex)
		{
			Fail(ex);
		}
		// HUD failures back off for 2 s and outline failures for 10 s. Both stay separate from
		// Fail, so a drawing error never turns off freezing.
		if (Time.unscaledTime >= _nextHudRetry)
		{
			try
			{
				_hud.Tick(Time.unscaledTime, _enabled && _showHud, _timer, _watchers.Count + _npcWatchers.Count);
			}
			catch (Exception ex)
			{
				_nextHudRetry = Time.unscaledTime + 2f;
				_hud.Hide();
				LoggerInstance.Warning("Coilhead HUD retry in 2s: " + ex.Message);
			}
		}
		if (Time.unscaledTime < _nextVisualRetry) return;
		try
		{
			if (_enabled && _showHighlights) _outline.Draw(_watchers, _npcWatchers, Player.Head, _settings.Color);
		}
		catch (Exception ex)
		{
			_nextVisualRetry = Time.unscaledTime + 10f;
			LoggerInstance.Warning("Coilhead visual retry in 10s: " + ex.Message);
		}
	}

	private void Fail(Exception ex)
	{
		// The mod is switched off before Reset, so it stays off even if Reset throws; that inner
		// error is only logged.
		_enabled = false;
		try { Reset(); if (_toggle is not null) _toggle.Value = false; } catch (Exception inner) { LoggerInstance.Error(inner); }
		LoggerInstance.Error("Coilhead disabled and released after an error: " + ex);
	}

	/// <summary>
	/// Clears every piece of per-session state and publishes not-frozen with the default 20 s. The
	/// rig references and remote peers are left for the scene-load and shutdown paths.
	/// </summary>
	private void Reset()
	{
		_pose.StopTracking();
		_timer.Reset();
		_gesture.Reset();
		_scanner.Clear();
		_watchers.Clear();
		_npcScanner.Clear();
		_npcWatchers.Clear();
		_outline.Clear();
		_hud.Hide();
		_nextVisualRetry = _nextHudRetry = 0f;
		_remote.Publish(false, false, 20);
	}

	public override void OnSceneWasLoaded(int buildIndex, string sceneName)
	{
		Reset();
		_remote.ResetPeers();
		// Forgetting the rig makes the next update treat the new scene's rig as a change and store
		// it.
		_rig = null;
		_avatar = null;
	}

	public override void OnDeinitializeMelon()
	{
		Reset();
		_remote.ResetPeers();
		_outline.Dispose();
		_hud.Dispose();
	}
}
