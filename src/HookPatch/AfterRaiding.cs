using TaleWorlds.CampaignSystem;

namespace ArmsDealer.HookPatch
{
    /// <summary>
    /// After a won raid, the companion lord_ad_npc_zhangsan wants a word: CampaignBehavior finds him
    /// and sets ADWandererBehavior.TalkReasonZhangSan, and going to see him opens the talk whose
    /// "start" lines test that reason.
    /// </summary>
    public class AfterRaiding
    {
        public static Hero zhangsan;

        public static void MeetZhangsan()
        {
            PartyBase party = MobileParty.MainParty.Party;
            ConversationCharacterData playerData = new ConversationCharacterData(CharacterObject.PlayerCharacter, party, true, false, false, false);
            ConversationCharacterData zhangsanData = new ConversationCharacterData(zhangsan.CharacterObject, party, true, false, false, false);
            CampaignMission.OpenConversationMission(playerData, zhangsanData, "", "");
        }
    }
}
