// Stand-in for the game's TaleWorlds.MountAndBlade, not the game's code: just what ArmsDealer calls.
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;

namespace TaleWorlds.MountAndBlade
{
    /// <summary>
    /// Ties a battle mission to the map: a fallen troop leaves its party (a hero is knocked out), and
    /// when the mission ends the map battle ends with its winner (the player's side on a victory,
    /// the other side on a defeat, none when the player left the field) and the encounter closes.
    /// </summary>
    public class BattleEndLogic : MissionLogic
    {
        public override void OnAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow blow)
        {
            (affectedAgent.Origin as PartyAgentOrigin)?.SetKilled();
        }

        public override void OnMissionResultReady(MissionResult missionResult)
        {
            MapEvent battle = PlayerEncounter.Battle;
            if (battle != null)
            {
                BattleSideEnum playerSide = PartyBase.MainParty.Side;
                BattleSideEnum otherSide = playerSide == BattleSideEnum.Attacker ? BattleSideEnum.Defender : BattleSideEnum.Attacker;
                battle.FinishBattle(missionResult.PlayerVictory ? playerSide : missionResult.PlayerDefeated ? otherSide : BattleSideEnum.None);
            }
            PlayerEncounter.Finish();
            Campaign.Current.GameMenuManager.ExitMenu();
        }
    }
}
