// Loads the plug-in once for the whole run, as the loader does once per game, with its config folder
// in a temporary folder. Tests run one at a time, since the plug-in keeps static state; each starts
// on a new scene with the settings that tests turn back at their defaults.
using System;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CWPlus.Tests;

internal static class TestHost
{
    public static readonly string Folder = Path.Combine(Path.GetTempPath(), "cwplus-" + Guid.NewGuid().ToString("N"));
    public static readonly string ConfigFile = Path.Combine(Folder, "BepInEx", "config", "modder.cwplus.cfg");

    static TestHost()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile)!);
        File.WriteAllText(ConfigFile, "[4 - Joueurs]\nPositionSurBarre = 0.25\n");
        Host.LoadPlugin(Folder);
    }

    // The plug-in's full-screen overlay, under the Runner.
    public static Transform Overlay => Engine.Objects.First(g => g.name == "CWPlus_Runner").transform.Find("CWPlus_Canvas/Root");

    public static Scene NewScene()
    {
        foreach (var on in new[] { Cfg.InventoryOn, Cfg.BatteryOn, Cfg.OxygenOn, Cfg.PlayersOn, Cfg.PingOn, Cfg.SponsorOn, Cfg.EmotesOn, Cfg.CameraOn })
            on.Value = true;
        Cfg.KeySlot4.Value = KeyCode.Alpha4;
        Cfg.ShiftSlots.Value = -1f;
        return Scene.Build();
    }
}
