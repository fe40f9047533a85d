/*
 * Party morale model that adds a LogicArms-driven morale entry for the main party. It shares state
 * with TroopSpeedModel through each model's static instance.
 */
using System;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.GameComponents.Map;
using TaleWorlds.Library;
using TaleWorlds.CampaignSystem.SandBox.GameComponents.Party;
using TaleWorlds.Localization;

namespace ArmsDealer
{
    public class TroopMoraleModel : DefaultPartyMoraleModel
    {
        public static TroopMoraleModel instance;
        public float moraleChange;
        /// <summary>
        /// Publishes itself as instance. TroopSpeedModel writes moraleChange through it, and this
        /// model in turn writes TroopSpeedModel.instance.troopSpeedRate.
        /// </summary>
        public TroopMoraleModel()
        {
            instance = this;
            moraleChange = 0.0f;
        }
        public override float GetEffectivePartyMorale(MobileParty mobileParty, StatExplainer explanation = null)
        {
            ExplainedNumber number = new ExplainedNumber(
                base.GetEffectivePartyMorale(mobileParty, explanation), explanation);
            // While normalState equals the TroopState named forest, the speed rate is set to about
            // 0.7 and moraleChange to changeMoraleNum. The wind state in TroopSpeedModel sets
            // moraleChange to the negative of that instead.
            if (LogicArms.instance != null && ((int)Enum.Parse(typeof(LogicArms.TroopState), "forest") == LogicArms.instance.normalState))
            {
                TroopSpeedModel.instance.troopSpeedRate = 0.70000005f;
                moraleChange = LogicArms.changeMoraleNum;
            }
            if (LogicArms.instance != null && mobileParty.IsMainParty && LogicArms.instance.normalState != -1)
            {
                // The entry is added only for normalState 2 when morale is at least 20, or for
                // normalState 3 when morale is at most 80. For example, morale 15 in state 2 gets
                // nothing.
                if (((number.ResultNumber >= 20f && LogicArms.instance.normalState == 2) 
                    || (number.ResultNumber <= 80f && LogicArms.instance.normalState == 3)))
                {
                    TextObject variable = new TextObject("{=strMilitary}ArmsDealer");
                    number.Add(moraleChange, variable);
                }
            }
            return number.ResultNumber;
        }
    }

}
