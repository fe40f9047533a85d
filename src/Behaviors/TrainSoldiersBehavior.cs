/*
 * Adds a once-per-day Train Soldier option to the town arena menu, which opens a duel mission in
 * the arena scene for one chosen troop type. The option's condition reads _canTrainSoldier. The
 * daily tick sets that flag back to true, and StartTrainingMission clears it only when a mission
 * actually starts. Choosing the option lists the main party's eligible troop stacks in a
 * single-choice inquiry. The picked roster element is then handed to TrainSoldiersMissionLogic
 * inside the mission.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Helpers;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Core.ImageIdentifiers;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.Source.Missions;
using TaleWorlds.MountAndBlade.Source.Missions.Handlers;
using ArmsDealer.MissionLogics;
using ArmsDealer.Utils;
using SandBox;
using SandBox.Missions.MissionLogics;
using SandBox.Missions.MissionLogics.Arena;

namespace ArmsDealer.Behaviors
{
    public class TrainSoldiersBehavior : CampaignBehaviorBase
    {
        private const string TownArenaMenuId = "town_arena";
        private const string TrainSoldierOptionId = "town_ad_train_soldier";
        private const string TrainSoldierTextKey = "{=addMenuTrainSoldier}Train Soldier";
        private const string TrainSoldierDisabledKey = "{=addMenuTrainSoldierDisable}";

        private const string ChooseSoldierKey = "{=adInquiryChooseSoldier}Choose Soldier";
        private const string ChooseSoldierEmptyKey = "{=adInquiryChooseSoldierEmpty}There are no soldiers in your party that need training!";
        private const string ConfirmKey = "{=adConfirm}Confirm";

        /// <summary>
        /// Troop ids that are never offered for training, even if they can upgrade.
        /// </summary>
        private static readonly string[] ExcludedTroopIds = new string[] {
            "tor_custom_troop_1", "tor_custom_troop_2", "tor_custom_troop_3", "tor_custom_troop_4"
        };

        private const string ArenaLocationId = "arena";
        /// <summary>
        /// Used as both the minimum and the maximum selection count, so exactly one stack must be
        /// chosen.
        /// </summary>
        private const int MaxSelectedTroops = 1;

        /// <summary>
        /// Starts true and is not saved, because SyncData is empty, so a freshly loaded game allows
        /// one training. The daily tick re-enables it after that.
        /// </summary>
        private bool _canTrainSoldier = true;

        public override void RegisterEvents()
        {
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, OnSessionLaunched);
            CampaignEvents.DailyTickEvent.AddNonSerializedListener(this, () =>
            {
                _canTrainSoldier = true;
            });
        }

        public override void SyncData(IDataStore dataStore)
        {
        }

        private bool IsEligibleTroop(TroopRosterElement troop)
        {
            // A stack is eligible only if it is a regular troop, not a hero, with at least one
            // upgrade target and an id not in ExcludedTroopIds. Fully upgraded troops are left
            // out.
            return !troop.Character.IsHero && troop.Character.UpgradeTargets.Any()
                   && !ExcludedTroopIds.Contains(troop.Character.StringId);
        }

        private void OnSessionLaunched(CampaignGameStarter starter)
        {
            var menu = new ADMenu(starter);
            menu.AddConditionOption(TownArenaMenuId,
                TrainSoldierOptionId,
                new TextObject(TrainSoldierTextKey).ToString(),
                GameMenuOption.LeaveType.HostileAction,
                (args) =>
                {
                    var disableReason = new TextObject(TrainSoldierDisabledKey);
                    // The option stays visible; after a training today it is shown disabled until
                    // the next daily tick.
                    return MenuHelper.SetOptionProperties(args, _canTrainSoldier, true, disableReason);
                },
                ShowTroopSelectionInquiry,
                0
            );
        }

        private void ShowTroopSelectionInquiry(MenuCallbackArgs args)
        {
            // Each roster element is one troop type with its count, so a stack of 12 men becomes a
            // single entry.
            var matches = MobileParty.MainParty.MemberRoster.GetTroopRoster()
                .Where(IsEligibleTroop)
                .Select(troop => CreateTroopInquiryElement(troop))
                .ToList();

            // With no eligible stacks the message shows and no list opens, leaving today's
            // allowance unused.
            if (matches.Count == 0)
            {
                ADInfo.Display(ChooseSoldierEmptyKey, "");
                return;
            }

            MBInformationManager.ShowMultiSelectionInquiry(
                new MultiSelectionInquiryData(
                    new TextObject(ChooseSoldierKey).ToString(), "",
                    matches, true, MaxSelectedTroops, MaxSelectedTroops,
                    new TextObject(ConfirmKey).ToString(), "",
                    (List<InquiryElement> elements) =>
                    {
                        // The identifier is the boxed TroopRosterElement from
                        // CreateTroopInquiryElement. Unboxing it with as into a nullable gives
                        // null when nothing was selected.
                        var selectedTroop = elements?.FirstOrDefault()?.Identifier as TroopRosterElement?;
                        StartTrainingMission(selectedTroop);
                    }, null, "", true),
                true
            );
        }

        private InquiryElement CreateTroopInquiryElement(TroopRosterElement troop)
        {
            // The text variables are global and the next troop overwrites them, so they are set
            // just before the text is built; a stack of 12 reads "[12 soldiers]".
            MBTextManager.SetTextVariable("TROOP_NAME", troop.Character.Name.ToString(), false);
            MBTextManager.SetTextVariable("TROOP_COUNT", troop.Number.ToString(), false);
            
            var text = new TextObject("{=adTroopDisplayText}{TROOP_NAME} [{TROOP_COUNT} soldiers]").ToString();

            return new InquiryElement(
                troop, 
                text, 
                new CharacterImageIdentifier(CharacterCode.CreateFrom(troop.Character))
            );
        }

        private void StartTrainingMission(TroopRosterElement? troop)
        {
            // An empty selection returns before the daily flag is cleared.
            if (troop == null) return;

            // The flag is cleared before the mission opens, so leaving the mission early still
            // uses up today's training.
            _canTrainSoldier = false;
            var settlement = Settlement.CurrentSettlement;
            // The arena scene name is picked by wall level; a settlement that is not a town falls
            // back to level 1.
            int wallLevel = settlement.IsTown ? settlement.Town.GetWallLevel() : 1;

            // The scene comes from the arena location of the current LocationComplex, so this only
            // works inside a settlement that has one. The troop struct is passed to
            // TrainSoldiersMissionLogic as the nullable's value.
            MissionState.OpenNew("ArenaDuelMission",
                SandBoxMissions.CreateSandBoxMissionInitializerRecord(
                    LocationComplex.Current.GetLocationWithId(ArenaLocationId).GetSceneName(wallLevel),
                    "",
                    false,
                    TaleWorlds.Engine.DecalAtlasGroup.All),
                (mission) => new MissionBehavior[] {
                    new MissionOptionsComponent(),
                    new TrainSoldiersMissionLogic(troop.Value),
                    new MissionFacialAnimationHandler(),
                    new AgentVictoryLogic(),
                    new AgentHumanAILogic(),
                    new ArenaAgentStateDeciderLogic(),
                    new VisualTrackerMissionBehavior(),
                    new CampaignMissionComponent(),
                    new MissionAgentHandler()
                },
                true,
                true
            );

        }
    }
}
