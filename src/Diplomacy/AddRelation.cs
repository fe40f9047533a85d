/*
 * Sells relation with the current conversation partner for gold through a diplomacy option that
 * can be used again and again. CalculateMoneyCostToAddRelation stores a price in _cost, and
 * AddRelationClickCondition reads that price to enable or disable the option. The option's
 * consequence pays the price, raises relation, then recomputes _cost for the next purchase. The
 * constructor registers the instance in LogicArms.instance.diplomacies, so that singleton must
 * exist first.
 */
using System;
using ArmsDealer.Utils;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using static TaleWorlds.CampaignSystem.ConversationSentence;

namespace ArmsDealer.Diplomacy {
    class AddRelation:IDiplomacy {
        private int _cost;
        public int CostThings {
            get {
                return _cost;
            }
            set {
                _cost = value;
            }
        }
        public AddRelation() {
            LogicArms.instance.diplomacies.Add(this);
        }
        // 计算增加好感度的花费
        public void CalculateMoneyCostToAddRelation() {
            // Base price is 1000, or 1500 when the hero has both Gambler and Authoritarian above
            // zero, scaled by relation/10 with relation floored at 10: relation 35 gives 1000 ×
            // 3.5 = 3500, or 5250 with both traits, and any relation up to 10 keeps the base.
            int basicCost = 1000;
            if (Hero.OneToOneConversationHero.GetTraitLevel(DefaultTraits.Gambler) > 0
                && Hero.OneToOneConversationHero.GetTraitLevel(DefaultTraits.Authoritarian) > 0) {
                basicCost = (int)(basicCost *1.5f);
            }
            float heroRalation = Hero.OneToOneConversationHero.GetRelationWithPlayer()<=10 ? 10: Hero.OneToOneConversationHero.GetRelationWithPlayer();
            heroRalation = heroRalation / 10;


            basicCost = (int)(basicCost * heroRalation);
            _cost = basicCost;

        }
        /// <summary>
        /// Checks run in order: relation of 100 or more blocks first, then a gold shortfall against
        /// the stored _cost, shown through AD_Ex_Cost; _cost must already hold a computed price.
        /// </summary>
        private bool AddRelationClickCondition(out TaleWorlds.Localization.TextObject explanation) {
            explanation = TextObject.Empty;
            if (Hero.OneToOneConversationHero.GetRelationWithPlayer() >= 100) {
                explanation = new TextObject("{=strFullRelation}Full Relation");
                return false;
            }
            else if (Hero.MainHero.Gold < _cost) {
                MBTextManager.SetTextVariable("AD_Ex_Cost", _cost - Hero.MainHero.Gold);
                explanation = new TextObject("{=strNotEnoughMoney}{AD_Ex_Cost}Not Enough Money");
                return false;
            }
            return true;
        }
        public void AddChat(CampaignGameStarter campaignGameStarter) {
            MBTextManager.SetTextVariable("AD_Get_Relation", LogicArms.relationAdd);
            campaignGameStarter.AddPlayerLine(
             id: "armsdealer_te_relation",
             input_token: "diplomacy_choice_reply",
             output_token: "armsdealer_te_relation_1",
             inputText: "{=strCostMoneyToRelation}{AD_Money_Get_Relation}{GOLD_ICON}{AD_Get_Relation}Z1.",
             condition: null,
             consequence:
             delegate {
                 // Pays the price computed before this click, then recomputes _cost from the
                 // raised relation so the next click check and the displayed AD_Money_Get_Relation
                 // follow the new value.
                 GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, Hero.OneToOneConversationHero, _cost, false);
                 LogicArms.instance.ArmDealerChangeRelation(MathF.Ceiling(Hero.OneToOneConversationHero.GetRelationWithPlayer()) + LogicArms.relationAdd);
                 CalculateMoneyCostToAddRelation();
                 MBTextManager.SetTextVariable("AD_Money_Get_Relation", _cost);
             },
             priority: 100,
              AddRelationClickCondition
             );
            campaignGameStarter.AddDialogLine(
                id: "armsdealer_te_relation_reply",
                input_token: "armsdealer_te_relation_1",
                output_token: "diplomacy_choice_reply",
                text: "{=strAddRelationReply}",
                 condition: null,
                 consequence: null);

        }
    }
}
