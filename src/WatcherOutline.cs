using System;
using System.Collections.Generic;
using Il2CppSLZ.Marrow.AI;
using LabFusion.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace CoilHead;

/// <summary>
/// A person-sized line rectangle around each watcher, facing the local head. Each watcher has
/// its own line, kept across frames and scene loads, as the HUD is.
/// </summary>
internal sealed class WatcherOutline : IDisposable
{
	private readonly Dictionary<object, LineRenderer> _lines = [];

	internal void Draw(List<NetworkPlayer> players, List<AIBrain> npcs, Transform head, Color color)
	{
		// All lines are hidden first, so those of watchers that are gone stay hidden.
		Clear();
		foreach (NetworkPlayer player in players)
		{
			if (PlayerGaze.TryGet(player, out Vector3 eye, out _)) Outline(player, eye, head.position, color);
		}
		foreach (AIBrain npc in npcs) Outline(npc, npc.transform.position, head.position, color);
	}

	private void Outline(object watcher, Vector3 eye, Vector3 head, Color color)
	{
		if (!_lines.TryGetValue(watcher, out LineRenderer? line))
		{
			GameObject lineObject = new("Coilhead.Outline") { hideFlags = HideFlags.HideAndDontSave };
			UnityEngine.Object.DontDestroyOnLoad(lineObject);
			line = lineObject.AddComponent<LineRenderer>();
			line.material = Graphic.defaultGraphicMaterial;
			line.loop = true;
			line.widthMultiplier = .02f;
			line.positionCount = 4;
			_lines[watcher] = line;
		}
		// Upright from the feet, 1.6 below the eyes, to just above them, and square to the head.
		Vector3 toward = head - eye;
		Vector3 side = new Vector3(toward.z, 0f, -toward.x).normalized * .35f;
		Vector3 top = eye + Vector3.up * .25f, bottom = eye - Vector3.up * 1.6f;
		line.SetPositions([bottom - side, top - side, top + side, bottom + side]);
		line.startColor = line.endColor = color;
		line.gameObject.SetActive(true);
	}

	internal void Clear()
	{
		foreach (LineRenderer line in _lines.Values) line.gameObject.SetActive(false);
	}

	public void Dispose()
	{
		foreach (LineRenderer line in _lines.Values) UnityEngine.Object.Destroy(line.gameObject);
		_lines.Clear();
	}
}
