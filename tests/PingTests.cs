/*
 * Drives team pings through a fake Photon room. The ping key marks the point the camera looks at,
 * shows a marker named Ping plus the actor number on the overlay, and raises event 87 with actor,
 * x, y and z as floats. Received events go straight into the local client's OnEvent, and points
 * off screen show a PingEdge arrow instead.
 */
using System.Linq;
using Example;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using Xunit;

namespace CWPlus.Tests;

// Team pings: the camera at (0,1,0) looks along +z at the crate's face at z = 11.
public class PingTests
{
    private static Transform Root => TestHost.Overlay;

    // A new scene, with the pings of earlier tests gone.
    private static Scene Start()
    {
        var s = TestHost.NewScene();
        // Ten seconds outlast the five-second ping life, so markers from earlier tests are gone.
        Engine.Frame(10f);
        return s;
    }

    private static LoadBalancingClient Teammate(System.Action<EventData> received)
    {
        var mate = new LoadBalancingClient();
        mate.EventReceived += received;
        // Both clients join the room list and InRoom is set, so the ping is sent to the mate.
        PhotonNetwork.Room.Add(PhotonNetwork.NetworkingClient);
        PhotonNetwork.Room.Add(mate);
        PhotonNetwork.InRoom = true;
        return mate;
    }

    private static void Receive(object data, byte code = 87) =>
        PhotonNetwork.NetworkingClient.OnEvent(new EventData { Code = code, CustomData = data });

    private static void Ping()
    {
        Input.Press(KeyCode.Mouse2);
        Engine.Frame();
    }

    [Fact]
    public void The_ping_key_marks_the_spot_past_the_own_body_and_item_and_sends_it_to_the_room()
    {
        Start();
        EventData sent = null;
        Teammate(e => sent = e);
        Ping();

        var marker = Root.Find("Ping1");
        Assert.True(marker.gameObject.activeSelf);
        // The hit point (0, 1, 11) is 11 m from the camera and lands at the screen centre, so the
        // edge arrow stays hidden.
        Assert.Equal("11 m", marker.Find("Dist").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal(960f, marker.position.x, 2);
        Assert.Equal(540f, marker.position.y, 2);
        Assert.False(Root.Find("PingEdge1").gameObject.activeSelf);
        Assert.Equal(87, sent.Code);
        Assert.Equal(new[] { 1f, 0f, 1f, 11f }, (float[])sent.CustomData);
    }

    [Fact]
    public void A_teammates_ping_shows_under_its_actor_moves_on_a_new_ping_and_a_bad_event_shows_nothing()
    {
        Start();
        Receive(new[] { 2f, 0f, 1f, 21f });
        Engine.Frame();
        Assert.Equal("21 m", Root.Find("Ping2/Dist").GetComponent<TextMeshProUGUI>().text);

        Receive(new[] { 2f, 1f, 1f, 21f });
        Engine.Frame();
        Assert.Single(Enumerable.Range(0, Root.childCount), i => Root.GetChild(i).gameObject.name == "Ping2");
        // A second ping from the same actor reuses its marker, which moves right for x = 1.
        Assert.True(Root.Find("Ping2").position.x > 960f);

        // A wrong event code, only three values, or an object array of ints are each ignored.
        Receive(new[] { 3f, 0f, 1f, 21f }, code: 86);
        Receive(new[] { 3f, 0f, 1f });
        Receive(new object[] { 3, 0, 1, 21 });
        Engine.Frame();
        Assert.Null(Root.Find("Ping3"));
    }

    [Fact]
    public void A_ping_behind_or_off_screen_shows_the_edge_arrow_on_the_border()
    {
        Start();
        // A point at z = -20 is behind the camera, so the marker hides and the arrow sits at the
        // bottom centre.
        Receive(new[] { 4f, 0f, 1f, -20f });
        Engine.Frame();
        Assert.False(Root.Find("Ping4").gameObject.activeSelf);
        var edge = Root.Find("PingEdge4");
        Assert.True(edge.gameObject.activeSelf);
        Assert.Equal(960f, edge.position.x, 2);
        Assert.Equal(40f, edge.position.y, 2);

        // A point far to the right moves the arrow along the border to the right side.
        Receive(new[] { 4f, 100f, 1f, 11f });
        Engine.Frame();
        Assert.Equal(1880f, edge.position.x, 2);
    }

    [Fact]
    public void Pings_expire_and_none_is_made_offline_sent_when_off_locked_or_when_nothing_is_hit()
    {
        var s = Start();
        var sent = 0;
        Teammate(_ => sent++);
        // Offline, the marker still shows locally but nothing is sent; after 5.1 s it is
        // destroyed, not just hidden.
        PhotonNetwork.OfflineMode = true;
        Ping();
        Assert.True(Root.Find("Ping1").gameObject.activeSelf);
        Assert.Equal(0, sent);
        Engine.Frame(5.1f);
        Assert.Null(Root.Find("Ping1"));

        Cfg.PingOn.Value = false;
        Ping();
        Receive(new[] { 2f, 0f, 1f, 21f });
        Engine.Frame();
        Assert.Null(Root.Find("Ping1"));
        Assert.Null(Root.Find("Ping2"));

        Cfg.PingOn.Value = true;
        s.Player.inputLocked = true;
        Ping();
        Assert.Null(Root.Find("Ping1"));

        s.Player.inputLocked = false;
        // Looking straight up leaves nothing to hit, so no ping is made.
        MainCamera.instance.Cam.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
        Ping();
        Assert.Null(Root.Find("Ping1"));
    }
}
