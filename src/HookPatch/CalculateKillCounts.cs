/*
 * Harmony prefix on the single-player scoreboard's battle exit that turns the main party's
 * custom-troop kills into experience. Kill scores are read for troops whose ids appear in
 * MainTroopLogic.AD_DIY_TROOP_ID, and one multiplier is derived from how many of those troops
 * scored. Each scaled count then goes to MainTroopLogic.GainExp with the troop's index, and the
 * battle is recorded in LogicArms.instance.mapEvents.
 */
using HarmonyLib;
using SandBox.ViewModelCollection;
using TaleWorlds.CampaignSystem;
using ArmsDealer.Utils;
using System.Linq;
using System;
using TaleWorlds.MountAndBlade.ViewModelCollection.Scoreboard;

namespace ArmsDealer.HookPatch;

[HarmonyPatch(typeof(SPScoreboardVM), nameof(SPScoreboardVM.OnExitBattle))]
public class CalculateKillCounts
{
    private static void Prefix(SPScoreboardVM __instance)
    {
        // A battle already listed in mapEvents has paid out experience, so leaving the scoreboard
        // again grants nothing.
        if (PlayerEncounter.IsActive && 
            PlayerEncounter.Battle != null && 
            !LogicArms.instance.mapEvents.Contains(PlayerEncounter.Battle))
        {
            var sideVM = PlayerEncounter.Current.PlayerSide == TaleWorlds.Core.BattleSideEnum.Attacker ?
                __instance.Attackers : __instance.Defenders;

            // Slot i lines up with AD_DIY_TROOP_ID[i]; -1 means that troop was not found on the
            // scoreboard.
            int[] killCounts = new int[] {-1, -1, -1, -1};
            
            // 找到主角队伍的杀敌数
            foreach (var party in sideVM.Parties)
            {
                // Only the player's own mobile party counts; combatants that aren't a PartyBase
                // are skipped.
                if ((party.BattleCombatant as PartyBase)?.MobileParty?.IsMainParty ?? false)
                {
                    foreach (var unit in party.Members)
                    {
                        for (int i = 0; i < MainTroopLogic.AD_DIY_TROOP_ID.Length; i++)
                        {
                            if (unit.Character.StringId.Equals(MainTroopLogic.AD_DIY_TROOP_ID[i]))
                                killCounts[i] = unit.Score.Kill;
                        }
                    }
                    break;
                }
            }

            // 根据杀敌数给予稀有熟练度
            float multiplier = CalculateKillMultiplier(killCounts);
            for (int i = 0; i < killCounts.Length; i++)
            {
                // Slots with zero kills or -1 grant nothing and don't record the battle.
                if (killCounts[i] > 0)
                {
                    LogicArms.instance.mapEvents.Add(PlayerEncounter.Battle);
                    // The cast truncates toward zero: 3 kills at 1.2 give 3.6, so 3 experience.
                    MainTroopLogic.instance.GainExp((int)(killCounts[i] * multiplier), i);
                }
            }
        }
    }

    /// <summary>
    /// 根据杀敌数类型计算经验倍率
    /// </summary>
    /// <param name="killCounts">各类兵种的杀敌数数组</param>
    /// <returns>经验倍率 (1.0-1.5)</returns>
    private static float CalculateKillMultiplier(int[] killCounts)
    {
        // 计算参与击杀的兵种类型数
        int types = 0;
        foreach (int count in killCounts)
        {
            if (count > 0) types++;
        }

        // For example {5, 3, -1, 0} has two scoring types and gets 1.2; any count other than two
        // or three gets 1.0.
        return types switch
        {
            3 => 1.5f,
            2 => 1.2f,
            _ => 1.0f
        };
    }
}
