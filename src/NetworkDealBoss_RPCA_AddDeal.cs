/*
 * Before each call to the deal-adding method, records the host's current selectable offers so
 * Sponsor.TryCancel can restore them later; any failure is logged once under SponsorSave and never
 * stops the original method.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace CWPlus
{
    // ---------------------------------------------------------------
    //  SPONSOR : sauvegarde les 3 offres proposées au host quand il
    //  choisit un sponsor, pour pouvoir ensuite annuler le contrat
    //  en cours et en re-sponsoriser un autre.
    // ---------------------------------------------------------------
    [HarmonyPatch(typeof(NetworkDealBoss), "RPCA_AddDeal")]
    internal static class NetworkDealBoss_RPCA_AddDeal
    {
        private static void Prefix()
        {
            try
            {
                Sponsor.SaveOffers();
            }
            catch (Exception e)
            {
                SafeLog.Once("SponsorSave", e);
            }
        }
    }
}
