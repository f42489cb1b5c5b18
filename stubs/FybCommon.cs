// Replacement for FybCommon, the maker's shared mod library (not to be had): only the members the
// mod calls, written from those calls. It reads the game's state and the engine's input, keeps
// text with the current save, prints notifications, draws text as GUI labels and loads the mod's
// embedded .glb models with SharpGLTF.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Networking;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using SharpGLTF.Schema2;
using UnityEngine;
using Material = UnityEngine.Material;

namespace FybCommon
{
	public static class FortifyApi
	{
		static MelonPreferences_Entry<bool> _devKeys;
		static readonly Dictionary<string, Material> Mats = new();

		/// <summary>Raised when the game saves, before it writes its files.</summary>
		public static event Action BeforeSave;

		static FortifyApi() => Singleton<SaveManager>.Instance.onSaveStart += () => BeforeSave?.Invoke();

		public static bool InGame => Player.Local != null;
		public static bool IsGuest => Lobby.Instance != null && Lobby.Instance.IsInLobby && !Lobby.Instance.IsHost;
		public static bool KeyDown(KeyCode key) => Input.GetKeyDown(key);
		public static bool KeyHeld(KeyCode key) => Input.GetKey(key);

		/// <summary>The game's interact key.</summary>
		public static KeyCode UseKey => KeyCode.E;

		/// <summary>Ctrl + letter shortcuts for testing; set DevKeys = true under [FybCommon] in the preferences.</summary>
		public static bool DevKeys =>
			(_devKeys ??= MelonPreferences.CreateCategory("FybCommon").CreateEntry("DevKeys", false, "Dev keys", "Ctrl + letter shortcuts for testing.")).Value;

		/// <summary>One material per name, made on first use. There is no renderer, so metallic and smoothness go nowhere.</summary>
		public static Material Mat(string name, Color color, float metallic, float smoothness)
		{
			if (!Mats.TryGetValue(name, out var m) || m == null)
				Mats[name] = m = new Material(Shader.Find("Standard")) { name = name, color = color };
			return m;
		}

		static string DataFile(string key) => Path.Combine(Singleton<SaveManager>.Instance.SaveFolder, "Mods", key + ".txt");

		/// <summary>Text kept with the current save, or null if it has none.</summary>
		public static string GetData(string key) => File.Exists(DataFile(key)) ? File.ReadAllText(DataFile(key)) : null;

		public static void SetData(string key, string text)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(DataFile(key)));
			File.WriteAllText(DataFile(key), text);
		}

		/// <summary>The item whose icon the phone shows beside the mod's notifications.</summary>
		public static string NotifyIcon { get; private set; }
		public static void SetNotifyIcon(string itemId) => NotifyIcon = itemId;
		public static void Notify(string title, string text) => Console.WriteLine($"notify: {title}: {text}");
	}

	public static class Ui
	{
		public static void Text(Rect r, string text, int size, Color color, TextAnchor anchor, bool bold) => GUI.Label(r, text);
		// There is no renderer here, so boxes and frames draw nothing.
		public static void Fill(Rect r, Color color) { }
		public static void Frame(Rect r, Color color, float thickness) { }
	}

	public static class Shared
	{
		public static ulong LobbyId() => Lobby.Instance != null && Lobby.Instance.IsInLobby ? Lobby.Instance.LobbyID : 0;
	}

	public static class GltfLoader
	{
		/// <summary>Builds a .glb embedded in the calling mod under parent: one object per node, named as in the file.</summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static GameObject LoadEmbedded(string file, Transform parent)
		{
			var asm = Assembly.GetCallingAssembly();
			var res = asm.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("." + file, StringComparison.OrdinalIgnoreCase))
				?? throw new FileNotFoundException($"{file} isn't embedded in {asm.GetName().Name}.");
			ModelRoot model;
			using (var s = asm.GetManifestResourceStream(res)) model = ModelRoot.ReadGLB(s, new ReadSettings());

			var mats = new Dictionary<int, Material>();
			var root = new GameObject(Path.GetFileNameWithoutExtension(file));
			root.transform.SetParent(parent, false);
			void Build(Node n, Transform under)
			{
				var go = new GameObject(n.Name);
				go.transform.SetParent(under, false);
				// glTF is right-handed and Unity left-handed: x is mirrored.
				var t = n.LocalTransform;
				go.transform.localPosition = new Vector3(-t.Translation.X, t.Translation.Y, t.Translation.Z);
				go.transform.localRotation = new Quaternion(t.Rotation.X, -t.Rotation.Y, -t.Rotation.Z, t.Rotation.W);
				go.transform.localScale = new Vector3(t.Scale.X, t.Scale.Y, t.Scale.Z);
				var m = n.Mesh?.Primitives.FirstOrDefault()?.Material;
				if (m != null && !mats.ContainsKey(m.LogicalIndex))
				{
					var c = m.FindChannel("BaseColor")?.Color ?? System.Numerics.Vector4.One;
					mats[m.LogicalIndex] = new Material(Shader.Find("Standard")) { name = m.Name, color = new Color(c.X, c.Y, c.Z, c.W) };
				}
				if (n.Mesh != null) go.AddComponent<MeshRenderer>().sharedMaterial = m == null ? null : mats[m.LogicalIndex];
				foreach (var child in n.VisualChildren) Build(child, go.transform);
			}
			foreach (var n in model.DefaultScene.VisualChildren) Build(n, root.transform);
			return root;
		}
	}
}
