/*
 * Runs a staged duel of three rounds, with the player at spawn point 0 against waves of 1, 3 and
 * then 5 agents at spawn point 1. Ranged and thrown weapons are stripped from both sides. When one
 * team is emptied, OnAgentRemoved advances the round counter and starts a countdown. OnMissionTick
 * then resets the mission and spawns the next wave, or ends the mission if the player lost. After
 * a defeat or after the third round, the static result callback fires once, the hero's hit points
 * are written back, and a win pays gold and may add the boss to the party. Leaving is blocked
 * until the duel has ended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArmsDealer.Utils;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

public class YongShiMissionLogic : MissionLogic
{
    private CharacterObject _duelCharacter;

    /// <summary>
    /// Chooses between FirstCivilianEquipment and FirstBattleEquipment for every agent spawned, the
    /// player included.
    /// </summary>
    private bool _requireCivilianEquipment;

    private bool _duelHasEnded;

    private Agent _duelAgent;

    /// <summary>
    /// Used as both health and health limit for every enemy agent; the player instead uses the
    /// hero's own hit points.
    /// </summary>
    private float _customAgentHealth;

    /// <summary>
    /// Starts at 1 and grows by one each time a team is emptied. Values 2 and 3 select the next
    /// wave; 4 means all three rounds were won.
    /// </summary>
    private int _level = 1;

    /// <summary>
    /// Reset when the duel ends; it spaces the leave hint to once every 4 seconds.
    /// </summary>
    private BasicMissionTimer _duelEndTimer;

    private List<GameEntity> _spawnPoints;

    /// <summary>
    /// Static, so it is shared by all instances and overwritten by each new one. It is set to null
    /// after its first call, so the result is reported only once.
    /// </summary>
    private static Action<CharacterObject> _onDuelEnd;

    /// <summary>
    /// Zero means no round change is pending. A positive value counts seconds since a round ended;
    /// it starts at 0.1 and acts at 5.1, about five seconds later.
    /// </summary>
    private float _duringTime;

    public YongShiMissionLogic(bool requireCivilianEquipment, Action<CharacterObject> onDuelEnd, float customAgentHealth)
    {
        _requireCivilianEquipment = requireCivilianEquipment;
        _customAgentHealth = customAgentHealth;
        _onDuelEnd = onDuelEnd;
    }

    public override void AfterStart()
    {
        _duelCharacter = CharacterObject.Find("ad_bandit_blackflag_bandit");
        if (_duelCharacter == null)
        {
            _duelCharacter = CharacterObject.Find("sword_sister");
        }
        _duelHasEnded = false;
        _duelEndTimer = new BasicMissionTimer();
        // Teams must be created after the character lookup, because the enemy team takes its
        // colors from _duelCharacter's culture.
        InitializeMissionTeams();
        // At least two spawn points are needed: index 0 for the player and index 1 for every
        // enemy.
        _spawnPoints = ADMissionLogic.GetSpawnPoints(this);
        InitFrames(CharacterObject.Find("ad_bandit_blackflag_bandit"), 1);
    }
    private void InitFrames(CharacterObject character, int count)
    {
        if (character == null)
        {
            character = CharacterObject.Find("sword_sister");
        }
        _duelCharacter = character;
        MatrixFrame matrixFrame = _spawnPoints[0].GetGlobalFrame();
        // The frame's rotation is made orthonormal with up kept on Z, so the forward vector's
        // horizontal part can serve as the spawn direction.
        matrixFrame.rotation.OrthonormalizeAccordingToForwardAndKeepUpAsZAxis();
        SpawnPlayer(CharacterObject.PlayerCharacter, matrixFrame);
        MatrixFrame matrixFrame2 = _spawnPoints[1].GetGlobalFrame();
        matrixFrame2.rotation.OrthonormalizeAccordingToForwardAndKeepUpAsZAxis();
        _duelAgent = SpawnAgent(_duelCharacter, matrixFrame2);
        // Spawns count agents in total: the first is kept in _duelAgent and count - 1 more appear
        // at the same frame. For example, count 3 gives 1 + 2.
        for (int i = 0; i < count - 1; i++)
        {
            SpawnAgent(_duelCharacter, matrixFrame2);
        }
    }

    private void InitializeMissionTeams()
    {
        base.Mission.Teams.Add(BattleSideEnum.Defender, Hero.MainHero.MapFaction.Color, Hero.MainHero.MapFaction.Color2, null, sideControlsFormation: true, canControlFormationOrder: false, isPlayerGeneral: true);
        base.Mission.Teams.Add(BattleSideEnum.Attacker, _duelCharacter.Culture.Color, _duelCharacter.Culture.Color2);
        // The player owns the defender team, which makes the attacker team the PlayerEnemyTeam
        // that SpawnAgent uses.
        base.Mission.PlayerTeam = base.Mission.Teams.Defender;
    }

    private Agent SpawnPlayer(CharacterObject character, MatrixFrame spawnFrame)
    {
        AgentBuildData agentBuildData = new AgentBuildData(character).BodyProperties(character.GetBodyPropertiesMax()).Team(base.Mission.PlayerTeam)
            .InitialPosition(in spawnFrame.origin);
        Vec2 vec = spawnFrame.rotation.f.AsVec2;
        vec = vec.Normalized();
        Agent agent = base.Mission.SpawnAgent(agentBuildData.InitialDirection(in vec).Equipment(_requireCivilianEquipment ? character.FirstCivilianEquipment : character.FirstBattleEquipment).TroopOrigin(new SimpleAgentOrigin(character)));
        agent.FadeIn();
        agent.Controller = Agent.ControllerType.Player;
        // Health comes from the hero's current hit points, so earlier wounds carry into the duel;
        // the value is written back to the hero when the duel ends.
        agent.Health = Hero.MainHero.HitPoints;
        agent.HealthLimit = Hero.MainHero.MaxHitPoints;

        Equipment spawnEquipment = agent.SpawnEquipment;
        // Empties any slot whose item has a ranged or consumable weapon component, or is of thrown
        // type, so the player fights with melee weapons only.
        for (EquipmentIndex equipmentIndex = EquipmentIndex.WeaponItemBeginSlot; equipmentIndex < EquipmentIndex.NumAllWeaponSlots; equipmentIndex++)
        {
            if (!spawnEquipment[equipmentIndex].IsEmpty)
            {
                if (spawnEquipment[equipmentIndex].Item.Weapons.Any((WeaponComponentData l) => l.WeaponFlags.HasAnyFlag(WeaponFlags.RangedWeapon | WeaponFlags.Consumable)) || spawnEquipment[equipmentIndex].Item.Type == ItemObject.ItemTypeEnum.Thrown)
                {
                    agent.RemoveEquippedWeapon(equipmentIndex);
                }
            }
        }
        WieldInitialWeapons(agent);
        return agent;
    }

    private Agent SpawnAgent(CharacterObject character, MatrixFrame spawnFrame)
    {
        AgentBuildData agentBuildData = new AgentBuildData(character).BodyProperties(character.GetBodyPropertiesMax()).Team(base.Mission.PlayerEnemyTeam)
            .InitialPosition(in spawnFrame.origin);
        Vec2 vec = spawnFrame.rotation.f.AsVec2;
        vec = vec.Normalized();
        Agent agent = base.Mission.SpawnAgent(agentBuildData.InitialDirection(in vec).Equipment(_requireCivilianEquipment ? character.FirstCivilianEquipment : character.FirstBattleEquipment).TroopOrigin(new SimpleAgentOrigin(character)));
        agent.FadeIn();
        if (agent.IsAIControlled)
        {
            agent.SetWatchState(Agent.WatchState.Alarmed);
        }
        agent.Health = _customAgentHealth;
        agent.HealthLimit = _customAgentHealth;
        Equipment spawnEquipment = agent.SpawnEquipment;
        for (EquipmentIndex equipmentIndex = EquipmentIndex.WeaponItemBeginSlot; equipmentIndex < EquipmentIndex.NumAllWeaponSlots; equipmentIndex++)
        {
            if (!spawnEquipment[equipmentIndex].IsEmpty)
            {
                // Enemies lose only bows, crossbows and thrown items; this is a narrower check
                // than the flag test used for the player.
                if (spawnEquipment[equipmentIndex].Item.ItemType == ItemObject.ItemTypeEnum.Crossbow || spawnEquipment[equipmentIndex].Item.ItemType == ItemObject.ItemTypeEnum.Bow || spawnEquipment[equipmentIndex].Item.ItemType == ItemObject.ItemTypeEnum.Thrown)
                {
                    agent.RemoveEquippedWeapon(equipmentIndex);
                }
            }
        }
        WieldInitialWeapons(agent);
        return agent;
    }

    public void WieldInitialWeapons(Agent agent, Agent.WeaponWieldActionType wieldActionType = Agent.WeaponWieldActionType.InstantAfterPickUp)
    {
        EquipmentIndex slotIndex = agent.GetWieldedItemIndex(Agent.HandIndex.MainHand);
        EquipmentIndex slotIndex2 = agent.GetWieldedItemIndex(Agent.HandIndex.OffHand);
        // The main-hand and off-hand indices read above are overwritten here by the equipment's
        // own initial choice.
        agent.SpawnEquipment.GetInitialWeaponIndicesToEquip(out slotIndex, out slotIndex2, out var _);
        // The off hand is wielded first and then the main hand. If the main hand is still empty
        // afterwards, the next weapon is tried.
        if (slotIndex2 != EquipmentIndex.None)
        {
            agent.TryToWieldWeaponInSlot(slotIndex2, wieldActionType, instantWield: true);
        }
        if (slotIndex != EquipmentIndex.None)
        {
            agent.TryToWieldWeaponInSlot(slotIndex, wieldActionType, instantWield: true);
            if (agent.GetWieldedItemIndex(Agent.HandIndex.MainHand) == EquipmentIndex.None)
            {
                agent.WieldNextWeapon(Agent.HandIndex.MainHand, wieldActionType);
            }
        }
    }

    public override void OnMissionTick(float dt)
    {
        // After the duel ends, and while the player team still has agents, the leave-key hint
        // repeats every 4 seconds.
        if (_duelHasEnded && _duelEndTimer.ElapsedTime > 4f && base.Mission.PlayerTeam.ActiveAgents.Count!=0)
        {
            GameTexts.SetVariable("leave_key", Game.Current.GameTextManager.GetHotKeyGameText("CombatHotKeyCategory", 4));
            InformationManager.AddQuickInformation(new TextObject("{=strExitTournament}{leave_key}"));
            _duelEndTimer.Reset();
        }
        if(_duringTime>0)
        {
            _duringTime += dt;
            // With the player still standing, the mission is reset and the wave for the current
            // level is spawned: level 2 brings 3 agents and level 3 brings 5.
            if (_duringTime > 5.1f && base.Mission.PlayerTeam.ActiveAgents.Count != 0)
            {
                _duringTime = 0;
                Mission.Current.ResetMission();
                if (_level==2)
                    InitFrames(CharacterObject.Find("ad_bandit_blackflag_chief"), 3);
                else if(_level == 3)
                    InitFrames(CharacterObject.Find("ad_bandit_blackflag_boss"), 5);
            }
            else if (_duringTime > 5.1f && base.Mission.PlayerTeam.ActiveAgents.Count == 0)
            {
                // The player team is empty, so the countdown ends the mission instead of starting
                // another round.
                _duringTime = 0;

                Mission.Current.EndMission();
            }

        }
    }

    public override void OnAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow killingBlow)
    {
        if(_onDuelEnd!=null)
        {
            // Acts only once a team has no active agents; removing a mount never advances the
            // level.
            if (base.Mission.PlayerTeam.ActiveAgents.Count == 0 || base.Mission.PlayerEnemyTeam.ActiveAgents.Count == 0)
            {
                if (!affectedAgent.IsMount)
                {
                    _level += 1;
                    // Reaching level 4 means three enemy waves were cleared. An empty player team
                    // ends the duel at any level.
                    if(_level==4|| base.Mission.PlayerTeam.ActiveAgents.Count == 0)
                    {
                        // The callback gets the player character if the player team still stands,
                        // else the enemy character; the callback is then cleared
                        // so it fires only once.
                        _onDuelEnd(base.Mission.PlayerTeam.ActiveAgents.Count != 0 ? CharacterObject.PlayerCharacter : _duelCharacter);
                        _onDuelEnd = null;
                        _duelHasEnded = true;
                        _duelEndTimer.Reset();
                        if (Agent.Main != null)
                        {
                            // Copies the main agent's remaining health back to the hero.
                            Hero.MainHero.HitPoints = (int)Agent.Main.Health;
                        }
                        if (base.Mission.PlayerTeam.ActiveAgents.Count == 0)
                        {
                            ADInfo.Display("{=strChallengeFailed}", Colors.Red, "");
                            // Starts the countdown that ends the mission about five seconds after
                            // the defeat.
                            _duringTime = 0.1f;
                        }
                            
                        if(_level==4 && base.Mission.PlayerTeam.ActiveAgents.Count!=0)
                        {
                            ADInfo.Display("{=strWinUnderground}", Colors.Magenta, 10000.ToString());
                            // Pays the win reward of 10000 gold to the main hero with no giving
                            // hero.
                            GiveGoldAction.ApplyBetweenCharacters(null, Hero.MainHero, 10000, false);
                            // The boss joins only when the party is below its size limit;
                            // otherwise a give-up message is shown.
                            if (MobileParty.MainParty.Party.NumberOfAllMembers < MobileParty.MainParty.Party.PartySizeLimit)
                            {
                                if ( CharacterObject.Find("ad_bandit_blackflag_boss") != null)
                                {
                                    ADInfo.Display("{=strBlackFlagJoin}", Colors.Magenta, "");
                                    Hero.MainHero.PartyBelongedTo.AddElementToMemberRoster(CharacterObject.Find("ad_bandit_blackflag_boss"), 1, false);
                                }
                            }
                            else
                            {
                                ADInfo.Display("{=strBlackFlagGiveUp}", Colors.Magenta, "");                           
                            }
                        }
                        
                    }
                    else
                    {
                        // An enemy wave was cleared before level 4, so the countdown to the next
                        // wave begins.
                        _duringTime = 0.1f;
                        InformationManager.AddQuickInformation(new TextObject("{=strNextLevel}"));
                    }

                }
            }
        }
    }

    public override InquiryData OnEndMissionRequest(out bool canPlayerLeave)
    {
        // The player may leave only after the duel has ended; until then a cannot-retreat notice
        // is shown, and no inquiry is ever returned.
        canPlayerLeave = true;
        if (!_duelHasEnded)
        {
            canPlayerLeave = false;
            InformationManager.AddQuickInformation(new TextObject("{=strCannotRetreat}"));
        }
        return null;
    }
}
