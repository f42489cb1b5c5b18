/*
 * Checks the rules the jobs rest on: catch odds and rolls, weight bounds, bite waits, fight
 * endings, where landed catches go, the catch records, cooler stacking and water aiming. Rule
 * tests call the mod's statics directly, with Unity's Random seeded by InitState for repeatable
 * draws. Timing and fight tests play commands through Play and compare measured seconds or
 * on-screen text.
 */
using System;
using System.IO;
using System.Linq;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI;
using UnityEngine;
using Xunit;
using static FishingMod.Tests.Play;
using Random = UnityEngine.Random;

namespace FishingMod.Tests;

/// <summary>The rules the jobs rest on.</summary>
public class RuleTests
{
	[Fact]
	public void Odds_RareAndUncommonFavouredByProAndNight_JunkHalvedByPro()
	{
		// Night is true on every line; pro alone doubles the snapper from 2.5 to 5 and halves the
		// boot from 6 to 3.
		Assert.Equal(5f, Catch.Odds(Catch.Get("fi_goldsnapper"), true, true));
		Assert.Equal(2.5f, Catch.Odds(Catch.Get("fi_goldsnapper"), false, true));
		Assert.Equal(11.25f, Catch.Odds(Catch.Get("fi_barracuda"), true, true));
		Assert.Equal(4.5f, Catch.Odds(Catch.Get("fi_wallet"), true, true));
		Assert.Equal(3f, Catch.Odds(Catch.Get("fi_boot"), true, true));
		Assert.Equal(6f, Catch.Odds(Catch.Get("fi_boot"), false, true));
		Assert.Equal(30f, Catch.Odds(Catch.Get("fi_sardine"), true, true));
	}

	[Fact]
	public void Roll_StaysInItsWater_AndRareComesUpMoreWithProAtNight()
	{
		Random.InitState(11);
		// Counts golden snappers in 20,000 bay rolls: 120 to 260 is 0.6% to 1.3% plain, and 720 to
		// 1,000 is 3.6% to 5% with pro at night.
		int Snappers(bool pro, bool night) => Enumerable.Range(0, 20000).Count(_ => Catch.Roll(Waters.Bay, pro, night).Id == "fi_goldsnapper");
		// None of 2,000 dock rolls, even with both favours, yields a catch from other water.
		Assert.All(Enumerable.Range(0, 2000).Select(_ => Catch.Roll(Waters.Docks, true, true)), s => Assert.Equal(Waters.Docks, s.Where));
		Assert.InRange(Snappers(false, false), 120, 260);
		Assert.InRange(Snappers(true, true), 720, 1000);
	}

	[Fact]
	public void RollKg_StaysWithinEachSpeciesBounds()
	{
		Random.InitState(3);
		// InRange is inclusive, so weights may land exactly on MinKg or MaxKg.
		foreach (var s in Catch.All)
			for (int i = 0; i < 300; i++) Assert.InRange(Catch.RollKg(s), s.MinKg, s.MaxKg);
	}

	/// <summary>Seconds from the plop to the bite, with the same random numbers each time.</summary>
	static float BiteAfter(string rod, params string[] setup)
	{
		// Fresh(7) reseeds, so every call draws the same random numbers and only the setup
		// commands change the wait.
		Fresh(7);
		Run(setup);
		Cast(rod);
		Until("(sound FI_Plop)");
		// Timed from the plop, with a 30 s cap; a missed bite gives -1, making the ratio negative
		// and failing its range.
		var t = Until("(sound FI_Bite)", 30);
		// BiteTime is a static setting that Fresh doesn't reset, so it's put back to 1 for the
		// next call.
		FishCore.BiteTime.Value = 1;
		return t;
	}

	[Fact]
	public void BiteWait_ScalesWithTheSettingTheProRodDawnAndDuskAndRain()
	{
		var plain = BiteAfter("fi_rod");
		// Until counts in 1/30 s steps, hence the ±0.02 ranges: about 0.70 for rain, 0.75 for
		// dawn, dusk and the pro rod, 0.50 for half the BiteTime setting.
		Assert.InRange(BiteAfter("fi_rod", "rain 1") / plain, 0.68f, 0.72f);
		Assert.InRange(BiteAfter("fi_rod", "time 0600") / plain, 0.73f, 0.77f);
		Assert.InRange(BiteAfter("fi_rod", "time 1900") / plain, 0.73f, 0.77f);
		Assert.InRange(BiteAfter("fi_prorod") / plain, 0.73f, 0.77f);
		FishCore.BiteTime.Value = 0.5f;
		Assert.InRange(BiteAfter("fi_rod") / plain, 0.48f, 0.52f);
	}

	[Fact]
	public void Fight_ReelingTooHardSnapsAtHighDifficulty_AndLandsAtLow()
	{
		Fresh();
		Run("give fi_rod", "hold fi_rod");
		Hook("fi_cod", far: 18);
		// Difficulty is raised after hooking, and 4 s of reeling then snaps the line.
		FishCore.Difficulty.Value = 3;
		Run("reel 4");
		Assert.True(Shows("Snap! The line broke and it got away."));
		Run("wait 2");
		Hook("fi_cod", far: 18);
		// At difficulty 0.1, 15 s of reeling lands the cod.
		FishCore.Difficulty.Value = 0.1f;
		Assert.Contains("[Fishing] Fishing: caught a Cod", Run("reel 15"));
	}

	[Fact]
	public void Fight_LeftSlackTheFishShakesTheHook()
	{
		Fresh();
		Run("give fi_rod", "hold fi_rod");
		Hook("fi_sardine");
		// Left untouched, the sardine's line goes slack and it escapes.
		Assert.True(Until("The line went slack and it shook the hook loose.") > 0);
	}

	[Fact]
	public void Fight_AFishThatRunsOutAllTheLineSnapsIt()
	{
		Fresh();
		Run("give fi_rod", "hold fi_rod");
		Hook("fi_tuna", Waters.Docks);
		// Let it run; a tap of the reel in each rest keeps the line from going slack.
		string said = "";
		for (int i = 0; i < 1800 && !said.Contains("It ran out all your line and snapped it."); i++)
			said = Run(Shows("It's running!") || i % 10 != 0 ? "wait 0.03" : "click");
		// said holds the last step's output, where the snap message and sound both appear.
		Assert.Contains("(sound FI_Snap)", said);
	}

	[Fact]
	public void Fight_WalkingOffLosesTheFish_OrJustReelsIn()
	{
		Fresh();
		Run("give fi_rod", "hold fi_rod");
		Hook("fi_cod");
		// Walking 10 m back mid-fight loses the fish.
		Run("at 0 0 -10");
		Assert.True(Shows("You walked off and the fish got away."));
		// After a fresh cast with no bite yet, walking off just reels in.
		Run("at 0 0 -2", "look 0 -0.5 8", "wait 0.2", "click", "wait 1.5", "at 0 0 -10");
		Assert.True(Shows("You walked off and reeled in."));
	}

	[Fact]
	public void Land_JunkIsTossedBack_CashPaysIntoTheLog_RareNotifies()
	{
		Fresh();
		Run("give fi_rod", "hold fi_rod");
		Hook("fi_boot");
		Run("key LeftControl P", "wait 0.1");
		Assert.True(Shows("Not much use to anyone. You toss it back."));
		Run("wait 3");
		Hook("fi_wallet");
		var said = Run("key LeftControl P", "wait 0.1");
		Assert.Contains("notify: Fishing: You fished a Lost Wallet out of the bay with $", said);
		Assert.InRange(Records.Earned, 50, 400);
		// The wallet's cash goes both into the log's earnings and onto the 5,000 balance.
		Assert.Equal(5000 + Records.Earned, Money.cashBalance);
		Run("wait 3");
		Hook("fi_goldsnapper");
		Assert.Contains("notify: Fishing: You caught a Golden Snapper! ", Run("key LeftControl P", "wait 0.1"));
		Assert.True(Shows("RARE CATCH!"));
		Run("wait 3");
		// Only the rod and the snapper are pocketed; the boot and wallet aren't.
		Assert.Equal(new[] { "Fishing Rod", "Golden Snapper" }, Pockets.hotbarSlots.Where(s => s.ItemInstance != null).Select(s => s.ItemInstance.Name));
	}

	[Fact]
	public void Land_FullPocketsSendTheFishToACoolerNearby_ElseItGoes()
	{
		Fresh();
		PlaceCooler();
		// Eight rods fill the hotbar, so landed fish can't go in the pockets.
		Run("give fi_rod 8", "hold fi_rod");
		Hook("fi_cod");
		Run("key LeftControl P", "wait 3.5");
		Assert.True(Shows("Your pockets are full, so the Cod went in the cooler."));
		// At (50, 0, -2) the cooler is out of reach, so the cod is let go.
		Run("at 50 0 -2");
		Hook("fi_cod");
		Run("key LeftControl P", "wait 3.5");
		Assert.True(Shows("Your pockets are full, so you let the Cod go."));
	}

	[Fact]
	public void Records_FirstThenBest_IdsInAnyCase()
	{
		Fresh();
		var cod = Catch.Get("fi_cod");
		// First catch sets first only; heavier 3 kg sets best; lighter 1 kg sets neither.
		Records.Add(cod, 2f, out var first, out var best);
		Assert.True(first && !best);
		Records.Add(cod, 3f, out first, out best);
		Assert.True(!first && best);
		Records.Add(cod, 1f, out first, out best);
		Assert.True(!first && !best);
		// An upper-case id finds the same record, which has all 3 catches.
		Assert.Equal(3, Records.Get("FI_COD").Count);
	}

	[Fact]
	public void Records_SavedTextReadsBack_DroppingUnknownSpecies()
	{
		Fresh();
		var file = Path.Combine(Dir, "Saves", "SaveGame_1", "Mods", "Records.txt");
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		// fi_gone isn't a known species, so loading drops it and the next save writes only earned
		// and cod.
		File.WriteAllText(file, "earned|12.5\nfi_cod|3|4.5\nfi_gone|2|1\n");
		Run("quit", "load");
		Assert.Equal(12.5f, Records.Earned);
		Assert.Equal(4.5f, Records.Get("fi_cod").BestKg);
		Assert.Null(Records.Get("fi_gone"));
		Run("save");
		Assert.Equal("earned|12.5\nfi_cod|3|4.5\n", File.ReadAllText(file));
	}

	[Fact]
	public void Cooler_TopsUpAStackElseTakesAnEmptySlot_NeverSplits_OnlyWithinReach()
	{
		Fresh();
		PlaceCooler();
		var cod = Registry.GetItem<ItemDefinition>("fi_cod");
		var at = Player.Local.transform.position;
		Assert.True(Cooler.PutNearby(at, cod.GetDefaultInstance(9)));
		// 9 then 1 top up one stack to 10; the 2 then go whole into an empty slot rather than
		// splitting, giving 10, 2, 0.
		Assert.True(Cooler.PutNearby(at, cod.GetDefaultInstance(1)));
		Assert.True(Cooler.PutNearby(at, cod.GetDefaultInstance(2)));
		// 20 m back the cooler is out of reach, so nothing is stored.
		Assert.False(Cooler.PutNearby(at + new Vector3(0, 0, -20), cod.GetDefaultInstance(1)));
		Run("key E");
		Assert.Equal(new[] { 10, 2, 0 }, Singleton<StorageMenu>.Instance.OpenedOwner.ItemSlots.Take(3).Select(s => s.Quantity));
	}

	[Fact]
	public void Water_AimsOnlyAtOpenWaterInItsAreaWithinReach_AndKnowsTheDocks()
	{
		Fresh();
		bool Aim(string look, out Water.Target t, out string why)
		{
			Run("look " + look);
			// Aims from the player's position with a 22 m reach, the basic rod's.
			return Water.Aim(Camera.main, Player.Local.transform.position, 22f, out t, out why);
		}
		Assert.True(Aim("0 -0.5 8", out var t, out _));
		Assert.Equal(Waters.Bay, t.Kind);
		Assert.Equal(0f, Vector3.Distance(new Vector3(0, -0.5f, 8), t.Point), 3);
		var wall = new GameObject("Wall");
		wall.transform.position = new Vector3(0, 1, 1);
		wall.AddComponent<BoxCollider>().size = new Vector3(4, 4, 0.2f);
		// A wall between player and water blocks the aim.
		Assert.False(Aim("0 -0.5 8", out _, out var why));
		Assert.Equal("There's no water there.", why);
		UnityEngine.Object.Destroy(wall);
		Assert.False(Aim("0 -0.5 30", out _, out why));
		Assert.Equal("Too far. This rod reaches 22 m.", why);
		Run("at 295 0 -2");
		// From (295, 0, -2) the aim point at x 320 lies outside the water's area.
		Assert.False(Aim("320 -0.5 10", out _, out why));
		Assert.Equal("There's no water there.", why);
		Run("at 100 0 29");
		Assert.True(Aim("100 -0.5 37", out t, out _));
		Assert.Equal(Waters.Docks, t.Kind);
		// Region classifies a point without aiming; (60, -0.5, 10) is in the bay.
		Assert.Equal(Waters.Bay, Water.Region(new Vector3(60, -0.5f, 10)));
	}
}
