/*
 * Party morale model that starts from the default morale and, for the main party only, adds
 * moraleChange as an entry labelled ArmsDealer. It shares state with TroopSpeed: every morale
 * query under the forest state also sets TroopSpeed's speed rate.
 */
using TaleWorlds.CampaignSystem;
using static ArmsDealer.CommonUtil;

namespace ArmsDealer 
{
    /// <summary>
    /// Troops' morale change
    /// </summary>
    public class TroopMorale : TaleWorlds.CampaignSystem.SandBox.GameComponents.Party.DefaultPartyMoraleModel 
    {
        public static TroopMorale instance;
        public float moraleChange;

        public TroopMorale() 
        {
            instance = this;
            moraleChange = 0;
        }

        /// <summary>
        /// Get the effect value of the team's morale
        /// </summary>
        /// <param name="mobileParty"></param>
        /// <param name="explanation"></param>
        /// <returns></returns>
        public override float GetEffectivePartyMorale(MobileParty mobileParty, StatExplainer explanation = null) 
        {
            // Wrapping the base value in ExplainedNumber lets the extra amount appear in the
            // explanation when one is passed.
            var morale = new ExplainedNumber(base.GetEffectivePartyMorale(mobileParty, explanation), explanation);

            // Runs for every party queried, not only the main one, and sets the shared values
            // again on each call: rate 2 − 1.3 = 0.7 and morale +3.
            if ((int)TroopState.forest == CommonUtil.instance.normalState) 
            {
                TroopSpeed.instance.troopSpeedRate = 2f - CommonUtil.changeSpeedRate;
                this.moraleChange = CommonUtil.changeMoraleNum;
            }
            if (mobileParty.IsMainParty) 
            {
                // Example: under forest with base morale 50, 50 ≥ 20, so 3 is added to give 53;
                // below 20 nothing is added. State 4, which is outside TroopState, applies
                // moraleChange while morale is at most 80.
                if ((morale.ResultNumber >= 20 && CommonUtil.instance.normalState == (int)TroopState.forest) || (morale.ResultNumber <= 80 && CommonUtil.instance.normalState == 4)) 
                {
                    TaleWorlds.Localization.TextObject textObject = new TaleWorlds.Localization.TextObject("{=strMilitary}ArmsDealer");
                    morale.Add(moraleChange, textObject);
                }

            }
            return morale.ResultNumber;
        }
    }
}
