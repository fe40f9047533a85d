/*
 * Harmony postfix on Mission.MissileAreaDamageCallback that turns a missile whose item StringId is
 * "ad_boom" into a wide blast while AllowGreatBomb is on in the config. After the game's own area
 * damage, it registers an extra blow of 999 damage on each active agent within 150 of the blow
 * position. The shooter and the agent already damaged are left out.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.SandBox.GameComponents;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace ArmsDealer
{
    [HarmonyPatch(typeof(TaleWorlds.MountAndBlade.Mission), "MissileAreaDamageCallback")]
    public class IgnoreDefend
    {
        [HarmonyPostfix]
        private static void MissileAreaDamageCallback(TaleWorlds.MountAndBlade.Mission __instance,
            ref TaleWorlds.MountAndBlade.AttackCollisionData collisionDataInput,
            ref TaleWorlds.MountAndBlade.Blow blowInput,
            TaleWorlds.MountAndBlade.Agent alreadyDamagedAgent,
            TaleWorlds.MountAndBlade.Agent shooterAgent)
        {
            if (LogicArms.instance != null && ConfigManager.Instance.Config.AllowGreatBomb)
            {
                // The missile is looked up by AffectorWeaponSlotOrMissileIndex in the mission's
                // _missiles dictionary. The lookup runs for every area-damage missile while the
                // option is on, before the item check.
                Dictionary<int, TaleWorlds.MountAndBlade.Mission.Missile> _missiles 
                    = (Dictionary<int, TaleWorlds.MountAndBlade.Mission.Missile>)LogicArms
                    .GetNotPublicVar(__instance, "_missiles");
                TaleWorlds.MountAndBlade.MissionWeapon missileWeapon 
                    = _missiles[collisionDataInput.AffectorWeaponSlotOrMissileIndex].Weapon;
                if (missileWeapon.Item.StringId == "ad_boom")
                {
                    TaleWorlds.MountAndBlade.AttackCollisionData collisionDataInput2 = collisionDataInput;
                    // blowInput is passed by ref, so setting its victim body part also changes the
                    // caller's blow, and each agent's blow starts from this value.
                    blowInput.VictimBodyPart = collisionDataInput.VictimHitBodyPart;
                    TaleWorlds.MountAndBlade.Blow blow = blowInput;
                    foreach (TaleWorlds.MountAndBlade.Agent agent 
                        in __instance.GetAgentsInRange(blowInput.Position.AsVec2, 150.0f, true).ToList<TaleWorlds.MountAndBlade.Agent>())
                    {
                        TaleWorlds.Library.Vec3 vec32 = agent.Position;
                        if (agent != shooterAgent && agent.State == TaleWorlds.Core.AgentState.Active 
                            && agent != alreadyDamagedAgent)
                        {
                            // blow is reset to blowInput for each agent so that fields set for one
                            // agent do not carry over to the next. Damage is fixed at 999 and
                            // marked as already calculated before RegisterBlow is invoked with the
                            // shooter, the agent and the missile weapon.
                            blow = blowInput;
                            blow.InflictedDamage = 999;
                            blow.SelfInflictedDamage = collisionDataInput2.SelfInflictedDamage;
                            blow.AbsorbedByArmor = collisionDataInput2.AbsorbedByArmor;
                            blow.DamageCalculated = true;
                            LogicArms.InvokeNonPublicMethod(__instance, "RegisterBlow",
                                shooterAgent, agent, null, blow, collisionDataInput2, missileWeapon);
                        }
                    }
                }
            }
        }
    }

}
