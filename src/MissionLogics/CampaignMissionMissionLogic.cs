/*
 * Adds combat effects to a campaign mission, driven by the mission tick and by agent events. On
 * each tick it searches for two special heroes on the player's team until one is found. It also
 * handles two crossbows: one is held at a fixed reload phase, and the other fires bolts by itself
 * while the left mouse button is held. It then lowers the morale of enemies who arrive late. A
 * Q-key dash with brief slow motion runs only after a tournament flag is set. Hit events add life
 * steal for one weapon and detect the fall of a marked enemy leader, which sets the flag that the
 * morale pass and the agent-creation hook depend on.
 */
using ArmsDealer.Behaviors;
using ArmsDealer.Configs;
using ArmsDealer.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.Core.ImageIdentifiers;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.ViewModelCollection.Scoreboard;

namespace ArmsDealer.MissionLogics
{
	public class CampaignMissionMissionLogic : MissionLogic
	{
		/// <summary>
		/// Human agents created after the enemy leader fell; UpdateEnemyMorale drains this list as
		/// they reach a cautious state.
		/// </summary>
		private readonly System.Collections.Generic.List<Agent> _newAgents = new System.Collections.Generic.List<Agent>();

		/// <summary>
		/// Set once by CheckEnemyLeaderDown and never cleared here; it gates both the collection in
		/// OnAgentCreated and the pass in UpdateEnemyMorale.
		/// </summary>
		private bool _enemyLeaderDown;

		/// <summary>
		/// True means the quarter-health line has not been shown yet; the death flag below works
		/// the same way, so each line shows at most once.
		/// </summary>
		private bool _quaterHealthDisplayed = true;

		private bool _deadDisplayed = true;

		/// <summary>
		/// Set for the duration of the morale pass and cleared in a finally block, even if the loop
		/// throws.
		/// </summary>
		private bool _isLocked;

		private const float ZhanLongCooldown = 3f;

		/// <summary>
		/// Shown in the leader-down message; the same amount, 15, is subtracted from morale in
		/// CheckEnemyLeaderDown and UpdateEnemyMorale.
		/// </summary>
		private const int MoraleReduction = 15;

		/// <summary>
		/// Identifies the slow-motion request so UpdateZhanLongShan removes only the one it added.
		/// </summary>
		private const int TimeSpeedRequestId = 1121;

		/// <summary>
		/// Starts above the 0.1 threshold in UpdateZhanLongShan, so the dash is available from the
		/// first tick.
		/// </summary>
		private float _zhanLongCooldownTimer = 3f;

		private Agent _zhangSan;

		private Agent _yuenv;

		/// <summary>
		/// Set by FindSpecialAgents when the matching hero is found; once either flag is set,
		/// InitializeSpecialAgents stops searching.
		/// </summary>
		private bool _isZhangSanChecked;

		private bool _isYuenvChecked;

		private bool _zhugeButtonWasDown;

		/// <summary>
		/// Seconds the fire button has been held since the last automatic shot.
		/// </summary>
		private float _zhugeBugFireTimer;

		private const float ZhugeAutoFireInterval = 0.12f;

		public override void OnMissionTick(float dt)
		{
			base.OnMissionTick(dt);
			if (JianShengTournamentBehavior.IsSuccess)
			{
				UpdateZhanLongShan(dt);
			}
			// The remaining updates all dereference Agent.Main, so they are skipped while the
			// player has no agent.
			if (Agent.Main != null)
			{
				InitializeSpecialAgents();
				UpdateCrossbowZhuge(dt);
				UpdateEnemyMorale();
			}
		}

		private void InitializeSpecialAgents()
		{
			// Proceeds only when at least one special hero is owned and neither has been found
			// yet. Once either is found, the method returns at once, so the greeting and the
			// health subscription happen a single time. While none is found, the search repeats on
			// every tick.
			if (!((LogicArms.Instance.HasZhangSan || LogicArms.Instance.HasYuenv) && !_isZhangSanChecked) || _isYuenvChecked)
			{
				return;
			}
			FindSpecialAgents();
			// In a friendly mission the agents are still recorded, so the greetings and the
			// quarter-health hook are skipped for that whole mission.
			if (!Mission.Current.IsFriendlyMission)
			{
				if (_zhangSan != null)
				{
					InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=str_ad_zhangsan_mission_start}Hulunbuir·Zhang San: Brothers, the good days for getting rich are here again").ToString(), Colors.Green));
					_zhangSan.OnAgentHealthChanged += OnQuarterHealth;
				}
				if (_yuenv != null)
				{
					InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=str_ad_yuenv_mission_start}Arianna: Victory wine, give me a glass of victory wine").ToString(), Colors.Green));
				}
			}
		}

		private void FindSpecialAgents()
		{
			if (Mission.Current?.PlayerTeam?.ActiveAgents == null)
			{
				return;
			}
			try
			{
				foreach (Agent item in Mission.Current.PlayerTeam.ActiveAgents)
				{
					if (item == null || !item.IsHero)
					{
						continue;
					}
					// Matching is by character StringId against the hero's CharacterObject; an
					// agent that matches the first hero is not tested against the second.
					if (LogicArms.Instance.HasZhangSan && item.Character.StringId == LogicArms.Instance.ZhangSanHero.CharacterObject.StringId)
					{
						_zhangSan = item;
						_isZhangSanChecked = true;
					}
					else if (LogicArms.Instance.HasYuenv && item.Character.StringId == LogicArms.Instance.YuenvHero.CharacterObject.StringId)
					{
						_yuenv = item;
						_isYuenvChecked = true;
					}
				}
			}
			catch (Exception ex)
			{
				InformationManager.DisplayMessage(new InformationMessage("Error finding special agents: " + ex.Message, Colors.Red));
			}
		}

		private void UpdateCrossbowZhuge(float dt)
		{
			EquipmentIndex primaryWieldedItemIndex = Agent.Main.GetPrimaryWieldedItemIndex();
			if (primaryWieldedItemIndex == EquipmentIndex.None)
			{
				return;
			}
			MissionWeapon missionWeapon = Agent.Main.Equipment[primaryWieldedItemIndex];
			WeaponComponentData currentUsageItem = missionWeapon.CurrentUsageItem;
			// Only a ranged crossbow usage passes; the item's StringId then picks one of the two
			// behaviors.
			if (currentUsageItem == null || !currentUsageItem.IsRangedWeapon || currentUsageItem.WeaponClass != WeaponClass.Crossbow)
			{
				return;
			}
			if (missionWeapon.Item.StringId == "crossbow_zhuge")
			{
				// Runs on every tick while the weapon is wielded, so the slot's reload phase is
				// held at 2 whether or not it fires.
				Agent.Main.Equipment.SetReloadPhaseOfSlot(primaryWieldedItemIndex, 2);
			}
			else if (missionWeapon.Item.StringId == "ad_zhuge_bug")
			{
				UpdateZhugeBugAutoFire(dt, primaryWieldedItemIndex, in missionWeapon);
			}
		}

		private void UpdateZhugeBugAutoFire(float dt, EquipmentIndex wieldedItemIndex, in MissionWeapon missionWeapon)
		{
			if (Game.Current.GameStateManager.ActiveState.IsMenuState)
			{
				return;
			}
			Mission current = Mission.Current;
			if (current == null)
			{
				return;
			}
			bool isFireDown = current.InputManager?.IsKeyDown(InputKey.LeftMouseButton) ?? false;
			if (isFireDown)
			{
				_zhugeBugFireTimer += dt;
				// Fires one bolt each time 0.08 s of held time accrues. Resetting to 0 drops any
				// overshoot, so at 60 fps (dt ≈ 0.0167) a shot goes off every fifth tick, about
				// every 0.083 s. Releasing the button resets the timer, so the first shot after a
				// press waits 0.08 s.
				if (_zhugeBugFireTimer >= 0.08f)
				{
					_zhugeBugFireTimer = 0f;
					FireZhugeMissile(wieldedItemIndex, in missionWeapon);
				}
			}
			else
			{
				_zhugeBugFireTimer = 0f;
			}
		}

		private void FireZhugeMissile(EquipmentIndex wieldedItemIndex, in MissionWeapon missionWeapon)
		{
			MissionWeapon zhugeAmmoWeapon = GetZhugeAmmoWeapon();
			// With no bolt stack holding ammo, nothing fires and the reload phase is left as it
			// is.
			if (zhugeAmmoWeapon.Item == null)
			{
				return;
			}
			Mat3 identity = Mat3.Identity;
			identity.f = Agent.Main.LookDirection;
			identity.Orthonormalize();
			// Starts the bolt 0.6 units ahead of the eye along the look direction, with the
			// orientation's forward axis set to that direction.
			Vec3 spawnPosition = Agent.Main.GetEyeGlobalPosition() + Agent.Main.LookDirection * 0.6f;
			float missileSpeed = missionWeapon.CurrentUsageItem?.MissileSpeed ?? 100f;
			// Speed comes from the launcher's usage data, or 100 if it has none, and is never
			// below 10.
			float spawnSpeed = Math.Max(10f, missileSpeed);
			int thrustDamage = missionWeapon.CurrentUsageItem?.ThrustDamage ?? 150;
			// Copies the launcher's thrust damage, or 150 without usage data, onto the bolt item's
			// primary weapon data before the missile is spawned.
			LogicArms.SetNonPublicProperty(zhugeAmmoWeapon.Item.PrimaryWeapon, "ThrustDamage", thrustDamage);
			Mission.Current.AddCustomMissile(Agent.Main, zhugeAmmoWeapon, spawnPosition, identity.f, identity, 1f, spawnSpeed, isPrimaryWeaponShot: false, null, -1);
			Agent.Main.UpdateLastRangedAttackTimeDueToAnAttack(Mission.Current.CurrentTime);
			Agent.Main.Equipment.SetReloadPhaseOfSlot(wieldedItemIndex, 0);
		}

		private MissionWeapon GetZhugeAmmoWeapon()
		{
			// Scans the weapon slots in order and takes from the first bolt stack with ammo,
			// removing one before returning a single-bolt weapon. The default return has a null
			// Item, which FireZhugeMissile checks.
			for (EquipmentIndex equipmentIndex = EquipmentIndex.WeaponItemBeginSlot; equipmentIndex < EquipmentIndex.NumAllWeaponSlots; equipmentIndex++)
			{
				MissionWeapon missionWeapon = Agent.Main.Equipment[equipmentIndex];
				ItemObject item = missionWeapon.Item;
				if (item != null && item.Type == ItemObject.ItemTypeEnum.Bolts && missionWeapon.Amount > 0)
				{
					Agent.Main.SetWeaponAmountInSlot(equipmentIndex, (short)Math.Max(0, missionWeapon.Amount - 1), true);
					return new MissionWeapon(missionWeapon.Item, missionWeapon.ItemModifier, Agent.Main.Origin?.Banner, 1);
				}
			}
			return default(MissionWeapon);
		}

		private void UpdateEnemyMorale()
		{
			// Runs only after the enemy leader fell; _isLocked makes the pass return at once if it
			// is already in progress.
			if (_isLocked || !_enemyLeaderDown)
			{
				return;
			}
			_isLocked = true;
			try
			{
				// Walks backwards so RemoveAt does not shift unvisited entries. Allied agents are
				// dropped. Other agents are dropped and lose 15 morale when their AI flags are
				// exactly Cautious, or Cautious plus Alarmed. Any other agent, inactive ones
				// included, stays queued for a later tick; for example, Cautious plus Alarmed plus
				// a further flag does not match.
				for (int i = _newAgents.Count - 1; i >= 0; i--)
				{
					Agent agent = _newAgents[i];
					if (agent != null && agent.IsActive() && agent.Team != null && agent.Team.IsPlayerAlly)
					{
						_newAgents.RemoveAt(i);
						continue;
					}
					if (agent != null && agent.IsActive() && (agent.AIStateFlags == (Agent.AIStateFlag.Cautious | Agent.AIStateFlag.Alarmed) || agent.AIStateFlags == Agent.AIStateFlag.Cautious))
					{
						_newAgents.RemoveAt(i);
						agent.SetMorale(agent.GetMorale() - 15f);
					}
				}
			}
			finally
			{
				_isLocked = false;
			}
		}

		public override void OnMissionResultReady(MissionResult missionResult)
		{
			// Victory lines appear only for a special hero whose agent was found and still has
			// health above 0.
			if (!missionResult.PlayerVictory)
			{
				return;
			}
			if (LogicArms.Instance.HasZhangSan)
			{
				Agent zhangSan = _zhangSan;
				if (zhangSan != null && zhangSan.Health > 0f)
				{
					InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=str_ad_zhangsan_mission_victory}Hulunbuir·Zhang San: Brothers, don’t forget to loot after the fight").ToString(), Colors.Green));
				}
			}
			if (!LogicArms.Instance.HasYuenv)
			{
				return;
			}
			Agent yuenv = _yuenv;
			if (yuenv != null && yuenv.Health > 0f)
			{
				InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=str_ad_yuenv_mission_victory}Arianna: Victory wine, give me a glass of victory wine").ToString(), Colors.Green));
			}
		}

		private void OnQuarterHealth(Agent agent, float oldHealth, float newHealth)
		{
			// Fires when health first drops to a quarter of HealthLimit or below, e.g. 25 or less
			// out of 100. The branches are exclusive, so a change straight from above a quarter to
			// 0 shows only the quarter line. The death line shows only on a change to 0 after the
			// quarter line has been shown.
			if (newHealth <= agent.HealthLimit / 4f && _quaterHealthDisplayed)
			{
				_quaterHealthDisplayed = false;
				InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=str_ad_zhangsan_mission_quarter_health}Hulunbuir·Zhang San: The enemies are quite formidable").ToString(), Colors.Yellow));
			}
			else if (newHealth <= 0f && _deadDisplayed)
			{
				_deadDisplayed = false;
				InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=str_ad_zhangsan_mission_dead}Hulunbuir·Zhang San: Third Master is tired, I’ll lie down for a bit").ToString(), Colors.Yellow));
			}
		}

		public override void OnAgentHit(Agent affectedAgent, Agent affectorAgent, in MissionWeapon attackerWeapon, in Blow blow, in AttackCollisionData attackCollisionData)
		{
			// Both checks use the inflicted damage from the collision data; life steal runs before
			// the leader check.
			HitBloodResume(affectedAgent, affectorAgent, attackCollisionData.InflictedDamage, in attackerWeapon);
			CheckEnemyLeaderDown(affectedAgent, affectorAgent, attackCollisionData.InflictedDamage, in attackerWeapon);
		}

		private void HitBloodResume(Agent affectedAgent, Agent affectorAgent, int damage, in MissionWeapon attackerWeapon)
		{
			// Only hits on an enemy, by an active attacker whose weapon is the item "ad_tulong",
			// count.
			if (affectedAgent == null || affectorAgent == null || !affectorAgent.IsActive() || !affectedAgent.IsEnemyOf(affectorAgent) || attackerWeapon.Item?.StringId != "ad_tulong")
			{
				return;
			}
			// Heals the attacker in proportion to the health it is missing. With 50 of 100 health,
			// 40 damage and a BloodResume of 0.5, it gains (int)(40 × 0.5 × 0.5) = 10. The cast
			// truncates, so a result below 1 becomes 0 and nothing happens; the new health is
			// clamped to HealthLimit.
			float missingHealthRatio = 1f - affectorAgent.Health / affectorAgent.HealthLimit;
			int healAmount = (int)((float)damage * ConfigManager.Instance.Config.BloodResume * missingHealthRatio);
			if (healAmount > 0)
			{
				affectorAgent.Health = Math.Min(affectorAgent.Health + (float)healAmount, affectorAgent.HealthLimit);
				if (affectorAgent == Agent.Main)
				{
					MBTextManager.SetTextVariable("AD_Blood_Resume", healAmount);
					InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=strBloodResumes}You have absorbed {AD_Blood_Resume} health points from the damage").ToString(), Colors.Green));
				}
			}
		}

		private void CheckEnemyLeaderDown(Agent affectedAgent, Agent affectorAgent, int damage, in MissionWeapon attackerWeapon)
		{
			// Triggers once, when the hit agent is the enemy team's leader, is a human hero whose
			// character equals LogicArms.Instance.Character, and has no health left.
			if (LogicArms.Instance.HasKillPlan && !_enemyLeaderDown && affectedAgent.IsHuman && affectedAgent.Equipment != null && affectedAgent.IsHero && affectedAgent.Team?.Leader != null && affectedAgent.Team.Leader.IsActive() && LogicArms.Instance.Character != null && affectedAgent.Team.Leader.Character == LogicArms.Instance.Character && base.Mission.PlayerEnemyTeam?.Leader == affectedAgent && affectedAgent.Team.Leader.Health <= 0f)
			{
				_enemyLeaderDown = true;
				// Clearing the marked character, together with _enemyLeaderDown, keeps the effect
				// from firing again.
				LogicArms.Instance.Character = null;
				// Every active agent on each non-allied team loses 15 morale at once; agents that
				// arrive later are handled through OnAgentCreated and UpdateEnemyMorale.
				foreach (Team item in base.Mission.Teams)
				{
					if (item.IsPlayerAlly)
					{
						continue;
					}
					foreach (Agent agent in item.ActiveAgents)
					{
						agent.SetMorale(agent.GetMorale() - 15f);
					}
				}
				MBTextManager.SetTextVariable("AD_Leader_Name", affectedAgent.Team.Leader.Name);
				MBTextManager.SetTextVariable("AD_Morale_Num", MoraleReduction);
				MBInformationManager.AddQuickInformation(new TextObject("{=strLeaderDown}Leader {AD_Leader_Name} has fallen, enemy morale reduced by {AD_Morale_Num}"), 0, null, null, "event:/ui/mission/arena_victory");
			}
		}

		public override void OnAgentCreated(Agent agent)
		{
			base.OnAgentCreated(agent);
			// Every human agent created after the leader fell is queued, allies included;
			// UpdateEnemyMorale discards the allies.
			if (_enemyLeaderDown && agent.IsHuman)
			{
				_newAgents.Add(agent);
			}
		}

		public override void OnAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow blow)
		{
			base.OnAgentRemoved(affectedAgent, affectorAgent, agentState, blow);
			// Offers a switch only in a non-friendly mission, and only while the player's team
			// still has active agents.
			if (affectedAgent == Mission.Current.MainAgent && !Mission.Current.IsFriendlyMission && Mission.Current.PlayerTeam.ActiveAgents.Count > 0)
			{
				ShowAgentSwitchInquiry(affectedAgent);
			}
		}

		private void ShowAgentSwitchInquiry(Agent affectedAgent)
		{
			InquiryData inquiry = new InquiryData(new TextObject("{=adInquiryYouAreDead}Your character has fallen").ToString(), new TextObject("{=adInquiryTextContinueFight}Do you need to switch characters to continue fighting?").ToString(), true, true, new TextObject("{=adInquiryNeed}Yes").ToString(), new TextObject("{=adInquiryNoNeed}No").ToString(), delegate
			{
				IBattleObserver battleObserver = Mission.Current.GetMissionBehavior<BattleObserverMissionLogic>().BattleObserver;
				((ScoreboardBaseVM)battleObserver).IsMainCharacterDead = false;
				// Keeps the first active agent of each character StringId, so repeated troops of
				// one type appear once.
				List<Agent> list = Mission.Current.PlayerTeam.ActiveAgents.GroupBy((Agent c) => c.Character.StringId).Select((IGrouping<string, Agent> g) => g.First()).ToList();
				// With a single character type, the first active agent takes player control at
				// once, without a picker.
				if (list.Count == 1)
				{
					Mission.Current.PlayerTeam.ActiveAgents[0].Controller = AgentControllerType.Player;
					affectedAgent.Controller = AgentControllerType.AI;
				}
				else
				{
					List<InquiryElement> inquiryElements = list.Select((Agent c) => new InquiryElement(c.Character.StringId, c.Name.ToString(), new CharacterImageIdentifier(CharacterCode.CreateFrom(c.Character)), true, Helper.GetHint(c))).ToList();
					// Exactly one selection is required (minimum 1, maximum 1). The chosen
					// identifier is a StringId, and control goes to the first active agent with
					// it, or to no one if no such agent remains.
					MultiSelectionInquiryData inquiryData = new MultiSelectionInquiryData(new TextObject("{=adInquiryChooseAgent}Switch to a new character").ToString(), "", inquiryElements, true, 1, 1, new TextObject("{=adInquiryConfirmChooseAgent}Switch").ToString(), "", delegate(List<InquiryElement> selected)
					{
						string id = selected.FirstOrDefault()?.Identifier as string;
						Agent agent = Mission.Current.PlayerTeam.ActiveAgents.FirstOrDefault((Agent a) => a.Character.StringId == id);
						if (agent != null)
						{
							agent.Controller = AgentControllerType.Player;
							affectedAgent.Controller = AgentControllerType.AI;
						}
					}, null, "", true);
					MBInformationManager.ShowMultiSelectionInquiry(inquiryData, true, false);
				}
			}, null, "", 0f, null, null, null);
			InformationManager.ShowInquiry(inquiry, true, false);
		}

		private void UpdateZhanLongShan(float dt)
		{
			// After a dash, the timer counts up to 0.1 s before the slow motion is lifted and
			// another dash is allowed.
			if (_zhanLongCooldownTimer < 0.1f)
			{
				_zhanLongCooldownTimer += dt;
				return;
			}
			try
			{
				// Called on every tick past the cooldown, even when no request exists; the empty
				// catch absorbs a failure in that case.
				base.Mission.RemoveTimeSpeedRequest(TimeSpeedRequestId);
			}
			catch
			{
			}
			// Holding Q repeats the dash each time the cooldown ends.
			if (Agent.Main != null && Agent.Main.Character.IsPlayerCharacter && Input.IsKeyDown(InputKey.Q) && !Game.Current.GameStateManager.ActiveState.IsMenuState)
			{
				_zhanLongCooldownTimer = 0f;
				MatrixFrame frame = Agent.Main.Frame;
				// Teleports the player 10 units along the look direction, then requests time speed
				// 0.1 under the fixed id.
				frame.origin += Agent.Main.LookDirection * 10f;
				frame.rotation.OrthonormalizeAccordingToForwardAndKeepUpAsZAxis();
				Agent.Main.TeleportToPosition(frame.origin);
				base.Mission.AddTimeSpeedRequest(new Mission.TimeSpeedRequest(0.1f, TimeSpeedRequestId));
			}
		}
	}
}
