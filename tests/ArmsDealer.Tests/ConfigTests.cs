/*
 * Checks that ReadConfig creates the config file with defaults when none exists, picks up values
 * edited in the file, and falls back to defaults when the file cannot be parsed.
 */
using System.IO;
using Xunit;

namespace ArmsDealer.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void ReadConfigWritesTheDefaultsWhenThereIsNoFileAndLoadsWhatTheFileHolds()
        {
            // The file is deleted first so that ReadConfig has to create it.
            string path = TestConfig.ConfigPath;
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            ConfigManager.Instance.ReadConfig();

            Assert.True(File.Exists(path));
            Assert.Equal(5, ConfigManager.Instance.Config.AddMoneyToLord);

            // Only the one element is edited, from 5 to 7, so the second read must reflect the
            // file and not keep the earlier value.
            File.WriteAllText(path, File.ReadAllText(path).Replace("<AddMoneyToLord>5</AddMoneyToLord>", "<AddMoneyToLord>7</AddMoneyToLord>"));
            ConfigManager.Instance.ReadConfig();

            Assert.Equal(7, ConfigManager.Instance.Config.AddMoneyToLord);

            // A file that cannot be read leaves the defaults in use, not no config at all.
            File.WriteAllText(path, "<ArmsConfig>");
            // Config is cleared so that the fallback must build fresh defaults, rather than keep
            // the object from the earlier read.
            ConfigManager.Instance.Config = null;
            ConfigManager.Instance.ReadConfig();

            Assert.Equal(5, ConfigManager.Instance.Config.AddMoneyToLord);
            // The file is removed so that no changed state is left behind.
            File.Delete(path);
        }
    }
}
