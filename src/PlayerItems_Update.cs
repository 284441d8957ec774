/*
 * After each PlayerItems update, for the local player with ready physics and free input, the slot
 * 4 and slot 5 keys toggle selection of inventory slots NormalSlots[3] and NormalSlots[4], which
 * are slot ids 4 and 6.
 */
namespace CWPlus;

using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

// Keys for the two extra slots: a press selects the slot, or deselects it when already selected.
[HarmonyPatch(typeof(PlayerItems), "Update")]
internal static class PlayerItems_Update
{
	private static readonly AccessTools.FieldRef<PlayerItems, Player> PlayerRef =
		AccessTools.FieldRefAccess<PlayerItems, Player>("player");

	private static void Postfix(PlayerItems __instance)
	{
		if (!Cfg.InventoryOn.Value) return;

		var player = PlayerRef(__instance);
		if (player == null || !player.data.isLocal || !player.data.physicsAreReady) return;
		if (player.HasLockedInput() || !GlobalInputHandler.CanTakeInput()) return;

		Check(player, Cfg.KeySlot4.Value, Inv.NormalSlots[3]);
		Check(player, Cfg.KeySlot5.Value, Inv.NormalSlots[4]);
	}

	private static void Check(Player player, KeyCode key, int slotId)
	{
		if (!Input.GetKeyDown(key)) return;
		// -1 clears the selection, so a second press of the same key deselects.
		player.data.selectedItemSlot = player.data.selectedItemSlot == slotId ? -1 : slotId;
	}
}
