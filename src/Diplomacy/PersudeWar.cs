/*
 * Builds the persuade-to-war branch of a lord conversation, along with the chances and gold price
 * behind it. AddChat registers every line once. Picking a target kingdom runs
 * CalculateSuccessRate, which stores rates and cost in fields and publishes them as text variables
 * that later lines display. Each attempt rolls 0–100 against one of those rates and may call
 * DeclareWar. It then records the outcome in isSuccess for the shared reply lines and stamps
 * LogicArms.instance.timeToPersude, which StartPersudeWarCondition reads as a cooldown. When the
 * player rules the lord's kingdom, picking a target declares war at once instead.
 */
using System;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.Library;

namespace ArmsDealer.Diplomacy
{
    internal class PersudeWar : IDiplomacy
    {
        /// <summary>
        /// Written by each attempt's consequence and read by the two persude_war_2_reply
        /// conditions, so it carries one roll's result to the lord's answer; the success reply
        /// clears it again.
        /// </summary>
        bool isSuccess = false;
        /// <summary>
        /// Gold price of the money option: starts as the lord's gold, is scaled in
        /// CalculateSuccessRate, and the same value is checked in PersudeWarWithMoney and paid in
        /// the money consequence.
        /// </summary>
        int costThings = 0;
        /// <summary>
        /// Percent chances, compared against MBRandom.RandomFloatRanged(0, 100) when an attempt is
        /// made.
        /// </summary>
        int attributeSuccessRate = 0;
        float relationSuccessRate = 0;
        /// <summary>
        /// Target chosen in the kingdom list; null until a kingdom line's consequence runs, and
        /// both DeclareWar and CalculateSuccessRate dereference it.
        /// </summary>
        Kingdom prepareToWarKingdom = null;
        public PersudeWar()
        {
            LogicArms.instance.diplomacies.Add( this );
        }
        public void AddChat(CampaignGameStarter campaignGameStarter)
        {

            PersudeWarStart(campaignGameStarter);
        }

        public void DeclareWar()
        {
            // The lord's clan faction declares war on the faction of the target kingdom's leader.
            DeclareWarAction.Apply(Hero.OneToOneConversationHero.Clan.MapFaction, prepareToWarKingdom.Leader.MapFaction);
            MBTextManager.SetTextVariable("AD_Provocate_War_Kingdom", Hero.OneToOneConversationHero.Clan.Kingdom.Name.ToString(), false);
            MBTextManager.SetTextVariable("AD_War_Kingdom", prepareToWarKingdom.Name.ToString(), false);
            InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=strWarBegin}{AD_Provocate_War_Kingdom}{AD_War_Kingdom}").ToString()));
        }

        public bool IsAtWar()
        {
            // True as soon as any kingdom is at war with the lord's faction; this alone decides
            // whether the request is refused.
            foreach (Kingdom kingdom in Kingdom.All)
            {
                if (kingdom.IsAtWarWith(Hero.OneToOneConversationHero.Clan.MapFaction))
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsLord()
        {
            // Requires a clan inside a kingdom that is not the player's clan and whose name
            // matches neither of the two names compared; used as the visibility condition of the
            // opening line.
            return Hero.OneToOneConversationHero.Clan != null && Hero.OneToOneConversationHero.Clan.Kingdom != null 
                && Hero.OneToOneConversationHero.Clan != Clan.PlayerClan && !Hero.OneToOneConversationHero.Clan.Name.ToString().Equals("中立") && !Hero.OneToOneConversationHero.Clan.Name.ToString().Equals("Neutral");
        }

        public bool IsMyLord()
        {
            // True only when the lord serves the player's kingdom and the player's clan rules it.
            return Hero.OneToOneConversationHero.Clan.Kingdom == Clan.PlayerClan.Kingdom && Hero.MainHero.Clan == Clan.PlayerClan.Kingdom.RulingClan;
        }

        private void PersudeWarStart(CampaignGameStarter campaignGameStarter)
        {
            // Entry from diplomacy_choice_reply: shown when IsLord holds, and greyed out with an
            // explanation while StartPersudeWarCondition fails.
            campaignGameStarter.AddPlayerLine("persude_war", "diplomacy_choice_reply", "persude_war_1", "{=strPersudeWar}Persude War.", new ConversationSentence.OnConditionDelegate (IsLord), null, 100, new ConversationSentence.OnClickableConditionDelegate(StartPersudeWarCondition), null);

            // This reply and the refusal below use opposite IsAtWar results, so exactly one of
            // them answers.
            campaignGameStarter.AddDialogLine("persude_war_reply", "persude_war_1", "persude_war_reply", "{=strWarWithKingdom}", () =>
            {
                return !IsAtWar();
            }, null);

            campaignGameStarter.AddDialogLine("persude_war_refuse", "persude_war_1", "diplomacy_choice_1", "{=strWarWithKingdomRefuse}", IsAtWar, null);


            // One numbered line set per kingdom that exists when this runs; the index keeps line
            // ids and input tokens distinct.
            for (int i = 0; i < Kingdom.All.Count; i++)
            {
                Kingdom k = Kingdom.All.ElementAt(i);
                AddChoiceKingdom(campaignGameStarter, k, i);
            }
            campaignGameStarter.AddPlayerLine("persude_war_resume_1", "persude_war_reply", "diplomacy_choice_1", "{=adMenuResume}Resume", null, null);

            #region 尝试改变属性
            // Attribute attempt: with attributeSuccessRate 37, any roll from 0 to 37 declares war,
            // roughly a 37% chance.
            campaignGameStarter.AddPlayerLine("persude_war_2", "persude_war_kingdom", "persude_war_2_reply", "{=strTryAttribute}{AD_Attribute_Success_Rate}", null, () =>
            {
                if (MBRandom.RandomFloatRanged(0, 100) <= attributeSuccessRate)
                {
                    DeclareWar();
                    isSuccess = true;
                }
                else
                {
                    isSuccess = false;
                }
                // Success or failure, every attempt restarts the cooldown.
                LogicArms.instance.timeToPersude = CampaignTime.Now;
            });
            // These two outcome lines also answer the relation path's final options, which all
            // lead to persude_war_2_reply.
            campaignGameStarter.AddDialogLine("persude_war_2_reply", "persude_war_2_reply", "lord_pretalk", "{=strTrySuccess}", () => { return isSuccess; }, () => { isSuccess = false; LogicArms.instance.timeToPersude = CampaignTime.Now; });
            campaignGameStarter.AddDialogLine("persude_war_reply_fail", "persude_war_2_reply", "diplomacy_choice_1", "{=strTryFail}", () => { return !isSuccess; }, () => LogicArms.instance.timeToPersude = CampaignTime.Now);
            #endregion

            #region 尝试提高友好
            // Relation path, clickable only once the relation reaches realtionToPersudeWarNext.
            campaignGameStarter.AddPlayerLine("persude_war_3", "persude_war_kingdom", "persude_war_relation", "{=strTryRelation}", null, null, 100, new ConversationSentence.OnClickableConditionDelegate(PersudeWarWithRelation), null);
            campaignGameStarter.AddDialogLine("persude_war_3_reply", "persude_war_relation", "persude_war_relation_next", "{=strTryRelationNext}{AD_Prepare_War_Kingdom}{AD_Relation_Success_Rate}", null, null);
            campaignGameStarter.AddPlayerLine("persude_war_6", "persude_war_relation_next", "persude_war_relation_next_reply", "{=strGoOn}", null, null);
            campaignGameStarter.AddPlayerLine("persude_war_7", "persude_war_relation_next", "diplomacy_choice_1", "{=strAbandonTryRelationNext}", null, null);
            campaignGameStarter.AddDialogLine("persude_war_8", "persude_war_relation_next_reply", "persude_war_relation_final", "{=strFinalChoose}" , null, null);
            //最终选择
            campaignGameStarter.AddPlayerLine("persude_war_4_reply", "persude_war_relation_final", "persude_war_2_reply", "{=strNoMoreThings}{AD_Relation_Success_Rate}", null, () =>
            {
                // Plain final option, rolled against relationSuccessRate, which
                // CalculateSuccessRate keeps between 50 and 100.
                if (MBRandom.RandomFloatRanged(0, 100) <= relationSuccessRate)
                {
                    DeclareWar();
                    isSuccess = true;
                }
                else
                {
                    isSuccess = false;
                }
                // Passes the rounded-up relation minus 50; e.g. relation 62.3 gives 63 − 50 = 13.
                LogicArms.instance.ArmDealerChangeRelation(MathF.Ceiling(Hero.OneToOneConversationHero.GetRelationWithPlayer()) - 50 );
                LogicArms.instance.timeToPersude = CampaignTime.Now;
            });

            // Set once at setup as display values of the renown cost and the chance used below.
            MBTextManager.SetTextVariable("AD_Use_Renonwn", LogicArms.renownCost);
            MBTextManager.SetTextVariable("AD_Ex_Success_Rate", LogicArms.extraSuccessRate);
            // Gated by PersudeWarWithAllRelation. Rolls against extraSuccessRate, then passes 0 to
            // ArmDealerChangeRelation and deducts renownCost whatever the roll.
            campaignGameStarter.AddPlayerLine("persude_war_4", "persude_war_relation_final", "persude_war_2_reply", "{=strUseAllRelation}{AD_Use_Renonwn}{AD_Ex_Success_Rate}", null, () =>
            {
                if (MBRandom.RandomFloatRanged(0, 100) <= LogicArms.extraSuccessRate)
                {
                    DeclareWar();
                    isSuccess = true;
                }
                else
                {
                    isSuccess = false;
                }
                LogicArms.instance.ArmDealerChangeRelation(0);
                Clan.PlayerClan.Renown -= LogicArms.renownCost;
                LogicArms.instance.timeToPersude = CampaignTime.Now;
            }, 100, new ConversationSentence.OnClickableConditionDelegate(PersudeWarWithAllRelation), null);
            campaignGameStarter.AddPlayerLine("persude_war_5", "persude_war_relation_final", "persude_war_2_reply", "{=strAddMoreMoney}{AD_Cost_Money}{GOLD_ICON}{AD_Ex_Success_Rate}", null, () =>
            {
                if (MBRandom.RandomFloatRanged(0, 100) <= LogicArms.extraSuccessRate)
                {
                    DeclareWar();
                    isSuccess = true;
                }
                else
                {
                    isSuccess = false;
                }
                LogicArms.instance.timeToPersude = CampaignTime.Now;
                // The gold is paid after the roll on success and failure alike; costThings was
                // fixed when the target was chosen.
                GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, Hero.OneToOneConversationHero, costThings, false);
            }, 100, new ConversationSentence.OnClickableConditionDelegate(PersudeWarWithMoney), null);
            campaignGameStarter.AddPlayerLine("persude_war_resume_3", "persude_war_relation_final", "diplomacy_choice_1", "{=strAbandonPersude}...", null, null);

            #endregion

            campaignGameStarter.AddPlayerLine("persude_war_resume_2", "persude_war_kingdom", "diplomacy_choice_1", "{=strAbandonPersude}...", null, null);
        }

        /// <summary>
        /// Allows the renown option only with relation at least realtionToPersudeWarFinal and
        /// renown at least renownCost; the shortfall is shown, e.g. renown 80 against cost 100
        /// shows 20.
        /// </summary>
        private bool PersudeWarWithAllRelation(out TextObject explanation)
        {
            explanation = TextObject.Empty;
            if (Hero.OneToOneConversationHero.GetRelationWithPlayer() < LogicArms.realtionToPersudeWarFinal)
            {
                MBTextManager.SetTextVariable("AD_Persude_War_Start_Relation", LogicArms.realtionToPersudeWarFinal);
                explanation = new TextObject("{=strPersudeStartWarNotEnoughRelation}{AD_Persude_War_Start_Relation}Not Enough Relation");
                return false;
            }
            if (Clan.PlayerClan.Renown < LogicArms.renownCost)
            {
                MBTextManager.SetTextVariable("AD_Not_Enough_Renown", LogicArms.renownCost - Clan.PlayerClan.Renown);
                explanation = new TextObject("{=strNotEnoughRenown}{AD_Not_Enough_Renown}Not Enough Renown");
                return false;
            }
            return true;
        }

        private void AddChoiceKingdom(CampaignGameStarter campaignGameStarter, Kingdom kingdom, int index)
        {
            campaignGameStarter.AddPlayerLine("persude_kingdom_start" + index.ToString(), "persude_war_reply", "persude_kindom_" + index.ToString(), kingdom.Name.ToString(), () =>
            {
                // A target must differ from the player's and the lord's kingdoms and must not
                // already be at war with the lord's faction.
                return kingdom != Clan.PlayerClan.Kingdom && kingdom != Hero.OneToOneConversationHero.Clan.Kingdom && !kingdom.IsAtWarWith(Hero.OneToOneConversationHero.Clan.MapFaction);
            }, () =>
            {
                // Setting the target and computing rates here, before any later line is shown, is
                // what makes the displayed rates and costThings match this kingdom.
                prepareToWarKingdom = kingdom;
                CalculateSuccessRate();
            });

            campaignGameStarter.AddDialogLine("persude_kingdom_reply" + index.ToString(), "persude_kindom_" + index.ToString(), "persude_war_kingdom", "{=strWhyWarWithKingdom}", () =>
            {
                return !IsMyLord();
            }, null);

            // IsMyLord is the exact opposite of the previous condition, so the player ruling the
            // lord's kingdom skips persuasion and declares war directly.
            campaignGameStarter.AddDialogLine("declare_war" + index.ToString(), "persude_kindom_" + index.ToString(), "lord_pretalk", "{=strDeclareWar}Declare War", IsMyLord, () => {
                DeclareWar();
            });
        }

        /// <summary>
        /// Computes all three numbers for the current lord and target and publishes them as text
        /// variables for the following lines.
        /// </summary>
        private void CalculateSuccessRate()
        {
            costThings = Hero.OneToOneConversationHero.Gold;
            attributeSuccessRate = Hero.MainHero.GetAttributeValue(CharacterAttributesEnum.Intelligence) * 3;
            attributeSuccessRate += Hero.MainHero.GetAttributeValue(CharacterAttributesEnum.Social) * 3;
            attributeSuccessRate += Hero.MainHero.GetSkillValue(DefaultSkills.Charm) / 15;
            // E.g. Intelligence 5, Social 4, Charm 150 gives 15 + 12 + 10 = 37; the result is
            // capped at 80.
            attributeSuccessRate = (int)MathF.Clamp(attributeSuccessRate, 0, 80);
            MBTextManager.SetTextVariable("AD_Attribute_Success_Rate", attributeSuccessRate);
            MBTextManager.SetTextVariable("AD_Prepare_War_Kingdom", prepareToWarKingdom.Name.ToString());

            relationSuccessRate = 20;
            relationSuccessRate += (int)Hero.OneToOneConversationHero.GetRelationWithPlayer() - 50;
            // Integer division: relation 60 multiplies the gold by (100 − 60) / 10 = 4, while
            // relation 95 gives 5 / 10 = 0, leaving the later minimum clamp to set the price.
            costThings *= (100 - (int)Hero.OneToOneConversationHero.GetRelationWithPlayer()) / 10;
            if (Hero.OneToOneConversationHero.GetTraitLevel(DefaultTraits.Fighter) > 0 || Hero.OneToOneConversationHero.GetTraitLevel(DefaultTraits.Valor) > 0)
            {
                relationSuccessRate += Hero.MainHero.GetAttributeValue(CharacterAttributesEnum.Vigor) * 4;
            }
            // The break limits this bonus to +20 however many such heroes share the player's
            // party.
            foreach (var hero in Clan.PlayerClan.Heroes)
            {
                if (hero != null && hero.PartyBelongedTo == Hero.MainHero.PartyBelongedTo && (hero.GetTraitLevel(DefaultTraits.Honor) > 0 || hero.GetTraitLevel(DefaultTraits.Valor) > 0))
                {
                    relationSuccessRate += 20;
                    break;
                }
            }
            int mystrength = (int)Hero.OneToOneConversationHero.Clan.Kingdom.TotalStrength;
            int kingdomStrength = (int)prepareToWarKingdom.TotalStrength;
            // Only the first matching band applies. E.g. rate 30 and cost 40000 against a target
            // 1.6 times as strong become 20 and 60000.
            if (kingdomStrength > mystrength * 2)
            {
                relationSuccessRate /= 2;
                costThings *= 2;
            }
            else if(kingdomStrength > mystrength * 1.5)
            {
                relationSuccessRate /= 1.5f;
                costThings = (int)(costThings * 1.5f);
            }
            else if(kingdomStrength > mystrength)
            {
                relationSuccessRate /= 1.2f;
                costThings = (int)(costThings * 1.2f);
            }
            // The lower bound of 50 lifts low results, so the 20 from the example above is shown
            // and rolled as 50.
            relationSuccessRate = MathF.Clamp(relationSuccessRate, 50, 100);
            MBTextManager.SetTextVariable("AD_Relation_Success_Rate", relationSuccessRate);

            costThings = (int)MathF.Clamp(costThings, LogicArms.minMoney, LogicArms.maxMoney);
            MBTextManager.SetTextVariable("AD_Cost_Money", costThings.ToString(), false);
        }

        /// <summary>
        /// Blocks the opening line below realtionToPersudeWarStart relation and during the cooldown
        /// after the last attempt.
        /// </summary>
        private bool StartPersudeWarCondition(out TextObject explanation)
        {
            explanation = TextObject.Empty;
            if (Hero.OneToOneConversationHero.GetRelationWithPlayer() < LogicArms.realtionToPersudeWarStart)
            {
                MBTextManager.SetTextVariable("AD_Persude_War_Start_Relation", LogicArms.realtionToPersudeWarStart);
                explanation = new TextObject("{=strPersudeStartWarNotEnoughRelation}{AD_Persude_War_Start_Relation}Not Enough Relation(less than 20)");
                return false;
            }
            // A negative elapsed time means the stamp lies in the future, and the option is
            // allowed.
            if (LogicArms.instance.timeToPersude.ElapsedHoursUntilNow < 0)
            {
                return true;
            }
            // Hours are truncated before comparing: with a cooldown of 24 and 10.7 hours elapsed,
            // 10 < 24 and 14 hours remain.
            if ((int)LogicArms.instance.timeToPersude.ElapsedHoursUntilNow < LogicArms.cooldownPersudeTime && LogicArms.instance.timeToPersude.ElapsedHoursUntilNow >= 0)
            {
                MBTextManager.SetTextVariable("AD_Remain_hours", LogicArms.cooldownPersudeTime - (int)LogicArms.instance.timeToPersude.ElapsedHoursUntilNow);
                explanation = new TextObject("{=strRemainHours}{AD_Remain_hours}Cooling Down");
                return false;
            }
            return true;
        }

        private bool PersudeWarWithRelation(out TextObject explanation)
        {
            explanation = TextObject.Empty;
            if (Hero.OneToOneConversationHero.GetRelationWithPlayer() < LogicArms.realtionToPersudeWarNext)
            {
                MBTextManager.SetTextVariable("AD_Persude_War_Start_Relation", LogicArms.realtionToPersudeWarNext);
                explanation = new TextObject("{=strPersudeStartWarNotEnoughRelation}{AD_Persude_War_Start_Relation}Not Enough Relation");
                return false;
            }
            return true;
        }

        private bool PersudeWarWithMoney(out TextObject explanation)
        {
            explanation = TextObject.Empty;
            // Any positive Honor level refuses the bribe before gold is checked.
            if (Hero.OneToOneConversationHero.GetTraitLevel(DefaultTraits.Honor) > 0)
            {
                explanation = new TextObject("{=strPersudeWarHasHonor}No Money");
                return false;
            }
            if (Hero.MainHero.Gold < costThings)
            {
                MBTextManager.SetTextVariable("AD_Ex_Cost", costThings - Hero.MainHero.Gold);
                explanation = new TextObject("{=strNotEnoughMoney}{AD_Ex_Cost}Not Enough Money");
                return false;
            }
            return true;
        }

    }
}
