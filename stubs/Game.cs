// Stand-in for the game's own types (global namespace) that CWPlus patches and reads. Not the game:
// plain versions of those members doing what their names say, with the names, parameter names and
// private fields that the patches match. Patched methods are kept out of line so the patch holds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class Player : MonoBehaviour
{
    public static Player localPlayer;

    public bool ai;
    public bool inputLocked; // host side: what HasLockedInput answers
    public PlayerRefs refs = new PlayerRefs();
    public PlayerData data = new PlayerData();
    public PlayerInput input = new PlayerInput();

    public class PlayerRefs
    {
        public PhotonView view;
        public PlayerEmotes emotes;
    }

    public class PlayerData
    {
        public bool dead, isLocal, physicsAreReady;
        public float emoteTime, remainingOxygen, maxOxygen;
        public int selectedItemSlot = -1;
        public ItemInstance currentItem;
    }

    public class PlayerInput
    {
        public bool emoteIsPressed, emoteWasPressed;
        public Vector2 lookInput;

        // The emote key is G.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SampeInput(Player player)
        {
            emoteWasPressed = Input.GetKeyDown(KeyCode.G);
            emoteIsPressed = Input.GetKey(KeyCode.G);
            lookInput = Mouse.current.delta.ReadValue();
        }
    }

    private void Awake()
    {
        refs.view = GetComponent<PhotonView>();
        refs.emotes = GetComponent<PlayerEmotes>();
    }

    private void Update()
    {
        if (data.isLocal) input.SampeInput(this);
        data.emoteTime = Mathf.Max(0f, data.emoteTime - Time.deltaTime);
    }

    public bool HasLockedInput() => inputLocked;

    public bool TryGetInventory(out PlayerInventory inventory) => (inventory = GetComponent<PlayerInventory>()) != null;
}

public class PlayerHandler
{
    public static PlayerHandler instance;

    public List<Player> players = new List<Player>();
}

public static class GlobalInputHandler
{
    public static bool textFieldFocused; // host side: what CanTakeInput refuses

    public static bool CanTakeInput() => !textFieldFocused;
}

public class Item : UnityEngine.Object
{
    public enum ItemType { Tool, Backpack, Tablet }

    public byte id;
    public string displayName, persistentID;
    public Sprite icon;
    public EmoteInfo emoteInfo;
    public ItemType itemType;

    public string GetLocalizedDisplayName() => displayName;
}

public class EmoteInfo
{
    public float length = 2f;
}

public static class ItemDatabase
{
    public static readonly List<Item> Items = new List<Item>(); // host side: the game's items

    public static bool TryGetItemFromID(byte id, out Item item) => (item = Items.Find(i => i.id == id)) != null;

    public static bool TryGetItemFromPersistentID(Guid id, ref Item item)
    {
        var found = Items.Find(i => Guid.TryParse(i.persistentID, out var g) && g == id);
        if (found != null) item = found;
        return found != null;
    }
}

public class ItemDescriptor
{
    public Item item;
    public ItemInstanceData data;

    public ItemDescriptor(Item item, ItemInstanceData data)
    {
        this.item = item;
        this.data = data;
    }
}

public class ItemInstanceData
{
    public List<ItemDataEntry> entries = new List<ItemDataEntry>();

    public bool TryGetEntry<T>(out T entry) where T : ItemDataEntry => (entry = entries.OfType<T>().FirstOrDefault()) != null;
}

public abstract class ItemDataEntry { }

public class BatteryEntry : ItemDataEntry
{
    public float charge, maxCharge;

    public float GetPercentage() => charge / maxCharge;
}

public class VideoInfoEntry : ItemDataEntry
{
    public float timeLeft;
}

public class ItemInstance : MonoBehaviour { }

public class InventorySlot
{
    public ItemDescriptor ItemInSlot = new ItemDescriptor(null, null);

    public void Add(ItemDescriptor item) => ItemInSlot = item;
}

public class PlayerInventory : MonoBehaviour
{
    public InventorySlot[] slots = new InventorySlot[4];
    public Item emote;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        for (var i = 0; i < slots.Length; i++) slots[i] ??= new InventorySlot();
    }

    public bool TryGetSlot(int slotID, out InventorySlot slot) => (slot = slotID >= 0 && slotID < slots.Length ? slots[slotID] : null) != null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryGetFeeSlot(out InventorySlot slot) => (slot = FirstEmpty()) != null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryAddItem(ItemDescriptor item, out InventorySlot slot)
    {
        slot = FirstEmpty();
        slot?.Add(item);
        return slot != null;
    }

    private InventorySlot FirstEmpty() => slots.FirstOrDefault(s => s != null && s.ItemInSlot.item == null);
}

public class PlayerItems : MonoBehaviour
{
    private Player player;

    private void Awake() => player = GetComponent<Player>();

    // Holding and using items is not rebuilt.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update() { }
}

public class PlayerEmotes : MonoBehaviour
{
    public Item playing; // the emote last started

    public void PlayEmote(Item emote)
    {
        playing = emote;
        GetComponent<Player>().data.emoteTime = emote.emoteInfo.length;
    }

    // Shows the book's effect on that player in the game; nothing is drawn here.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_DoBookEquipEffect(int viewID, byte itemId) { }
}

public class HotbarUI : MonoBehaviour
{
    public HotbarSlotUI[] slots;

    private void Update()
    {
        if (Player.localPlayer != null) Set(Player.localPlayer);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Set(Player player)
    {
        if (!player.TryGetInventory(out var inventory)) return;
        for (var i = 0; i < slots.Length; i++)
            if (inventory.TryGetSlot(i, out var slot)) slots[i].SetData(slot, i == player.data.selectedItemSlot);
    }
}

public class HotbarSlotUI : MonoBehaviour
{
    public TextMeshProUGUI m_keybind;
    public InventorySlot shown; // what SetData last gave, for the host's renderer
    public bool selected;

    private void Awake() => InputSchemeChanged();

    public void SetData(InventorySlot slot, bool isSelected)
    {
        shown = slot;
        selected = isSelected;
    }

    // Relabels the key for a gamepad in the game; with a keyboard the scene's label stays.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InputSchemeChanged() { }
}

// Fits the UI to the screen's aspect ratio in the game.
public class AspectRatioUISetter : MonoBehaviour { }

// The bars' Update draws the fill in the game; nothing is drawn here.
public class UI_Oxygen : MonoBehaviour
{
    public Image fill;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update() { }
}

public class UI_Health : MonoBehaviour
{
    public Image fill;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update() { }
}

public class MainCamera : MonoBehaviour
{
    public static MainCamera instance;
    public Camera Cam;

    private void Awake()
    {
        instance = this;
        Cam = GetComponent<Camera>();
    }
}

public class VideoCamera : MonoBehaviour
{
    private GameObject m_recordingUI;
    private VideoInfoEntry m_recorderInfoEntry;

    // Records in the game; the host sets the recording UI and the film left.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update() { }
}

public enum DIFFICULTY { Easy, Medium, Hard }

public class DealRewardBase { }

public class NetworkDealBase
{
    public DealRewardBase reward;
    public DIFFICULTY difficulty;
    public bool IsDone;

    public void Init(DealRewardBase reward, DIFFICULTY difficulty)
    {
        this.reward = reward;
        this.difficulty = difficulty;
    }
}

public class RoomStatsHolder
{
    public NetworkDealBase[] NetworkDealsToSelect { get; private set; } = new NetworkDealBase[0];

    public void SetNetworkDealsToSelect(NetworkDealBase[] deals) => NetworkDealsToSelect = deals;
}

public static class SurfaceNetworkHandler
{
    public static RoomStatsHolder RoomStats;
}

public class NetworkDealBoss : MonoBehaviour
{
    public static NetworkDealBoss me;
    public static NetworkDealBase activeDeal;

    private void Awake() => me = this;

    // The host takes one of the offers: it becomes the active deal and the offers are gone.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_AddDeal(int dealIndex)
    {
        activeDeal = SurfaceNetworkHandler.RoomStats.NetworkDealsToSelect[dealIndex];
        SurfaceNetworkHandler.RoomStats.SetNetworkDealsToSelect(new NetworkDealBase[0]);
    }

    public void RemoveDeal(NetworkDealBase deal)
    {
        if (activeDeal == deal) activeDeal = null;
    }
}
