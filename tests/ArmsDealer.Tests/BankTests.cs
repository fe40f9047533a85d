using System;
using System.Linq;
using ArmsDealer.GUI;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.Engine.Screens;
using TaleWorlds.InputSystem;
using TaleWorlds.MountAndBlade;
using Xunit;

namespace ArmsDealer.Tests
{
    public class BankTests
    {
        private static void SetLegacyToggle(bool? on)
        {
            SubModule._configurationSettingsIsOpen = false;
            Input.PressKey(InputKey.LeftControl);
            Input.PressKey(InputKey.U);
            TestGame.Module.Tick();
            Input.ReleaseKey(InputKey.LeftControl);
            Input.ReleaseKey(InputKey.U);
            TestGame.Module.Tick();
            ConfigMenuVM screen = (ConfigMenuVM)ScreenManager.TopScreen.Layers.OfType<GauntletLayer>().Single().Movies.Single().DataSource;
            var t = screen.LogicalOptions.Options.OfType<ToggleOptionDataVM>().Single(o => o.Name.Contains("Toggle Legacy Task"));
            Console.Error.WriteLine("before " + t.OptionValueAsBoolean + " cfg " + ConfigManager.Instance.Config.ToggleLegacyTask);
            if (on.HasValue) t.OptionValueAsBoolean = on.Value;
            screen.ExecuteCommand("ExecuteDone");
            TestGame.Module.Tick();
            Console.Error.WriteLine("config " + ConfigManager.Instance.Config.ToggleLegacyTask + " quests " + Campaign.Current.QuestManager.Quests.Count);
        }

        [Fact]
        public void Dbg()
        {
            TestGame.StartNewCampaign();
            SetLegacyToggle(true);
            SetLegacyToggle(false);
            SetLegacyToggle(true);
            SetLegacyToggle(null);
        }
    }
}
