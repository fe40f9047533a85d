/*
 * Keeps the player's kingdom from losing clans while allowBetray is false, and runs three other
 * campaign-event helpers. GetClans snapshots the kingdom's clans into myClans; the hourly
 * DailyThings rejoins any snapshot clan missing from the kingdom when the player rules it, and
 * re-enables betrayal once player influence drops below zero. IgnoreKickedClan removes expelled
 * clans from the snapshot so they are not pulled back. Alarm reports sieges and raids on player
 * settlements, and FixEscapeWithNewEquiment caps five combat skills of player clan heroes at each
 * battle start. The static instance holds the most recently constructed object.
 */
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Election;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace ArmsDealer
{
    public class NewEvents
    {
        /// <summary>
        /// Snapshot of clans to protect. It grows only through GetClans and shrinks only through
        /// IgnoreKickedClan.
        /// </summary>
        private List<Clan> myClans = new List<Clan>();
        /// <summary>
        /// Set at construction, so the first Alarm report waits until more than six hours have
        /// passed.
        /// </summary>
        private CampaignTime showTime;

        public static NewEvents instance;

        /// <summary>
        /// DailyThings and IgnoreKickedClan act only while this is false; this class only ever sets
        /// it back to true. It is saved through MainDialogCampaignBehavior.SyncData.
        /// </summary>
        public bool allowBetray;


        public NewEvents()
        {
            instance = this;
            allowBetray = true;
            showTime = CampaignTime.Now;
        }

        public void GetClans()
        {
            // With no main hero, clan or kingdom, the snapshot is left unchanged. The Contains
            // check keeps a clan from being listed twice, so repeated calls only add newly joined
            // clans.
            try
            {
                if (Hero.MainHero != null && Hero.MainHero.Clan != null && Hero.MainHero.Clan.Kingdom != null)
                {
                    foreach (var clan in Hero.MainHero.Clan.Kingdom.Clans)
                    {
                        if (!myClans.Contains(clan))
                        {
                            myClans.Add(clan);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                InformationManager.DisplayMessage(new InformationMessage("FatalError in GetClan()" + ex.ToString(), new Color(255, 0, 0, 1)));
            }
        }

        public void DailyThings()
        {
            try
            {
                if (!allowBetray)
                {
                    // Protection applies only while the player's clan rules its kingdom. Example:
                    // the snapshot holds 8 clans and the kingdom now has 7, so the loop finds the
                    // missing clan in the private _clans list and rejoins it. GetClans then adds
                    // any clans that joined since. If one clan left and another joined, the counts
                    // match and nothing is rejoined.
                    if (Hero.MainHero.Clan.Kingdom != null && Hero.MainHero.Clan.Kingdom.RulingClan == Clan.PlayerClan)
                    {
                        if (Hero.MainHero.Clan.Kingdom.Clans.Count < myClans.Count)
                        {
                            foreach (var clan in myClans)
                            {
                                // The private list is read again on each iteration, so a clan
                                // rejoined earlier in the loop already counts as present.
                                var clans = (List<Clan>)LogicArms.GetNotPublicVar(Hero.MainHero.Clan.Kingdom, "_clans");
                                if (!clans.Contains(clan))
                                {
                                    ChangeKingdomAction.ApplyByJoinToKingdom(clan, Hero.MainHero.Clan.Kingdom, true);
                                }
                            }
                        }
                        GetClans();
                    }
                    // Negative influence ends the protection; the player sees a message and clans
                    // can leave from then on.
                    if (Clan.PlayerClan.Influence < 0)
                    {
                        allowBetray = true;
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=strBelowZeroInfluence}Not Enough Influence").ToString(), new Color(72, 61, 139, 1)));
                    }
                }
            }
            catch (Exception ex)
            {
                InformationManager.DisplayMessage(new InformationMessage("FatalError in DailyThings" + ex.ToString(), new Color(255, 0, 0, 1)));
            }
        }


        public void IgnoreKickedClan(KingdomDecision kingdomDecision, DecisionOutcome outcome, bool isPlayerInvolved)
        {
            try
            {
                if (!allowBetray)
                {
                    // Acts only after an expulsion has already shrunk the kingdom below the
                    // snapshot. Dropping the expelled clan from myClans stops DailyThings from
                    // pulling it back. Exceptions here are discarded without a message.
                    if (kingdomDecision.Kingdom.RulingClan == Clan.PlayerClan)
                    {
                        if (myClans.Count > Hero.MainHero.Clan.Kingdom.Clans.Count)
                        {
                            if (kingdomDecision is ExpelClanFromKingdomDecision)
                            {
                                var kickedClan = (kingdomDecision as ExpelClanFromKingdomDecision).ClanToExpel;
                                myClans.Remove(kickedClan);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void FixEscapeWithNewEquiment(PartyBase attackerParty, PartyBase defenderParty, object subject, bool showNotification)
        {
            try
            {
                // Runs at the start of every battle, whichever parties fight. A hero found in both
                // Companions and Heroes is capped twice with the same result; the main hero is
                // never capped.
                foreach (var hero in Clan.PlayerClan.Companions)
                {
                    if (hero != null && hero.IsAlive)
                    {
                        SetMaxSkillLevel(hero);

                    }
                }
                foreach (var hero in Clan.PlayerClan.Heroes)
                {
                    if (hero != null && hero.IsAlive && hero != Hero.MainHero)
                    {
                        SetMaxSkillLevel(hero);
                    }

                }

            }
            catch (Exception ex)
            {
                InformationManager.DisplayMessage(new InformationMessage("FatalError in FixEscapeWithNewEquiment" + ex.ToString(), new Color(255, 0, 0, 1)));
            }
        }

        public void Alarm()
        {
            // Because the check is "<= 6" on an hourly tick, a report pass runs only once more
            // than six hours have elapsed. For example, a pass at hour 0 is followed by the next
            // at hour 7.
            if (showTime.ElapsedHoursUntilNow <= 6)
            {
                return;
            }
            showTime = CampaignTime.Now;
            foreach (Settlement item in Clan.PlayerClan.Settlements)
            {
                // Each settlement has its own try block, so an error on one settlement still lets
                // the others be reported.
                try
                {
                    if (item.IsUnderSiege)
                    {
                        if (item.SiegeEvent != null && item.SiegeEvent.BesiegerCamp != null)
                        {
                            ShowAttackInformation(item.SiegeEvent.BesiegerCamp.BesiegerParty, true, item);
                        }
                    }
                    else if (item.IsUnderRaid)
                    {
                        ShowAttackInformation(item.LastAttackerParty, false, item);

                    }
                }
                catch (Exception ex)
                {
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("Fatal Error in alarm" + ex.ToString()).ToString(), Colors.Green));
                }
            }
        }

        /// <summary>
        /// Assembles a Chinese alert: kingdom name, then the army leader's name or the party name,
        /// then the verb for besieging or raiding, then the settlement. For a village, nearText
        /// names the player settlement whose BoundVillages contains it; if several match, the last
        /// one wins. The text is shown both as quick information and as a red log message.
        /// </summary>
        private void ShowAttackInformation(MobileParty party, bool isTownOrCastle, Settlement settlement)
        {
            string str = string.Empty;
            string actionText = string.Empty;
            string nearText = string.Empty;
            if (isTownOrCastle)
            {
                actionText = "围攻";
            }
            else
            {
                actionText = "洗劫";
                foreach (Settlement item in Clan.PlayerClan.Settlements)
                {
                    if (item.BoundVillages.Contains(settlement.Village))
                    {
                        nearText = "村庄 位于" + item.Name + "附近";
                    }
                }
            }
            if (party != null)
            {
                str = party.LeaderHero.Clan.Kingdom.Name.ToString();
            }
            // 军团

            if (party.Army != null)
            {
                str = str + party.LeaderHero.Name.ToString() + "的军团 ";
            }
            else
            {
                str = str + party.Name.ToString() + " ";
            }
            str = str + "正在" + actionText + "你的 " + settlement.Name.ToString() + nearText;
            TextObject textObject = new TextObject(str);
            InformationManager.AddQuickInformation(textObject, 0, null, "");
            InformationManager.DisplayMessage(new InformationMessage(str, Colors.Red));
        }

        public void SetMaxSkillLevel(Hero hero)
        {

            // Reads the hero's private developer through reflection; if it is null, no skill is
            // changed.
            var heroDeveloper = (HeroDeveloper)LogicArms.GetNotPublicVar(hero, "_heroDeveloper");
            if (heroDeveloper != null)
            {
                // For Bow, Crossbow, OneHanded, TwoHanded and Riding, a value above
                // LogicArms.maxSkillLevel is lowered to the cap, and the developer's stored XP for
                // that skill is set to the XP required for the capped level. For example, with a
                // cap of 250 and Bow at 280, Bow becomes 250 and its XP becomes the requirement
                // for level 250. Skills at or below the cap are untouched.
                if (hero.GetSkillValue(DefaultSkills.Bow) > LogicArms.maxSkillLevel)
                {
                    hero.SetSkillValue(DefaultSkills.Bow, LogicArms.maxSkillLevel);
                    heroDeveloper.SetPropertyValue(DefaultSkills.Bow, Campaign.Current.Models.CharacterDevelopmentModel.GetXpRequiredForSkillLevel(hero.GetSkillValue(DefaultSkills.Bow)));
                }
                if (hero.GetSkillValue(DefaultSkills.Crossbow) > LogicArms.maxSkillLevel)
                {
                    hero.SetSkillValue(DefaultSkills.Crossbow, LogicArms.maxSkillLevel);
                    heroDeveloper.SetPropertyValue(DefaultSkills.Crossbow, Campaign.Current.Models.CharacterDevelopmentModel.GetXpRequiredForSkillLevel(hero.GetSkillValue(DefaultSkills.Crossbow)));
                }
                if (hero.GetSkillValue(DefaultSkills.OneHanded) > LogicArms.maxSkillLevel)
                {
                    hero.SetSkillValue(DefaultSkills.OneHanded, LogicArms.maxSkillLevel);
                    heroDeveloper.SetPropertyValue(DefaultSkills.OneHanded, Campaign.Current.Models.CharacterDevelopmentModel.GetXpRequiredForSkillLevel(hero.GetSkillValue(DefaultSkills.OneHanded)));
                }
                if (hero.GetSkillValue(DefaultSkills.TwoHanded) > LogicArms.maxSkillLevel)
                {
                    hero.SetSkillValue(DefaultSkills.TwoHanded, LogicArms.maxSkillLevel);
                    heroDeveloper.SetPropertyValue(DefaultSkills.TwoHanded, Campaign.Current.Models.CharacterDevelopmentModel.GetXpRequiredForSkillLevel(hero.GetSkillValue(DefaultSkills.TwoHanded)));
                }
                if (hero.GetSkillValue(DefaultSkills.Riding) > LogicArms.maxSkillLevel)
                {
                    hero.SetSkillValue(DefaultSkills.Riding, LogicArms.maxSkillLevel);
                    heroDeveloper.SetPropertyValue(DefaultSkills.Riding, Campaign.Current.Models.CharacterDevelopmentModel.GetXpRequiredForSkillLevel(hero.GetSkillValue(DefaultSkills.Riding)));
                }
            }
        }


    }
}
