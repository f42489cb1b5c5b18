namespace FishingMod;

using System;
using System.Collections.Generic;
using FybCommon;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Persistence.Datas;
using UnityEngine;
using WoodKit;
using static WoodKit.Placement;

/// <summary>
/// The cooler: a placed box with slots. What's in it is kept in the placement's own text, as the
/// game's item-set JSON, and the caught fish in it (and in your pockets) sell at what the fish
/// market pays for them.
/// </summary>
internal static class Cooler
{
    /// <summary>
    /// This is the number of slots each cooler gets on creation. With the 8-column grid that makes
    /// two rows.
    /// </summary>
    public const int Size = 16;

    /// <summary>
    /// There is one Box per placed cooler, found by reference to its Placed.
    /// </summary>
    internal sealed class Box
    {
        public Placed Placed = null!;
        // The object we hand the game, and the same object seen as the slot-owner interface.
        public CoolerSlots Owner = null!;
        /// <summary>
        /// Owner and Iface share one native pointer, and Touched matches boxes by that pointer.
        /// </summary>
        public IItemSlotOwner Iface = null!;
        public Il2CppSystem.Collections.Generic.List<ItemSlot> Slots = null!;
        public Transform? Lid;
        public float LidAngle; // degrees off shut, eased toward the target
    }

    /// <summary>
    /// Only placements that passed OnCreated's id check are in here. Of searches it linearly.
    /// </summary>
    static readonly List<Box> Boxes = new();

    /// <summary>
    /// At most one cooler is open at a time, because the storage menu is a single shared instance.
    /// </summary>
    static Box? _open;
    /// <summary>
    /// This is the unscaled time at which the open menu's subtitle next refreshes.
    /// </summary>
    static float _nextLabel;

    static Box? Of(Placed p)
    {
        foreach (var b in Boxes)
            if (b.Placed == p) return b;
        return null;
    }

    // -------------------------------------------------- lifecycle

    /// <summary>A placement just came to life: give it its box, and fill it from its own data.</summary>
    public static void OnCreated(Placed p)
    {
        // A null placement, or any placement other than the cooler, gets no box.
        if (p?.Spec?.Id != FishCore.CoolerId) return;

        var b = new Box { Placed = p };
        b.Owner = new CoolerSlots();
        var iface = new IItemSlotOwner(b.Owner.Pointer);
        b.Iface = iface;
        b.Slots = b.Owner.ItemSlots!;

        // Each slot is given this cooler as its owner before it joins the list.
        for (int i = 0; i < Size; i++)
        {
            var slot = new ItemSlot();
            slot.SetSlotOwner(iface);
            if (!b.Slots.Contains(slot)) b.Slots.Add(slot);
        }

        // Then what was in it: a JSON list of ids and quantities, slot by slot.
        if (!string.IsNullOrEmpty(p.Text))
        {
            try
            {
                // This runs after the slots exist so the saved set has somewhere to go. Unreadable
                // text leaves the cooler empty, but it is still registered below.
                if (ItemSet.TryDeserialize(p.Text, out var set)) set?.LoadTo(b.Slots);
            }
            catch (Exception e) { Kit.Log?.Warning("A cooler's contents couldn't be read: " + e.Message); }
        }

        // The lid is searched for by name anywhere under the placed object. A model without a
        // "Lid" leaves this null, and Update then skips it.
        b.Lid = Find(p.Go?.transform, "Lid");
        Boxes.Add(b);
    }

    public static void OnRemoved(Placed p)
    {
        var b = Of(p);
        if (b == null) return;
        if (_open == b) Close(); // it's going away; the menu comes down with it
        Boxes.Remove(b);
    }

    /// <summary>
    /// Close runs first, so the open cooler's contents are written out before the list is cleared.
    /// </summary>
    public static void Reset() { Close(); Boxes.Clear(); }

    /// <summary>
    /// This is a depth-first search that includes t itself, and the first match wins.
    /// </summary>
    static Transform? Find(Transform? t, string name)
    {
        if (t == null) return null;
        if (t.name == name) return t;
        for (int i = 0; i < t.childCount; i++)
        {
            var found = Find(t.GetChild(i), name);
            if (found != null) return found;
        }
        return null;
    }

    // -------------------------------------------------- the game writes here with its quantities

    /// <summary>A slot changed: write the cooler's contents back out. Called by
    /// <see cref="CoolerSlots"/>.</summary>
    public static void Touched(CoolerSlots owner)
    {
        // The match is on the native pointer, which identifies the object whichever managed
        // wrapper holds it.
        foreach (var b in Boxes) if (b.Owner != null && b.Owner.Pointer == owner.Pointer) { Store(b); return; }
    }

    static void Store(Box b)
    {
        try
        {
            // The text is rewritten whole from the slots on every change. A failure is logged and
            // play goes on.
            b.Placed.Text = new ItemSet(b.Slots).GetJSON();
            WoodKit.Placement.UpdateRecord(b.Placed);
        }
        catch (Exception e) { Kit.Log?.Warning("Couldn't write a cooler's contents: " + e.Message); }
    }

    /// <summary>
    /// This counts occupied slots, not items: a stack of five counts once.
    /// </summary>
    static int Used(Box b)
    {
        int n = 0;
        for (int i = 0; i < b.Slots.Count; i++) if (b.Slots[i]?.ItemInstance != null) n++;
        return n;
    }

    /// <summary>Only an empty cooler can be picked up.</summary>
    public static bool CanPickUp(Placed p)
    {
        var b = Of(p);
        // A placement with no box was never a cooler, so nothing stops picking it up.
        return b == null || Used(b) == 0;
    }

    // -------------------------------------------------- use

    /// <summary>
    /// Looking at a cooler: say how many fish are in it and what they will sell for, and let you
    /// sell them. Selling takes them out of the cooler and out of your pockets, and leaves the
    /// rest of what's in there alone.
    /// </summary>
    public static bool TryUse(Placed p, RaycastHit hit, out string? hint)
    {
        var b = Of(p);
        hint = null;
        if (b == null) return false;

        // The count includes the angler's pockets, so the sell prompt shows even with an empty
        // cooler.
        float worth = Worth(b, out int n, pockets: true);
        string sell = n > 0 ? $"    [R] Sell {n} fish (${worth:N0})" : "";
        string pick = Used(b) == 0 ? "    [Hold Right Click] Pick up" : "";
        hint = $"[{FortifyApi.UseKey}] Open cooler ({Used(b)}/{b.Slots.Count}){sell}{pick}";

        // The use key wins if both keys are pressed in the same frame. R sells only when there is
        // something to sell.
        if (FortifyApi.KeyDown(FortifyApi.UseKey)) Open(b);
        else if (n > 0 && FortifyApi.KeyDown(KeyCode.R)) Sell(b);
        return true;
    }

    static void Open(Box b)
    {
        try
        {
            var menu = Singleton<Il2CppScheduleOne.UI.StorageMenu>.Instance;
            // If a menu is already open, nothing happens and _open is left as it was.
            if (menu == null || menu.IsOpen) return;

            menu.Open(b.Iface, "Cooler", $"{Used(b)} of {b.Slots.Count} slots used", null);
            // _open is set before the grid resize, so a failed resize still leaves the menu
            // tracked.
            _open = b;
            try { StorageGrid.Columns(menu, 8, b.Slots.Count); } catch { /* 4 columns: slots still work */ }
        }
        catch (Exception e) { Kit.Log?.Warning("Couldn't open the cooler: " + e.Message); }
    }

    static void Close()
    {
        // The grid is restored even when no cooler is open, as happens when Reset calls this.
        StorageGrid.Restore();
        if (_open != null) Store(_open); // covers a deposit between updates
        _open = null;
    }

    /// <summary>Called every frame: keeps the label and value line live, notices the player
    /// closing the menu themselves, and eases the lids.</summary>
    public static void Update()
    {
        if (_open != null)
        {
            bool menu = false;
            try
            {
                menu = Singleton<Il2CppScheduleOne.UI.StorageMenu>.Instance != null
                       && Singleton<Il2CppScheduleOne.UI.StorageMenu>.Instance.IsOpen;
            }
            catch { }

            if (!menu || _open.Placed.Go == null) Close(); // closed by [E]/Esc, or picked up mid-open
            else if (Time.unscaledTime > _nextLabel)
            {
                // The refresh runs at most four times a second. It uses unscaled time, so it keeps
                // running while the game is paused.
                _nextLabel = Time.unscaledTime + 0.25f;
                try
                {
                    var subtitle = Singleton<Il2CppScheduleOne.UI.StorageMenu>.Instance.SubtitleLabel;
                    // With pockets off, this count and value cover only what is in the cooler.
                    float worth = Worth(_open, out int fish, pockets: false);
                    if (subtitle != null)
                        subtitle.text = fish > 0
                            ? $"{Used(_open)} of {_open.Slots.Count} slots used. {fish} fish worth ${worth:N0}."
                            : $"{Used(_open)} of {_open.Slots.Count} slots used";
                }
                catch { }
            }
        }

        foreach (var b in Boxes)
        {
            if (b.Lid == null) continue;
            float target = b == _open ? 72f : 0f; // back over its shoulder: the mouth clears the top
            // Within 0.1° the lid is left alone instead of being set every frame.
            if (Mathf.Abs(b.LidAngle - target) < 0.1f) continue;
            // At 260° a second, a full 72° swing takes about 0.28 s.
            b.LidAngle = Mathf.MoveTowards(b.LidAngle, target, 260f * Time.deltaTime);
            try { b.Lid.localRotation = Quaternion.Euler(b.LidAngle, 0, 0); }
            catch { }
        }
    }

    /// <summary>
    /// The price is Value times the FishValue setting, floored at 0, and ×1 when the setting is
    /// absent. Example: a cod at 45 with a setting of 1.5 fetches 67.5.
    /// </summary>
    static float Price(Species s) => s.Value * Mathf.Max(0, FishCore.FishValue?.Value ?? 1f);

    /// <summary>
    /// What the fish in the cooler would fetch from the fish market, and, with
    /// <paramref name="pockets"/>, the fish the angler is carrying too.
    /// </summary>
    static float Worth(Box b, out int fish, bool pockets = true)
    {
        float value = 0;
        fish = 0;
        for (int i = 0; i < b.Slots.Count; i++)
        {
            var inst = b.Slots[i]?.ItemInstance;
            var sp = inst != null ? Catch.Get(inst.ID) : null;
            // Junk and cash finds in the cooler are neither counted nor priced.
            if (sp == null || !sp.IsFish) continue;

            fish += inst!.Quantity;
            value += Price(sp) * inst.Quantity;
        }

        var pocket = pockets ? PlayerSingleton<Il2CppScheduleOne.PlayerScripts.PlayerInventory>.Instance : null;
        if (pocket != null)
            foreach (var sp in Catch.Fish)
            {
                uint n = 0;
                try { n = pocket.GetAmountOfItem(sp.Id); } catch { }
                // A whole stack counts, not just the slot.
                fish += (int)n;
                value += Price(sp) * n;
            }
        return value;
    }

    static void Sell(Box b)
    {
        float value = 0;
        int fish = 0;
        for (int i = 0; i < b.Slots.Count; i++)
        {
            var slot = b.Slots[i];
            var inst = slot?.ItemInstance;
            var sp = inst != null ? Catch.Get(inst.ID) : null;
            if (sp == null || !sp.IsFish) continue; // only the fish go; the rest stays

            fish += inst!.Quantity;
            value += Price(sp) * inst.Quantity;
            try { slot!.ClearStoredInstance(true); } catch { }
        }

        // Then the fish the angler is carrying.
        var pocket = PlayerSingleton<Il2CppScheduleOne.PlayerScripts.PlayerInventory>.Instance;
        if (pocket != null)
            foreach (var sp in Catch.Fish)
            {
                uint n = 0;
                try { n = pocket.GetAmountOfItem(sp.Id); } catch { }
                if (n == 0) continue;
                try
                {
                    // The fish are counted and paid only after the removal call returns.
                    pocket.RemoveAmountOfItem(sp.Id, n);
                    fish += (int)n;
                    value += Price(sp) * n;
                }
                catch { }
            }

        // This is written out even when nothing sold.
        Store(b);
        // With no fish, there is no payment, record or message.
        if (fish == 0) return;

        try { S1API.Money.Money.ChangeCashBalance(value, true, true); }
        catch (Exception e) { Kit.Log?.Warning("Couldn't pay for the fish: " + e.Message); }

        Records.AddEarned(value);
        Rod.Say($"Sold {fish} fish for ${value:N0}.", new Color(0.55f, 0.95f, 0.55f), 3.5f);
        Kit.Log?.Msg($"Sold {fish} fish for ${value:N0}.");
    }

    // -------------------------------------------------- the angler's catch

    /// <summary>
    /// Put a catch in a cooler within reach: onto a stack of the same fish with room for it, or
    /// else into an empty slot. False if no cooler in reach had room.
    /// </summary>
    public static bool PutNearby(Vector3 at, ItemInstance item)
    {
        foreach (var b in Boxes)
        {
            if (b.Placed.Go == null) continue;
            // Coolers are tried in creation order, and the first with room takes the catch.
            if ((b.Placed.Go.transform.position - at).sqrMagnitude > 144f) continue; // twelve metres, squared

            // Top a stack up first: filling a fresh slot instead would strand a loose fish at
            // ones until the player went and merged the slots by hand.
            for (int i = 0; i < b.Slots.Count; i++)
            {
                var slot = b.Slots[i];
                var held = slot.ItemInstance;
                // The whole quantity must fit. A catch that would overflow a stack goes to an
                // empty slot instead and is never split.
                if (held != null && held.ID == item.ID
                    && held.Quantity + item.Quantity <= held.StackLimit)
                {
                    // Only the count is added; the passed instance itself is not stored here.
                    slot.ChangeQuantity(item.Quantity, false);
                    Store(b);
                    return true;
                }
            }
            for (int i = 0; i < b.Slots.Count; i++)
            {
                if (b.Slots[i].ItemInstance == null)
                {
                    b.Slots[i].SetStoredItem(item, true);
                    Store(b);
                    return true;
                }
            }
        }
        // On false, the item stays with the caller.
        return false;
    }

    /// <summary>Put one of each fish in a cooler within reach, for testing.</summary>
    public static void DevFill(Vector3 at)
    {
        int fish = 0;
        foreach (var s in Catch.Fish)
        {
            // A species with no registered item is skipped and not counted.
            var def = Il2CppScheduleOne.Registry.GetItem<ItemDefinition>(s.Id);
            var item = def?.GetDefaultInstance(1);
            if (item != null && PutNearby(at, item)) fish++;
        }
        Kit.Log?.Msg($"Dev: put {fish} fish in the cooler.");
    }
}
