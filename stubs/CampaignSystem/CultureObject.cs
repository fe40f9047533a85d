// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using TaleWorlds.Core;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem
{
    /// <summary>A culture (empire, sturgia, ...), by StringId.</summary>
    public class CultureObject : BasicCultureObject
    {
        public uint Color { get; set; }

        public uint Color2 { get; set; }

        /// <summary>The troop that the culture's recruits start as.</summary>
        public CharacterObject BasicTroop { get; set; }
    }
}
