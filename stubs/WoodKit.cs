// Replacement for WoodKit, the maker's shared kit for shop items that are placed in the world
// (not to be had): only the members the mod calls, written from those calls. It registers the
// catalog with the game, lists it at the hardware stores, builds the models, runs the held item
// and the placed object looked at, places, picks up, and keeps the placements with the save.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using FybCommon;
using HarmonyLib;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Shop;
using MelonLoader;
using UnityEngine;
using Object = UnityEngine.Object;

namespace WoodKit
{
	public enum PlaceKind { Ground }

	public class ItemSpec
	{
		public string Id, Name, Description;
		public PlaceKind Kind;
		public float Price, RotateStep;
		public int StackLimit = 1;
		public bool NotSold;
		public Color IconColor;
		public Func<GameObject> BuildModel, IconModel;
		/// <summary>Built from BuildModel on the first load, parked under Models.Root; every placed copy is made from it.</summary>
		public GameObject Template;
	}

	/// <summary>Runs the held item for a frame; true when it handled the frame.</summary>
	public delegate bool PlaceHandler(ItemSpec spec, Camera cam, Player player, out string hint);
	/// <summary>Runs a placed object that is looked at; true when it handled the frame.</summary>
	public delegate bool UseHandler(Placement.Placed placed, RaycastHit hit, out string hint);

	public static class Kit
	{
		public static MelonLogger.Instance Log;
		public static Func<float> PriceMultiplier = () => 1f;
		public static readonly Dictionary<string, PlaceHandler> CustomPlace = new();
		public static readonly Dictionary<string, UseHandler> Use = new();
		public static Action<Placement.Placed> Created, Removed;
		public static Func<Placement.Placed, bool> CanPickUp = _ => true;
		/// <summary>The letter that, with Ctrl, gives one of each item. The mod reads it itself.</summary>
		public static KeyCode DevGiveKey;
	}

	public static class Catalog
	{
		internal static readonly List<ItemSpec> All = new();
		public static void Add(ItemSpec spec) => All.Add(spec);
		public static ItemSpec Get(string id) => All.FirstOrDefault(s => s.Id == id);
	}

	public static class Models
	{
		static GameObject _root;

		/// <summary>A parked, inactive root for templates, kept across loads.</summary>
		public static Transform Root
		{
			get
			{
				if (_root != null) return _root.transform;
				_root = new GameObject("WoodKit Models");
				_root.SetActive(false);
				Object.DontDestroyOnLoad(_root);
				return _root.transform;
			}
		}
	}

	public static class Placement
	{
		public sealed class Placed
		{
			public ItemSpec Spec;
			public GameObject Go;
			public string Text;
		}

		internal sealed class Record
		{
			public string Id { get; set; }
			public float[] Pos { get; set; }
			public float[] Rot { get; set; }
			public string Text { get; set; }
		}

		internal static readonly List<Placed> All = new();
		static readonly Dictionary<Placed, Record> Records = new();
		static string Key => Host.Id + ".Placed";

		/// <summary>A physics ray from the camera, passing through the player.</summary>
		public static bool Aim(Camera cam, float range, Player player, out RaycastHit hit)
		{
			hit = Physics.RaycastAll(cam.transform.position, cam.transform.forward, range)
				.FirstOrDefault(h => !Under(h.collider.transform, player.transform));
			return hit.collider != null;
		}

		static bool Under(Transform t, Transform root)
		{
			for (; t != null; t = t.parent) if (t == root) return true;
			return false;
		}

		public static Placed FindPlaced(Collider c) => c == null ? null : All.FirstOrDefault(p => p.Go != null && Under(c.transform, p.Go.transform));

		/// <summary>Writes the placement's saved record: what it is, where, and its text.</summary>
		public static void UpdateRecord(Placed p)
		{
			var t = p.Go.transform;
			Records[p] = new Record
			{
				Id = p.Spec.Id, Text = p.Text,
				Pos = new[] { t.position.x, t.position.y, t.position.z },
				Rot = new[] { t.rotation.x, t.rotation.y, t.rotation.z, t.rotation.w },
			};
		}

		public static void DevGive()
		{
			var pockets = PlayerSingleton<PlayerInventory>.Instance;
			int n = 0;
			foreach (var s in Catalog.All)
			{
				var item = Registry.GetItem<ItemDefinition>(s.Id)?.GetDefaultInstance(1);
				if (item == null || !pockets.CanItemFitInInventory(item)) continue;
				pockets.AddItemToInventory(item);
				n++;
			}
			Kit.Log?.Msg($"Dev: Ctrl+{Kit.DevGiveKey} gave you {n} of the {Catalog.All.Count} items.");
		}

		internal static Placed Place(ItemSpec spec, Vector3 at, Quaternion rot, string text)
		{
			var go = Object.Instantiate(spec.Template);
			go.SetActive(true);
			go.transform.position = at;
			go.transform.rotation = rot;
			var p = new Placed { Spec = spec, Go = go, Text = text };
			All.Add(p);
			UpdateRecord(p);
			Kit.Created?.Invoke(p);
			return p;
		}

		internal static void Remove(Placed p)
		{
			Kit.Removed?.Invoke(p);
			All.Remove(p);
			Records.Remove(p);
			Object.Destroy(p.Go);
		}

		internal static void Save() => FortifyApi.SetData(Key, JsonSerializer.Serialize(All.Select(p => Records[p])));

		internal static void Restore()
		{
			var text = FortifyApi.GetData(Key);
			if (text == null) return;
			foreach (var r in JsonSerializer.Deserialize<List<Record>>(text))
			{
				var spec = Catalog.Get(r.Id);
				if (spec?.Template != null)
					Place(spec, new Vector3(r.Pos[0], r.Pos[1], r.Pos[2]), new Quaternion(r.Rot[0], r.Rot[1], r.Rot[2], r.Rot[3]), r.Text);
			}
		}

		internal static void Drop()
		{
			All.Clear();
			Records.Clear();
		}
	}

	public static class StorageGrid
	{
		static StorageMenu _menu;
		static int _columns;

		/// <summary>Sets the menu's grid, remembering what it was.</summary>
		public static void Columns(StorageMenu menu, int columns, int slots)
		{
			if (_menu == null) { _menu = menu; _columns = menu.Columns; }
			menu.Columns = columns;
		}

		public static void Restore()
		{
			if (_menu == null) return;
			_menu.Columns = _columns;
			_menu = null;
		}

		/// <summary>Puts the grid back whenever the game closes the menu itself.</summary>
		public static void Patch(Harmony harmony) =>
			harmony.Patch(AccessTools.Method(typeof(StorageMenu), nameof(StorageMenu.CloseMenu)), postfix: new HarmonyMethod(typeof(StorageGrid), nameof(Restore)));
	}

	public static class Host
	{
		const float Reach = 3.5f;
		static Action _gui, _loaded, _unloaded;
		static bool _inGame;
		static string _hint;
		static float _pickUp, _turn;
		internal static string Id;

		/// <summary>Set by the mod once it has started; nothing runs until then.</summary>
		public static bool Ok;

		public static void Init(MelonMod mod, string id, string name, string prefix, Action gui, Action loaded, Action unloaded)
		{
			Kit.Log = mod.LoggerInstance;
			Id = id;
			_gui = gui; _loaded = loaded; _unloaded = unloaded;
			MelonPreferences.CreateCategory(id, name);
			FortifyApi.BeforeSave += Placement.Save;
		}

		/// <summary>Runs a frame; false while not in a game or not started.</summary>
		public static bool Update()
		{
			if (!Ok) return false;
			if (FortifyApi.InGame != _inGame)
			{
				_inGame = FortifyApi.InGame;
				if (_inGame) Enter();
				else { _unloaded?.Invoke(); Placement.Drop(); }
			}
			if (!_inGame) return false;

			_hint = null;
			var cam = Camera.main;
			var pl = Player.Local;
			var pockets = PlayerSingleton<PlayerInventory>.Instance;
			var held = Catalog.Get(pockets.EquippedSlot?.ItemInstance?.ID);
			if (held == null) LookAt(cam, pl, pockets);
			else if (!(Kit.CustomPlace.TryGetValue(held.Id, out var place) && place(held, cam, pl, out _hint))) PlaceOnGround(held, cam, pl, pockets);
			return true;
		}

		static void Enter()
		{
			foreach (var s in Catalog.All)
			{
				var def = Registry.GetItem<ItemDefinition>(s.Id) ?? new ItemDefinition { ID = s.Id };
				def.Name = s.Name; def.Description = s.Description; def.StackLimit = s.StackLimit;
				Registry.AddToRegistry(def);
				foreach (var shop in ShopInterface.AllShops.Where(x => !s.NotSold && x.ShopName.Contains("Hardware")))
				{
					shop.Listings.RemoveAll(l => l.Item.ID == s.Id);
					shop.Listings.Add(new ShopListing { Item = def, Price = s.Price * Kit.PriceMultiplier() });
				}
				if (s.Template != null) continue;
				s.Template = s.BuildModel();
				s.Template.SetActive(false);
				s.Template.transform.SetParent(Models.Root, false);
			}
			// Icons come after every template, since an icon may be posed from one.
			foreach (var s in Catalog.All)
			{
				var def = Registry.GetItem<ItemDefinition>(s.Id);
				def.IconBackground = s.IconColor;
				if (def.Icon != null) continue;
				def.Icon = s.IconModel?.Invoke();
				if (def.Icon != null) def.Icon.transform.SetParent(Models.Root, false);
				else def.Icon = s.Template;
			}
			Placement.Restore();
			_loaded?.Invoke();
		}

		static void PlaceOnGround(ItemSpec s, Camera cam, Player pl, PlayerInventory pockets)
		{
			if (!Placement.Aim(cam, Reach, pl, out var hit) || Placement.FindPlaced(hit.collider) != null) return;
			if (s.RotateStep > 0 && FortifyApi.KeyDown(KeyCode.R)) _turn += s.RotateStep;
			_hint = $"[Click] Place {s.Name}" + (s.RotateStep > 0 ? "    [R] Turn" : "");
			if (!GameInput.GetButtonDown(GameInput.ButtonCode.PrimaryClick)) return;
			Placement.Place(s, hit.point, Quaternion.Euler(0, _turn, 0), null);
			pockets.RemoveAmountOfItem(s.Id, 1);
		}

		static void LookAt(Camera cam, Player pl, PlayerInventory pockets)
		{
			var p = Placement.Aim(cam, Reach, pl, out var hit) ? Placement.FindPlaced(hit.collider) : null;
			if (p == null) { _pickUp = 0; return; }
			if (!(Kit.Use.TryGetValue(p.Spec.Id, out var use) && use(p, hit, out _hint)))
				_hint = $"[Hold Right Click] Pick up {p.Spec.Name}";

			// Holding right click about a second picks it up, when the mod allows it and it fits.
			_pickUp = GameInput.GetButton(GameInput.ButtonCode.SecondaryClick) ? _pickUp + Time.deltaTime : 0;
			if (_pickUp < 1f || !Kit.CanPickUp(p)) return;
			var item = Registry.GetItem<ItemDefinition>(p.Spec.Id).GetDefaultInstance(1);
			if (!pockets.CanItemFitInInventory(item)) return;
			_pickUp = 0;
			Placement.Remove(p);
			pockets.AddItemToInventory(item);
		}

		public static void DrawHint()
		{
			_gui?.Invoke();
			if (_hint != null)
				Ui.Text(new Rect(Screen.width / 2f - 400, Screen.height * 0.62f, 800, 30), _hint, 16, Color.white, TextAnchor.MiddleCenter, true);
		}
	}
}
