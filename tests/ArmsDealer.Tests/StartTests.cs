/*
 * Starts a fresh campaign through TestGame and checks the module from the outside. The first test
 * follows start-up: the config file is written, the hint message appears, the game models are
 * replaced, the Harmony patch is in place and the item stats are applied. It then walks through
 * the bank menus to read a localized option text. The second test sets two values, saves, changes
 * both and loads, so each assert fails unless the save carries the earlier value back.
 */
using System.IO;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.GameComponents;
using TaleWorlds.CampaignSystem.SandBox.GameComponents.Map;
using TaleWorlds.CampaignSystem.SandBox.GameComponents.Party;
using TaleWorlds.Core;
using TaleWorlds.ObjectSystem;
using Xunit;

namespace ArmsDealer.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartingTheModuleLoadsTheConfigSwapsTheModelsAndAppliesTheItemStats()
        {
            TestGame.StartNewCampaign();

            Assert.True(File.Exists(TestConfig.ConfigPath));
            Assert.Contains(InformationManager.Messages, m => m.Information == "Use Ctrl + U to open config screen");
            // The three module models must be registered and the default speed, morale and
            // politics models must be gone; comparing exact types means a module model deriving
            // from a default does not trip DoesNotContain.
            GameModel[] models = Campaign.Current.CampaignGameStarter.Models.ToArray();
            Assert.Contains(models, m => m is TroopSpeedModel);
            Assert.Contains(models, m => m is TroopMoraleModel);
            Assert.Contains(models, m => m is ClanInfluenceModel);
            Assert.DoesNotContain(models, m => m.GetType() == typeof(DefaultPartySpeedCalculatingModel)
                || m.GetType() == typeof(DefaultPartyMoraleModel) || m.GetType() == typeof(DefaultClanPoliticsModel));
            Assert.Contains(HarmonyLib.Harmony.GetAllPatchedMethods(), m => m.Name == "KillCheats");
            // The thrust damage is read back from the object manager, so it matches only when the
            // config value was written onto the item during start-up.
            Assert.Equal(ConfigManager.Instance.Config.ChengyingThrustDamage,
                MBObjectManager.Instance.GetObject<ItemObject>("ad_chengying").PrimaryWeapon.ThrustDamage);

            // The bank is reached the way a player would reach it: the town, then its business
            // street, then the bank, then joining.
            PlayerEncounter.EnterSettlement(MBObjectManager.Instance.GetObject<Settlement>("town_empire_1"));
            Campaign.Current.GameMenuManager.ChooseOption("go_business_street");
            Campaign.Current.GameMenuManager.ChooseOption("go_bank");
            Campaign.Current.GameMenuManager.ChooseOption("join_bank");

            // "{=adMenuKnowBank}" has no text of its own: the words come from the module's string file.
            Assert.Equal("Understood", Campaign.Current.GameMenuManager.GetShownOptions().Single(o => o.Key.IdString == "konw_bank").Key.Text.ToString());
        }

        [Fact]
        public void ALoadGivesBackTheValuesAsTheyWereWhenSaved()
        {
            TestGame.StartNewCampaign();
            // allowBetray is false when the game is saved and true afterwards, so only a load that
            // restores saved state brings back false.
            NewEvents.instance.allowBetray = false;
            Settlement town = MBObjectManager.Instance.GetObject<Settlement>("town_empire_1");
            town.OwnerClan = Clan.PlayerClan;
            PlayerEncounter.EnterSettlement(town);
            Campaign.Current.GameMenuManager.ChooseOption("town_keep");
            Campaign.Current.GameMenuManager.ChooseOption("AD_Manage_DIY_Troops");
            Campaign.Current.GameMenuManager.ChooseOption("DIY_Troops_1");
            // The name typed into the text inquiry becomes the name of the first custom troop
            // slot.
            InformationManager.AnswerTextInquiry("Tiger");

            TestGame.Module.SaveGame();
            NewEvents.instance.allowBetray = true;
            // Renaming to Wolf after the save is what the load must undo; the option reads Manage
            // Tiger only if the saved name came back.
            Campaign.Current.GameMenuManager.ChooseOption("DIY_Name");
            InformationManager.AnswerTextInquiry("Wolf");
            TestGame.Module.LoadGame();

            Assert.False(NewEvents.instance.allowBetray);
            PlayerEncounter.EnterSettlement(town);
            Campaign.Current.GameMenuManager.ChooseOption("town_keep");
            Campaign.Current.GameMenuManager.ChooseOption("AD_Manage_DIY_Troops");
            Assert.Equal("Manage Tiger", Campaign.Current.GameMenuManager.GetShownOptions().Single(o => o.Key.IdString == "DIY_Troops_1").Key.Text.ToString());
        }
    }
}
