namespace FishingMod;

using UnityEngine;

/// <summary>Which water a catch lives in. Rod.DrawLog titles its columns in this order.</summary>
internal enum Waters { Bay, Docks }

internal enum Rarity { Common, Uncommon, Rare }

/// <summary>What comes up on the line. A species with no Kind is a fish.</summary>
internal enum Haul { Fish, Junk, Cash }

/// <summary>One thing the line can bring up. See <see cref="Catch.All"/>.</summary>
internal sealed class Species
{
    public string Id = "";
    public string Name = "";
    public Waters Where;
    public Rarity Rarity;
    public Haul Kind;
    /// <summary>What a fish sells for; for a cash find, the most it can hold.</summary>
    public float Value;
    /// <summary>The least a cash find holds.</summary>
    public float MinCash;
    public float MinKg, MaxKg;
    /// <summary>How often it comes up against the others in the same water.</summary>
    public float Weight;
    /// <summary>How hard it fights, 0 to 1.</summary>
    public float Fight;
    /// <summary>The model's size against FI_Fish.glb.</summary>
    public float Scale = 1f;
    public Color Body, Belly, Fin;
    /// <summary>Null for a species without stripes.</summary>
    public Color? Stripe;
    public string Blurb = "";
    /// <summary>The model file of a catch that isn't a fish.</summary>
    public string Model = "";

    public bool IsFish => Kind == Haul.Fish;
}
