/*
 * Shows the mod's configuration view as a full screen. Initialization loads the options sprites,
 * binds a ConfigMenuVM to the ArmsDealerConfigScreen movie on a focused input layer, and forces
 * vsync; finalization unloads the sprites and stops forcing vsync. Each frame it closes the screen
 * when no prompt is open and either the view model is finished or Exit is released. It also
 * applies a pending reset request once.
 */
using TaleWorlds.Library;
using TaleWorlds.CampaignSystem;
using TaleWorlds.TwoDimension;
using TaleWorlds.Core;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.Engine.Screens;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.InputSystem;
using TaleWorlds.Engine;
using TaleWorlds.Localization;

namespace ArmsDealer.GUI
{
    internal class ConfigMenuGauntletScreen : ScreenBase
    {
        private GauntletLayer _gauntletLayer;

        private ConfigMenuVM _dataSource;

        private GauntletMovie _gauntletMovie;

        private SpriteCategory _spriteCategory;

        protected override void OnInitialize()
        {
            base.OnInitialize();
            SpriteData spriteData = UIResourceManager.SpriteData;
            TwoDimensionEngineResourceContext resourceContext = UIResourceManager.ResourceContext;
            ResourceDepot uIResourceDepot = UIResourceManager.UIResourceDepot;
            _spriteCategory = spriteData.SpriteCategories["ui_options"];
            // Loaded here and unloaded in OnFinalize, so the category stays loaded for the
            // screen's whole life.
            _spriteCategory.Load(resourceContext, uIResourceDepot);
            _dataSource = new ConfigMenuVM();
            _gauntletLayer = new GauntletLayer(4000, "GauntletLayer");
            _gauntletMovie = _gauntletLayer.LoadMovie("ArmsDealerConfigScreen", _dataSource);
            _gauntletLayer.Input.RegisterHotKeyCategory(HotKeyManager.GetCategory("GenericPanelGameKeyCategory"));
            // Restricts input to this layer while it is open.
            _gauntletLayer.InputRestrictions.SetInputRestrictions();
            _gauntletLayer.IsFocusLayer = true;
            AddLayer(_gauntletLayer);
            ScreenManager.TrySetFocus(_gauntletLayer);
            Utilities.SetForceVsync(true);
        }

        public void CloseConfigurationMenu()
        {
            _dataSource.ExecuteCancel();
        }

        protected override void OnFinalize()
        {
            base.OnFinalize();
            _spriteCategory.Unload();
            Utilities.SetForceVsync(false);
        }

        protected override void OnDeactivate()
        {
            LoadingWindow.EnableGlobalLoadingWindow(false);
        }

        protected override void OnFrameTick(float dt)
        {
            base.OnFrameTick(dt);
            // An open prompt blocks both close paths, so Exit cannot dismiss the screen while the
            // prompt needs an answer.
            if ((SubModule._configurationSettingsIsOpen && _dataSource.IsFinished && !_dataSource.PromptIsOpen) || (_gauntletLayer.Input.IsHotKeyReleased("Exit") && !_dataSource.PromptIsOpen))
            {
                _dataSource.UnpauseGame();
                ScreenManager.PopScreen();
                // Clearing the flag ends the first close condition, so the pop happens once.
                SubModule._configurationSettingsIsOpen = false;
            }
            if (_dataSource.ResetMode)
            {
                ConfigManager.Instance.Config.ResetToDefault();
                ConfigManager.Instance.UpdateConfig();
                GlobalSettings.Instance.RefreshValues();
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=adConfigResetAllconfigSuccess}The ArmsDealer Configuration has been reset to its default values.").ToString(), Color.FromUint(0xE6B812u)));
                // Clearing ResetMode right after applying the defaults keeps the reset and its
                // message from repeating on the next frame.
                _dataSource.ResetMode = false;
            }
        }
    }
}
