/*
 * Entry point and shared support for the mod. On load, the plugin stores its logger, binds every
 * setting to the BepInEx config file, applies all Harmony patches in the assembly, and creates a
 * hidden persistent object carrying the Runner component. Patches read the entries held by Cfg
 * through .Value while running, so edits to a switch take effect on the next update. SafeLog lets
 * patches report caught exceptions through the plugin logger without repeating them.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace CWPlus
{
    [BepInPlugin(Guid, Name, Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "modder.cwplus";
        public const string Name = "CWPlus";
        public const string Version = "1.2.0";
        internal static ManualLogSource Log;

        private void Awake()
        {
            // Assigned first because SafeLog writes through Plugin.Log.
            Log = Logger;
            // Must come before patching: the postfixes read Cfg entries outside their try blocks,
            // so unbound entries would throw on the first patched Update.
            Cfg.Bind(Config);
            // PatchAll scans this assembly for HarmonyPatch classes, such as the oxygen and health
            // bar postfixes, under one Harmony id.
            new Harmony(Guid).PatchAll();
            GameObject go = new GameObject("CWPlus_Runner");
            // Kept across scene loads; HideAndDontSave also hides it from the hierarchy and keeps
            // it out of saved scenes.
            DontDestroyOnLoad(go);
            go.hideFlags = HideFlags.HideAndDontSave;
            go.AddComponent<Runner>();
            Log.LogInfo("CWPlus " + Version + " chargé");
        }
    }

    /// <summary>Options du menu BepInEx. Tout éditable à la main.</summary>
    internal static class Cfg
    {
        /// <summary>
        /// Every entry stays null until Bind runs.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<bool> InventoryOn;
        public static BepInEx.Configuration.ConfigEntry<KeyCode> KeySlot4;
        public static BepInEx.Configuration.ConfigEntry<KeyCode> KeySlot5;
        public static BepInEx.Configuration.ConfigEntry<float> ShiftSlots;

        public static BepInEx.Configuration.ConfigEntry<bool> BatteryOn;
        public static BepInEx.Configuration.ConfigEntry<bool> OxygenOn;

        public static BepInEx.Configuration.ConfigEntry<bool> PlayersOn;
        public static BepInEx.Configuration.ConfigEntry<float> PlayersAlong;
        public static BepInEx.Configuration.ConfigEntry<float> PlayersSize;
        public static BepInEx.Configuration.ConfigEntry<float> PlayersGap;
        public static BepInEx.Configuration.ConfigEntry<bool> PingOn;
        public static BepInEx.Configuration.ConfigEntry<KeyCode> PingKey;
        public static BepInEx.Configuration.ConfigEntry<float> PingDuration;
        public static BepInEx.Configuration.ConfigEntry<bool> SponsorOn;
        public static BepInEx.Configuration.ConfigEntry<KeyCode> SponsorKey;

        public static BepInEx.Configuration.ConfigEntry<bool> EmotesOn;
        public static BepInEx.Configuration.ConfigEntry<KeyCode> EmotePageKey;
        public static BepInEx.Configuration.ConfigEntry<bool> CameraOn;

        /// <summary>
        /// A default applies only when the config file does not already hold that key; the numeric
        /// prefixes keep the section names in this order when sorted.
        /// </summary>
        public static void Bind(BepInEx.Configuration.ConfigFile c)
        {
            InventoryOn = c.Bind("1 - Inventaire", "Activer", true,
                "5 cases d'inventaire. ATTENTION : doit être réglé pareil chez TOUS les joueurs de la partie.");
            KeySlot4 = c.Bind("1 - Inventaire", "Touche4", KeyCode.Alpha4, "Touche de la 4e case");
            KeySlot5 = c.Bind("1 - Inventaire", "Touche5", KeyCode.Alpha5, "Touche de la 5e case");
            ShiftSlots = c.Bind("1 - Inventaire", "DecalageBarre", -1f,
                "Décalage de la barre vers la gauche, en nombre de cases. -1 = automatique. " +
                "Augmente si la 5e case dépasse de l'écran.");
            BatteryOn = c.Bind("2 - Batterie", "Activer", true,
                "Petite barre de batterie sur les cases de l'inventaire");
            OxygenOn = c.Bind("3 - Oxygene", "Activer", true,
                "Affiche l'oxygène restant dans la barre d'oxygène");
            PlayersOn = c.Bind("4 - Joueurs", "Activer", true,
                "Petites cases avec l'initiale des joueurs (transparente = mort)");
            // Values outside 0 to 1 are clamped when the boxes' root is created.
            PlayersAlong = c.Bind("4 - Joueurs", "PositionSurBarre", 0.5f,
                "Où sous la barre de vie : 0 = début (gauche), 0.5 = milieu, 1 = fin (droite)");
            // Multiplied by the health bar height at each roster rebuild; results below 4 units
            // are raised to 4.
            PlayersSize = c.Bind("4 - Joueurs", "TailleRelative", 0.6f,
                "Taille des cases par rapport à la hauteur de la barre de vie");
            // Multiplied by the bar height when the root is created, so 0.3 on a 20-unit bar gives
            // 6 units.
            PlayersGap = c.Bind("4 - Joueurs", "Ecart", 0.3f,
                "Espace entre la barre de vie et les cases (par rapport à la hauteur de la barre)");
            PingOn = c.Bind("5 - Ping", "Activer", true,
                "Ping visible par l'équipe. Tout le monde doit avoir le mod pour voir les pings des autres.");
            PingKey = c.Bind("5 - Ping", "Touche", KeyCode.Mouse2, "Touche du ping (Mouse2 = clic molette)");
            PingDuration = c.Bind("5 - Ping", "Duree", 5f, "Durée d'affichage d'un ping en secondes");
            SponsorOn = c.Bind("6 - Sponsor", "Activer", true,
                "Annuler la mission de sponsor en cours (host uniquement)");
            SponsorKey = c.Bind("6 - Sponsor", "Touche", KeyCode.F2, "Touche pour annuler la mission");
            EmotesOn = c.Bind("7 - Emotes", "Activer", true,
                "Roue des emotes : maintenir la touche d'emote, viser, relâcher");
            EmotePageKey = c.Bind("7 - Emotes", "TouchePage", KeyCode.Tab,
                "Pendant que la roue est ouverte : passer à la page suivante");
            CameraOn = c.Bind("8 - Camera", "Activer", true,
                "Affiche le temps de film restant à côté de REC sur l'écran de la caméra");
        }
    }

    /// <summary>
    /// Les exceptions dans un patch Harmony sont avalées par Harmony et tout se
    /// casse sans la moindre trace dans les logs. On log une fois par emplacement.
    /// </summary>
    internal static class SafeLog
    {
        /// <summary>
        /// Location tags already reported.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<string> Seen =
            new System.Collections.Generic.HashSet<string>();

        /// <summary>
        /// HashSet.Add returns false for a key already present. Only the first exception per
        /// location tag is logged for the life of the process, and later ones, even of another
        /// type, are dropped silently.
        /// </summary>
        public static void Once(string where, System.Exception e)
        {
            if (Seen.Add(where)) Plugin.Log.LogError("[" + where + "] " + e);
        }
    }
}
