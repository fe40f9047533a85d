using System.Linq;
using ArmsDealer.Behaviors;
using ArmsDealer.Configs;
using ArmsDealer.Utils;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace ArmsDealer.MissionLogics
{
    /// <summary>
    /// A mission logic implementation for Arms Dealer fake tournaments
    /// </summary>
    public class ADMissionMissionLogic : MissionLogic
    {
        /// <summary>
        /// Mission logic for the staged tournament: a qualifying hit by the player defeats the
        /// opponent at once.
        /// </summary>
        private const string FakeTournamentMessageId = "adMatchFakeInfo";

        /// <summary>
        /// Handles the event when an agent is hit during a mission.
        /// Specifically designed to manage actions within a fake tournament environment.
        /// </summary>
        /// <param name="affectedAgent">The agent that received the attack.</param>
        /// <param name="affectorAgent">The agent that launched the attack.</param>
        /// <param name="attackerWeapon">The weapon used in the attack (not utilized in this method).</param>
        /// <param name="blow">The impact details (not utilized in this method).</param>
        /// <param name="attackCollisionData">Information about the collision of the attack.</param>
        public override void OnAgentHit(Agent affectedAgent, Agent affectorAgent, in MissionWeapon attackerWeapon, in Blow blow, in AttackCollisionData attackCollisionData)
        {
            // The config check comes first, so nothing else runs while the feature is off. It also
            // guarantees non-null characters for IsPlayerAndLeader.
            if (!IsValidHitForFakeTournament(affectedAgent, affectorAgent, attackCollisionData))
                return;

            if (!IsPlayerAndLeader(affectorAgent, affectedAgent))
                return;

            KillAgent(affectedAgent, affectorAgent);
            DisplayFakeTournamentMessage(affectedAgent, affectorAgent);
        }

        private static bool IsValidHitForFakeTournament(Agent affectedAgent, Agent affectorAgent, in AttackCollisionData attackCollisionData)
        {
            return ConfigManager.Instance?.Config?.FakeTournamaent == true &&
                   affectedAgent?.Character != null && affectorAgent?.Character != null &&
                   affectorAgent.IsActive() && affectedAgent.IsActive() &&
                   affectedAgent.IsEnemyOf(affectorAgent) && affectedAgent.IsHuman &&
                   attackCollisionData.InflictedDamage >= 1;
        }

        private static bool IsPlayerAndLeader(Agent attacker, Agent victim)
        {
            if (!attacker.IsPlayerControlled || !victim.IsHuman) return false;

            // Hero victims count only if their character id matches a companion of the player's
            // clan; with no clan the result is false.
            if (victim.IsHero)
                return Hero.MainHero?.Clan?.Companions.Any(companion => companion.CharacterObject.StringId == victim.Character.StringId) ?? false;
            
            // Otherwise only soldiers of the DIY troop types count
            return victim.Character.IsSoldier && MainTroopBehavior.AD_DIY_TROOP_ID.Contains(victim.Character.StringId);
        }

        private static void KillAgent(Agent affectedAgent, Agent affectorAgent)
        {
            // The blow is attributed to the attacker's index, so the defeat is credited to the
            // player.
            var blow = new Blow(affectorAgent.Index)
            {
                DamageType = DamageTypes.Blunt,
                BaseMagnitude = 1f,
                GlobalPosition = affectedAgent.Position
            };
            affectedAgent.Die(blow, Agent.KillInfo.Backstabbed);
        }

        private static void DisplayFakeTournamentMessage(Agent affectedAgent, Agent affectorAgent)
        {
            // The names are set as global text variables and also passed into the TextObject.
            MBTextManager.SetTextVariable("AD_VALUE", affectedAgent.Name);
            MBTextManager.SetTextVariable("AD_VALUE1", affectorAgent.Name);
            var fakeTournamentMsg = new TextObject("{=adMatchFakeInfo}{AD_VALUE1} instantly defeated {AD_VALUE} in the fake tournament!",
                                           new System.Collections.Generic.Dictionary<string, object>
                                           {
                    { "AD_VALUE", affectedAgent.Name },
                    { "AD_VALUE1", affectorAgent.Name }
                                           });
            ADInfo.Display(fakeTournamentMsg.ToString(), Colors.Magenta, "");
        }
        
    }
}
