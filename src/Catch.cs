/*
 * Holds every species the line can bring up, each tied to one stretch of water, and picks a catch
 * for a spot by weighted chance. Roll sums Odds over the entries at that spot and walks them in
 * table order until the random draw is used up, so the order of All decides which entry wins on a
 * boundary. Get looks up an entry by id through a dictionary filled on first use. RollKg then
 * picks a weight between the species' limits, skewed toward the light end.
 */
namespace FishingMod;

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Everything the line can bring up, by where it's caught: fish, junk off the bottom, and the
/// odd find with cash in it. A fish's <see cref="Species.Value"/> is what it sells for at the
/// fish market's ordinary price.
/// </summary>
internal static class Catch
{
    /// <summary>
    /// Entries are looked up by Id and drawn in this order. The first entry is also what Roll falls
    /// back to when a spot has no entries, so moving it changes that result. Weight is a relative
    /// chance against the other entries at the same spot, not a percentage.
    /// </summary>
    public static readonly Species[] All = new[]
    {
        // ---------------------------------------------- the bay
        new Species { Id = "fi_sardine", Name = "Sardine", Where = Waters.Bay, Rarity = Rarity.Common, Value = 10,
            MinKg = 0.05f, MaxKg = 0.20f, Weight = 30, Fight = 0.15f, Scale = 0.4f,
            Body = C(0.24f, 0.40f, 0.52f), Belly = C(0.86f, 0.88f, 0.90f), Fin = C(0.45f, 0.50f, 0.55f), Stripe = C(0.12f, 0.20f, 0.30f),
            Blurb = "Small, silver and everywhere in the bay." },
        new Species { Id = "fi_seaperch", Name = "Sea Perch", Where = Waters.Bay, Rarity = Rarity.Common, Value = 18f,
            MinKg = 0.20f, MaxKg = 0.80f, Weight = 24, Fight = 0.20f, Scale = 0.6f,
            Body = C(0.72f, 0.45f, 0.24f), Belly = C(0.95f, 0.85f, 0.70f), Fin = C(0.90f, 0.50f, 0.20f),
            Blurb = "Orange and stocky. Hangs around the rocks." },
        new Species { Id = "fi_seatrout", Name = "Sea Trout", Where = Waters.Bay, Rarity = Rarity.Common, Value = 30,
            MinKg = 0.50f, MaxKg = 4.0f, Weight = 16, Fight = 0.40f, Scale = 0.9f,
            Body = C(0.45f, 0.47f, 0.42f), Belly = C(0.92f, 0.92f, 0.90f), Fin = C(0.40f, 0.38f, 0.34f), Stripe = C(0.85f, 0.45f, 0.45f),
            Blurb = "Silver with a pink flush. Jumps when it's hooked." },
        new Species { Id = "fi_seabass", Name = "Sea Bass", Where = Waters.Bay, Rarity = Rarity.Common, Value = 40,
            MinKg = 1.0f, MaxKg = 6.0f, Weight = 12, Fight = 0.50f, Scale = 1.0f,
            Body = C(0.30f, 0.36f, 0.33f), Belly = C(0.92f, 0.92f, 0.90f), Fin = C(0.25f, 0.28f, 0.27f), Stripe = C(0.12f, 0.14f, 0.13f),
            Blurb = "Big mouth, bad temper." },
        new Species { Id = "fi_cod", Name = "Cod", Where = Waters.Bay, Rarity = Rarity.Common, Value = 45,
            MinKg = 1.0f, MaxKg = 10.0f, Weight = 10, Fight = 0.55f, Scale = 1.3f,
            Body = C(0.52f, 0.47f, 0.32f), Belly = C(0.95f, 0.92f, 0.82f), Fin = C(0.45f, 0.40f, 0.28f), Stripe = C(0.88f, 0.85f, 0.72f),
            Blurb = "Heavy, speckled and stubborn on the line." },
        new Species { Id = "fi_barracuda", Name = "Barracuda", Where = Waters.Bay, Rarity = Rarity.Uncommon, Value = 85,
            MinKg = 2.0f, MaxKg = 12f, Weight = 5, Fight = 0.70f, Scale = 1.7f,
            Body = C(0.55f, 0.60f, 0.62f), Belly = C(0.95f, 0.95f, 0.95f), Fin = C(0.30f, 0.32f, 0.35f), Stripe = C(0.20f, 0.22f, 0.25f),
            Blurb = "Long, toothy and fast. Watch your fingers." },
        new Species { Id = "fi_goldsnapper", Name = "Golden Snapper", Where = Waters.Bay, Rarity = Rarity.Rare, Value = 300,
            MinKg = 0.5f, MaxKg = 4.0f, Weight = 1, Fight = 0.60f, Scale = 0.9f,
            Body = C(0.96f, 0.66f, 0.12f), Belly = C(1.00f, 0.88f, 0.35f), Fin = C(0.95f, 0.45f, 0.12f), Stripe = C(0.90f, 0.22f, 0.12f),
            Blurb = "A local legend. Bites best at night." },

        // ---------------------------------------------- loot on the bottom of the bay
        new Species { Id = "fi_boot", Name = "Old Boot", Kind = Haul.Junk, Model = "FI_Boot.glb",
            Where = Waters.Bay, Weight = 6, Fight = 0.05f, MinKg = 0.8f, MaxKg = 1.4f },
        new Species { Id = "fi_wallet", Name = "Lost Wallet", Kind = Haul.Cash, Model = "FI_Wallet.glb",
            Where = Waters.Bay, Rarity = Rarity.Uncommon, Weight = 2, Fight = 0.05f,
            MinCash = 50, Value = 400, MinKg = 0.2f, MaxKg = 0.3f },

        // ---------------------------------------------- off the docks
        new Species { Id = "fi_mackerel", Name = "Mackerel", Where = Waters.Docks, Rarity = Rarity.Common, Value = 15,
            MinKg = 0.3f, MaxKg = 1.2f, Weight = 30, Fight = 0.25f, Scale = 0.7f,
            Body = C(0.15f, 0.35f, 0.42f), Belly = C(0.85f, 0.88f, 0.90f), Fin = C(0.30f, 0.34f, 0.38f), Stripe = C(0.05f, 0.10f, 0.15f),
            Blurb = "Fast, silver and everywhere off the docks." },
        new Species { Id = "fi_rockfish", Name = "Rockfish", Where = Waters.Docks, Rarity = Rarity.Common, Value = 25,
            MinKg = 0.5f, MaxKg = 3.0f, Weight = 22, Fight = 0.30f, Scale = 0.8f,
            Body = C(0.78f, 0.30f, 0.14f), Belly = C(0.92f, 0.62f, 0.50f), Fin = C(0.70f, 0.20f, 0.12f),
            Blurb = "Hides under the pilings. Bright red and spiny." },
        new Species { Id = "fi_flounder", Name = "Flounder", Where = Waters.Docks, Rarity = Rarity.Common, Value = 30,
            MinKg = 0.5f, MaxKg = 4.0f, Weight = 16, Fight = 0.35f, Scale = 0.9f,
            Body = C(0.42f, 0.34f, 0.22f), Belly = C(0.95f, 0.94f, 0.90f), Fin = C(0.38f, 0.30f, 0.20f),
            Blurb = "Flat, brown and lying on the bottom." },
        new Species { Id = "fi_stripedbass", Name = "Striped Bass", Where = Waters.Docks, Rarity = Rarity.Common, Value = 55,
            MinKg = 2.0f, MaxKg = 12f, Weight = 10, Fight = 0.60f, Scale = 1.4f,
            Body = C(0.56f, 0.59f, 0.62f), Belly = C(0.95f, 0.95f, 0.95f), Fin = C(0.40f, 0.42f, 0.45f), Stripe = C(0.12f, 0.12f, 0.14f),
            Blurb = "A big silver fighter with black stripes." },
        new Species { Id = "fi_halibut", Name = "Halibut", Where = Waters.Docks, Rarity = Rarity.Uncommon, Value = 120,
            MinKg = 5.0f, MaxKg = 40f, Weight = 5, Fight = 0.75f, Scale = 2.0f,
            Body = C(0.30f, 0.28f, 0.20f), Belly = C(0.95f, 0.95f, 0.92f), Fin = C(0.26f, 0.24f, 0.18f),
            Blurb = "A huge flatfish. Hard work to bring up." },
        new Species { Id = "fi_tuna", Name = "Bluefin Tuna", Where = Waters.Docks, Rarity = Rarity.Rare, Value = 450,
            MinKg = 30f, MaxKg = 200f, Weight = 1, Fight = 0.95f, Scale = 3.0f,
            Body = C(0.06f, 0.11f, 0.26f), Belly = C(0.82f, 0.84f, 0.88f), Fin = C(0.92f, 0.76f, 0.15f),
            Blurb = "The big one. Comes in close at night." },

        // ---------------------------------------------- loot off the docks
        new Species { Id = "fi_tire", Name = "Old Tire", Kind = Haul.Junk, Model = "FI_Tire.glb",
            Where = Waters.Docks, Weight = 6, Fight = 0.1f, MinKg = 6f, MaxKg = 9f },
        new Species { Id = "fi_briefcase", Name = "Waterlogged Briefcase", Kind = Haul.Cash, Model = "FI_Briefcase.glb",
            Where = Waters.Docks, Rarity = Rarity.Rare, Weight = 1.2f, Fight = 0.15f,
            MinCash = 500, Value = 2500, MinKg = 3f, MaxKg = 5f },
    };

    // -------------------------------------------------- helpers

    static Color C(float r, float g, float b) => new(r, g, b);

    /// <summary>Every kind of fish we catch, leaving out the junk and the cash finds.</summary>
    public static IEnumerable<Species> Fish
    {
        // Filters afresh on every enumeration, in table order, keeping only entries whose IsFish
        // is true. Callers that loop over it more than once repeat the scan each time.
        get { foreach (var s in All) if (s.IsFish) yield return s; }
    }

    /// <summary>
    /// Ids match regardless of case, so "FI_COD" finds the cod. If two entries shared an id, the
    /// later one in All would replace the earlier.
    /// </summary>
    static readonly Dictionary<string, Species> ById =
        new Dictionary<string, Species>(System.StringComparer.OrdinalIgnoreCase);

    public static Species? Get(string? id)
    {
        // The dictionary is filled on the first call only, while it is still empty; nothing
        // refills it after that.
        if (ById.Count == 0) foreach (var s in All) ById[s.Id] = s;
        // A null id, or one not in the table, gives null rather than throwing.
        return id != null && ById.TryGetValue(id, out var found) ? found : null;
    }

    /// <summary>Roll what the line catches at this spot.</summary>
    public static Species Roll(Waters w, bool pro, bool night)
    {
        float total = 0;
        // Only entries at this spot count. For example, the bay's Golden Snapper (weight 1) adds 1
        // by day without pro, but 5 at night with pro.
        foreach (var s in All) if (s.Where == w) total += Odds(s, pro, night);

        // Random.value runs from 0 to 1 inclusive, so r lands anywhere from 0 up to and including
        // total.
        float r = Random.value * total;
        foreach (var s in All)
        {
            if (s.Where != w) continue;
            // Each entry takes its own slice of r. A heavier weight means a wider slice, so the
            // draw more often runs out on that entry.
            r -= Odds(s, pro, night);
            // With r at exactly 0, the first entry at this spot is returned straight away.
            if (r <= 0) return s;
        }
        // Rounding can leave the walk above a hair short: return the first catch here, or the
        // sardine if nothing is caught at this spot.
        foreach (var s in All) if (s.Where == w) return s;
        // Reached only when no entry in All has this spot's Waters value.
        return All[0];
    }

    public static float Odds(Species s, bool pro, bool night)
    {
        // Works on a copy of the table weight; the entry itself is never changed.
        float w = s.Weight;
        // Junk ignores night and rarity. The Old Boot's 6 drops to 3 with pro, which makes every
        // fish at that spot relatively likelier.
        if (s.Kind == Haul.Junk) return w * (pro ? 0.5f : 1f); // and pro shoos the junk away

        // Pro and night both make the rare fish a better bet.
        if (s.Rarity == Rarity.Rare) w *= (pro ? 2f : 1f) * (night ? 2.5f : 1f);
        else if (s.Rarity == Rarity.Uncommon) w *= (pro ? 1.5f : 1f) * (night ? 1.5f : 1f);
        // Common entries keep their table weight. As an example, the Barracuda (uncommon, weight
        // 5) with pro at night gets 5 × 1.5 × 1.5 = 11.25.
        return w;
    }

    /// <summary>How heavy this one is. Big fish are rare ones, the way it is on the water.</summary>
    public static float RollKg(Species s)
    {
        // Skewed low, so most are small and the record is a story.
        float t = Mathf.Pow(Random.value, 1.8f);
        // Raising the draw to the power 1.8 pulls it toward 0 before it spreads across the range.
        // A draw of 0.5 becomes about 0.287, so a Sea Trout (0.5 to 4 kg) comes out near 0.5 + 3.5
        // × 0.287 ≈ 1.5 kg rather than the midpoint of 2.25 kg.
        return Mathf.Lerp(s.MinKg, s.MaxKg, t);
    }
}
