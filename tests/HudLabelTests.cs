using System.Linq;
using Example;
using TMPro;
using UnityEngine;
using Xunit;

namespace CWPlus.Tests;

// Oxygen percentage, teammate boxes under the health bar, film time left.
public class HudLabelTests
{
    /// <summary>
    /// do-while always runs at least one frame, so a call made on a multiple of 8 still moves on to
    /// the next one, where the label refreshes.
    /// </summary>
    private static void ToEighthFrame()
    {
        do Engine.Frame(); while (Time.frameCount % 8 != 0);
    }

    private static TextMeshProUGUI Find(Component under, string path) => under.transform.Find(path)?.GetComponent<TextMeshProUGUI>();

    [Fact]
    public void Oxygen_label_shows_the_percentage_rounded_up_on_every_eighth_frame()
    {
        var s = TestHost.NewScene();
        s.Player.data.remainingOxygen = 37.2f;
        ToEighthFrame();
        var label = Find(s.Oxygen.fill, "CWPlus_OxygenText");
        Assert.Equal("38%", label.text);
        // 0.12 red above 20%; both 12.5 and exactly 20 give 0.95, so the gold colour includes the
        // threshold.
        Assert.Equal(0.12f, label.color.r);

        s.Player.data.remainingOxygen = 12.5f;
        // One frame after an eighth frame is not itself a multiple of 8, so the text still shows
        // the old 38%.
        Engine.Frame();
        Assert.Equal("38%", label.text);
        ToEighthFrame();
        Assert.Equal("13%", label.text);
        Assert.Equal(0.95f, label.color.r);
    }

    [Fact]
    public void Oxygen_label_waits_for_a_hotbar_is_gold_at_20_reads_0_without_max_and_hides_when_off()
    {
        var s = TestHost.NewScene();
        s.Hotbar.gameObject.SetActive(false);
        ToEighthFrame();
        Assert.Null(Find(s.Oxygen.fill, "CWPlus_OxygenText"));

        s.Hotbar.gameObject.SetActive(true);
        s.Player.data.remainingOxygen = 20f;
        ToEighthFrame();
        var label = Find(s.Oxygen.fill, "CWPlus_OxygenText");
        Assert.Equal("20%", label.text);
        Assert.Equal(0.95f, label.color.r);

        // A zero maximum reads 0% rather than dividing by it.
        s.Player.data.maxOxygen = 0f;
        ToEighthFrame();
        Assert.Equal("0%", label.text);

        Cfg.OxygenOn.Value = false;
        // Switching off takes effect on the very next frame, without waiting for an eighth frame.
        Engine.Frame();
        Assert.False(label.gameObject.activeSelf);
    }

    [Fact]
    public void Teammate_boxes_show_initials_in_actor_order_centred_under_the_health_bar()
    {
        var s = TestHost.NewScene();
        // The own player comes first; with the blank name (actor 2) shown as ? and the AI robot
        // left out, actor order gives B, ?, Z.
        s.AddPlayer("zoe", 3);
        s.AddPlayer("", 2);
        s.AddPlayer("robot", 4, ai: true);
        Engine.Frame(0.3f);

        var row = s.Health.fill.transform.Find("CWPlus_Players");
        var boxes = Enumerable.Range(0, row.childCount).Select(i => (RectTransform)row.GetChild(i)).ToArray();
        Assert.Equal(new[] { "B", "?", "Z" }, boxes.Select(b => Find(b, "L").text));
        Assert.All(boxes, b => Assert.Equal(12f, b.sizeDelta.x));
        // 12-wide boxes 15.6 apart, centred: for three boxes (i − 1) × 15.6 gives −15.6, 0 and
        // 15.6.
        Assert.Equal(new[] { -15.6f, 0f, 15.6f }, boxes.Select(b => (float)System.Math.Round(b.anchoredPosition.x, 2)));
    }

    [Fact]
    public void Teammate_boxes_fade_for_the_dead_rebuild_on_a_join_or_a_new_name_at_most_every_quarter_second()
    {
        var s = TestHost.NewScene();
        var zoe = s.AddPlayer("zoe", 2);
        Engine.Frame(0.3f);
        var row = s.Health.fill.transform.Find("CWPlus_Players");

        s.Player.data.dead = true;
        Engine.Frame(0.3f);
        Assert.Equal(0.25f, row.Find("P0").GetComponent<CanvasGroup>().alpha);
        Assert.Equal(1f, row.Find("P1").GetComponent<CanvasGroup>().alpha);

        zoe.refs.view.Owner.NickName = "amy";
        // 0.1 s after the last refresh is under a quarter second, so the old initial stays; 0.2 s
        // more makes 0.3, and the rebuild shows A.
        Engine.Frame(0.1f);
        Assert.Equal("Z", Find(row, "P1/L").text);
        Engine.Frame(0.2f);
        Assert.Equal("A", Find(row, "P1/L").text);

        s.AddPlayer("max", 5);
        Engine.Frame(0.3f);
        Assert.Equal("M", Find(row, "P2/L").text);

        Cfg.PlayersOn.Value = false;
        Engine.Frame();
        Assert.False(row.gameObject.activeSelf);
    }

    [Fact]
    public void Film_time_left_shows_as_minutes_and_seconds_right_of_REC()
    {
        var s = TestHost.NewScene();
        // 125.3 s rounds up to 126, shown as 2:06; negative time shows as 0:00.
        s.Film.timeLeft = 125.3f;
        Engine.Frame();
        var rec = Find(s.RecordingUI.transform, "REC");
        var label = Find(s.RecordingUI.transform, "CWPlus_FilmLeft");
        Assert.Equal("2:06", label.text);
        // REC's ink ends 3 x 0.6 x 24 / 2 right of its centre; the label starts half a font size on.
        Assert.Equal(rec.transform.position.x + 21.6f + 12f, label.transform.position.x, 3);
        Assert.Equal(rec.transform.position.y, label.transform.position.y, 3);

        s.Film.timeLeft = 59f;
        Engine.Frame();
        Assert.Equal("0:59", label.text);
        s.Film.timeLeft = -3f;
        Engine.Frame();
        Assert.Equal("0:00", label.text);
    }

    [Fact]
    public void Film_time_left_waits_for_recording_and_the_switch_and_falls_back_on_another_text()
    {
        var s = TestHost.NewScene();
        var screen = s.RecordingUI.transform.parent;
        s.RecordingUI.SetActive(false);
        Engine.Frame();
        // Switched off while recording appears: no label is created anywhere under the camera.
        Cfg.CameraOn.Value = false;
        s.RecordingUI.SetActive(true);
        Engine.Frame();
        Assert.DoesNotContain(s.VideoCamera.gameObject.GetComponentsInChildren<TextMeshProUGUI>(true), t => t.gameObject.name == "CWPlus_FilmLeft");

        Cfg.CameraOn.Value = true;
        // Without REC, the label goes under the recording UI's parent with a fixed 180 × 30 size
        // and font 24.
        Object.DestroyImmediate(s.RecordingUI.transform.Find("REC").gameObject);
        s.Film.timeLeft = 59f;
        Engine.Frame();
        var label = Find(screen, "CWPlus_FilmLeft");
        Assert.Equal("0:59", label.text);
        Assert.Equal(new Vector2(180f, 30f), label.rectTransform.sizeDelta);
        Assert.Equal(24f, label.fontSize);
    }
}
