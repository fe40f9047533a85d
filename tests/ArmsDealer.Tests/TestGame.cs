using TaleWorlds.MountAndBlade;

namespace ArmsDealer.Tests
{
    /// <summary>Starts the program as the host does: the modules load once per test run (Harmony
    /// patches stay applied), and each test gets a new campaign.</summary>
    internal static class TestGame
    {
        private static Module _module;

        public static Module Module
        {
            get
            {
                if (_module == null)
                {
                    _ = TestConfig.Folder;
                    _module = Module.Load();
                }
                return _module;
            }
        }

        public static Module StartNewCampaign()
        {
            Module.StartNewCampaign();
            return Module;
        }
    }
}
