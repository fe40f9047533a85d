// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.CampaignSystem
{
    /// <summary>A party's map icon. The stand-in has no map to draw, so marking it dirty only records that
    /// it needs redrawing.</summary>
    public class PartyVisual
    {
        private bool _mapIconDirty;

        public void SetMapIconAsDirty() => _mapIconDirty = true;
    }
}
