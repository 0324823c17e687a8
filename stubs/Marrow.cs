// Stand-in for the game's Marrow types and Il2CppInterop: the fields the mod reads.
using System;
using Il2CppSLZ.Marrow.Input;
using UnityEngine;

namespace Il2CppSLZ.Marrow
{
	public sealed class RigManager : Component
	{
		public Avatar? avatar;
		public PhysicsRig? physicsRig;
		public Health? health;
	}

	public sealed class Avatar : Component { }

	public sealed class PhysicsRig : Component
	{
		public Transform? head;
	}

	public sealed class Health
	{
		public float curr_Health = 100f;
	}

	public sealed class BaseController : Behaviour { }
}

namespace Il2CppSLZ.Marrow.AI
{
	public sealed class AIBrain : Component
	{
		public bool isDead;
	}
}

namespace Il2CppSLZ.Marrow.Input
{
	public sealed class XRApi
	{
		public XRController? LeftController, RightController;
	}

	public sealed class XRController
	{
		public float Trigger;
		public bool BButton;
	}
}

namespace Il2CppSLZ.Marrow.Utilities
{
	public static class MarrowGame
	{
		public static XRApi? xr;
	}
}

namespace Il2CppInterop.Runtime
{
	public static class Il2CppType
	{
		/// <summary>
		/// This stub gives a System.Type, unlike Il2CppInterop, which gives an Il2CppSystem.Type.
		/// </summary>
		public static Type Of<T>() => typeof(T);
	}
}
