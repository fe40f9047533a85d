using System;
using System.IO;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ArmsDealer.Tests
{
    /// <summary>Gives the program a config file of the test run's own, in a temporary folder, before the
    /// program first reads it. On Mono the documents folder is read once when the process starts, so
    /// moving HOME from here would not keep the tests off the user's own config.xml.</summary>
    internal static class TestConfig
    {
        public static readonly string Folder;

        public static readonly string ConfigPath;

        static TestConfig()
        {
            Folder = Path.Combine(Path.GetTempPath(), "ArmsDealerTests-" + Guid.NewGuid().ToString("N"));
            ConfigPath = Path.Combine(Folder, "config.xml");
            typeof(ConfigManager).GetField("configPath", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(ConfigManager.Instance, ConfigPath);
        }
    }
}
