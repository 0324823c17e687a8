/*
 * Drives the built mod through the stub host: each test passes newline-separated host commands to
 * Run, which starts the mod, executes them, stops it and returns everything printed. Several tests
 * split that output on "menu: " so that each status block is checked on its own. Settings live in
 * UserData/MelonPreferences.cfg, which Run deletes unless a test needs the previous run's values.
 * The last test calls WatchTimer directly with explicit times instead of going through the host.
 */
using System;
using System.IO;
using BoneLib;
using Stubs;
using Xunit;

// The host and the stand-ins keep static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CoilHead;

public sealed class CoilHeadTests
{
	// Runs the host and returns what it printed; saved settings are dropped unless kept.
	private static string Run(string commands, bool keepSettings = false, Action before = null)
	{
		// Without the delete, one test's menu changes would be read back as saved values by the
		// next start.
		if (!keepSettings && File.Exists("UserData/MelonPreferences.cfg")) File.Delete("UserData/MelonPreferences.cfg");
		StringWriter output = new();
		Console.SetOut(output);
		Host.Start(typeof(CoilHeadMod).Assembly.Location);
		// This runs after Start, so a test can break the rig once the mod has initialised, as the
		// error test does with the physics head.
		before?.Invoke();
		foreach (string line in commands.Split('\n')) Host.Do(line);
		Host.Stop();
		return output.ToString();
	}

	[Fact]
	public void Loads_builds_its_menu_and_waits_for_a_lobby_in_players_mode()
	{
		string output = Run("status\nmenu Who can freeze you\nmenu Enable Coilhead\nnpc a 0 3 180\nwait 3\nstatus");
		Assert.Contains("[Coilhead mod] Coilhead mod 1.2.5 loaded.", output);
		Assert.Contains("menu: OFF  /  COILHEAD", output);
		Assert.Contains("menu: WAITING", output);
	}

	[Fact]
	public void Two_taps_switch_it_off()
	{
		string output = Run("menu Enable Coilhead\nwait 0.1\nhands 1 1 1 1\nwait 0.1\nhands 0 0 0 0\nwait 0.1\nhands 1 1 1 1\nwait 0.1");
		Assert.Contains("Coilhead disabled; released.", output);
	}

	[Fact]
	public void An_error_in_the_update_switches_it_off()
	{
		string output = Run("menu Enable Coilhead\nwait 0.5\nstatus", before: () => Player.RigManager!.physicsRig!.head = null);
		Assert.Contains("Coilhead disabled and released after an error", output);
		Assert.Contains("menu: OFF", output);
	}

	[Fact]
	public void An_npc_freezes_and_holds_the_body_until_it_looks_away()
	{
		// The NPC at (0, 3) turned 180 degrees faces -Z toward the headset at the origin, and
		// turned to 0 it faces away; moving the headset to x = 1 shows the body held at x = 0
		// until the NPC turns.
		string[] status = Run("menu Enable Coilhead\nnpc a 0 3 180\nwait 3\nhead 1 0 0\nwait 0.5\nstatus\nnpc a 0 3 0\nwait 0.5\nstatus").Split("menu: ");
		Assert.StartsWith("FROZEN  /  19.0s  /  1 watching", status[1]);
		Assert.Contains("body head: (0.00, 1.60, 0.00) avatar: (0.00, 1.60, 0.00) headset: (1.00", status[1]);
		Assert.StartsWith("FREE  /  COUNTDOWN", status[2]);
		Assert.Contains("body head: (1.00, 1.60, 0.00)", status[2]);
	}

	[Fact]
	public void A_menu_setting_is_saved_and_loaded_by_the_next_start()
	{
		// A trailing "-" presses the step-down button, so this run raises the look time, lowers
		// the freeze duration and moves the outline colour to its next value; the second run keeps
		// the file and expects those values back.
		Run("menu Look time before freezing\nmenu Freeze duration (seconds) -\nmenu Outline color");
		string output = Run("menu Enable Coilhead\nnpc a 0 3 180\nwait 3\nstatus", keepSettings: true);
		Assert.Contains("Look time 2.75s; freeze 19s", output);
		Assert.Contains("outlines: 1 RGBA(1.000, 0.900, 0.080, 1.000)", output);
	}

	[Fact]
	public void The_hud_and_outlines_show_while_frozen_unless_switched_off()
	{
		string[] status = Run("menu Enable Coilhead\nnpc a 0 3 180\nwait 3\nstatus\nmenu VR countdown\nmenu Watcher outlines\nwait 0.1\nstatus").Split("menu: ");
		Assert.Contains("hud: 20\noutlines: 1 RGBA(1.000, 0.000, 0.000, 1.000)", status[1]);
		Assert.Contains("hud: hidden\noutlines: 0", status[2]);
	}

	[Fact]
	public void A_player_watching_freezes_you_and_the_sent_pose_stays()
	{
		string output = Run("menu Enable Coilhead\nlobby on\npeer bob 0 3 180\nwait 3\nhead 1 0 0\nwait 0.5\nstatus");
		Assert.Matches(@"FROZEN  /  19\.\ds  /  1 watching", output);
		Assert.Contains("sent head: (0.00, 1.60, 0.00) published: True,True,20", output);
	}

	[Fact]
	public void A_peer_that_publishes_a_freeze_is_held_until_it_stops()
	{
		// The fifth argument is the freeze seconds eve publishes; while it is 10, eve's head stays
		// at x = 2 despite the move, and once it is 0 the head catches up to x = 3.
		string[] status = Run("lobby on\npeer eve 2 3 0 10\nwait 0.2\npeer eve 3 3 0 10\nwait 0.5\nstatus\npeer eve 3 3 0 0\nwait 0.2\nstatus").Split("menu: ");
		Assert.Contains("peer eve head: (2.00, 1.60, 3.00)", status[1]);
		Assert.Contains("peer eve head: (3.00, 1.60, 3.00)", status[2]);
	}

	[Fact]
	public void The_watch_timer_keeps_its_rules()
	{
		WatchTimer timer = new();
		timer.Configure(20, 10, 2f);
		timer.Tick(true, true, 0);
		timer.Tick(true, true, 1.5);
		Assert.False(timer.Tick(true, false, 4));
		Assert.True(timer.Tick(true, true, 4.5));
		timer.Configure(20, 10, 0f);
		timer.Tick(false, false, 5);
		Assert.True(timer.Tick(true, true, 6));
		timer.Configure(20, 10, 1f);
		timer.Tick(false, false, 0);
		timer.Tick(true, true, 0);
		Assert.True(timer.Tick(true, true, 1));
		Assert.False(timer.Tick(true, false, 2));
		Assert.Equal(19, timer.FreezeRemaining, 6);
		Assert.True(timer.Tick(true, true, 3));
		timer.Tick(true, false, 16);
		Assert.False(timer.Tick(true, true, 18));
		Assert.False(timer.Tick(true, true, 22));
		Assert.Equal(10, timer.CooldownRemaining);
		Assert.False(timer.Tick(true, true, 31));
		Assert.False(timer.Tick(true, true, 32));
		Assert.True(timer.Tick(true, true, 33));
	}
}
