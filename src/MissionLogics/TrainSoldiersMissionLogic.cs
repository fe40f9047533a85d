using ArmsDealer.Utils;
using System;
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.MountAndBlade;
using TaleWorlds.CampaignSystem.AgentOrigins;
using static TaleWorlds.MountAndBlade.Agent;

namespace ArmsDealer.MissionLogics
{
    /// <summary>
    /// Mission logic for training soldiers in ArmsDealer mod.
    /// </summary>
    public class TrainSoldiersMissionLogic : MissionLogic
    {
        #region Constants

        /// <summary>
        /// Caps both the copies spawned and the copies paid for. AwardExperience repeats the same
        /// Math.Min, so spawning and payout match only while both use this constant.
        /// </summary>
        private const int MaxSpawnedAgents = 10;
        /// <summary>
        /// Experience per copy fought. With ten copies the troop gains 500 × 10 = 5000.
        /// </summary>
        private const int ExperiencePerAgent = 500;

        #endregion

        #region Fields

        /// <summary>
        /// Holds the troop type and its count. The count limits the enemies spawned and scales the
        /// reward.
        /// </summary>
        private readonly TroopRosterElement _troopRosterElement;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TrainSoldiersMissionLogic"/> class.
        /// </summary>
        /// <param name="troopRosterElement">The troop roster element containing the training data.</param>
        public TrainSoldiersMissionLogic(TroopRosterElement troopRosterElement)
        {
            _troopRosterElement = troopRosterElement;
        }

        #endregion

        #region MissionLogic Overrides

        /// <summary>
        /// Called after the start of the mission to initialize teams and spawn points.
        /// </summary>
        public override void AfterStart()
        {
            // Teams must exist before agents spawn, because the spawn methods read
            // Mission.PlayerTeam and Mission.PlayerEnemyTeam.
            InitializeMissionTeams();
            InitializeSpawnPoints(ADMissionLogic.GetSpawnPoints(this));
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Initializes the mission teams.
        /// </summary>
        private void InitializeMissionTeams()
        {
            // The defender side becomes the player's team below. The attacker side, in the troop
            // culture's colours, holds the copies.
            Mission.Teams.Add(BattleSideEnum.Defender, Hero.MainHero.MapFaction.Color, Hero.MainHero.MapFaction.Color2, null);
            Mission.Teams.Add(BattleSideEnum.Attacker, _troopRosterElement.Character.Culture.Color, _troopRosterElement.Character.Culture.Color2, null);
            Mission.PlayerTeam = Mission.Teams.Defender;
        }

        /// <summary>
        /// Initializes the spawn points for the mission.
        /// </summary>
        /// <param name="spawnPoints">The list of spawn points.</param>
        private void InitializeSpawnPoints(IReadOnlyList<GameEntity> spawnPoints)
        {
            if (spawnPoints == null || spawnPoints.Count < 2)
            {
                ADInfo.Display(new TextObject("{=ADInvalidSpawnPoints}Invalid spawn points configuration.").ToString(), Colors.Red);
                return;
            }

            // The first spawn point takes the player and the second takes every enemy copy, so all
            // copies share one frame.
            MatrixFrame spawnFrame1 = GetNormalizedGlobalFrame(spawnPoints[0]);
            MatrixFrame spawnFrame2 = GetNormalizedGlobalFrame(spawnPoints[1]);

            // The player fights in the trained troop's first battle equipment, not in their own
            // gear.
            SpawnPlayer(CharacterObject.PlayerCharacter, _troopRosterElement.Character, spawnFrame1);

            // A stack of 37 spawns 10 copies and a stack of 3 spawns 3. A count of zero spawns no
            // enemies.
            int agentCount = Math.Min(_troopRosterElement.Number, MaxSpawnedAgents);
            for (int i = 0; i < agentCount; i++)
            {
                SpawnAgent(_troopRosterElement.Character, spawnFrame2);
            }

            ADInfo.Display(new TextObject("{=ADTrainingStarted}Training soldiers started!").ToString(), Colors.Green);
        }

        /// <summary>
        /// Gets the normalized global frame for a spawn point.
        /// </summary>
        /// <param name="spawnPoint">The spawn point.</param>
        /// <returns>The normalized global frame.</returns>
        private static MatrixFrame GetNormalizedGlobalFrame(GameEntity spawnPoint)
        {
            MatrixFrame frame = spawnPoint.GetGlobalFrame();
            // Keeps the spawn point's facing but makes the rotation orthonormal with Z up, so the
            // forward vector used for the initial direction stays horizontal.
            frame.rotation.OrthonormalizeAccordingToForwardAndKeepUpAsZAxis();
            return frame;
        }

        /// <summary>
        /// Spawns the player agent.
        /// </summary>
        /// <param name="playerCharacter">The player character object.</param>
        /// <param name="troopCharacter">The troop character object.</param>
        /// <param name="spawnFrame">The spawn frame.</param>
        /// <returns>The spawned player agent.</returns>
        private Agent SpawnPlayer(CharacterObject playerCharacter, CharacterObject troopCharacter, MatrixFrame spawnFrame)
        {
            AgentBuildData agentBuildData = CreateAgentBuildData(playerCharacter, Mission.PlayerTeam, spawnFrame)
                .Equipment(troopCharacter.FirstBattleEquipment);

            Agent playerAgent = Mission.SpawnAgent(agentBuildData);
            playerAgent.FadeIn();
            playerAgent.Controller = AgentControllerType.Player;
            // The hero enters with their current campaign health, not full health.
            playerAgent.Health = Hero.MainHero.HitPoints;
            playerAgent.HealthLimit = Hero.MainHero.MaxHitPoints;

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
                .Equipment(character.FirstBattleEquipment);

            Agent aiAgent = Mission.SpawnAgent(aiAgentBuildData);
            aiAgent.FadeIn();
            // Alarmed makes the copies engage at once instead of idling.
            aiAgent.SetWatchState(Agent.WatchState.Alarmed);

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
            // Only the horizontal part of the forward vector is used, normalised to unit length.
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
        /// Wields the initial weapons for the agent.
        /// </summary>
        /// <param name="agent">The agent.</param>
        /// <param name="wieldActionType">The wield action type.</param>
        private static void WieldInitialWeapons(Agent agent, WeaponWieldActionType wieldActionType = WeaponWieldActionType.InstantAfterPickUp)
        {
            // The mount slot is wielded first, then the hand weapon. Either step is skipped when
            // the equipment reports no index for it.
            agent.SpawnEquipment.GetInitialWeaponIndicesToEquip(out EquipmentIndex wieldedItemIndex, out EquipmentIndex mountWieldedItemIndex, out _);
            if (mountWieldedItemIndex != EquipmentIndex.None)
            {
                agent.TryToWieldWeaponInSlot(mountWieldedItemIndex, wieldActionType, true);
            }
            if (wieldedItemIndex != EquipmentIndex.None)
            {
                agent.TryToWieldWeaponInSlot(wieldedItemIndex, wieldActionType, true);
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Called when an agent is removed from the mission.
        /// </summary>
        /// <param name="affectedAgent">The affected agent.</param>
        /// <param name="affectorAgent">The affector agent.</param>
        /// <param name="agentState">The agent state.</param>
        /// <param name="killingBlow">The killing blow.</param>
        public override void OnAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow killingBlow)
        {
            try
            {
                // Only removals where both agents are human count, so a mount dying or a removal
                // without a human affector does nothing.
                if (affectedAgent != null && affectedAgent.IsHuman && affectorAgent != null && affectorAgent.IsHuman)
                {
                    Helper.SetLeaveKey();
                    TextObject exitGames = new TextObject("{=strExitTournament}Press {leave_key} to exit the challenge");
                    MBInformationManager.AddQuickInformation(exitGames);

                    // Experience is paid only when the removed agent is a copy and no enemy is
                    // left active.
                    if (affectedAgent.Character?.StringId == _troopRosterElement.Character.StringId && Mission.PlayerEnemyTeam.ActiveAgents.Count == 0)
                    {
                        AwardExperience();
                    }
                    else if (affectedAgent.IsMainAgent)
                    {
                        // Reached when the player's own agent is removed and the copy condition
                        // above does not hold.
                        ADInfo.Display(new TextObject("{=ADChallengeFailed}Challenge failed.").ToString(), Colors.Red);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are shown in game and not rethrown, so a failure here does not end the
                // mission.
                ADInfo.Display(new TextObject("{=ADErrorDuringTraining}An error occurred during training. Please report this to the developer.").ToString(), Colors.Red);
                ADInfo.Display(new TextObject("{=ADErrorMessage}Error: {ERROR_MESSAGE}").SetTextVariable("ERROR_MESSAGE", ex.Message).ToString(), Colors.Red);
            }
        }

        /// <summary>
        /// Awards experience to the troop.
        /// </summary>
        private void AwardExperience()
        {
            // Uses the same cap as spawning, so the payout matches the copies fought. For example,
            // 500 × min(12, 10) = 5000.
            int agentCount = Math.Min(_troopRosterElement.Number, MaxSpawnedAgents);
            int XP = ExperiencePerAgent * agentCount;
            MobileParty.MainParty.MemberRoster.AddXpToTroop(_troopRosterElement.Character, XP);

            TextObject completionMessage = new TextObject("{=ADTrainingCompleted}Training completed. {TROOP_NAME} gained {EXP_AMOUNT} experience.")
                .SetTextVariable("TROOP_NAME", _troopRosterElement.Character.Name)
                .SetTextVariable("EXP_AMOUNT", XP);

            ADInfo.Display(completionMessage.ToString(), Colors.Green);
        }

        #endregion
    }
}
