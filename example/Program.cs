// The host's part, in one program: what BepInEx does (load the plug-in once), what the game does
// (build the local player's scene), frames of the stand-in engine, and a plain text stand-in for the
// renderer that prints what CWPlus put on screen. The tests load the plug-in and build their scenes
// through this same code.
using System;
using System.IO;
using System.Reflection;
using BepInEx;
using CWPlus;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example;

public static class Host
{
    private static byte nextId = 1;

    public static void Main()
    {
        LoadPlugin(Directory.GetCurrentDirectory());
        var scene = Scene.Build();
        scene.Give(NewItem("Lampe torche"), new BatteryEntry { charge = 45.6f, maxCharge = 100f });
        foreach (var name in new[] { "Corde", "Bâton électrique", "Caméra", "Micro" }) scene.Give(NewItem(name));
        scene.AddPlayer("zoe", 2);
        scene.AddPlayer("", 3);
        scene.Player.data.remainingOxygen = 37.2f;
        scene.Film.timeLeft = 125.3f;
        Engine.Frames(16);
        Input.Press(KeyCode.Mouse2);
        Engine.Frame();
        Print(Console.Out);
    }

    // As BepInEx does once per game: the config folder, then the plug-in on a kept GameObject.
    public static void LoadPlugin(string folder)
    {
        Paths.ConfigPath = Path.Combine(folder, "BepInEx", "config");
        var manager = new GameObject("BepInEx_Manager");
        Object.DontDestroyOnLoad(manager);
        manager.AddComponent<Plugin>();
    }

    // An item of the game's database; an emote item gets an emote and a blank icon.
    public static Item NewItem(string name, Item.ItemType type = Item.ItemType.Tool, bool emote = false)
    {
        var item = new Item { name = name, displayName = name, id = nextId++, persistentID = Guid.NewGuid().ToString(), itemType = type };
        if (emote)
        {
            item.emoteInfo = new EmoteInfo();
            item.icon = Sprite.Create(new Texture2D(8, 8, TextureFormat.RGBA32, false), new Rect(0f, 0f, 8f, 8f), new Vector2(0.5f, 0.5f));
        }
        ItemDatabase.Items.Add(item);
        return item;
    }

    // The renderer's stand-in: each CWPlus_ object and its children, with text, colour and position.
    public static void Print(TextWriter w)
    {
        foreach (var g in Engine.Objects)
            if (g.transform.parent == null) Print(w, g.transform, "", false);
    }

    private static void Print(TextWriter w, Transform t, string indent, bool shown)
    {
        var g = t.gameObject;
        var top = !shown && g.name.StartsWith("CWPlus_");
        if (shown || top)
        {
            shown = true;
            var line = indent + (top && t.parent != null ? t.parent.gameObject.name + "/" : "") + g.name + (g.activeSelf ? "" : " (inactive)");
            var graphic = g.GetComponent<Graphic>();
            if (graphic is TextMeshProUGUI text) line += " \"" + text.text + "\"";
            if (graphic != null) line += " " + graphic.color;
            var slot = g.GetComponent<HotbarSlotUI>();
            if (slot != null) line += " item: " + (slot.shown?.ItemInSlot.item?.name ?? "-") + (slot.selected ? " (selected)" : "");
            w.WriteLine(line + " at " + Vector2Of(t.position));
            indent += "  ";
        }
        for (var i = 0; i < t.childCount; i++) Print(w, t.GetChild(i), indent, shown);
    }

    private static Vector2 Vector2Of(Vector3 v) => new Vector2(v.x, v.y);
}

// The game's scene for the local player: body, inventory, HUD, cameras, the crate ahead.
public sealed class Scene
{
    public Player Player;
    public PlayerInventory Inventory;
    public HotbarUI Hotbar;
    public UI_Health Health;
    public UI_Oxygen Oxygen;
    public VideoCamera VideoCamera;
    public GameObject RecordingUI;
    public VideoInfoEntry Film = new VideoInfoEntry();
    public NetworkDealBoss Deals;
    private TMP_FontAsset font;

    public static Scene Build()
    {
        Engine.LoadScene();
        PlayerHandler.instance = new PlayerHandler();
        SurfaceNetworkHandler.RoomStats = new RoomStatsHolder();
        PhotonNetwork.IsMasterClient = true;
        PhotonNetwork.InRoom = PhotonNetwork.OfflineMode = false;
        PhotonNetwork.Room.Clear();

        var s = new Scene { font = Object.FindObjectOfType<TMP_FontAsset>() ?? new TMP_FontAsset { name = "GameFont" } };
        s.Player = s.AddPlayer("bob", 1);
        Player.localPlayer = s.Player;
        PhotonNetwork.LocalPlayer = s.Player.refs.view.Owner;
        s.Player.data.isLocal = s.Player.data.physicsAreReady = true;
        s.Player.data.remainingOxygen = s.Player.data.maxOxygen = 100f;
        s.Inventory = s.Player.GetComponent<PlayerInventory>();
        Box("Body", s.Player.transform, new Vector3(0f, 1f, 2f), Vector3.one);
        var held = Box("HeldItem", null, new Vector3(0f, 1f, 3f), Vector3.one);
        s.Player.data.currentItem = held.gameObject.AddComponent<ItemInstance>();
        Box("Crate", null, new Vector3(0f, 1f, 12f), new Vector3(2f, 2f, 2f));
        Box("Wall", null, new Vector3(0f, 1f, 41f), new Vector3(20f, 20f, 2f));
        new GameObject("MainCamera", typeof(Camera), typeof(MainCamera)).transform.position = new Vector3(0f, 1f, 0f);
        s.Deals = new GameObject("DealBoss", typeof(NetworkDealBoss)).GetComponent<NetworkDealBoss>();

        var hud = new GameObject("HUD", typeof(Canvas)).transform;
        var bar = Ui("Hotbar", hud, 0f, -460f, 300f, 100f);
        s.Hotbar = bar.gameObject.AddComponent<HotbarUI>();
        s.Hotbar.slots = new HotbarSlotUI[3];
        for (var i = 0; i < 3; i++)
        {
            var slot = Ui("Slot" + i, bar, i * 100f, 0f, 90f, 90f);
            var keybind = s.Text("Keybind", slot, (i + 1).ToString());
            s.Hotbar.slots[i] = slot.gameObject.AddComponent<HotbarSlotUI>();
            s.Hotbar.slots[i].m_keybind = keybind;
        }
        s.Health = Bar<UI_Health>(hud, "Health", 460f, new Color(0.8f, 0.2f, 0.2f), out var healthFill);
        s.Health.fill = healthFill;
        s.Oxygen = Bar<UI_Oxygen>(hud, "Oxygen", 420f, new Color(0.3f, 0.7f, 1f), out var oxygenFill);
        s.Oxygen.fill = oxygenFill;

        // The video camera's screen: the recording UI with its REC text, and a battery text beside it.
        s.VideoCamera = new GameObject("VideoCamera", typeof(VideoCamera)).GetComponent<VideoCamera>();
        var screen = new GameObject("Screen", typeof(Canvas)).transform;
        screen.SetParent(s.VideoCamera.transform, false);
        s.RecordingUI = Ui("RecordingUI", screen, -300f, 200f, 120f, 30f).gameObject;
        s.Text("REC", s.RecordingUI.transform, "REC");
        s.Text("Battery", screen, "100%");
        SetField(s.VideoCamera, "m_recordingUI", s.RecordingUI);
        SetField(s.VideoCamera, "m_recorderInfoEntry", s.Film);
        return s;
    }

    // A player as the network spawns one: its view owned by a Photon player, listed by PlayerHandler.
    public Player AddPlayer(string nickName, int actor, bool ai = false)
    {
        var go = new GameObject(nickName == "" ? "Player" + actor : nickName);
        go.SetActive(false);
        var view = go.AddComponent<PhotonView>();
        view.ViewID = actor * 1000 + 1;
        view.Owner = new Photon.Realtime.Player { ActorNumber = actor, NickName = nickName };
        go.AddComponent<PlayerInventory>();
        go.AddComponent<PlayerItems>();
        go.AddComponent<PlayerEmotes>();
        var player = go.AddComponent<Player>();
        player.ai = ai;
        go.SetActive(true);
        PlayerHandler.instance.players.Add(player);
        return player;
    }

    // Picks an item up through the game's TryAddItem; a battery entry makes it a battery item.
    public InventorySlot Give(Item item, ItemDataEntry entry = null)
    {
        var data = new ItemInstanceData();
        if (entry != null) data.entries.Add(entry);
        Inventory.TryAddItem(new ItemDescriptor(item, data), out var slot);
        return slot;
    }

    private TextMeshProUGUI Text(string name, Transform parent, string text)
    {
        var t = Ui(name, parent, 0f, 0f, 60f, 30f).gameObject.AddComponent<TextMeshProUGUI>();
        t.text = text;
        t.font = font;
        t.fontSize = 24f;
        return t;
    }

    private static T Bar<T>(Transform hud, string name, float y, Color color, out Image fill) where T : Component
    {
        var bar = Ui(name, hud, -760f, y, 220f, 30f);
        fill = Ui("Fill", bar, 0f, 0f, 200f, 20f).gameObject.AddComponent<Image>();
        fill.color = color;
        return bar.gameObject.AddComponent<T>();
    }

    private static RectTransform Ui(string name, Transform parent, float x, float y, float width, float height)
    {
        var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rt.SetParent(parent, false);
        rt.anchoredPosition = new Vector2(x, y);
        rt.sizeDelta = new Vector2(width, height);
        return rt;
    }

    private static Transform Box(string name, Transform parent, Vector3 position, Vector3 size)
    {
        var box = new GameObject(name, typeof(BoxCollider));
        box.transform.SetParent(parent, false);
        box.transform.position = position;
        box.GetComponent<BoxCollider>().size = size;
        return box.transform;
    }

    // The scene's serialized private fields, as Unity fills them on load.
    private static void SetField(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(target, value);
}
