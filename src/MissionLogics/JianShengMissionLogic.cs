/*
 * Runs a scripted duel between the player and one swordsman character, spawned at the scene's
 * first and second spawn points after teams are set up in AfterStart. Each mission tick advances
 * shared timers, and HandleNormalMode and HandleZhanLongShan fire flying-sword missiles through
 * AddFeiJian and teleport the duelist on fixed intervals. A hit that finds the player's health
 * above its limit makes OnScoreHit switch the fight into a mode where the tick only spawns clones.
 * OnAgentRemoved ends the duel: it pays out gold once no enemy agents remain, or reports failure
 * when the player falls.
 */
using ArmsDealer.Behaviors;
using ArmsDealer.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.AgentOrigins;
using TaleWorlds.CampaignSystem.Extensions;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace ArmsDealer.MissionLogics
{
    public class JianShengMissionLogic : MissionLogic
    {
        /// <summary>
        /// Speed handed to every missile created in AddFeiJian.
        /// </summary>
        private const int ThrowSpeed = 40;
        private const float DefaultHealth = 300f;
        
        /// <summary>
        /// Interval, in seconds, between clone spawns once infinite-life mode is on.
        /// </summary>
        private const float JianZhenInterval = 1f;
        private const float FeiJianInterval = 2f;
        private const float MultiFeiJianInterval = 3f;
        private const float SanCaiJianZhenInterval = 6f;
        private const float ZhanLongShanInterval = 15f;
        /// <summary>
        /// Besides the seconds before the hiding message, this value of 10 is also used as a
        /// distance: how far the formation swords sit from the player, the proximity radius, and
        /// the teleport offset. AddFeiJian also passes it to every missile.
        /// </summary>
        private const float ZhanLongShanPrepTime = 10f;
        /// <summary>
        /// Minimum seconds since the last reset before the proximity teleport in HandleZhanLongShan
        /// may fire.
        /// </summary>
        private const float ZhanLongShanProximityTime = 1.5f;

        private readonly ItemObject _feiJianItem;
        private readonly CharacterObject _duelCharacter;
        /// <summary>
        /// The duelist that the timers and missiles act on. In infinite-life mode it is replaced by
        /// each new clone, so only the newest clone is tracked.
        /// </summary>
        private Agent _duelAgent;
        private readonly List<GameEntity> _spawnPoints;
        
        /// <summary>
        /// The timers below only grow inside OnMissionTick, and each is reset to zero by the branch
        /// it gates.
        /// </summary>
        private float _jianZhenTimer;
        private float _feiJianTimer;
        private float _multiFeiJianTimer;
        private float _sanCaiJianZhenTimer;
        private float _zhanLongShanTimer;
        
        /// <summary>
        /// Set once the hiding message is shown and cleared by the 15-second teleport, so the
        /// message appears at most once per cycle.
        /// </summary>
        private bool _isHiding;
        private bool _isInfiniteLifeMode;
        
        /// <summary>
        /// Read only when SpawnAgent is called with isInitialSpawn set to true.
        /// </summary>
        private float _currentHealth = DefaultHealth;
        private bool _isShieldRemoved;

        public JianShengMissionLogic()
        {
            // Both lookups run by string id. FirstOrDefault yields null if no item has that id.
            _duelCharacter = CharacterObject.Find("lord_ad_npc_jianjiu");
            _feiJianItem = Items.All.FirstOrDefault(l => l.StringId == "ad_feijian");
            _spawnPoints = new List<GameEntity>();
        }

        public override void AfterStart()
        {
            InitializeMissionTeams();
            // InitializeFrames reads indexes 0 and 1, so the scene must supply at least two spawn
            // points.
            _spawnPoints.AddRange(ADMissionLogic.GetSpawnPoints(this));
            InitializeFrames(_spawnPoints, _duelCharacter);
        }

        private void InitializeMissionTeams()
        {
            // The attacker team takes the player faction's colours and the defender team the
            // duelist culture's colours, yet the player is put on the defender side. SpawnAgent
            // then puts the duelist on the enemy team, the attacker.
            Mission.Teams.Add(BattleSideEnum.Attacker, Hero.MainHero.MapFaction.Color, Hero.MainHero.MapFaction.Color2);
            Mission.Teams.Add(BattleSideEnum.Defender, _duelCharacter.Culture.Color, _duelCharacter.Culture.Color2);
            Mission.PlayerTeam = Mission.Teams.Defender;
        }

        private void InitializeFrames(IReadOnlyList<GameEntity> spawnPoints, CharacterObject character)
        {
            var playerFrame = spawnPoints[0].GetGlobalFrame();
            playerFrame.rotation.OrthonormalizeAccordingToForwardAndKeepUpAsZAxis();
            
            var duelFrame = spawnPoints[1].GetGlobalFrame();
            duelFrame.rotation.OrthonormalizeAccordingToForwardAndKeepUpAsZAxis();

            SpawnPlayer(CharacterObject.PlayerCharacter, playerFrame);
            _duelAgent = SpawnAgent(_duelCharacter, duelFrame);
            ADInfo.Display(new TextObject("{=adJianShengIntro}Jian Jiu: Wandering swordsman of the Wild Dog Dao Sect — Jian Jiu, please enlighten me!").ToString(), Colors.Green);
        }

        private Agent SpawnPlayer(CharacterObject character, MatrixFrame spawnFrame)
        {
            var playerAgentBuildData = new AgentBuildData(character)
                .BodyProperties(character.GetBodyPropertiesMax())
                .Team(Mission.PlayerTeam)
                .InitialPosition(spawnFrame.origin);

            // The spawn frame's forward vector is flattened to the ground plane and normalized to
            // give the facing direction.
            var playerAgentBuildData2 = spawnFrame.rotation.f.AsVec2;
            playerAgentBuildData2 = playerAgentBuildData2.Normalized();
            var playerAgentBuildData3 = playerAgentBuildData
                .InitialDirection(playerAgentBuildData2)
                .Equipment(character.FirstBattleEquipment)
                .TroopOrigin(new SimpleAgentOrigin(character, -1, null, default));

            var playerAgent = Mission.SpawnAgent(playerAgentBuildData3, false);
            playerAgent.FadeIn();
            playerAgent.Controller = AgentControllerType.Player;
            playerAgent.Health = Hero.MainHero.HitPoints;
            playerAgent.HealthLimit = Hero.MainHero.MaxHitPoints;

            // Clears the first five equipment indexes of any item carrying a weapon flag from
            // WeaponMask, and of bows, before the initial weapons are wielded.
            for (var i = 0; i < 5; i++)
            {
                var x = playerAgent.Equipment[(EquipmentIndex)i];
                if (!x.IsEmpty && (x.Item.Weapons.Any(w => w.WeaponFlags.HasAnyFlag(WeaponFlags.WeaponMask)) || x.Item.Type == ItemObject.ItemTypeEnum.Bow))
                {
                    playerAgent.RemoveEquippedWeapon((EquipmentIndex)i);
                }
            }

            WieldInitialWeapons(playerAgent);
            return playerAgent;
        }

        private Agent SpawnAgent(CharacterObject character, MatrixFrame spawnFrame, bool isInitialSpawn = false)
        {
            var agentBuildData = new AgentBuildData(character)
                .BodyProperties(character.GetBodyPropertiesMax())
                .Team(Mission.PlayerEnemyTeam)
                .InitialPosition(spawnFrame.origin);

            var Vec2 = spawnFrame.rotation.f.AsVec2;
            Vec2 = Vec2.Normalized();
            var agentBuildData2 = agentBuildData
                .InitialDirection(Vec2)
                .Equipment(character.FirstBattleEquipment)
                .TroopOrigin(new SimpleAgentOrigin(character, -1, null, default));

            var agent = Mission.SpawnAgent(agentBuildData2, false);
            agent.FadeIn();
            agent.SetWatchState(Agent.WatchState.Alarmed);
            // Health falls back to 300 when no duelist exists yet, as at the first spawn. Later
            // clones copy the current duelist's health, so a clone spawned after the duelist has
            // lost 120 points starts at 180.
            agent.Health = isInitialSpawn ? _currentHealth : (_duelAgent?.Health ?? DefaultHealth);
            agent.BaseHealthLimit = 500f;
            agent.HealthLimit = 500f;

            WieldInitialWeapons(agent);
            return agent;
        }

        private void WieldInitialWeapons(Agent agent, Agent.WeaponWieldActionType wieldActionType = Agent.WeaponWieldActionType.Instant)
        {
            // The off-hand slot is wielded before the main-hand slot. Each call is skipped when
            // its index is EquipmentIndex.None.
            agent.SpawnEquipment.GetInitialWeaponIndicesToEquip(out var mainHandItemPos, out var offHandItemPos, out _);
            if (offHandItemPos != EquipmentIndex.None)
            {
                agent.TryToWieldWeaponInSlot(offHandItemPos, wieldActionType, true);
            }
            if (mainHandItemPos != EquipmentIndex.None)
            {
                agent.TryToWieldWeaponInSlot(mainHandItemPos, wieldActionType, true);
            }
        }

        private void UseSanCaiJianZhen()
        {
            // Each tuple pairs a start point 10 units out along a world axis and 11 up with a
            // direction back toward the player and downward. The axes used are forward, side and
            // backward, which gives three swords.
            var forwardVec = (Agent.Main.Position + Vec3.Forward * ZhanLongShanPrepTime + Vec3.Up * 11, -Vec3.Forward - Vec3.Up);
            var rightVec = (Agent.Main.Position + Vec3.Side * ZhanLongShanPrepTime + Vec3.Up * 11, -Vec3.Side - Vec3.Up);
            var backVec = (Agent.Main.Position - Vec3.Forward * ZhanLongShanPrepTime + Vec3.Up * 11, Vec3.Forward - Vec3.Up);

            var swordTuple = new[] { forwardVec, rightVec, backVec };
            foreach (var (position, direction) in swordTuple)
            {
                var rotation = Mat3.Identity;
                // Only the forward vector is set, and Orthonormalize rebuilds the other axes
                // around it.
                rotation.f = direction;
                rotation.Orthonormalize();
                
                AddFeiJian(position, rotation);
            }
        }

        public override void OnMissionTick(float dt)
        {
            // While either fighter is missing or inactive, the method returns before the timers
            // advance, so every timer pauses.
            if (Agent.Main == null || _duelAgent == null || !Agent.Main.IsActive() || !_duelAgent.IsActive())
                return;

            _jianZhenTimer += dt;
            _feiJianTimer += dt;
            _multiFeiJianTimer += dt;
            _sanCaiJianZhenTimer += dt;
            _zhanLongShanTimer += dt;

            // The heal hotkey triggers the formation at once, independent of its six-second timer,
            // and that timer is not reset.
            if (Mission.Current.InputManager.IsHotKeyPressed("MissionScreenHotkeyHealYourSelf"))
            {
                ADInfo.Display(new TextObject("{=adJianShengHealCounter}Jian Jiu: Healing arts? Face my Three Talents Sword Formation!").ToString(), Colors.Green);
                UseSanCaiJianZhen();
            }

            // In infinite-life mode only clone spawning runs. The attack timers keep growing, but
            // nothing reads them.
            if (_isInfiniteLifeMode)
            {
                HandleInfiniteLifeMode();
            }
            else
            {
                HandleNormalMode();
            }
        }

        private void HandleInfiniteLifeMode()
        {
            // Spawning stops while the mission holds 100 or more agents. The timer is reset only
            // when a clone is spawned, so spawning resumes on the first tick after the count
            // drops.
            if (Mission.Current.Agents.Count < 100 && _jianZhenTimer > JianZhenInterval)
            {
                var duelFrame = _spawnPoints[1].GetGlobalFrame();
                duelFrame.rotation.OrthonormalizeAccordingToForwardAndKeepUpAsZAxis();
                
                _duelAgent = SpawnAgent(_duelCharacter, duelFrame);
                ADInfo.Display(new TextObject("{=adJianShengInfiniteClone}Jian Jiu: Disciple of the Wind Spirit Moon Shadow Sect, behold my infinite sword shadow clones!").ToString(), Colors.Green);
                _jianZhenTimer = 0;
            }
        }

        private void HandleNormalMode()
        {
            if(!_isShieldRemoved)
            {
                // Reads the player's private weapon slot array through reflection to look at each
                // slot's hit points.
                var agentEquipment = LogicArms.GetNonPublicField(Agent.Main.Equipment, "_weaponSlots") as MissionWeapon[];
                for (var i = 0; i < 5; i++)
                {
                    // Only a shield whose hit points are exactly 9999 is taken. The flag is set
                    // only on removal, so the scan repeats every tick until such a shield turns
                    // up.
                    if (!agentEquipment[i].IsEmpty && 
                        agentEquipment[i].Item.ItemType == ItemObject.ItemTypeEnum.Shield &&
                        agentEquipment[i].HitPoints == 9999)
                    {
                        ADInfo.Display(new TextObject("{=adJianShengShieldSteal}Jian Jiu: Looking for your invincible shield? I’ve taken it!").ToString(), Colors.Green);
                        Agent.Main.RemoveEquippedWeapon((EquipmentIndex)i);
                        _isShieldRemoved = true;
                        break;
                    }
                }
            }

            if (_feiJianTimer > FeiJianInterval)
            {
                // Missiles start 2 units above the duelist's position and fly along his look
                // direction.
                var position = new Vec3(_duelAgent.Position.X, _duelAgent.Position.Y, _duelAgent.Position.Z + 2, -1);
                var rotation = Mat3.Identity;
                rotation.f = _duelAgent.LookDirection;
                rotation.Orthonormalize();
                
                AddFeiJian(position, rotation);
                _feiJianTimer = 0;
            }

            if (_multiFeiJianTimer > MultiFeiJianInterval)
            {
                var position = new Vec3(_duelAgent.Position.X, _duelAgent.Position.Y, _duelAgent.Position.Z + 2, -1);
                
                // i runs from -2 to 1, which fires four swords with yaw offsets of -0.08, -0.04, 0
                // and 0.04 radians around the look direction.
                for (var i = -2; i < 2; i++)
                {
                    var rotation = Mat3.Identity;
                    rotation.f = _duelAgent.LookDirection;
                    rotation.Orthonormalize();
                    rotation.RotateAboutUp(0.04f * i);
                    
                    AddFeiJian(position, rotation);
                }
                _multiFeiJianTimer = 0;
            }

            if (_sanCaiJianZhenTimer > SanCaiJianZhenInterval)
            {
                ADInfo.Display(new TextObject("{=adJianShengSanCaiActivate}Jian Jiu activates the Three Talents Sword Formation").ToString(), Colors.Red);
                UseSanCaiJianZhen();
                _sanCaiJianZhenTimer = 0;
            }

            HandleZhanLongShan();
        }

        private void HandleZhanLongShan()
        {
            // Branch order matters. After 15 seconds the duelist always returns to the second
            // spawn point and the cycle restarts. Between 10 and 15 seconds the hiding message
            // wins the first tick only. After that, the proximity branch can run again.
            if (_zhanLongShanTimer > ZhanLongShanInterval)
            {
                ADInfo.Display(new TextObject("{=adJianShengZhanLongShan}Jian Jiu activates Dragon-Slaying Flash").ToString(), Colors.Red);
                var duelFrame = _spawnPoints[1].GetGlobalFrame();
                duelFrame.rotation.OrthonormalizeAccordingToForwardAndKeepUpAsZAxis();
                
                _duelAgent.TeleportToPosition(duelFrame.origin);
                _zhanLongShanTimer = 0;
                _isHiding = false;
                
                // Turns the duelist to face the player after the teleport.
                Mission.Current.AgentLookingAtAgent(_duelAgent, Agent.Main);
            }
            else if (_zhanLongShanTimer > ZhanLongShanPrepTime && !_isHiding)
            {
                ADInfo.Display(new TextObject("{=adJianShengNoHonor}Jian Jiu: Youngsters have no honor!").ToString(), Colors.Green);
                _isHiding = true;
            }
            else if (_zhanLongShanTimer > ZhanLongShanProximityTime && 
                     _duelAgent.Position.Distance(Agent.Main.Position) < ZhanLongShanPrepTime)
            {
                var targetSword = Mission.Current.MissilesList.FirstOrDefault(m => m.Weapon.Item.StringId == "ad_feijian");
                if (targetSword != null)
                {
                    ADInfo.Display(new TextObject("{=adJianShengZhanLongShan}Jian Jiu activates Dragon-Slaying Flash").ToString(), Colors.Red);
                    
                    var position = new Vec3(_duelAgent.Position.X, _duelAgent.Position.Y, _duelAgent.Position.Z + 2, -1);
                    var rotation = Mat3.Identity;
                    rotation.f = _duelAgent.LookDirection;
                    rotation.Orthonormalize();
                    
                    AddFeiJian(position, rotation);
                    
                    var swordFrame = targetSword.Entity.GetGlobalFrame();
                    swordFrame.origin += _duelAgent.LookDirection * ZhanLongShanPrepTime;
                    swordFrame.rotation.OrthonormalizeAccordingToForwardAndKeepUpAsZAxis();
                    
                    _duelAgent.TeleportToPosition(swordFrame.origin);
                    
                    position = new Vec3(_duelAgent.Position.X, _duelAgent.Position.Y, _duelAgent.Position.Z + 2, -1);
                    rotation = Mat3.Identity;
                    // The second sword is aimed opposite to the look direction, back toward where
                    // the duelist was.
                    rotation.f = -_duelAgent.LookDirection;
                    rotation.Orthonormalize();
                    
                    AddFeiJian(position, rotation);
                    _zhanLongShanTimer = 0;
                }
            }
        }

        private void AddFeiJian(Vec3 position, Mat3 rotation)
        {
            // The duelist is the shooter of every missile, so hits are credited to him. Each call
            // builds a new single-count weapon from the flying-sword item.
            Mission.Current.AddCustomMissile(
                _duelAgent,
                new MissionWeapon(_feiJianItem, null, _duelAgent.Origin.Banner, 1),
                position,
                rotation.f,
                rotation,
                ZhanLongShanPrepTime,
                ThrowSpeed,
                false,
                null,
                -1);
        }

        public override void OnAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow killingBlow)
        {
            try
            {
                // Removals that involve a non-human agent, or that have no affecting agent, are
                // ignored.
                if(affectedAgent == null || affectorAgent == null || 
                   !affectedAgent.IsHuman || !affectorAgent.IsHuman)
                    return;

                Helper.SetLeaveKey();
                // Victory needs the removed agent to be the duelist character and the enemy team
                // to have no active agents left. In infinite-life mode, every clone must therefore
                // be gone. The gold is added on each removal that meets this test.
                if ((affectedAgent.Character.StringId == "lord_ad_npc_jianjiu") && (Mission.Current.PlayerEnemyTeam.ActiveAgents.Count == 0))
                {
                    Hero.MainHero.Gold += 10000;
                    ADInfo.Display(new TextObject("{=adJianShengSuccessInfo}").ToString(), Colors.Green);
                    // A static flag shows the first-victory message once, and it stays set for
                    // later duels.
                    if (JianShengTournamentBehavior.IsSuccess == false)
                    {
                        JianShengTournamentBehavior.IsSuccess = true;
                        ADInfo.Display(new TextObject("{=adJianShengSuccessInfoFirst}").ToString(), Colors.Green);
                    }
                    MBInformationManager.AddQuickInformation(new TextObject("{=strExitTournament}Press {leave_key} to exit the challenge"), 0, null, null);
                }
                else if(affectedAgent.IsMainAgent)
                {
                    ADInfo.Display(new TextObject("{=adJianShengFailure}Challenge failed").ToString(), Colors.Red);
                    MBInformationManager.AddQuickInformation(new TextObject("{=strExitTournament}Press {leave_key} to exit the challenge"), 0, null, null);
                }
            }
            catch (Exception ex)
            {
                ADInfo.Display(new TextObject("{=adJianShengError}An error occurred, please screenshot and report to the developer: Ren Ko").ToString());
                ADInfo.Display(new TextObject("{=adJianShengErrorDetail}{ERROR_MESSAGE}", new Dictionary<string, object>
                {
                    { "ERROR_MESSAGE", ex.Message }
                }).ToString());
            }
        }

        public override void OnScoreHit(
            Agent affectedAgent,
            Agent affectorAgent,
            WeaponComponentData attackerWeapon,
            bool isBlocked,
            bool isSiegeEngineHit,
            in Blow blow,
            in AttackCollisionData collisionData,
            float damagedHp,
            float hitDistance,
            float shotDifficulty)
        {
            // The switch happens at most once. It needs a damaging hit on the player while the
            // player's health is above its limit. It also sets the physics-missile flag on the
            // flying-sword item's primary weapon data, and every later AddFeiJian call builds its
            // missiles from that item.
            if (!_isInfiniteLifeMode && 
                affectedAgent.IsMainAgent && 
                damagedHp > 0 && 
                Agent.Main.Health > Agent.Main.HealthLimit)
            {
                ADInfo.Display(new TextObject("{=adJianShengDisciple}Jian Jiu: Another disciple of the Wind Spirit Moon Shadow Sect!").ToString());
                _isInfiniteLifeMode = true;
                _feiJianItem.PrimaryWeapon.WeaponFlags |= WeaponFlags.MissileWithPhysics;
            }
        }
    }
}
