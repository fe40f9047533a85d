// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: the wars between
// factions, which DeclareWarAction starts and IFaction.IsAtWarWith reads.
using System.Collections.Generic;

namespace TaleWorlds.CampaignSystem
{
    internal static class FactionManager
    {
        private static readonly HashSet<KeyValuePair<IFaction, IFaction>> Wars = new HashSet<KeyValuePair<IFaction, IFaction>>();

        internal static void DeclareWar(IFaction faction1, IFaction faction2)
        {
            if (faction1 != faction2)
            {
                Wars.Add(new KeyValuePair<IFaction, IFaction>(faction1, faction2));
            }
        }

        /// <summary>No faction is at war any more (a new world).</summary>
        internal static void Clear() => Wars.Clear();

        /// <summary>A clan is at war where it or its kingdom is.</summary>
        internal static bool IsAtWar(IFaction faction1, IFaction faction2)
        {
            IFaction[] sides1 = { faction1, (faction1 as Clan)?.MapFaction ?? faction1 };
            IFaction[] sides2 = { faction2, (faction2 as Clan)?.MapFaction ?? faction2 };
            foreach (IFaction side1 in sides1)
            {
                foreach (IFaction side2 in sides2)
                {
                    if (side1 != side2 && (Wars.Contains(new KeyValuePair<IFaction, IFaction>(side1, side2))
                        || Wars.Contains(new KeyValuePair<IFaction, IFaction>(side2, side1))))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
