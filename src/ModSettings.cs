using MelonLoader;
using UnityEngine;

namespace CoilHead;

/// <summary>
/// The menu's settings, kept with MelonPreferences. Load reads the saved values; each change is
/// saved at once, since nothing else in the mod saves.
/// </summary>
internal sealed class ModSettings
{
	private MelonPreferences_Entry<float> _look = null!;
	private MelonPreferences_Entry<int> _freeze = null!, _cooldown = null!, _viewAngle = null!;
	private MelonPreferences_Entry<OutlineColor> _color = null!;
	// In the order of OutlineColor.
	private static readonly Color[] Colors = [Color.red, CoilHeadMod.Gold, CoilHeadMod.Mint, Color.white];

	internal void Load()
	{
		MelonPreferences_Category category = MelonPreferences.CreateCategory("Coilhead");
		_look = category.CreateEntry("LookSeconds", 2.5f);
		_freeze = category.CreateEntry("FreezeSeconds", 20);
		_cooldown = category.CreateEntry("CooldownSeconds", 10);
		_viewAngle = category.CreateEntry("ViewAngle", 60);
		_color = category.CreateEntry("OutlineColor", OutlineColor.Red);
	}

	internal float LookSeconds { get => _look.Value; set => Save(_look, value); }
	internal int FreezeSeconds { get => _freeze.Value; set => Save(_freeze, value); }
	internal int CooldownSeconds { get => _cooldown.Value; set => Save(_cooldown, value); }
	internal int ViewAngle { get => _viewAngle.Value; set => Save(_viewAngle, value); }
	internal OutlineColor ColorChoice { get => _color.Value; set => Save(_color, value); }

	internal Color Color => Colors[(int)ColorChoice];

	private static void Save<T>(MelonPreferences_Entry<T> entry, T value)
	{
		entry.Value = value;
		MelonPreferences.Save();
	}
}
