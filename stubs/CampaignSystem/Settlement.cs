// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem
{
    public class Settlement : MBObjectBase
    {
        public static Settlement CurrentSettlement { get; set; }

        public TextObject Name { get; set; } = TextObject.Empty;

        private Town _town;
        private Village _village;

        /// <summary>Setting it also makes this the town's settlement.</summary>
        public Town Town
        {
            get => _town;
            set
            {
                _town = value;
                if (value != null)
                {
                    value.Settlement = this;
                }
            }
        }

        /// <summary>Setting it also makes this the village's settlement.</summary>
        public Village Village
        {
            get => _village;
            set
            {
                _village = value;
                if (value != null)
                {
                    value.Settlement = this;
                }
            }
        }

        public bool IsTown => Town != null && !Town.IsCastle;

        public bool IsCastle => Town != null && Town.IsCastle;

        public bool IsVillage => Village != null;

        private Hideout _hideout;

        /// <summary>Setting it also makes this the hideout's settlement.</summary>
        public Hideout Hideout
        {
            get => _hideout;
            set
            {
                _hideout = value;
                if (value != null)
                {
                    value.Settlement = this;
                }
            }
        }

        public bool IsHideout => Hideout != null;

        public Clan OwnerClan { get; set; }

        public PartyBase Party { get; }

        /// <summary>What is left of the settlement's defences, from 0 to 1.</summary>
        public float SettlementHitPoints { get; private set; } = 1f;

        /// <summary>The settlement's goods: its party's item roster.</summary>
        public ItemRoster ItemRoster => Party.ItemRoster;

        public List<Hero> Notables { get; } = new List<Hero>();

        public List<Village> BoundVillages { get; } = new List<Village>();

        /// <summary>The parties on the map that are in the settlement now.</summary>
        public List<MobileParty> Parties => MobileParty.All.Where(p => p.CurrentSettlement == this).ToList();

        /// <summary>The siege laid to the settlement, if any.</summary>
        public SiegeEvent SiegeEvent { get; set; }

        public bool IsUnderSiege => SiegeEvent != null;

        public bool IsUnderRaid => Village != null && Village.VillageState == VillageStates.BeingRaided;

        /// <summary>The last party that attacked the settlement.</summary>
        public MobileParty LastAttackerParty { get; set; }

        /// <summary>Every settlement registered with the object manager.</summary>
        public static List<Settlement> All => MBObjectManager.Instance.GetObjectTypeList<Settlement>();

        public CultureObject Culture { get; set; }

        /// <summary>The settlement's places.</summary>
        public LocationComplex LocationComplex { get; } = new LocationComplex();

        public T GetComponent<T>() where T : SettlementComponent => (Town as T) ?? (Village as T) ?? (Hideout as T);

        public Settlement()
        {
            Party = new PartyBase(this);
        }
    }

    /// <summary>A town or castle: its food, prosperity, security and loyalty are stored numbers.</summary>
    public class Town : Fief
    {
        public bool IsCastle { get; set; }

        public bool IsTown => !IsCastle;

        public float Prosperity { get; set; }

        /// <summary>How far the walls are built up, 1 to 3.</summary>
        public int WallLevel { get; set; } = 1;

        public int GetWallLevel() => WallLevel;

        public float Security { get; set; }

        public float Loyalty { get; set; }

        /// <summary>How much the food stocks change each day.</summary>
        public float FoodChange { get; set; }

        /// <summary>The most food the granary holds.</summary>
        public int FoodStocksLimit { get; set; } = 100;

        public TownMarketData MarketData { get; }

        public Town()
        {
            MarketData = new TownMarketData(this);
        }

        public int FoodStocksUpperLimit() => FoodStocksLimit;
    }

    /// <summary>A bandits' hideout: infested while a bandit clan holds it.</summary>
    public class Hideout : SettlementComponent
    {
        public static List<Hideout> All => Settlement.All.Where(s => s.IsHideout).Select(s => s.Hideout).ToList();

        public bool IsInfested => Settlement.OwnerClan != null;

        /// <summary>The bandit clan that holds the hideout, if any.</summary>
        public IFaction MapFaction => Settlement.OwnerClan?.MapFaction;
    }

    public enum VillageStates
    {
        Normal,
        BeingRaided,
        Looted
    }

    public class Village : SettlementComponent
    {
        public float Hearth { get; set; }

        public VillageStates VillageState { get; set; }

        /// <summary>The town whose market the village trades with.</summary>
        public Town MarketTown { get; set; }

        /// <summary>Hearth below 200 is low prosperity, below 600 middle, else high.</summary>
        public ProsperityLevel GetProsperityLevel()
        {
            if (Hearth < 200f)
            {
                return ProsperityLevel.Low;
            }
            return Hearth < 600f ? ProsperityLevel.Mid : ProsperityLevel.High;
        }

        /// <summary>Sets the village up as new: no longer looted or raided.</summary>
        public void OnInit()
        {
            VillageState = VillageStates.Normal;
        }
    }
}
