using TaleWorlds.CampaignSystem;

namespace ArmsDealer.Utils
{
    /// <summary>Saves and loads one value of a behaviour under its key.</summary>
    public static class ADDataStore
    {
        public static void SyncValue<T>(IDataStore dataStore, string key, ref T value)
        {
            dataStore.SyncData(key, ref value);
        }
    }
}
