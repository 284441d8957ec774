/*
 * Checks the plug-in's start: the config file holds every section and default, and a value edited
 * before loading is read back. The first frame then adds the extra HUD slot and the Runner object.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace CWPlus.Tests;

public class StartTests
{
    [Fact]
    public void Start_writes_the_config_patches_the_game_and_creates_the_runner()
    {
        var scene = TestHost.NewScene();

        var cfg = File.ReadAllText(TestHost.ConfigFile);
        foreach (var section in new[] { "1 - Inventaire", "2 - Batterie", "3 - Oxygene", "4 - Joueurs", "5 - Ping", "6 - Sponsor", "7 - Emotes", "8 - Camera" })
            Assert.Contains("[" + section + "]", cfg);
        foreach (var line in new[] { "Activer = true", "Touche4 = Alpha4", "Touche5 = Alpha5", "DecalageBarre = -1", "TailleRelative = 0.6", "Ecart = 0.3", "Touche = Mouse2", "Duree = 5", "Touche = F2", "TouchePage = Tab" })
            Assert.Contains(line, cfg);
        // Edited in the file before the start.
        Assert.Contains("PositionSurBarre = 0.25", cfg);
        // The 0.25 that TestHost writes before loading reaches the setting.
        Assert.Equal(0.25f, Cfg.PlayersAlong.Value);

        Engine.Frame();
        Assert.NotNull(scene.Hotbar.transform.Find("CWPlus_Slot4"));
        Assert.Contains(Engine.Objects, g => g.name == "CWPlus_Runner" && g.GetComponent<Runner>() != null);
    }
}
