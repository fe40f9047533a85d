// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.CampaignSystem
{
    /// <summary>Who takes part in a conversation, and with which party.</summary>
    public struct ConversationCharacterData
    {
        public CharacterObject Character;
        public PartyBase Party;
        public bool NoHorse;
        public bool NoWeapon;
        public bool SpawnAfterFight;
        public bool IsCivilianEquipmentRequiredForLeader;

        public ConversationCharacterData(CharacterObject character, PartyBase party = null, bool noHorse = false, bool noWeapon = false,
            bool spawnAfterFight = false, bool isCivilianEquipmentRequiredForLeader = false)
        {
            Character = character;
            Party = party;
            NoHorse = noHorse;
            NoWeapon = noWeapon;
            SpawnAfterFight = spawnAfterFight;
            IsCivilianEquipmentRequiredForLeader = isCivilianEquipmentRequiredForLeader;
        }
    }

    public enum ConversationContext
    {
        Default,
        PartyEncounter,
        CapturedLord,
        FreedHero,
        BreakingOutFromPrison
    }

    public static class CampaignMission
    {
        /// <summary>No scene here: the conversation with the other character opens at once.</summary>
        public static void OpenConversationMission(ConversationCharacterData playerCharacterData, ConversationCharacterData conversationPartnerData,
            string specialScene = "", string sceneLevels = "")
        {
            Campaign.Current.ConversationManager.StartConversation(conversationPartnerData.Character);
        }
    }
}
