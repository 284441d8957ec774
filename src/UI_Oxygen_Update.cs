/*
 * Adds a percentage label onto the oxygen bar by running after each oxygen bar Update. On first
 * use, or when a different bar instance appears, it clones the hotbar keybind text under the bar
 * fill and restyles it. Later passes run on every eighth frame, recompute the percentage from the
 * local player's oxygen, and only touch the label when the string changes. The label, its owner
 * bar and the last string are static and shared across calls.
 */
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace CWPlus
{
    /// <summary>
    /// Affiche l'oxygène restant comme pourcentage (vanilla : juste une barre).
    /// Clone du texte du keybind du hotbar + AspectRatioUISetter retiré sur la
    /// copie : sans ça l'aspect ratio près du bord de l'écran fait sortir le
    /// texte de la barre.
    /// </summary>
    [HarmonyPatch(typeof(UI_Oxygen), "Update")]
    internal static class UI_Oxygen_Update
    {
        /// <summary>
        /// Cached label, the bar it was built for, and the last written string: a new bar instance
        /// forces a rebuild, and an unchanged value skips the text and color assignment.
        /// </summary>
        private static TextMeshProUGUI _text;
        private static UI_Oxygen _owner;
        private static string _lastValue;

        private static void Postfix(UI_Oxygen __instance)
        {
            // Checked before the frame throttle, so turning the option off hides the label at
            // once; the label object is kept for reuse.
            if (!Cfg.OxygenOn.Value)
            {
                if (_text != null && _text.gameObject.activeSelf)
                    _text.gameObject.SetActive(false);
                return;
            }
            if (Player.localPlayer == null || Time.frameCount % 8 != 0) return;
            try
            {
                // When Create returns null, _text stays null, so creation is tried again on the
                // next eighth frame.
                if (_text == null || _owner != __instance)
                {
                    _owner = __instance;
                    _text = Create(__instance);
                    _lastValue = null;
                    if (_text == null) return;
                }
                if (!_text.gameObject.activeSelf) _text.gameObject.SetActive(true);

                Player.PlayerData data = Player.localPlayer.data;
                float remaining = Mathf.Max(0f, data.remainingOxygen);
                float frac = data.maxOxygen > 0f ? remaining / data.maxOxygen : 0f;
                // Rounded up, so 37.2 out of 100 shows "38%" and any oxygen above zero shows at
                // least 1%; a max of zero gives "0%".
                string value = Mathf.CeilToInt(frac * 100f) + "%";
                if (value != _lastValue)
                {
                    _lastValue = value;
                    _text.text = value;
                    // Gold at 20% or less, including exactly 0.2; dark text otherwise.
                    _text.color = frac > 0.2f ? Dark : Gold;
                }
            }
            catch (System.Exception e)
            {
                SafeLog.Once("Oxygen", e);
            }
        }

        private static TextMeshProUGUI Create(UI_Oxygen ui)
        {
            if (ui.fill == null) return null;
            HotbarSlotUI hotbarSlot = Object.FindObjectOfType<HotbarSlotUI>();
            if (hotbarSlot == null || hotbarSlot.m_keybind == null) return null;

            GameObject clone = Object.Instantiate(hotbarSlot.m_keybind.gameObject, ui.fill.transform, false);
            clone.name = "CWPlus_OxygenText";
            AspectRatioUISetter[] ratios = clone.GetComponentsInChildren<AspectRatioUISetter>(true);
            for (int i = 0; i < ratios.Length; i++) Object.DestroyImmediate(ratios[i]);

            RectTransform rt = (RectTransform)clone.transform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.localRotation = Quaternion.identity;
            rt.localScale = Vector3.one;
            // Stretches over the whole fill with a 10-unit inset on the left and right, so the
            // left-aligned text starts just inside the bar.
            rt.offsetMin = new Vector2(10f, 0f);
            rt.offsetMax = new Vector2(-10f, 0f);

            TextMeshProUGUI tmp = clone.GetComponent<TextMeshProUGUI>();
            tmp.alignment = TextAlignmentOptions.MidlineLeft;
            tmp.enableWordWrapping = false;
            tmp.enableAutoSizing = true;
            tmp.fontSizeMin = 6f;
            tmp.fontSizeMax = 60f;
            tmp.raycastTarget = false;
            return tmp;
        }

        private static readonly Color Dark = new Color(0.12f, 0.08f, 0.03f, 1f);
        private static readonly Color Gold = new Color(0.95f, 0.75f, 0.35f, 1f);
    }
}
