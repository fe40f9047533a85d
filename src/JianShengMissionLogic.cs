/*
 * Runs a one-on-one duel against a single sword-throwing opponent. AfterStart looks up the duel
 * character and the flying-sword item, builds two teams, and spawns the player at the first spawn
 * point and the duel agent at the second. OnMissionTick then drives the opponent on timers that
 * grow by dt: single and fanned flying-sword shots through AddFeiJian, a three-sword formation
 * dropped over the player, and a teleport cycle. OnScoreHit switches the fight to an
 * endless-respawn mode when a damaging hit leaves the player's health above its limit.
 * OnAgentRemoved pays out on victory or reports defeat.
 */
using ArmsDealer.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace ArmsDealer
{
	public class JianShengMissionLogic : MissionLogic
	{
		/// <summary>
		/// Starts at 3 rather than 0, so the first formation at the 6-second threshold comes 3
		/// seconds into the duel instead of 6.
		/// </summary>
		private float _duringTime2 = 3f;
		/// <summary>
		/// Health given to each spawned duel agent; SpawnAgent overwrites it with the current duel
		/// agent's health before a respawn, so 300 applies only to the first spawn.
		/// </summary>
		private float _currentHealth = 300f;
		/// <summary>
		/// Passed as the launch speed of every flying-sword missile in AddFeiJian.
		/// </summary>
		private const int _throwSpeed = 40;

		private ItemObject _feiJianItem;
		private CharacterObject _duelCharacter;
		private Agent _duelAgent;
		private List<GameEntity> _spawnPoints;

		/// <summary>
		/// Elapsed seconds per timer, each reset to 0 when its action fires: single shot past 2 s,
		/// fan of four past 3 s, teleport cycle past 15 s; _duringTimeJianZhen gates endless-mode
		/// respawns at 1 s.
		/// </summary>
		private float _duringTime = 0;
		private float _duringTime1 = 0;
		private float _duringTime3 = 0;
		private float _duringTimeJianZhen = 0;
		/// <summary>
		/// Set once _duringTime3 passes 10 so the taunt shows only once per cycle; cleared when the
		/// 15-second teleport fires.
		/// </summary>
		private bool isHiding = false;
		/// <summary>
		/// Once set by OnScoreHit, OnMissionTick only respawns duel agents and runs none of the
		/// timed attacks.
		/// </summary>
		private bool isWuXianShengMing;
		/// <summary>
		/// Set after a shield with exactly 9999 hit points is removed from the player, which stops
		/// the per-tick slot scan.
		/// </summary>
		private bool isNoSheild;

		public override void AfterStart()
		{

			_duelCharacter = CharacterObject.Find("lord_ad_npc_jianjiu");
			// FirstOrDefault yields null when no item has this id.
			_feiJianItem = ItemObject.All.FirstOrDefault((ItemObject l) => l.StringId == "ad_feijian");

			// Teams must exist before spawning, since SpawnPlayer and SpawnAgent read PlayerTeam
			// and PlayerEnemyTeam.
			InitializeMissionTeams();

			// Kept in a field because OnMissionTick reuses the second point for respawns and the
			// 15-second teleport; InitFrames needs at least two entries.
			_spawnPoints = ADMissionLogic.GetSpawnPoints(this);
			this.InitFrames(_spawnPoints, _duelCharacter);
		}

		private void InitFrames(List<GameEntity> spawnPoints, CharacterObject character)
		{
			MatrixFrame matrixFrame = spawnPoints[0].GetGlobalFrame();
			// Realigns the rotation so Z stays up; its forward vector then gives the spawn facing.
			matrixFrame.rotation.OrthonormalizeAccordingToForwardAndKeepUpAsZAxis();

			MatrixFrame matrixFrame2 = spawnPoints[1].GetGlobalFrame();
			matrixFrame2.rotation.OrthonormalizeAccordingToForwardAndKeepUpAsZAxis();

			this.SpawnPlayer(CharacterObject.PlayerCharacter, matrixFrame);
			// _duelAgent is still null at this point, so SpawnAgent keeps the 300 starting health.
			this._duelAgent = this.SpawnAgent(this._duelCharacter, matrixFrame2);
			ADInfo.Display("剑九：野狗道门天下行走——剑九，请赐教！", Colors.Green, "");
		}

		private void InitializeMissionTeams()
		{
			// The player side is the defender and the duel character's culture colours mark the
			// attacker, so PlayerEnemyTeam resolves to the attacker team.
			base.Mission.Teams.Add(BattleSideEnum.Defender, Hero.MainHero.MapFaction.Color, Hero.MainHero.MapFaction.Color2, null, true, false, true);
			base.Mission.Teams.Add(BattleSideEnum.Attacker, this._duelCharacter.Culture.Color, this._duelCharacter.Culture.Color2, null, true, false, true);
			base.Mission.PlayerTeam = base.Mission.Teams.Defender;
		}

		private Agent SpawnPlayer(CharacterObject character, MatrixFrame spawnFrame)
		{
			AgentBuildData agentBuildData = new AgentBuildData(character);
			agentBuildData.BodyProperties(character.GetBodyPropertiesMax());
			Team playerTeam = base.Mission.PlayerTeam;
			// Only the horizontal part of the frame's forward vector is used, normalized to a unit
			// facing.
			Vec2 vec = spawnFrame.rotation.f.AsVec2;
			vec = vec.Normalized();
			Agent agent = base.Mission.SpawnAgent(agentBuildData.Team(playerTeam).InitialPosition(ref spawnFrame.origin).InitialDirection(ref vec).Equipment(character.FirstBattleEquipment).TroopOrigin(new SimpleAgentOrigin(character, -1, null, default(UniqueTroopDescriptor))), false, 0);
			agent.FadeIn();
			agent.Controller = Agent.ControllerType.Player;
			// Health and its limit come from the campaign hero, so wounds carried on the map carry
			// into the duel.
			agent.Health = (float)Hero.MainHero.HitPoints;
			agent.HealthLimit = (float)Hero.MainHero.MaxHitPoints;
			Equipment equipment = agent.Character.Equipment;
			// Strips every weapon slot holding a ranged or consumable weapon or a thrown item; the
			// check reads the character's equipment while removal acts on the spawned agent.
			for (EquipmentIndex equipmentIndex = EquipmentIndex.WeaponItemBeginSlot; equipmentIndex < EquipmentIndex.NonWeaponItemBeginSlot; equipmentIndex++)
			{
				if (!equipment[equipmentIndex].IsEmpty && (equipment[equipmentIndex].Item.Weapons.Any((WeaponComponentData l) => l.WeaponFlags.HasAnyFlag(WeaponFlags.RangedWeapon | WeaponFlags.Consumable)) || equipment[equipmentIndex].Item.Type == ItemObject.ItemTypeEnum.Thrown))
				{
					agent.RemoveEquippedWeapon(equipmentIndex);
				}
			}

			WieldInitialWeapons(agent, Agent.WeaponWieldActionType.InstantAfterPickUp);
			return agent;
		}

		private Agent SpawnAgent(CharacterObject character, MatrixFrame spawnFrame, bool isInit = false)
		{
			AgentBuildData agentBuildData = new AgentBuildData(character);
			agentBuildData.BodyProperties(character.GetBodyPropertiesMax());
			Team enemyTeam = base.Mission.PlayerEnemyTeam;
			// On a respawn the replacement inherits the current duel agent's health, so
			// endless-mode copies do not come back at full health.
			if (this._duelAgent != null)
			{
				this._currentHealth = this._duelAgent.Health;
			}
			Vec2 vec = spawnFrame.rotation.f.AsVec2;
			vec = vec.Normalized();
			Agent agent = base.Mission.SpawnAgent(agentBuildData.Team(enemyTeam).InitialPosition(ref spawnFrame.origin).InitialDirection(ref vec).Equipment(character.FirstBattleEquipment).TroopOrigin(new SimpleAgentOrigin(character, -1, null, default(UniqueTroopDescriptor))), false, 0);
			agent.FadeIn();
			agent.SetWatchState(Agent.WatchState.Alarmed);
			// Health starts from _currentHealth (300 on first spawn) under a limit of 500.
			agent.Health = _currentHealth;
			agent.BaseHealthLimit = 500;
			agent.HealthLimit = 500;
			WieldInitialWeapons(agent, Agent.WeaponWieldActionType.InstantAfterPickUp);
			return agent;
		}

		public void WieldInitialWeapons(Agent agent, Agent.WeaponWieldActionType wieldActionType = Agent.WeaponWieldActionType.InstantAfterPickUp)
		{
			// These reads are replaced by the out values below, so the wielded slots come from the
			// spawn equipment's initial choice.
			EquipmentIndex itemIndexToBeWielded = agent.GetWieldedItemIndex(Agent.HandIndex.MainHand);
			EquipmentIndex offHandIndexToBeWielded = agent.GetWieldedItemIndex(Agent.HandIndex.OffHand);
			bool canWieldRemainingAttempt;
			agent.SpawnEquipment.GetInitialWeaponIndicesToEquip(
				out itemIndexToBeWielded,
				out offHandIndexToBeWielded,
				out canWieldRemainingAttempt);

			// The off hand is wielded before the main hand; either is skipped when its index is
			// None.
			if (offHandIndexToBeWielded != EquipmentIndex.None)
			{
				agent.TryToWieldWeaponInSlot(offHandIndexToBeWielded, wieldActionType, true);
			}
			if (itemIndexToBeWielded != EquipmentIndex.None)
			{
				agent.TryToWieldWeaponInSlot(itemIndexToBeWielded, wieldActionType, true);
			}
		}

		private void UseSanCaiJianZhen()
		{
			// Three swords are placed 11 units up and 10 out from the player along the world
			// forward, side and negative forward axes, each aimed back toward the player and
			// downward; the first, at +10 forward, points along -Forward-Up, a 45-degree dive. No
			// sword comes from the negative side axis.
			Vec3 position = Agent.Main.Position + Vec3.Forward * 10f + Vec3.Up * 11f;
			Mat3 identity = Mat3.Identity;
			identity.f = -Vec3.Forward - Vec3.Up;
			// Rebuilds the other axes around the overwritten forward vector so the orientation
			// stays valid.
			identity.Orthonormalize();
			AddFeiJian(position, identity);

			Vec3 position2 = Agent.Main.Position + Vec3.Side * 10f + Vec3.Up * 11f;
			Mat3 identity2 = Mat3.Identity;
			identity2.f = -Vec3.Side - Vec3.Up;
			identity2.Orthonormalize();
			AddFeiJian(position2, identity2);

			Vec3 position3 = Agent.Main.Position - Vec3.Forward * 10f + Vec3.Up * 11f;
			Mat3 identity3 = Mat3.Identity;
			identity3.f = Vec3.Forward - Vec3.Up;
			identity3.Orthonormalize();
			AddFeiJian(position3, identity3);
		}

		public override void OnMissionTick(float dt)
		{
			// Nothing runs until both the player agent and the duel agent exist.
			if (Agent.Main == null || _duelAgent == null)
				return;

			if (Agent.Main.IsActive() && _duelAgent.IsActive())
			{
				// This hotkey triggers an extra formation at once, on top of the timed ones.
				if (Mission.Current.InputManager.IsHotKeyPressed("MissionScreenHotkeyHealYourSelf"))
				{
					ADInfo.Display("剑九:回春术？吃我一记三才剑阵", Colors.Green, "");
					UseSanCaiJianZhen();
				}

				// Accumulates in both modes, but only the endless branch reads and resets it.
				_duringTimeJianZhen += dt;

				if (this.isWuXianShengMing)
				{
					// Spawns a new duel agent at the second spawn point at most once per second
					// while the mission has fewer than 100 agents; earlier agents are not removed
					// here, and _duelAgent points only at the newest.
					if (Mission.Current.Agents.Count < 100)
					{
						{
							if (_duringTimeJianZhen > 1)
							{
								MatrixFrame matrixFrame3 = this._spawnPoints[1].GetGlobalFrame();
								matrixFrame3.rotation.OrthonormalizeAccordingToForwardAndKeepUpAsZAxis();

								this._duelAgent = this.SpawnAgent(this._duelCharacter, matrixFrame3);

								ADInfo.Display("剑九:风灵月影宗的小辈，看我无限剑影分身！！！", Colors.Green, "");
								_duringTimeJianZhen = 0;
							}

						}
					}
				}
				else
				{
					if (!this.isNoSheild)
					{
						// The player's private weapon slot array is read through
						// LogicArms.GetNotPublicVar, and the first five slots are scanned.
						var weaponSlots = (LogicArms.GetNotPublicVar(Agent.Main.Equipment, "_weaponSlots") as MissionWeapon[]);
						for (var i = 0; i < 5; i++)
						{
							if (!weaponSlots![i].IsEmpty && weaponSlots[i].Item.ItemType == ItemObject.ItemTypeEnum.Shield && weaponSlots[i].HitPoints == 9999)
							{
								ADInfo.Display("剑九：你是在找你的无敌盾牌吗？被我偷了哟！", Colors.Green, "");
								Agent.Main.RemoveEquippedWeapon((EquipmentIndex)i);
								isNoSheild = true;
							}
						}
					}


					_duringTime += dt;
					_duringTime1 += dt;
					_duringTime2 += dt;
					_duringTime3 += dt;

					// Every 2 seconds, one sword from 2 units above the duel agent along its look
					// direction.
					if (_duringTime > 2)
					{
						Vec3 position = new Vec3(_duelAgent.Position.X, _duelAgent.Position.Y, _duelAgent.Position.Z + 2, -1f);
						Mat3 identity = Mat3.Identity;
						identity.f = _duelAgent.LookDirection;
						identity.Orthonormalize();
						AddFeiJian(position, identity);
						_duringTime = 0;
					}

					if (_duringTime1 > 3)
					{

						Vec3 position = new Vec3(_duelAgent.Position.X, _duelAgent.Position.Y, _duelAgent.Position.Z + 2, -1f);


						// i runs -2, -1, 0, 1, giving four swords turned by -0.08, -0.04, 0 and
						// 0.04 radians about up.
						for (int i = -2; i < 2; i++)
						{
							Mat3 identity = Mat3.Identity;
							identity.f = _duelAgent.LookDirection;
							identity.Orthonormalize();
							identity.RotateAboutUp(0.04f * i);
							AddFeiJian(position, identity);
						}
						_duringTime1 = 0;

					}

					if (_duringTime2 > 6)
					{
						ADInfo.Display("剑九发动三才剑阵", Colors.Red, "");
						UseSanCaiJianZhen();
						_duringTime2 = 0;
					}


					// Past 15 the agent teleports back to the second spawn point and the cycle
					// restarts; between 10 and 15 the taunt shows once; at any other time past
					// 1.5, including after the taunt, the agent may counter a flying sword.
					if (_duringTime3 > 15)
					{
						ADInfo.Display("剑九发动斩龙闪", Colors.Red, "");
						MatrixFrame matrixFrame3 = this._spawnPoints[1].GetGlobalFrame();
						matrixFrame3.rotation.OrthonormalizeAccordingToForwardAndKeepUpAsZAxis();
						this._duelAgent.TeleportToPosition(matrixFrame3.origin);
						_duringTime3 = 0;
						isHiding = false;
						Mission.Current.AgentLookingAtAgent(_duelAgent, Agent.Main);
					}
					else if (_duringTime3 > 10 && !isHiding)
					{
						ADInfo.Display("剑九：年轻人不讲武德啊！", Colors.Green, "");
						isHiding = true;
					}
					else if (_duringTime3 > 1.5)
					{
						// Counters only within 10 units of the player; each tick samples one
						// random missile and acts only if it is a flying sword, so the chance
						// depends on how many missiles are in flight.
						if (_duelAgent.Position.Distance(Agent.Main.Position) < 10)
						{
							var missile = Mission.Current.Missiles.GetRandomElementInefficiently();
							if (missile != null)
							{
								if (missile.Weapon.Item.StringId == "ad_feijian")
								{
									ADInfo.Display("剑九发动斩龙闪", Colors.Red, "");
									Vec3 position = new Vec3(_duelAgent.Position.X, _duelAgent.Position.Y, _duelAgent.Position.Z + 2, -1f);
									Mat3 identity = Mat3.Identity;
									identity.f = _duelAgent.LookDirection;
									identity.Orthonormalize();
									AddFeiJian(position, identity);

									// Teleports 10 units past that missile along the agent's look
									// direction, then fires a second sword backward; the first
									// sword went out forward before the jump.
									var matrixFrame = missile.Entity.GetGlobalFrame();
									matrixFrame.origin += _duelAgent.LookDirection * 10;
									matrixFrame.rotation.OrthonormalizeAccordingToForwardAndKeepUpAsZAxis();
									_duelAgent.TeleportToPosition(matrixFrame.origin);
									_duringTime3 = 0;

									Vec3 position2 = new Vec3(_duelAgent.Position.X, _duelAgent.Position.Y, _duelAgent.Position.Z + 2, -1f);
									Mat3 identity2 = Mat3.Identity;
									identity2.f = -_duelAgent.LookDirection;
									identity2.Orthonormalize();
									AddFeiJian(position2, identity2);
								}
							}
						}
					}
				}
			}
		}

		private void AddFeiJian(Vec3 position, Mat3 identity)
		{
			Mission current = Mission.Current;
			// Every sword is fired as the duel agent's missile carrying its banner, with an amount
			// of 1, launched along the orientation's forward vector.
			current.AddCustomMissile(_duelAgent, new(_feiJianItem, null, _duelAgent.Origin.Banner, 1), position, identity.f, identity, 10, _throwSpeed, false, null, -1);
		}

		public override void OnAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow killingBlow)
		{
			try
			{
				// Both agents must be non-null humans, so removals with no affecting agent are
				// ignored.
				if (affectedAgent is not null && affectorAgent is not null && affectedAgent.IsHuman && affectorAgent.IsHuman)
				{
					GameTexts.SetVariable("leave_key", Game.Current.GameTextManager.GetHotKeyGameText("CombatHotKeyCategory", 4));

					// Victory needs the removed agent to be the duel character and the enemy team
					// to have no active agents, so in endless mode every copy must be down.
					if (affectedAgent.Character.StringId == "lord_ad_npc_jianjiu" && Mission.Current.PlayerEnemyTeam.ActiveAgents.Count == 0)
					{
						// Gold is paid on every win; the first-win message and IsSuccess flag
						// apply only once.
						Hero.MainHero.Gold += 10000;
						ADInfo.Display("{=adJianShengSuccessInfo}", Colors.Green);
						if (JianShengTournament.IsSuccess == false)
						{
							JianShengTournament.IsSuccess = true;
							ADInfo.Display("{=adJianShengSuccessInfoFirst}", Colors.Green);
						}
						InformationManager.AddQuickInformation(new TextObject("{=strExitTournament}{leave_key}"));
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
				// Any exception is shown in game with its message instead of propagating.
				ADInfo.Display("如果你看到这句话，请把它截屏反馈给韩子卢，谢谢！", "");
				ADInfo.Display(e.Message, "");
			}
		}

		public override void OnScoreHit(Agent affectedAgent, Agent affectorAgent, WeaponComponentData attackerWeapon, bool isBlocked, bool isSiegeEngineHit, in Blow blow, in AttackCollisionData collisionData, float damagedHp, float hitDistance, float shotDifficulty)
		{
			if (!isWuXianShengMing && affectedAgent.IsMainAgent)
			{
				// Triggers on a damaging hit that leaves the player above its health limit; it
				// also adds CanKnockDown to the primary weapon of the item every later sword is
				// built from.
				if (damagedHp > 0)
				{
					if (Agent.Main.Health > Agent.Main.HealthLimit)
					{
						ADInfo.Display("剑九:又是一个风灵月影宗的弟子", "");
						isWuXianShengMing = true;
						_feiJianItem.PrimaryWeapon.WeaponFlags |= WeaponFlags.CanKnockDown;
					}
				}
			}
		}
	}
}
