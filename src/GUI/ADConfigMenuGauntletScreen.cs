/*
 * Shows this mod's configuration menu as a full-focus Gauntlet screen. OnInitialize loads the
 * "ui_options" sprites, builds an ADConfigVM and loads the "ArmsDealerConfigScreen" movie on a
 * layer that takes all input and focus. OnFrameTick closes the screen when the Exit hotkey is
 * released, but only while SubModule._configurationSettingsIsOpen is set. OnFinalize unloads the
 * sprites and undoes the vsync forcing that OnInitialize turned on.
 */
using ArmsDealer.Utils;
using TaleWorlds.Engine;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.Library;
using TaleWorlds.ScreenSystem;
using TaleWorlds.TwoDimension;
using TaleWorlds.InputSystem;

namespace ArmsDealer.GUI
{
    class ADConfigMenuGauntletScreen : ScreenBase
    {
        private GauntletLayer _gauntletLayer;

        private ADConfigVM _dataSource;

        private IGauntletMovie _gauntletMovie;

        private SpriteCategory _spriteCategory;

        protected override void OnInitialize()
        {
            base.OnInitialize();
            SpriteData spriteData = UIResourceManager.SpriteData;
           
            var resourceContext = UIResourceManager.ResourceContext;
            var resourceProvider = UIResourceManager.UIResourceDepot;
            // The sprite category is kept in a field so that OnFinalize can unload the same
            // category this method loaded.
            this._spriteCategory = spriteData.SpriteCategories["ui_options"];
            this._spriteCategory.Load(resourceContext, resourceProvider);
            this._dataSource = new ADConfigVM(true);
            this._gauntletLayer = new GauntletLayer(4000, "GauntletLayer", false);
            this._gauntletMovie = this._gauntletLayer.LoadMovie("ArmsDealerConfigScreen", this._dataSource);

            // Registering the generic panel category is what gives the layer the "Exit" hotkey
            // that OnFrameTick polls.
            this._gauntletLayer.Input.RegisterHotKeyCategory(HotKeyManager.GetCategory("GenericPanelGameKeyCategory"));

            // All input is restricted to this layer, so the game underneath gets no input while
            // the menu is open.
            this._gauntletLayer.InputRestrictions.SetInputRestrictions(true, InputUsageMask.All);
            this._gauntletLayer.IsFocusLayer = true;
            this.AddLayer(this._gauntletLayer);
            ScreenManager.TrySetFocus(this._gauntletLayer);
            global::TaleWorlds.Engine.Utilities.SetForceVsync(true);
            
        }

        /// <summary>
        /// Closing is handed to the view model, which owns the close logic.
        /// </summary>
        public void CloseConfigurationMenu()
        {
            this._dataSource.HandleClose();
        }

        protected override void OnFinalize()
        {
            base.OnFinalize();
            
            this._spriteCategory.Unload();
            global::TaleWorlds.Engine.Utilities.SetForceVsync(false);
        }

        protected override void OnDeactivate()
        {
            LoadingWindow.DisableGlobalLoadingWindow();
        }

        protected override void OnFrameTick(float dt)
        {
            base.OnFrameTick(dt);
            // Popping the screen and clearing the shared flag go together, so that later frames do
            // not try to pop again.
            if (SubModule._configurationSettingsIsOpen && this._gauntletLayer.Input.IsHotKeyReleased("Exit"))
            {
                ScreenManager.PopScreen();
                SubModule._configurationSettingsIsOpen = false;
                
            }
        }


    }
}
