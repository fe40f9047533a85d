/*
 * Adds a dialogue branch in which the player, as ruler of a kingdom, persuades a lord from a
 * non-ruling clan of another kingdom to bring that clan over. Choosing "Join us" prices the lord
 * in gold and records whether the player can pay. The lord's reply then offers a fief route, a
 * gold route or a return to the diplomacy menu. The fief route and a paid gold route both lead to
 * a state where the player either joins the clan by fief count alone or pays influence, after
 * which ChangeKingdomAction moves the clan. The fields costThings and isSuccess carry values
 * between these steps, so each consequence relies on earlier lines having run.
 */
using System.Linq;
using ArmsDealer.Utils;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace ArmsDealer.Diplomacy
{
    class BetrayLord : IDiplomacy
    {
        //控制投敌对话说服是否成功
        bool isSuccess = false;
        //对话中需花费的金钱或影响力
        int costThings = 0;
        /// <summary>
        /// Each construction adds this instance to LogicArms.instance.diplomacies, so creating it
        /// twice registers it twice.
        /// </summary>
        public BetrayLord()
        {
            LogicArms.instance.diplomacies.Add(this);
        }
        /// <summary>
        /// Only forwards to BetrayConversationStart, which registers every line of the branch on
        /// the given starter.
        /// </summary>
        public void AddChat(CampaignGameStarter campaignGameStarter)
        {
            BetrayConversationStart(campaignGameStarter);
        }
        /// <summary>
        /// The player's clan must rule a kingdom, and the lord's clan must belong to another
        /// kingdom without ruling it. That clan must not carry either neutral clan name, and the
        /// lord must not be a possible companion.
        /// </summary>
        private bool BetrayCondition()
        {
            return Hero.MainHero != null && Hero.MainHero.Clan != null &&
                   Hero.MainHero.Clan.Kingdom != null && Hero.MainHero.Clan.Kingdom.RulingClan == Clan.PlayerClan &&
                   Hero.OneToOneConversationHero.Clan != null
                   && Hero.OneToOneConversationHero.Clan.Kingdom != Hero.MainHero.Clan.Kingdom &&
                   Hero.OneToOneConversationHero.Clan.Kingdom != null && Hero.MainHero.Clan.Kingdom.IsKingdomFaction
                   && !Hero.OneToOneConversationHero.Clan.Name.ToString().Equals("中立")
                   && !Hero.OneToOneConversationHero.CanBeCompanion &&
                   !Hero.OneToOneConversationHero.Clan.Name.ToString().Equals("Neutral")
                   && !(Hero.OneToOneConversationHero.Clan.Kingdom.RulingClan ==
                   (Hero.OneToOneConversationHero.Clan));
        }    
        private void BetrayConversationStart(CampaignGameStarter campaignGameStarter)
        {
                      // Clickability of "Join us" is decided by BetrayClickableCondition_1. Its
                      // consequence prices the lord with LogicArms.instance.CalculateCost under
                      // the "Bride" key, compares the price with current gold into isSuccess, and
                      // fills AD_Betray_Money for the gold option's text.
                      campaignGameStarter.AddPlayerLine("force_betray", "diplomacy_choice_reply", "betray_1",
                "{=strBetray}Join us", BetrayCondition, () =>
                {
                    //获取当前对话的人物的char化
                    CharacterObject hero =
                        CharacterObject.Find(Hero.OneToOneConversationHero.StringId);
                    //char化的人物可能为空，必须判空
                    if (hero != null)
                    {      
                        //计算人物花费总和
                        costThings = (int) LogicArms.instance.CalculateCost(hero, "Bride");
                    }
                    else
                    {
                        // Fallback price when no CharacterObject matches the hero's StringId,
                        // which makes isSuccess false unless the player holds at least 100000
                        // gold.
                        costThings = 100000;
                    }
                    //决定说服是否成功
                    if (Hero.MainHero.Gold >= costThings)
                    {
                        // isSuccess is set on every attempt here. The success and fail replies to
                        // the gold option read it afterwards, and the success reply sets it back to
                        // false.
                        isSuccess = true;
                    }
                    else
                    {
                        isSuccess = false;
                    }
                    //动态改变对话内容
                    MBTextManager.SetTextVariable("AD_Betray_Money", costThings.ToString());
                }, 100, BetrayClickableCondition_1);            
            // Has no condition or consequence; it only moves the conversation to
            // force_betray_reply, where the three player choices below are offered.
            campaignGameStarter.AddDialogLine("force_betray_reply", "betray_1", "force_betray_reply",
                "{=strBetrayReply}", null, null);            
            // Sets costThings to the influence price: 80 per clan in the player's kingdom, divided
            // by the charm tier (charm/100, floored at 1). Example: charm 250 gives tier 2, and
            // with 10 clans the price is 80*10/2 = 400. Clickable only when
            // BetrayClickableCondition_2 passes.
            campaignGameStarter.AddPlayerLine("force_betray_need_fiefs", "force_betray_reply", "force_betray_2",
                "{=strBetrayNeedFiefs}", null, () =>
                {
                    //获取玩家魅力的等级（最小为1）
                    int tmp = Hero.MainHero.GetSkillValue(DefaultSkills.Charm) / 100;
                    // Below 100 charm the integer division gives 0, and clamping to 1 keeps the
                    // price formula from dividing by zero.
                    if (tmp < 1)
                    {
                        tmp = 1;
                    }
                    //计算消耗的影响力
                    costThings = 80 * Hero.MainHero.Clan.Kingdom.Clans.Count / tmp;
                    MBTextManager.SetTextVariable("AD_Betray_Influence", costThings.ToString());
                }, 100, BetrayClickableCondition_2);            
            // Leads to force_betray_2_reply, the state where the final join choices are offered.
            campaignGameStarter.AddDialogLine("force_betray_2_reply", "force_betray_2", "force_betray_2_reply",
                "{=strBetrayNeedFiefsSuccess}", null, null);            
            // Gated by BetrayClickableCondition_3. Gold goes to the lord only when the player
            // still holds costThings; then costThings is replaced by the influence price from the
            // fief route's formula, so later influence checks use it. When gold is short nothing
            // changes and costThings keeps the gold price.
            campaignGameStarter.AddPlayerLine("force_betray_Not_Enough_fiefs", "force_betray_reply",
                "force_betray_spend_money", "{=strBetraySpendMoney}{AD_Betray_Money}{GOLD_ICON}", null,
                () =>
                {                    
                    if (Hero.MainHero.Gold >= costThings)
                    {                        
                        GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, Hero.OneToOneConversationHero, costThings);
                        //获取玩家魅力的等级（最小为1）
                        int tmp = Hero.MainHero.GetSkillValue(DefaultSkills.Charm) / 100;
                        if (tmp < 1)
                        {
                            tmp = 1;
                        }
                        //计算消耗的影响力
                        costThings = 80 * (Hero.MainHero.Clan.Kingdom.Clans.Count) / tmp;
                        MBTextManager.SetTextVariable("AD_Betray_Influence", costThings.ToString());
                    }
                }, 100, BetrayClickableCondition_3);            
            // Chosen when isSuccess from "Join us" is true, and leads on to the same join choices
            // as the fief route.
            campaignGameStarter.AddDialogLine("force_betray_spend_money_success", "force_betray_spend_money",
                "force_betray_2_reply",
                "{=strBetrayNeedMoneySuccess}",
                () => { return isSuccess; }, () => { isSuccess = false; }, 100);            
            // Otherwise the lord refuses and the conversation falls back to lord_pretalk with no
            // payment made.
            campaignGameStarter.AddDialogLine("force_betray_spend_money_fail", "force_betray_spend_money",
                "lord_pretalk",
                "{=strBetrayNeedMoneyFail}", 
                () => { return !isSuccess; }, null,100);            
            // Leaves the branch for the diplomacy menu without spending anything.
            campaignGameStarter.AddPlayerLine("betray_resume_2", "force_betray_reply", "diplomacy_choice_1",
                "{=adMenuResume}Resume", null, null, 100);            
            // Free join, clickable only when BetrayClickableCondition_2 passes. It moves the
            // lord's whole clan into the player's kingdom, then calls NewEvents.instance.GetClans
            // so that call runs after the transfer.
            campaignGameStarter.AddPlayerLine("force_betray_less_fiefs", "force_betray_2_reply", "lord_pretalk",
                "{=strBetrayLessFiefs}", null, () =>
                {
                    ChangeKingdomAction.ApplyByJoinToKingdom(Hero.OneToOneConversationHero.Clan,
                        Hero.MainHero.Clan.Kingdom, true);
                    NewEvents.instance.GetClans();
                }, 100, BetrayClickableCondition_2);            
            campaignGameStarter.AddDialogLine("force_betray_3_reply", "force_betray_3", "force_betray_3_reply",
                "{=strBetrayLessFiefsSuccess}", null, null);            
            // Influence is taken only when the player clan holds at least costThings, but the
            // transfer, GetClans and the cost message run either way. BetrayClickableCondition_4
            // makes the line unclickable while influence is below costThings.
            campaignGameStarter.AddPlayerLine("force_betray_Not_Less_fiefs", "force_betray_2_reply",
                "force_betray_spend_influence", "{=strBetraySpendInfluence}{AD_Betray_Influence}{INFLUENCE_ICON}",
                null, () =>
                {
                    if (Hero.MainHero.Clan.Influence >= costThings)
                    {
                        Hero.MainHero.Clan.Influence -= costThings;
                    }
                    ChangeKingdomAction.ApplyByJoinToKingdom(Hero.OneToOneConversationHero.Clan,
                        Hero.MainHero.Clan.Kingdom, true);
                    NewEvents.instance.GetClans();
                    ADInfo.Display("{=strCostInfluence}", costThings.ToString());
                }, 100, BetrayClickableCondition_4);            
            // Closes the influence route and returns to lord_pretalk after the clan has joined.
            campaignGameStarter.AddDialogLine("force_betray_spend_money_success", "force_betray_spend_influence",
                "lord_pretalk",
                "{=strBetraySpendInfluenceSuccess}", null, null, 100);            
            // Same exit to the diplomacy menu, offered from the final choice state.
            campaignGameStarter.AddPlayerLine("betray_resume_3", "force_betray_2_reply", "diplomacy_choice_1",
                "{=adMenuResume}Resume", null, null, 100);
        }
        /// <summary>
        /// Relation with the player must reach LogicArms.realtionToBetray and player clan renown
        /// must reach LogicArms.renownToBetray. Relation is checked first, so its explanation wins
        /// when both fail.
        /// </summary>
        private bool BetrayClickableCondition_1(out TextObject explanation)
        {
            explanation = TextObject.Empty;
            //若玩家好感度不足则不能劝其投奔
            if (Hero.OneToOneConversationHero.GetRelationWithPlayer() < LogicArms.realtionToBetray)
            {
                MBTextManager.SetTextVariable("AD_Betray_Need_Relation", LogicArms.realtionToBetray);
                explanation = new TextObject(
                    "{=strBetrayNotEnoughRelation}{AD_Betray_Need_Relation}Not Enough Relation(less than 50)");
                return false;
            }
            //若玩家声望小于500则不能劝其投奔
            if (Clan.PlayerClan.Renown >= LogicArms.renownToBetray)
            {
                return true;
            }
            // Shows the missing renown; for example, a requirement of 500 with renown 320 shows
            // 180.
            MBTextManager.SetTextVariable("AD_Not_Enough_Renown", LogicArms.renownToBetray - Clan.PlayerClan.Renown);
            explanation = new TextObject(
                "{=strNotEnoughRenown}{AD_Not_Enough_Renown}Not Enough Renown");
            return false;
        }
        /// <summary>
        /// Shared by the fief option and the free join. The player's kingdom must have more
        /// settlements than five per clan in it; for example, with 4 clans it needs at least 21.
        /// </summary>
        private bool BetrayClickableCondition_2(out TextObject explanation)
        {
            explanation = TextObject.Empty;
            //若玩家领地数量不满足需求则不能劝其投奔
            int tmp = !(Clan.PlayerClan.Kingdom != null)
                ? Clan.PlayerClan.Settlements.Count()
                : Clan.PlayerClan.Kingdom.Settlements.Count();
            if (tmp > 5 * Clan.PlayerClan.Kingdom.Clans.Count)
            {
                return true;
            }
            MBTextManager.SetTextVariable("AD_Betray_Need_Fiefs", 8 * Clan.PlayerClan.Kingdom.Clans.Count);
            explanation = new TextObject(
                "{=strBetrayNotEnoughFiefs}{AD_Betray_Need_Fiefs}Not Enough Fiefs");
            return false;
        }
        /// <summary>
        /// Player clan influence must be at least 90 per clan in its kingdom. For example, 6 clans
        /// need 540, so with 400 influence the explanation shows 140.
        /// </summary>
        private bool BetrayClickableCondition_3(out TextObject explanation)
        {
            explanation = TextObject.Empty;
            //若玩家影响力不足则不能劝其投奔
            if (!(Clan.PlayerClan.Influence < 90 * Hero.MainHero.Clan.Kingdom.Clans.Count))
            {
                return true;
            }
            MBTextManager.SetTextVariable("AD_Not_Enough_Influence",
                (int) (90 * Hero.MainHero.Clan.Kingdom.Clans.Count - Clan.PlayerClan.Influence));
            explanation = new TextObject(
                "{=strNotEnoughInfluence}{AD_Not_Enough_Influence}{INFLUENCE_ICON}Not Enough Influence");
            return false;
        }
        /// <summary>
        /// Compares influence with costThings, which at this point holds the influence price set by
        /// the fief or gold option.
        /// </summary>
        private bool BetrayClickableCondition_4(out TextObject explanation)
        {
            explanation = TextObject.Empty;
            //若玩家影响力不足则不能劝其投奔
            if (!(Clan.PlayerClan.Influence < costThings))
            {
                return true;
            }
            // The shortfall is cast to int, so a fractional influence gap is truncated in the
            // shown number.
            MBTextManager.SetTextVariable("AD_Not_Enough_Influence", (int) (costThings - Clan.PlayerClan.Influence));
            explanation = new TextObject(
                "{=strNotEnoughInfluence}{AD_Not_Enough_Influence}{INFLUENCE_ICON}Not Enough Influence");
            return false;
        }
    }
}
