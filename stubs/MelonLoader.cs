// Stand-in for MelonLoader, the mod loader: the mod base class, its logger, its Harmony instance,
// the MelonInfo attribute, and preferences read from UserData/MelonPreferences.cfg.
using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;

namespace MelonLoader
{
	[AttributeUsage(AttributeTargets.Assembly)]
	public class MelonInfoAttribute : Attribute
	{
		public MelonInfoAttribute(Type type, string name, string version, string author)
		{
			// The version and author are dropped here, while MelonLoader's attribute also keeps
			// them as properties.
			SystemType = type; Name = name;
		}

		public Type SystemType { get; }
		public string Name { get; }
	}

	public abstract class MelonMod
	{
		// Handed over by the loader before OnInitializeMelon.
		public MelonLogger.Instance LoggerInstance { get; set; }
		public HarmonyLib.Harmony HarmonyInstance { get; set; }

		public virtual void OnInitializeMelon() { }
		public virtual void OnUpdate() { }
		public virtual void OnGUI() { }
	}

	public static class MelonLogger
	{
		public class Instance
		{
			readonly string _name;
			public Instance(string name) => _name = name;
			/// <summary>
			/// In this stub, messages only go to the console, while MelonLoader's logger also
			/// writes them to its log file.
			/// </summary>
			public void Msg(string text) => Console.WriteLine($"[{_name}] {text}");
			public void Warning(string text) => Console.WriteLine($"[{_name}] [WARNING] {text}");
			public void Error(string text) => Console.WriteLine($"[{_name}] [ERROR] {text}");
		}
	}

	public class MelonPreferences_Entry<T>
	{
		public T Value { get; set; }
	}

	public class MelonPreferences_Category
	{
		internal MelonPreferences_Category(string id) => Identifier = id;
		public string Identifier { get; }

		/// <summary>The value is the file's, where UserData/MelonPreferences.cfg sets it, else the default.</summary>
		public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value, string display_name = null, string description = null)
		{
			var entry = new MelonPreferences_Entry<T> { Value = default_value };
			var text = MelonPreferences.Read(Identifier, identifier);
			if (text != null)
				entry.Value = (T)Convert.ChangeType(text.Trim('"'), typeof(T), CultureInfo.InvariantCulture);
			return entry;
		}
	}

	public static class MelonPreferences
	{
		static readonly Dictionary<string, MelonPreferences_Category> Categories = new();

		public static MelonPreferences_Category CreateCategory(string identifier, string display_name = null) =>
			Categories.TryGetValue(identifier, out var c) ? c : Categories[identifier] = new MelonPreferences_Category(identifier);

		public static MelonPreferences_Category GetCategory(string identifier) =>
			Categories.TryGetValue(identifier, out var c) ? c : null;

		internal static string Read(string category, string key)
		{
			var file = Path.Combine(Utils.MelonEnvironment.UserDataDirectory, "MelonPreferences.cfg");
			if (!File.Exists(file)) return null;
			string section = null;
			foreach (var raw in File.ReadAllLines(file))
			{
				var line = raw.Trim();
				if (line.StartsWith("[") && line.EndsWith("]")) section = line.Trim('[', ']');
				else if (section == category && line.Contains('=') && line.Split('=')[0].Trim() == key)
					return line.Substring(line.IndexOf('=') + 1).Trim();
			}
			return null;
		}
	}
}

namespace MelonLoader.Utils
{
	public static class MelonEnvironment
	{
		public static string UserDataDirectory => Path.Combine(Directory.GetCurrentDirectory(), "UserData");
	}
}
