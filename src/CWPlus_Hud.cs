/*
 * On every HotbarUI.Set, clones the first stock slot twice and lays the five slots out as one
 * evenly spaced row. It fills the clones from inventory slots NormalSlots[3] and NormalSlots[4]
 * and refreshes the battery bars on every slot. Per-UI State holds the clones and the first
 * measured position and spacing, so each call recomputes the layout from fixed values instead of
 * drifting. Labels maps each clone to its key text, and the InputSchemeChanged prefix writes that
 * text in place of the game's relabelling.
 */
namespace CWPlus;

using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

// Adds two extra slots to the HUD hotbar, lines them up with the stock ones and keeps them,
// and the charge bars, in sync with the inventory.
[HarmonyPatch(typeof(HotbarUI), "Set")]
internal static class HotbarUI_Set
{
	/// <summary>
	/// Keyed by HotbarUI. An entry is created the first time a UI is seen.
	/// </summary>
	private static readonly Dictionary<HotbarUI, State> States = [];

	// Key labels shown on the cloned slots.
	internal static readonly Dictionary<HotbarSlotUI, string> Labels = [];

	private class State
	{
		public HotbarSlotUI[]? Extra;
		public bool HasBase;
		/// <summary>
		/// Base0 and Step are a base position and the spacing between slots 0 and 1. They are
		/// captured once, and again on a resolution change when an aspect helper is present.
		/// </summary>
		public Vector3 Base0;
		public Vector3 Step;
		/// <summary>
		/// Last screen size seen, used to detect a resolution change.
		/// </summary>
		public int ResW, ResH;
	}

	private static void Postfix(HotbarUI __instance, Player player)
	{
		try { Run(__instance, player); }
		catch (System.Exception e) { SafeLog.Once("Hotbar", e); }
	}

	private static void Run(HotbarUI ui, Player player)
	{
		// Spacing is measured from slots 0 and 1, so at least two live stock slots are required.
		if (ui.slots == null || ui.slots.Length < 2 || ui.slots[0] == null || ui.slots[1] == null) return;

		if (!States.TryGetValue(ui, out var st))
		{
			st = new State();
			States[ui] = st;
		}

		if (Cfg.InventoryOn.Value)
		{
			// Rebuild if the clones were destroyed along with the UI.
			if (st.Extra == null || st.Extra[0] == null || st.Extra[1] == null) st.Extra = CreateExtras(ui);
			if (st.Extra != null) Position(ui, st);
		}

		if (!player.TryGetInventory(out var inv)) return;
		var selected = player.data.selectedItemSlot;

		if (st.Extra != null && Cfg.InventoryOn.Value)
		{
			for (var i = 0; i < 2; i++)
			{
				var slotId = Inv.NormalSlots[3 + i];
				if (!inv.TryGetSlot(slotId, out var slot)) continue;
				// Clone i shows inventory slot NormalSlots[3 + i], which is 4 for the first and 6
				// for the second. It is drawn selected when that slot is the selected one.
				st.Extra[i].SetData(slot, slotId == selected);
			}
		}

		if (Cfg.BatteryOn.Value)
		{
			// The index i of a stock slot doubles as its inventory slot id.
			for (var i = 0; i < ui.slots.Length; i++) BatteryBar.UpdateFor(ui.slots[i], inv, i);
			if (st.Extra != null && Cfg.InventoryOn.Value)
				for (var i = 0; i < 2; i++) BatteryBar.UpdateFor(st.Extra[i], inv, Inv.NormalSlots[3 + i]);
		}
	}

	private static HotbarSlotUI[] CreateExtras(HotbarUI ui)
	{
		var extras = new HotbarSlotUI[2];
		var original = ui.slots[0].gameObject;
		for (var i = 0; i < 2; i++)
		{
			// Clone while the original is inactive so the copy's Awake runs only once it is set up.
			bool wasActive = original.activeSelf;
			original.SetActive(false);
			var go = Object.Instantiate(original, original.transform.parent);
			// The original's active state is restored right after cloning.
			original.SetActive(wasActive);
			go.name = "CWPlus_Slot" + (4 + i);

			// The clone must not keep the original's layout helpers.
			foreach (var setter in go.GetComponentsInChildren<AspectRatioUISetter>(true)) Object.DestroyImmediate(setter);

			// Nor a charge bar copied from the original.
			var bat = go.transform.Find(BatteryBar.ChildName);
			if (bat != null) Object.DestroyImmediate(bat.gameObject);

			var extra = go.GetComponent<HotbarSlotUI>();
			// KeyLabel turns Alpha4 into 4. The InputSchemeChanged prefix reads this label.
			Labels[extra] = Inv.KeyLabel(i == 0 ? Cfg.KeySlot4.Value : Cfg.KeySlot5.Value);
			go.SetActive(true);
			extras[i] = extra;
		}

		Plugin.Log.LogInfo("Cases 4 et 5 ajoutées à la barre d'inventaire");
		return extras;
	}

	private static void Position(HotbarUI ui, State st)
	{
		var a = ui.slots[0].transform;
		var b = ui.slots[1].transform;
		var p = a.parent;
		if (p == null || b.parent != p) return;

		// Under a layout group the slots cannot be moved one by one; the whole bar is shifted instead.
		bool inLayoutGroup = p.GetComponent<LayoutGroup>() != null;

		// resized is true only on the call where the screen size differs from the last one seen.
		bool resized = st.ResW != Screen.width || st.ResH != Screen.height;
		st.ResW = Screen.width;
		st.ResH = Screen.height;

		if (inLayoutGroup)
		{
			var grandparent = p.parent;
			if (grandparent == null) return;
			// A negative setting means the default shift.
			float barShift = Cfg.ShiftSlots.Value < 0f ? 1f : Cfg.ShiftSlots.Value;
			// An aspect-ratio helper may move the bar when the resolution changes, so measure again then.
			bool barAspect = p.GetComponent<AspectRatioUISetter>() != null;
			if (!st.HasBase || (resized && barAspect))
			{
				// Step is measured in the grandparent's space because the parent itself moves.
				// Base0 is the bar's first position, so every call sets the same offset rather
				// than adding to it.
				st.Base0 = p.localPosition;
				st.Step = grandparent.InverseTransformVector(b.position - a.position);
				st.HasBase = true;
			}

			// With the default shift 1, Base0 (0,0) and Step (100,0) put the bar at (-100,0), one
			// slot spacing back.
			p.localPosition = st.Base0 - st.Step * barShift;
			return;
		}

		// A negative setting means the default shift.
		float shift = Cfg.ShiftSlots.Value < 0f ? 2f : Cfg.ShiftSlots.Value;
		bool slotAspect = a.GetComponent<AspectRatioUISetter>() != null;
		if (!st.HasBase || (resized && slotAspect))
		{
			st.Base0 = a.localPosition;
			st.Step = b.localPosition - a.localPosition;
			st.HasBase = true;
		}

		// Stock slots are shifted too so the five stay evenly spaced.
		for (var i = 0; i < 3 && i < ui.slots.Length; i++)
			if (ui.slots[i] != null && ui.slots[i].transform.parent == p)
				ui.slots[i].transform.localPosition = st.Base0 + st.Step * (i - shift);

		// The clones continue the row: with the default shift 2, the stock slots sit at steps -2, -1
		// and 0 from Base0 and the clones at 1 and 2.
		for (var i = 0; i < 2; i++) st.Extra[i].transform.localPosition = st.Base0 + st.Step * (3 + i - shift);
	}
}

[HarmonyPatch(typeof(HotbarSlotUI), "InputSchemeChanged")]
internal static class HotbarSlotUI_InputSchemeChanged
{
	// Cloned slots show their own key label; the stock slots are left to the game.
	private static bool Prefix(HotbarSlotUI __instance)
	{
		// Stock slots are not in Labels, so they run the game's method.
		if (!HotbarUI_Set.Labels.TryGetValue(__instance, out var label)) return true;
		if (__instance.m_keybind != null) __instance.m_keybind.text = label;
		// Returning false skips the game's relabelling for the clones.
		return false;
	}
}
