/*
 * Extends the player inventory to seven slots and sends ordinary items only into slots 0, 1, 2, 4
 * and 6. The Awake prefix sizes the array. The TryGetFeeSlot and TryAddItem prefixes replace the
 * game's searches with TryGetFreeNormalSlot and skip the originals by returning false. Backpacks
 * and tablets still go through the game's own TryAddItem.
 */
namespace CWPlus;

using HarmonyLib;
using UnityEngine;

// Seven inventory slots; items go only into the slots listed in NormalSlots.
internal static class Inv
{
	public const int TotalSlots = 7;
	/// <summary>
	/// Indexes 3 and 5 are never offered to ordinary items. The order of this array is the fill
	/// order.
	/// </summary>
	public static readonly int[] NormalSlots = [0, 1, 2, 4, 6];

	public static bool TryGetFreeNormalSlot(PlayerInventory inv, out InventorySlot? slot)
	{
		// Indexes past the array and null slots are skipped, so a shorter array only yields fewer
		// candidates.
		foreach (var i in NormalSlots)
			if (i < inv.slots.Length && inv.slots[i] != null && inv.slots[i].ItemInSlot.item == null)
			{
				slot = inv.slots[i];
				return true;
			}
		slot = null;
		return false;
	}

	/// <summary>
	/// KeyCode.Alpha4 gives 4 and Keypad5 gives 5. Other keys keep their enum name.
	/// </summary>
	public static string KeyLabel(KeyCode key) => key.ToString().Replace("Alpha", "").Replace("Keypad", "");
}

// Grows the slot array to seven before the game sets the inventory up.
[HarmonyPatch(typeof(PlayerInventory), "Awake")]
internal static class PlayerInventory_Awake
{
	private static void Prefix(PlayerInventory __instance)
	{
		if (!Cfg.InventoryOn.Value) return;
		// A missing or shorter array is replaced by an empty seven-entry array. A longer one is
		// left as is.
		if (__instance.slots == null || __instance.slots.Length < Inv.TotalSlots)
			__instance.slots = new InventorySlot[Inv.TotalSlots];
	}
}

// The free-slot search only considers the normal slots.
[HarmonyPatch(typeof(PlayerInventory), "TryGetFeeSlot")]
internal static class PlayerInventory_TryGetFeeSlot
{
	private static bool Prefix(PlayerInventory __instance, ref InventorySlot? slot, ref bool __result)
	{
		if (!Cfg.InventoryOn.Value) return true;

		__result = Inv.TryGetFreeNormalSlot(__instance, out slot);
		return false;
	}
}

[HarmonyPatch(typeof(PlayerInventory), nameof(PlayerInventory.TryAddItem), new[] { typeof(ItemDescriptor), typeof(InventorySlot) }, new[] { ArgumentType.Normal, ArgumentType.Out })]
internal static class PlayerInventory_TryAddItem
{
	private static bool Prefix(PlayerInventory __instance, ItemDescriptor item, ref InventorySlot? slot, ref bool __result)
	{
		if (!Cfg.InventoryOn.Value) return true;

		var t = item.item.itemType;
		if (t == Item.ItemType.Backpack || t == Item.ItemType.Tablet) return true; // left to the game

		if (Inv.TryGetFreeNormalSlot(__instance, out slot))
		{
			// slot is non-null whenever TryGetFreeNormalSlot returns true.
			slot!.Add(item);
			__result = true;
		}
		else
		{
			slot = null;
			__result = false;
		}

		return false;
	}
}
