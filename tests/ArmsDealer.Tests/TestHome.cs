using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ArmsDealer.Tests
{
    /// <summary>Points HOME (the user's documents folder, where the config goes) at a temporary folder
    /// before the program first reads it.</summary>
    internal static class TestHome
    {
        public static readonly string Folder;

        static TestHome()
        {
            Folder = Path.Combine(Path.GetTempPath(), "ArmsDealerTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("HOME", Folder);
        }

        public static string ConfigPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
            "Mount and Blade II Bannerlord", "Configs", "ArmsDealer", "config.xml");
    }
}
