// Stand-in for MelonLoader: the mod base, its logger, MelonInfo, and MelonPreferences, which keeps
// entries in UserData/MelonPreferences.cfg.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace MelonLoader;

[AttributeUsage(AttributeTargets.Assembly)]
public sealed class MelonInfoAttribute : Attribute
{
	public readonly Type SystemType;
	public readonly string Name;
	public MelonInfoAttribute(Type type, string name, string version, string? author) => (SystemType, Name) = (type, name);
}

public abstract class MelonMod
{
	public MelonLogger.Instance LoggerInstance { get; internal set; } = null!;
	public HarmonyLib.Harmony HarmonyInstance { get; internal set; } = null!;
	public virtual void OnInitializeMelon() { }
	public virtual void OnUpdate() { }
	public virtual void OnFixedUpdate() { }
	public virtual void OnLateUpdate() { }
	public virtual void OnSceneWasLoaded(int buildIndex, string sceneName) { }
	public virtual void OnDeinitializeMelon() { }
}

public static class MelonLogger
{
	public static void Warning(string text) => Console.WriteLine("[WARNING] " + text);

	public sealed class Instance(string name)
	{
		public void Msg(string text) => Console.WriteLine($"[{name}] {text}");
		public void Warning(string text) => Msg("[WARNING] " + text);
		public void Error(object error) => Msg("[ERROR] " + error);
	}
}

public static class MelonPreferences
{
	private const string SavePath = "UserData/MelonPreferences.cfg";
	private static readonly List<MelonPreferences_Category> Categories = [];

	public static MelonPreferences_Category CreateCategory(string name)
	{
		// In this stub a repeated name replaces the earlier category and its entries, whereas
		// MelonLoader hands back the existing category.
		Categories.RemoveAll(c => c.Name == name);
		Categories.Add(new MelonPreferences_Category(name));
		return Categories[^1];
	}

	public static void Save()
	{
		Directory.CreateDirectory("UserData");
		// This stub writes flat "Category.Entry = value" lines, unlike MelonLoader, which writes
		// TOML with one table per category.
		File.WriteAllLines(SavePath, Categories.SelectMany(c => c.Entries.Select(e => $"{c.Name}.{e.Key} = {Convert.ToString(e.Value(), CultureInfo.InvariantCulture)}")));
	}

	// The saved text of one entry, or null when none is saved.
	internal static string? Saved(string key) => (File.Exists(SavePath) ? File.ReadAllLines(SavePath) : []).Select(line => line.Split(" = ", 2)).FirstOrDefault(pair => pair[0] == key)?[1];
}

public sealed class MelonPreferences_Category(string name)
{
	public readonly string Name = name;
	internal readonly List<(string Key, Func<object?> Value)> Entries = [];

	public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value)
	{
		string? saved = MelonPreferences.Saved(Name + "." + identifier);
		MelonPreferences_Entry<T> entry = new() { Value = saved is null ? default_value : (T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), saved) : Convert.ChangeType(saved, typeof(T), CultureInfo.InvariantCulture)) };
		Entries.Add((identifier, () => entry.Value));
		return entry;
	}
}

public sealed class MelonPreferences_Entry<T>
{
	public T Value = default!;
}
