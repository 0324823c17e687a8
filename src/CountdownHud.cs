/*
 * Shows the whole seconds of an active freeze countdown on a world-space canvas. The canvas is
 * parented to the headset camera and sits in a lower-right corner that both eyes can see. Tick
 * runs every late update: it builds the canvas on first need, moves and scales it with the camera,
 * and hides it whenever there is no countdown, no camera or no layer the camera renders. The text
 * is rewritten only when the displayed second changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace CoilHead;

internal sealed class CountdownHud : IDisposable
{
	private GameObject? _root;
	private Canvas? _canvas;
	private Text? _number;
	private Material? _material;
	private Font? _font;
	/// <summary>
	/// The -1 values force a layer assignment and a text write the next time the canvas is shown;
	/// Hide resets _lastSecond for that reason.
	/// </summary>
	private int _layer = -1;
	private int _lastSecond = -1;
	internal void Tick(float now, bool visible, WatchTimer timer, int watchers)
	{
		CountdownReading reading = CountdownReading.Read(visible, timer);
		if (!reading.Visible) { Hide(); return; }
		Camera? camera = HeadsetView.Camera();
		if (camera == null) { Hide(); return; }
		// Unity's null check also catches a destroyed root, which triggers a rebuild.
		if (_root == null) Build();
		_canvas!.worldCamera = camera;
		Transform root = _root!.transform;
		if (root.parent != camera.transform) root.SetParent(camera.transform, false);
		// With a near plane of 0.01 the distance is 1.15; with a near plane of 1.0 it becomes 1.3.
		float distance = Math.Max(1.15f, camera.nearClipPlane + .3f);
		root.localPosition = CornerPosition(camera, distance);
		root.localRotation = Quaternion.identity;
		// Scale grows with distance so the text keeps the same angular size. At 1.15, the 110-unit
		// canvas is about 0.108 units wide.
		float size = distance * .00085f;
		root.localScale = new Vector3(size, size, size);
		// A negative layer means the camera renders no layer the canvas could use, so it stays
		// hidden.
		int layer = HeadsetView.VisibleLayer(camera.cullingMask);
		if (layer < 0) { Hide(); return; }
		if (_layer != layer)
		{
			foreach (Transform child in _root.GetComponentsInChildren<Transform>(true)) child.gameObject.layer = layer;
			_layer = layer;
		}
		if (_lastSecond != reading.Seconds)
		{
			_number!.text = reading.Seconds.ToString();
			// The last three seconds turn amber.
			_number.color = reading.Seconds <= 3 ? new Color(1f, .78f, .28f, 1f) : new Color(1f, .96f, .78f, 1f);
			_lastSecond = reading.Seconds;
		}
		if (!_root.activeSelf) _root.SetActive(true);
	}

	private static Vector3 CornerPosition(Camera camera, float distance)
	{
		try
		{
			// If the stereo projection matrices cannot be read, a fixed offset is used instead.
			Matrix4x4 left = camera.GetStereoProjectionMatrix(Camera.StereoscopicEye.Left);
			Matrix4x4 right = camera.GetStereoProjectionMatrix(Camera.StereoscopicEye.Right);
			return CountdownPlacement.Position(distance, left[0, 0], left[0, 2], left[1, 1], left[1, 2], right[0, 0], right[0, 2], right[1, 1], right[1, 2]);
		}
		catch { return new Vector3(distance * .48f, -distance * .38f, distance); }
	}

	private void Build()
	{
		// Clears any leftovers from an earlier or partial build.
		Dispose();
		try
		{
			try { _font = Resources.GetBuiltinResource<Font>("Arial.ttf"); }
			catch { _font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf"); }
			if (_font == null) _font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
			if (_font == null) throw new InvalidOperationException("Countdown font unavailable");
			// Render queue 5000 and ZTest mode 8, which is CompareFunction.Always, make the text
			// draw over scene geometry.
			_material = new Material(Graphic.defaultGraphicMaterial) { hideFlags = HideFlags.HideAndDontSave, renderQueue = 5000 };
			_material.SetInt("unity_GUIZTestMode", 8);
			// The root is created inactive and survives scene loads; Tick activates it only after
			// it has been placed.
			_root = new GameObject("Mannequin.VR.Countdown", Il2CppInterop.Runtime.Il2CppType.Of<RectTransform>()) { hideFlags = HideFlags.HideAndDontSave };
			_root.SetActive(false);
			UnityEngine.Object.DontDestroyOnLoad(_root);
			_canvas = _root.AddComponent<Canvas>();
			_canvas.renderMode = RenderMode.WorldSpace;
			_canvas.sortingOrder = 32700;
			RectTransform rootRect = _root.GetComponent<RectTransform>();
			rootRect.sizeDelta = new Vector2(110f, 80f);
			GameObject textObject = new("Seconds", Il2CppInterop.Runtime.Il2CppType.Of<RectTransform>());
			RectTransform rect = textObject.GetComponent<RectTransform>();
			rect.SetParent(_root.transform, false);
			rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(.5f, .5f);
			rect.sizeDelta = new Vector2(110f, 80f);
			_number = textObject.AddComponent<Text>();
			_number.font = _font;
			_number.fontSize = 56;
			_number.fontStyle = FontStyle.Bold;
			_number.material = _material;
			_number.alignment = TextAnchor.MiddleCenter;
			_number.raycastTarget = false;
			_number.supportRichText = false;
			Shadow shadow = textObject.AddComponent<Shadow>();
			shadow.effectColor = new Color(0f, 0f, 0f, .85f);
			shadow.effectDistance = new Vector2(1.5f, -1.5f);
		}
		catch
		{
			// Disposes the partial objects and rethrows, so the caller's catch hides the HUD and
			// retries after 2 s.
			Dispose();
			throw;
		}
	}

	internal void Hide()
	{
		if (_root != null && _root.activeSelf) _root.SetActive(false);
		_lastSecond = -1;
	}
	public void Dispose()
	{
		Hide();
		// The built-in font is not destroyed, since it is not owned here.
		if (_root != null) UnityEngine.Object.Destroy(_root);
		if (_material != null) UnityEngine.Object.Destroy(_material);
		_root = null; _canvas = null; _number = null; _material = null; _layer = -1;
	}
}
