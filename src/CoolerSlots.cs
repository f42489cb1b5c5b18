namespace FishingMod;

using System;
using Il2CppFishNet.Connection;
using Il2CppFishNet.Object;
using Il2CppInterop.Runtime.Injection;
using Il2CppScheduleOne.ItemFramework;

/// <summary>
/// The object we hand the game as a cooler's <see cref="IItemSlotOwner"/>. Every call goes
/// straight to the slot it names, and a change to what's stored is written back out through
/// <see cref="Cooler.Touched"/>; nothing here goes over the network.
/// </summary>
public class CoolerSlots : Il2CppSystem.Object
{
    /// <summary>
    /// This stays null until ItemSlots is first read. Every method here treats null as an empty
    /// cooler.
    /// </summary>
    Il2CppSystem.Collections.Generic.List<ItemSlot>? _slots;

    /// <summary>The cooler's slots, made on first use.</summary>
    public Il2CppSystem.Collections.Generic.List<ItemSlot>? ItemSlots
    {
        get => _slots ??= new Il2CppSystem.Collections.Generic.List<ItemSlot>();
        set => _slots = value;
    }

    /// <summary>
    /// Il2CppInterop uses this form to wrap an object that already exists natively.
    /// </summary>
    public CoolerSlots(nint ptr) : base(ptr) { }

    /// <summary>The parameterless form of a derived Il2Cpp class: allocate the object, then run
    /// its class constructor over it.</summary>
    public CoolerSlots() : base(ClassInjector.DerivedConstructorPointer<CoolerSlots>())
        => ClassInjector.DerivedConstructorBody(this);

    /// <summary>
    /// An out-of-range index gives null, and the callers then do nothing.
    /// </summary>
    ItemSlot? At(int i) => _slots != null && i >= 0 && i < _slots.Count ? _slots[i] : null;

    public void SetStoredInstance(NetworkConnection conn, int itemSlotIndex, ItemInstance? instance)
    {
        var slot = At(itemSlotIndex);
        if (slot == null) return;
        if (instance != null) slot.SetStoredItem(instance, true);
        else slot.ClearStoredInstance(true);
        // Every content change rewrites the cooler's saved text.
        Cooler.Touched(this);
    }

    public void SetItemSlotQuantity(int itemSlotIndex, int quantity)
    {
        var slot = At(itemSlotIndex);
        if (slot == null) return;
        slot.SetQuantity(quantity, true);
        Cooler.Touched(this);
    }

    public void SetSlotLocked(NetworkConnection conn, int itemSlotIndex, bool locked,
                              NetworkObject? lockOwner, string lockReason)
    {
        var slot = At(itemSlotIndex);
        if (slot == null) return;
        // Lock and filter changes don't call Touched, so they are not written out.
        if (locked) slot.ApplyLock(lockOwner, lockReason, true);
        else slot.RemoveLock(true);
    }

    public void SetSlotFilter(NetworkConnection conn, int itemSlotIndex, SlotFilter filter) =>
        At(itemSlotIndex)?.SetPlayerFilter(filter, true);

    public void SendItemSlotDataToClient(NetworkConnection conn) { /* nothing to resend: we own it */ }

    public int GetQuantitySum()
    {
        int n = 0;
        // This sums everything stored, not only fish.
        if (_slots != null) for (int i = 0; i < _slots.Count; i++) n += _slots[i]?.Quantity ?? 0;
        return n;
    }

    public int GetQuantityOfItem(string id)
    {
        int n = 0;
        if (_slots != null)
            for (int i = 0; i < _slots.Count; i++)
            {
                var inst = _slots[i]?.ItemInstance;
                if (inst != null && inst.ID == id) n += inst.Quantity;
            }
        return n;
    }

    public int GetNonEmptySlotCount()
    {
        int n = 0;
        if (_slots != null) for (int i = 0; i < _slots.Count; i++) if (_slots[i]?.ItemInstance != null) n++;
        return n;
    }

    public ItemSlot? GetFirstSlotContaining(string id)
    {
        if (_slots != null)
            for (int i = 0; i < _slots.Count; i++)
            {
                var inst = _slots[i]?.ItemInstance;
                if (inst != null && inst.ID == id) return _slots[i];
            }
        return null;
    }
}
