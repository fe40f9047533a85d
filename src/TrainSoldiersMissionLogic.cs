/*
 * Runs a training duel in which the player, wearing the trained troop's first battle equipment,
 * fights up to ten copies of that troop spawned at a single point. When the last copy is removed,
 * each matching main-party roster entry gains 500 XP per spawned copy; if the player falls first,
 * defeat is shown. Both outcomes show the exit hotkey prompt.
 */
using ArmsDealer.Utils;
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace ArmsDealer
{
	/// <summary>
	/// This class handles the soldier training mission.
	/// Such as spawning the player and the troops, and granting experience to the trained troops.
	/// </summary>
	public class TrainSoldiersMissionLogic : MissionLogic
	{
		/// <summary>
		/// Its Character sets the enemy, their colours and the player's equipment, and its Number
		/// caps how many copies spawn.
		/// </summary>
		private TroopRosterElement _troopRosterElement;

		public TrainSoldiersMissionLogic(TroopRosterElement troopRosterElement) : base() { _troopRosterElement = troopRosterElement; }

		/// <summary>
		/// Make all of the initial adjustments for starting the game.
		/// </summary>
		public override void AfterStart()
		{
			InitializeMissionTeams();

			// InitFrames reads the first two entries: the player point, then the troop point.
			var spawnPoints = ADMissionLogic.GetSpawnPoints(this);
			InitFrames(spawnPoints);
		}

		/// <summary>
		/// Adjust frames and spawn the player and up to ten troops.
		/// </summary>
		private void InitFrames(List<GameEntity> spawnPoints)
		{
			var playerFrame = spawnPoints[0].GetGlobalFrame();
			playerFrame.rotation.OrthonormalizeAccordingToForwardAndKeepUpAsZAxis();

			var agentFrame = spawnPoints[1].GetGlobalFrame();
			agentFrame.rotation.OrthonormalizeAccordingToForwardAndKeepUpAsZAxis();

			SpawnPlayer(CharacterObject.PlayerCharacter, _troopRosterElement.Character, playerFrame);
			// Number 7 spawns 7 copies and Number 25 spawns 10; all copies share one frame.
			for (int i = 0; i < _troopRosterElement.Number && i < 10; i++)
				SpawnAgent(_troopRosterElement.Character, agentFrame);
			ADInfo.Display("开始训练士兵！", Colors.Green);
		}

		/// <summary>
		/// Initializes teams for training. And set Player team as defender.
		/// </summary>
		private void InitializeMissionTeams()
		{
			// Player's team is the defender.
			Mission.Teams.Add(
				side: BattleSideEnum.Defender,
				color: Hero.MainHero.MapFaction.Color,
				color2: Hero.MainHero.MapFaction.Color2);

			// Troops' team is the attacker.
			Mission.Teams.Add(
				side: BattleSideEnum.Attacker,
				color: _troopRosterElement.Character.Culture.Color,
				color2: _troopRosterElement.Character.Culture.Color2);

			// PlayerEnemyTeam then resolves to the attacker team used by SpawnAgent.
			Mission.PlayerTeam = Mission.Teams.Defender;
		}

		/// <summary>
		/// Spawns the player with the equipment of the trained troop.
		/// </summary>
		/// <param name="character"></param>
		/// <param name="troopCharacterObject"></param>
		/// <param name="spawnFrame"></param>
		private Agent SpawnPlayer(CharacterObject character, CharacterObject troopCharacterObject, MatrixFrame spawnFrame)
		{
			// Build initial data
			var agentBuildData = new AgentBuildData(character);
			agentBuildData.BodyProperties(character.GetBodyPropertiesMax());

			var team = Mission.PlayerTeam;

			// Facing is the frame's forward vector flattened to the ground plane and normalized.
			Vec2 vec = spawnFrame.rotation.f.AsVec2;
			vec = vec.Normalized();
			var agent = Mission.SpawnAgent(
				agentBuildData
				.Team(team)
				.InitialPosition(ref spawnFrame.origin)
				.InitialDirection(ref vec)
				.Equipment(troopCharacterObject.FirstBattleEquipment)
				.TroopOrigin(new SimpleAgentOrigin(character)));

			agent.FadeIn();
			agent.Controller = Agent.ControllerType.Player;
			// Health comes from the campaign hero, not the troop.
			agent.Health = Hero.MainHero.HitPoints;
			agent.HealthLimit = Hero.MainHero.MaxHitPoints;

			WieldInitialWeapons(agent, Agent.WeaponWieldActionType.InstantAfterPickUp);

			return agent;
		}

		/// <summary>
		/// Spawns a troop agent in the enemy team.
		/// </summary>
		/// <param name="character"></param>
		/// <param name="spawnFrame"></param>
		private Agent SpawnAgent(CharacterObject character, MatrixFrame spawnFrame)
		{
			// Build initial data
			var agentBuildData = new AgentBuildData(character);
			agentBuildData.BodyProperties(character.GetBodyPropertiesMax());
			var team = Mission.PlayerEnemyTeam;
			Vec2 vec = spawnFrame.rotation.f.AsVec2;
			vec = vec.Normalized();
			var agent = Mission.SpawnAgent(
				agentBuildData
				.Team(team)
				.InitialPosition(ref spawnFrame.origin)
				.InitialDirection(ref vec)
				.Equipment(character.FirstBattleEquipment)
				.TroopOrigin(new SimpleAgentOrigin(character)));

			agent.FadeIn();
			agent.SetWatchState(Agent.WatchState.Alarmed);

			WieldInitialWeapons(agent, Agent.WeaponWieldActionType.InstantAfterPickUp);

			return agent;
		}

		public void WieldInitialWeapons(Agent agent, Agent.WeaponWieldActionType wieldActionType = Agent.WeaponWieldActionType.InstantAfterPickUp)
		{
			// Replaced by the out values below; the wielded slots come from the spawn equipment's
			// initial choice, off hand before main hand.
			EquipmentIndex itemIndexToBeWielded = agent.GetWieldedItemIndex(Agent.HandIndex.MainHand);
			EquipmentIndex offHandIndexToBeWielded = agent.GetWieldedItemIndex(Agent.HandIndex.OffHand);
			bool canWieldRemainingAttempt;
			agent.SpawnEquipment.GetInitialWeaponIndicesToEquip(
				out itemIndexToBeWielded,
				out offHandIndexToBeWielded,
				out canWieldRemainingAttempt);

			if (offHandIndexToBeWielded != EquipmentIndex.None)
			{
				agent.TryToWieldWeaponInSlot(offHandIndexToBeWielded, wieldActionType, true);
			}
			if (itemIndexToBeWielded != EquipmentIndex.None)
			{
				agent.TryToWieldWeaponInSlot(itemIndexToBeWielded, wieldActionType, true);
			}
		}

		public override void OnAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow killingBlow)
		{
			try
			{
				// Both agents must be non-null humans, so removals lacking an affecting agent are
				// ignored.
				if (affectedAgent is not null && affectorAgent is not null && affectedAgent.IsHuman && affectorAgent.IsHuman)
				{
					GameTexts.SetVariable("leave_key", Game.Current.GameTextManager.GetHotKeyGameText("CombatHotKeyCategory", 4));

					// Success needs the removed agent to be the trained troop and no active
					// enemies left.
					if (affectedAgent.Character.StringId == _troopRosterElement.Character.StringId && Mission.Current.PlayerEnemyTeam.ActiveAgents.Count == 0)
					{
						InformationManager.AddQuickInformation(new TextObject("{=strExitTournament}{leave_key}"));
						// XP goes to every roster entry whose character id matches.
						foreach (var troopRosterElement in MobileParty.MainParty.MemberRoster.GetTroopRoster())
						{
							if (troopRosterElement.Character.StringId == _troopRosterElement.Character.StringId)
							{
								// Mirrors the spawn cap: Number 4 gives 4 × 500 = 2000 XP, and
								// Number 30 gives 10 × 500 = 5000.
								int count = 10;
								if (_troopRosterElement.Number < 10)
									count = _troopRosterElement.Number;
								int xp = 500 * count;
								MobileParty.MainParty.MemberRoster.AddXpToTroop(xp, troopRosterElement.Character);
								ADInfo.Display("训练完毕，" + _troopRosterElement.Character.Name.ToString() + "已增加" + xp.ToString() + "点经验", Colors.Green);
							}
						}
					}
					else if (affectedAgent.IsMainAgent)
					{
						ADInfo.Display("挑战失败", Colors.Red);
						InformationManager.AddQuickInformation(new TextObject("{=strExitTournament}{leave_key}"));
					}
				}
			}
			catch (Exception e)
			{
				// Exceptions are shown as messages rather than thrown.
				ADInfo.Display("如果你看到这句话，请把它截屏反馈给韩子卢，谢谢！", "");
				ADInfo.Display(e.Message, "");
			}
		}
	}
}
