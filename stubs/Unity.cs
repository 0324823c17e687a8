// Stand-in for UnityEngine and UnityEngine.UI: the members the mod calls, as plain data. Vector
// maths hands on to System.Numerics; nothing renders.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using N = System.Numerics;

namespace UnityEngine
{
	public record struct Vector2(float x, float y);

	public record struct Vector3(float x, float y, float z)
	{
		public static Vector3 up => new(0, 1, 0);
		public static Vector3 forward => new(0, 0, 1);
		/// <summary>
		/// A zero vector gives NaN here, and so does Angle, whereas Unity gives the zero vector and
		/// an angle of 0.
		/// </summary>
		public Vector3 normalized => N.Vector3.Normalize(this);
		public static implicit operator N.Vector3(Vector3 v) => new(v.x, v.y, v.z);
		public static implicit operator Vector3(N.Vector3 v) => new(v.X, v.Y, v.Z);
		public static Vector3 operator +(Vector3 a, Vector3 b) => (N.Vector3)a + (N.Vector3)b;
		public static Vector3 operator -(Vector3 a, Vector3 b) => (N.Vector3)a - (N.Vector3)b;
		public static Vector3 operator *(Vector3 a, float b) => (N.Vector3)a * b;
		public static float Angle(Vector3 from, Vector3 to) => MathF.Acos(Math.Clamp(N.Vector3.Dot(from.normalized, to.normalized), -1, 1)) * 180 / MathF.PI;
		public override string ToString() => string.Create(CultureInfo.InvariantCulture, $"({x:F2}, {y:F2}, {z:F2})");
	}

	public record struct Quaternion(float x, float y, float z, float w)
	{
		public static Quaternion identity => new(0, 0, 0, 1);
		public static implicit operator N.Quaternion(Quaternion q) => new(q.x, q.y, q.z, q.w);
		public static implicit operator Quaternion(N.Quaternion q) => new(q.X, q.Y, q.Z, q.W);
		public static Quaternion Euler(float x, float y, float z) => N.Quaternion.CreateFromYawPitchRoll(y * MathF.PI / 180, x * MathF.PI / 180, z * MathF.PI / 180);
		public static Vector3 operator *(Quaternion q, Vector3 v) => N.Vector3.Transform(v, q);
	}

	// The projection of a symmetric eye with a 90-degree view.
	public readonly struct Matrix4x4
	{
		public float this[int row, int column] => row == column && row < 2 ? 1 : 0;
	}

	public record struct Color(float r, float g, float b, float a = 1f)
	{
		public static Color gray => new(.5f, .5f, .5f);
		public static Color white => new(1, 1, 1);
		public static Color red => new(1, 0, 0);
		public override string ToString() => string.Create(CultureInfo.InvariantCulture, $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})");
	}

	public enum HideFlags { HideAndDontSave }
	public enum RenderMode { WorldSpace }
	public enum FontStyle { Bold }
	public enum TextAnchor { MiddleCenter }

	public class Object
	{
		// Every GameObject not yet destroyed, for FindObjectsOfType.
		internal static readonly List<GameObject> Live = [];
		public HideFlags hideFlags;
		/// <summary>
		/// This unlists the object and its children at once and ignores a component target, whereas
		/// Unity destroys at frame end and can remove a component.
		/// </summary>
		public static void Destroy(Object target)
		{
			if (target is GameObject gameObject) foreach (Transform child in gameObject.GetComponentsInChildren<Transform>(true)) Live.Remove(child.gameObject);
		}
		public static void DontDestroyOnLoad(Object target) { }
		public static T[] FindObjectsOfType<T>() => Live.Where(g => g.activeInHierarchy).SelectMany(g => g.Components.OfType<T>()).ToArray();
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> Components = [];
		public int layer;
		public Transform transform { get; }
		public bool activeSelf = true;
		public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		/// <summary>
		/// Of the listed components, only RectTransform is honoured here, whereas Unity adds every
		/// listed type.
		/// </summary>
		public GameObject(string name, params Type[] components)
		{
			transform = Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
			Live.Add(this);
		}
		public void SetActive(bool value) => activeSelf = value;
		public T AddComponent<T>() where T : Component, new() => Attach(new T());
		private T Attach<T>(T component) where T : Component
		{
			component.gameObject = this;
			Components.Add(component);
			return component;
		}
		/// <summary>
		/// This throws when none is found, whereas Unity returns null.
		/// </summary>
		public T GetComponent<T>() => Components.OfType<T>().First();
		/// <summary>
		/// Inactive children are always included here, whereas Unity skips them unless asked.
		/// </summary>
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Components.OfType<T>().Concat(transform.Children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; } = null!;
		public Transform transform => gameObject.transform;
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
	}

	public class Behaviour : Component
	{
		public bool isActiveAndEnabled => gameObject.activeInHierarchy;
	}

	public class Transform : Component
	{
		internal readonly List<Transform> Children = [];
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = new(1, 1, 1);
		public Transform? parent { get; private set; }
		// Nothing reads a world pose under a turned parent, so a parent's turn is left out.
		public Vector3 position { get => (parent?.position ?? default) + localPosition; set => localPosition = value - (parent?.position ?? default); }
		public Quaternion rotation { get => localRotation; set => localRotation = value; }
		public Vector3 forward => rotation * Vector3.forward;
		/// <summary>
		/// worldPositionStays is ignored, so the local position is kept, whereas Unity keeps the
		/// world position by default.
		/// </summary>
		public void SetParent(Transform? value, bool worldPositionStays = true)
		{
			parent?.Children.Remove(this);
			parent = value;
			value?.Children.Add(this);
		}
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 sizeDelta, anchorMin, anchorMax, pivot;
	}

	public sealed class Rigidbody : Component
	{
		public Vector3 velocity, angularVelocity;
		public Vector3 position { get => transform.position; set => transform.position = value; }
		public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
	}

	public sealed class Camera : Behaviour
	{
		public enum StereoscopicEye { Left, Right }
		public static Camera? main;
		public float nearClipPlane = .01f;
		public int cullingMask = -1;
		/// <summary>
		/// Both eyes get the same matrix here, unlike Unity, which gives each eye its own.
		/// </summary>
		public Matrix4x4 GetStereoProjectionMatrix(StereoscopicEye eye) => default;
	}

	public sealed class Canvas : Behaviour
	{
		public Camera? worldCamera;
		public RenderMode renderMode;
		public int sortingOrder;
	}

	public sealed class LineRenderer : Component
	{
		public Material? material;
		public bool loop;
		public float widthMultiplier;
		public int positionCount;
		public Color startColor, endColor;
		public void SetPositions(Vector3[] positions) { }
	}

	public sealed class Material : Object
	{
		public int renderQueue;
		public Material(Material? source = null) { }
		public void SetInt(string name, int value) { }
	}

	public sealed class Font : Object { }

	public static class Resources
	{
		public static T GetBuiltinResource<T>(string path) where T : Object, new() => new();
	}

	public static class Time
	{
		public static double realtimeSinceStartupAsDouble;
		public static float unscaledTime;
	}
}

namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public static Material defaultGraphicMaterial = new();
		public Color color;
		public Material? material;
		public bool raycastTarget;
	}

	public sealed class Text : Graphic
	{
		public Font? font;
		public int fontSize;
		public FontStyle fontStyle;
		public TextAnchor alignment;
		public bool supportRichText;
		public string text = "";
	}

	public sealed class Shadow : Behaviour
	{
		public Color effectColor;
		public Vector2 effectDistance;
	}
}
