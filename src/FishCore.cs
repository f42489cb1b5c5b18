/*
 * Sets up the fishing mod when it starts and drives the rod and cooler every frame.
 * OnInitializeMelon registers the cooler's slot type, the settings and a catalog item for each
 * rod, the cooler and every species, and wires the held-item handlers, the cooler's use and
 * create/remove hooks and records saving before a game save. If any step throws, the error is
 * logged and Host.Ok is not set. Loaded and Unloaded, given to Host.Init, start up and clear
 * records, water and sounds. OnUpdate runs only when Host.Update returns true, and OnGUI only once
 * Host.Ok is set and in game.
 */
using System;
using System.Collections.Generic;
using FybCommon;
using HarmonyLib;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.Injection;
using Il2CppScheduleOne;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.PlayerScripts;
using MelonLoader;
using UnityEngine;

[assembly: MelonInfo(typeof(FishingMod.FishCore), "Fishing", "1.0.0", "Fishing")]

namespace FishingMod;

/// <summary>
/// Casts a line over the water, and keeps a cooler for the catch.
/// </summary>
public sealed class FishCore : MelonMod
{
	/// <summary>
	/// Item ids, sharing the "fi_" prefix that is also passed to Host.Init.
	/// </summary>
	internal const string RodId = "fi_rod";
	internal const string ProRodId = "fi_prorod";
	internal const string CoolerId = "fi_cooler";

	/// <summary>
	/// These stay null until OnInitializeMelon creates them, so readers such as HoldingFish fall
	/// back to 1 through ?. and ??.
	/// </summary>
	internal static MelonPreferences_Entry<float> FishValue;
	internal static MelonPreferences_Entry<float> BiteTime;
	internal static MelonPreferences_Entry<float> Difficulty;
	private static MelonPreferences_Entry<float> _price;

	private static GameObject _bobber;

	/// <summary>
	/// Builds the bobber once, parents it under WoodKit.Models.Root and caches it. If that object
	/// is destroyed, Unity's != null check fails and a new one is built.
	/// </summary>
	internal static GameObject BobberTemplate
	{
		get
		{
			if (_bobber != null) return _bobber;
			_bobber = FishModels.Bobber();
			_bobber.transform.SetParent(WoodKit.Models.Root, false);
			return _bobber;
		}
	}

	public override void OnInitializeMelon()
	{
		try
		{
			// CoolerSlots has to be registered with IL2CPP as an IItemSlotOwner before any
			// instance of it is created.
			ClassInjector.RegisterTypeInIl2Cpp<CoolerSlots>(new RegisterTypeOptions { Interfaces = new Il2CppInterfaceCollection(new[] { typeof(IItemSlotOwner) }) });
			WoodKit.Host.Init(this, "Fishing", "Fishing", "fi_", null, Loaded, Unloaded);
			WoodKit.StorageGrid.Patch(HarmonyInstance);
			// Records.Save writes nothing until records are loaded, and nothing for a guest.
			FortifyApi.BeforeSave += Records.Save;

			var cfg = MelonPreferences.GetCategory("Fishing");
			_price = cfg.CreateEntry("PriceMultiplier", 1f, "Price multiplier", "Multiplies the shop prices (1 = normal, 0 = free). Applies after a game restart.");
			FishValue = cfg.CreateEntry("FishValue", 1f, "Fish value", "Multiplies what your fish sell for (1 = normal).");
			BiteTime = cfg.CreateEntry("BiteTime", 1f, "Time to a bite", "Multiplies how long you wait for a bite (1 = normal, 0.5 = twice as fast).");
			Difficulty = cfg.CreateEntry("Difficulty", 1f, "Reeling difficulty", "How fast the line tightens while you reel (1 = normal, 0.6 = easier, 1.4 = harder).");
			// The price is read through this delegate, so each call sees the entry's current
			// value, or 1 if the entry is missing.
			WoodKit.Kit.PriceMultiplier = () => _price?.Value ?? 1f;

			FortifyApi.SetNotifyIcon("fi_seatrout");

			WoodKit.Catalog.Add(new WoodKit.ItemSpec
			{
				Id = RodId,
				Name = "Fishing Rod",
				Kind = WoodKit.PlaceKind.Ground,
				Price = 250f,
				RotateStep = 0f,
				StackLimit = 1,
				IconColor = new Color(0.1f, 0.15f, 0.35f),
				BuildModel = () => FishModels.Rod(false),
				IconModel = () => FishModels.RodIcon(false),
				Description = "A spinning rod and reel. Hold it, aim at the water off the docks or anywhere along the bay and click to cast. Reaches 22 m.",
			});
			WoodKit.Catalog.Add(new WoodKit.ItemSpec
			{
				Id = ProRodId,
				Name = "Pro Fishing Rod",
				Kind = WoodKit.PlaceKind.Ground,
				Price = 1200f,
				RotateStep = 0f,
				StackLimit = 1,
				IconColor = new Color(0.35f, 0.05f, 0.05f),
				BuildModel = () => FishModels.Rod(true),
				IconModel = () => FishModels.RodIcon(true),
				Description = "A carbon rod with a gold reel. Casts further (32 m), gets bites sooner, reels faster, holds more tension and finds rare fish twice as often.",
			});
			WoodKit.Catalog.Add(new WoodKit.ItemSpec
			{
				Id = CoolerId,
				Name = "Cooler",
				Kind = WoodKit.PlaceKind.Ground,
				Price = 300f,
				RotateStep = 90f,
				StackLimit = 3,
				IconColor = new Color(0.10f, 0.30f, 0.60f),
				BuildModel = FishModels.Cooler,
				Description = "Keeps your catch on ice. 16 slots. Press E to open it and R to sell every fish in it and in your pockets.",
			});
			// Each species becomes a catalog item marked NotSold, stacking to 10, with its value
			// as price. Each lambda captures its own fish, because foreach gives a fresh variable
			// on every pass.
			foreach (var fish in Catch.Fish)
			{
				WoodKit.Catalog.Add(new WoodKit.ItemSpec
				{
					Id = fish.Id,
					Name = fish.Name,
					Kind = WoodKit.PlaceKind.Ground,
					Price = fish.Value,
					RotateStep = 0f,
					StackLimit = 10,
					NotSold = true,
					IconColor = fish.Body,
					BuildModel = () => FishModels.Of(fish),
					Description = $"{fish.Blurb} Sells for ${fish.Value:N0} at a cooler.",
				});
				WoodKit.Kit.CustomPlace[fish.Id] = HoldingFish;
			}
			// Both rods share one held-item handler.
			WoodKit.Kit.CustomPlace[RodId] = Rod.Held;
			WoodKit.Kit.CustomPlace[ProRodId] = Rod.Held;
			WoodKit.Kit.Use[CoolerId] = Cooler.TryUse;
			WoodKit.Kit.Created += Cooler.OnCreated;
			WoodKit.Kit.Removed += Cooler.OnRemoved;
			WoodKit.Kit.CanPickUp = Cooler.CanPickUp;
			WoodKit.Kit.DevGiveKey = KeyCode.Y;
			// This is set last, so it is true only when every registration above succeeded.
			WoodKit.Host.Ok = true;
			LoggerInstance.Msg("Fishing loaded. Rods and coolers are at Dan's Hardware and Handy Hank's Hardware.");
		}
		catch (Exception ex) { LoggerInstance.Error($"Fishing couldn't start: {ex.Message}. It needs MelonLoader 0.7 and S1API (Bars fork) 3.2.3 or newer."); }
	}

	/// <summary>
	/// Reads the saved catch log, clears water state and builds the sound clips ahead of the first
	/// catch.
	/// </summary>
	private static void Loaded()
	{
		Records.Load();
		Water.Reset();
		FishSound.Prewarm();
	}

	/// <summary>
	/// Records.Unload writes a guest's file before it clears the log.
	/// </summary>
	private static void Unloaded()
	{
		Rod.Unload();
		Cooler.Reset();
		Records.Unload();
		Water.Reset();
	}

	/// <summary>
	/// Starts at -100 so the first exception is logged at once.
	/// </summary>
	private static float _warnedAt = -100f;

	public override void OnUpdate()
	{
		if (!WoodKit.Host.Update()) return;
		try
		{
			Rod.Update();
			Cooler.Update();
			// The dev shortcuts need FortifyApi.DevKeys and either Ctrl key held.
			if (FortifyApi.DevKeys && (FortifyApi.KeyHeld(KeyCode.LeftControl) || FortifyApi.KeyHeld(KeyCode.RightControl)))
			{
				if (FortifyApi.KeyDown(KeyCode.Y)) WoodKit.Placement.DevGive();
				if (FortifyApi.KeyDown(KeyCode.U)) Water.DevGoToWater();
				if (FortifyApi.KeyDown(KeyCode.I))
				{
					Water.Scan(true);
					WoodKit.Kit.Log?.Msg($"Dev: {Rod.DevState}, region {Water.Region(Player.Local.transform.position)}.");
				}
				if (FortifyApi.KeyDown(KeyCode.O)) Rod.DevBite();
				if (FortifyApi.KeyDown(KeyCode.P)) Rod.DevLand();
				if (FortifyApi.KeyDown(KeyCode.J)) Water.DevGoToDocks();
				if (FortifyApi.KeyDown(KeyCode.K)) Cooler.DevFill(Player.Local.transform.position);
			}
		}
		catch (Exception ex)
		{
			// Logs at most one warning every 30 seconds. For example, with errors at 10 s and 25
			// s, only the one at 10 s is logged, since 25 - 10 = 15 is not over 30.
			if (Time.unscaledTime - _warnedAt > 30f)
			{
				_warnedAt = Time.unscaledTime;
				LoggerInstance.Warning("Fishing: " + ex.Message);
			}
		}
	}

	public override void OnGUI()
	{
		if (WoodKit.Host.Ok && FortifyApi.InGame)
		{
			// An error in Rod.Draw is swallowed so the hint below still draws.
			try { Rod.Draw(); } catch { }
			WoodKit.Host.DrawHint();
		}
	}

	// ----- catching and bagging -----

	/// <summary>A copy of a fish on a model, scaled to the real size, parked where nobody sees it.</summary>
	internal static GameObject Template(Species s)
	{
		// Uses the catalog spec's template first, then a cached copy. Otherwise it builds the
		// model, parents it under Models.Root and caches it by id. A destroyed cached model counts
		// as missing.
		var spec = WoodKit.Catalog.Get(s.Id);
		if (spec?.Template != null) return spec.Template;
		if (Templates.TryGetValue(s.Id, out var t) && t != null) return t;
		t = FishModels.Of(s);
		t.transform.SetParent(WoodKit.Models.Root, false);
		Templates[s.Id] = t;
		return t;
	}

	/// <summary>
	/// Always returns true. If the player aims within 3.5 m at a placed cooler and TryUse succeeds,
	/// the cooler's hint is used.
	/// </summary>
	private static bool HoldingFish(WoodKit.ItemSpec s, Camera cam, Player pl, out string hint)
	{
		hint = null;
		// Looking at a cooler puts the fish in it; looking at anything else tells you what it's worth.
		if (WoodKit.Placement.Aim(cam, 3.5f, pl, out var hit))
		{
			var c = WoodKit.Placement.FindPlaced(hit.collider);
			if (c != null && c.Spec.Id == CoolerId && Cooler.TryUse(c, hit, out hint)) return true;
		}
		var f = Catch.Get(s.Id);
		// Worth is the species value times FishValue, floored at 0. For example, a value of 40
		// with FishValue 1.5 shows $60, and a negative setting shows $0. An unknown species shows
		// $0.
		var worth = (f?.Value ?? 0f) * Mathf.Max(0f, FishValue?.Value ?? 1f);
		hint = $"{s.Name}: worth ${worth:N0}. Sell your catch at a Cooler (look at it and press R).";
		return true;
	}

	/// <summary>
	/// Fallback models for species whose catalog spec has no template, filled by Template.
	/// </summary>
	private static readonly Dictionary<string, GameObject> Templates = new Dictionary<string, GameObject>();
}
