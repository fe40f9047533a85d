// Stand-in for the game's hideout menus, not the game's code: the menu that the player sees in a
// hideout, which describes the place.
using System.Runtime.CompilerServices;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors
{
    public class HideoutCampaignBehavior : CampaignBehaviorBase
    {
        public override void RegisterEvents()
        {
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, OnSessionLaunched);
        }

        /// <summary>Nothing of its own to save: the hideouts are the world's.</summary>
        public override void SyncData(IDataStore dataStore)
        {
        }

        private void OnSessionLaunched(CampaignGameStarter starter)
        {
            starter.AddGameMenu("hideout_place", "{=!}{HIDEOUT_DESCRIPTION}", game_menu_hideout_place_on_init);
            SettlementMenus.AddLeave(starter, "hideout_place", "hideout_leave");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void game_menu_hideout_place_on_init(MenuCallbackArgs args)
        {
            GameTexts.SetVariable("HIDEOUT_DESCRIPTION", Settlement.CurrentSettlement.Hideout.IsInfested
                ? "{=!}Smoke rises from a bandits' camp hidden among the rocks."
                : "{=!}The place is quiet; nobody camps here now.");
        }
    }
}
