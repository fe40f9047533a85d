/*
 * Mod entry point. On load it reads the config, refreshes GlobalSettings and applies every Harmony
 * patch in the assembly. When a campaign game starts, it swaps three default party and clan models
 * for the mod's own and loads two string files. For both new and loaded campaigns it creates the
 * LogicArms and NewEvents singletons and then registers the mod's behaviours. Every application
 * tick polls for Ctrl+U on the campaign map to push the config screen, with a static flag keeping
 * a second copy from opening.
 */
using ArmsDealer.GUI;
using HarmonyLib;
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.GameComponents;
using TaleWorlds.CampaignSystem.SandBox.GameComponents.Map;
using TaleWorlds.CampaignSystem.SandBox.GameComponents.Party;
using TaleWorlds.Core;
using TaleWorlds.Engine.Screens;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace ArmsDealer
{
    public class SubModule : MBSubModuleBase
    {
        private static ConfigMenuGauntletScreen _configMenu;
        /// <summary>
        /// Set to true by OpenConfigurationScreen and never set back to false in this class. While
        /// it stays true, both OnKeyPress and OpenConfigurationScreen do nothing.
        /// </summary>
        public static bool _configurationSettingsIsOpen;

        protected override void OnSubModuleLoad()
        {
            // 读取config
            ConfigManager.Instance.ReadConfig();
            // GlobalSettings keeps the values read here; ConfigMenuVM.ExecuteDone compares an edited BlackFlagTroopNum with them.
            GlobalSettings.Instance.RefreshValues();
            // 运行Harmony补丁
            Harmony harmony = new Harmony("ArmsDealer");
            // Applies every Harmony-annotated patch in this assembly under the id "ArmsDealer".
            harmony.PatchAll();
            base.OnSubModuleLoad();
        }

        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            if (gameStarterObject is CampaignGameStarter campaignGameStarter)
            {
                ReplaceClanModel(campaignGameStarter);
                LoadADXmlFiles(campaignGameStarter);
            }
        }

        public override void OnCampaignStart(Game game, object starterObject)
        {
            if (game.GameType is Campaign)
            {
                CampaignGameStarter gameInitializer = starterObject as CampaignGameStarter;
                // New campaigns and loaded saves (OnGameLoaded below) both go through
                // AddBehaviors, so each session builds fresh singletons and behaviours.
                AddBehaviors(gameInitializer);
            }

        }

        // 读档时自动执行这个函数
        public override void OnGameLoaded(Game game, object initializerObject)
        {
            if (initializerObject is CampaignGameStarter campaignGameStarter)
            {
                AddBehaviors(campaignGameStarter);
            }
        }

        private void LoadADXmlFiles(CampaignGameStarter gameInitializer)
        {
            // Paths are built from BasePath.Name, so the module must sit in a folder named
            // ArmsDealer under Modules.
            gameInitializer.LoadGameTexts(BasePath.Name + "Modules/ArmsDealer/ModuleData/wanderer_strings.xml");
            gameInitializer.LoadGameTexts(BasePath.Name + "Modules/ArmsDealer/ModuleData/module_strings.xml");
        }


        protected override void OnBeforeInitialModuleScreenSetAsRoot()
        {
            InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=strWelcome}Use Ctrl + U to open config screen").ToString(), Colors.Yellow));
        }

        private void AddBehaviors(CampaignGameStarter gameInitializer)
        {
            // Constructed first because their constructors set the static instance fields.
            // Behaviours such as MainDialogCampaignBehavior read those fields in RegisterEvents
            // and SyncData.
            new LogicArms();
            new NewEvents();
            gameInitializer.AddBehavior(new AddMoneyToLordCampaignBehavior());
            gameInitializer.AddBehavior(new ADWandererBehavior());
            gameInitializer.AddBehavior(new TalkIgnoreDistance());

            gameInitializer.AddBehavior(new MainTroopLogic());

            ConfigManager.Instance.UpdateConfig();
            gameInitializer.AddBehavior(new BlackMarket());

            gameInitializer.AddBehavior(new CampaignBehavior());
            gameInitializer.AddBehavior(new MainDialogCampaignBehavior());
            gameInitializer.AddBehavior(new VillageRebuild());
            gameInitializer.AddBehavior(new GranaryCampaignBehavior());
            gameInitializer.AddBehavior(new UndergroundTournament());

            gameInitializer.AddBehavior(new ADTournamentBehavior());

            gameInitializer.AddBehavior(new TownBusinessStreet());

            gameInitializer.AddBehavior(new BankCampaignBehavior());
            gameInitializer.AddBehavior(new ClinicCampaignBehavior());
        }

        // 修改原模型
        private void ReplaceClanModel(CampaignGameStarter starter)
        {
            // If Models is not an IList<GameModel>, nothing is replaced. Each pass replaces every
            // entry matching the default type, and "is" also matches subclasses of it.
            if (starter.Models is IList<GameModel> modelList)
            {
                // 修改行进速度
                for (int i = 0; i < modelList.Count; i++)
                {
                    if (modelList[i] is DefaultPartySpeedCalculatingModel)
                    {
                        modelList[i] = new TroopSpeedModel();
                    }
                }

                // 修改士气模型
                for (int i = 0; i < modelList.Count; i++)
                {
                    if (modelList[i] is DefaultPartyMoraleModel)
                    {
                        modelList[i] = new TroopMoraleModel();
                    }
                }

                // 修改影响力获取
                for (int i = 0; i < modelList.Count; i++)
                {
                    if (modelList[i] is DefaultClanPoliticsModel)
                    {
                        modelList[i] = new ClanInfluenceModel();
                    }
                }
            }
        }

        // 按键触发
        private void OnKeyPress()
        {
            try
            {
                InputKey key = InputKey.U;
                // IsKeyDown stays true on every tick while the keys are held, so the open flag is
                // what stops repeated screen pushes.
                bool keysDown = Input.IsKeyDown(key) && (Input.IsKeyDown(InputKey.LeftControl) || Input.IsKeyDown(InputKey.RightControl));
                // Requires the active state to be exactly MapState, not a subclass, and neither a
                // mission nor a menu state. Any exception during these checks is ignored.
                bool onCampaignMap = Game.Current != null && Game.Current.GameStateManager != null
                    && Game.Current.GameStateManager.ActiveState != null
                    && Game.Current.GameStateManager.ActiveState.GetType() == typeof(MapState)
                    && !Game.Current.GameStateManager.ActiveState.IsMission
                    && !Game.Current.GameStateManager.ActiveState.IsMenuState;

                if (keysDown && !_configurationSettingsIsOpen && onCampaignMap)
                {
                    OpenConfigurationScreen();
                }
            }
            catch (Exception)
            {
                // 通常不会导致报错
            }
        }

        public static void OpenConfigurationScreen()
        {
            if (!_configurationSettingsIsOpen)
            {
                _configMenu = new ConfigMenuGauntletScreen();
                ScreenManager.PushScreen(_configMenu);
                _configurationSettingsIsOpen = true;
            }
        }

        public static void CloseConfigurationScreen()
        {
            // Relies on OpenConfigurationScreen having created _configMenu, and leaves
            // _configurationSettingsIsOpen unchanged.
            _configMenu.CloseConfigurationMenu();
        }

        # region HotKey
        /// <summary>
        /// Runs on every application tick, including outside a campaign; the map-state check in
        /// OnKeyPress filters those cases.
        /// </summary>
        protected override void OnApplicationTick(float dt)
        {
            OnKeyPress();
        }

        #endregion HotKey
    }
}
