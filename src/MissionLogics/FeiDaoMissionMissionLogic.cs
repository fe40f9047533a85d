/*
 * When the main agent throws the item "ad_zimu_knife", spawns a fan of extra copies of that item
 * as missiles alongside the throw.
 */
using ArmsDealer.Configs;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace ArmsDealer.MissionLogics
{
	public class FeiDaoMissionMissionLogic : MissionLogic
	{
        public override void OnAgentShootMissile(Agent shooterAgent, EquipmentIndex weaponIndex, Vec3 position, Vec3 velocity, Mat3 orientation, bool hasRigidBody, int forcedMissileIndex)
        {
			if (shooterAgent.IsMainAgent && shooterAgent.Equipment[weaponIndex].Item.StringId == "ad_zimu_knife")
			{
				// Creates 36 missiles, with i running from -18 to 17. Each is turned 0.02 per step
				// about the up axis from the look direction, so the fan spans -0.36 to 0.34. Each
				// missile starts 2 units above the main agent's position at speed 50.
				for (int i = -18; i < 18; i++)
				{
					Vec3 spawnPosition = new Vec3(Agent.Main.Position.X, Agent.Main.Position.Y, Agent.Main.Position.Z + 2f, -1f);
					Mat3 identity = Mat3.Identity;
					int speed = 50;
					identity.f = Agent.Main.LookDirection;
					identity.Orthonormalize();
					identity.RotateAboutUp(((float)i) * 0.02f);
					Mission.Current.AddCustomMissile(Agent.Main, new MissionWeapon(shooterAgent.Equipment[weaponIndex].Item, null, Agent.Main.Origin.Banner, 1), spawnPosition, identity.f, identity, 10f, speed, false, null, -1);
				}
			}
		}
	}
}
