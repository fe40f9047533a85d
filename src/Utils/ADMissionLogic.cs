/*
 * Collects arena spawn point entities for a mission. It prefers the four numbered tags
 * "sp_arena_1" to "sp_arena_4".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Engine;
using TaleWorlds.MountAndBlade;

namespace ArmsDealer.Utils
{
    public class ADMissionLogic
    {
        public static List<GameEntity> GetSpawnPoints(MissionLogic missionLogic)
        {
            List<GameEntity> list = new List<GameEntity>();
            for (int i = 0; i < 4; i++)
            {
                GameEntity gameEntity = missionLogic.Mission.Scene.FindEntityWithTag("sp_arena_" + (i + 1));
                if (gameEntity != null)
                {
                    list.Add(gameEntity);
                }
            }
            // If any numbered tag is missing, the partial list is dropped. For example, when only
            // three are found, every entity tagged "sp_arena" is used instead.
            if (list.Count < 4)
            {
                list = missionLogic.Mission.Scene.FindEntitiesWithTag("sp_arena").ToList<GameEntity>();
            }
            return list;
        }
    }
}
