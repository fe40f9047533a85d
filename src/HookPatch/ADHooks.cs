/*
 * Harmony patches that change campaign and mission behavior. A postfix on the hideout menu init
 * swaps in a custom description for hideouts whose culture is "ad_bandit_blackflag". A prefix on
 * Mission.KillCheats turns the cheat back on the player whenever a certain NPC is in the mission.
 * Three prefixes on the diplomatic barter checks stop clans from leaving or defecting from a
 * kingdom that the player rules or leads, unless NewEvents.instance.allowBetray is set.
 */
using HarmonyLib;
using ArmsDealer.Utils;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors;
using TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors.BarterBehaviors;
using TaleWorlds.MountAndBlade;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;
using System;

namespace ArmsDealer.HookPatch
{
    #region 城市
    [HarmonyPatch(typeof(HideoutCampaignBehavior), "game_menu_hideout_place_on_init")]
    public class HideoutOnInit
    {
        /// <summary>
        /// Runs after the original init has set its text, so the variable set here overrides the
        /// default description. Outside a settlement, or in a settlement that is not a hideout, it
        /// does nothing.
        /// </summary>
        private static void Postfix( MenuCallbackArgs args)
        {
            if (Settlement.CurrentSettlement == null)
            {
                return;
            }
            if (!Settlement.CurrentSettlement.IsHideout)
            {
                return;
            }
            if (Settlement.CurrentSettlement.Culture.StringId.Equals("ad_bandit_blackflag"))
            {
                GameTexts.SetVariable("HIDEOUT_DESCRIPTION", "{=ad_black_hideout_description}You spy though the trees what seems to be a clearing in the forest with what appears to be the outlines of a camp.");
            }
        }
    }
    #endregion

    #region 任务
    [HarmonyPatch(typeof(Mission), "KillCheats")]
    public class KillCheatsHook
    {
        public static bool Prefix(bool __result, bool killAll, bool killEnemy, bool killHorse, bool killYourself)
        {
            // FindIndex returns -1 when no agent has a character with that id, which lets the
            // original cheat run.
            int index = TaleWorlds.Library.Extensions.FindIndex<Agent>(Mission.Current.Agents, (Agent l) => l.Character != null && l.Character.StringId == "lord_ad_npc_jianjiu");
            if (index >= 0)
            {
         
                    // Shows a green message, then kills the main agent instead of carrying out the
                    // requested cheat.
                    ADInfo.Display("剑九：艾夫斯将军？我也会啊",Colors.Green);
                 
                Mission.Current.KillAgentCheat(Agent.Main);
                __result = true;
                // Returning false makes Harmony skip the original KillCheats.
                return false;
            }
            __result = true;
            return true;
        }
    }



    #endregion

    #region 阴谋劝降
    /// <summary>
    /// 谈判劝降领主后领主会脱离主公家族/王国独立原因：判定所行使的派系领袖不是玩家
    /// </summary>
    [HarmonyPatch(typeof(DiplomaticBartersBehavior), "ConsiderClanLeaveAsMercenary")]
    public class ConsiderClanLeaveAsMercenary
    {
        public static bool Prefix( Clan clan)
        {
            // Kingdoms that are neither ruled by the player clan nor led by the main hero keep the
            // original behavior untouched.
            if (clan.Kingdom.RulingClan != Clan.PlayerClan && clan.Kingdom.MapFaction.Leader!=Hero.MainHero)
            {
                return true;
            }

            // The allowBetray flag lets the player's clans leave anyway; otherwise the original
            // is skipped and the clan stays.
            if (NewEvents.instance.allowBetray)
            {
                return true;
            }
            // Returning false skips the original method, so the clan stays in the player's
            // kingdom.
            return false;
        }
    }

    /// <summary>
    /// 谈判劝降领主后领主会脱离主公家族/王国独立原因：判定所行使的派系领袖不是玩家
    /// </summary>
    [HarmonyPatch(typeof(DiplomaticBartersBehavior), "ConsiderClanLeaveKingdom")]
    public class ConsiderClanLeaveKingdom
    {
        public static bool Prefix(Clan clan)
        {
            // Same rule as ConsiderClanLeaveAsMercenary: the player's kingdom is protected unless
            // allowBetray is set.
            if (clan.Kingdom.RulingClan != Clan.PlayerClan && clan.Kingdom.MapFaction.Leader != Hero.MainHero)
            {
                return true;
            }

            if (NewEvents.instance.allowBetray)
            {
                return true;
            }
            return false;
        }
    }

    [HarmonyPatch(typeof(DiplomaticBartersBehavior), "ConsiderDefection")]
    public class ConsiderDefection
    {
        public static bool Prefix(Clan clan1, Kingdom kingdom)
        {
            // Same rule as for leaving: defection out of the player's kingdom is blocked unless
            // allowBetray is set.
            if (clan1.Kingdom.RulingClan != Clan.PlayerClan && clan1.Kingdom.MapFaction.Leader != Hero.MainHero)
            {
                return true;
            }

            if (NewEvents.instance.allowBetray)
            {
                return true;
            }
            return false;
        }
    }
    #endregion

}
