/*
 * When the main agent throws the item with id "ad_zimu_knife", this behavior adds a fan of extra
 * missiles of the same item from above the player, aimed along the look direction. The thrown
 * missile is not cancelled, so it still flies alongside the fan.
 */
using ArmsDealer.Utils;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace ArmsDealer
{
    public class FeiDaoMissionBehavior : MissionLogic
    {
        public override void OnAgentShootMissile(Agent shooterAgent, EquipmentIndex weaponIndex, Vec3 position, Vec3 velocity, Mat3 orientation, bool hasRigidBody, int forcedMissileIndex)
        {
            if (shooterAgent.IsMainAgent)
            {
                if (shooterAgent.Equipment[weaponIndex].Item.StringId == "ad_zimu_knife")
                {
                    // Thirty-six extra missiles, for i from -18 to 17. Each one turns the look
                    // direction about the up axis by 0.02 * i, so the spread runs from -0.36 to
                    // 0.34.
                    for (int i = -18; i < 18; i++)
                    {
                        Vec3 vec = new Vec3(Agent.Main.Position.X, Agent.Main.Position.Y, Agent.Main.Position.Z + 2, -1);
                        // The rotation frame is rebuilt on each pass, so each turn starts from the
                        // look direction rather than adding to the previous one.
                        Mat3 mat3 = Mat3.Identity;
                        int ındex = 50;
                        mat3.f = Agent.Main.LookDirection;
                        mat3.Orthonormalize();
                        mat3.RotateAboutUp(0.02f * i);
                        Mission.Current.AddCustomMissile(Agent.Main, new MissionWeapon(shooterAgent.Equipment[weaponIndex].Item, null, Agent.Main.Origin.Banner), vec, mat3.f, mat3, 10f, ındex, false, null);
                    }
                }
            }
        }
    }
}
