/*
 * Checks the seven-slot inventory in a test scene: ordinary items fill slots 0, 1, 2, 4 and 6, a
 * backpack takes slot 3, and two extra HUD slots show slots 4 and 6. Each test starts from
 * TestHost.NewScene, which resets the switches, the slot-4 key and the shift. It then runs Engine
 * frames so the plug-in updates the hotbar.
 */
using System;
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CWPlus.Tests;

// Seven-slot inventory, the two extra HUD slots, their keys and the charge bars.
public class InventoryTests
{
    private static HotbarSlotUI Extra(Scene s, int n) => s.Hotbar.transform.Find("CWPlus_Slot" + n).GetComponent<HotbarSlotUI>();

    /// <summary>
    /// Gives count new items and returns the inventory index each one landed in; Array.IndexOf
    /// gives -1 for a slot that is not in the array.
    /// </summary>
    private static int[] Fill(Scene s, int count) =>
        Enumerable.Range(0, count).Select(i => Array.IndexOf(s.Inventory.slots, s.Give(Host.NewItem("Objet" + i)))).ToArray();

    [Fact]
    public void Items_fill_slots_0_1_2_4_6_of_seven_and_a_sixth_is_refused()
    {
        var s = TestHost.NewScene();
        Assert.Equal(7, s.Inventory.slots.Length);
        // Ordinary items pass over slots 3 and 5, so five items use up every slot they can take.
        Assert.Equal(new[] { 0, 1, 2, 4, 6 }, Fill(s, 5));

        Assert.False(s.Inventory.TryAddItem(new ItemDescriptor(Host.NewItem("Objet5"), new ItemInstanceData()), out var refused));
        Assert.Null(refused);
        Assert.False(s.Inventory.TryGetFeeSlot(out _));
    }

    [Fact]
    public void A_backpack_takes_the_game_path_and_the_switch_off_keeps_the_games_inventory()
    {
        var s = TestHost.NewScene();
        Fill(s, 3);
        // Once slots 0 to 2 are filled, the backpack takes slot 3, the one ordinary items skip.
        Assert.Same(s.Inventory.slots[3], s.Give(Host.NewItem("Sac", Item.ItemType.Backpack)));

        // The setting stays off until the next NewScene, so the rebuilt scene has four slots
        // filled in order and no extra HUD slot.
        Cfg.InventoryOn.Value = false;
        s = Scene.Build();
        Assert.Equal(4, s.Inventory.slots.Length);
        Assert.Equal(new[] { 0, 1, 2, 3 }, Fill(s, 4));
        Engine.Frame();
        Assert.Null(s.Hotbar.transform.Find("CWPlus_Slot4"));
    }

    [Fact]
    public void The_extra_slots_are_labelled_placed_after_the_stock_ones_and_show_slots_4_and_6()
    {
        var s = TestHost.NewScene();
        Fill(s, 5);
        s.Player.data.selectedItemSlot = 6;
        Engine.Frames(30);

        HotbarSlotUI x4 = Extra(s, 4), x5 = Extra(s, 5);
        Assert.Equal(new[] { "1", "2", "3", "4", "5" }, s.Hotbar.slots.Append(x4).Append(x5).Select(u => u.m_keybind.text));
        // With ShiftSlots at -1 the row runs from -200 in steps of 100; with a shift of 0 it
        // starts at 0, as the next test shows.
        Assert.Equal(new[] { -200f, -100f, 0f, 100f, 200f }, s.Hotbar.slots.Append(x4).Append(x5).Select(u => u.transform.localPosition.x));
        Assert.Same(s.Inventory.slots[4], x4.shown);
        Assert.Same(s.Inventory.slots[6], x5.shown);
        Assert.False(x4.selected);
        Assert.True(x5.selected);
    }

    [Fact]
    public void The_key_setting_the_shift_setting_and_a_layout_group_change_the_bar()
    {
        var s = TestHost.NewScene();
        Cfg.KeySlot4.Value = KeyCode.Keypad7;
        Cfg.ShiftSlots.Value = 0f;
        Engine.Frames(3);
        Assert.Equal("7", Extra(s, 4).m_keybind.text);
        Assert.Equal(new[] { 0f, 100f, 200f, 300f, 400f }, s.Hotbar.slots.Append(Extra(s, 4)).Append(Extra(s, 5)).Select(u => u.transform.localPosition.x));

        s = TestHost.NewScene();
        // With a layout group the slots are left alone, and the whole bar moves left by 100
        // instead.
        s.Hotbar.gameObject.AddComponent<HorizontalLayoutGroup>();
        var x = s.Hotbar.transform.localPosition.x;
        Engine.Frames(3);
        Assert.Equal(x - 100f, s.Hotbar.transform.localPosition.x);
        Assert.Equal(0f, s.Hotbar.slots[0].transform.localPosition.x);
    }

    [Fact]
    public void The_slot_keys_select_and_deselect_slots_4_and_6()
    {
        var s = TestHost.NewScene();
        // A new scene has nothing selected (-1); pressing the same key twice selects slot 4 and
        // then clears it, and key 5 maps to slot 6.
        Input.Press(KeyCode.Alpha4);
        Engine.Frame();
        Assert.Equal(4, s.Player.data.selectedItemSlot);
        Input.Press(KeyCode.Alpha4);
        Engine.Frame();
        Assert.Equal(-1, s.Player.data.selectedItemSlot);
        Input.Press(KeyCode.Alpha5);
        Engine.Frame();
        Assert.Equal(6, s.Player.data.selectedItemSlot);
    }

    [Fact]
    public void The_slot_keys_do_nothing_while_input_is_blocked_or_for_another_player()
    {
        var s = TestHost.NewScene();
        var teammate = s.AddPlayer("zoe", 2);
        teammate.data.physicsAreReady = true;
        s.Player.inputLocked = true;
        Input.Press(KeyCode.Alpha4);
        Engine.Frame();
        Assert.Equal(-1, s.Player.data.selectedItemSlot);

        s.Player.inputLocked = false;
        // The flag is static, so it is cleared right after the frame to keep it out of later
        // tests.
        GlobalInputHandler.textFieldFocused = true;
        Input.Press(KeyCode.Alpha4);
        Engine.Frame();
        GlobalInputHandler.textFieldFocused = false;
        Assert.Equal(-1, s.Player.data.selectedItemSlot);

        Input.Press(KeyCode.Alpha4);
        Engine.Frame();
        Assert.Equal(4, s.Player.data.selectedItemSlot);
        Assert.Equal(-1, teammate.data.selectedItemSlot);
    }

    [Fact]
    public void A_battery_item_gets_a_charge_bar_gold_then_red_on_its_slot()
    {
        var s = TestHost.NewScene();
        var battery = new BatteryEntry { charge = 45.6f, maxCharge = 100f };
        s.Give(Host.NewItem("Lampe"), battery);
        // Two more items take slots 1 and 2, so the UV lamp lands in slot 4 and its bar sits on
        // the first extra HUD slot.
        Fill(s, 2);
        s.Give(Host.NewItem("Lampe UV"), new BatteryEntry { charge = 80f, maxCharge = 100f });
        Engine.Frame();

        var bar = s.Hotbar.slots[0].transform.Find("CWPlus_Battery/Fill");
        var fill = bar.GetComponent<Image>();
        // At three decimals 0.456 would fail, so the width follows the charge as a whole percent:
        // 45.6 of 100 gives 0.46.
        Assert.Equal(0.46f, ((RectTransform)bar).anchorMax.x, 3);
        Assert.Equal(0.72f, fill.color.g);
        Assert.NotNull(Extra(s, 4).transform.Find("CWPlus_Battery"));

        // The entry is held by reference, so changing its charge moves the bar and turns it red on
        // the next frame.
        battery.charge = 15f;
        Engine.Frame();
        Assert.Equal(0.15f, ((RectTransform)bar).anchorMax.x, 3);
        Assert.Equal(0.25f, fill.color.g);
    }

    [Fact]
    public void No_bar_without_a_battery_the_bar_hides_when_the_item_leaves_and_the_switch_off_shows_none()
    {
        var s = TestHost.NewScene();
        s.Give(Host.NewItem("Lampe"), new BatteryEntry { charge = 50f, maxCharge = 100f });
        s.Give(Host.NewItem("Corde"));
        Engine.Frame();
        Assert.Null(s.Hotbar.slots[1].transform.Find("CWPlus_Battery"));
        var bar = s.Hotbar.slots[0].transform.Find("CWPlus_Battery").gameObject;
        Assert.True(bar.activeSelf);

        // Emptying the slot hides the existing bar rather than removing it, while an item without
        // a battery never gets one.
        s.Inventory.slots[0].ItemInSlot = new ItemDescriptor(null, null);
        Engine.Frame();
        Assert.False(bar.activeSelf);

        Cfg.BatteryOn.Value = false;
        s = Scene.Build();
        s.Give(Host.NewItem("Lampe"), new BatteryEntry { charge = 50f, maxCharge = 100f });
        Engine.Frame();
        Assert.Null(s.Hotbar.slots[0].transform.Find("CWPlus_Battery"));
    }
}
