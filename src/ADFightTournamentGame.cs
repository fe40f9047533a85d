/*
 * A tournament variant whose entrants come from a culture's basic troop and its upgrade tree,
 * limited by a tier cap set by the tournament level. GetParticipantCharacters starts from the
 * settlement's basic troop. GetUpgradeTargets walks the upgrade tree, using CanBeAParticipant to
 * decide which branches to keep. The troops it collects are then repeated until there are 16
 * entries. OpenMission opens the arena fight at a scene level taken from the town's walls.
 */
using System;
using System.Collections.Generic;
using Helpers;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using SandBox;
using TaleWorlds.CampaignSystem.Actions;
using ArmsDealer;

namespace ArmsDealer
{
    public class ADFightTournamentGame : TournamentGame
    {
        public TournamentGameLevel TournamentGameLevel;

        public override int MaxTeamSize => 4;
        public override int MaxTeamNumberPerMatch => 4;
        public override int RemoveTournamentAfterDays => 15;

        public const int MaxParticipantCount = 16;
        public override int MaximumParticipantCount => MaxParticipantCount;

        /// <summary>
        /// The level must be set here, because CanBeAParticipant reads it on every tier check while
        /// the roster is built.
        /// </summary>
        public ADFightTournamentGame(Town town, TournamentGameLevel tournamentGameLevel) : base(town, null)
        {
            TournamentGameLevel = tournamentGameLevel;
            Mode = QualificationMode.TeamScore;
        }

        public override bool CanBeAParticipant(CharacterObject character, bool considerSkills)
        {
            // Tier caps are 2 for LOW, 4 for MIDDLE and 7 for any other level; considerSkills has
            // no effect.
            if (TournamentGameLevel == TournamentGameLevel.LOW)
            {
                return character.Tier <= 2;
            }
            else if (TournamentGameLevel == TournamentGameLevel.MIDDLE)
            {
                return character.Tier <= 4;
            }
            else return character.Tier <= 7;
        }

        public override TextObject GetMenuText()
        {
            return new TextObject("{=adMenuTextFightTournament}");
        }

        public override void OpenMission(Settlement settlement, bool isPlayerParticipating)
        {
            // Towns use their wall level to pick the arena scene, and any other settlement uses
            // level 1.
            int upgradeLevel = (settlement.IsTown ? settlement.Town.GetWallLevel() : 1);
            SandBoxMissions.OpenTournamentFightMission(LocationComplex.Current.GetScene("arena", upgradeLevel), this, settlement, settlement.Culture, isPlayerParticipating);
        }
        public override List<CharacterObject> GetParticipantCharacters(Settlement settlement, bool includePlayer = false)
        {
            List<CharacterObject> participantCharacters = new List<CharacterObject>();
            // With no settlement, the empire culture's basic troop seeds the roster.
            var troop = settlement != null ? settlement.Culture.BasicTroop : Game.Current.ObjectManager.GetObject<CultureObject>("empire").BasicTroop;

            List<CharacterObject> upgradeTargetTroops = new List<CharacterObject>();
            this.GetUpgradeTargets(troop, ref upgradeTargetTroops);


            // The list is repeated in order. For example, 5 collected troops fill 5, 10, 15, and
            // then the inner check stops the fourth pass after 1 more, giving 16.
            while (participantCharacters.Count < this.MaximumParticipantCount)
            {
                upgradeTargetTroops.ForEach(delegate (CharacterObject troopCharacter)
                {
                    if (participantCharacters.Count < this.MaximumParticipantCount)
                    {
                        participantCharacters.Add(troopCharacter);
                    }
                });
            }
            return participantCharacters;
        }

        /// <summary>
        /// A depth-first walk stops at any troop that fails the tier cap, so upgrades beyond it are
        /// never visited. The Contains check keeps a troop reached by two paths from being added
        /// twice.
        /// </summary>
        public void GetUpgradeTargets(CharacterObject troop, ref List<CharacterObject> list)
        {
            if (this.CanBeAParticipant(troop, false))
            {
                if (!list.Contains(troop))
                {
                    list.Add(troop);
                }
                foreach (CharacterObject troopCharacter in troop.UpgradeTargets)
                {
                    this.GetUpgradeTargets(troopCharacter, ref list);
                }
            }
        }

        protected override ItemObject GetTournamentPrize(bool includePlayer, int lastRecordedNobleCountForTournamentPrize)
        {
            // The inherited Prize is returned unchanged, and both parameters are ignored.
            return Prize;
        }
    }
}
