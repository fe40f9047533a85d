/*
 * Adds an ADMissionMissionLogic to each mission with a scene and a TournamentBehavior when it
 * starts. The listener is non-serialized and SyncData is empty, so nothing is saved.
 */
using ArmsDealer.MissionLogics;

using SandBox.Tournaments.MissionLogics;

using TaleWorlds.CampaignSystem;
using TaleWorlds.MountAndBlade;

namespace ArmsDealer.Behaviors
{
	public class AdTournamentBehavior : CampaignBehaviorBase
	{
		public override void RegisterEvents()
		{
			CampaignEvents.OnMissionStartedEvent.AddNonSerializedListener(this, OnMissionStarted);
		}

		public override void SyncData(IDataStore dataStore)
		{
		}

		private void OnMissionStarted(TaleWorlds.Core.IMission missionInterface)
		{
			// The final check stops the logic being added twice if the event fires again for the
			// same mission.
			if (missionInterface is Mission mission
				&& mission.Scene != null
				&& mission.GetMissionBehavior<TournamentBehavior>() is not null
				&& mission.GetMissionBehavior<ADMissionMissionLogic>() is null)
			{
				mission.AddMissionBehavior(new ADMissionMissionLogic());
			}
		}
	}
}
