// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem
{
    /// <summary>A battle on the map between an attacking and a defending side.</summary>
    public class MapEvent
    {
        public MapEventSide AttackerSide { get; }

        public MapEventSide DefenderSide { get; }

        public BattleSideEnum WinningSide { get; private set; } = BattleSideEnum.None;

        public bool HasWinner => WinningSide != BattleSideEnum.None;

        public MapEventSide Winner => WinningSide == BattleSideEnum.Attacker ? AttackerSide : WinningSide == BattleSideEnum.Defender ? DefenderSide : null;

        public bool IsPlayerMapEvent => PartyBase.MainParty != null && (AttackerSide.Parties.Contains(PartyBase.MainParty) || DefenderSide.Parties.Contains(PartyBase.MainParty));

        public MapEvent(PartyBase attackerParty, PartyBase defenderParty)
        {
            AttackerSide = new MapEventSide(this, BattleSideEnum.Attacker);
            DefenderSide = new MapEventSide(this, BattleSideEnum.Defender);
            AttackerSide.AddParty(attackerParty);
            DefenderSide.AddParty(defenderParty);
            CampaignEvents.BattleStarted.Invoke(attackerParty, defenderParty, null, false);
        }

        /// <summary>The battle is fought out on the map: the side with more men fit to fight wins (the attacker on a tie).</summary>
        public void AutoResolve()
        {
            FinishBattle(FitMen(AttackerSide) >= FitMen(DefenderSide) ? BattleSideEnum.Attacker : BattleSideEnum.Defender);
        }

        private static int FitMen(MapEventSide side) => side.Parties.Sum(p => p.MemberRoster.TotalManCount - p.MemberRoster.TotalWounded);

        /// <summary>Ends the battle with the given winner: the campaign's listeners are told, then the parties leave it.</summary>
        public void FinishBattle(BattleSideEnum winningSide)
        {
            WinningSide = winningSide;
            // The winners' leading party takes the losers' men (all but heroes) prisoner.
            MapEventSide loser = winningSide == BattleSideEnum.Attacker ? DefenderSide : winningSide == BattleSideEnum.Defender ? AttackerSide : null;
            foreach (PartyBase party in loser?.Parties ?? new List<PartyBase>())
            {
                foreach (TroopRosterElement element in party.MemberRoster.GetTroopRoster().Where(e => !e.Character.IsHero))
                {
                    party.MemberRoster.AddToCounts(element.Character, -element.Number, false, -element.WoundedNumber);
                    Winner.LeaderParty.PrisonRoster.AddToCounts(element.Character, element.Number);
                }
            }
            CampaignEvents.MapEventEnded.Invoke(this);
            foreach (PartyBase party in AttackerSide.Parties.Concat(DefenderSide.Parties))
            {
                party.MapEventSide = null;
            }
        }
    }

    public class MapEventSide
    {
        public MapEvent MapEvent { get; }

        public BattleSideEnum MissionSide { get; }

        public List<PartyBase> Parties { get; } = new List<PartyBase>();

        public PartyBase LeaderParty => Parties.FirstOrDefault();

        public MapEventSide(MapEvent mapEvent, BattleSideEnum missionSide)
        {
            MapEvent = mapEvent;
            MissionSide = missionSide;
        }

        public void AddParty(PartyBase party)
        {
            Parties.Add(party);
            party.MapEventSide = this;
        }
    }
}
