using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;

namespace ArmsDealer.Utils
{
    public static class ADUtils
    {
        /// <summary>True when the text is a whole number that fits an int.</summary>
        public static bool IsInteger(string text)
        {
            return int.TryParse(text, out _);
        }

        /// <summary>The hero is placed in the settlement, as ADWandererBehavior places a story hero in its town.</summary>
        public static void HeroGoToSettlement(this Hero hero, Settlement settlement)
        {
            EnterSettlementAction.ApplyForCharacterOnly(hero, settlement);
        }

        /// <summary>LogicArms.SetNotPublicVar called on the object itself.</summary>
        public static object SetNotPublicVar(this object instance, string varName, object newVar)
        {
            return LogicArms.SetNotPublicVar(instance, varName, newVar);
        }
    }
}
