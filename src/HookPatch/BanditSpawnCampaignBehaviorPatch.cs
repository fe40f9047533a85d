/*
 * Harmony prefix that replaces the game's infested-hideout count for a bandit clan; it always sets
 * the result itself and returns false, so the original method body is skipped.
 */
using System.Linq;
using HarmonyLib;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors;

namespace ArmsDealer.HookPatch
{
    [HarmonyPatch(typeof(BanditSpawnCampaignBehavior), "GetInfestedHideoutCount")]
    internal static class BanditSpawnCampaignBehaviorPatch
    {
        /// <summary>
        /// Counts hideouts that are infested, whose map faction is this clan and whose settlement
        /// shares the clan's culture; a null clan or culture yields 0.
        /// </summary>
        private static bool Prefix(Clan banditFaction, ref int __result)
        {
            // Check if the faction or culture is null
            if (banditFaction?.Culture == null)
            {
                __result = 0;
                
                return false;
            }

            // Calculate the number of infested hideouts
            __result = Hideout.All.Count(hideout => 
                hideout?.Settlement?.Culture == banditFaction.Culture &&
                hideout.IsInfested &&
                hideout.MapFaction == banditFaction);

            return false;
        }
    }
}
