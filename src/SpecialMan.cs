using System;
using TaleWorlds.CampaignSystem;

namespace ArmsDealer
{
    /// <summary>
    /// This is a plain data holder with public fields and no checks.
    /// </summary>
    public class SpecialMan
    {
        public String Name;      // 名前
        public Role Role;        // 役割 選手：PARTICIPANT 観客：ONLOOKER
        public int ParticipantNumber;  // ゼッケン番号
        public int BetWager;     // 勝利金額
        public Hero Hero;        // 挑戦者としてのヒーロー
    }
}
