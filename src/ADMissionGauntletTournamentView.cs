using ArmsDealer.MissionLogics;
using TaleWorlds.Core;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.View;

namespace ArmsDealer
{
    /// <summary>
    /// The betting tournament's screen in its mission: it shows ADTournamentVM in a Gauntlet layer,
    /// hides it while a match is fought, and shows it again, pointing at the next match, once the
    /// match has ended.
    /// </summary>
    public class ADMissionGauntletTournamentView : MissionView
    {
        private ADFightTournamentMissionLogic _tournamentBehavior;
        private ADTournamentVM _dataSource;
        private GauntletLayer _gauntletLayer;
        private GauntletMovie _gauntletMovie;
        private bool _viewEnabled;

        /// <summary>
        /// The view is added after ADFightTournamentMissionLogic, whose AfterStart has already built
        /// the rounds that the view model reads.
        /// </summary>
        public override void AfterStart()
        {
            base.AfterStart();
            _tournamentBehavior = Mission.GetMissionBehaviour<ADFightTournamentMissionLogic>();
            _dataSource = new ADTournamentVM(DisableUi, _tournamentBehavior);
            _gauntletLayer = new GauntletLayer(4000, "GauntletLayer");
            EnableUi();
        }

        private void EnableUi()
        {
            _gauntletMovie = _gauntletLayer.LoadMovie("ADTournament", _dataSource);
            _viewEnabled = true;
        }

        private void DisableUi()
        {
            _gauntletLayer.ReleaseMovie(_gauntletMovie);
            _viewEnabled = false;
        }

        /// <summary>
        /// The logic ends a match in its own tick; the current match is then the next one (or none
        /// once the tournament is over), which has not started.
        /// </summary>
        public override void OnMissionTick(float dt)
        {
            base.OnMissionTick(dt);
            if (!_viewEnabled && _tournamentBehavior.CurrentMatch?.State != ADTournamentMatch.MatchState.Started)
            {
                _dataSource.Refresh();
                EnableUi();
            }
        }

        public override void OnAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow blow)
        {
            base.OnAgentRemoved(affectedAgent, affectorAgent, agentState, blow);
            _dataSource.OnAgentRemoved(affectedAgent);
        }
    }
}
