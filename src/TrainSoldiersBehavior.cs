/*
 * Adds a "Train Soldier" option to the arena menu, usable once per day. Choosing it lists the
 * party's regular troops that can still be upgraded. Picking one opens an arena duel mission
 * driven by TrainSoldiersMissionLogic for that roster entry. _isCanTrainSoldier is the gate: the
 * daily tick sets it, and starting a mission clears it. Because SyncData stores nothing, the flag
 * starts as true again in every session.
 */
using TaleWorlds.Core;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Engine;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using ArmsDealer.Utils;
using SandBox;
using SandBox.Source.Missions;
using TaleWorlds.MountAndBlade.Source.Missions;
using TaleWorlds.MountAndBlade.Source.Missions.Handlers;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.ObjectSystem;

namespace ArmsDealer
{
    public class TrainSoldiersBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Starts as true and is not saved, so a reload allows one more training session that day.
        /// </summary>
        private  bool _isCanTrainSoldier = true;
        public override void RegisterEvents()
        {
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, new Action<CampaignGameStarter>(OnSessionLaunched));
            CampaignEvents.DailyTickEvent.AddNonSerializedListener(this, delegate
            {
                _isCanTrainSoldier = true;
            });
        }

        public override void SyncData(IDataStore dataStore)
        { }


        /// <summary>
        /// Keeps only roster entries worth training. Heroes, troops with no upgrade targets and the
        /// three ids "ad_custom_troop_1" to "ad_custom_troop_3" are all rejected.
        /// </summary>
        public bool FilterNormalTroop(TroopRosterElement troopRosterElement)
        {
            if (troopRosterElement.Character.IsHero)
            {
                return false;
            }

            if (troopRosterElement.Character.UpgradeTargets.Count() == 0)
            {
                return false;
            }

            if (troopRosterElement.Character.StringId == "ad_custom_troop_1" ||
                troopRosterElement.Character.StringId == "ad_custom_troop_2" ||
                troopRosterElement.Character.StringId == "ad_custom_troop_3")
            {
                return false;
            }

            return true;
        }

        public void OnSessionLaunched(CampaignGameStarter campaignGameStarter)
        {
            ADMenu ADMenu = new ADMenu(campaignGameStarter);

            ADMenu.AddConditionOption("town_arena", "town_ad_train_soldier", "{=addMenuTrainSoldier}Train Soldier", GameMenuOption.LeaveType.HostileAction, delegate (MenuCallbackArgs args)
            {
                TextObject tooltip = new TextObject("{=addMenuTrainSoldierDisable}");
                // The option is always visible but disabled after a training mission until the
                // next daily tick, with the tooltip shown while it is disabled.
                return Helpers.MenuHelper.SetOptionProperties(args, _isCanTrainSoldier, true, tooltip);
            }, delegate (MenuCallbackArgs args)
            {
                
                // Each remaining roster entry becomes an inquiry element. Its label is the troop
                // name with the entry's count in brackets, and the roster entry itself is the
                // identifier.
                List<InquiryElement> inquiryElements = MobileParty.MainParty.MemberRoster.GetTroopRoster().Where(troopRosterElement => FilterNormalTroop(troopRosterElement)).Select(delegate (TroopRosterElement troopRosterElement)
                {
                    return new InquiryElement(troopRosterElement, "" + troopRosterElement.Character.Name + "【" + troopRosterElement.Number + "人】", new ImageIdentifier(CharacterCode.CreateFrom(troopRosterElement.Character)));
                }).ToList<InquiryElement>();

                // With no eligible troops, a message is shown and no inquiry opens.
                if (inquiryElements.Count == 0)
                {
                    ADInfo.Display("{=adInquiryChooseSoldierEmpty}", "");
                    return;
                }

                // At most one element can be selected, so the callback only needs the first
                // choice.
                InformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(new TextObject("{=adInquiryChooseSoldier}Choose Soldier", null).ToString(), "", inquiryElements, true, 1, new TextObject("{=adConfirm}DONE", null).ToString(), "", new Action<List<InquiryElement>>(delegate (List<InquiryElement> obj)
                {
                    // The identifier is the boxed TroopRosterElement stored when the list was
                    // built, so it is cast back here.
                    TroopRosterElement troopRosterElement = (TroopRosterElement)obj.FirstOrDefault().Identifier;
                    CreateNewMission(troopRosterElement);
              
                }), null, ""), true);
            }, 0); 
        }
       

        private void CreateNewMission(TroopRosterElement troopRosterElement)
        {
            // The gate is cleared before the mission starts, which disables the menu option until
            // the next daily tick.
            _isCanTrainSoldier = false;
            int wallLevel = Settlement.CurrentSettlement.IsTown ? Settlement.CurrentSettlement.Town.GetWallLevel() : 1;

            MissionState.OpenNew("ArenaDuelMission", SandBoxMissions.CreateSandBoxMissionInitializerRecord(LocationComplex.Current.GetLocationWithId("arena").GetSceneName(wallLevel), "", false), delegate (Mission mission)
            {
                return new MissionBehaviour[]
                {
                    new MissionOptionsComponent(),
                    new TrainSoldiersMissionLogic(troopRosterElement),
                    new MissionFacialAnimationHandler(),
                    new AgentVictoryLogic(),
                    new AgentHumanAILogic(),
                    new ArenaAgentStateDeciderLogic(),
                    new VisualTrackerMissionBehavior(),
                    new CampaignMissionComponent(),
                    new MissionAgentHandler(LocationComplex.Current.GetLocationWithId("arena"), null),
                };
            }, true, true);
        }
    }
}
