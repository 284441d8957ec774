/*
 * Builds a screen-space overlay entirely in code and drives three features from one per-frame
 * loop: shared aim markers, the view of the radial emote picker, and short notices at the top of
 * the screen; a static helper also lets the room host withdraw the active sponsor contract. Update
 * registers the network event handler once, and hides everything while there is no local player.
 * It builds the canvas lazily once a font can be found, then reads the hotkeys and refreshes
 * markers, wheel and notice in that order. Markers are keyed by actor number, so each player has
 * at most one, and local pings are sent to the other clients as four floats. Sponsor can only
 * restore offers that SaveOffers recorded earlier, when a deal was added.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CWPlus
{
    // ---------------------------------------------------------------
    //  Interface en pur UnityEngine (TMP + Image), construite en code.
    //  Référence 1920x1080.
    // ---------------------------------------------------------------
    internal class Runner : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake to the latest instance; Notify reads it statically, and while it or its
        /// notice text is missing the message goes to _pendingNotif instead.
        /// </summary>
        private static Runner _inst;

        private Canvas _canvas;
        private RectTransform _root;     // conteneur plein écran, contient pings + roue
        private TMP_FontAsset _font;
        private Sprite _circle;
        private Sprite _triangle;
        private Sprite _triangleDown;

        // ---- pings ----
        private const byte PingEventCode = 87;
        /// <summary>
        /// Guards RegisterEvents so OnPhotonEvent is subscribed once per instance; it is not
        /// unsubscribed anywhere here.
        /// </summary>
        private bool _eventRegistered;
        /// <summary>
        /// One marker set per actor number; a new ping from the same actor moves the existing
        /// objects instead of adding more.
        /// </summary>
        private readonly Dictionary<int, Ping> _pings = new Dictionary<int, Ping>();
        /// <summary>
        /// Reused buffer of expired keys, because entries cannot be removed from the dictionary
        /// while it is being enumerated.
        /// </summary>
        private readonly List<int> _toRemove = new List<int>();

        /// <summary>
        /// Marker is shown when the spot projects inside the screen; Edge (arrow plus text) is
        /// shown instead when it is outside or behind the camera. Until is in unscaled seconds.
        /// </summary>
        private class Ping
        {
            public Vector3 Pos;
            public float Until;
            /// <summary>
            /// -1 forces the first text write, since a rounded distance is never negative.
            /// </summary>
            public int LastDist = -1;
            public RectTransform Marker;
            public TextMeshProUGUI MarkerText;
            public RectTransform Edge;
            public RectTransform EdgeArrow;
            public TextMeshProUGUI EdgeText;
        }

        // ---- notification haut ----
        private TextMeshProUGUI _notif;
        /// <summary>
        /// Unscaled time after which UpdateNotif hides the notice.
        /// </summary>
        private float _notifUntil;
        /// <summary>
        /// Holds only the latest message sent before the canvas exists; an earlier pending one is
        /// overwritten.
        /// </summary>
        private static string _pendingNotif;

        // ---- roue d'emotes ----
        private RectTransform _wheelRoot;
        /// <summary>
        /// Parallel to _wheelOptions: both are indexed by wheel slot, the same index
        /// EmoteWheel.Selected uses.
        /// </summary>
        private readonly List<Image> _wheelBgs = new List<Image>();
        private readonly List<RectTransform> _wheelOptions = new List<RectTransform>();
        private RectTransform _wheelCursor;
        private TextMeshProUGUI _wheelPageText;
        /// <summary>
        /// -1 matches no real layout key, so the first open always builds the wheel.
        /// </summary>
        private int _wheelBuiltKey = -1;

        /// <summary>
        /// Used for markers, the notice and the wheel cursor; the selected wheel slot uses the same
        /// RGB with 0.85 alpha.
        /// </summary>
        private static readonly Color Orange = new Color(1f, 0.55f, 0.1f, 1f);

        private void Awake()
        {
            _inst = this;
        }

        /// <summary>
        /// Each call replaces the text and restarts a 3 second timer on unscaled time, so a paused
        /// time scale does not freeze it; the message is always logged as well.
        /// </summary>
        public static void Notify(string msg)
        {
            if (_inst != null && _inst._notif != null)
            {
                _inst._notif.text = msg;
                _inst._notif.gameObject.SetActive(true);
                _inst._notifUntil = Time.unscaledTime + 3f;
            }
            else
            {
                _pendingNotif = msg;
            }

            Plugin.Log.LogInfo(msg);
        }

        /// <summary>
        /// The whole frame runs in a try so a failure is reported through SafeLog.Once under the
        /// key Runner instead of escaping Update every frame.
        /// </summary>
        private void Update()
        {
            try
            {
                // Called every frame because NetworkingClient can still be null early on; after it
                // succeeds it returns at once.
                RegisterEvents();

                Player lp = Player.localPlayer;
                if (lp == null)
                {
                    // _root can still be null here when the canvas was never built, hence the null
                    // check.
                    if (_root != null && _root.gameObject.activeSelf)
                    {
                        _root.gameObject.SetActive(false);
                    }

                    EmoteWheel.Reset();
                    return;
                }

                // Without a usable font nothing is built and the frame ends; the attempt repeats
                // next frame.
                if (!EnsureCanvas())
                {
                    return;
                }

                if (!_root.gameObject.activeSelf)
                {
                    _root.gameObject.SetActive(true);
                }

                // Locked input resets the wheel state every frame it stays locked.
                if (lp.HasLockedInput())
                {
                    EmoteWheel.Reset();
                }

                // Both hotkeys below require this, so typing in a game text field or a locked
                // player does not trigger them.
                bool canInput = GlobalInputHandler.CanTakeInput() && !lp.HasLockedInput();

                if (Cfg.SponsorOn.Value && canInput && Input.GetKeyDown(Cfg.SponsorKey.Value))
                {
                    Sponsor.TryCancel();
                }

                if (Cfg.PingOn.Value && canInput && Input.GetKeyDown(Cfg.PingKey.Value))
                {
                    DoPing(lp);
                }

                // EnsureCanvas has returned true by now, so _wheelRoot and _notif used below
                // exist.
                UpdatePings();
                UpdateWheel();
                UpdateNotif();
            }
            catch (System.Exception e)
            {
                SafeLog.Once("Runner", e);
            }
        }

        // ==============================================================
        //  Crée le Canvas + le conteneur plein écran.
        // ==============================================================
        private bool EnsureCanvas()
        {
            // Returns true once built; the canvas and sprites are created at most once per
            // instance.
            if (_canvas != null)
            {
                return true;
            }

            // The font is taken from a hotbar keybind label so text matches the game's UI, else
            // the first loaded TMP font; with neither, false is returned before anything is
            // created.
            if (_font == null)
            {
                HotbarSlotUI refUi = FindObjectOfType<HotbarSlotUI>();
                if (refUi != null && refUi.m_keybind != null)
                {
                    _font = refUi.m_keybind.font;
                }

                if (_font == null)
                {
                    TMP_FontAsset[] fonts = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
                    if (fonts.Length > 0)
                    {
                        _font = fonts[0];
                    }
                }

                if (_font == null)
                {
                    return false;
                }
            }

            _circle = MakeCircleSprite();
            _triangle = MakeTriangleSprite(false);
            _triangleDown = MakeTriangleSprite(true);

            GameObject cgo = new GameObject("CWPlus_Canvas");
            cgo.transform.SetParent(base.transform, false);
            _canvas = cgo.AddComponent<Canvas>();
            _canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Sorting order 500 puts this overlay above overlay canvases with a lower order.
            _canvas.sortingOrder = 500;

            CanvasScaler scaler = cgo.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            // Match 1 scales by height alone: on a 2560x1080 screen the UI keeps its 1080p size,
            // the same scale UpdatePings uses with Screen.height / 1080.
            scaler.matchWidthOrHeight = 1f;

            // Conteneur plein écran contenant toute l'interface des mods.
            _root = NewRect("Root", cgo.transform);
            Stretch(_root);

            // ---- notification en haut ----
            _notif = NewText("Notif", _root, 28f, Orange);
            RectTransform nrt = _notif.rectTransform;
            nrt.anchorMax = new Vector2(0.5f, 1f);
            nrt.anchorMin = new Vector2(0.5f, 1f);
            nrt.pivot = new Vector2(0.5f, 1f);
            // Anchored and pivoted at top centre, so the notice hangs 140 reference pixels below
            // the top edge.
            nrt.anchoredPosition = new Vector2(0f, -140f);
            nrt.sizeDelta = new Vector2(1200f, 50f);
            _notif.alignment = TextAlignmentOptions.Center;
            _notif.gameObject.SetActive(false);
            // Flushes a message queued before the canvas existed; Notify now finds _notif and
            // shows it with a fresh timer.
            if (_pendingNotif != null)
            {
                string p = _pendingNotif;
                _pendingNotif = null;
                Notify(p);
            }

            // ---- roue d'emotes ----
            _wheelRoot = NewRect("EmoteWheel", _root);
            _wheelRoot.anchorMin = new Vector2(0.5f, 0.5f);
            _wheelRoot.anchorMax = new Vector2(0.5f, 0.5f);
            // Centred on the screen; BuildWheel places options relative to this point.
            _wheelRoot.sizeDelta = new Vector2(10f, 10f);
            _wheelRoot.gameObject.SetActive(false);

            return true;
        }

        private static int GetActor(Player p)
        {
            // Falls back to actor 0 when the player has no view or owner.
            return p.refs.view != null && p.refs.view.Owner != null ? p.refs.view.Owner.ActorNumber : 0;
        }

        private static string GetName(Player p)
        {
            // Falls back to "?" when the player has no view or owner.
            return p.refs.view != null && p.refs.view.Owner != null ? p.refs.view.Owner.NickName : "?";
        }

        private void RegisterEvents()
        {
            if (_eventRegistered || PhotonNetwork.NetworkingClient == null)
            {
                return;
            }

            PhotonNetwork.NetworkingClient.EventReceived += OnPhotonEvent;
            _eventRegistered = true;
        }

        private void OnPhotonEvent(EventData ev)
        {
            // Only this add-on's event code is handled, and nothing is shown while pings are
            // disabled locally.
            if (ev.Code != PingEventCode || !Cfg.PingOn.Value)
            {
                return;
            }

            // Payload must be the float array [actor, x, y, z] that DoPing sends; any other type
            // or a shorter array is ignored. The actor number travels as a float and is cast back.
            float[] data = ev.CustomData as float[];
            if (data != null && data.Length >= 4)
            {
                AddPing((int)data[0], new Vector3(data[1], data[2], data[3]));
            }
        }

        // ==============================================================
        //  PINGS (distance réelle en mètres + direction en dehors du cadre).
        // ==============================================================
        private static Camera GetCam()
        {
            // Prefers the game's MainCamera component and falls back to Camera.main; null means no
            // ping and, in UpdatePings, removal of all markers.
            if (MainCamera.instance != null && MainCamera.instance.Cam != null)
            {
                return MainCamera.instance.Cam;
            }

            return Camera.main;
        }

        private void DoPing(Player lp)
        {
            Camera cam = GetCam();
            if (cam == null)
            {
                return;
            }

            // RaycastAll up to 250 units on all layers, ignoring triggers; its hits are unordered,
            // so the loop keeps the nearest one that is not the own body or held item. Example:
            // hits at 40, 3 (held item) and 12 give 40, then 3 skipped, then 12 kept.
            RaycastHit[] hits = Physics.RaycastAll(cam.transform.position, cam.transform.forward, 250f, -1, QueryTriggerInteraction.Ignore);
            float best = float.MaxValue;
            Vector3 hit = Vector3.zero;
            bool have = false;
            foreach (RaycastHit h in hits)
            {
                if (h.distance >= best || h.collider == null)
                {
                    continue;
                }

                Player pl = h.collider.GetComponentInParent<Player>();
                if (pl != null && pl == lp)
                {
                    continue;
                }

                ItemInstance it = h.collider.GetComponentInParent<ItemInstance>();
                if (it != null && it == lp.data.currentItem)
                {
                    continue;
                }

                best = h.distance;
                hit = h.point;
                have = true;
            }

            // No valid hit means nothing is shown or sent.
            if (!have)
            {
                return;
            }

            // Actor 0 is used when there is no local network player, so an offline ping is stored
            // under key 0.
            int actor = PhotonNetwork.LocalPlayer != null ? PhotonNetwork.LocalPlayer.ActorNumber : 0;
            AddPing(actor, hit);

            // In a room the ping goes to Others only, since the sender has already added it
            // locally; delivery is reliable.
            if (PhotonNetwork.InRoom && !PhotonNetwork.OfflineMode)
            {
                float[] data = new float[] { actor, hit.x, hit.y, hit.z };
                RaiseEventOptions opt = new RaiseEventOptions { Receivers = ReceiverGroup.Others };
                PhotonNetwork.RaiseEvent(PingEventCode, data, opt, SendOptions.SendReliable);
            }
        }

        private void AddPing(int actor, Vector3 pos)
        {
            // Pings arriving before the canvas exists are dropped, not queued.
            if (_root == null)
            {
                return;
            }

            Ping p;
            // p.Marker == null also covers objects Unity has destroyed, in which case a fresh set
            // replaces the entry.
            if (!_pings.TryGetValue(actor, out p) || p.Marker == null)
            {
                p = new Ping();

                // Marqueur à l'endroit visé (dans la portée).
                p.Marker = NewRect("Ping" + actor, _root);
                p.Marker.sizeDelta = new Vector2(10f, 10f);

                RectTransform mArrow = NewRect("Arrow", p.Marker);
                // Pivot at bottom centre puts the arrow's lower edge, where the down-pointing tip
                // is drawn, on the marked point; the text starts 15 units up, just above the
                // 14-unit arrow.
                mArrow.pivot = new Vector2(0.5f, 0f);
                mArrow.sizeDelta = new Vector2(18f, 14f);
                mArrow.anchoredPosition = Vector2.zero;
                Image mArrowImg = mArrow.gameObject.AddComponent<Image>();
                mArrowImg.sprite = _triangleDown;
                mArrowImg.color = Orange;
                mArrowImg.raycastTarget = false;

                p.MarkerText = NewText("Dist", p.Marker, 17f, Orange);
                p.MarkerText.rectTransform.pivot = new Vector2(0.5f, 0f);
                p.MarkerText.rectTransform.sizeDelta = new Vector2(120f, 22f);
                p.MarkerText.rectTransform.anchoredPosition = new Vector2(0f, 15f);
                p.MarkerText.alignment = TextAlignmentOptions.Bottom;

                // Flèche + distance au bord du cadre quand l'endroit est hors portée.
                p.Edge = NewRect("PingEdge" + actor, _root);
                p.Edge.sizeDelta = new Vector2(10f, 10f);

                p.EdgeArrow = NewRect("Arrow", p.Edge);
                p.EdgeArrow.sizeDelta = new Vector2(20f, 20f);
                Image eImg = p.EdgeArrow.gameObject.AddComponent<Image>();
                eImg.sprite = _triangle;
                eImg.color = Orange;
                eImg.raycastTarget = false;

                p.EdgeText = NewText("Dist", p.Edge, 16f, Orange);
                p.EdgeText.rectTransform.sizeDelta = new Vector2(90f, 22f);
                p.EdgeText.alignment = TextAlignmentOptions.Center;

                _pings[actor] = p;
            }

            p.Pos = pos;
            // Repinging extends the lifetime and, with LastDist reset, forces the distance text to
            // refresh next frame.
            p.Until = Time.unscaledTime + Cfg.PingDuration.Value;
            p.LastDist = -1;
        }

        private void UpdatePings()
        {
            if (_pings.Count == 0)
            {
                return;
            }

            Camera cam = GetCam();
            float now = Time.unscaledTime;

            _toRemove.Clear();
            foreach (KeyValuePair<int, Ping> kvp in _pings)
            {
                Ping p = kvp.Value;
                // An entry is removed when it has expired, when no camera is available, or when
                // its marker was destroyed.
                if (now > p.Until || cam == null || p.Marker == null)
                {
                    _toRemove.Add(kvp.Key);
                    continue;
                }

                // Distance from the camera, rounded to whole units; the text is only rewritten
                // when that integer changes, avoiding a text rebuild every frame.
                int dist = Mathf.RoundToInt(Vector3.Distance(cam.transform.position, p.Pos));
                if (dist != p.LastDist)
                {
                    p.LastDist = dist;
                    string t = dist + " m";
                    p.MarkerText.text = t;
                    p.EdgeText.text = t;
                }

                Vector3 sp = cam.WorldToScreenPoint(p.Pos);
                // A negative z means the point is behind the camera, where the projected x and y
                // are mirrored, so such a point never counts as visible.
                bool behind = sp.z < 0f;
                bool visible = !behind && sp.x >= 0f && sp.x <= Screen.width && sp.y >= 0f && sp.y <= Screen.height;

                if (visible)
                {
                    if (!p.Marker.gameObject.activeSelf)
                    {
                        p.Marker.gameObject.SetActive(true);
                    }

                    if (p.Edge.gameObject.activeSelf)
                    {
                        p.Edge.gameObject.SetActive(false);
                    }

                    // On a screen-space overlay canvas world position equals screen pixels, so the
                    // projected point is used directly.
                    p.Marker.position = new Vector3(sp.x, sp.y, 0f);
                }
                else
                {
                    if (p.Marker.gameObject.activeSelf)
                    {
                        p.Marker.gameObject.SetActive(false);
                    }

                    if (!p.Edge.gameObject.activeSelf)
                    {
                        p.Edge.gameObject.SetActive(true);
                    }

                    Vector2 center = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
                    // Direction from screen centre to the projected point; for a point behind the
                    // camera it is flipped to undo the mirroring.
                    Vector2 dir = new Vector2(sp.x, sp.y) - center;

                    if (behind)
                    {
                        dir = -dir;
                    }

                    // A point projecting almost exactly on the centre has no usable direction, so
                    // the arrow points down.
                    if (dir.sqrMagnitude < 1f)
                    {
                        dir = Vector2.down;
                    }

                    dir.Normalize();

                    float s = Screen.height / 1080f;
                    float margin = 40f * s;
                    float exW = center.x - margin;
                    float exH = center.y - margin;

                    // k is the smallest factor that reaches either inset border. Example at
                    // 1920x1080: centre (960,540), margin 40, exW 920, exH 500; dir (0.6,0.8)
                    // gives 1533 and 625, so k 625 and edge (1335,1040) on the top border. The
                    // 0.0001 floor avoids dividing by zero for axis-aligned directions.
                    float k = Mathf.Min(exW / Mathf.Max(Mathf.Abs(dir.x), 0.0001f), exH / Mathf.Max(Mathf.Abs(dir.y), 0.0001f));
                    Vector2 edge = center + dir * k;

                    p.Edge.position = new Vector3(edge.x, edge.y, 0f);
                    // _triangle points up, so subtracting 90 degrees turns it from up to the angle
                    // of dir.
                    p.EdgeArrow.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90f);
                    // The text sits 30 units opposite the arrow, towards the screen centre, so it
                    // stays on screen.
                    p.EdgeText.rectTransform.anchoredPosition = -dir * 30f;
                }
            }

            // Both UI objects are destroyed before the entry is dropped.
            foreach (int actor in _toRemove)
            {
                Ping p = _pings[actor];
                if (p.Marker != null)
                {
                    Destroy(p.Marker.gameObject);
                }

                if (p.Edge != null)
                {
                    Destroy(p.Edge.gameObject);
                }

                _pings.Remove(actor);
            }
        }

        // ==============================================================
        //  ROUE D'EMOTES (icônes = vraies icônes des items).
        // ==============================================================
        private void UpdateWheel()
        {
            if (!EmoteWheel.Open)
            {
                // A closed wheel only hides its objects; they are kept and reused if the layout
                // key is unchanged on the next open.
                if (_wheelRoot.gameObject.activeSelf)
                {
                    _wheelRoot.gameObject.SetActive(false);
                }

                return;
            }

            // Packs page, item count and page count into one key. Example: page 1, 8 items, 3
            // pages gives 1083; the wheel is rebuilt only when this changes.
            int key = EmoteWheel.Page * 1000 + EmoteWheel.PageItemCount * 10 + EmoteWheel.PageCount;
            if (key != _wheelBuiltKey)
            {
                BuildWheel(key);
            }

            if (!_wheelRoot.gameObject.activeSelf)
            {
                _wheelRoot.gameObject.SetActive(true);
            }

            for (int i = 0; i < _wheelOptions.Count; i++)
            {
                // The selected slot gets the orange background and 1.15 scale; every other slot is
                // reset each frame.
                bool sel = i == EmoteWheel.Selected;
                _wheelBgs[i].color = sel ? new Color(1f, 0.55f, 0.1f, 0.85f) : new Color(0.1f, 0.1f, 0.1f, 0.75f);
                _wheelOptions[i].localScale = Vector3.one * (sel ? 1.15f : 1f);
            }

            // Follows EmoteWheel.Cursor scaled by 0.6 into wheel coordinates.
            _wheelCursor.anchoredPosition = EmoteWheel.Cursor * 0.6f;
        }

        private void BuildWheel(int key)
        {
            // Every child, including the old page text and cursor, is destroyed before the new
            // layout is created.
            for (int i = _wheelRoot.childCount - 1; i >= 0; i--)
            {
                Destroy(_wheelRoot.GetChild(i).gameObject);
            }

            _wheelBgs.Clear();
            _wheelOptions.Clear();
            _wheelBuiltKey = key;

            int count = EmoteWheel.PageItemCount;
            // Pages hold eight items each: page 2 starts at learned item 16 and uses count items
            // from there, so count must not exceed what EmoteWheel.Learned holds from that index.
            int baseIdx = EmoteWheel.Page * EmoteWheel.PerPage;
            // Up to four options use a radius of 150, larger pages 190.
            float radius = count <= 4 ? 150f : 190f;

            // Centre.
            RectTransform center = NewRect("Center", _wheelRoot);
            center.sizeDelta = new Vector2(70f, 70f);
            Image cImg = center.gameObject.AddComponent<Image>();
            cImg.sprite = _circle;
            cImg.color = new Color(0f, 0f, 0f, 0.5f);
            cImg.raycastTarget = false;

            for (int i = 0; i < count; i++)
            {
                Item item = EmoteWheel.Learned[baseIdx + i];
                // The first option is at the top and the rest go clockwise: with 4 items the
                // angles are 90, 0, -90 and -180 degrees, i.e. top, right, bottom, left.
                float ang = (90f - i * 360f / count) * Mathf.Deg2Rad;

                RectTransform opt = NewRect("Opt" + i, _wheelRoot);
                opt.sizeDelta = new Vector2(110f, 110f);
                opt.anchoredPosition = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * radius;

                Image bg = opt.gameObject.AddComponent<Image>();
                bg.sprite = _circle;
                bg.raycastTarget = false;

                // Vraie icône de l'item.
                if (item != null && item.icon != null)
                {
                    RectTransform iconRt = NewRect("Icon", opt);
                    iconRt.sizeDelta = new Vector2(58f, 58f);
                    iconRt.anchoredPosition = new Vector2(0f, 10f);
                    Image iconImg = iconRt.gameObject.AddComponent<Image>();
                    iconImg.sprite = item.icon;
                    iconImg.preserveAspect = true;
                    iconImg.raycastTarget = false;
                }

                // Nom de l'option.
                TextMeshProUGUI label = NewText("Name", opt, 15f, Color.white);
                label.rectTransform.sizeDelta = new Vector2(150f, 30f);
                label.rectTransform.anchoredPosition = new Vector2(0f, -32f);
                label.alignment = TextAlignmentOptions.Center;
                // A null item still occupies its slot and shows "?".
                label.text = item != null ? SafeName(item) : "?";

                _wheelBgs.Add(bg);
                _wheelOptions.Add(opt);
            }

            // Indication de page.
            if (EmoteWheel.PageCount > 1)
            {
                _wheelPageText = NewText("Page", _wheelRoot, 18f, Color.white);
                _wheelPageText.rectTransform.sizeDelta = new Vector2(400f, 30f);
                _wheelPageText.rectTransform.anchoredPosition = new Vector2(0f, -(radius + 85f));
                _wheelPageText.alignment = TextAlignmentOptions.Center;
                _wheelPageText.text = "Page " + (EmoteWheel.Page + 1) + "/" + EmoteWheel.PageCount + "  [" + Cfg.EmotePageKey.Value + "] page suivante";
            }

            // Created last so it is the last sibling and draws above the options.
            _wheelCursor = NewRect("Cursor", _wheelRoot);
            _wheelCursor.sizeDelta = new Vector2(12f, 12f);
            Image curImg = _wheelCursor.gameObject.AddComponent<Image>();
            curImg.sprite = _circle;
            curImg.color = Orange;
            curImg.raycastTarget = false;
        }

        private static string SafeName(Item item)
        {
            try
            {
                // The localized name is tried first; any exception from it is swallowed and the
                // display name, then the object name, is used.
                string n = item.GetLocalizedDisplayName();
                if (!string.IsNullOrEmpty(n))
                {
                    return n;
                }
            }
            catch
            {
            }

            return !string.IsNullOrEmpty(item.displayName) ? item.displayName : item.name;
        }

        private void UpdateNotif()
        {
            // Hides the notice once its 3 second window has passed.
            if (_notif.gameObject.activeSelf && Time.unscaledTime > _notifUntil)
            {
                _notif.gameObject.SetActive(false);
            }
        }

        // ---------------------------------------------------------------
        //  Helpers UIElements-like.
        // ---------------------------------------------------------------
        private static RectTransform NewRect(string name, Transform parent)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            RectTransform rt = (RectTransform)go.transform;
            // worldPositionStays false keeps the default local values, so the new rect sits at the
            // parent's origin.
            rt.SetParent(parent, false);
            return rt;
        }

        private static void Stretch(RectTransform rt)
        {
            // Anchors at both corners with zero offsets make the rect fill its parent exactly.
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }

        private TextMeshProUGUI NewText(string name, Transform parent, float size, Color color)
        {
            RectTransform rt = NewRect(name, parent);
            TextMeshProUGUI t = rt.gameObject.AddComponent<TextMeshProUGUI>();
            t.font = _font;
            t.fontSize = size;
            t.color = color;
            // No wrapping, and no raycast target, so none of this overlay text ever blocks clicks.
            t.enableWordWrapping = false;
            t.raycastTarget = false;
            return t;
        }

        private static Sprite MakeCircleSprite()
        {
            int size = 64;
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            float r = size / 2f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(r, r));
                    // Alpha falls from 1 to 0 over one pixel at the rim: a pixel centre 31.6 units
                    // from the middle with r = 32 gets alpha 0.4.
                    float a = Mathf.Clamp01(r - d);
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                }
            }

            tex.Apply();
            return Sprite.Create(tex, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f));
        }

        private static Sprite MakeTriangleSprite(bool pointDown)
        {
            int size = 64;
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            for (int y = 0; y < size; y++)
            {
                // Half-width shrinks by half a pixel per row, from 32 on row 0 to 0.5 on row 63;
                // texture row 0 is the bottom, so unflipped the wide end is at the bottom and the
                // tip points up, and pointDown reverses the rows.
                int row = pointDown ? (size - 1 - y) : y;
                float half = (size - row) * 0.5f;
                for (int x = 0; x < size; x++)
                {
                    float dx = Mathf.Abs(x + 0.5f - size / 2f);
                    float a = Mathf.Clamp01(half - dx);
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                }
            }

            tex.Apply();
            return Sprite.Create(tex, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f));
        }
    }

    // ---------------------------------------------------------------
    //  SPONSOR : sauvegarde les 3 offres et permet d'annuler le contrat
    //  en cours. Le host peut alors re-sponsoriser avec les mêmes offres
    //  ou en choisir d'autres sur l'ordinateur.
    // ---------------------------------------------------------------
    internal static class Sponsor
    {
        /// <summary>
        /// Captures each deal with the reward and difficulty it had when saved, so Init can restore
        /// them later.
        /// </summary>
        private struct Offer
        {
            public NetworkDealBase Deal;
            public DealRewardBase Reward;
            public DIFFICULTY Difficulty;
        }

        private static readonly List<Offer> SavedOffers = new List<Offer>();

        internal static void SaveOffers()
        {
            // Only the host saves; a missing or empty offer list leaves the previously saved
            // offers untouched.
            if (!PhotonNetwork.IsMasterClient || SurfaceNetworkHandler.RoomStats == null)
            {
                return;
            }

            NetworkDealBase[] deals = SurfaceNetworkHandler.RoomStats.NetworkDealsToSelect;
            if (deals == null || deals.Length == 0)
            {
                return;
            }

            // The saved list is replaced by the current offers, skipping null entries.
            SavedOffers.Clear();
            foreach (NetworkDealBase d in deals)
            {
                if (d == null)
                {
                    continue;
                }

                SavedOffers.Add(new Offer { Deal = d, Reward = d.reward, Difficulty = d.difficulty });
            }
        }

        /// <summary>
        /// The host-only check comes first, then an active, unfinished deal is required; each
        /// refusal shows a notice and changes nothing.
        /// </summary>
        internal static void TryCancel()
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                Runner.Notify("Seul le host peut annuler un sponsor");
                return;
            }

            NetworkDealBase active = NetworkDealBoss.activeDeal;
            if (active == null || NetworkDealBoss.me == null)
            {
                Runner.Notify("Aucune mission de sponsor en cours");
                return;
            }

            if (active.IsDone)
            {
                Runner.Notify("La mission est déjà terminée");
                return;
            }

            // Retire la mission active.
            NetworkDealBoss.me.RemoveDeal(active);

            if (SavedOffers.Count > 0 && SurfaceNetworkHandler.RoomStats != null)
            {
                NetworkDealBase[] deals = new NetworkDealBase[SavedOffers.Count];
                for (int i = 0; i < SavedOffers.Count; i++)
                {
                    // Each saved deal is reinitialised with its saved reward and difficulty before
                    // being offered again.
                    SavedOffers[i].Deal.Init(SavedOffers[i].Reward, SavedOffers[i].Difficulty);
                    deals[i] = SavedOffers[i].Deal;
                }

                SurfaceNetworkHandler.RoomStats.SetNetworkDealsToSelect(deals);
                // Cleared after restoring, so a later cancel with no new save only removes the
                // deal and shows the short notice.
                SavedOffers.Clear();
                Runner.Notify("Sponsor annulé : choisissez-en un autre sur l'ordinateur");
            }
            else
            {
                Runner.Notify("Sponsor annulé");
            }
        }
    }
}
