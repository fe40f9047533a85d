/*
 * Party speed model that scales the main party's final speed by troopSpeedRate and shows the
 * difference as an ArmsDealer entry. Under the wind state, each call sets the rate to 1.3 and
 * TroopMorale's change to −3.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.GameComponents.Map;
using static ArmsDealer.CommonUtil;

namespace ArmsDealer 
{
    /// <summary>
    /// Troops' movement rate
    /// </summary>
    public class TroopSpeed : DefaultPartySpeedCalculatingModel 
    {
        public static TroopSpeed instance;
        public float troopSpeedRate;

        public TroopSpeed() 
        {
            instance = this;
            this.troopSpeedRate = 1;
        }


        public override float CalculateFinalSpeed(MobileParty mobileParty, float baseSpeed, StatExplainer explanation) 
        {
            var resultSpeed = new ExplainedNumber(base.CalculateFinalSpeed(mobileParty, baseSpeed, explanation), explanation);
            // Runs for any party, and TroopMorale.instance must already exist when it does.
            if ((int)TroopState.wind == CommonUtil.instance.normalState) 
            {
                this.troopSpeedRate = CommonUtil.changeSpeedRate;
                TroopMorale.instance.moraleChange = -CommonUtil.changeMoraleNum;
            }
            if (mobileParty.IsMainParty) 
            {
                // Adding result × (rate − 1) multiplies the speed by rate. Base 5.0 with rate 1.3
                // adds 1.5 for 6.5, rate 0.7 subtracts 1.5 for 3.5, and rate 1 adds nothing.
                float speedTimes = resultSpeed.ResultNumber * (this.troopSpeedRate - 1);
                TaleWorlds.Localization.TextObject text = new TaleWorlds.Localization.TextObject("{=strMilitary}ArmsDealer");
                resultSpeed.Add(speedTimes, text);
            }
            return resultSpeed.ResultNumber;
        }
    }
}
