/*
 * Loads and saves an XML settings object, copies its values into item stats and troop gender
 * flags, and patches combat so a team-wide state adds or removes flat damage. ConfigManager reads
 * the file, writing defaults first when it is absent, and each UpdateConfig call saves the values
 * and applies them to the items held by LogicArms.instance. The ReportDamage prefix changes damage
 * before a hit is printed and sets LogicArms.instance.hasModifyDamage, which the CombatInformation
 * postfix clears after adding a detail to the last combat log line. ADTournamentBehavior attaches
 * ADMissionBehavior to tournaments, where FakeTournamaent makes certain player hits fatal.
 */
using HarmonyLib;
using ArmsDealer.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using SandBox.TournamentMissions.Missions;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.DotNet;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using File = System.IO.File;
using Path = System.IO.Path;
#nullable disable
namespace ArmsDealer
{
  /// <summary>
  /// Single shared holder of the settings; other classes read ConfigManager.Instance.Config
  /// directly, so that field must be set by ReadConfig before combat code reads it.
  /// </summary>
  internal class ConfigManager
  {
    private static ConfigManager _instance;
    public ArmsConfig Config;
    private string configPath;
    private string _errorLogPath;

    /// <summary>
    /// Creates the instance on first access; the constructor only builds paths and does not load
    /// anything.
    /// </summary>
    public static ConfigManager Instance
    {
      get
      {
        if (ConfigManager._instance == null)
          ConfigManager._instance = new ConfigManager();
        return ConfigManager._instance;
      }
    }

    private ConfigManager()
    {
      // When the Personal folder path is rooted, Path.Combine drops BasePath.Name, so the file
      // lands under the user's documents folder rather than the game folder.
      this.configPath = Path.Combine(BasePath.Name, Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Mount and Blade II Bannerlord", "Configs", "ArmsDealer", "config.xml");
      // Unlike the config, the error log path stays relative to BasePath.Name inside the module's
      // own folder.
      this._errorLogPath = Path.Combine(BasePath.Name, "Modules", "ArmsDealer", "ModuleData", "ErrorLog.xml");
    }

    public void WriteErrorLogEntry(string error) => Helper.WriteErrorLog(error, this._errorLogPath);

    /// <summary>
    /// Ensures the folder exists, seeds a default file if needed, then replaces Config with the
    /// deserialized file contents.
    /// </summary>
    public void ReadConfig()
    {
      try
      {
        Directory.CreateDirectory(Path.GetDirectoryName(this.configPath));
        // WriteConfigWithDefaultValues also runs UpdateConfig, so on a first run the defaults are
        // saved and applied before they are read back.
        if (!File.Exists(this.configPath))
          this.WriteConfigWithDefaultValues(this.configPath);
        using (StreamReader streamReader = new StreamReader(this.configPath))
          this.Config = (ArmsConfig) new XmlSerializer(typeof (ArmsConfig)).Deserialize(streamReader);
      }
      catch (Exception ex)
      {
        // If deserialization fails after defaults were just written, Config already holds those
        // defaults and is kept; a fresh default object is built only when nothing was loaded at
        // all.
        if (this.Config == null)
        {
          this.Config = new ArmsConfig();
          this.Config.ResetToDefault();
        }
        this.WriteErrorLogEntry(ex.ToString());
      }
    }

    /// <summary>
    /// Saves first and applies second, so SetAllData runs only after the file was written without
    /// an exception.
    /// </summary>
    public void UpdateConfig()
    {
      try
      {
        Directory.CreateDirectory(Path.GetDirectoryName(this.configPath));
        Helper.SerializeObject<ArmsConfig>(this.Config, this.configPath);
        this.SetAllData();
      }
      catch (Exception ex)
      {
      }
    }

    /// <summary>
    /// Pushes settings into the shared item definitions by setting named members on each item or
    /// its weapon, armor or horse component. All item changes are skipped while LogicArms.instance
    /// is null, but the gender flags below are still handled on their own check.
    /// </summary>
    private void SetAllData()
    {
      if (LogicArms.instance != null)
      {
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_chengying").PrimaryWeapon, "ThrustDamage", this.Config.ChengyingThrustDamage);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_chengying").PrimaryWeapon, "ThrustSpeed", this.Config.ChengyingThrustSpeed);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_chengying").PrimaryWeapon, "SwingDamage", this.Config.ChengyingSwingDamage);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_chengying").PrimaryWeapon, "SwingSpeed", this.Config.ChengyingSwingSpeed);
        // The item can have several weapon modes, and each mode gets the same damage and speed
        // values.
        foreach (WeaponComponentData weapon in this.GetNewItem("ad_yanyue").WeaponComponent.Weapons)
        {
          LogicArms.SetNotPublicPro(weapon, "SwingDamage", this.Config.ModaoSwingDamage);
          LogicArms.SetNotPublicPro(weapon, "SwingSpeed", this.Config.ModaoSwingSpeed);
          LogicArms.SetNotPublicPro(weapon, "ThrustDamage", this.Config.ModaoThrustDamage);
          LogicArms.SetNotPublicPro(weapon, "ThrustSpeed", this.Config.ModaoThrustSpeed);
        }
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_tulong").PrimaryWeapon, "ThrustDamage", this.Config.TulongThrustDamage);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_tulong").PrimaryWeapon, "ThrustSpeed", this.Config.TulongThrustSpeed);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_tulong").PrimaryWeapon, "SwingDamage", this.Config.TulongSwingDamage);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_tulong").PrimaryWeapon, "SwingSpeed", this.Config.TulongSwingSpeed);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_pishan_axe").PrimaryWeapon, "SwingDamage", this.Config.PishanSwingDamage);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_pishan_axe").PrimaryWeapon, "SwingSpeed", this.Config.PishanSwingSpeed);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_ruanjia").ArmorComponent, "HeadArmor", this.Config.RuanjiaHeadArmor);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_ruanjia").ArmorComponent, "BodyArmor", this.Config.RuanjiaBodyArmor);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_ruanjia").ArmorComponent, "LegArmor", this.Config.RuanjiaLegArmor);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_ruanjia").ArmorComponent, "ArmArmor", this.Config.RuanjiaArmArmor);
        // Weight is stored in tenths in the config, so a BoomWeight of 5 becomes 0.5 on the item;
        // the horse weights further down are used unscaled.
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_boom"), "Weight", 0.1f * this.Config.BoomWeight);
        // The stack size is narrowed to short, so config values above 32767 wrap instead of being
        // clamped.
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_boom").PrimaryWeapon, "MaxDataValue", (short) this.Config.BoomStackAmount);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_boom").PrimaryWeapon, "ThrustDamage", this.Config.BoomDamage);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_boom").PrimaryWeapon, "MissileSpeed", this.Config.BoomMissileSpeed);
        LogicArms.SetNotPublicPro(this.GetNewItem("crossbow_zhuge_jian"), "Weight", 0.1f * this.Config.ZhugeWeight);
        LogicArms.SetNotPublicPro(this.GetNewItem("crossbow_zhuge_jian").PrimaryWeapon, "MaxDataValue", (short) this.Config.ZhugejianStackAmount);
        LogicArms.SetNotPublicPro(this.GetNewItem("crossbow_zhuge").PrimaryWeapon, "MaxDataValue", (short) this.Config.ZhugeStackAmount);
        LogicArms.SetNotPublicPro(this.GetNewItem("crossbow_zhuge").PrimaryWeapon, "ThrustDamage", this.Config.ZhugeThrustDamage);
        LogicArms.SetNotPublicPro(this.GetNewItem("crossbow_zhuge").PrimaryWeapon, "MissileSpeed", this.Config.ZhugeMissileSpeed);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_ruanjia_new").ArmorComponent, "HeadArmor", this.Config.JinsiruanjiaHeadArmor);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_ruanjia_new").ArmorComponent, "BodyArmor", this.Config.JinsiruanjiaBodyArmor);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_ruanjia_new").ArmorComponent, "LegArmor", this.Config.JinsiruanjiaLegArmor);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_ruanjia_new").ArmorComponent, "ArmArmor", this.Config.JinsiruanjiaArmArmor);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_luori_arrow"), "Weight", 0.1f * this.Config.LuoriWeight);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_luori_arrow").PrimaryWeapon, "MaxDataValue", (short) this.Config.LuorijianStackAmount);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_luori_bow").PrimaryWeapon, "ThrustSpeed", (short) this.Config.LuoriThrustSpeed);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_luori_bow").PrimaryWeapon, "ThrustDamage", this.Config.LuoriThrustDamage);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_luori_bow").PrimaryWeapon, "MissileSpeed", this.Config.LuoriMissileSpeed);
        // As above, every weapon mode of this item receives the same thrust values.
        foreach (WeaponComponentData weapon in this.GetNewItem("ad_liangyin").WeaponComponent.Weapons)
        {
          LogicArms.SetNotPublicPro(weapon, "ThrustDamage", this.Config.LiangyinThrustDamage);
          LogicArms.SetNotPublicPro(weapon, "ThrustSpeed", this.Config.LiangyinThrustSpeed);
        }
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_whitehorse"), "Weight", this.Config.XuelifeiWeight);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_whitehorse").HorseComponent, "HitPointBonus", this.Config.XuelifeiHitPoints);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_whitehorse").HorseComponent, "Maneuver", this.Config.XuelifeiManeuver);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_whitehorse").HorseComponent, "ChargeDamage", this.Config.XuelifeiChargeDamage);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_whitehorse").HorseComponent, "Speed", this.Config.XuelifeiSpeed);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_blackhorse"), "Weight", this.Config.DaoliWeight);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_blackhorse").HorseComponent, "HitPointBonus", this.Config.DaoliHitPoints);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_blackhorse").HorseComponent, "Maneuver", this.Config.DaoliManeuver);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_blackhorse").HorseComponent, "ChargeDamage", this.Config.DaoliChargeDamage);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_blackhorse").HorseComponent, "Speed", this.Config.DaoliSpeed);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_horce_armor").ArmorComponent, "BodyArmor", this.Config.HorceArmorBodyArmor);
        LogicArms.SetNotPublicPro(this.GetNewItem("ad_horce_armor_1").ArmorComponent, "BodyArmor", this.Config.HorceArmorBodyArmor1);
      }
      // Runs independently of the item block, so the flags are applied even when LogicArms has not
      // been created.
      if (MainTroopLogic.instance == null)
        return;
      // Three slots, one per custom troop, filled in order from TroopGender, TroopGender2 and
      // TroopGender3.
      MainTroopLogic.instance.IsFemale = new bool[3]
      {
        this.Config.TroopGender,
        this.Config.TroopGender2,
        this.Config.TroopGender3
      };
    }

    /// <summary>
    /// Linear scan of LogicArms.instance.weapon for the first entry whose StringId equals id
    /// exactly; returns null when none matches. SetAllData calls it once per property, so each item
    /// is searched several times.
    /// </summary>
    private ItemObject GetNewItem(string id)
    {
      ItemObject newItem = null;
      foreach (ItemObject itemObject in LogicArms.instance.weapon)
      {
        if (itemObject.StringId.Equals(id))
        {
          newItem = itemObject;
          break;
        }
      }
      return newItem;
    }

    /// <summary>
    /// Replaces any loaded Config with defaults and saves them through UpdateConfig, which also
    /// applies them to items.
    /// </summary>
    private void WriteConfigWithDefaultValues(string path)
    {
      this.Config = new ArmsConfig();
      this.Config.ResetToDefault();
      this.UpdateConfig();
    }
  }

  /// <summary>
  /// Postfix on the combat log text builder, run after the game has produced the list of text and
  /// colour pairs for a hit.
  /// </summary>
  [HarmonyPatch(typeof (CombatLogData), "GetLogString")]
  public class CombatInformation
  {
    /// <summary>
    /// Shared buffer for both branches; it is cleared at the end of every call so text never
    /// carries over into the next log.
    /// </summary>
    private static StringBuilder stringBuilder = new StringBuilder(30);

    /// <summary>
    /// Only acts when ReportDamage has flagged this hit; clearing the flag makes sure just one log
    /// entry is annotated per modified hit.
    /// </summary>
    private static void Postfix(
      ref List<(string, uint)> __result,
      CombatLogData __instance)
    {
      if (LogicArms.instance == null || LogicArms.instance.battleState == -1)
        return;
      // Fire state: annotates hits dealt to agents that are not the player's, matching the bonus
      // added in ReportDamage.
      if (__result.Count > 0 && LogicArms.instance.hasModifyDamage && !__instance.IsVictimAgentMine && !__instance.IsVictimAgentRiderAgentMine && __instance.InflictedDamage > 0 && (int) Enum.Parse(typeof (LogicArms.TroopState), "fire") == LogicArms.instance.battleState)
      {
        LogicArms.instance.hasModifyDamage = false;
        (string, uint) tuple1 = __result.ElementAt<(string, uint)>(__result.Count - 1);
        __result.Remove(tuple1);
        CombatInformation.stringBuilder.Append(tuple1.Item1);
        CombatInformation.stringBuilder.Append("<Detail>");
        CombatInformation.stringBuilder.Append(new TextObject("火BUFF加伤: " + ConfigManager.Instance.Config.IncreaseAttackNum.ToString()));
        CombatInformation.stringBuilder.Append("</Detail>");
        uint unsignedInteger = Colors.Green.ToUnsignedInteger();
        tuple1 = (CombatInformation.stringBuilder.ToString(), unsignedInteger);
        __result.Add(tuple1);
      }
      // Hill state: annotates hits where the player is not the attacker, matching the reduction
      // that ReportDamage applies to player-team victims.
      if (__result.Count > 0 && LogicArms.instance.hasModifyDamage && __instance.InflictedDamage > 0 && !__instance.IsAttackerAgentMine && !__instance.IsAttackerAgentRiderAgentMine && (int) Enum.Parse(typeof (LogicArms.TroopState), "hill") == LogicArms.instance.battleState)
      {
        LogicArms.instance.hasModifyDamage = false;
        (string, uint) tuple = __result.ElementAt<(string, uint)>(__result.Count - 1);
        __result.Remove(tuple);
        CombatInformation.stringBuilder.Append(tuple.Item1);
        CombatInformation.stringBuilder.Append("<Detail>");
        CombatInformation.stringBuilder.Append(new TextObject("山BUFF减免: " + ConfigManager.Instance.Config.DeclineAttackNum.ToString()));
        CombatInformation.stringBuilder.Append("</Detail>");
        uint unsignedInteger = Colors.Yellow.ToUnsignedInteger();
        tuple = (CombatInformation.stringBuilder.ToString(), unsignedInteger);
        __result.Add(tuple);
      }
      CombatInformation.stringBuilder.Clear();
    }
  }

  /// <summary>
  /// Prefix on the routine that prints attack results; because attackCollisionData and combatLog
  /// are passed by ref, the changed damage is what that routine receives.
  /// </summary>
  [HarmonyPatch(typeof (Mission), "PrintAttackCollisionResults")]
  public class ReportDamage
  {
    private static void Prefix(
      Mission __instance,
      Agent attackerAgent,
      Agent victimAgent,
      GameEntity hitEntity,
      ref AttackCollisionData attackCollisionData,
      ref CombatLogData combatLog,
      bool cancelDamage)
    {
      try
      {
        // Tournaments are excluded, so the team-wide states never change damage there.
        if (Mission.Current == null || Mission.Current.GetMissionBehaviour<TournamentBehavior>() != null)
          return;
        // Fire state: any positive, non-fall hit made by a player-team agent gains
        // IncreaseAttackNum, e.g. 30 damage with a bonus of 5 becomes 35.
        if (Agent.Main != null && LogicArms.instance != null && !attackCollisionData.IsFallDamage && attackerAgent != null && attackerAgent.Team != null && attackerAgent.Team.IsPlayerTeam && (int) Enum.Parse(typeof (LogicArms.TroopState), "fire") == LogicArms.instance.battleState && attackCollisionData.InflictedDamage > 0)
        {
          attackCollisionData.InflictedDamage += ConfigManager.Instance.Config.IncreaseAttackNum;
          // The log copy is kept equal to the collision value so the printed number matches the
          // damage that was changed.
          combatLog.InflictedDamage = attackCollisionData.InflictedDamage;
          LogicArms.instance.hasModifyDamage = true;
        }
        // Hill state: player-team victims take less damage unless the main agent hit them
        // directly; fall damage is still reduced even if the main agent is the attacker.
        if (Agent.Main != null && LogicArms.instance != null && victimAgent != null && victimAgent.Team != null && victimAgent.Team.IsPlayerTeam && (attackerAgent != Agent.Main || attackCollisionData.IsFallDamage) && (int) Enum.Parse(typeof (LogicArms.TroopState), "hill") == LogicArms.instance.battleState && attackCollisionData.InflictedDamage > 0)
        {
          attackCollisionData.InflictedDamage -= ConfigManager.Instance.Config.DeclineAttackNum;
          combatLog.InflictedDamage = attackCollisionData.InflictedDamage;
          // A reduction can push damage to zero or below, e.g. 10 minus 15 gives -5; in that case
          // no annotation is requested.
          if (combatLog.InflictedDamage > 0)
            LogicArms.instance.hasModifyDamage = true;
        }
        // Recomputed from the adjusted damage, e.g. 20 health and 25 damage is fatal, while after
        // a hill reduction to 15 it is not.
        combatLog.IsFatalDamage = victimAgent != null && victimAgent.Health - attackCollisionData.InflictedDamage <= 0.0f;
      }
      catch (Exception ex)
      {
        LogicArms.instance.ShowException(ex, "全队BUFF异常");
      }
    }
  }

  /// <summary>
  /// Campaign behaviour whose only job is to hook mission start; it keeps no saved data, which is
  /// why SyncData is empty.
  /// </summary>
  public class ADTournamentBehavior : CampaignBehaviorBase
  {
    public override void RegisterEvents()
    {
      // Registered as non-serialized, so the listener is not part of the save and is added again
      // each time events are registered.
      CampaignEvents.OnMissionStartedEvent.AddNonSerializedListener(this, new Action<IMission>(this.FindBattle));
    }

    public override void SyncData(IDataStore dataStore)
    {
    }

    /// <summary>
    /// Adds ADMissionBehavior only to missions that have a scene and a TournamentBehavior; the cast
    /// result in mission is not used further.
    /// </summary>
    public void FindBattle(IMission misson)
    {
      Mission mission = (Mission) misson;
      if (!(Mission.Current.Scene != (NativeObject) null) || !(Mission.Current.GetMissionBehaviour<TournamentBehavior>() is TournamentBehavior))
        return;
      Mission.Current.AddMissionBehaviour((MissionBehaviour) new ADMissionBehavior());
    }
  }

  /// <summary>
  /// Mission logic added only to tournament missions that FindBattle accepts.
  /// </summary>
  public class ADMissionBehavior : MissionLogic
  {
    /// <summary>
    /// Ends a tournament bout early: when FakeTournamaent is on and an active player-controlled
    /// agent lands a hit of at least 1 on an active enemy who is a companion or a listed custom
    /// troop, the victim's health is set to zero.
    /// </summary>
    public override void OnAgentHit(
      Agent affectedAgent,
      Agent affectorAgent,
      int damage,
      in MissionWeapon affectorWeapon)
    {
      if (!ConfigManager.Instance.Config.FakeTournamaent || affectedAgent == null || affectorAgent == null || affectedAgent.Character == null || affectorAgent.Character == null || !affectorAgent.IsActive() || !affectedAgent.IsActive() || !affectedAgent.IsEnemyOf(affectorAgent) || damage < 1 || !this.IsPlayerAndLeader(affectorAgent, affectedAgent))
        return;
      // The message naming both agents is shown only if the victim still had health, so repeat
      // hits on a downed agent stay silent.
      if (affectedAgent.Health != 0.0)
      {
        MBTextManager.SetTextVariable("AD_VALUE", affectedAgent.Name, false);
        MBTextManager.SetTextVariable("AD_VALUE1", affectorAgent.Name, false);
        ADInfo.Display("{=adMatchFakeInfo}", Colors.Magenta, "");
      }
      affectedAgent.Health = 0.0f;
    }

    /// <summary>
    /// Accepts only human victims of a player-controlled attacker: heroes count when their StringId
    /// matches a companion in the main hero's clan, and soldiers count when their id is in
    /// MainTroopLogic.AD_DIY_TROOP_ID.
    /// </summary>
    private bool IsPlayerAndLeader(Agent attacker, Agent victim)
    {
      if (attacker.IsPlayerControlled && victim.IsHuman)
      {
        if (victim.IsHero)
          return Hero.MainHero.Clan.Companions.ToList<Hero>().Exists((Predicate<Hero>) (l => l.CharacterObject.StringId == victim.Character.StringId));
        if (victim.Character.IsSoldier && MainTroopLogic.AD_DIY_TROOP_ID.Contains(victim.Character.StringId))
          return true;
      }
      return false;
    }
  }
}
