// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: the few conversation
// lines of the game's own that lead to the lines modules add (greeting, leaving, meeting and hiring a wanderer).
using TaleWorlds.CampaignSystem.Actions;

namespace TaleWorlds.CampaignSystem
{
    internal static class GameConversations
    {
        internal static void AddTo(CampaignGameStarter starter)
        {
            // A wanderer who belongs to no clan and has not met the player introduces himself; the player may hire him or leave.
            starter.AddDialogLine("wanderer_meet_player", "start", "wanderer_meet_player_response",
                "I am {WANDERER_NAME}, looking for work.", () =>
                {
                    Hero hero = Hero.OneToOneConversationHero;
                    if (hero == null || !hero.CanBeCompanion || hero.HasMet)
                    {
                        return false;
                    }
                    Localization.MBTextManager.SetTextVariable("WANDERER_NAME", hero.Name);
                    return true;
                }, null, 110);
            starter.AddPlayerLine("wanderer_meet_player_response1", "wanderer_meet_player_response", "close_window",
                "Join my company.", () => Clan.PlayerClan != null && Clan.PlayerClan.Companions.Count < Clan.PlayerClan.CompanionLimit, () =>
                {
                    Hero hero = Hero.OneToOneConversationHero;
                    AddHeroToPartyAction.Apply(hero, MobileParty.MainParty);
                    AddCompanionAction.Apply(Clan.PlayerClan, hero);
                });
            starter.AddPlayerLine("wanderer_meet_player_response2", "wanderer_meet_player_response", "close_window",
                "Farewell.", null, null);

            // Any other hero greets the player, who then picks among the main options.
            starter.AddDialogLine("hero_greeting", "start", "hero_main_options", "Greetings.",
                () => Hero.OneToOneConversationHero != null, null);
            // A wanderer met before may be hired among the main options while the clan has room for a companion.
            starter.AddPlayerLine("main_option_faction_hire", "hero_main_options", "close_window", "Would you join my company?", () =>
                Hero.OneToOneConversationHero.CanBeCompanion && Clan.PlayerClan.Companions.Count < Clan.PlayerClan.CompanionLimit, () =>
                {
                    Hero hero = Hero.OneToOneConversationHero;
                    AddHeroToPartyAction.Apply(hero, MobileParty.MainParty);
                    AddCompanionAction.Apply(Clan.PlayerClan, hero);
                });
            starter.AddPlayerLine("hero_leave", "hero_main_options", "close_window", "Farewell.", null, null, 1);
            // Back to the main options after a matter is settled.
            starter.AddDialogLine("lord_pretalk", "lord_pretalk", "hero_main_options", "Anything else?", null, null);
        }
    }
}
