/*
 * Keeps a count and best weight for each species, and the total cooler earnings, in memory between
 * Load and Unload. Add and AddEarned update these tallies and, for a guest, write them at once to
 * a file named after the lobby owner. A host's tallies go into save data through Save, which
 * FishCore hooks before the game saves. Both paths share the line format of Serialize and
 * Deserialize, and _loaded blocks writes before Load and after Unload.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using FybCommon;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Networking;
using Il2CppSteamworks;
using MelonLoader.Utils;
using WoodKit;

namespace FishingMod;

/// <summary>What you've caught: how many of each species and the largest, and the money taken at
/// the cooler. Saved with your game, so new species start at zero and old saves keep everything.</summary>
internal static class Records
{
	internal sealed class Entry
	{
		public int Count;
		public float BestKg;
	}

	/// <summary>
	/// Ids match regardless of case.
	/// </summary>
	private static readonly Dictionary<string, Entry> Log = new Dictionary<string, Entry>(System.StringComparer.OrdinalIgnoreCase);

	/// <summary>Money taken at the cooler, for the game's statistics.</summary>
	public static float Earned;

	private static bool _loaded;

	/// <summary>
	/// A species counts once it has any entry, even one loaded with a count of 0.
	/// </summary>
	public static int SpeciesCaught { get { int n = 0; foreach (var f in Catch.Fish) if (Get(f.Id) != null) n++; return n; } }
	public static int SpeciesTotal { get { int n = 0; foreach (var f in Catch.Fish) n++; return n; } }
	public static int FishCaught { get { int n = 0; foreach (var f in Catch.Fish) { var e = Get(f.Id); if (e != null) n += e.Count; } return n; } }

	public static Entry Get(string id)
	{
		return Log.TryGetValue(id, out var e) ? e : null;
	}

	/// <summary>Records a catch; returns whether it's a first, and whether it's the species' best.</summary>
	public static void Add(Species s, float kg, out bool first, out bool best)
	{
		// A first catch is never reported as a best. For example, with a best of 2.5 kg, a 3.1 kg
		// catch sets best and raises BestKg to 3.1.
		if (!Log.TryGetValue(s.Id, out var e)) { e = new Entry(); Log[s.Id] = e; }
		first = e.Count == 0;
		best = !first && kg > e.BestKg;
		e.Count++;
		if (kg > e.BestKg) e.BestKg = kg;
		SaveGuest();
	}

	/// <summary>Adds money taken at the cooler.</summary>
	public static void AddEarned(float cash)
	{
		Earned += cash;
		SaveGuest();
	}

	// ----- saving -----

	private static string Serialize()
	{
		var b = new StringBuilder();
		b.Append("earned|").Append(Earned.ToString(CultureInfo.InvariantCulture)).Append('\n');
		// Each species is written as id|count|bestKg. The invariant culture keeps the decimal
		// point a period.
		foreach (var kv in Log) b.Append(kv.Key).Append('|').Append(kv.Value.Count).Append('|').Append(kv.Value.BestKg.ToString(CultureInfo.InvariantCulture)).Append('\n');
		return b.ToString();
	}

	private static void Deserialize(string s)
	{
		Log.Clear();
		Earned = 0f;
		// Null or empty text leaves an empty log and 0 earned.
		if (string.IsNullOrEmpty(s)) return;
		foreach (var line in s.Split('\n'))
		{
			var p = line.Split('|');
			// A value that fails to parse sets Earned to 0.
			if (p.Length == 2 && p[0] == "earned") float.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out Earned);
			// drop anything we no longer catch
			else if (p.Length >= 3 && Catch.Get(p[0]) != null)
				Log[p[0]] = new Entry
				{
					Count = int.TryParse(p[1], out var c) ? c : 0,
					BestKg = float.TryParse(p[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var b) ? b : 0f,
				};
		}
	}

	public static void Load()
	{
		_loaded = true;
		// A guest reads its own file, and the host reads the game's save data.
		Deserialize(FortifyApi.IsGuest ? ReadGuest() : FortifyApi.GetData("Records"));
	}

	public static void Save()
	{
		if (_loaded && !FortifyApi.IsGuest) FortifyApi.SetData("Records", Serialize());
	}

	public static void Unload()
	{
		// This has to run before _loaded is cleared, or SaveGuest would skip the write.
		SaveGuest();
		_loaded = false;
		Log.Clear();
		Earned = 0f;
	}

	// ----- guests keep their own -----

	private static string GuestFile()
	{
		try
		{
			// Returns null with no lobby, with an owner id of 0, or on any exception. Otherwise
			// the file sits under UserData/Fishing/Coop and is named by the owner's id.
			if (Lobby.Instance == null || Shared.LobbyId() == 0) return null;
			var owner = SteamMatchmaking.GetLobbyOwner(new Il2CppSteamworks.CSteamID { m_SteamID = Shared.LobbyId() });
			if (owner.m_SteamID == 0) return null;
			var dir = Path.Combine(MelonEnvironment.UserDataDirectory, "Fishing", "Coop");
			Directory.CreateDirectory(dir);
			return Path.Combine(dir, owner.m_SteamID + ".txt");
		}
		catch { return null; }
	}

	private static string ReadGuest()
	{
		var f = GuestFile();
		try { return f != null && File.Exists(f) ? File.ReadAllText(f) : null; } catch { return null; }
	}

	private static void SaveGuest()
	{
		if (!_loaded || !FortifyApi.IsGuest) return;
		var f = GuestFile();
		if (f == null) return;
		try { File.WriteAllText(f, Serialize()); }
		catch (System.Exception e) { Kit.Log?.Warning("Couldn't keep your fishing log: " + e.Message); }
	}
}
