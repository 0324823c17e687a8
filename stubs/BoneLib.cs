// Stand-in for BoneLib: the local player's parts and BoneMenu. Only the host presses an element.
using System;
using System.Collections.Generic;
using Il2CppSLZ.Marrow;
using UnityEngine;

namespace BoneLib
{
	public static class Player
	{
		public static RigManager? RigManager;
		public static Transform Head = null!;
		public static BaseController? LeftController, RightController;
	}
}

namespace BoneLib.BoneMenu
{
	public sealed class Page
	{
		public static Page? Root;
		internal readonly List<Page> Pages = [];
		internal readonly List<Element> Elements = [];
		/// <summary>
		/// This stub drops the name, colour, element limit and link flag, so the page is unnamed
		/// and only added to Pages, whereas BoneLib names the page.
		/// </summary>
		public Page CreatePage(string name, Color color, int maxElements, bool createLink)
		{
			Pages.Add(new Page());
			return Pages[^1];
		}
		public FunctionElement CreateFunction(string name, Color color, Action callback) => Add(new FunctionElement(name, color) { Press = _ => callback() });
		public BoolElement CreateBool(string name, Color color, bool value, Action<bool> callback)
		{
			BoolElement element = Add(new BoolElement(name, color) { Value = value });
			element.Press = _ => callback(element.Value = !element.Value);
			return element;
		}
		// An enum steps to its next value and wraps; a number steps by its increment within its bounds.
		public Element CreateEnum(string name, Color color, Enum value, Action<Enum> callback)
		{
			Array values = Enum.GetValues(value.GetType());
			return Add(new Element(name, color) { Press = down => callback(value = (Enum)values.GetValue((Array.IndexOf(values, value) + (down ? values.Length - 1 : 1)) % values.Length)!) });
		}
		public Element CreateInt(string name, Color color, int value, int increment, int min, int max, Action<int> callback) => Add(new Element(name, color) { Press = down => callback(value = Math.Clamp(value + (down ? -increment : increment), min, max)) });
		public Element CreateFloat(string name, Color color, float value, float increment, float min, float max, Action<float> callback) => Add(new Element(name, color) { Press = down => callback(value = Math.Clamp(value + (down ? -increment : increment), min, max)) });
		private T Add<T>(T element) where T : Element
		{
			Elements.Add(element);
			return element;
		}
	}

	public class Element(string name, Color color)
	{
		public string ElementName = name;
		public Color ElementColor = color;
		// A press of the element's button; true is the button that steps down.
		internal Action<bool> Press = _ => { };
		/// <summary>
		/// The text is discarded in this stub, while BoneLib shows it as the element's tooltip.
		/// </summary>
		public void SetTooltip(string text) { }
	}

	public sealed class FunctionElement(string name, Color color) : Element(name, color);

	public sealed class BoolElement(string name, Color color) : Element(name, color)
	{
		public bool Value;
	}
}
