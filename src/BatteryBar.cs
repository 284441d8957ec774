/*
 * Keeps one charge bar per hotbar slot UI. Each bar is created on demand as a child named
 * ChildName and is shown only while the slot's item carries a BatteryEntry. UpdateFor runs on
 * every hotbar refresh: it hides, builds or updates the bar, and touches the fill only when the
 * rounded charge changes.
 */
namespace CWPlus;

using System.Collections.Generic;
using CurvedUI;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

// A small charge bar drawn over any hotbar slot whose item has a battery.
internal class BatteryBar
{
	public const string ChildName = "CWPlus_Battery";
	private static readonly Dictionary<HotbarSlotUI, BatteryBar> Bars = [];

	private static readonly Color Gold = new(0.95f, 0.72f, 0.30f, 1f);
	private static readonly Color Low = new(0.90f, 0.25f, 0.20f, 1f);

	private GameObject? _root;
	private RectTransform? _fill;
	private Image? _fillImg;
	/// <summary>
	/// Last fraction shown. -1 forces the first update to draw.
	/// </summary>
	private float _last = -1f;

	public static void UpdateFor(HotbarSlotUI slotUI, PlayerInventory inv, int slotId)
	{
		if (slotUI == null) return;

		// -1 means no battery, which hides the bar.
		var value = -1f;
		if (inv.TryGetSlot(slotId, out var slot))
		{
			var desc = slot!.ItemInSlot;
			if (desc.item != null && desc.data != null && desc.data.TryGetEntry<BatteryEntry>(out var be)) value = be.GetPercentage();
		}

		Bars.TryGetValue(slotUI, out var bar);
		// Unity's null check is true for a destroyed GameObject, so a stale entry is dropped and
		// replaced.
		if (bar != null && bar._root == null) bar = null; // destroyed with the screen: next pass rebuilds

		if (value < 0f)
		{
			if (bar != null && bar._root!.activeSelf) bar._root.SetActive(false);
			return;
		}

		if (bar == null)
		{
			bar = Create(slotUI);
			Bars[slotUI] = bar;
		}

		if (!bar._root!.activeSelf) bar._root.SetActive(true);

		// Rounds to hundredths, so 0.456 becomes 0.46 and tiny drains do not resize the fill on
		// every call.
		var v = Mathf.Round(value * 100f) / 100f;
		if (!Mathf.Approximately(v, bar._last))
		{
			bar._last = v;
			bar._fill!.anchorMax = new Vector2(Mathf.Clamp01(v), 1f);
			// The fill's width is the charge fraction through anchorMax.x. At 20% or below the
			// fill turns red.
			bar._fillImg!.color = v <= 0.20f ? Low : Gold;
		}
	}

	private static BatteryBar Create(HotbarSlotUI slotUI)
	{
		var old = slotUI.transform.Find(ChildName); // orphan from a reloaded assembly
		if (old != null) Object.DestroyImmediate(old.gameObject);

		var bar = new BatteryBar();
		bar._root = new GameObject(ChildName, typeof(RectTransform));
		var rt = (RectTransform)bar._root.transform;
		rt.SetParent(slotUI.transform, false);
		// These anchors make the bar a thin strip near the bottom of the slot, 12% in from each
		// side.
		rt.anchorMin = new Vector2(0.12f, 0.07f);
		rt.anchorMax = new Vector2(0.88f, 0.14f);
		rt.offsetMin = Vector2.zero;
		rt.offsetMax = Vector2.zero;
		bar._root.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.55f);
		bar._root.GetComponent<Image>().raycastTarget = false;

		var fill = new GameObject("Fill", typeof(RectTransform));
		bar._fill = (RectTransform)fill.transform;
		bar._fill.SetParent(rt, false);
		bar._fill.anchorMin = Vector2.zero;
		bar._fill.anchorMax = Vector2.one;
		bar._fill.offsetMin = Vector2.zero;
		bar._fill.offsetMax = Vector2.zero;
		bar._fillImg = fill.AddComponent<Image>();
		bar._fillImg.color = Gold;
		bar._fillImg.raycastTarget = false;

		// Let a curved UI above the slot pick up the new graphics.
		var curvedSettings = slotUI.GetComponentInParent<CurvedUISettings>();
		if (curvedSettings != null) curvedSettings.AddEffectToChildren();

		return bar;
	}
}
