// Plays MelonLoader and the game for the mod: loads the mod as the loader does, builds a small
// world, and turns typed commands into frames of input at 30 frames a second. It prints what
// changed on screen; the log, sounds and notifications print themselves.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.GameTime;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.Networking;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Shop;
using Il2CppScheduleOne.Weather;
using MelonLoader;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Example;

public sealed class Game
{
	const float Dt = 1f / 30f;

	readonly MelonMod _mod;
	readonly PlayerInventory _pockets = new(8);
	readonly StorageMenu _menu = new();
	readonly SaveManager _save = new();
	readonly TimeManager _clock = new();
	readonly EnvironmentManager _weather = new();
	readonly MoneyManager _money = new() { cashBalance = 2000 };
	HashSet<string> _onScreen = new();
	float _printedAt;

	public Game()
	{
		// The game's lasting parts are up before any mod starts.
		Singleton<SaveManager>.Instance = _save;
		Singleton<StorageMenu>.Instance = _menu;
		PlayerSingleton<PlayerInventory>.Instance = _pockets;
		NetworkSingleton<TimeManager>.Instance = _clock;
		NetworkSingleton<EnvironmentManager>.Instance = _weather;
		NetworkSingleton<MoneyManager>.Instance = _money;
		Lobby.Instance = new Lobby();
		new ShopInterface("Dan's Hardware");
		new ShopInterface("Handy Hank's Hardware");
		_mod = LoadMod();
	}

	/// <summary>As the loader does: the mod's assembly names its mod class in MelonInfo.</summary>
	static MelonMod LoadMod()
	{
		var info = Assembly.Load("FishingMod").GetCustomAttribute<MelonInfoAttribute>();
		var mod = (MelonMod)Activator.CreateInstance(info.SystemType);
		mod.LoggerInstance = new MelonLogger.Instance(info.Name);
		mod.HarmonyInstance = new Harmony(info.Name);
		mod.OnInitializeMelon();
		return mod;
	}

	public void Run(string line)
	{
		line = line.Trim();
		if (line.Length == 0 || line.StartsWith("#")) return;
		Console.WriteLine("> " + line);
		var a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		float F(int i) => float.Parse(a[i], CultureInfo.InvariantCulture);
		Vector3 V() => new(F(1), F(2), F(3));
		try
		{
			switch (a[0])
			{
				case "load": Load(); break;
				case "save": _save.Save(); Console.WriteLine("Saved."); break;
				case "quit": Quit(); break;
				case "buy":
					var shop = ShopInterface.AllShops.FirstOrDefault(s => s.Listings.Any(l => l.Item.ID == a[1]));
					Console.WriteLine(shop?.Buy(a[1]) ?? $"No store sells {a[1]}.");
					break;
				case "give":
					var item = Registry.GetItem<ItemDefinition>(a[1])?.GetDefaultInstance(a.Length > 2 ? int.Parse(a[2]) : 1);
					if (item == null) Console.WriteLine($"There's no item {a[1]}.");
					else _pockets.AddItemToInventory(item);
					break;
				case "hold": _pockets.EquippedIndex = _pockets.hotbarSlots.FindIndex(s => s.ItemInstance?.ID == a[1]); break;
				case "at": Player.Local.transform.position = V(); break;
				case "look": Look(V()); break;
				case "click": Frames(1, KeyCode.Mouse0, null); return;
				case "reel": Frames(F(1), KeyCode.Mouse0, KeyCode.Mouse0); return;
				case "rhold": Frames(F(1), KeyCode.Mouse1, KeyCode.Mouse1); return;
				case "wait": Frames(F(1), null, null); return;
				case "key":
					Input.Set(a.Skip(1).Select(k => Enum.Parse<KeyCode>(k, true)), new KeyCode[0]);
					Frame();
					Print(true);
					return;
				case "time": _clock.CurrentTime = int.Parse(a[1]); break;
				case "rain": _weather._currentWeatherConditions.Rainy = F(1); break;
				case "seed": UnityEngine.Random.InitState(int.Parse(a[1])); break;
				case "deposit": Console.WriteLine($"Put {_menu.Deposit(_pockets, a[1], int.Parse(a[2]))} in."); break;
				case "take": Console.WriteLine($"Took {_menu.Take(_pockets, int.Parse(a[1]) - 1)}."); break;
				case "esc": _menu.CloseMenu(); break;
				case "join": Lobby.Instance.JoinAsGuest(ulong.Parse(a[1])); break;
				case "host": Lobby.Instance.LeaveLobby(); break;
				case "show": Show(); return;
				default: Console.WriteLine("Unknown command: " + a[0]); return;
			}
		}
		catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is NullReferenceException)
		{
			Console.WriteLine($"Can't do that ({e.Message}). Is a game loaded?");
			return;
		}
		Frames(Dt, null, null);
	}

	void Load()
	{
		// Leaving first, so the mod sees the old save go.
		if (Player.Local != null) { Quit(); Frame(); }
		_save.SaveFolder = Path.Combine(Directory.GetCurrentDirectory(), "Saves", "SaveGame_1");
		// Land on this side of the shore line (z = 0), the bay beyond it, and docks 100 m along.
		var ground = new GameObject("Ground");
		ground.transform.position = new Vector3(0, -0.5f, -200);
		ground.AddComponent<BoxCollider>().size = new Vector3(600, 1, 400);
		var water = new GameObject("Ocean Water");
		water.transform.position = new Vector3(0, -0.5f, 250);
		water.transform.localScale = new Vector3(600, 0.01f, 500);
		water.AddComponent<MeshRenderer>();
		var docks = new GameObject("Docks");
		docks.transform.position = new Vector3(100, -0.25f, 15);
		docks.transform.localScale = new Vector3(4, 0.5f, 30);
		docks.AddComponent<BoxCollider>();
		docks.AddComponent<MeshRenderer>();
		// The player on the shore, looking out over the water.
		var body = new GameObject("Player");
		body.transform.position = new Vector3(0, 0, -2);
		var eye = new GameObject("Camera");
		eye.transform.SetParent(body.transform, false);
		eye.transform.localPosition = new Vector3(0, 1.7f, 0);
		eye.transform.localRotation = Quaternion.Euler(12, 0, 0);
		eye.AddComponent<Camera>();
		Player.Local = body.AddComponent<Player>();
		_clock.CurrentTime = 1200;
		_weather._currentWeatherConditions.Rainy = 0;
	}

	void Quit()
	{
		_menu.CloseMenu();
		Player.Local = null;
		Object.UnloadScene();
	}

	void Look(Vector3 p)
	{
		var cam = Camera.main.transform;
		var d = p - cam.position;
		Player.Local.transform.rotation = Quaternion.Euler(0, Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg, 0);
		cam.localRotation = Quaternion.Euler(-Mathf.Atan2(d.y, new Vector2(d.x, d.z).magnitude) * Mathf.Rad2Deg, 0, 0);
	}

	/// <summary>Runs frames for that many seconds: the first with press down, all with held held.</summary>
	void Frames(float seconds, KeyCode? press, KeyCode? held)
	{
		int n = Math.Max(1, (int)Math.Round(seconds / Dt));
		for (int i = 0; i < n; i++)
		{
			Input.Set(i == 0 && press != null ? new[] { press.Value } : new KeyCode[0], held != null ? new[] { held.Value } : new KeyCode[0]);
			Frame();
			Print(i == n - 1);
		}
	}

	void Frame()
	{
		Time.Step(Dt);
		_clock.Tick(Dt);
		// The loader keeps a failing mod's errors in the log.
		try { _mod.OnUpdate(); } catch (Exception e) { _mod.LoggerInstance.Error(e.ToString()); }
		GUI.Drawn.Clear();
		try { _mod.OnGUI(); } catch (Exception e) { _mod.LoggerInstance.Error(e.ToString()); }
	}

	/// <summary>Prints the texts new on screen, at most twice a second until the command's last frame.</summary>
	void Print(bool last)
	{
		var fresh = GUI.Drawn.Where(t => t.Length > 0 && !_onScreen.Contains(t)).Distinct().ToList();
		if (fresh.Count == 0) _onScreen = new HashSet<string>(GUI.Drawn);
		if (fresh.Count == 0 || (!last && Time.time - _printedAt < 0.5f)) return;
		_onScreen = new HashSet<string>(GUI.Drawn);
		_printedAt = Time.time;
		foreach (var t in fresh) Console.WriteLine($"  [{_clock.CurrentTime / 100:00}:{_clock.CurrentTime % 100:00}] {t}");
	}

	void Show()
	{
		string Slot(ItemSlot s) => s.ItemInstance == null ? "-" : $"{s.ItemInstance.Name} x{s.Quantity}";
		Console.WriteLine("pockets: " + string.Join(", ", _pockets.hotbarSlots.Select((s, i) => (i == _pockets.EquippedIndex ? "*" : "") + Slot(s))));
		Console.WriteLine($"cash: ${_money.cashBalance:N0}    time: {_clock.CurrentTime:0000}    rain: {_weather._currentWeatherConditions.Rainy}");
		Console.WriteLine(!_menu.IsOpen ? "menu: closed"
			: $"menu: {_menu.Title}, {_menu.Columns} columns, \"{_menu.SubtitleLabel.text}\": " + string.Join(", ", _menu.OpenedOwner.ItemSlots.Select(Slot)));
		// What was placed in the world: the world's own colliders sit on root objects, a placed model's one level down.
		foreach (var c in Object.FindObjectsOfType<Collider>().Where(c => c.transform.parent != null && c.transform.parent.parent == null))
			Console.WriteLine($"placed: {c.transform.parent.name} at {c.transform.parent.position}");
		foreach (var s in ShopInterface.AllShops)
			Console.WriteLine($"{s.ShopName}: " + string.Join(", ", s.Listings.Select(l => $"{l.Item.Name} ${l.Price:N0}")));
	}
}
