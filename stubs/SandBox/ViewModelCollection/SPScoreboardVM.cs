// Stand-in for the game's SandBox.ViewModelCollection, not the game's code: just what ArmsDealer calls.
using System.Runtime.CompilerServices;
using TaleWorlds.CampaignSystem;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.ViewModelCollection;
using TaleWorlds.MountAndBlade.ViewModelCollection.Scoreboard;

namespace SandBox.ViewModelCollection
{
    /// <summary>The scoreboard of a campaign battle: the parties of both sides with their troops' kills and dead.</summary>
    public class SPScoreboardVM : ScoreboardVM
    {
        public SPScoreboardVM(MapEvent battle)
        {
            foreach (PartyBase party in battle.AttackerSide.Parties)
            {
                Attackers.Parties.Add(new SPScoreboardPartyVM(party, party.MemberRoster.Troops));
            }
            foreach (PartyBase party in battle.DefenderSide.Parties)
            {
                Defenders.Parties.Add(new SPScoreboardPartyVM(party, party.MemberRoster.Troops));
            }
        }

        /// <summary>
        /// The player leaves the battle from the scoreboard: the mission ends, and with it the battle on
        /// the map (BattleEndLogic).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnExitBattle()
        {
            Mission.Current?.EndMission();
        }
    }
}
