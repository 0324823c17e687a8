// Stand-in host: loads a mod as MelonLoader does and plays the game's part at 60 frames a second,
// driven by the typed commands in the README.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BoneLib;
using BoneLib.BoneMenu;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.AI;
using Il2CppSLZ.Marrow.Input;
using Il2CppSLZ.Marrow.Utilities;
using LabFusion.Entities;
using LabFusion.Network;
using MelonLoader;
using UnityEngine;
using UnityEngine.UI;

namespace Stubs;

public static class Host
{
	private static readonly RigPose Sent = new();
	private static readonly Dictionary<string, AIBrain> Npcs = [];
	private static readonly Dictionary<string, (NetworkPlayer Player, RigPose Pose)> Peers = [];
	private static MelonMod _mod = null!;
	private static Transform _body = null!, _bone = null!;
	private static int _frame;

	public static void Main(string[] args)
	{
		Start(args[0]);
		while (Console.ReadLine() is { } line && line != "quit")
		{
			try { Do(line); } catch (Exception ex) { Console.WriteLine("host: " + ex.Message); }
		}
		Stop();
	}

	public static void Start(string path)
	{
		Assembly assembly = Assembly.LoadFrom(path);
		MelonInfoAttribute info = assembly.GetCustomAttribute<MelonInfoAttribute>()!;
		UnityEngine.Object.Live.Clear();
		Npcs.Clear();
		Do("lobby off");
		Do("hands 0 0 0 0");
		_frame = 0;
		Page.Root = new Page();
		// The headset with the main camera, both controllers, and the body, at (0, 1.6, 0) facing +Z.
		Player.Head = new GameObject("Headset").transform;
		Do("head 0 0 0");
		Camera.main = Player.Head.gameObject.AddComponent<Camera>();
		Player.LeftController = new GameObject("Left").AddComponent<BaseController>();
		Player.RightController = new GameObject("Right").AddComponent<BaseController>();
		Player.RigManager = Rig("Player");
		_body = Player.RigManager.physicsRig!.head!;
		_bone = Player.RigManager.avatar!.GetComponentsInChildren<Transform>()[^1];
		_mod = (MelonMod)Activator.CreateInstance(info.SystemType)!;
		_mod.LoggerInstance = new MelonLogger.Instance(info.Name);
		_mod.HarmonyInstance = new HarmonyLib.Harmony(assembly.FullName);
		_mod.OnInitializeMelon();
		Frame();
	}

	public static void Stop()
	{
		_mod.OnDeinitializeMelon();
		_mod.HarmonyInstance.UnpatchAll(_mod.HarmonyInstance.Id);
	}

	public static void Do(string line)
	{
		string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		float F(int i) => float.Parse(a[i], CultureInfo.InvariantCulture);
		Quaternion Yaw(int i) => Quaternion.Euler(0, F(i), 0);
		switch (a.FirstOrDefault())
		{
			case null: break;
			case "wait":
				for (int frames = (int)Math.Round(F(1) * 60); frames > 0; frames--) Frame();
				break;
			case "menu":
				bool down = a[^1] == "-";
				string name = string.Join(' ', a[1..(down ? ^1 : ^0)]);
				(Find(Page.Root!, name) ?? throw new ArgumentException("no menu element " + name)).Press(down);
				break;
			case "npc":
				if (!Npcs.TryGetValue(a[1], out AIBrain? brain)) Npcs[a[1]] = brain = new GameObject(a[1]).AddComponent<AIBrain>();
				brain.transform.position = new Vector3(F(2), 1.6f, F(3));
				brain.transform.rotation = Yaw(4);
				break;
			case "remove":
				if (Npcs.Remove(a[1], out AIBrain? gone)) UnityEngine.Object.Destroy(gone.gameObject);
				if (Peers.Remove(a[1], out var left)) NetworkPlayer.Players.Remove(left.Player);
				break;
			case "lobby":
				Peers.Clear();
				NetworkPlayer.Players.Clear();
				NetworkInfo.HasServer = a[1] == "on";
				if (NetworkInfo.HasServer) NetworkPlayer.Players.Add(new NetworkPlayer { Username = "local", RigManager = Player.RigManager });
				break;
			case "peer":
				if (!Peers.TryGetValue(a[1], out var peer)) NetworkPlayer.Players.Add((Peers[a[1]] = peer = (new NetworkPlayer { Username = a[1], RigManager = Rig(a[1]) }, new RigPose())).Player);
				peer.Pose.HeadPosition = new Vector3(F(2), 1.6f, F(3));
				peer.Pose.HeadRotation = Yaw(4);
				// What the peer's own copy of the mod publishes.
				int seconds = a.Length > 5 ? int.Parse(a[5]) : 0;
				peer.Player.Metadata["Coilhead.Freeze"] = $"True,{seconds > 0},{seconds}";
				break;
			case "head":
				Player.Head.position = new Vector3(F(1), 1.6f, F(2));
				Player.Head.rotation = Yaw(3);
				break;
			case "hands":
				MarrowGame.xr = new XRApi { LeftController = new() { Trigger = F(1), BButton = a[3] == "1" }, RightController = new() { Trigger = F(2), BButton = a[4] == "1" } };
				break;
			case "status":
				Element? label = Page.Root!.Pages.FirstOrDefault()?.Elements[0];
				LineRenderer[] lines = UnityEngine.Object.FindObjectsOfType<LineRenderer>();
				Console.WriteLine($"menu: {label?.ElementName} {label?.ElementColor}");
				Console.WriteLine("hud: " + (UnityEngine.Object.FindObjectsOfType<Text>().FirstOrDefault()?.text ?? "hidden"));
				Console.WriteLine($"outlines: {lines.Length} {string.Join(" ", lines.Select(l => l.startColor).Distinct())}");
				Console.WriteLine($"body head: {_body.position} avatar: {_bone.position} headset: {Player.Head.position}");
				if (NetworkInfo.HasServer) Console.WriteLine($"sent head: {Sent.HeadPosition} published: {string.Join(" ", NetworkPlayer.Players[0].Metadata.Values)}");
				foreach (var (key, value) in Peers) Console.WriteLine($"peer {key} head: {value.Player.RigManager!.physicsRig!.head!.position}");
				break;
			case "scene":
				foreach (AIBrain npc in Npcs.Values) UnityEngine.Object.Destroy(npc.gameObject);
				Npcs.Clear();
				_mod.OnSceneWasLoaded(1, "Scene");
				break;
			default:
				throw new ArgumentException("unknown command " + a[0]);
		}
	}

	// One frame: the body follows the headset, Fusion sends and receives poses, then the mod updates.
	private static void Frame()
	{
		// Time advances by exactly 1/60 s per frame here, whereas in Unity realtimeSinceStartup
		// follows the wall clock.
		Time.realtimeSinceStartupAsDouble = ++_frame / 60.0;
		Time.unscaledTime = (float)Time.realtimeSinceStartupAsDouble;
		_bone.position = _body.position = Player.Head.position;
		_bone.rotation = _body.rotation = Player.Head.rotation;
		if (NetworkInfo.HasServer)
		{
			Sent.ReadSkeleton();
			foreach (var (player, pose) in Peers.Values) player.OnReceivePose(pose);
		}
		_mod.OnUpdate();
		// This runs once per frame here, unlike Unity, whose fixed update follows its own fixed
		// time step and so can run zero or several times in a frame.
		_mod.OnFixedUpdate();
		_mod.OnLateUpdate();
	}

	private static Element? Find(Page page, string name) => page.Elements.Find(e => e.ElementName == name) ?? page.Pages.Select(p => Find(p, name)).FirstOrDefault(e => e is not null);

	// A body: a physics rig with a head, and an avatar with a head bone.
	private static RigManager Rig(string name)
	{
		RigManager rig = new GameObject(name).AddComponent<RigManager>();
		rig.physicsRig = Child(rig.transform, "PhysicsRig").AddComponent<PhysicsRig>();
		rig.physicsRig.head = Child(rig.physicsRig.transform, "Head").AddComponent<Rigidbody>().transform;
		rig.avatar = Child(rig.transform, "Avatar").AddComponent<Avatar>();
		Child(rig.avatar.transform, "Head");
		rig.health = new Health();
		return rig;
	}

	private static GameObject Child(Transform parent, string name)
	{
		GameObject child = new(name);
		child.transform.SetParent(parent, false);
		return child;
	}
}
