/*
 * After every camera update, while the recording UI is active, shows the film time left as
 * minutes:seconds in a TextMeshPro label cloned from the game's own UI. One label per camera is
 * kept in Texts and is built lazily by Create. The game's private recording UI and info entry are
 * read through Harmony field references. Any exception goes to SafeLog.Once under the Camera key
 * instead of escaping the game's Update.
 */
namespace CWPlus;

using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using UnityEngine;

// Shows the film time left next to the camera's recording UI.
[HarmonyPatch(typeof(VideoCamera), "Update")]
internal static class VideoCamera_Update
{
	private static void Postfix(VideoCamera __instance)
	{
		// A label built earlier is hidden while the option is off or the recording UI is hidden, and
		// shown again once both are back.
		if (!Cfg.CameraOn.Value) { Hide(__instance); return; }

		try
		{
			var rec = RecUI(__instance);
			if (rec == null || !rec.activeInHierarchy) { Hide(__instance); return; }

			var info = Info(__instance);
			if (info == null) return;

			// A missing or destroyed label is rebuilt. A failed Create stores null, so the next
			// frame tries again.
			if (!Texts.TryGetValue(__instance, out var text) || text == null)
			{
				text = Create(rec);
				Texts[__instance] = text;
				if (text == null) return;
			}
			if (!text.gameObject.activeSelf) text.gameObject.SetActive(true);

			// Rounds up and clamps at zero: 125.3 seconds left gives 126, shown as 2:06, and a
			// negative time shows 0:00.
			var remaining = Mathf.CeilToInt(Mathf.Max(0f, info.timeLeft));
			var shown = remaining / 60 + ":" + (remaining % 60).ToString("00");
			// Assigning only on change avoids marking the text for a rebuild every frame.
			if (text.text != shown) text.text = shown;
		}
		catch (System.Exception e)
		{
			SafeLog.Once("Camera", e);
		}
	}

	private static readonly AccessTools.FieldRef<VideoCamera, GameObject> RecUI =
		AccessTools.FieldRefAccess<VideoCamera, GameObject>("m_recordingUI");

	private static readonly AccessTools.FieldRef<VideoCamera, VideoInfoEntry> Info =
		AccessTools.FieldRefAccess<VideoCamera, VideoInfoEntry>("m_recorderInfoEntry");

	private static readonly Dictionary<VideoCamera, TextMeshProUGUI> Texts = [];

	private static void Hide(VideoCamera camera)
	{
		if (Texts.TryGetValue(camera, out var text) && text != null && text.gameObject.activeSelf)
			text.gameObject.SetActive(false);
	}

	private static TextMeshProUGUI? Create(GameObject rec)
	{
		GameObject go;
		TextMeshProUGUI text;

		// Preferred case: copy the TextMeshProUGUI inside the recording UI so the style matches.
		var source = rec.GetComponentInChildren<TextMeshProUGUI>(true);
		if (source != null)
		{
			// Forces a mesh update so textBounds describes the current text before it is measured.
			source.ForceMeshUpdate();
			var bounds = source.textBounds;

			go = Object.Instantiate(source.gameObject, source.transform.parent, false);
			go.name = "CWPlus_FilmLeft";
			text = go.GetComponent<TextMeshProUGUI>();

			var rt = text.rectTransform;
			rt.pivot = new Vector2(0f, 0.5f);
			rt.sizeDelta = new Vector2(Mathf.Max(200f, source.rectTransform.rect.width * 2f), source.rectTransform.rect.height);

			// Sit just right of the source text's ink, vertically centred on it.
			var gap = source.fontSize * 0.5f;
			rt.position = source.transform.TransformPoint(new Vector3(bounds.max.x + gap, bounds.center.y, 0f));
		}
		else
		{
			// Fallback: copy any TextMeshProUGUI under the root and size it from the recording UI's rect.
			var anyText = rec.transform.root.GetComponentInChildren<TextMeshProUGUI>(true);
			var recRect = rec.transform as RectTransform;
			if (anyText == null || recRect == null) return null;

			go = Object.Instantiate(anyText.gameObject, rec.transform.parent, false);
			go.name = "CWPlus_FilmLeft";
			text = go.GetComponent<TextMeshProUGUI>();
			var mine = text.rectTransform;
			mine.localRotation = recRect.localRotation;
			mine.localScale = Vector3.one;
			mine.pivot = new Vector2(0f, 0.5f);
			// With no source to copy, a width of six times the recording UI's height and a font
			// size of 0.8 of that height keep the label in proportion.
			mine.sizeDelta = new Vector2(recRect.rect.height * 6f, recRect.rect.height);
			text.fontSize = recRect.rect.height * 0.8f;

			var area = recRect.rect;
			mine.position = rec.transform.TransformPoint(new Vector3(area.xMax + area.height * 0.3f, area.center.y, 0f));
		}

		// The copy must not carry over layout helpers or child objects of the original.
		foreach (var setter in go.GetComponentsInChildren<AspectRatioUISetter>(true))
			Object.DestroyImmediate(setter);

		// Children are removed from the last index down, so each index stays valid while
		// DestroyImmediate removes them.
		for (var i = go.transform.childCount - 1; i >= 0; i--)
			Object.DestroyImmediate(go.transform.GetChild(i).gameObject);

		text.alignment = TextAlignmentOptions.MidlineLeft;
		text.enableWordWrapping = false;
		text.enableAutoSizing = false;
		text.raycastTarget = false;
		// The search included inactive children, so the copy may start inactive and is switched on
		// here.
		go.SetActive(true);
		return text;
	}
}
