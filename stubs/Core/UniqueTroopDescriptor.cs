// Stand-in for the game's TaleWorlds.Core, not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.Core
{
    /// <summary>Names one troop by its seed; a roster's troops are counted, not named, so a default one (seed 0) names none.</summary>
    public struct UniqueTroopDescriptor
    {
        public int UniqueSeed { get; }

        public bool IsValid => UniqueSeed != 0;

        public UniqueTroopDescriptor(int uniqueSeed)
        {
            UniqueSeed = uniqueSeed;
        }
    }
}
