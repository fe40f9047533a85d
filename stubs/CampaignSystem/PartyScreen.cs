// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem
{
    public enum PartyScreenMode
    {
        Normal,
        TroopsManage
    }

    /// <summary>Troops one by one: each man of a roster as its own entry.</summary>
    public class FlattenedTroopRoster : IEnumerable<CharacterObject>
    {
        private readonly List<CharacterObject> _troops = new List<CharacterObject>();

        internal void Add(CharacterObject troop, int count)
        {
            for (int i = 0; i < count; i++)
            {
                _troops.Add(troop);
            }
        }

        public IEnumerator<CharacterObject> GetEnumerator() => _troops.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Called when the player presses Done on the party screen; false keeps the screen open and changes nothing.</summary>
    public delegate bool PartyPresentationDoneButtonDelegate(TroopRoster leftMemberRoster, TroopRoster leftPrisonRoster,
        TroopRoster rightMemberRoster, TroopRoster rightPrisonRoster, FlattenedTroopRoster takenPrisonerRoster,
        FlattenedTroopRoster releasedPrisonerRoster, bool isForced, List<MobileParty> leftParties, List<MobileParty> rigthParties);

    /// <summary>Whether a troop may be moved from that side of the party screen.</summary>
    public delegate bool IsTroopTransferableDelegate(CharacterObject character, PartyScreenLogic.TroopType type,
        PartyScreenLogic.PartyRosterSide side, PartyBase LeftOwnerParty);

    /// <summary>The party screen in use: its mode and its logic.</summary>
    public class PartyScreenManager
    {
        public static PartyScreenManager Instance { get; } = new PartyScreenManager();

        private PartyScreenLogic _partyScreenLogic;
        private PartyScreenMode _currentMode;

        public static PartyScreenLogic PartyScreenLogic => Instance._partyScreenLogic;

        public PartyScreenMode CurrentMode => _currentMode;
    }

    /// <summary>
    /// The party screen as rosters: the left side (another party, or an empty roster to pick troops
    /// into) and the right side (the player's party). The player moves troops between them, then
    /// presses Done; only then do the parties change.
    /// </summary>
    public class PartyScreenLogic
    {
        public enum TroopType
        {
            Member,
            Prisoner
        }

        public enum PartyRosterSide
        {
            None,
            Left,
            Right
        }

        public enum TransferState
        {
            NotTransferable,
            Transferable,
            TransferableWithTrade
        }

        private PartyPresentationDoneButtonDelegate _doneButtonDelegate;
        private IsTroopTransferableDelegate _troopTransferableDelegate;
        private TroopRoster _originalRightPrisonRoster;

        public PartyBase LeftOwnerParty { get; private set; }

        public MobileParty RightOwnerParty { get; private set; }

        public TroopRoster LeftMemberRoster { get; private set; } = new TroopRoster();

        public TroopRoster LeftPrisonRoster { get; private set; } = new TroopRoster();

        public TroopRoster RightMemberRoster { get; private set; } = new TroopRoster();

        public TroopRoster RightPrisonRoster { get; private set; } = new TroopRoster();

        public TextObject LeftPartyName { get; private set; }

        public TextObject Header { get; private set; }

        /// <summary>How many men the left side may hold.</summary>
        public int LeftPartyMembersSizeLimit { get; private set; }

        public TransferState MemberTransferState { get; private set; }

        public TransferState PrisonerTransferState { get; private set; }

        /// <summary>Shows the two parties: each side starts as a copy of its party's rosters.</summary>
        public void Initialize(PartyBase leftOwnerParty, MobileParty ownerParty, bool isDismissMode, TextObject leftPartyName,
            int lefPartySizeLimit, PartyPresentationDoneButtonDelegate partyPresentationDoneButtonDelegate, TextObject header,
            bool showProgressBar = false)
        {
            LeftOwnerParty = leftOwnerParty;
            RightOwnerParty = ownerParty;
            LeftMemberRoster = Copy(leftOwnerParty?.MemberRoster);
            LeftPrisonRoster = Copy(leftOwnerParty?.PrisonRoster);
            RightMemberRoster = Copy(ownerParty?.MemberRoster);
            RightPrisonRoster = Copy(ownerParty?.PrisonRoster);
            _originalRightPrisonRoster = Copy(ownerParty?.PrisonRoster);
            LeftPartyName = leftPartyName;
            LeftPartyMembersSizeLimit = lefPartySizeLimit;
            _doneButtonDelegate = partyPresentationDoneButtonDelegate;
            Header = header;
        }

        public void InitializeTrade(TransferState memberTransferState, TransferState prisonerTransferState, TransferState accompanyingTransferState)
        {
            MemberTransferState = memberTransferState;
            PrisonerTransferState = prisonerTransferState;
        }

        public void SetTroopTransferableDelegate(IsTroopTransferableDelegate troopTransferableDelegate)
        {
            _troopTransferableDelegate = troopTransferableDelegate;
        }

        /// <summary>Whether the troop may be moved away from that side.</summary>
        public bool IsTroopTransferable(TroopType type, CharacterObject character, PartyRosterSide side)
        {
            TransferState state = type == TroopType.Member ? MemberTransferState : PrisonerTransferState;
            return state != TransferState.NotTransferable
                && (_troopTransferableDelegate == null || _troopTransferableDelegate(character, type, side, LeftOwnerParty));
        }

        /// <summary>
        /// The player moves that many of the troop from one side to the other (healthy ones first,
        /// with their share of the experience). False when the troop may not move, the side does not
        /// have that many, or the left side would hold more men than its limit.
        /// </summary>
        public bool MoveTroop(CharacterObject troop, int count, TroopType type, PartyRosterSide fromSide)
        {
            bool fromLeft = fromSide == PartyRosterSide.Left;
            TroopRoster from = type == TroopType.Member ? (fromLeft ? LeftMemberRoster : RightMemberRoster) : (fromLeft ? LeftPrisonRoster : RightPrisonRoster);
            TroopRoster to = type == TroopType.Member ? (fromLeft ? RightMemberRoster : LeftMemberRoster) : (fromLeft ? RightPrisonRoster : LeftPrisonRoster);
            int index = from.FindIndexOfTroop(troop);
            if (fromSide == PartyRosterSide.None || count <= 0 || index < 0 || !IsTroopTransferable(type, troop, fromSide))
            {
                return false;
            }
            TroopRosterElement element = from.GetElementCopyAtIndex(index);
            if (element.Number < count || (!fromLeft && type == TroopType.Member && LeftMemberRoster.TotalManCount + count > LeftPartyMembersSizeLimit))
            {
                return false;
            }
            int wounded = Math.Max(0, count - (element.Number - element.WoundedNumber));
            int xp = element.Number == 0 ? 0 : element.Xp * count / element.Number;
            from.AddToCounts(troop, -count, false, -wounded, -xp);
            to.AddToCounts(troop, count, false, wounded, xp);
            return true;
        }

        /// <summary>
        /// The player pressed Done: the done delegate sees the four rosters; when it accepts, the
        /// parties take the rosters as they are on the screen and the screen closes.
        /// </summary>
        public bool DoneLogic(bool isForced = false)
        {
            FlattenedTroopRoster taken = new FlattenedTroopRoster();
            FlattenedTroopRoster released = new FlattenedTroopRoster();
            foreach (TroopRosterElement element in RightPrisonRoster)
            {
                taken.Add(element.Character, element.Number - _originalRightPrisonRoster.GetTroopCount(element.Character));
            }
            foreach (TroopRosterElement element in _originalRightPrisonRoster)
            {
                released.Add(element.Character, element.Number - RightPrisonRoster.GetTroopCount(element.Character));
            }
            List<MobileParty> leftParties = LeftOwnerParty?.MobileParty != null ? new List<MobileParty> { LeftOwnerParty.MobileParty } : new List<MobileParty>();
            List<MobileParty> rightParties = RightOwnerParty != null ? new List<MobileParty> { RightOwnerParty } : new List<MobileParty>();
            if (_doneButtonDelegate != null && !_doneButtonDelegate(LeftMemberRoster, LeftPrisonRoster, RightMemberRoster, RightPrisonRoster,
                taken, released, isForced, leftParties, rightParties))
            {
                return false;
            }
            if (LeftOwnerParty != null)
            {
                Apply(LeftMemberRoster, LeftOwnerParty.MemberRoster);
                Apply(LeftPrisonRoster, LeftOwnerParty.PrisonRoster);
            }
            if (RightOwnerParty != null)
            {
                Apply(RightMemberRoster, RightOwnerParty.MemberRoster);
                Apply(RightPrisonRoster, RightOwnerParty.PrisonRoster);
            }
            if (Game.Current?.GameStateManager.ActiveState is PartyState state && state.PartyScreenLogic == this)
            {
                Game.Current.GameStateManager.PopState();
            }
            return true;
        }

        private static TroopRoster Copy(TroopRoster roster)
        {
            TroopRoster copy = new TroopRoster();
            if (roster != null)
            {
                Apply(roster, copy);
            }
            return copy;
        }

        private static void Apply(TroopRoster source, TroopRoster target)
        {
            if (source == target)
            {
                return;
            }
            target.Clear();
            foreach (TroopRosterElement element in source)
            {
                target.AddToCounts(element.Character, element.Number, false, element.WoundedNumber, element.Xp);
            }
        }
    }

    /// <summary>The game state that shows the party screen.</summary>
    public class PartyState : GameState
    {
        public PartyScreenLogic PartyScreenLogic { get; private set; }

        public void InitializeLogic(PartyScreenLogic partyScreenLogic) => PartyScreenLogic = partyScreenLogic;
    }
}
