/*
 * Prepares two heroes, identified by their string ids, when a game starts. For a loaded save it
 * only stores each such hero's own CharacterObject into the private _originCharacter field. In any
 * other case it calls CreateWanderer, which does the same for heroes still in the NotSpawned
 * state, activates them, gives them a random town of their culture as birthplace and home, and
 * places them there. The tick and save hooks are empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using Helpers;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.CampaignSystem.Overlay;
using ArmsDealer.Utils;

namespace ArmsDealer
{
    public class ArmsDealerManager : GameHandler
    {
        protected override void OnTick(float dt)
        {
           
        }

        public override void OnBeforeSave()
        {
            
        }

        public override void OnAfterSave()
        {
            
        }

        protected override void OnGameStart()
        {

            // A loaded save already holds the heroes' state, so only the _originCharacter value is
            // set again instead of spawning them.
            if (Campaign.Current.CampaignGameLoadingType==Campaign.GameLoadingType.SavedCampaign)
            {
                foreach (Hero allAliveHero in Campaign.Current.CampaignObjectManager.AliveHeroes)
                {
                    // The id list is rebuilt for every hero, so the Remove below only affects the
                    // current iteration.
                    List<string> heroNames = new List<string>()
                                {
                                    "lord_ad_npc_zhangsan",
                                    "lord_ad_npc_yuenv"
                                };
                    if (heroNames.Contains(allAliveHero.StringId))
                    {
                        heroNames.Remove(allAliveHero.StringId);
                        allAliveHero.CharacterObject.SetNotPublicVar("_originCharacter", allAliveHero.CharacterObject);
                    }
                }
            }
            else
            {
                CreateWanderer();
            }
        }

        /// <summary>
        /// Each listed hero is handled at most once, because its id is removed from the list as
        /// soon as it matches.
        /// </summary>
        public void CreateWanderer()
        {
            List<string> heroNames = new List<string>()
            {
                "lord_ad_npc_zhangsan",
                "lord_ad_npc_yuenv"
            };
            foreach (Hero allAliveHero in Campaign.Current.CampaignObjectManager.AliveHeroes)
            {
                if (heroNames.Contains(allAliveHero.StringId))
                {
                    heroNames.Remove(allAliveHero.StringId);
                    // Heroes that have already been spawned are left unchanged.
                    if (allAliveHero.HeroState == Hero.CharacterStates.NotSpawned)
                    {
                        allAliveHero.CharacterObject.SetNotPublicVar("_originCharacter", allAliveHero.CharacterObject);
                        allAliveHero.ChangeState(Hero.CharacterStates.Active);
                        // Picks a random town whose culture matches the hero's culture.
                        Settlement settlement = SettlementHelper.FindRandomSettlement(x => x.IsTown && x.Culture == allAliveHero.Culture);
                        allAliveHero.BornSettlement = settlement;
                        // Runs after BornSettlement has been assigned, so the home settlement
                        // update can see the new birthplace.
                        allAliveHero.UpdateHomeSettlement();
                        ADUtils.HeroGoToSettlement(allAliveHero,settlement);
                        HeroHelper.SetLastSeenLocation(allAliveHero, true);
                    }
                }
            }
        }
    }
}
