/*
 * Checks the F2 key that cancels the running sponsor deal. On the host it clears
 * NetworkDealBoss.activeDeal, puts the saved offers back in the room stats and shows a notice on
 * the overlay; otherwise it shows why it refused.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace CWPlus.Tests;

// Cancelling the sponsor deal with F2.
public class SponsorTests
{
    private static TextMeshProUGUI Notice => TestHost.Overlay.Find("Notif").GetComponent<TextMeshProUGUI>();

    private static void PressF2()
    {
        Input.Press(KeyCode.F2);
        Engine.Frame();
    }

    private static NetworkDealBase Deal(DIFFICULTY difficulty)
    {
        var deal = new NetworkDealBase();
        // Each deal gets its own reward object, so the test can check which one comes back.
        deal.Init(new DealRewardBase(), difficulty);
        return deal;
    }

    [Fact]
    public void Cancelling_a_taken_deal_puts_the_same_offers_back_with_a_notice_for_three_seconds()
    {
        var s = TestHost.NewScene();
        Engine.Frame();
        var offers = new[] { Deal(DIFFICULTY.Easy), Deal(DIFFICULTY.Medium), Deal(DIFFICULTY.Hard) };
        var rewards = offers.Select(d => d.reward).ToArray();
        SurfaceNetworkHandler.RoomStats.SetNetworkDealsToSelect(offers);
        s.Deals.RPCA_AddDeal(1);
        // Changing the taken offer after it was taken shows that cancelling restores its saved
        // reward and difficulty.
        offers[1].Init(new DealRewardBase(), DIFFICULTY.Hard);

        var log = new StringWriter();
        var console = Console.Out;
        // Console output is captured to check that the notice is also logged, and the finally puts
        // the console back even if the press throws.
        Console.SetOut(log);
        try { PressF2(); }
        finally { Console.SetOut(console); }

        Assert.Null(NetworkDealBoss.activeDeal);
        Assert.Equal(offers, SurfaceNetworkHandler.RoomStats.NetworkDealsToSelect);
        Assert.Equal(rewards, offers.Select(d => d.reward));
        Assert.Equal(new[] { DIFFICULTY.Easy, DIFFICULTY.Medium, DIFFICULTY.Hard }, offers.Select(d => d.difficulty));
        const string text = "Sponsor annulé : choisissez-en un autre sur l'ordinateur";
        Assert.Equal(text, Notice.text);
        Assert.True(Notice.gameObject.activeSelf);
        Assert.Equal(940f, Notice.transform.position.y, 2);
        Assert.Contains(text, log.ToString());

        // The notice lasts three seconds, so it is hidden after 3.1.
        Engine.Frame(3.1f);
        Assert.False(Notice.gameObject.activeSelf);
    }

    [Fact]
    public void Cancelling_is_refused_without_a_running_deal_or_host_and_ignored_when_locked_or_off()
    {
        var s = TestHost.NewScene();
        NetworkDealBoss.activeDeal = null;
        Engine.Frame();
        // Each refusal has its own notice: no deal, a deal already done, then not the host, which
        // leaves the deal in place.
        PressF2();
        Assert.Equal("Aucune mission de sponsor en cours", Notice.text);

        var deal = NetworkDealBoss.activeDeal = Deal(DIFFICULTY.Easy);
        deal.IsDone = true;
        PressF2();
        Assert.Equal("La mission est déjà terminée", Notice.text);

        deal.IsDone = false;
        Photon.Pun.PhotonNetwork.IsMasterClient = false;
        PressF2();
        Assert.Equal("Seul le host peut annuler un sponsor", Notice.text);
        Assert.Same(deal, NetworkDealBoss.activeDeal);

        Photon.Pun.PhotonNetwork.IsMasterClient = true;
        // Locked input and the switch turned off each leave the deal untouched.
        s.Player.inputLocked = true;
        PressF2();
        s.Player.inputLocked = false;
        Cfg.SponsorOn.Value = false;
        PressF2();
        Assert.Same(deal, NetworkDealBoss.activeDeal);

        // Nothing saved: the deal was not taken through the computer's offers.
        Cfg.SponsorOn.Value = true;
        PressF2();
        // With no offers saved, the notice drops the hint about the computer.
        Assert.Equal("Sponsor annulé", Notice.text);
        Assert.Null(NetworkDealBoss.activeDeal);
    }
}
