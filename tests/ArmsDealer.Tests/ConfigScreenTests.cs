/*
 * Opens the mod's settings screen with Ctrl+U on a fresh campaign and checks how it behaves.
 * Confirm applies changes to the item data and writes them to the config file, Cancel and Escape
 * leave everything as it was, Reset asks before restoring defaults, and Confirm asks for a reload
 * after a BlackFlag Troop Num change. The view model is reached through the top screen's single
 * Gauntlet layer.
 */
using System.IO;
using System.Linq;
using ArmsDealer.GUI;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.Engine.Screens;
using TaleWorlds.InputSystem;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using Xunit;

namespace ArmsDealer.Tests
{
    public class ConfigScreenTests
    {
        /// <summary>
        /// Both keys go down in the same frame so the chord is seen. They are then released and
        /// ticked again, so a later press counts as a new one.
        /// </summary>
        private static void PressCtrlU(Module module)
        {
            Input.PressKey(InputKey.LeftControl);
            Input.PressKey(InputKey.U);
            module.Tick();
            Input.ReleaseKey(InputKey.LeftControl);
            Input.ReleaseKey(InputKey.U);
            module.Tick();
        }

        private static ConfigMenuVM OpenScreen()
        {
            Module module = TestGame.StartNewCampaign();
            // The flag is static and survives from one campaign to the next, so it is cleared to
            // let Ctrl+U open the screen.
            SubModule._configurationSettingsIsOpen = false;
            PressCtrlU(module);
            // Single throws unless there is exactly one Gauntlet layer with exactly one movie.
            return (ConfigMenuVM)ScreenManager.TopScreen.Layers.OfType<GauntletLayer>().Single().Movies.Single().DataSource;
        }

        [Fact]
        public void CtrlUOpensTheScreenOnlyOnThePlainMap()
        {
            Module module = TestGame.StartNewCampaign();
            SubModule._configurationSettingsIsOpen = false;
            // Entering the town leaves a game menu open. Ctrl+U opens nothing until ExitMenu
            // returns to the plain map.
            PlayerEncounter.EnterSettlement(MBObjectManager.Instance.GetObject<Settlement>("town_empire_1"));
            PressCtrlU(module);
            Assert.Null(ScreenManager.TopScreen);

            Campaign.Current.GameMenuManager.ExitMenu();
            PressCtrlU(module);

            Assert.IsType<ConfigMenuGauntletScreen>(ScreenManager.TopScreen);
            // While the screen is up, the active game state is marked as disabled by the user.
            Assert.True(Game.Current.GameStateManager.ActiveStateDisabledByUser);
        }

        [Fact]
        public void ConfirmWritesTheFileAndAppliesTheStatsWhileCancelLeavesThem()
        {
            ConfigMenuVM screen = OpenScreen();
            NumbericOptionDataVM thrust = screen.MeleeOptions.Options.OfType<NumbericOptionDataVM>().First(o => o.Name.Contains("Chengying Thrust Damage"));
            int before = ConfigManager.Instance.Config.ChengyingThrustDamage;

            thrust.OptionValue = before + 10;
            // Cancel discards the edited value, so the stored config keeps the old one.
            screen.ExecuteCancel();
            Assert.Equal(before, ConfigManager.Instance.Config.ChengyingThrustDamage);

            screen = OpenScreen();
            thrust = screen.MeleeOptions.Options.OfType<NumbericOptionDataVM>().First(o => o.Name.Contains("Chengying Thrust Damage"));
            thrust.OptionValue = before + 10;
            // Done both changes the item's thrust damage and writes the new value as an XML
            // element in the config file.
            screen.ExecuteCommand("ExecuteDone");

            Assert.Equal(before + 10, MBObjectManager.Instance.GetObject<ItemObject>("ad_chengying").PrimaryWeapon.ThrustDamage);
            Assert.Contains("<ChengyingThrustDamage>" + (before + 10) + "</ChengyingThrustDamage>", File.ReadAllText(TestConfig.ConfigPath));
        }
    
        [Fact]
        public void ExitClosesTheScreenWithoutSaving()
        {
            ConfigMenuVM screen = OpenScreen();
            // The file text is kept so that the end of the test can prove Escape wrote nothing.
            string file = File.ReadAllText(TestConfig.ConfigPath);
            screen.MeleeOptions.Options.OfType<NumbericOptionDataVM>().First().OptionValue += 1;

            Input.PressKey(InputKey.Escape);
            TestGame.Module.Tick();
            Input.ReleaseKey(InputKey.Escape);
            TestGame.Module.Tick();

            Assert.Null(ScreenManager.TopScreen);
            Assert.False(SubModule._configurationSettingsIsOpen);
            Assert.Equal(file, File.ReadAllText(TestConfig.ConfigPath));
        }
    

        [Fact]
        public void ResetPutsTheDefaultsBackAfterTheConfirmedPrompt()
        {
            ConfigMenuVM screen = OpenScreen();
            screen.MeleeOptions.Options.OfType<NumbericOptionDataVM>().First(o => o.Name.Contains("Chengying Thrust Damage")).OptionValue = 300;
            // With the last logical toggle on, Done opens a confirm prompt and leaves the screen
            // open instead of saving the 300.
            screen.LogicalOptions.Options.OfType<ToggleOptionDataVM>().Last().OptionValueAsBoolean = true;
            screen.ExecuteCommand("ExecuteDone");
            TestGame.Module.Tick();
            Assert.IsType<ConfigMenuGauntletScreen>(ScreenManager.TopScreen);

            // Answering yes restores the defaults: thrust damage 120 on the item and in the file,
            // and the screen closes.
            InformationManager.AnswerInquiry(true);
            TestGame.Module.Tick();

            Assert.Null(ScreenManager.TopScreen);
            Assert.Equal(120, MBObjectManager.Instance.GetObject<ItemObject>("ad_chengying").PrimaryWeapon.ThrustDamage);
            Assert.Contains("<ChengyingThrustDamage>120</ChengyingThrustDamage>", File.ReadAllText(TestConfig.ConfigPath));
        }

        [Fact]
        public void ConfirmAsksForAReloadOnlyWhenBlackFlagTroopNumChanges()
        {
            ConfigMenuVM screen = OpenScreen();
            // Raising the troop number by 1 makes Done open the reload prompt.
            screen.LogicalOptions.Options.OfType<NumbericOptionDataVM>().First(o => o.Name == "BlackFlag Troop Num").OptionValue += 1;
            screen.ExecuteCommand("ExecuteDone");
            Assert.Equal("需要重新加载存档", ((InquiryData)InformationManager.OpenInquiry).TitleText);
            InformationManager.AnswerInquiry(true);

            screen = OpenScreen();
            // The screen is reopened with nothing changed, and Done then opens no prompt.
            screen.ExecuteCommand("ExecuteDone");
            Assert.Null(InformationManager.OpenInquiry);
        }
    }
}
