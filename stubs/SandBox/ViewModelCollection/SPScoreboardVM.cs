// Stand-in for the game's SandBox.ViewModelCollection, not the game's code: just what ArmsDealer calls.
using System.Linq;
using System.Runtime.CompilerServices;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.ViewModelCollection;
using TaleWorlds.MountAndBlade.ViewModelCollection.Scoreboard;

namespace SandBox.ViewModelCollection
{
    /// <summary>The scoreboard of a campaign battle: the parties of both sides with their troops' kills and dead.</summary>
    public class SPScoreboardVM : ScoreboardVM
    {
        private readonly MapEvent _battle;

        public SPScoreboardVM(MapEvent battle)
        {
            _battle = battle;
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
        /// The player leaves the battle from the scoreboard: the mission closes, the fallen leave their
        /// parties (heroes are only wounded), the battle ends, won by the player's enemies while any of them
        /// still stands and otherwise by the player's side, and the encounter ends.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnExitBattle()
        {
            Mission.Current?.EndMission();
            foreach (SPScoreboardPartyVM party in Attackers.Parties.Concat(Defenders.Parties))
            {
                foreach (SPScoreboardUnitVM unit in party.Members.Where(u => u.Score.Dead > 0))
                {
                    bool hero = unit.Character.IsHero;
                    ((PartyBase)party.BattleCombatant).MemberRoster.AddToCounts((CharacterObject)unit.Character, hero ? 0 : -unit.Score.Dead, false, hero ? unit.Score.Dead : 0);
                }
            }
            MapEventSide enemySide = PartyBase.MainParty.Side == BattleSideEnum.Attacker ? _battle.DefenderSide : _battle.AttackerSide;
            bool enemyStands = enemySide.Parties.Any(p => p.MemberRoster.TotalManCount > p.MemberRoster.TotalWounded);
            _battle.FinishBattle(enemyStands ? enemySide.MissionSide : PartyBase.MainParty.Side);
            PlayerEncounter.Finish();
        }
    }
}
