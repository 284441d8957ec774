/*
 * Tracks learned emotes and drives the radial wheel from the player's sampled input. Tick runs a
 * hold cycle: a press starts the hold, refreshes Learned and opens the wheel if any emote is
 * known. While the key is held it swallows the game's emote input, turns pages and steers Cursor
 * by mouse delta. On release it plays the chosen slice or, after a short tap, the last emote.
 * Learned loads lazily from a file of persistent IDs and is rewritten on every Add. The Harmony
 * patches call Tick for the local player and teach emotes from book equips.
 */
namespace CWPlus;

using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;

// Radial emote wheel: every emote learned so far, eight per page, kept between sessions.
// A quick tap replays the last emote; holding opens the wheel, aimed with the mouse, and
// releasing on a slice plays it.
internal static class EmoteWheel
{
	public const int PerPage = 8;

	public static readonly List<Item> Learned = [];

	public static bool Open;
	public static int Page;
	public static int Selected = -1;
	public static Vector2 Cursor;

	private static bool _loaded;
	private static bool _holding;
	private static float _holdStart;
	private static Item? _last;
	/// <summary>
	/// Ignores a null or non-emote item and does nothing while an emote is still running (emoteTime
	/// above zero). _last changes only when an emote is actually played.
	/// </summary>
	private static void Play(Player player, Item? emote)
	{
		if (emote == null || emote.emoteInfo == null) return;
		if (player.refs.emotes == null || player.data.emoteTime > 0f) return;
		_last = emote;
		player.refs.emotes.PlayEmote(emote);
	}

	private static string FilePath => System.IO.Path.Combine(BepInEx.Paths.ConfigPath, "alravio.cwplus.emotes.txt");
	/// <summary>
	/// Rounds up and never returns zero: 0 learned gives 1 page, and 9 learned give (9+7)/8 = 2.
	/// </summary>
	public static int PageCount => Mathf.Max(1, (Learned.Count + PerPage - 1) / PerPage);
	/// <summary>
	/// Emotes on the current page: with 9 learned, page 0 holds 8 and page 1 holds 9 - 8 = 1.
	/// </summary>
	public static int PageItemCount => Mathf.Clamp(Learned.Count - Page * PerPage, 0, PerPage);

	public static void Tick(Player.PlayerInput input, Player player)
	{
		var emoteHeld = input.emoteIsPressed;

		if (!_holding)
		{
			// A hold starts only on a press while alive and not already emoting.
			if (!emoteHeld || player.data.dead || player.data.emoteTime > 0f) return;
			_holding = true;
			_holdStart = Time.unscaledTime;
			Cursor = Vector2.zero;
			Selected = -1;
			RefreshLearned(player);
			// Page is kept between opens but goes back to 0 if the list no longer reaches it.
			if (Page >= PageCount) Page = 0;
			Open = Learned.Count > 0;
		}

		// Swallow the emote press so the game does not play its own emote.
		input.emoteIsPressed = false;
		input.emoteWasPressed = false;

		if (emoteHeld)
		{
			if (Open)
			{
				if (PageCount > 1 && Input.GetKeyDown(Cfg.EmotePageKey.Value))
				{
					Page = (Page + 1) % PageCount;
					Cursor = Vector2.zero;
				}

				// Mouse delta, falling back to the look input when there is no mouse.
				var mouse = Mouse.current;
				Cursor += mouse != null ? mouse.delta.ReadValue() : input.lookInput * 20f;
				// The cursor stays within MaxCursor, so turning toward another slice never needs
				// more than that much movement.
				if (Cursor.magnitude > MaxCursor) Cursor = Cursor.normalized * MaxCursor;

				// Zeroing the look input keeps the camera still while the wheel is aimed.
				input.lookInput = Vector2.zero;
				Selected = ComputeSelected();
			}

			return;
		}

		_holding = false;
		var quickTap = Time.unscaledTime - _holdStart < QuickTap;
		var slot = Page * PerPage + Selected;

		// A picked slice wins over the quick tap. A long hold released inside the dead zone plays
		// nothing.
		if (Open && Selected >= 0 && slot < Learned.Count) Play(player, Learned[slot]);
		else if (quickTap)
		{
			var item = _last;
			// With nothing remembered, the emote held in the inventory's emote field is used.
			if (item == null && player.TryGetInventory(out var inv)) item = inv.emote;
			if (item != null) Play(player, item);
		}

		Open = false;
		Selected = -1;
	}

	private const float DeadZone = 40f;
	private const float MaxCursor = 200f;
	private const float QuickTap = 0.2f;

	public static void Reset()
	{
		_holding = false;
		Open = false;
		Selected = -1;
	}

	private static int ComputeSelected()
	{
		var n = PageItemCount;
		if (n == 0 || Cursor.magnitude < DeadZone) return -1;
		var degrees = Mathf.Atan2(Cursor.y, Cursor.x) * Mathf.Rad2Deg;
		// Slice 0 is straight up and indices grow clockwise. With 8 items, a cursor to the right
		// (0°) gives (90+360)%360/45 = 2, and straight down (-90°) gives 4. The final % n wraps a
		// rounded 8 near the top back to 0.
		return Mathf.RoundToInt(((90f - degrees + 360f) % 360f) / (360f / n)) % n;
	}

	public static void RefreshLearned(Player player)
	{
		Load();
		if (player.TryGetInventory(out var inv) && inv.emote != null) Add(inv.emote);
	}

	public static void Add(Item item)
	{
		// Loading first means the save below also writes back the emotes from earlier sessions.
		Load();
		if (item == null || item.emoteInfo == null || Learned.Contains(item)) return;
		Learned.Add(item);
		Save();
	}

	private static void Load()
	{
		if (_loaded) return;
		// Set before reading, so a missing or unreadable file is not tried again.
		_loaded = true;
		Item? item = null;
		try
		{
			if (!System.IO.File.Exists(FilePath)) return; // normal on first run
			foreach (var line in System.IO.File.ReadAllLines(FilePath))
			{
				// Lines that are not GUIDs, or that match no item, are skipped.
				if (!Guid.TryParse(line.Trim(), out var guid) || !ItemDatabase.TryGetItemFromPersistentID(guid, ref item)) continue;
				if (item != null && item.emoteInfo != null && !Learned.Contains(item)) Learned.Add(item);
			}
		}
		catch (Exception e) { SafeLog.Once("EmoteLoad", e); }
	}

	private static void Save()
	{
		try
		{
			var lines = new List<string>();
			foreach (var item in Learned)
			{
				// Items without a persistent ID could not be found on load, so they are not
				// written.
				if (string.IsNullOrEmpty(item.persistentID)) continue;
				lines.Add(item.persistentID);
			}
			System.IO.File.WriteAllLines(FilePath, lines);
		}
		catch (Exception e) { SafeLog.Once("EmoteSave", e); }
	}
}

[HarmonyPatch(typeof(Player.PlayerInput), "SampeInput")]
internal static class PlayerInput_SampeInput
{
	private static void Postfix(Player.PlayerInput __instance, Player player)
	{
		if (!Cfg.EmotesOn.Value || player == null || player != Player.localPlayer) return;

		try { EmoteWheel.Tick(__instance, player); } catch (Exception e) { SafeLog.Once("EmoteTick", e); }
	}
}

// Learns an emote when the local player equips an emote book.
[HarmonyPatch(typeof(PlayerEmotes), "RPC_DoBookEquipEffect")]
internal static class PlayerEmotes_RPC_DoBookEquipEffect
{
	private static void Postfix(int viewID, byte itemId)
	{
		if (!Cfg.EmotesOn.Value) return;
		try
		{
			var player = Player.localPlayer;
			// Only a view ID matching the local player's own view teaches the emote.
			if (player == null || player.refs.view == null || player.refs.view.ViewID != viewID) return;
			if (ItemDatabase.TryGetItemFromID(itemId, out var item)) EmoteWheel.Add(item);
		}
		catch (Exception e) { SafeLog.Once("EmoteLearn", e); }
	}
}
