/*
 * Adds a "Create Tournament" choice to the arena menu of towns owned by the player's clan and
 * leads the player through a chain of menus: pick a prize tier, pick who runs the betting, then
 * pick recruits. The chosen tier and prize are kept in fields between menus and read by the later
 * menu actions. Bank betting charges the prize and pays a fixed reward without any fight.
 * Self-funded betting charges the prize and opens a custom arena mission. Either path leads to a
 * finish menu where troops from the town culture's upgrade tree, capped by the tier, can be taken
 * into the party. A flag allows one tournament per day.
 */
using ArmsDealer.Behaviors.Economics;
using Helpers;
using SandBox;
using SandBox.Missions.MissionLogics;
using SandBox.Missions.MissionLogics.Arena;
using SandBox.View.Missions;
using SandBox.View.Missions.Sound.Components;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.CampaignSystem.Tournaments;
using TaleWorlds.Core;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.Localization;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.Source.Missions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ArmsDealer.MissionLogics;
using ArmsDealer.Utils;
using ArmsDealer.ViewModels;
using Colors = TaleWorlds.Library.Colors;

namespace ArmsDealer.Behaviors
{
    public class CreateTournamentBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Starts true, is set back to true on every daily tick, and is set to false once either
        /// betting choice is made. SyncData stores nothing, so after loading a save this is true
        /// again.
        /// </summary>
        private bool _isCanCreateTournament = true;

        /// <summary>
        /// Set by the price option the player picks. It caps troop tiers in CanBeAParticipant and
        /// is passed to the tournament mission.
        /// </summary>
        private TournamentGameLevel _tournamentGameLevel;

        /// <summary>
        /// Holds the chosen prize from the tier choice until the betting choice charges it.
        /// </summary>
        private int _tournamentPrice;

        private const int LowPriceCost = 5000;

        private const int MiddlePriceCost = 10000;

        private const int HighPriceCost = 15000;

        /// <summary>
        /// Used only as the gold the player must hold to enable the self-funded option. The amount
        /// actually charged there is the tier prize.
        /// </summary>
        private const int SelfFundedCost = 100000;

        private const int BankFundingReward = 1000;

        /// <summary>
        /// Limits both how many troops are offered and how many the player may pick.
        /// </summary>
        private const int MaxTroopSelection = 16;

        public override void RegisterEvents()
        {
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, OnSessionLaunched);
            // Lets a new tournament be created each in-game day.
            CampaignEvents.DailyTickEvent.AddNonSerializedListener(this, () => { _isCanCreateTournament = true; });
        }

        private void OnSessionLaunched(CampaignGameStarter campaignGameStarter)
        {
            if (campaignGameStarter is not null)
            {
                // The menus are registered on the session's starter each launch. None of this
                // behavior's state is restored from a save.
                var adMenu = new ADMenu(campaignGameStarter);
                ConfigureTownArenaMenu(adMenu);
                ConfigureCreateTournamentMenu(adMenu);
                ConfigureBankerTournamentMenu(adMenu);
                ConfigureFinishTournamentMenu(adMenu);
            }
        }

        private void ConfigureTownArenaMenu(ADMenu adMenu)
        {
            // The && short-circuits, so for towns the player's clan does not own the option is
            // hidden and SetOptionProperties is never called. For owned towns the option is
            // disabled with the "already held today" tooltip while the daily flag is false.
            adMenu.AddConditionOption(
                "town_arena",
                "town_create_tournament",
                "{=addMenuCreateTournament}Create Tournament",
                GameMenuOption.LeaveType.Continue,
                args => Settlement.CurrentSettlement?.OwnerClan == Clan.PlayerClan && MenuHelper.SetOptionProperties(
                    args,
                    _isCanCreateTournament,
                    true,
                    new TextObject("{=addMenuTournamentDisable}A tournament has already been held today.")
                ),
                _ =>
                {
                    // AD_TOWN_NAME is read later by the bank menu text.
                    MBTextManager.SetTextVariable(
                        "AD_TOWN_NAME",
                        Settlement.CurrentSettlement?.Town.Name
                    );
                    GameMenu.SwitchToMenu("ad_menu_create_tournament");
                },
                0
            );
        }

        private void ConfigureCreateTournamentMenu(ADMenu adMenu)
        {
            adMenu.Add(
                "ad_menu_create_tournament",
                "{=adMenuTextCreateTournament}You are preparing to hold a tournament to recruit soldiers.{newline}Hosting a tournament requires setting a prize amount; the higher the prize, the stronger the participants attracted."
            );

            // Each tier option stores its cost and level. For example, choosing "middle" sets the
            // price to 10000 and the level to MIDDLE, which lets troops up to tier 4 take part.
            AddPriceOption(adMenu, "low", "{=addMenuCreateTournamentLowPrice}Low Prize (5000{GOLD_ICON})", LowPriceCost, TournamentGameLevel.LOW);
            AddPriceOption(adMenu, "middle", "{=addMenuCreateTournamentMiddlePrice}Medium Prize (10000{GOLD_ICON})", MiddlePriceCost, TournamentGameLevel.MIDDLE);
            AddPriceOption(adMenu, "high", "{=addMenuCreateTournamentHighPrice}High Prize (15000{GOLD_ICON})", HighPriceCost, TournamentGameLevel.HIGH);

            adMenu.AddResumeOption("ad_menu_create_tournament", "town_arena");
        }

        private void ConfigureBankerTournamentMenu(ADMenu adMenu)
        {
            adMenu.Add(
                "ad_menu_banker_tournament_zhuang",
                "{=adMenuTextBankerTournament}The manager of the Calradia Bank {AD_TOWN_NAME} branch, upon hearing of your plan to hold a tournament, has come to inquire if you need the bank to fund and manage a betting pool.{newline}According to tournament profit-sharing customs, after deducting the bank's promotional and operational expenses, a portion of the profits must be shared with local influential figures.{newline}Otherwise, if they participate in the betting pool and aim to win, they might provide participants with special drugs, tamper with weapons, or even poison competitors.{newline}Of course, this money is also used to bribe local gangs to handle some dirty work.{newline}Due to these various expenses and profit shares, you will ultimately receive 30% of the total profits."
            );

            // Always enabled. It charges the stored prize, adds 1000 back, and skips the fight
            // entirely. For example, the low tier costs 5000 - 1000 = 4000 net. The player still
            // reaches troop selection.
            adMenu.AddConditionOption(
                "ad_menu_banker_tournament_zhuang",
                "other",
                "{=addMenuCreateTournamentByBank}Entrust the Bank to Manage Betting",
                GameMenuOption.LeaveType.Continue,
                _ => true,
                _ =>
                {
                    GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, null, _tournamentPrice);
                    Hero.MainHero.ChangeHeroGold(BankFundingReward);
                    ADInfo.Display("{=adMsgCreateTournamentReceiveMoneyFromBank}The tournament has concluded, and Calradia Bank has given you 1000{GOLD_ICON} as your share of the betting profits. Looking at this small, oddly rounded sum, you feel a bit displeased. But as a mature lord, you choose to remain silent!", Colors.Green);

                    _isCanCreateTournament = false;
                    GameMenu.SwitchToMenu("ad_menu_banker_tournament_finish");
                }
            );

            // Enabled only while the player holds at least 100000 gold. The menu switch happens
            // before the mission opens, so the finish menu is waiting when the fight ends.
            adMenu.AddConditionOption(
                "ad_menu_banker_tournament_zhuang",
                "mine",
                "{=addMenuCreateTournamentByMySelf}Fund and Manage Betting Yourself",
                GameMenuOption.LeaveType.Continue,
                args => PriceCondition(args, SelfFundedCost),
                _ =>
                {
                    GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, null, _tournamentPrice);
                    _isCanCreateTournament = false;
                    GameMenu.SwitchToMenu("ad_menu_banker_tournament_finish");
                    CreateTournamentGame(_tournamentGameLevel);
                });

            adMenu.AddResumeOption("ad_menu_banker_tournament_zhuang", "town_arena");
        }

        private void ConfigureFinishTournamentMenu(ADMenu adMenu)
        {
            adMenu.Add(
                "ad_menu_banker_tournament_finish",
                "{=adMenuTextFinishTournament}The tournament has concluded successfully. Please select the soldiers you value from this event's participants."
            );

            // The only route to recruiting. It is always enabled, so selection can be opened again
            // before leaving the menu.
            adMenu.AddConditionOption(
                "ad_menu_banker_tournament_finish",
                "select",
                "{=addMenuTournamentSelectSoldier}The tournament has concluded successfully. Please select the soldiers you value from this event's participants.",
                GameMenuOption.LeaveType.Recruit,
                _ => true,
                OpenTroopSelection);

            adMenu.AddResumeOption("ad_menu_banker_tournament_finish", "town_arena");
        }

        private void AddPriceOption(ADMenu adMenu, string optionId, string text, int cost, TournamentGameLevel level)
        {
            adMenu.AddConditionOption(
                "ad_menu_create_tournament",
                optionId,
                text,
                GameMenuOption.LeaveType.Trade,
                args => PriceCondition(args, cost),
                _ =>
                {
                    // Nothing is charged here, so backing out through the resume option costs no
                    // gold.
                    _tournamentGameLevel = level;
                    // The prize is paid once the betting choice is made.
                    _tournamentPrice = cost;
                    GameMenu.SwitchToMenu("ad_menu_banker_tournament_zhuang");
                }
            );
        }

        /// <summary>
        /// Sets AD_Extra_Cost to the shortfall for the disabled tooltip. For example, holding 3200
        /// gold with a 5000 cost gives "Still need 1800". When the hero can pay, the value is zero
        /// or negative and the option is enabled.
        /// </summary>
        private bool PriceCondition(MenuCallbackArgs args, int requiredGold)
        {
            var canPay = Hero.MainHero.Gold >= requiredGold;
            
            MBTextManager.SetTextVariable(
                "AD_Extra_Cost",
                requiredGold - Hero.MainHero.Gold
            );

            var disabledText = new TextObject(
                "{=strCannotPayMoney}Still need {AD_Extra_Cost}{GOLD_ICON}"
            );

            return MenuHelper.SetOptionProperties(args, canPay, true, disabledText);
        }

        private void OpenTroopSelection(MenuCallbackArgs args)
        {
            // Without a current settlement or a culture basic troop, no selection screen opens.
            var troopToUpgrade = Settlement.CurrentSettlement?.Culture.BasicTroop;
            
            if (troopToUpgrade == null)
            {
                return;
            }

            var troopsToSelect = new List<CharacterObject>();
            // The tree is walked from the culture's basic troop. Any troop above the level's tier
            // cap, and everything reached only through it, is left out.
            GetUpgradeTargets(troopToUpgrade, ref troopsToSelect);

            var troopRoster = TroopRoster.CreateDummyTroopRoster();

            // The first 16 troops in depth-first order are added, one of each, to a roster that is
            // not part of any party.
            troopsToSelect
                .Take(MaxTroopSelection)
                .ToList()
                .ForEach(troop =>
                    troopRoster.AddToCounts(troop, 1, false, 0, 0, true, -1)
                );

            // Every offered troop may be moved. The same roster is passed as both the source and
            // the current roster.
            Func<CharacterObject, bool> isTroopTransferable = _ => true;

            // The selected troops are added to the player's party, then the player is sent back to
            // the arena menu with a confirmation message.
            Action<TroopRoster> onTroopSelectionFinished = resultTroopRoster =>
            {
                MobileParty.MainParty.MemberRoster.Add(resultTroopRoster);
                GameMenu.SwitchToMenu("town_arena");
                ADInfo.Display("{=addMsgFinishSelectSoldier}The selected participants have joined your troops!", Colors.Green);
            };

            // The method is found by name through reflection. Single throws if the menu context
            // has no public instance method with that name, or has more than one.
            var openTroopSelectionMethod = args.MenuContext
                .GetType()
                .GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .Single(method => method.Name == "OpenTroopSelection");
            
            var parameters = openTroopSelectionMethod.GetParameters();
            
            // The argument list is chosen by parameter count. Under eight parameters, a
            // six-argument call is used. Otherwise, null is added as the third argument and false
            // at the end. In both forms, 16 is the maximum selection and 1 follows it.
            var invokeParams = parameters.Length < 8
                ? new object[] { troopRoster, troopRoster, isTroopTransferable, onTroopSelectionFinished, MaxTroopSelection, 1 }
                : new object[] { troopRoster, troopRoster, null, isTroopTransferable, onTroopSelectionFinished, MaxTroopSelection, 1, false };

            openTroopSelectionMethod.Invoke(args.MenuContext, invokeParams);
        }

        /// <summary>
        /// Only the tier is checked against the cap: LOW allows 2, MIDDLE 4, and any other level 7.
        /// A null character is never a participant.
        /// </summary>
        public bool CanBeAParticipant(CharacterObject character, bool considerSkills)
        {
            if (character == null)
            {
                return false;
            }

            // For example, a tier 3 troop is rejected at LOW and accepted at MIDDLE.
            int tournamentMaximumTier = _tournamentGameLevel switch
            {
                TournamentGameLevel.LOW => 2,
                TournamentGameLevel.MIDDLE => 4,
                _ => 7,
            };

            return character.Tier <= tournamentMaximumTier;
        }

        /// <summary>
        /// Depth-first, pre-order walk of upgrade targets. A troop is added before its upgrades.
        /// The Contains check stops a troop reachable through two branches from being listed twice.
        /// </summary>
        public void GetUpgradeTargets(CharacterObject troop, ref List<CharacterObject> list)
        {
            if (troop == null || !CanBeAParticipant(troop, false) || list.Contains(troop))
            {
                return;
            }

            list.Add(troop);

            // A null UpgradeTargets is treated as having no upgrades.
            foreach (CharacterObject upgradeTarget in troop.UpgradeTargets ?? Enumerable.Empty<CharacterObject>())
            {
                GetUpgradeTargets(upgradeTarget, ref list);
            }
        }

        /// <summary>
        /// Opens the self-funded fight. If the current settlement has no town, no mission starts,
        /// but the prize has already been charged by the caller.
        /// </summary>
        private void CreateTournamentGame(TournamentGameLevel tournamentGameLevel)
        {
            var town = Settlement.CurrentSettlement?.Town;

            if (town is null)
            {
                return;
            }

            // Carries the town and the tier into the tournament logic below.
            var tournamentGame = new ADFightTournamentGame(town, tournamentGameLevel);

            // The arena scene is chosen by the town's wall level. The behaviors list combines
            // stock arena and campaign logic with the custom tournament controller, logic and
            // view.
            MissionState.OpenNew(
                "ADTournamentFight", 
                SandBoxMissions.CreateSandBoxMissionInitializerRecord(
                    LocationComplex.Current.GetScene(
                        "arena", 
                        town.GetWallLevel()
                    ), "", false, 0U), 
                    mission => new MissionBehavior[]
                        {
                            new CampaignMissionComponent(),
                            new EquipmentControllerLeaveLogic(),
                            new ADTournamentFightMissionController(Settlement.CurrentSettlement.Culture),
                            new ADFightTournamentMissionLogic(tournamentGame, Settlement.CurrentSettlement),
                            new MissionAudienceHandler(0.4f + MBRandom.RandomFloat * 0.6f),
                            new AgentVictoryLogic(),
                            new MissionAgentPanicHandler(),
                            new AgentHumanAILogic(),
                            new ArenaAgentStateDeciderLogic(),
                            new MissionHardBorderPlacer(),
                            new MissionBoundaryPlacer(),
                            new MissionOptionsComponent(),
                            new TaleWorlds.MountAndBlade.HighlightsController(),
                            new SandboxHighlightsController(),
                            new ADMissionGauntletTournamentView(),
                            new MusicTournamentMissionView()
                        }, true, true);
        }

        /// <summary>
        /// Nothing is saved. The tier, the prize and the daily flag exist only for the current
        /// session.
        /// </summary>
        public override void SyncData(IDataStore dataStore)
        {
        }
    }
}
