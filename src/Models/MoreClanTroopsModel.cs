/*
 * Clan tier model that, while IsIncreaseTroopNum is on, gives the main hero's clan a fixed party
 * limit of 60 at any tier. Every other clan, or a null clan, gets the default limit.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameComponents;

namespace ArmsDealer.Models;

public sealed class MoreClanTroopsModel : DefaultClanTierModel
{
    private static MoreClanTroopsModel _instance;
    private static readonly object LockObject = new object();
    private const int IncreasedPartyLimit = 60;

    /// <summary>
    /// Created lazily with double-checked locking; because the constructor is private, this is the
    /// only way to get an instance.
    /// </summary>
    public static MoreClanTroopsModel Instance
    {
        get
        {
            if (_instance == null)
            {
                lock (LockObject)
                {
                    _instance ??= new MoreClanTroopsModel();
                }
            }

            return _instance;
        }
    }

    public bool IsIncreaseTroopNum { get; set; }

    private MoreClanTroopsModel()
    {
        IsIncreaseTroopNum = false;
    }

    public override int GetPartyLimitForTier(Clan clan, int clanTierToCheck)
    {
        if (IsIncreaseTroopNum && clan != null && clan == Hero.MainHero?.Clan)
        {
            return IncreasedPartyLimit;
        }

        return base.GetPartyLimitForTier(clan, clanTierToCheck);
    }
}
