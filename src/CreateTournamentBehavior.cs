/*
 * Adds a paid tournament-hosting flow to the arena menu of a town owned by the player's clan. The
 * player picks a price tier, then chooses to host with bank backing or alone. Both routes charge
 * the tier price and block hosting until the next daily tick, and hosting alone also opens the
 * tournament mission in the town's arena scene. A final menu lets the player pick up to 16 troops
 * from the settlement culture's upgrade tree, capped by the chosen tier, into the main party. The
 * chosen tier is shared state: the tier options set it, and the charge, the mission and the troop
 * filter read it later.
 */
using ArmsDealer.MissionLogics;
using ArmsDealer.Utils;
using Helpers;
using SandBox;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.Source.Missions;

namespace ArmsDealer
{
    /// <summary>
    /// 闘技場のメニューに「大会を開催」を追加する
    /// </summary>
    public class CreateTournamentBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Cleared when a tournament is paid for and set back to true on each daily tick; while it
        /// is false the arena option is shown but disabled.
        /// </summary>
        private bool _isCanCreateTournament = true;

        /// <summary>
        /// Written by the tier menu options and read by the host-choice options and
        /// CanBeAParticipant, so a tier must be picked before those run.
        /// </summary>
        private TournamentGameLevel _tournamentGameLevel;
        /// <summary>
        /// Tier prices; each condition needs gold strictly above its price, and MINE_PRICE is only
        /// a threshold for the self-run option, never charged.
        /// </summary>
        private const int LOW_PRICE = 5000;
        private const int MIDDLE_PRICE = 10000;
        private const int HIGH_PRICE = 15000;
        private const int MINE_PRICE = 100000;

        public override void RegisterEvents()
        {
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, OnSessionLaunched);
            CampaignEvents.DailyTickEvent.AddNonSerializedListener(this, () =>
            {
                _isCanCreateTournament = true;
            });
        }

        // メニューを追加する
        public void OnSessionLaunched(CampaignGameStarter campaignGameStarter)
        {
            var addMenu = new ADMenu(campaignGameStarter);

            addMenu.AddConditionOption("town_arena", "town_create_tournament", "{=addMenuCreateTournament}Create Tournament", GameMenuOption.LeaveType.Continue,
                args =>
                {
                    // Hides the option entirely outside player-owned towns; inside them it is
                    // shown, enabled only while hosting is unused since the last daily tick, with
                    // textMsg as the disabled reason.
                    if (Settlement.CurrentSettlement.OwnerClan != Clan.PlayerClan) return false;
                    TextObject textMsg = new TextObject("{=addMenuTournamentDisable}");
                    return MenuHelper.SetOptionProperties(args, _isCanCreateTournament, true, textMsg);
                },
                args =>
                {
                    // The next menu's text reads AD_TOWN_NAME, so it is set before switching.
                    MBTextManager.SetTextVariable("AD_TOWN_NAME", Settlement.CurrentSettlement.Town.Name);
                    GameMenu.SwitchToMenu("ad_menu_create_tournament");
                }, 0);

            // ===== START =====
            addMenu.Add("ad_menu_create_tournament", "{=adMenuTextCreateTournament}");
            addMenu.AddConditionOption("ad_menu_create_tournament", "low", "{=addMenuCreateTournamentLowPrice}", GameMenuOption.LeaveType.Trade, LowPriceConditon,
                args =>
                {
                    _tournamentGameLevel = TournamentGameLevel.LOW;
                    // The tier price is paid once who runs the tournament is chosen.
                    GameMenu.SwitchToMenu("ad_menu_banker_tournament_zhuang");
                });
            addMenu.AddConditionOption("ad_menu_create_tournament", "middle", "{=addMenuCreateTournamentMiddlePrice}", GameMenuOption.LeaveType.Trade, MiddlePriceConditon,
                args =>
                {
                    _tournamentGameLevel = TournamentGameLevel.MIDDLE;
                    GameMenu.SwitchToMenu("ad_menu_banker_tournament_zhuang");
                });
            addMenu.AddConditionOption("ad_menu_create_tournament", "high", "{=addMenuCreateTournamentHighPrice}", GameMenuOption.LeaveType.Trade, HighPriceConditon,
                args =>
                {
                    _tournamentGameLevel = TournamentGameLevel.HIGH;
                    GameMenu.SwitchToMenu("ad_menu_banker_tournament_zhuang");
                });
            addMenu.AddResumeOption("ad_menu_create_tournament", "town_arena");

            // ===== Zhuang OR other =====
            addMenu.Add("ad_menu_banker_tournament_zhuang", "{=adMenuTextBankerTournament}");
            addMenu.AddConditionOption("ad_menu_banker_tournament_zhuang", "other", "{=addMenuCreateTournamentByBank}", GameMenuOption.LeaveType.Continue, NoCondition,
                args =>
                {
                    // The player gives the tier price with no receiving hero and then gets 1000
                    // back; for MIDDLE that is a net loss of 9000 gold.
                    GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, null, GetTierPrice(_tournamentGameLevel));
                    Hero.MainHero.ChangeHeroGold(1000);

                    ADInfo.Display("{=adMsgCreateTournamentReceiveMoneyFromBank}", Colors.Green);
                    _isCanCreateTournament = false;

                    GameMenu.SwitchToMenu("ad_menu_banker_tournament_finish");
                });
            // The self-run route needs more than MINE_PRICE gold, but only the tier price is
            // charged on this path.
            addMenu.AddConditionOption("ad_menu_banker_tournament_zhuang", "mine", "{=addMenuCreateTournamentByMySelf}", GameMenuOption.LeaveType.Continue, MinePanConditon,
                args =>
                {
                    // Charges the tier price and closes hosting for the day before the mission
                    // opens; the finish menu is set before the mission starts.
                    GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, null, GetTierPrice(_tournamentGameLevel));
                    _isCanCreateTournament = false;
                    GameMenu.SwitchToMenu("ad_menu_banker_tournament_finish");
                    CreateTournamentGame(_tournamentGameLevel);
                });
            addMenu.AddResumeOption("ad_menu_banker_tournament_zhuang", "town_arena");

            // ===== finish =====
            addMenu.Add("ad_menu_banker_tournament_finish", "{=adMenuTextFinishTournament}");
            addMenu.AddConditionOption("ad_menu_banker_tournament_finish", "select", "{=addMenuTournamentSelectSoldier}", GameMenuOption.LeaveType.Recruit, NoCondition,
                args =>
                {
                    // Starts from the settlement culture's basic troop and collects it and every
                    // upgrade reachable through troops within the tier cap.
                    CharacterObject culture = Settlement.CurrentSettlement.Culture.BasicTroop;
                    List<CharacterObject> candidates = new List<CharacterObject>();
                    List<CharacterObject> upgradeTargets = new List<CharacterObject>();
                    GetUpgradeTargets(culture, ref upgradeTargets);
                    int SELECT_MAX_TROOPS = 16;
                    // Repeats the eligible list in order until there are 16 entries: with 5
                    // eligible troops it adds 5, 5, 5 and then 1.
                    while (candidates.Count < SELECT_MAX_TROOPS)
                    {
                        upgradeTargets.ForEach(troopCharacter =>
                        {
                            if (candidates.Count < SELECT_MAX_TROOPS)
                            {
                                candidates.Add(troopCharacter);
                            }
                        });
                    }

                    // 後はキャンペーンから拝借
                    TroopRoster allTroops = TroopRoster.CreateDummyTroopRoster();
                    // Each list entry adds one troop, so a troop that repeats in the list ends up
                    // with a matching count.
                    foreach (CharacterObject character in candidates)
                    {
                        allTroops.AddToCounts(character, 1, false, 0, 0, true);
                    }
                    // Every troop is selectable and up to SELECT_MAX_TROOPS can be chosen; the
                    // chosen roster is added to the main party before returning to the arena menu.
                    args.MenuContext.OpenTroopSelection(allTroops, allTroops, character => true, resultTroopRoster =>
                    {
                        MobileParty.MainParty.MemberRoster.Add(resultTroopRoster);
                        GameMenu.SwitchToMenu("town_arena");
                        ADInfo.Display("{=addMsgFinishSelectSoldier}", Colors.Green);
                    }, SELECT_MAX_TROOPS);
                });
            addMenu.AddResumeOption("ad_menu_banker_tournament_finish", "town_arena");
        }

        /// <summary>
        /// Caps troop tier by the stored level: LOW allows tier 2 and below, MIDDLE 4 and below,
        /// and any other level 7 and below.
        /// </summary>
        public bool CanBeAParticipant(CharacterObject character, bool considerSkills)
        {
            if (_tournamentGameLevel == TournamentGameLevel.LOW)
            {
                return character.Tier <= 2;
            }
            if (_tournamentGameLevel == TournamentGameLevel.MIDDLE)
            {
                return character.Tier <= 4;
            }
            return character.Tier <= 7;
        }

        /// <summary>
        /// Walks the upgrade tree depth first from troop. A troop over the tier cap is not added
        /// and its upgrades are not visited, so each branch stops at its first ineligible troop.
        /// Contains keeps a troop reached by two paths from being listed twice.
        /// </summary>
        public void GetUpgradeTargets(CharacterObject troop, ref List<CharacterObject> list)
        {

            if (CanBeAParticipant(troop, false))
            {
                if (!list.Contains(troop))
                {
                    list.Add(troop);
                }
                foreach (CharacterObject troop2 in troop.UpgradeTargets)
                {
                    GetUpgradeTargets(troop2, ref list);
                }
            }
        }

        /// <summary>
        /// Builds the tournament game for the current town at the given tier and opens the arena
        /// scene that matches the town's wall level.
        /// </summary>
        private void CreateTournamentGame(TournamentGameLevel tournamentGameLevel)
        {
            Town town = Settlement.CurrentSettlement.Town;
            ADFightTournamentGame game = new ADFightTournamentGame(town, tournamentGameLevel);
            var wallLevel = town.GetWallLevel();
            var scene = LocationComplex.Current.GetScene("arena", wallLevel);

            MissionState.OpenNew(
                    "ADTournamentFight",
                    SandBoxMissions.CreateSandBoxMissionInitializerRecord(scene),
                    missionController =>
                    {
                        // ADFightTournamentMissionLogic finds this controller in the mission, so
                        // both work on one object.
                        ADTournamentFightMissionController behavior = new ADTournamentFightMissionController(Settlement.CurrentSettlement.Culture);
                        // The game object built above goes to the tournament logic together with
                        // the current settlement, alongside the controller and the view.
                        return new MissionBehaviour[] {
                            new CampaignMissionComponent(),
                            new EquipmentControllerLeaveLogic(),
                            behavior,
                            new ADFightTournamentMissionLogic(game, Settlement.CurrentSettlement),
                            new AgentVictoryLogic(),
                            new MissionAgentPanicHandler(),
                            new AgentHumanAILogic(),
                            new ArenaAgentStateDeciderLogic(),
                            new MissionHardBorderPlacer(),
                            new MissionBoundaryPlacer(),
                            new MissionOptionsComponent(),
                            new HighlightsController(),
                            new SandboxHighlightsController(),
                            new ADMissionGauntletTournamentView()
                        };
                    },
                    true, true);
        }

        /// <summary>
        /// Sets AD_Extra_Cost to the shortfall, e.g. 3000 gold gives 2000. The option is enabled
        /// only with gold strictly above LOW_PRICE, so exactly 5000 is not enough.
        /// </summary>
        private bool LowPriceConditon(MenuCallbackArgs args)
        {
            var show = true;
            MBTextManager.SetTextVariable("AD_Extra_Cost", LOW_PRICE - Hero.MainHero.Gold);
            var msg = new TextObject("{=strCannotPayMoney}{AD_Extra_Cost}{GOLD_ICON}");
            bool condition = LOW_PRICE < Hero.MainHero.Gold;

            return MenuHelper.SetOptionProperties(args, condition, show, msg);
        }

        /// <summary>
        /// Same check as LowPriceConditon against MIDDLE_PRICE; exactly 10000 gold leaves the
        /// option disabled.
        /// </summary>
        private bool MiddlePriceConditon(MenuCallbackArgs args)
        {
            var show = true;
            MBTextManager.SetTextVariable("AD_Extra_Cost", MIDDLE_PRICE - Hero.MainHero.Gold);
            var msg = new TextObject("{=strCannotPayMoney}{AD_Extra_Cost}{GOLD_ICON}");
            bool condition = MIDDLE_PRICE < Hero.MainHero.Gold;

            return MenuHelper.SetOptionProperties(args, condition, show, msg);
        }

        /// <summary>
        /// Same check against HIGH_PRICE; the option needs at least 15001 gold.
        /// </summary>
        private bool HighPriceConditon(MenuCallbackArgs args)
        {
            var show = true;
            MBTextManager.SetTextVariable("AD_Extra_Cost", HIGH_PRICE - Hero.MainHero.Gold);
            var msg = new TextObject("{=strCannotPayMoney}{AD_Extra_Cost}{GOLD_ICON}");
            bool condition = HIGH_PRICE < Hero.MainHero.Gold;

            return MenuHelper.SetOptionProperties(args, condition, show, msg);
        }

        /// <summary>
        /// Gates the self-run option on gold above MINE_PRICE, e.g. 100001 at least, and shows
        /// MINE_PRICE minus current gold as the shortfall.
        /// </summary>
        private bool MinePanConditon(MenuCallbackArgs args)
        {
            var show = true;
            MBTextManager.SetTextVariable("AD_Extra_Cost", MINE_PRICE - Hero.MainHero.Gold);
            var msg = new TextObject("{=strCannotPayMoney}{AD_Extra_Cost}{GOLD_ICON}");
            bool condition = MINE_PRICE < Hero.MainHero.Gold;

            return MenuHelper.SetOptionProperties(args, condition, show, msg);
        }

        /// <summary>
        /// Enables the option unconditionally, for steps that have no gold check.
        /// </summary>
        private bool NoCondition(MenuCallbackArgs args)
        {
            return true;
        }

        /// <summary>
        /// Maps the tier to its charge; any level other than LOW or MIDDLE costs HIGH_PRICE.
        /// </summary>
        private int GetTierPrice(TournamentGameLevel level)
        {
            if (level == TournamentGameLevel.LOW) return LOW_PRICE;
            if (level == TournamentGameLevel.MIDDLE) return MIDDLE_PRICE;
            return HIGH_PRICE;
        }

        /// <summary>
        /// Nothing is saved or loaded, so neither the hosting flag nor the chosen tier is kept in
        /// saves.
        /// </summary>
        public override void SyncData(IDataStore dataStore)
        {
        }
    }
}
