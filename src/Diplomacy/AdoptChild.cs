/*
 * Adds an Adopt option to the diplomacy menu that moves the conversation hero into the player's
 * clan and makes the player, and a spouse if there is one, its parents. AdoptCondition decides
 * whether the option is shown at all. AdoptClickCondition decides whether it can be clicked and
 * returns the first unmet requirement as the explanation. Several requirements scale with
 * Hero.MainHero.Children.Count and tighten when ConfigManager's HasChildrenLimit is on, and the
 * required relation comes from LogicArms.realtionToAdopt. After the consequence, the NPC reply
 * leads to cheat_choice_reply.
 */
using Helpers;
using System;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using static TaleWorlds.CampaignSystem.Hero;
using ArmsDealer.Utils;
using static TaleWorlds.CampaignSystem.ConversationSentence;

namespace ArmsDealer.Diplomacy {
    class AdoptChild:IDiplomacy {
        public AdoptChild() {
            LogicArms.instance.diplomacies.Add(this);
        }


        public void AddChat(CampaignGameStarter campaignGameStarter) {
            AdoptConversationStart(campaignGameStarter);
        }

        /// <summary>
        /// Shown only for a hero aged 10 to 28 inclusive whose clan is not the player's, is not a
        /// minor faction, is not named with either neutral label, and is not led by that hero; the
        /// player must also have a clan.
        /// </summary>
        private bool AdoptCondition() {
            return Hero.MainHero != null && Hero.MainHero.Clan != null && Hero.OneToOneConversationHero.Clan !=null
            && Hero.OneToOneConversationHero.Clan != Clan.PlayerClan && Hero.OneToOneConversationHero.Age >= 10 && Hero.OneToOneConversationHero.Age <= 28
                && !Hero.OneToOneConversationHero.Clan.Name.ToString().Equals("中立")
                && !Hero.OneToOneConversationHero.Clan.Name.ToString().Equals("Neutral")        
            && !Hero.OneToOneConversationHero.Clan.IsMinorFaction
             && Hero.OneToOneConversationHero.Clan.Leader != Hero.OneToOneConversationHero
            && true;
        }

        private void AdoptConversationStart(CampaignGameStarter campaignGameStarter) {
            campaignGameStarter.AddPlayerLine(
                   id: "force_adopt",
                   input_token: "diplomacy_choice_reply",
                   output_token: "adopt_1",
                   inputText: "{=strAdopt}Adopt",
                   condition: AdoptCondition,
                   consequence: delegate
                   {
                       // Clan and culture are reassigned first, then the parent links follow the
                       // player's gender: a female player becomes Mother with her spouse as
                       // Father, a male player becomes Father with his spouse as Mother, and the
                       // other parent stays null when the player is unmarried.
                       Hero.OneToOneConversationHero.Clan = Hero.MainHero.Clan;
                       Hero.OneToOneConversationHero.Culture = Hero.MainHero.Culture;
                       bool HeroisfemaleStorySuitable = Hero.MainHero.IsFemale;
                       if (HeroisfemaleStorySuitable) {
                           Hero.OneToOneConversationHero.Mother = Hero.MainHero;
                           Hero.OneToOneConversationHero.Father = Hero.MainHero.Spouse == null ? null: Hero.MainHero.Spouse;
                       }
                       else {
                           Hero.OneToOneConversationHero.Father = Hero.MainHero;
                           Hero.OneToOneConversationHero.Mother = Hero.MainHero.Spouse == null ? null : Hero.MainHero.Spouse;
                       }
                       // If the hero is in a party, that party also switches to the player clan,
                       // and its map icon is flagged dirty so it is redrawn for the new clan.
                       if (Hero.OneToOneConversationHero.PartyBelongedTo != null) {
                           Hero.OneToOneConversationHero.PartyBelongedTo.ActualClan = Clan.PlayerClan;
                           Hero.OneToOneConversationHero.PartyBelongedTo.Party.Visuals.SetMapIconAsDirty();
                       }
                        // The child and parent titles are set as text variables before the info
                        // message and the reply text use them.
                        MBTextManager.SetTextVariable("AD_VALUE1",Hero.OneToOneConversationHero.IsFemale? "义女":"义子",false);
                       MBTextManager.SetTextVariable("AD_Player_Female", Hero.MainHero.IsFemale ? "义母" : "义父", false);
                       Utils.ADInfo.Display("{=strAdoptInfo}{AD_Player_Female}", Hero.OneToOneConversationHero.Name.ToString());
                   },
                   priority: 100,
                   AdoptClickCondition
                   );
            campaignGameStarter.AddDialogLine(
                id: "force_adopt_reply",
                input_token: "adopt_1",
                output_token: "cheat_choice_reply",
                text: "{=strAdoptReply}{AD_Player_Female}",
                 condition: null,
                 consequence: null);
        }

        private bool AdoptClickCondition(out TaleWorlds.Localization.TextObject explanation) {
            explanation = TextObject.Empty;
            // Influence cost per existing child plus one is 600 with the children limit on and 200
            // with it off.
            int adoptinfluence = 600;
            if (!ConfigManager.Instance.Config.HasChildrenLimit )
            {
                adoptinfluence = 200;
            }
                // The first failing check wins. With the limit on and two children, the player
                // needs Social of at least 5, Charm of at least 60 + 3 × 20 = 120 and influence of
                // at least 600 × 3 = 1800. With the limit off, only influence applies, at 200 × 3
                // = 600, and there is no cap of 8 children.
                if (ConfigManager.Instance.Config.HasChildrenLimit && Hero.MainHero.Children.Count >= 8) {
                explanation = new TextObject("{=strAdoptFull}Adopt Full");
                return false;
            }
            else if (Hero.OneToOneConversationHero.PartyBelongedTo != null && Hero.OneToOneConversationHero.PartyBelongedTo.Army != null) {
                explanation = new TextObject("{=strAdoptInArmy}Adopt In Army");
                return false;
            }
            else if (Hero.OneToOneConversationHero.Clan != null && Hero.OneToOneConversationHero.Clan.Kingdom != null 
                && Hero.OneToOneConversationHero.Clan.Kingdom.Ruler == Hero.OneToOneConversationHero) {
                explanation = new TextObject("{=strAdoptKing}Adopt King");
                return false;
            }
            else if (Hero.OneToOneConversationHero.Clan != null && Clan.PlayerClan.MapFaction.IsAtWarWith(Hero.OneToOneConversationHero.Clan.MapFaction)) {
                explanation = new TextObject("{=strAdoptAtWar}Is At War");
                return false;
            }
            else if (Hero.OneToOneConversationHero.GetRelationWithPlayer() < LogicArms.realtionToAdopt) {
                MBTextManager.SetTextVariable("AD_Adopt_Need_Relation", LogicArms.realtionToAdopt);
                explanation = new TextObject("{=strAdoptNotEnoughRelation}{AD_Adopt_Need_Relation}Not Enough Relation(less than 60)");
                return false;
            }
            else if (ConfigManager.Instance.Config.HasChildrenLimit && Hero.MainHero.GetAttributeValue(TaleWorlds.Core.CharacterAttributesEnum.Social) 
                    < (3 + Hero.MainHero.Children.Count)) {
                MBTextManager.SetTextVariable("AD_Adopt_Need_Social", 3+Hero.MainHero.Children.Count);
                explanation = new TextObject("{=strAdoptNotEnoughSocial}{AD_Adopt_Need_Social}Not Enough Social");
                return false;
            }
            else if (ConfigManager.Instance.Config.HasChildrenLimit && Hero.MainHero.GetSkillValue(DefaultSkills.Charm) < (60 + (Hero.MainHero.Children.Count + 1) * 20)) {
                MBTextManager.SetTextVariable("AD_Adopt_Need_Charm", 60 + (Hero.MainHero.Children.Count + 1) * 20);
                explanation = new TextObject("{=strAdoptNotEnoughCharm}{AD_Adopt_Need_Charm}Not Enough Charm");
                return false;
            }
            else if (Clan.PlayerClan.Influence < adoptinfluence * (Hero.MainHero.Children.Count + 1)) {
                MBTextManager.SetTextVariable("AD_Adopt_Need_Influence", adoptinfluence * (Hero.MainHero.Children.Count + 1));
                explanation = new TextObject("{=strAdoptNotEnoughInfluence}{AD_Adopt_Need_Influence}Not Enough Influence");
                return false;
            }
            else if (Clan.PlayerClan.Tier < 4) {
                MBTextManager.SetTextVariable("AD_Adopt_Need_ClanTier", 4);
                explanation = new TextObject("{=strAdoptNotEnoughClanTier}{AD_Adopt_Need_ClanTier}Not Enough ClanTier");
                return false;
            }

            return true;
        }
    }
}
