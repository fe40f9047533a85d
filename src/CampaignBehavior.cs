/*
 * Adds campaign and battle features. Campaign listeners strip certain custom troops from the
 * winners' prison rosters, prompt a talk with a companion after the player wins an attack on
 * villagers or caravans, and record the opposing leader whenever a game menu option is picked. At
 * each mission start, flags in the shared LogicArms.instance note whether two specific companions
 * are in the player's clan, and CompaignMissionBehavior is attached. That mission logic reads
 * those flags and the recorded leader to announce companion events, heal the wielder of one weapon
 * on hit, cut enemy morale once that leader falls, and offer control of an ally after the player
 * dies.
 */
using ArmsDealer.HookPatch;
using ArmsDealer.MissionLogics;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.ViewModelCollection;

namespace ArmsDealer
{
    internal class CampaignBehavior : CampaignBehaviorBase
    {
        public override void RegisterEvents()
        {
            // All three listeners are non-serialized, so they are registered again on each load
            // through this method rather than restored from a save.
            CampaignEvents.OnMissionStartedEvent.AddNonSerializedListener(this, new Action<IMission>(FindBattle));
            CampaignEvents.GameMenuOptionSelectedEvent.AddNonSerializedListener(this, new Action<GameMenuOption>(GetEnemyInformation));
            CampaignEvents.MapEventEnded.AddNonSerializedListener(this, new Action<MapEvent>(ADMapEventEnded));
        }

        /// <summary>
        /// Runs for every map event, not only the player's; the first block touches every winning
        /// party, while the second acts only on player-led attacks that were won.
        /// </summary>
        private void ADMapEventEnded(MapEvent mapEvent)
        {
            if (mapEvent == null) return;
            if (mapEvent.HasWinner && mapEvent.Winner != null)
            {
                foreach (PartyBase item in mapEvent.Winner.Parties)
                {
                    TroopRoster prisonRoster = item.PrisonRoster;
                    // Removes every copy of the first prisoner type whose id is in
                    // MainTroopLogic.AD_DIY_TROOP_ID, so at most one matching type is cleared per
                    // party per event.
                    foreach (TroopRosterElement troopRosterElement in prisonRoster)
                    {
                        if (troopRosterElement.Character != null && MainTroopLogic.AD_DIY_TROOP_ID.Contains(troopRosterElement.Character.StringId))
                        {
                            prisonRoster.RemoveTroop(troopRosterElement.Character, prisonRoster.GetTroopCount(troopRosterElement.Character), default, 0);
                            // Stopping right after RemoveTroop means the roster is not enumerated
                            // further after it has been changed.
                            break;
                        }
                    }
                }
            }
            // The player must be on the winning side and must also lead the attacker side, so
            // defending wins or attacks led by another party are ignored.
            if (mapEvent.IsPlayerMapEvent && PartyBase.MainParty != null && mapEvent.HasWinner && PartyBase.MainParty.Side == mapEvent.WinningSide && PartyBase.MainParty == mapEvent.AttackerSide.LeaderParty)
            {
                // A defender with no mobile party, such as a settlement, cannot be a villager or
                // caravan party, so no prompt is needed.
                if (mapEvent.DefenderSide.LeaderParty.MobileParty == null) return;
                // The found hero is stored in AfterRaiding.zhangsan so that the MeetZhangsan
                // callback passed to the inquiry below can reach the same companion.
                AfterRaiding.zhangsan = Hero.MainHero.Clan.Companions.FirstOrDefault(l => l.StringId == "lord_ad_npc_zhangsan");
                if (AfterRaiding.zhangsan != null && !AfterRaiding.zhangsan.IsPrisoner)
                {
                    ADWandererBehavior behavior = Campaign.Current.CampaignBehaviorManager.GetBehavior<ADWandererBehavior>();
                    // The suggestion stays locked until the companion's story stage reaches 6.
                    if (behavior.StoryStageZhangSan < 6)
                    {
                        return;
                    }
                    // Villager parties are checked first. Each kind sets a different reason code
                    // (2 for villagers, 3 for caravans) and is only offered while its
                    // HasConversation flag is still false. Any other defender returns before the
                    // inquiry is shown.
                    if (!behavior.HasConversationPeasant && mapEvent.DefenderSide.LeaderParty.MobileParty.IsVillager)
                    {
                        behavior.TalkReasonZhangSan = 2;
                    }
                    else if (!behavior.HasConversationCaravan && mapEvent.DefenderSide.LeaderParty.MobileParty.IsCaravan)
                    {
                        behavior.TalkReasonZhangSan = 3;
                    }
                    else
                    {
                        return;
                    }
                    // The title and text keys read the AD_COMPANION_NAME variable, so it must be
                    // set before the TextObjects are converted to strings.
                    MBTextManager.SetTextVariable("AD_COMPANION_NAME", AfterRaiding.zhangsan.Name);
                    string titleText = new TextObject("{=adInquiryCompanionSuggestion}").ToString();
                    string content = new TextObject("{=adInquiryTextCompanionSuggestion}").ToString();
                    InformationManager.ShowInquiry(new InquiryData(titleText, content, true, true, new TextObject("{=adInquiryGoSee}").ToString(), new TextObject("{=adInquiryNoSee}").ToString(), AfterRaiding.MeetZhangsan, null, ""), true);
                }
            }
        }

        /// <summary>
        /// Fires on any game menu option while an encounter with a battle is active, and stores the
        /// leader of the opposing side's leader party. EnemyLeaderDown later compares the falling
        /// agent's character against this value.
        /// </summary>
        private void GetEnemyInformation(GameMenuOption gameMenuOption)
        {
            if (PlayerEncounter.Current != null && PlayerEncounter.Battle != null)
            {
                if(PlayerEncounter.Current.PlayerSide == BattleSideEnum.Attacker && PlayerEncounter.Battle.DefenderSide.LeaderParty != null)
                {
                    LogicArms.instance.character = PlayerEncounter.Battle.DefenderSide.LeaderParty.Leader;
                }
                if (PlayerEncounter.Current.PlayerSide == BattleSideEnum.Defender && PlayerEncounter.Battle.AttackerSide.LeaderParty != null)
                {
                    LogicArms.instance.character = PlayerEncounter.Battle.AttackerSide.LeaderParty.Leader;
                }
            }
        }

        /// <summary>
        /// Nothing is written or read here, so the companion flags and the recorded leader live
        /// only for the current session.
        /// </summary>
        public override void SyncData(IDataStore dataStore)
        {
        }

        /// <summary>
        /// The companion flags are only ever set to true here, never back to false, so they stay
        /// true for later missions in the session even if the companion leaves the clan.
        /// </summary>
        public void FindBattle(IMission misson)
        {
            Hero ZhangSanHero = Hero.MainHero.Clan.Companions.FirstOrDefault(l => l.StringId == "lord_ad_npc_zhangsan");
            Hero YuenvHero = Hero.MainHero.Clan.Companions.FirstOrDefault(l => l.StringId == "lord_ad_npc_yuenv");
            if (ZhangSanHero != null)
            {
                LogicArms.instance.hasZhangSan = true;
                LogicArms.instance.ZhangSanHero = ZhangSanHero;
            }

            if (YuenvHero != null)
            {
                LogicArms.instance.hasYuenv = true;
                LogicArms.instance.YuenvHero = YuenvHero;
            }
            // The mission logic is only attached to missions that have a scene.
            if (TaleWorlds.MountAndBlade.Mission.Current.Scene != null)
            {
                TaleWorlds.MountAndBlade.Mission.Current.AddMissionBehaviour(new CompaignMissionBehavior());
            }
        }
    }

    /// <summary>
    /// Per-mission logic created anew for each mission by FindBattle, so all of its fields start
    /// fresh in each battle.
    /// </summary>
    public class CompaignMissionBehavior : MissionLogic
    {
        /// <summary>
        /// Set once by EnemyLeaderDown; from then on, new human agents are queued and the morale
        /// cut is not applied again on later hits.
        /// </summary>
        private bool enemyLeaderDown = false;

        /// <summary>
        /// Human agents created after the enemy leader fell, waiting for the morale penalty in
        /// OnMissionTick.
        /// </summary>
        private List<Agent> newAgents = new List<Agent>();

        private bool locked = false;

        /// <summary>
        /// Each of the two flags lets the matching health message in OnQuaterHealth appear at most
        /// once per mission.
        /// </summary>
        private bool quaterOnlyDisplayOnce = true;

        private bool deadOnlyDisplayOnce = true;

        private Agent zhangSan = null;
        private Agent yuenv = null;

        /// <summary>
        /// Become true when FindAgent matches the agent for the companion, which ends the per-tick
        /// search.
        /// </summary>
        private bool isCheckZhangsan = false;
        private bool isCheckYuenv = false;

        public override void OnMissionTick(float dt)
        {
            base.OnMissionTick(dt);
            if (Agent.Main == null) return;

            // The search repeats each tick until at least one companion agent is found. Once
            // either flag is set, neither companion is searched for again, so the start messages
            // and the health handler are attached only once.
            if ((LogicArms.instance.hasZhangSan || LogicArms.instance.hasYuenv) && (!isCheckZhangsan && !isCheckYuenv))
            {
                FindAgent();
                if (!TaleWorlds.MountAndBlade.Mission.Current.IsFriendlyMission)
                {
                    if (zhangSan != null)
                    {
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=str_ad_zhangsan_mission_start}Battle Good").ToString(), Colors.Green));
                        zhangSan.OnAgentHealthChanged += OnQuaterHealth;
                    }
                    if (yuenv != null)
                    {
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=str_ad_yuenv_mission_start}").ToString(), Colors.Green));
                    }
                }
            }

            //加速换弹
            EquipmentIndex wieldedItemIndex = Agent.Main.GetWieldedItemIndex(Agent.HandIndex.MainHand);
            // Forcing the reload phase to 2 every tick applies only to the main agent and only
            // while the wielded crossbow has the id crossbow_zhuge.
            if(wieldedItemIndex != EquipmentIndex.None)
            {
                MissionWeapon missionWeapon = Agent.Main.Equipment[wieldedItemIndex];
                WeaponComponentData currentUsageItem = missionWeapon.CurrentUsageItem;
                if ( currentUsageItem != null && currentUsageItem.IsRangedWeapon && currentUsageItem.WeaponClass == WeaponClass.Crossbow && missionWeapon.Item.StringId == "crossbow_zhuge")
                {
                    Agent.Main.Equipment.SetReloadPhaseOfSlot(wieldedItemIndex, 2);
                }
            }
            // Runs on every tick after the leader falls, so queued agents that do not yet qualify
            // are checked again on later ticks.
            if (!locked && enemyLeaderDown)
            {
                locked = true;
                for (int i = 0; i < newAgents.Count; i++)
                {
                    Agent newAgent = newAgents.ElementAt(i);
                    // Queued agents are penalized only once they are active, not the player's
                    // allies, and alarmed or guarding. Those that qualify are removed from the
                    // queue so they are not penalized again.
                    if (newAgent != null && newAgent.IsActive() && newAgent.Team?.IsPlayerAlly != true && (newAgent.AIStateFlags == Agent.AIStateFlag.Alarmed || newAgent.AIStateFlags == Agent.AIStateFlag.Guard))
                    {
                        newAgents.Remove(newAgent);
                        newAgent.SetMorale(newAgent.GetMorale() - LogicArms.moraleNumByDown);
                    }
                }
                locked = false;
            }
        }

        /// <summary>
        /// Matches hero agents on the player team by character string id against the heroes stored
        /// in FindBattle; the else-if means one agent can fill only one of the two slots.
        /// </summary>
        private void FindAgent()
        {
            foreach (Agent activeAgent in Mission.PlayerTeam.ActiveAgents)
            {
                if (activeAgent != null && activeAgent.IsHero)
                {
                    if (LogicArms.instance.hasZhangSan && activeAgent.Character.StringId == LogicArms.instance.ZhangSanHero.CharacterObject.StringId)
                    {
                        zhangSan = activeAgent;
                        isCheckZhangsan = true;
                    }
                    else if (LogicArms.instance.hasYuenv && activeAgent.Character.StringId == LogicArms.instance.YuenvHero.CharacterObject.StringId)
                    {
                        yuenv = activeAgent;
                        isCheckYuenv = true;
                    }
                }
            }
        }

        /// <summary>
        /// Health is read when the result is ready, so a companion killed in the battle gets no
        /// victory message even if the player wins.
        /// </summary>
        public override void OnMissionResultReady(MissionResult missionResult)
        {
            bool zhangsanState = false;
            bool yuenvState = false;
            if (zhangSan != null && zhangSan.Health > 0f)
            {
                zhangsanState = true;
            }
            if (yuenv != null && yuenv.Health > 0f)
            {
                yuenvState = true;
            }
            if (missionResult.PlayerVictory)
            {
                if (LogicArms.instance.hasZhangSan && zhangsanState)
                {
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=str_ad_zhangsan_mission_victory}Victory").ToString(), Colors.Green));
                }

                if (LogicArms.instance.hasYuenv && yuenvState)
                {
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=str_ad_yuenv_mission_victory}Victory").ToString(), Colors.Green));
                }
            }
        }

        /// <summary>
        /// For example, with a HealthLimit of 100 the threshold is 25. The first drop to 25 or
        /// below shows the quarter message; only after that can a drop to 0 or below reach the
        /// second branch, because the first branch catches it while quaterOnlyDisplayOnce is still
        /// true.
        /// </summary>
        private void OnQuaterHealth(Agent agent, float oldHealth, float newHealth)
        {
            if (newHealth <= agent.HealthLimit / 4f && quaterOnlyDisplayOnce)
            {
                quaterOnlyDisplayOnce = false;
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=str_ad_zhangsan_mission_quarter_health}Quarter Health").ToString(), Colors.Yellow));
            }
            else if (newHealth <= 0f && deadOnlyDisplayOnce)
            {
                deadOnlyDisplayOnce = false;
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=str_ad_zhangsan_mission_dead}Dead").ToString(), Colors.Yellow));
            }
        }

        /// <summary>
        /// Healing is checked before the leader-down logic on every hit.
        /// </summary>
        public override void OnAgentHit(Agent affectedAgent, Agent affectorAgent, int damage, in MissionWeapon attackerWeapon)
        {
            HitBloodResume(affectedAgent, affectorAgent, damage, in attackerWeapon);
            EnemyLeaderDown(affectedAgent, affectorAgent, damage, in attackerWeapon);
        }

        /// <summary>
        /// Heals the attacker in proportion to damage and to how much health it is missing. For
        /// example, with 40 damage, a bloodResume of 0.5 and the attacker at 60 of 100 health, the
        /// heal is 40 × 0.5 × 0.4 = 8. An attacker at full health gets 0.
        /// </summary>
        public void HitBloodResumeForTulong(Agent affectedAgent, Agent affectorAgent, int damage, in MissionWeapon attackerWeapon)
        {
            if (attackerWeapon.Item != null && attackerWeapon.Item.StringId == "ad_tulong")
            {
                // The int cast truncates, so small products round down to 0 and no heal or message
                // follows.
                int resume = (int)(damage * LogicArms.instance.bloodResume * (1f - affectorAgent.Health / affectorAgent.HealthLimit));
                if (resume > 0)
                {
                    // The heal is capped so health never goes above HealthLimit.
                    if (resume + affectorAgent.Health > affectorAgent.HealthLimit)
                    {
                        affectorAgent.Health = affectorAgent.HealthLimit;
                    }
                    else
                    {
                        affectorAgent.Health += resume;
                    }
                    if (affectorAgent == Agent.Main)
                    {
                        MBTextManager.SetTextVariable("AD_Blood_Resume", resume);
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=strBloodResumes}{AD_Blood_Resume}").ToString(), Colors.Green));
                    }
                }
            }
        }

        public void HitBloodResume(Agent affectedAgent, Agent affectorAgent, int damage, in MissionWeapon attackerWeapon)
        {
            // Healing needs both agents, an active attacker and a hostile target, so friendly fire
            // never heals.
            if (affectedAgent != null && affectorAgent != null && affectorAgent.IsActive() && affectedAgent.IsEnemyOf(affectorAgent))
            {
                //吐龙饮血
                HitBloodResumeForTulong(affectedAgent, affectorAgent, damage, in attackerWeapon);
            }
        }

        public void EnemyLeaderDown(Agent affectedAgent, Agent affectorAgent, int damage, in MissionWeapon attackerWeapon)
        {
            // Fires only with the kill plan enabled, when the hit agent is the enemy team's leader
            // with no health left and matches the character recorded by GetEnemyInformation.
            if (LogicArms.instance.hasKillPlan && !enemyLeaderDown && affectedAgent.IsHuman && affectedAgent.Equipment != null && affectedAgent.IsHero && affectedAgent.Team.Leader != null && affectedAgent.Team.Leader.IsActive() && affectedAgent.Team.Leader.Character == LogicArms.instance.character && Mission.PlayerEnemyTeam != null && Mission.PlayerEnemyTeam.Leader == affectedAgent && affectedAgent.Team.Leader.Health <= 0f)
            {
                enemyLeaderDown = true;
                // The stored leader is cleared so that a later battle needs a new menu selection
                // before this can trigger again.
                LogicArms.instance.character = null;
                // Every active agent on each team that is not allied with the player loses
                // LogicArms.moraleNumByDown morale once. Agents spawned later get the same cut
                // through the newAgents queue.
                foreach (Team t in Mission.Teams)
                {
                    if (!t.IsPlayerAlly)
                    {
                        foreach (Agent agent in t.ActiveAgents)
                        {
                            agent.SetMorale(agent.GetMorale() - LogicArms.moraleNumByDown);
                        }
                    }
                }
                // Both text variables must be set before the quick information is built, because
                // its key reads them.
                MBTextManager.SetTextVariable("AD_Leader_Name", affectedAgent.Team.Leader.Name);
                MBTextManager.SetTextVariable("AD_Morale_Num", LogicArms.moraleNumByDown);
                InformationManager.AddQuickInformation(new TextObject("{=strLeaderDown}{AD_Leader_Name}{AD_Morale_Num}"), 0, null, "event:/ui/mission/arena_victory");
            }
        }

        public override void OnAgentCreated(Agent agent)
        {
            base.OnAgentCreated(agent);
            // Queueing starts only after the leader has fallen. Agents that already existed were
            // penalized directly in EnemyLeaderDown.
            if (enemyLeaderDown && agent.IsHuman)
            {
                newAgents.Add(agent);
            }
        }

        public override void OnAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow blow)
        {
            base.OnAgentRemoved(affectedAgent, affectorAgent, agentState, blow);
            // When the player's agent is removed in a hostile mission and allies remain, the
            // player is asked whether to take over another agent.
            if (affectedAgent == Mission.Current.MainAgent)
            {
                if (!Mission.Current.IsFriendlyMission && Mission.Current.PlayerTeam.ActiveAgents.Count > 0)
                {
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=adInquiryYouAreDead}").ToString(), new TextObject("{=adInquiryTextContinueFight}").ToString(), true, true,
                        new TextObject("{=adInquiryNeed}").ToString(), new TextObject("{=adInquiryNoNeed}").ToString(),
                        delegate ()
                        {
                            ScoreboardVM scoreboardVM = (ScoreboardVM)Mission.Current.GetMissionBehaviour<BattleObserverMissionLogic>().BattleObserver;
                            // The scoreboard is cleared of the dead state before control passes to
                            // another agent.
                            scoreboardVM.IsMainCharacterDead = false;
                            List<BasicCharacterObject> list = (from agent in Mission.Current.PlayerTeam.ActiveAgents
                                                               select agent.Character).DistinctBy((BasicCharacterObject characterObject) => characterObject.StringId).ToList();
                            // Choices are grouped by distinct character id. When every remaining
                            // ally shares one character, a random ally is taken over without
                            // asking.
                            if (list.Count == 1)
                            {
                                Agent randomElement = Mission.Current.PlayerTeam.ActiveAgents.GetRandomElement();
                                randomElement.Controller = Agent.ControllerType.Player;
                                affectedAgent.Controller = Agent.ControllerType.AI;
                            }
                            else
                            {
                                // Otherwise one entry is shown per character, and exactly one can
                                // be picked. The first active agent with the chosen id gets player
                                // control, and the old main agent is handed to AI.
                                List<InquiryElement> inquiryElements = (from characterObject in list
                                                                        select new InquiryElement(characterObject.StringId, characterObject.Name.ToString(), new ImageIdentifier(CharacterCode.CreateFrom(characterObject)))).ToList();
                                InformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(new TextObject("{=adInquiryChooseAgent}Choose A New Agent").ToString(), "", inquiryElements, true, 1, new TextObject("{=adInquiryConfirmChooseAgent}DONE").ToString(), "", delegate (List<InquiryElement> obj)
                                {
                                    string id = obj.FirstOrDefault<InquiryElement>().Identifier as string;
                                    Agent agent = Mission.Current.PlayerTeam.ActiveAgents.FirstOrDefault((Agent activeAgent) => activeAgent.Character.StringId == id);
                                    if (agent != null)
                                    {
                                        agent.Controller = Agent.ControllerType.Player;
                                        affectedAgent.Controller = Agent.ControllerType.AI;
                                    }
                                }, null, ""), true);
                            }
                        },
            null, ""), true);
                }
            }
        }

    }
}
