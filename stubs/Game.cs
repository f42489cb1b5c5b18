// Stand-in for the game (Il2CppScheduleOne), its networking (Il2CppFishNet), its UI text
// (Il2CppTMPro) and Steam (Il2CppSteamworks). It holds the game's state that the mod reads and
// changes: the item registry, the player and their pockets, the storage menu, the hardware stores,
// cash, clock, weather, the save and the lobby. The host (the example) builds it and plays it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;

namespace Il2CppFishNet.Connection
{
	public class NetworkConnection { }
}

namespace Il2CppFishNet.Object
{
	public class NetworkObject { }
}

namespace Il2CppTMPro
{
	public class TextMeshProUGUI
	{
		public string text { get; set; }
	}
}

namespace Il2CppSteamworks
{
	public struct CSteamID
	{
		public ulong m_SteamID;
	}

	public static class SteamMatchmaking
	{
		// Lobby id to the Steam ID of its owner.
		internal static readonly Dictionary<ulong, ulong> Owners = new();

		public static CSteamID GetLobbyOwner(CSteamID lobby) =>
			new() { m_SteamID = Owners.TryGetValue(lobby.m_SteamID, out var owner) ? owner : 0 };
	}
}

namespace Il2CppScheduleOne.DevUtilities
{
	public class Singleton<T> where T : class { public static T Instance { get; set; } }
	public class PlayerSingleton<T> where T : class { public static T Instance { get; set; } }
	public class NetworkSingleton<T> where T : class { public static T Instance { get; set; } }
}

namespace Il2CppScheduleOne
{
	public static class Registry
	{
		static readonly Dictionary<string, ItemDefinition> Items = new(StringComparer.OrdinalIgnoreCase);
		public static void AddToRegistry(ItemDefinition item) => Items[item.ID] = item;
		public static T GetItem<T>(string id) where T : ItemDefinition => Items.TryGetValue(id, out var d) ? d as T : null;
	}

	public static class GameInput
	{
		public enum ButtonCode { PrimaryClick, SecondaryClick }
		public static bool GetButtonDown(ButtonCode b) => Input.GetMouseButtonDown((int)b);
		public static bool GetButton(ButtonCode b) => Input.GetMouseButton((int)b);
	}
}

namespace Il2CppScheduleOne.ItemFramework
{
	public class SlotFilter { }

	public class ItemDefinition
	{
		public string ID, Name, Description;
		public int StackLimit = 10;
		// The slot strip's picture: here the posed model it is taken from, and its background.
		public GameObject Icon;
		public Color IconBackground;
		public ItemInstance GetDefaultInstance(int quantity = 1) => new() { Definition = this, Quantity = quantity };
	}

	public class ItemInstance
	{
		public ItemDefinition Definition;
		public int Quantity;
		public string ID => Definition.ID;
		public string Name => Definition.Name;
		public int StackLimit => Definition.StackLimit;
		public ItemInstance GetCopy(int quantity) => Definition.GetDefaultInstance(quantity);
	}

	/// <summary>An object that owns item slots. Made from a pointer, its calls reach the object behind it.</summary>
	public class IItemSlotOwner : Il2CppSystem.Object
	{
		public IItemSlotOwner(nint pointer) : base(pointer) { }

		public Il2CppSystem.Collections.Generic.List<ItemSlot> ItemSlots =>
			(Il2CppSystem.Collections.Generic.List<ItemSlot>)CallInjected("get_ItemSlots");

		public void SetStoredInstance(Il2CppFishNet.Connection.NetworkConnection conn, int itemSlotIndex, ItemInstance instance) =>
			CallInjected(nameof(SetStoredInstance), conn, itemSlotIndex, instance);

		public void SetItemSlotQuantity(int itemSlotIndex, int quantity) =>
			CallInjected(nameof(SetItemSlotQuantity), itemSlotIndex, quantity);
	}

	public class ItemSlot
	{
		public ItemInstance ItemInstance { get; private set; }
		public int Quantity => ItemInstance?.Quantity ?? 0;
		public IItemSlotOwner SlotOwner { get; private set; }
		public bool IsLocked { get; private set; }
		public SlotFilter PlayerFilter { get; private set; }

		public void SetSlotOwner(IItemSlotOwner owner)
		{
			SlotOwner = owner;
			if (!owner.ItemSlots.Contains(this)) owner.ItemSlots.Add(this);
		}

		// A change not marked internal goes to the slot's owner, which applies it and syncs it.
		bool ViaOwner(bool _internal) => !_internal && SlotOwner != null;
		int Index => SlotOwner.ItemSlots.IndexOf(this);

		public void SetStoredItem(ItemInstance instance, bool _internal = false)
		{
			if (ViaOwner(_internal)) SlotOwner.SetStoredInstance(null, Index, instance);
			else ItemInstance = instance;
		}

		public void ClearStoredInstance(bool _internal = false) => SetStoredItem(null, _internal);

		public void SetQuantity(int amount, bool _internal = false)
		{
			if (ViaOwner(_internal)) SlotOwner.SetItemSlotQuantity(Index, amount);
			else if (amount <= 0) ItemInstance = null;
			else if (ItemInstance != null) ItemInstance.Quantity = amount;
		}

		public void ChangeQuantity(int change, bool _internal = false) => SetQuantity(Quantity + change, _internal);

		/// <summary>Puts up to n like the item into the slots, topping up its stacks first, then empty slots; returns how many went in.</summary>
		internal static int Fill(IList<ItemSlot> slots, ItemInstance like, int n)
		{
			int moved = 0;
			foreach (var s in slots.Where(s => s.ItemInstance?.ID == like.ID).Concat(slots.Where(s => s.ItemInstance == null)).ToList())
			{
				int put = Math.Min(n - moved, like.StackLimit - s.Quantity);
				if (put <= 0) continue;
				if (s.ItemInstance == null) s.SetStoredItem(like.GetCopy(put));
				else s.ChangeQuantity(put);
				moved += put;
			}
			return moved;
		}

		public void ApplyLock(Il2CppFishNet.Object.NetworkObject lockOwner, string lockReason, bool _internal = false) => IsLocked = true;
		public void RemoveLock(bool _internal = false) => IsLocked = false;
		public void SetPlayerFilter(SlotFilter filter, bool _internal = false) => PlayerFilter = filter;
	}
}

namespace Il2CppScheduleOne.PlayerScripts
{
	public class Player : MonoBehaviour
	{
		// Present while a save is loaded.
		public static Player Local { get; set; }
	}

	public class PlayerInventory
	{
		public readonly List<ItemSlot> hotbarSlots = new();
		public int EquippedIndex = -1;

		public PlayerInventory(int slots) { for (int i = 0; i < slots; i++) hotbarSlots.Add(new ItemSlot()); }

		public ItemSlot EquippedSlot => EquippedIndex >= 0 ? hotbarSlots[EquippedIndex] : null;

		IEnumerable<ItemSlot> Holding(string id) => hotbarSlots.Where(s => s.ItemInstance?.ID == id);

		public uint GetAmountOfItem(string id) => (uint)Holding(id).Sum(s => s.Quantity);

		public void RemoveAmountOfItem(string id, uint amount)
		{
			foreach (var s in Holding(id).ToList())
			{
				var take = (int)Math.Min(amount, (uint)s.Quantity);
				s.ChangeQuantity(-take);
				amount -= (uint)take;
			}
		}

		public bool CanItemFitInInventory(ItemInstance item, int quantity = 1) =>
			hotbarSlots.Sum(s => s.ItemInstance == null ? item.StackLimit : s.ItemInstance.ID == item.ID ? item.StackLimit - s.Quantity : 0) >= quantity;

		/// <summary>Tops up stacks of the item first, then fills empty slots.</summary>
		public void AddItemToInventory(ItemInstance item) => ItemSlot.Fill(hotbarSlots, item, item.Quantity);
	}
}

namespace Il2CppScheduleOne.UI
{
	public class StorageMenu
	{
		Action _onClosed;
		public bool IsOpen { get; private set; }
		public IItemSlotOwner OpenedOwner { get; private set; }
		public string Title { get; private set; }
		public Il2CppTMPro.TextMeshProUGUI SubtitleLabel { get; } = new();
		public int Columns = 4;

		public void Open(IItemSlotOwner owner, string title, string subtitle, Action onClosed)
		{
			OpenedOwner = owner; Title = title; SubtitleLabel.text = subtitle; _onClosed = onClosed;
			IsOpen = true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CloseMenu()
		{
			if (!IsOpen) return;
			IsOpen = false;
			OpenedOwner = null;
			_onClosed?.Invoke();
		}

		// The player's hands in the open menu. Each change goes through the slots, as the game's UI does.

		/// <summary>Moves up to n of an item from the pockets into the menu's slots; returns how many moved.</summary>
		public int Deposit(PlayerInventory pockets, string id, int n)
		{
			var from = pockets.hotbarSlots.FirstOrDefault(s => s.ItemInstance?.ID == id)?.ItemInstance;
			n = Math.Min(n, (int)pockets.GetAmountOfItem(id));
			if (!IsOpen || from == null) return 0;
			int moved = ItemSlot.Fill(OpenedOwner.ItemSlots, from, n);
			pockets.RemoveAmountOfItem(id, (uint)moved);
			return moved;
		}

		/// <summary>Takes a slot's contents into the pockets when they fit; returns how many.</summary>
		public int Take(PlayerInventory pockets, int slot)
		{
			var item = IsOpen && slot >= 0 && slot < OpenedOwner.ItemSlots.Count ? OpenedOwner.ItemSlots[slot].ItemInstance : null;
			if (item == null || !pockets.CanItemFitInInventory(item, item.Quantity)) return 0;
			int n = item.Quantity;
			pockets.AddItemToInventory(item.GetCopy(n));
			OpenedOwner.ItemSlots[slot].ClearStoredInstance();
			return n;
		}
	}
}

namespace Il2CppScheduleOne.UI.Shop
{
	public class ShopListing
	{
		public ItemDefinition Item;
		public float Price;
	}

	public class ShopInterface
	{
		public static readonly List<ShopInterface> AllShops = new();
		public readonly string ShopName;
		public readonly List<ShopListing> Listings = new();

		public ShopInterface(string name) { ShopName = name; AllShops.Add(this); }

		/// <summary>The price leaves the cash and one item goes into the pockets.</summary>
		public string Buy(string id)
		{
			var l = Listings.FirstOrDefault(x => string.Equals(x.Item.ID, id, StringComparison.OrdinalIgnoreCase));
			var money = NetworkSingleton<Money.MoneyManager>.Instance;
			var pockets = PlayerSingleton<PlayerInventory>.Instance;
			if (l == null) return $"{ShopName} doesn't sell {id}.";
			if (money.cashBalance < l.Price) return $"Not enough cash for the {l.Item.Name} (${l.Price:N0}).";
			var item = l.Item.GetDefaultInstance(1);
			if (!pockets.CanItemFitInInventory(item)) return "Your pockets are full.";
			money.ChangeCashBalance(-l.Price);
			pockets.AddItemToInventory(item);
			return $"Bought a {l.Item.Name} for ${l.Price:N0} at {ShopName}.";
		}
	}
}

namespace Il2CppScheduleOne.Money
{
	public class MoneyManager
	{
		public float cashBalance;

		public void ChangeCashBalance(float change, bool visualizeChange = true, bool playCashSound = false)
		{
			cashBalance += change;
			if (visualizeChange) Console.WriteLine($"cash {(change < 0 ? "-" : "+")}${Math.Abs(change):N0} (now ${cashBalance:N0})");
		}
	}
}

namespace Il2CppScheduleOne.GameTime
{
	public class TimeManager
	{
		float _seconds;
		public int CurrentTime = 1200;
		public bool IsNight => CurrentTime >= 1800 || CurrentTime < 600;

		/// <summary>One game minute passes each second.</summary>
		public void Tick(float dt)
		{
			for (_seconds += dt; _seconds >= 1f; _seconds -= 1f)
			{
				int m = (CurrentTime / 100 * 60 + CurrentTime % 100 + 1) % 1440;
				CurrentTime = m / 60 * 100 + m % 60;
			}
		}
	}
}

namespace Il2CppScheduleOne.Weather
{
	public class WeatherConditions
	{
		public float Rainy, Stormy;
	}

	public class EnvironmentManager
	{
		public WeatherConditions _currentWeatherConditions = new();
	}
}

namespace Il2CppScheduleOne.Networking
{
	public class Lobby
	{
		public static Lobby Instance { get; set; }
		public bool IsInLobby, IsHost = true;
		public ulong LobbyID;

		public void JoinAsGuest(ulong owner)
		{
			LobbyID = 109775240000000000UL + (ulong)Il2CppSteamworks.SteamMatchmaking.Owners.Count + 1;
			Il2CppSteamworks.SteamMatchmaking.Owners[LobbyID] = owner;
			IsInLobby = true; IsHost = false;
		}

		public void LeaveLobby() { IsInLobby = false; IsHost = true; LobbyID = 0; }
	}
}

namespace Il2CppScheduleOne.Persistence
{
	public class SaveManager
	{
		// The current save's folder, and the event raised when the game saves, before it writes.
		public string SaveFolder;
		public event Action onSaveStart;
		public void Save() => onSaveStart?.Invoke();
	}
}

namespace Il2CppScheduleOne.Persistence.Datas
{
	/// <summary>The contents of a row of slots: each slot's item id and quantity, as JSON.</summary>
	public class ItemSet
	{
		public class Entry
		{
			public string ID { get; set; }
			public int Quantity { get; set; }
		}

		public List<Entry> Items { get; set; } = new();

		public ItemSet() { }
		public ItemSet(IList<ItemSlot> slots) =>
			Items = slots.Select(s => s.ItemInstance == null ? null : new Entry { ID = s.ItemInstance.ID, Quantity = s.Quantity }).ToList();

		public string GetJSON() => JsonSerializer.Serialize(this);

		public static bool TryDeserialize(string json, out ItemSet set)
		{
			try { set = JsonSerializer.Deserialize<ItemSet>(json); }
			catch (JsonException) { set = null; }
			return set != null;
		}

		/// <summary>Each item is rebuilt from the registry; unknown ones are left out.</summary>
		public void LoadTo(IList<ItemSlot> slots)
		{
			for (int i = 0; i < Math.Min(slots.Count, Items.Count); i++)
			{
				var def = Items[i] == null ? null : Registry.GetItem<ItemDefinition>(Items[i].ID);
				if (def != null) slots[i].SetStoredItem(def.GetDefaultInstance(Items[i].Quantity));
			}
		}
	}
}
