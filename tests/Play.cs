using System;
using System.IO;
using System.Linq;
using FishingMod;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;
using Xunit;

// The mod and the game are one process-wide whole, as under the loader.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FishingMod.Tests;

/// <summary>Starts the example's loader and game once, with settings on disk, and plays commands.</summary>
static class Play
{
	static readonly StringWriter Out = new();
	static readonly Example.Game Game;
	public static readonly string Dir = Path.Combine(Path.GetTempPath(), "fishing-tests-" + Guid.NewGuid().ToString("N"));
	public static readonly string Started;

	static Play()
	{
		Directory.CreateDirectory(Path.Combine(Dir, "UserData"));
		File.WriteAllText(Path.Combine(Dir, "UserData", "MelonPreferences.cfg"),
			"[Fishing]\nFishValue = 1.5\nPriceMultiplier = 2\n\n[FybCommon]\nDevKeys = true\n");
		Directory.SetCurrentDirectory(Dir);
		Console.SetOut(Out);
		Game = new Example.Game();
		Started = Out.ToString();
	}

	public static PlayerInventory Pockets => PlayerSingleton<PlayerInventory>.Instance;
	public static MoneyManager Money => NetworkSingleton<MoneyManager>.Instance;

	/// <summary>Plays the commands; returns what they printed.</summary>
	public static string Run(params string[] lines)
	{
		Out.GetStringBuilder().Clear();
		foreach (var l in lines) Game.Run(l);
		return Out.ToString();
	}

	/// <summary>Runs the action; returns what it printed.</summary>
	public static string Do(Action a)
	{
		Out.GetStringBuilder().Clear();
		a();
		return Out.ToString();
	}

	/// <summary>A new save: empty pockets, $5,000, no saved data, standing on the shore, nothing on screen.</summary>
	public static void Fresh(int seed = 1)
	{
		Run("quit", "host");
		foreach (var d in new[] { "Saves", "UserData/Fishing" })
			if (Directory.Exists(Path.Combine(Dir, d))) Directory.Delete(Path.Combine(Dir, d), true);
		foreach (var s in Pockets.hotbarSlots) s.ClearStoredInstance();
		Money.cashBalance = 5000;
		FishCore.Difficulty.Value = 1;
		// Long enough for what the last save had on screen to go.
		Run("seed " + seed, "load", "wait 4");
	}

	public static bool Shows(string text) => GUI.Drawn.Any(t => t.Contains(text));

	/// <summary>Plays frames until the output or the screen has the text; the seconds it took, or -1.</summary>
	public static float Until(string text, float max = 20f)
	{
		for (int i = 1; i <= max * 30; i++)
			if (Run("wait 0.03").Contains(text) || Shows(text)) return i / 30f;
		return -1f;
	}

	/// <summary>The seed whose first roll, by day with the basic rod, brings up that catch.</summary>
	public static int SeedFor(string id, Waters w)
	{
		for (int n = 0; ; n++)
		{
			UnityEngine.Random.InitState(n);
			if (Catch.Roll(w, false, false).Id == id) return n;
		}
	}

	/// <summary>Casts the basic rod that far out (off the docks: from their end) and hooks that catch at once with the dev key.</summary>
	public static string Hook(string id, Waters w = Waters.Bay, int far = 8)
	{
		if (w == Waters.Docks) Run("at 100 0 29");
		var x = Player.Local.transform.position.x;
		Run(w == Waters.Docks ? $"look 100 -0.5 {29 + far}" : $"look {x} -0.5 {far}", "wait 0.2", "click", "wait 1.5");
		return Run("seed " + SeedFor(id, w), "key LeftControl O");
	}

	/// <summary>Takes a rod in hand and casts it 10 m out into the bay.</summary>
	public static void Cast(string rod = "fi_rod") => Run("give " + rod, "hold " + rod, "look 0 -0.5 8", "wait 0.2", "click");

	/// <summary>Places a cooler at the feet and looks at it.</summary>
	public static void PlaceCooler()
	{
		Run("give fi_cooler", "hold fi_cooler", "look 0 0 0", "click", "hold none", "look 0 0.2 0");
	}
}
