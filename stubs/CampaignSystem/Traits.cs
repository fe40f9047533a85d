// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem
{
    /// <summary>A personality trait; a hero holds a level in each (0 by default, may be negative).</summary>
    public sealed class TraitObject : MBObjectBase
    {
        public TraitObject(string stringId)
        {
            StringId = stringId;
        }
    }

    /// <summary>The traits ArmsDealer reads.</summary>
    public static class DefaultTraits
    {
        public static TraitObject Honor { get; } = new TraitObject("Honor");
        public static TraitObject Valor { get; } = new TraitObject("Valor");
        public static TraitObject Generosity { get; } = new TraitObject("Generosity");
        public static TraitObject Gambler { get; } = new TraitObject("Gambler");
        public static TraitObject Authoritarian { get; } = new TraitObject("Authoritarian");
        public static TraitObject Fighter { get; } = new TraitObject("Fighter");
        public static TraitObject Thug { get; } = new TraitObject("Thug");
    }
}
