using ArmsDealer.Configs;
using ArmsDealer.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.AgentOrigins;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using static TaleWorlds.MountAndBlade.Agent;

namespace ArmsDealer.MissionLogics
{
    /// <summary>
    /// Mission logic for the multi-level underground duel.
    /// </summary>
    public class YongShiMissionLogic : MissionLogic
    {
        #region Constants

        /// <summary>
        /// Seconds between repeated exit prompts once the duel has ended.
        /// </summary>
        private const float DuelEndDelay = 4f;
        /// <summary>
        /// Seconds between a wave ending and the next wave or the mission end. The timer starts at
        /// 0.1, so about five seconds pass.
        /// </summary>
        private const float LevelTransitionDelay = 5.1f;
        /// <summary>
        /// _level starts at 1 and rises by one when each wave ends, so reaching 4 means three waves
        /// were cleared.
        /// </summary>
        private const int FinalLevel = 4;
        /// <summary>
        /// Paid only for a win after the final wave.
        /// </summary>
        private const int RewardGold = 10000;

        #endregion

        #region Fields

        private readonly bool _requireCivilianEquipment;
        private readonly float _customAgentHealth;
        private readonly Action<CharacterObject> _onDuelEnd;

        /// <summary>
        /// Replaced on every wave by InitializeAgents. HandleDuelEnd names it the winner when the
        /// player loses.
        /// </summary>
        private CharacterObject _duelCharacter;
        /// <summary>
        /// Only the first enemy of the current wave. The winner check compares the removed agent
        /// against it.
        /// </summary>
        private Agent _duelAgent;
        private BasicMissionTimer _duelEndTimer;
        private List<GameEntity> _spawnPoints;
        private bool _duelHasEnded;
        /// <summary>
        /// Wave counter: 1 is the single opening enemy, 2 the chief wave, 3 the boss wave.
        /// </summary>
        private int _level = 1;
        /// <summary>
        /// Zero means no transition is pending. A positive value is a running timer started at 0.1
        /// when a wave ends or the player is defeated.
        /// </summary>
        private float _duringTime;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="YongShiMissionLogic"/> class.
        /// </summary>
        /// <param name="requireCivilianEquipment">Indicates whether civilian equipment is required.</param>
        /// <param name="onDuelEnd">Action to be performed when the duel ends.</param>
        /// <param name="customAgentHealth">Custom health for the duel agent.</param>
        public YongShiMissionLogic(bool requireCivilianEquipment, Action<CharacterObject> onDuelEnd, float customAgentHealth)
        {
            _requireCivilianEquipment = requireCivilianEquipment;
            _onDuelEnd = onDuelEnd;
            _customAgentHealth = customAgentHealth;
        }

        #endregion

        #region MissionLogic Overrides

        /// <summary>
        /// Called after the mission has started.
        /// </summary>
        public override void AfterStart()
        {
            // Must be set before InitializeMissionTeams, which reads this character's culture
            // colours.
            _duelCharacter = GetDefaultDuelCharacter();
            _duelHasEnded = false;
            _duelEndTimer = new BasicMissionTimer();
            InitializeMissionTeams();
            // With an empty list, InitializeAgents shows the configuration message and spawns
            // nothing.
            _spawnPoints = ADMissionLogic.GetSpawnPoints(this) ?? new List<GameEntity>();
            InitializeAgents(_duelCharacter, 1);
        }

        /// <summary>
        /// Called on each mission tick.
        /// </summary>
        /// <param name="dt">Delta time.</param>
        public override void OnMissionTick(float dt)
        {
            // After the duel ends, the exit prompt repeats every DuelEndDelay seconds while the
            // player still has active agents. Resetting the timer restarts the count.
            if (_duelHasEnded && _duelEndTimer.ElapsedTime > DuelEndDelay && Mission.PlayerTeam.ActiveAgents.Count > 0)
            {
                Helper.SetLeaveKey();
                MBInformationManager.AddQuickInformation(new TextObject("{=strExitTournament}Press {leave_key} to exit the challenge"));
                _duelEndTimer.Reset();
            }

            // Transitions run only while the timer is positive.
            if (_duringTime <= 0f) return;

            _duringTime += dt;
            if (_duringTime > LevelTransitionDelay)
            {
                // Cleared first so each transition runs only once.
                _duringTime = 0f;
                if (Mission.PlayerTeam.ActiveAgents.Count > 0)
                {
                    // Clears the previous wave before the next one spawns. If the player has no
                    // active agents, the mission ends instead.
                    Mission.Current.ResetMission();
                    TransitionToNextLevel();
                }
                else
                {
                    Mission.Current.EndMission();
                }
            }
        }

        /// <summary>
        /// Called when an agent is removed from the mission.
        /// </summary>
        /// <param name="affectedAgent">The affected agent.</param>
        /// <param name="affectorAgent">The affector agent.</param>
        /// <param name="agentState">The agent state.</param>
        /// <param name="killingBlow">The killing blow.</param>
        public override void OnAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow killingBlow)
        {
            // Mount removals are ignored, so a horse dying never counts as a wave end.
            if (_onDuelEnd == null || affectedAgent.IsMount)
            {
                return;
            }

            // A wave ends only when one side has no active agents. Every earlier removal returns
            // here.
            if (Mission.PlayerTeam.ActiveAgents.Count > 0 && Mission.PlayerEnemyTeam.ActiveAgents.Count > 0)
            {
                return;
            }

            try
            {
                // Incremented before the check, so clearing wave 3 makes it 4 and ends the duel.
                _level++;
                
                // A player defeat ends the duel at any wave. Otherwise only clearing the last wave
                // ends it.
                if (_level >= FinalLevel || Mission.PlayerTeam.ActiveAgents.Count == 0)
                {
                    HandleDuelEnd(affectedAgent);
                }
                else
                {
                    // Starts the transition timer that OnMissionTick advances.
                    _duringTime = 0.1f;
                    MBInformationManager.AddQuickInformation(new TextObject("{=YSNextLevel}Next level!"));
                }
            }
            catch (Exception ex)
            {
                ADInfo.Display(new TextObject("{=YSErrorDuringDuel}An error occurred during the duel. Please report this to the developer.").ToString(), Colors.Red);
                ADInfo.Display(new TextObject("{=YSErrorMessage}Error: {ERROR_MESSAGE}").SetTextVariable("ERROR_MESSAGE", ex.Message).ToString(), Colors.Red);
            }
        }

        /// <summary>
        /// Called when the end mission is requested.
        /// </summary>
        /// <param name="canPlayerLeave">Indicates whether the player can leave the mission.</param>
        /// <returns>The inquiry data.</returns>
        public override InquiryData OnEndMissionRequest(out bool canPlayerLeave)
        {
            // Leaving is refused until the duel has ended. No inquiry data is returned in either
            // case.
            canPlayerLeave = _duelHasEnded;
            if (!canPlayerLeave)
            {
                MBInformationManager.AddQuickInformation(new TextObject("{=YSCannotRetreat}You cannot retreat during the duel."));
            }
            return null;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the default duel character.
        /// </summary>
        /// <returns>The default duel character.</returns>
        private static CharacterObject GetDefaultDuelCharacter()
        {
            // The second id is looked up only when the first lookup yields null.
            return
                CharacterObject.Find("ad_bandit_blackflag_bandit") ??
                CharacterObject.Find("sword_sister");
        }

        /// <summary>
        /// Initializes the mission teams.
        /// </summary>
        private void InitializeMissionTeams()
        {
            Mission.Teams.Add(BattleSideEnum.Defender, Hero.MainHero.MapFaction.Color, Hero.MainHero.MapFaction.Color2, null);
            Mission.Teams.Add(BattleSideEnum.Attacker, _duelCharacter.Culture.Color, _duelCharacter.Culture.Color2, null);
            Mission.PlayerTeam = Mission.Teams.Defender;
        }

        /// <summary>
        /// Initializes agents for the duel.
        /// </summary>
        /// <param name="character">The character object.</param>
        /// <param name="enemyCount">The number of enemies.</param>
        private void InitializeAgents(CharacterObject character, int enemyCount)
        {
            // With fewer than two spawn points, nothing spawns for this wave.
            if (_spawnPoints.Count < 2)
            {
                ADInfo.Display(new TextObject("{=YSInvalidSpawnPoints}Invalid spawn points configuration.").ToString(), Colors.Red);
                return;
            }

            _duelCharacter = character;
            MatrixFrame spawnFrame1 = GetNormalizedGlobalFrame(_spawnPoints[0]);
            MatrixFrame spawnFrame2 = GetNormalizedGlobalFrame(_spawnPoints[1]);

            SpawnPlayer(CharacterObject.PlayerCharacter, spawnFrame1);

            _duelAgent = SpawnAgent(_duelCharacter, spawnFrame2);

            // Starts at 1 because _duelAgent is already the first enemy. An enemyCount of 1 or
            // less spawns only that one.
            for (int i = 1; i < enemyCount; i++)
            {
                SpawnAgent(_duelCharacter, spawnFrame2);
            }
        }

        /// <summary>
        /// Gets the normalized global frame for a spawn point.
        /// </summary>
        /// <param name="spawnPoint">The spawn point.</param>
        /// <returns>The normalized global frame.</returns>
        private static MatrixFrame GetNormalizedGlobalFrame(GameEntity spawnPoint)
        {
            MatrixFrame frame = spawnPoint.GetGlobalFrame();
            frame.rotation.OrthonormalizeAccordingToForwardAndKeepUpAsZAxis();
            return frame;
        }


        /// <summary>
        /// Spawns the player agent.
        /// </summary>
        /// <param name="character">The player character object.</param>
        /// <param name="spawnFrame">The spawn frame.</param>
        /// <returns>The spawned player agent.</returns>
        private Agent SpawnPlayer(CharacterObject character, MatrixFrame spawnFrame)
        {
            // The player and all enemies use civilian gear or battle gear together, following the
            // constructor flag.
            AgentBuildData agentBuildData = CreateAgentBuildData(character, Mission.PlayerTeam, spawnFrame)
                .Equipment(_requireCivilianEquipment ?
                    character.FirstCivilianEquipment :
                    character.FirstBattleEquipment);

            Agent playerAgent = Mission.SpawnAgent(agentBuildData);
            playerAgent.FadeIn();
            playerAgent.Controller = AgentControllerType.Player;
            // The hero enters with their current campaign health, not full health.
            playerAgent.Health = Hero.MainHero.HitPoints;
            playerAgent.HealthLimit = Hero.MainHero.MaxHitPoints;

            // Remove ranged weapons
            RemoveRangedWeapons(playerAgent);

            // Wield initial weapons
            WieldInitialWeapons(playerAgent);

            return playerAgent;
        }


        /// <summary>
        /// Spawns a non-player agent.
        /// </summary>
        /// <param name="character">The character object.</param>
        /// <param name="spawnFrame">The spawn frame.</param>
        /// <returns>The spawned non-player agent.</returns>
        private Agent SpawnAgent(CharacterObject character, MatrixFrame spawnFrame)
        {
            AgentBuildData aiAgentBuildData = CreateAgentBuildData(character, Mission.PlayerEnemyTeam, spawnFrame)
                .Equipment(_requireCivilianEquipment ?
                    character.FirstCivilianEquipment :
                    character.FirstBattleEquipment);

            Agent aiAgent = Mission.SpawnAgent(aiAgentBuildData);
            aiAgent.FadeIn();
            // The watch state is set only on AI-controlled agents.
            if (aiAgent.IsAIControlled)
            {
                aiAgent.SetWatchState(Agent.WatchState.Alarmed);
            }
            // Every enemy gets the same configured health regardless of troop type, and the limit
            // matches so that value is also its maximum.
            aiAgent.Health = _customAgentHealth;
            aiAgent.HealthLimit = _customAgentHealth;

            // Remove ranged weapons
            RemoveRangedWeapons(aiAgent);

            // Wield initial weapons
            WieldInitialWeapons(aiAgent);

            return aiAgent;
        }

        /// <summary>
        /// Creates the agent build data.
        /// </summary>
        /// <param name="character">The character object.</param>
        /// <param name="team">The team.</param>
        /// <param name="spawnFrame">The spawn frame.</param>
        /// <returns>The agent build data.</returns>
        private AgentBuildData CreateAgentBuildData(CharacterObject character, Team team, MatrixFrame spawnFrame)
        {
            Vec2 direction = spawnFrame.rotation.f.AsVec2.Normalized();
            AgentBuildData agentBuildData = new AgentBuildData(character)
                .BodyProperties(character.GetBodyPropertiesMax())
                .Team(team)
                .InitialPosition(ref spawnFrame.origin)
                .InitialDirection(ref direction)
                .TroopOrigin(new SimpleAgentOrigin(character));
            return agentBuildData;
        }

        /// <summary>
        /// Removes ranged weapons from the agent.
        /// </summary>
        /// <param name="agent">The agent.</param>
        private static void RemoveRangedWeapons(Agent agent)
        {
            MissionEquipment equipment = agent.Equipment;
            // Checks every weapon slot and removes ranged weapons, ammunition and thrown items, so
            // every fighter is left with melee weapons only.
            for (var i = EquipmentIndex.WeaponItemBeginSlot; i < EquipmentIndex.NumAllWeaponSlots; i++)
            {
                if (!equipment[i].IsEmpty &&
                    (equipment[i].Item.Weapons.Any(w => w.WeaponFlags.HasAnyFlag(WeaponFlags.RangedWeapon | WeaponFlags.Consumable)) ||
                    equipment[i].Item.Type == ItemObject.ItemTypeEnum.Thrown ||
                    equipment[i].Item.Type == ItemObject.ItemTypeEnum.Crossbow ||
                    equipment[i].Item.Type == ItemObject.ItemTypeEnum.Bow))
                {
                    agent.RemoveEquippedWeapon(i);
                }
            }
        }

        /// <summary>
        /// Wields the initial weapons for the agent.
        /// </summary>
        /// <param name="agent">The agent.</param>
        /// <param name="wieldActionType">The wield action type.</param>
        private static void WieldInitialWeapons(Agent agent, WeaponWieldActionType wieldActionType = WeaponWieldActionType.InstantAfterPickUp)
        {
            agent.SpawnEquipment.GetInitialWeaponIndicesToEquip(out EquipmentIndex wieldedItemIndex, out EquipmentIndex mountWieldedItemIndex, out _);
            if (mountWieldedItemIndex != EquipmentIndex.None)
            {
                agent.TryToWieldWeaponInSlot(mountWieldedItemIndex, wieldActionType, true);
            }
            if (wieldedItemIndex != EquipmentIndex.None)
            {
                agent.TryToWieldWeaponInSlot(wieldedItemIndex, wieldActionType, true);
            }
            // If no main-hand weapon ends up wielded after the two attempts above, the next
            // main-hand weapon is drawn.
            if (agent.GetPrimaryWieldedItemIndex() == EquipmentIndex.None)
            {
                agent.WieldNextWeapon(HandIndex.MainHand, wieldActionType);
            }
        }

        /// <summary>
        /// Transitions to the next level of the duel.
        /// </summary>
        private void TransitionToNextLevel()
        {
            // Level 2 spawns three chiefs and level 3 spawns the configured number of bosses. Any
            // other level spawns nothing.
            if (_level == 2)
            {
                InitializeAgents(CharacterObject.Find("ad_bandit_blackflag_chief"), 3);
                return;
            }

            if (_level == 3)
            {
                InitializeAgents(CharacterObject.Find("ad_bandit_blackflag_boss"), ConfigManager.Instance.Config.BossNumber);
                return;
            }
        }

        /// <summary>
        /// Handles the end of the duel.
        /// </summary>
        /// <param name="affectedAgent">The affected agent.</param>
        private void HandleDuelEnd(Agent affectedAgent)
        {
            // Ensures the end handling runs at most once.
            if (_duelHasEnded)
            {
                return;
            }

            // If the player still has active agents, the player is named winner.
            // Otherwise the current enemy character is.
            CharacterObject winner = Mission.PlayerTeam.ActiveAgents.Count > 0 ? CharacterObject.PlayerCharacter : _duelCharacter;

            // The callback runs before _duelHasEnded is set.
            _onDuelEnd?.Invoke(winner);

            _duelHasEnded = true;
            _duelEndTimer.Reset();

            if (Agent.Main != null)
            {
                // Writes the player's remaining health back to the hero.
                Hero.MainHero.HitPoints = (int)Agent.Main.Health;
            }

            if (Mission.PlayerTeam.ActiveAgents.Count == 0)
            {
                ADInfo.Display(new TextObject("{=YSChallengeFailed}Challenge failed.").ToString(), Colors.Red);
                // Starts the tick timer. With no active player agents, the tick ends the mission
                // instead of moving to another wave.
                _duringTime = 0.1f;
            }
            else if (_level >= FinalLevel)
            {
                ADInfo.Display(new TextObject("{=YSWinUnderground}You have won the underground duel! Gained {GOLD_AMOUNT} gold.").SetTextVariable("GOLD_AMOUNT", RewardGold).ToString(), Colors.Magenta);
                GiveGoldAction.ApplyBetweenCharacters(null, Hero.MainHero, RewardGold);

                var member = CharacterObject.Find("ad_bandit_blackflag_boss");
                // When the party is full, the boss is not recruited, but the gold is still paid.
                if (MobileParty.MainParty.Party.NumberOfAllMembers >= MobileParty.MainParty.Party.PartySizeLimit)
                {
                    ADInfo.Display(new TextObject("{=YSBlackFlagGiveUp}Party is full, cannot recruit Black Flag boss.").ToString(), Colors.Magenta);
                }
                else if (member != null)
                {
                    ADInfo.Display(new TextObject("{=YSBlackFlagJoin}Black Flag boss has joined your party!").ToString(), Colors.Magenta);
                    Hero.MainHero.PartyBelongedTo.AddElementToMemberRoster(member, 1);
                }
            }
        }

        #endregion
    }
}
