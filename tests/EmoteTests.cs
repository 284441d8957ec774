using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using Example;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace CWPlus.Tests;

// The emote wheel; the game's emote key is G and the player's view ID 1001.
public class EmoteTests
{
    private static string EmoteFile => Path.Combine(Paths.ConfigPath, "alravio.cwplus.emotes.txt");

    // A new scene, and the wheel as at the plug-in's first use: nothing learned, played or drawn.
    private static Scene Fresh()
    {
        var s = TestHost.NewScene();
        File.Delete(EmoteFile);
        EmoteWheel.Learned.Clear();
        EmoteWheel.Page = 0;
        // Private statics are reset through reflection, since clearing the public list and page
        // alone leaves them as the previous test set them.
        typeof(EmoteWheel).GetField("_loaded", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, false);
        typeof(EmoteWheel).GetField("_last", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, null);
        typeof(Runner).GetField("_wheelBuiltKey", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(UnityEngine.Object.FindObjectOfType<Runner>(), -1);
        return s;
    }

    /// <summary>
    /// Makes count emote items named Emote0, Emote1, … and sends each with view 1001, the player's
    /// own, so each is learned in that order.
    /// </summary>
    private static Item[] Learn(Scene s, int count) =>
        Enumerable.Range(0, count).Select(i => Host.NewItem("Emote" + i, emote: true))
            .Select(e => { s.Player.refs.emotes.RPC_DoBookEquipEffect(1001, e.id); return e; }).ToArray();

    private static Transform Wheel => TestHost.Overlay.Find("EmoteWheel");

    /// <summary>
    /// Holds for one frame and releases for one, so the key is let go before any wheel opens; the
    /// tap test sees none after it.
    /// </summary>
    private static void Tap()
    {
        Input.Press(KeyCode.G);
        Engine.Frame();
        Input.Release(KeyCode.G);
        Engine.Frame();
    }

    [Fact]
    public void Learned_emotes_open_as_a_wheel_aimed_with_the_mouse_and_the_release_plays_the_slice()
    {
        var s = Fresh();
        var emotes = Learn(s, 3);
        Assert.Equal(emotes, EmoteWheel.Learned);
        Assert.Equal(emotes.Select(e => e.persistentID), File.ReadAllLines(EmoteFile));

        // After two held frames the wheel is open and keeps the key, so the game's own emote input
        // stays false.
        Input.Press(KeyCode.G);
        Engine.Frames(2);
        Assert.True(Wheel.gameObject.activeSelf);
        Assert.Equal(emotes.Select(e => e.name), Enumerable.Range(0, 3).Select(i => Wheel.Find("Opt" + i + "/Name").GetComponent<TextMeshProUGUI>().text));
        Assert.Null(Wheel.Find("Opt3"));
        Assert.Null(Wheel.Find("Page"));
        Assert.False(s.Player.input.emoteIsPressed);

        // The delta lasts one frame, during which look input reads zero, so the wheel keeps the
        // mouse from turning the view. The aim outlives the cleared delta: the next frame lights
        // Opt1, the second of three, at green 0.55 and scale 1.15.
        Mouse.current.delta.value = new Vector2(100f, 0f);
        Engine.Frame();
        Assert.Equal(Vector2.zero, s.Player.input.lookInput);
        Engine.Frame();
        Assert.Equal(0.55f, Wheel.Find("Opt1").GetComponent<Image>().color.g);
        Assert.Equal(1.15f, Wheel.Find("Opt1").localScale.x);

        Input.Release(KeyCode.G);
        Engine.Frame();
        Assert.Same(emotes[1], s.Player.refs.emotes.playing);
    }

    [Fact]
    public void Emotes_are_kept_in_the_file_read_back_once_and_learned_only_from_the_own_view_and_emote_items()
    {
        var s = Fresh();
        var kept = Host.NewItem("Gardée", emote: true);
        var tool = Host.NewItem("Outil");
        // Seeded with a known emote, a non-GUID line, an unknown GUID and a non-emote item; after
        // one more learn, only the known emote and the new one remain, and the file is rewritten
        // with just those.
        File.WriteAllLines(EmoteFile, new[] { kept.persistentID, "pas un guid", Guid.NewGuid().ToString(), tool.persistentID });
        var learned = Learn(s, 1)[0];
        Assert.Equal(new[] { kept, learned }, EmoteWheel.Learned);
        Assert.Equal(new[] { kept.persistentID, learned.persistentID }, File.ReadAllLines(EmoteFile));

        // None of these add: a repeat, another view (2001), a non-emote item, or a learn while
        // EmotesOn is off, so the count stays 2.
        s.Player.refs.emotes.RPC_DoBookEquipEffect(1001, learned.id);
        s.Player.refs.emotes.RPC_DoBookEquipEffect(2001, Host.NewItem("Autre", emote: true).id);
        s.Player.refs.emotes.RPC_DoBookEquipEffect(1001, tool.id);
        Cfg.EmotesOn.Value = false;
        Learn(s, 1);
        Assert.Equal(2, EmoteWheel.Learned.Count);

        Input.Press(KeyCode.G);
        Engine.Frames(2);
        Assert.True(s.Player.input.emoteIsPressed);
        Assert.False(Wheel.gameObject.activeSelf);
        Input.Release(KeyCode.G);
    }

    [Fact]
    public void A_tap_replays_the_last_emote_or_the_inventorys_and_a_long_hold_in_the_dead_zone_plays_nothing()
    {
        var s = Fresh();
        var emotes = s.Player.refs.emotes;
        Tap();
        Assert.False(Wheel.gameObject.activeSelf);
        Assert.Null(emotes.playing);

        var first = s.Inventory.emote = Host.NewItem("Salut", emote: true);
        Tap();
        Assert.Same(first, emotes.playing);

        // No hold while the emote runs: the game keeps its emote input.
        Input.Press(KeyCode.G);
        Engine.Frame();
        Assert.True(s.Player.input.emoteIsPressed);
        Input.Release(KeyCode.G);
        Engine.Frame(2.1f);

        s.Inventory.emote = Host.NewItem("Danse", emote: true);
        emotes.playing = null;
        // Replays the last emote played, Salut, rather than the inventory's new Danse.
        Tap();
        Assert.Same(first, emotes.playing);
        Engine.Frame(2.1f);

        emotes.playing = null;
        // Held past a quarter second without any mouse move, the aim stays in the dead zone, so
        // the release plays nothing.
        Input.Press(KeyCode.G);
        Engine.Frame();
        Engine.Frame(0.25f);
        Input.Release(KeyCode.G);
        Engine.Frame();
        Assert.Null(emotes.playing);

        s.Player.data.dead = true;
        Input.Press(KeyCode.G);
        Engine.Frame();
        Assert.True(s.Player.input.emoteIsPressed);
        Input.Release(KeyCode.G);
        Engine.Frame();
    }

    [Fact]
    public void Nine_emotes_make_two_pages_turned_with_tab()
    {
        var s = Fresh();
        Learn(s, 9);
        Input.Press(KeyCode.G);
        Engine.Frames(2);
        Assert.NotNull(Wheel.Find("Opt7"));

        Input.Press(KeyCode.Tab);
        Engine.Frames(2);
        Assert.NotNull(Wheel.Find("Opt0"));
        Assert.Null(Wheel.Find("Opt1"));
        Assert.Equal("Page 2/2  [Tab] page suivante", Wheel.Find("Page").GetComponent<TextMeshProUGUI>().text);
        // Input's key sets are static, so a key left held here would still read as held in later
        // tests.
        Input.Release(KeyCode.G);
        Engine.Frame();
    }
}
