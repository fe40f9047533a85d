/*
 * Harmony postfix on Mission's missile area-damage callback that, when the configuration allows
 * it, turns an explosion of the item "ad_boom" into a 999-damage blast. The missile is found in
 * the mission's private _missiles dictionary, keyed by the collision's missile index.
 * ApplyGreatBombDamage then registers a new blow through the mission's non-public RegisterBlow on
 * every active agent within 150 units, except the shooter and the agent already hit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using TaleWorlds.MountAndBlade;
using ArmsDealer.Configs;
using ArmsDealer.Utils;
using TaleWorlds.Library;

namespace ArmsDealer.HookPatch;

[HarmonyPatch(typeof(Mission))]
public class IgnoreDefend
{
    private const string GreatBombItemId = "ad_boom";
    private const float ExplosionRadius = 150f;
    private const int GreatBombDamage = 999;

    [HarmonyPostfix]
    [HarmonyPatch("MissileAreaDamageCallback")]
    private static void MissileAreaDamageCallback(
        Mission __instance,
        ref AttackCollisionData collisionDataInput,
        ref Blow blowInput,
        Agent alreadyDamagedAgent,
        Agent shooterAgent,
        bool isBigExplosion)
    {
        // 确保 LogicArms 实例已初始化
        if (LogicArms.Instance == null)
        {
            return;
        }

        if (!ConfigManager.Instance.Config.AllowGreatBomb)
        {
            return;
        }

        try
        {
            // 检查是否是爆炸物的伤害
            var missiles = LogicArms.GetNonPublicField(__instance, "_missiles") as Dictionary<int, Mission.Missile>;
            // A missing dictionary, an unknown index or any other item leaves the engine's own
            // damage untouched.
            if (missiles != null && 
                missiles.TryGetValue(collisionDataInput.AffectorWeaponSlotOrMissileIndex, out var missile) &&
                missile.Weapon.Item?.StringId == GreatBombItemId)
            {
                // 更新受伤部位
                blowInput.VictimBodyPart = collisionDataInput.VictimHitBodyPart;
                
                // 应用爆炸伤害
                ApplyGreatBombDamage(__instance, shooterAgent, alreadyDamagedAgent, blowInput, collisionDataInput, missile.Weapon);
            }
        }
        catch (Exception ex)
        {
            // Reflection or registration errors are logged and swallowed, so the mission keeps
            // running.
            Debug.Print("Error in MissileAreaDamageCallback: " + ex.Message);
        }
    }

    private static void ApplyGreatBombDamage(
        Mission mission,
        Agent shooterAgent,
        Agent alreadyDamagedAgent,
        Blow blow,
        AttackCollisionData collisionData,
        MissionWeapon weapon)
    {
        // One combat-log object is shared by every blow registered in this blast.
        CombatLogData combatData = new CombatLogData();
        
        // 获取范围内的所有单位
        var affectedAgents = ADUtils.GetAgentsInRange(
            mission, 
            blow.GlobalPosition.AsVec2, 
            ExplosionRadius,
            true)
            .Where(agent2 => 
                agent2 != shooterAgent && 
                agent2 != alreadyDamagedAgent &&
                agent2.State == AgentState.Active);

        // 对每个范围内的单位造成伤害
        foreach (Agent targetAgent in affectedAgents)
        {
            // 创建新的打击数据
            Blow newBlow = blow;
            // Each target gets the base blow with its damage set to 999 and flagged as already
            // calculated, while the self-inflicted and armor-absorbed values come from the
            // original collision.
            newBlow.InflictedDamage = GreatBombDamage;
            newBlow.SelfInflictedDamage = collisionData.SelfInflictedDamage;
            newBlow.AbsorbedByArmor = collisionData.AbsorbedByArmor;
            newBlow.DamageCalculated = true;

            // 注册打击效果
            LogicArms.InvokeNonPublicMethod(
                mission, 
                "RegisterBlow", 
                new object[] { shooterAgent, targetAgent, null, newBlow, collisionData, weapon, combatData });
        }
    }
}
