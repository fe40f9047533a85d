// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem
{
    public interface IFaction
    {
        string StringId { get; }

        TextObject Name { get; }

        Hero Leader { get; }

        bool IsKingdomFaction { get; }

        bool IsAtWarWith(IFaction other);

        bool IsEliminated { get; }

        uint Color { get; }

        uint Color2 { get; }

        List<Settlement> Settlements { get; }
    }

    public class Clan : MBObjectBase, IFaction
    {
        public static Clan PlayerClan { get; set; }

        public TextObject Name { get; set; } = TextObject.Empty;

        public Hero Leader { get; set; }

        private Kingdom _kingdom;

        /// <summary>Setting it moves the clan from the old kingdom's Clans to the new one's.</summary>
        public Kingdom Kingdom
        {
            get => _kingdom;
            set
            {
                _kingdom?.Clans.Remove(this);
                _kingdom = value;
                if (value != null && !value.Clans.Contains(this))
                {
                    value.Clans.Add(this);
                }
            }
        }

        public IFaction MapFaction => Kingdom != null ? (IFaction)Kingdom : this;

        public bool IsKingdomFaction => false;

        public bool IsMinorFaction { get; set; }

        /// <summary>Every registered bandit clan.</summary>
        public static IEnumerable<Clan> BanditFactions => MBObjectManager.Instance.GetObjectTypeList<Clan>().Where(c => c.IsBanditFaction);

        public bool IsAtWarWith(IFaction other) => FactionManager.IsAtWar(this, other);

        public float Influence { get; set; }

        public float Renown { get; set; }

        public int Tier { get; set; }

        public List<Hero> Heroes { get; } = new List<Hero>();

        /// <summary>The clan's wanderers: its companions.</summary>
        public List<Hero> Companions => Heroes.Where(h => h.IsWanderer).ToList();

        /// <summary>
        /// A fixed, settable number here, 3 unless changed; the game works out a clan's companion
        /// limit from its tier.
        /// </summary>
        public int CompanionLimit { get; set; } = 3;

        public bool IsBanditFaction { get; set; }

        public CultureObject Culture { get; set; }

        public bool IsEliminated { get; set; }

        public uint Color { get; set; }

        public uint Color2 { get; set; }

        public List<Settlement> Settlements { get; } = new List<Settlement>();
    }

    public class Kingdom : MBObjectBase, IFaction
    {
        public TextObject Name { get; set; } = TextObject.Empty;

        /// <summary>Every kingdom registered with the object manager.</summary>
        public static List<Kingdom> All => MBObjectManager.Instance.GetObjectTypeList<Kingdom>();

        public Hero Leader => RulingClan?.Leader;

        public Hero Ruler => RulingClan?.Leader;

        public Clan RulingClan { get; set; }

        public IFaction MapFaction => this;

        public bool IsEliminated { get; set; }

        public uint Color { get; set; }

        public uint Color2 { get; set; }

        public bool IsKingdomFaction => true;

        private readonly List<Clan> _clans = new List<Clan>();

        public List<Clan> Clans => _clans;

        /// <summary>The fiefs of its clans.</summary>
        public List<Settlement> Settlements => Clans.SelectMany(c => c.Settlements).ToList();

        /// <summary>The men in the parties of its clans' heroes.</summary>
        public float TotalStrength => Clans.SelectMany(c => c.Heroes).Select(h => h.PartyBelongedTo).Where(p => p != null)
            .Distinct().Sum(p => p.MemberRoster.TotalManCount);

        public bool IsAtWarWith(IFaction other) => FactionManager.IsAtWar(this, other);
    }
}
