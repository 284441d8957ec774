/*
 * Draws one rounded box per human player below the health bar, each labeled with the initial of
 * its owner's network nickname and faded to quarter opacity while that player is dead. A postfix
 * on the health bar's Update runs at most every 0.25 s of unscaled time. It creates a root
 * container under the bar fill when needed, gathers and sorts the players, and rebuilds the boxes
 * only when the actors or names change. Rebuild fills Boxes and Refs together, and the alpha pass
 * reads them by the same index.
 */
using System.Collections.Generic;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI.ProceduralImage;

namespace CWPlus
{
    /// <summary>
    /// Petites cases sous la barre de vie avec l'initiale des joueurs (clone du
    /// slot d'inventaire, même rendu). Une case transparente = joueur mort.
    /// Positionnées par rapport à la hauteur réelle de la barre de vie.
    /// </summary>
    [HarmonyPatch(typeof(UI_Health), "Update")]
    internal static class PlayersHud
    {
        /// <summary>
        /// Parallel lists: Boxes[i] is the fade group of the box drawn for Refs[i].
        /// </summary>
        private static readonly List<CanvasGroup> Boxes = new List<CanvasGroup>();
        private static readonly List<Player> Refs = new List<Player>();
        private static RectTransform _root;
        private static UI_Health _owner;
        private static float _next;
        /// <summary>
        /// Roster signature of the last build; it is reset to null with each new root, so the next
        /// pass always rebuilds.
        /// </summary>
        private static string _sig;

        private static void Postfix(UI_Health __instance)
        {
            if (!Cfg.PlayersOn.Value)
            {
                if (_root != null && _root.gameObject.activeSelf) _root.gameObject.SetActive(false);
                return;
            }
            // Unscaled time keeps the throttle running when the time scale is changed or set to
            // zero.
            if (Player.localPlayer == null || Time.unscaledTime < _next) return;
            _next = Time.unscaledTime + 0.25f;
            try
            {
                if (_root == null || _owner != __instance)
                {
                    _owner = __instance;
                    _root = CreateRoot(__instance);
                    _sig = null;
                    if (_root == null) return;
                }
                if (!_root.gameObject.activeSelf) _root.gameObject.SetActive(true);

                List<Player> players = new List<Player>();
                if (PlayerHandler.instance != null && PlayerHandler.instance.players != null)
                {
                    foreach (Player p in PlayerHandler.instance.players)
                    {
                        // Skips AI players and players without a network view, because ordering
                        // and initials come from the view's owner.
                        if (p != null && !p.ai && p.refs.view != null) players.Add(p);
                    }
                }
                // Sorting by actor number keeps the box order stable from pass to pass; a player
                // without an owner sorts as 0.
                players.Sort((a, b) => Actor(a).CompareTo(Actor(b)));

                string sig = "";
                // Actors 1 and 3 give "1|nickA;3|nickB;". Any join, leave or nickname change
                // alters the string and triggers Rebuild.
                foreach (Player p in players) sig += Actor(p) + "|" + Name(p) + ";";
                if (sig != _sig)
                {
                    _sig = sig;
                    Rebuild(__instance, players);
                }

                for (int i = 0; i < Boxes.Count; i++)
                {
                    Player p = Refs[i];
                    // A Player destroyed since the last rebuild compares equal to null through
                    // Unity's overload and is shown dimmed, like a dead one.
                    float target = p == null || p.data.dead ? 0.25f : 1f;
                    if (Boxes[i] != null && !Mathf.Approximately(Boxes[i].alpha, target)) Boxes[i].alpha = target;
                }
            }
            catch (System.Exception e)
            {
                SafeLog.Once("PlayersHud", e);
            }
        }

        private static RectTransform CreateRoot(UI_Health ui)
        {
            if (ui.fill == null) return null;
            RectTransform bar = ui.fill.rectTransform;
            GameObject go = new GameObject("CWPlus_Players", typeof(RectTransform));
            RectTransform rt = (RectTransform)go.transform;
            rt.SetParent(bar, false);
            // Position and gap are read only here, so changes to them take effect only when the
            // root is recreated for a new health bar.
            float along = Mathf.Clamp01(Cfg.PlayersAlong.Value);
            rt.anchorMin = new Vector2(along, 0f);
            rt.anchorMax = new Vector2(along, 0f);
            rt.pivot = new Vector2(0.5f, 1f);
            rt.sizeDelta = new Vector2(10f, 10f);
            // With the pivot at the top, the row hangs below the bar's bottom edge. A 20-unit bar
            // with gap 0.3 puts the top 6 units lower.
            rt.anchoredPosition = new Vector2(0f, -bar.rect.height * Cfg.PlayersGap.Value);
            return rt;
        }

        private static void Rebuild(UI_Health ui, List<Player> list)
        {
            // Destroy is deferred to the end of the frame. Both lists are cleared so they stay
            // parallel.
            foreach (CanvasGroup box in Boxes)
                if (box != null) Object.Destroy(box.gameObject);
            Boxes.Clear();
            Refs.Clear();

            RectTransform bar = ui.fill.rectTransform;
            // Relative size is read on every rebuild, and the result is floored at 4 units.
            float size = Mathf.Max(4f, bar.rect.height * Cfg.PlayersSize.Value);
            float gap = size * 0.3f;
            // Centers the row on the root. A 20-unit bar with size 0.6 gives size 12 and gap 3.6,
            // so three boxes sit at -15.6, 0 and 15.6.
            float x0 = -(list.Count - 1) * (size + gap) * 0.5f;
            Color color = ui.fill.color;
            // Alpha is forced to 1 so that only the CanvasGroup decides the dead-player fading.
            color.a = 1f;

            TMP_FontAsset font = null;
            HotbarSlotUI hotbarSlot = Object.FindObjectOfType<HotbarSlotUI>();
            // Letters borrow the hotbar keybind font; with no hotbar slot found, the boxes are
            // drawn without letters.
            if (hotbarSlot != null && hotbarSlot.m_keybind != null) font = hotbarSlot.m_keybind.font;

            for (int i = 0; i < list.Count; i++)
            {
                GameObject go = new GameObject("P" + i, typeof(RectTransform));
                RectTransform rt = (RectTransform)go.transform;
                rt.SetParent(_root, false);
                rt.anchorMin = new Vector2(0.5f, 1f);
                rt.anchorMax = new Vector2(0.5f, 1f);
                rt.pivot = new Vector2(0.5f, 1f);
                rt.sizeDelta = new Vector2(size, size);
                rt.anchoredPosition = new Vector2(x0 + i * (size + gap), 0f);

                ProceduralImage img = go.AddComponent<ProceduralImage>();
                img.ModifierType = typeof(UniformModifier);
                UniformModifier um = go.GetComponent<UniformModifier>();
                if (um != null) um.Radius = size * 0.25f;
                img.BorderWidth = Mathf.Max(1f, size * 0.09f);
                img.FalloffDistance = 1f;
                img.color = color;
                img.raycastTarget = false;

                CanvasGroup cg = go.AddComponent<CanvasGroup>();
                if (font != null)
                {
                    GameObject textGo = new GameObject("L", typeof(RectTransform));
                    RectTransform textRt = (RectTransform)textGo.transform;
                    textRt.SetParent(rt, false);
                    textRt.anchorMin = Vector2.zero;
                    textRt.anchorMax = Vector2.one;
                    textRt.offsetMin = Vector2.zero;
                    textRt.offsetMax = Vector2.zero;
                    TextMeshProUGUI tmp = textGo.AddComponent<TextMeshProUGUI>();
                    tmp.font = font;
                    tmp.fontSize = size * 0.6f;
                    tmp.color = color;
                    tmp.alignment = TextAlignmentOptions.Center;
                    tmp.enableWordWrapping = false;
                    tmp.raycastTarget = false;
                    string nm = Name(list[i]);
                    // An empty nickname shows "?". Name also returns "?" when the view has no
                    // owner.
                    tmp.text = string.IsNullOrEmpty(nm) ? "?" : nm.Substring(0, 1).ToUpperInvariant();
                }

                Boxes.Add(cg);
                Refs.Add(list[i]);
            }

            // Asks curved-UI settings on an ancestor to apply its effect to the children just
            // created.
            CurvedUI.CurvedUISettings settings = _root.GetComponentInParent<CurvedUI.CurvedUISettings>();
            if (settings != null) settings.AddEffectToChildren();
        }

        private static int Actor(Player p)
        {
            return p.refs.view != null && p.refs.view.Owner != null ? p.refs.view.Owner.ActorNumber : 0;
        }

        private static string Name(Player p)
        {
            return p.refs.view != null && p.refs.view.Owner != null ? p.refs.view.Owner.NickName : "?";
        }
    }
}
