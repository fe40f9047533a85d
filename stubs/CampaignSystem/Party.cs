// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem
{
    public class PartyBase : IBattleCombatant
    {
        public static PartyBase MainParty => MobileParty.MainParty?.Party;

        public MobileParty MobileParty { get; }

        public Settlement Settlement { get; }

        public TroopRoster MemberRoster { get; } = new TroopRoster();

        public TroopRoster PrisonRoster { get; } = new TroopRoster();

        public ItemRoster ItemRoster { get; private set; } = new ItemRoster();

        private Hero _owner;

        /// <summary>Its leader, or for a settlement's party the owner clan's leader, unless set.</summary>
        public Hero Owner
        {
            get => _owner ?? MobileParty?.LeaderHero ?? Settlement?.OwnerClan?.Leader;
            set => _owner = value;
        }

        /// <summary>The side of the battle the party is in, if any.</summary>
        public MapEventSide MapEventSide { get; set; }

        public BattleSideEnum Side => MapEventSide?.MissionSide ?? BattleSideEnum.None;

        public Hero LeaderHero => MobileParty?.LeaderHero;

        public CharacterObject Leader => LeaderHero?.CharacterObject ?? (MemberRoster.Count > 0 ? MemberRoster.GetElementCopyAtIndex(0).Character : null);

        public int NumberOfAllMembers => MemberRoster.TotalManCount;

        public int PartySizeLimit { get; set; } = 100;

        public PartyVisual Visuals { get; } = new PartyVisual();

        /// <summary>Changes how many of the member roster entry at the index are wounded (a negative count heals them).</summary>
        public void WoundMemberRosterElementsWithIndex(int index, int numberToWound)
        {
            MemberRoster.AddToCountsAtIndex(index, 0, numberToWound);
        }

        public void AddElementToMemberRoster(CharacterObject element, int numberToAdd, bool insertAtFront = false)
        {
            MemberRoster.AddToCounts(element, numberToAdd, insertAtFront);
        }

        public PartyBase(MobileParty mobileParty)
        {
            MobileParty = mobileParty;
        }

        public PartyBase(Settlement settlement)
        {
            Settlement = settlement;
        }
    }

    public class MobileParty : MBObjectBase
    {
        public static MobileParty MainParty { get; set; }

        /// <summary>Every party registered with the object manager.</summary>
        public static List<MobileParty> All => MBObjectManager.Instance.GetObjectTypeList<MobileParty>();

        public PartyBase Party { get; }

        public Hero LeaderHero { get; set; }

        public TextObject Name { get; set; } = TextObject.Empty;

        public bool IsMainParty => this == MainParty;

        public TroopRoster MemberRoster => Party.MemberRoster;

        public TroopRoster PrisonRoster => Party.PrisonRoster;

        public ItemRoster ItemRoster => Party.ItemRoster;

        public bool IsVillager { get; set; }

        public bool IsCaravan { get; set; }

        public Settlement CurrentSettlement { get; set; }

        /// <summary>The clan the party fights for.</summary>
        public Clan ActualClan { get; set; }

        /// <summary>The army the party marches in, if any.</summary>
        public Army Army { get; set; }

        public void AddElementToMemberRoster(CharacterObject element, int numberToAdd, bool insertAtFront = false)
        {
            MemberRoster.AddToCounts(element, numberToAdd, insertAtFront);
        }

        public MobileParty()
        {
            Party = new PartyBase(this);
        }
    }
}
