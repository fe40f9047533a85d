/*
 * Party speed model that scales the main party's final speed by troopSpeedRate whenever LogicArms
 * has a normalState other than -1.
 */
using System;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.GameComponents.Map;
using TaleWorlds.Library;
using TaleWorlds.Localization;
namespace ArmsDealer
{
    public class TroopSpeedModel : DefaultPartySpeedCalculatingModel
    {
        public static TroopSpeedModel instance;
        public float troopSpeedRate;
        /// <summary>
        /// Publishes itself as instance so TroopMoraleModel can set troopSpeedRate; the rate starts
        /// at 1, which leaves speed unchanged.
        /// </summary>
        public TroopSpeedModel()
        {
            instance = this;
            troopSpeedRate = 1f;
        }
        public override float CalculateFinalSpeed(MobileParty mobileParty, float baseSpeed, StatExplainer explanation)
        {
            ExplainedNumber number = new ExplainedNumber(
                base.CalculateFinalSpeed(mobileParty, baseSpeed, explanation), explanation);
            // While normalState is the TroopState named wind, the rate comes from changeSpeedRate,
            // and the morale model's change is set to minus changeMoraleNum.
            if (LogicArms.instance != null && ((int)Enum.Parse(typeof(LogicArms.TroopState), "wind") == LogicArms.instance.normalState))
            {
                troopSpeedRate = LogicArms.changeSpeedRate;
                TroopMoraleModel.instance.moraleChange = -LogicArms.changeMoraleNum;
            }
            if (LogicArms.instance != null && mobileParty.IsMainParty && LogicArms.instance.normalState != -1)
            {
                // Adds speed times (rate - 1): speed 5 with rate 0.7 adds -1.5, giving 3.5, and
                // the default rate of 1 adds 0.
                float value = number.ResultNumber * (troopSpeedRate - 1);
                TextObject variable = new TextObject("{=strMilitary}ArmsDealer");
                number.Add(value, variable);
            }
            return number.ResultNumber;
        }
    }

}
