using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;

namespace ArmsDealer.ArmsDataModel
{
    /// <summary>
    /// One trade route: an item bought in the current town and where it sells for the most.
    /// </summary>
    public class ItemBusinessModel
    {
        public string StringId { get; set; }

        public Settlement TargetSettlement { get; set; }

        public int DiffPrice { get; set; }

        public ItemRosterElement ItemRosterElement { get; set; }
    }
}
