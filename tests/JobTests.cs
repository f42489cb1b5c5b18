/*
 * Plays each player-facing job of the fishing mod through the shared Play harness, which drives
 * the example game with text commands and returns what they print. Most tests begin with Fresh,
 * which quits, deletes the saves and the mod's UserData folder, empties the hotbar, sets cash to
 * 5,000 and difficulty to 1, then reloads with a seed, so money and pocket counts are measured
 * from that baseline. Cast, Hook and PlaceCooler chain common command runs, and assertions read
 * either Run's output or the on-screen text through Shows and GUI.Drawn.
 */
using System.IO;
using System.Linq;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI;
using MelonLoader;
using UnityEngine;
using Xunit;
using static FishingMod.Tests.Play;

namespace FishingMod.Tests;

/// <summary>One test a job, played through the example as the loader and the game run the mod.</summary>
public class JobTests
{
	/// <summary>
	/// The one storage menu the cooler tests inspect; its Columns and OpenedOwner describe whatever
	/// storage is open right now.
	/// </summary>
	static StorageMenu Menu => Singleton<StorageMenu>.Instance;
	/// <summary>
	/// Searches every transform in the scene and returns the first with that name, or null, so
	/// tests can find the bobber, lid and rod tip or prove they are gone.
	/// </summary>
	static Transform Named(string name) => Object.FindObjectsOfType<Transform>().FirstOrDefault(t => t.name == name);

	[Fact]
	public void Start_LoaderFindsTheModWhichLogsLoaded_OrWhyNot()
	{
		// Started holds the console output captured while Play's static constructor built the
		// game, so the load message is checked without starting the loader again.
		Assert.Contains("[Fishing] Fishing loaded. Rods and coolers are at Dan's Hardware and Handy Hank's Hardware.", Started);
		Assert.NotNull(new CoolerSlots());
		// No Harmony instance to patch with.
		var broken = new FishCore { LoggerInstance = new MelonLogger.Instance("Fishing") };
		// Do clears the captured output first, so only this call's log is searched; only the
		// error's prefix is asserted, not its reason.
		Assert.Contains("[Fishing] [ERROR] Fishing couldn't start: ", Do(broken.OnInitializeMelon));
	}

	[Fact]
	public void Shop_BothHardwareStoresSellTheTackleTimesThePriceSetting()
	{
		Fresh();
		var show = Run("show");
		// The listed prices already include the price setting, which Play's preferences file sets
		// to 2.
		Assert.Contains("Dan's Hardware: Fishing Rod $500, Pro Fishing Rod $2,400, Cooler $600\n", show);
		Assert.Contains("Handy Hank's Hardware: Fishing Rod $500, Pro Fishing Rod $2,400, Cooler $600\n", show);
		Run("buy fi_prorod");
		// 5,000 from Fresh minus the pro rod's $2,400 leaves 2,600.
		Assert.Equal(2600, Money.cashBalance);
		Assert.Equal(1u, Pockets.GetAmountOfItem("fi_prorod"));
	}

	[Fact]
	public void Cast_HintSaysWhereOrWhyNot_AndAClickCasts()
	{
		Fresh();
		// The short wait lets the hint refresh for the new aim point, which lies past the basic
		// rod's 22 m reach.
		Run("give fi_rod", "hold fi_rod", "look 0 -0.5 24", "wait 0.2");
		Assert.True(Shows("Too far. This rod reaches 22 m.    [R] Fishing log"));
		// At the same aim point the pro rod offers a cast, so its reach is longer.
		Run("give fi_prorod", "hold fi_prorod", "wait 0.2");
		Assert.True(Shows("[Click] Cast into the bay    [R] Fishing log"));
		Run("look 0 0 -1", "wait 0.2", "click");
		Assert.Contains("There's no water there.", GUI.Drawn);
		Run("look 0 -0.5 8", "wait 0.2");
		// The plop sound is printed within 1.5 s of the cast click.
		Assert.Contains("(sound FI_Plop)", Run("click", "wait 1.5"));
		Assert.True(Shows("Waiting for a bite...    [Click] Reel in"));
	}

	[Fact]
	public void Bite_ShowsAndGoesIfMissed_ReelingInEarly_StrikingANibble()
	{
		// Fresh(5) fixes the seed, so the bite comes at the same moment each run; Until returns -1
		// on timeout, so > 0 means the text appeared.
		Fresh(5);
		Cast();
		Assert.True(Until("BITE!  CLICK!") > 0);
		Assert.True(Until("It took the bait and swam off.") > 0);
		Run("click");
		Assert.True(Shows("Reeled in."));
		// A nibble dips the bobber without a bite; striking then spooks the fish.
		Run("wait 0.5", "click", "wait 1.5");
		// Polls at 1/30 s steps, for at most 600 steps, until the bobber first dips below -0.508;
		// with this seed that first dip is a nibble, so the click strikes too early.
		for (int i = 0; i < 600 && Named("FI_Bobber").position.y > -0.508f; i++) Run("wait 0.03");
		Run("click");
		Assert.True(Shows("Too early, you spooked it."));
	}

	[Fact]
	public void Fight_PanelShowsTheLine_HoldingReels_PuttingTheRodAwayLosesIt()
	{
		Fresh();
		Run("give fi_rod", "hold fi_rod");
		// Hook casts 8 m out, then picks a seed whose first roll is the given catch and hooks it
		// at once with Ctrl+O.
		Hook("fi_cod");
		Assert.True(Shows("FISH ON!") && Shows("Tension") && Shows("Line out") && Shows("10.0 m") && Shows("Hold left click to reel it in."));
		Run("reel 0.3");
		Assert.True(Shows("Reeling in...") && !Shows("10.0 m"));
		// Putting the rod away mid-fight loses the fish.
		Run("hold none", "wait 0.1");
		Assert.True(Shows("You put the rod away and the fish got off."));
	}

	[Fact]
	public void Land_ShowsNameWeightWorthAndFirst_ThenPocketsIt()
	{
		Fresh();
		Run("give fi_rod", "hold fi_rod");
		Hook("fi_seabass");
		// Ctrl+P lands the hooked fish at once; only the log prefix is asserted because the weight
		// is rolled.
		Assert.Contains("[Fishing] Fishing: caught a Sea Bass, ", Run("key LeftControl P", "wait 0.1"));
		Assert.True(Shows("SEA BASS") && Shows("kg, worth $60") && Shows("First one! Added to your fishing log."));
		// The catch stays on show for a while; after 3 s it is in the pockets.
		Run("wait 3");
		Assert.Equal(1u, Pockets.GetAmountOfItem("fi_seabass"));
		// Swapping to the other rod while the catch is shown still keeps it.
		Hook("fi_seabass");
		// The rod swap happens within 0.1 s of landing, while the catch is still shown, yet the
		// second bass still arrives, making 2.
		Run("key LeftControl P", "wait 0.1", "give fi_prorod", "hold fi_prorod");
		Assert.Equal(2u, Pockets.GetAmountOfItem("fi_seabass"));
	}

	[Fact]
	public void Log_RWithTheRodOpensAndClosesIt()
	{
		Fresh();
		Run("give fi_rod", "hold fi_rod");
		Hook("fi_sardine");
		// Waiting 3.5 s lets the catch display end before R opens the log.
		Run("key LeftControl P", "wait 3.5", "key R");
		Assert.True(Shows("FISHING LOG") && Shows("THE BAY") && Shows("THE DOCKS") && Shows("1 of 13 kinds    1 fish caught"));
		// Landing does not earn anything, so the log's earnings stay at $0.
		Assert.True(Shows("Sardine") && Shows("x1    best ") && Shows("rare") && Shows("Earned from fishing: $0."));
		Run("key R");
		Assert.False(Shows("FISHING LOG"));
	}

	[Fact]
	public void HoldingAFish_HintGivesItsWorth_OrTheCoolersOwn()
	{
		Fresh();
		PlaceCooler();
		// Looking away from the cooler at the water makes the hint describe the held fish.
		Run("give fi_seabass", "hold fi_seabass", "look 0 -0.5 8");
		Assert.True(Shows("Sea Bass: worth $60. Sell your catch at a Cooler (look at it and press R)."));
		// Looking back at the cooler swaps in the cooler's own hint, and E opens its menu.
		Run("look 0 0.2 0", "key E");
		Assert.True(Shows("[E] Open cooler (0/16)    [R] Sell 1 fish ($60)"));
		Assert.True(Menu.IsOpen);
	}

	[Fact]
	public void Cooler_OpensWithSixteenSlotsInEight_LidSwings_KeepsItsContents_PicksUpOnlyEmpty()
	{
		Fresh();
		PlaceCooler();
		// Two cod share one slot, hence 1 of 16 slots; their $135 is the part of the Sell test's
		// $195 that isn't the $60 sea bass.
		Run("give fi_cod 2", "key E", "deposit fi_cod 2", "wait 0.4");
		Assert.Equal(16, Menu.OpenedOwner.ItemSlots.Count);
		Assert.Equal(8, Menu.Columns);
		Assert.Equal("1 of 16 slots used. 2 fish worth $135.", Menu.SubtitleLabel.text);
		// After 0.4 s the lid has swung to 72 degrees about x; the quaternion's x component is
		// compared to 3 places.
		Assert.Equal(Quaternion.Euler(72, 0, 0).x, Named("Lid").localRotation.x, 3);
		// The game closing the menu itself puts the grid back.
		Menu.CloseMenu();
		Assert.Equal(4, Menu.Columns);
		// Holding R for 1.5 s while the cooler still has cod doesn't pick it up, so it survives
		// the save and load below.
		Run("wait 0.4", "rhold 1.5");
		Assert.Equal(0f, Named("Lid").localRotation.x, 3);
		Run("save", "quit", "load", "look 0 0.2 0", "key E");
		Assert.Equal("Cod", Menu.OpenedOwner.ItemSlots[0].ItemInstance?.Name);
		Run("take 1", "esc", "rhold 1.5");
		// Once emptied, the cooler picks up: show no longer lists it as placed and it is back in
		// the pockets.
		Assert.DoesNotContain("placed:", Run("show"));
		Assert.Equal(1u, Pockets.GetAmountOfItem("fi_cooler"));
	}

	[Fact]
	public void Sell_RAtACoolerSellsTheFishInItAndInThePockets()
	{
		Fresh();
		PlaceCooler();
		Run("give fi_cod 2", "give fi_rod", "key E", "deposit fi_cod 2", "deposit fi_rod 1", "give fi_seabass", "esc");
		// Two cod ($135) in the cooler plus one sea bass ($60) in the pockets make 3 fish for
		// $195; the rod stays unsold.
		Assert.Contains("[Fishing] Sold 3 fish for $195.", Run("key R"));
		// 5,000 + 195 = 5,195.
		Assert.Equal(5195, Money.cashBalance);
		Assert.Equal(195, Records.Earned);
		Assert.Equal(0u, Pockets.GetAmountOfItem("fi_seabass"));
		Run("key E");
		// The rod keeps slot 1 after the cod in slot 0 are sold.
		Assert.Equal("Fishing Rod", Menu.OpenedOwner.ItemSlots[1].ItemInstance?.Name);
	}

	[Fact]
	public void CatchLog_HostsKeepItWithTheSave_GuestsInUserData()
	{
		Fresh();
		Run("give fi_rod", "hold fi_rod");
		Hook("fi_sardine");
		// As host, the save and load round trip keeps the sardine in the log.
		Run("key LeftControl P", "wait 3.5", "save", "quit", "load", "hold fi_rod", "key R");
		Assert.True(Shows("1 fish caught"));
		Run("quit", "join 42", "load", "hold fi_rod");
		Hook("fi_cod");
		Run("key LeftControl P", "wait 0.1");
		// As guest 42 the log goes to UserData/Fishing/Coop/42.txt; only its start is fixed, since
		// the cod's weight follows.
		Assert.StartsWith("earned|0\nfi_cod|1|", File.ReadAllText(Path.Combine(Dir, "UserData", "Fishing", "Coop", "42.txt")));
	}

	[Fact]
	public void Settings_ComeFromTheFileElseTheDefaults()
	{
		// FishValue and PriceMultiplier come from Play's preferences file; BiteTime isn't in it,
		// so it stays at its default of 1.
		Assert.Equal(1.5f, FishCore.FishValue.Value);
		Assert.Equal(1f, FishCore.BiteTime.Value);
		Assert.Equal(2f, WoodKit.Kit.PriceMultiplier());
	}

	[Fact]
	public void DevKeys_WithCtrlGiveGoScanHookLandAndFill()
	{
		Fresh();
		PlaceCooler();
		Assert.Contains("Dev: put 13 fish in the cooler.", Run("key LeftControl K"));
		Assert.Contains("Dev: Ctrl+Y gave you 8 of the 16 items.", Run("key LeftControl Y"));
		// Without Ctrl, U does nothing from the dev keys.
		Assert.DoesNotContain("Dev:", Run("key U"));
		// From (50, 0, -40), Ctrl+U moves the player to the shore at (50, 0, -2).
		Assert.Contains("Dev: went to the shore of Ocean Water at (50.0, 0.0, -2.0).", Run("at 50 0 -40", "key LeftControl U"));
		// Ctrl+J goes to (100, 0, 29), the same spot Hook uses for the docks.
		Assert.Contains("Dev: went to the docks at (100.0, 0.0, 29.0).", Run("key LeftControl J"));
		Assert.Contains("region Docks.", Run("key LeftControl I"));
	}

	[Fact]
	public void Sounds_PlopBiteSplashReelAndSnap()
	{
		// Seed 5, as in the bite test, makes the bite come within Until's limit.
		Fresh(5);
		Cast();
		Assert.True(Until("(sound FI_Plop)") > 0);
		Assert.True(Until("(sound FI_Bite)") > 0);
		Assert.Contains("(sound FI_Splash)", Run("click"));
		Assert.Contains("(sound FI_Reel)", Run("reel 0.2"));
		// Difficulty 5 makes 3 s of reeling snap the line; Fresh puts it back to 1.
		FishCore.Difficulty.Value = 5;
		Assert.Contains("(sound FI_Snap)", Run("reel 3"));
	}

	[Fact]
	public void Models_PaintedPartsIconsLineFromTheTip()
	{
		Fresh();
		// Finds a named renderer in the item's template, inactive ones included.
		Renderer Part(string id, string part) => WoodKit.Catalog.Get(id).Template.GetComponentsInChildren<Renderer>(true).First(r => r.name == part);
		Assert.Equal(0.32f, Part("fi_prorod", "Blank").sharedMaterial.color.r, 3);
		Assert.Equal(0.42f, Part("fi_rod", "Blank").sharedMaterial.color.r, 2);
		Assert.Equal("fi_RodIcon", Registry.GetItem<ItemDefinition>("fi_rod").Icon.name);
		Assert.NotNull(Part("fi_cooler", "Lid"));
		Assert.Equal("fi_fi_seatrout_stripe", Part("fi_seatrout", "Stripe").sharedMaterial.name);
		Assert.False(Part("fi_seaperch", "Stripe").enabled);
		Assert.Equal(0.6f, WoodKit.Catalog.Get("fi_seaperch").Template.transform.Find("Model").localScale.x, 3);
		Assert.Equal("Boot", FishModels.Of(Catch.Get("fi_boot")).GetComponentsInChildren<Renderer>(true).Single().name);
		Cast();
		Run("wait 0.5");
		var line = Object.FindObjectsOfType<LineRenderer>().Single();
		// Half a second after the cast, the line's first point sits exactly on the rod tip.
		Assert.Equal(0f, Vector3.Distance(Named("Tip").position, line.GetPosition(0)), 3);
	}

	[Fact]
	public void Leaving_ClearsTheLineViewAndCoolers_AndClosesTheOpenOne()
	{
		Fresh();
		PlaceCooler();
		Run("give fi_cod", "key E", "deposit fi_cod 1");
		Cast();
		Run("wait 0.5");
		Assert.NotNull(Named("FI_RodView"));
		// Quitting with a cast line out and a cooler menu open must log no error.
		var log = Run("quit");
		Assert.DoesNotContain("ERROR", log);
		// Each Named is null only if that object is gone, so the chain is null only when all four
		// are.
		Assert.Null(Named("FI_RodView") ?? Named("FI_Line") ?? Named("FI_Bobber") ?? Named("Lid"));
		Assert.False(Menu.IsOpen);
		Assert.Equal(4, Menu.Columns);
	}
}
