/*
 * Builds the entries for the mod's options screen as four lists that are produced lazily: melee
 * weapons, ranged weapons, armour and mount stats, and general gameplay settings. Each entry pairs
 * a localized label with the current value read from ConfigManager.Instance.Config. It also
 * carries a setter lambda that writes the chosen value back into that config, which is the only
 * state these methods share. Numeric entries carry a minimum and a maximum, and their setters
 * either store the raw float or truncate it to an integer. Booleans travel as 1f or 0f. Nothing is
 * read from the config until a caller enumerates a list, and each new enumeration reads the values
 * again and builds new option objects.
 */
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.Engine.Options;
using TaleWorlds.Localization;

namespace ArmsDealer
{
    /// <summary>
    /// The class has no fields, and each method is a separate iterator. Callers can request the
    /// lists in any order and as often as they like. The lists are linked only through the single
    /// config instance they all read and write.
    /// </summary>
    public static class ADOptionsProvider
    {
        /// <summary>
        /// Yields sixteen melee entries in a fixed order. Chengying, Modao and Tulong each get four
        /// entries: swing damage, swing speed, thrust damage and thrust speed. Pishan then gets two
        /// swing entries and Liangyin two thrust entries. Every damage entry spans 80 to 666 and
        /// every speed entry spans 50 to 150.
        /// </summary>
        public static IEnumerable<IOptionData> GetMeleeWeaponOptionsList()
        {
            // One TextObject serves as both name and description, so the description repeats the
            // label. The {=id} prefix lets localization replace the inline English text.
            var textObject = new TextObject("{=adConfigChengyingSwingDamage}Chengying Swing Damage");
            // Read when the enumerator reaches this step, not when the method is called, so the
            // slider starts at whatever the config holds at that point.
            var adConfigChengyingSwingDamage = ConfigManager.Instance.Config.ChengyingSwingDamage;
            // The true flag goes with setters that cast to int. The option hands back a float and
            // the cast truncates toward zero, so 123.9 is stored as 123. The lambda looks up
            // ConfigManager.Instance.Config on every call instead of capturing the config object,
            // so it writes to whichever instance is current when the value changes.
            yield return new ADNumericOptionData(textObject, textObject, adConfigChengyingSwingDamage, true, 80, 666,
                x => { ConfigManager.Instance.Config.ChengyingSwingDamage = (int) x; });
            var textObject2 = new TextObject("{=adConfigChengyingSwingSpeed}Chengying Swing Speed");
            var adConfigChengyingSwingSpeed = ConfigManager.Instance.Config.ChengyingSwingSpeed;
            // Speed uses a narrower 50 to 150 range than damage, so a slider at its lowest stores
            // 50.
            yield return new ADNumericOptionData(textObject2, textObject2, adConfigChengyingSwingSpeed, true, 50, 150,
                x => { ConfigManager.Instance.Config.ChengyingSwingSpeed = (int) x; });
            var textObject3 = new TextObject("{=adConfigChengyingThrustDamage}Chengying Thrust Damage");
            var adConfigChengyingThrustDamage = ConfigManager.Instance.Config.ChengyingThrustDamage;
            // Thrust damage uses the same 80 to 666 bounds as swing damage.
            yield return new ADNumericOptionData(textObject3, textObject3, adConfigChengyingThrustDamage, true, 80, 666,
                x => { ConfigManager.Instance.Config.ChengyingThrustDamage = (int) x; });
            var textObject4 = new TextObject("{=adConfigChengyingThrustSpeed}Chengying Thrust Speed");
            var adConfigChengyingThrustSpeed = ConfigManager.Instance.Config.ChengyingThrustSpeed;
            yield return new ADNumericOptionData(textObject4, textObject4, adConfigChengyingThrustSpeed, true, 50, 150,
                x => { ConfigManager.Instance.Config.ChengyingThrustSpeed = (int) x; });
            
            
            // Modao repeats the Chengying block with the same order and bounds, so both weapons
            // can be tuned within identical limits.
            var textObject5 = new TextObject("{=adConfigModaoSwingDamage}Modao Swing Damage");
            var adConfigModaoSwingDamage = ConfigManager.Instance.Config.ModaoSwingDamage;
            yield return new ADNumericOptionData(textObject5, textObject5, adConfigModaoSwingDamage, true, 80, 666,
                x => { ConfigManager.Instance.Config.ModaoSwingDamage = (int) x; });
            var textObject6 = new TextObject("{=adConfigModaoSwingSpeed}Modao Swing Speed");
            var adConfigModaoSwingSpeed = ConfigManager.Instance.Config.ModaoSwingSpeed;
            yield return new ADNumericOptionData(textObject6, textObject6, adConfigModaoSwingSpeed, true, 50, 150,
                x => { ConfigManager.Instance.Config.ModaoSwingSpeed = (int) x; });
            var textObject7 = new TextObject("{=adConfigModaoThrustDamage}Modao Thrust Damage");
            var adConfigModaoThrustDamage = ConfigManager.Instance.Config.ModaoThrustDamage;
            yield return new ADNumericOptionData(textObject7, textObject7, adConfigModaoThrustDamage, true, 80, 666,
                x => { ConfigManager.Instance.Config.ModaoThrustDamage = (int) x; });
            var textObject8 = new TextObject("{=adConfigModaoThrustSpeed}Modao Thrust Speed");
            var adConfigModaoThrustSpeed = ConfigManager.Instance.Config.ModaoThrustSpeed;
            yield return new ADNumericOptionData(textObject8, textObject8, adConfigModaoThrustSpeed, true, 50, 150,
                x => { ConfigManager.Instance.Config.ModaoThrustSpeed = (int) x; });
            
            // Tulong repeats the same four-entry pattern and bounds again.
            var textObject9 = new TextObject("{=adConfigTulongSwingDamage}Tulong Swing Damage");
            var adConfigTulongSwingDamage = ConfigManager.Instance.Config.TulongSwingDamage;
            yield return new ADNumericOptionData(textObject9, textObject9, adConfigTulongSwingDamage, true, 80, 666,
                x => { ConfigManager.Instance.Config.TulongSwingDamage = (int) x; });
            var textObject10 = new TextObject("{=adConfigTulongSwingSpeed}Tulong Swing Speed");
            var adConfigTulongSwingSpeed = ConfigManager.Instance.Config.TulongSwingSpeed;
            yield return new ADNumericOptionData(textObject10, textObject10, adConfigTulongSwingSpeed, true, 50, 150,
                x => { ConfigManager.Instance.Config.TulongSwingSpeed = (int) x; });
            var textObject11 = new TextObject("{=adConfigTulongThrustDamage}Tulong Thrust Damage");
            var adConfigTulongThrustDamage = ConfigManager.Instance.Config.TulongThrustDamage;
            yield return new ADNumericOptionData(textObject11, textObject11, adConfigTulongThrustDamage, true, 80, 666,
                x => { ConfigManager.Instance.Config.TulongThrustDamage = (int) x; });
            var textObject12 = new TextObject("{=adConfigTulongThrustSpeed}Tulong Thrust Speed");
            var adConfigTulongThrustSpeed = ConfigManager.Instance.Config.TulongThrustSpeed;
            yield return new ADNumericOptionData(textObject12, textObject12, adConfigTulongThrustSpeed, true, 50, 150,
                x => { ConfigManager.Instance.Config.TulongThrustSpeed = (int) x; });
            
            // Pishan gets only swing entries. None of its thrust stats are exposed in this list.
            var textObject13 = new TextObject("{=adConfigPishanSwingDamage}Pishan Swing Damage");
            var adConfigPishanSwingDamage = ConfigManager.Instance.Config.PishanSwingDamage;
            yield return new ADNumericOptionData(textObject13, textObject13, adConfigPishanSwingDamage, true, 80, 666,
                x => { ConfigManager.Instance.Config.PishanSwingDamage = (int) x; });
            var textObject14 = new TextObject("{=adConfigPishanSwingSpeed}Pishan Swing Speed");
            var adConfigPishanSwingSpeed = ConfigManager.Instance.Config.PishanSwingSpeed;
            yield return new ADNumericOptionData(textObject14, textObject14, adConfigPishanSwingSpeed, true, 50, 150,
                x => { ConfigManager.Instance.Config.PishanSwingSpeed = (int) x; });
            
            // Liangyin gets only thrust entries, the reverse of Pishan.
            var textObject15 = new TextObject("{=adConfigLiangyinThrustDamage}Liangyin Thrust Damage");
            var adConfigLiangyinThrustDamage = ConfigManager.Instance.Config.LiangyinThrustDamage;
            yield return new ADNumericOptionData(textObject15, textObject15, adConfigLiangyinThrustDamage, true, 80, 666,
                x => { ConfigManager.Instance.Config.LiangyinThrustDamage = (int) x; });
            var textObject16 = new TextObject("{=adConfigLiangyinThrustSpeed}Liangyin Thrust Speed");
            var adConfigLiangyinThrustSpeed = ConfigManager.Instance.Config.LiangyinThrustSpeed;
            yield return new ADNumericOptionData(textObject16, textObject16, adConfigLiangyinThrustSpeed, true, 50, 150,
                x => { ConfigManager.Instance.Config.LiangyinThrustSpeed = (int) x; });
            
        }

        /// <summary>
        /// Yields the ranged weapon and ammunition entries: weight, stack size, damage and missile
        /// speed for several items, plus one on/off switch. The three weights are the only float
        /// values in this list, ranging from 0.1 to 1 and stored without rounding. Counts, damage
        /// and speeds are truncated to integers.
        /// </summary>
        public static IEnumerable<IOptionData> GetRangeWeaponOptionsList()
        {
            // Name and description come from two different TextObjects. The description uses its
            // own string id, which the Boom weight entry below shares, instead of repeating the
            // label.
            var textObject17 = new TextObject("{=adConfigZhugejianWeight}Zhuge jian Weight");
            var textObject18 = new TextObject("{=adConfigOriginWeight}");
            var adConfigZhugejianWeight = ConfigManager.Instance.Config.ZhugeWeight;
            // The false flag goes with a setter that stores x directly as a float, so a slider
            // value of 0.35 stays 0.35 instead of being truncated to 0.
            yield return new ADNumericOptionData(textObject17, textObject18, adConfigZhugejianWeight, false, 0.1f, 1f,
                x => { ConfigManager.Instance.Config.ZhugeWeight = x; });
            
            
            // Ammunition stack size runs from 20 to 1000, a higher ceiling than any other stack
            // entry in this list.
            var textObject19 = new TextObject("{=adConfigZhugejianStackAmount}Zhugejian Stack Amount");
            var adConfigZhugejianStackAmount = ConfigManager.Instance.Config.ZhugejianStackAmount;
            yield return new ADNumericOptionData(textObject19, textObject19, adConfigZhugejianStackAmount, true, 20,
                1000, x => { ConfigManager.Instance.Config.ZhugejianStackAmount = (int) x; });
            var textObject20 = new TextObject("{=adConfigZhugeStackAmount}Zhuge Stack Amount");
            // The description has a different string id from the label, but both carry the same
            // inline fallback text, so they show different words only if localization supplies
            // them.
            var textObject21 = new TextObject("{=adConfigReload}Zhuge Stack Amount");
            var adConfigZhugeStackAmount = ConfigManager.Instance.Config.ZhugeStackAmount;
            // Range is 1 to 100. The minimum of 1 means this option can never set the stack to 0.
            yield return new ADNumericOptionData(textObject20, textObject21, adConfigZhugeStackAmount, true, 1, 100,
                x => { ConfigManager.Instance.Config.ZhugeStackAmount = (int) x; });
            var textObject22 = new TextObject("{=adConfigZhugeThrustDamage}Zhuge ThrustDamage");
            var adConfigZhugeThrustDamage = ConfigManager.Instance.Config.ZhugeThrustDamage;
            // Uses the usual 80 to 666 damage bounds.
            yield return new ADNumericOptionData(textObject22, textObject22, adConfigZhugeThrustDamage, true, 80, 666,
                x => { ConfigManager.Instance.Config.ZhugeThrustDamage = (int) x; });
            var textObject23 = new TextObject("{=adConfigZhugeMissileSpeed}Zhuge MissileSpeed");
            var adConfigZhugeMissileSpeed = ConfigManager.Instance.Config.ZhugeMissileSpeed;
            // Missile speed spans 100 to 300. A value of 299.6 is stored as 299.
            yield return new ADNumericOptionData(textObject23, textObject23, adConfigZhugeMissileSpeed, true, 100, 300,
                x => { ConfigManager.Instance.Config.ZhugeMissileSpeed = (int) x; });
            
            // Follows the Zhuge weight pattern, with the same 0.1 to 1 float range and the same
            // description id.
            var textObject24 = new TextObject("{=adConfigBoomWeight}Boom Weight");
            var textObject25 = new TextObject("{=adConfigOriginWeight}");
            var adConfigBoomWeight = ConfigManager.Instance.Config.BoomWeight;
            yield return new ADNumericOptionData(textObject24, textObject25, adConfigBoomWeight, false, 0.1f, 1f,
                x => { ConfigManager.Instance.Config.BoomWeight = x; });
            var textObject26 = new TextObject("{=adConfigBoomStackAmount}Boom Stack Amountt");
            var adConfigBoomStackAmount = ConfigManager.Instance.Config.BoomStackAmount;
            // Stack range starts at 1, not at the 20 used by the two ammunition stacks.
            yield return new ADNumericOptionData(textObject26, textObject26, adConfigBoomStackAmount, true, 1, 500,
                x => { ConfigManager.Instance.Config.BoomStackAmount = (int) x; });
            var textObject27 = new TextObject("{=adConfigBoomDamage}Boom Damage");
            var adConfigBoomDamage = ConfigManager.Instance.Config.BoomDamage;
            // The damage floor here is 100, higher than the 80 used by every other damage entry.
            yield return new ADNumericOptionData(textObject27, textObject27, adConfigBoomDamage, true, 100, 666,
                x => { ConfigManager.Instance.Config.BoomDamage = (int) x; });
            var textObject28 = new TextObject("{=adConfigBoomMissileSpeed}Boom MissileSpeed");
            var adConfigBoomMissileSpeed = ConfigManager.Instance.Config.BoomMissileSpeed;
            // Missile speed may reach 500, above the 300 cap of the other two missile speed
            // entries.
            yield return new ADNumericOptionData(textObject28, textObject28, adConfigBoomMissileSpeed, true, 100, 500,
                x => { ConfigManager.Instance.Config.BoomMissileSpeed = (int) x; });
            var textObject29 = new TextObject("{=adConfigAllowGreatBomb}Allow Great Bomb");
            // The bool is turned into 1f or 0f because ADBooleanOptionData takes its starting
            // value as a float.
            var adConfigAllowGreatBomb = ConfigManager.Instance.Config.AllowGreatBomb ? 1f : 0f;
            // The setter compares against exactly 1f. Only 1f stores true; 0f, and any other value
            // such as 0.5f, stores false.
            yield return new ADBooleanOptionData(textObject29, textObject29, adConfigAllowGreatBomb,
                x => { ConfigManager.Instance.Config.AllowGreatBomb = x == 1f; });
            
            var textObject30 = new TextObject("{=adConfigLuoriWeight}Luori Weight");
            // Same float weight pattern, but the description uses its own string id, separate from
            // the one the other two weights share.
            var textObject31 = new TextObject("{=adConfigOriginWeightArrow}");
            var adConfigLuoriWeight = ConfigManager.Instance.Config.LuoriWeight;
            yield return new ADNumericOptionData(textObject30, textObject31, adConfigLuoriWeight, false, 0.1f, 1f,
                x => { ConfigManager.Instance.Config.LuoriWeight = x; });
            var textObject32 = new TextObject("{=adConfigLuorijianStackAmount}Luorijian Stack Amount");
            var adConfigLuorijianStackAmount = ConfigManager.Instance.Config.LuorijianStackAmount;
            // Stack range is 20 to 500, half the ceiling of the Zhugejian stack.
            yield return new ADNumericOptionData(textObject32, textObject32, adConfigLuorijianStackAmount, true, 20,
                500, x => { ConfigManager.Instance.Config.LuorijianStackAmount = (int) x; });
            var textObject33 = new TextObject("{=adConfigLuoriThrustSpeed}Luori Thrust Speed");
            var adConfigLuoriThrustSpeed = ConfigManager.Instance.Config.LuoriThrustSpeed;
            // Thrust speed here spans 100 to 400, well above the 50 to 150 used by the melee
            // speeds.
            yield return new ADNumericOptionData(textObject33, textObject33, adConfigLuoriThrustSpeed, true, 100, 400,
                x => { ConfigManager.Instance.Config.LuoriThrustSpeed = (int) x; });
            var textObject34 = new TextObject("{=adConfigLuoriThrustDamage}Luori Thrust Damage");
            var adConfigLuoriThrustDamage = ConfigManager.Instance.Config.LuoriThrustDamage;
            yield return new ADNumericOptionData(textObject34, textObject34, adConfigLuoriThrustDamage, true, 80, 666,
                x => { ConfigManager.Instance.Config.LuoriThrustDamage = (int) x; });
            var textObject35 = new TextObject("{=adConfigLuoriMissileSpeed}Luori Missile Speed");
            var adConfigLuoriMissileSpeed = ConfigManager.Instance.Config.LuoriMissileSpeed;
            // Same 100 to 300 missile speed bounds as the Zhuge entry.
            yield return new ADNumericOptionData(textObject35, textObject35, adConfigLuoriMissileSpeed, true, 100, 300,
                x => { ConfigManager.Instance.Config.LuoriMissileSpeed = (int) x; });
            
            // Item count ranges from 1 to 100.
            var textObject36 = new TextObject("{=adConfigZiMuAmount}Zi Mu Knife Amount");
            var adConfigZiMuAmount = ConfigManager.Instance.Config.ZiMuAmount;
            // This setter casts to short, not int. With a maximum of 100 the value always fits,
            // and any fraction is still dropped, so 42.7 becomes 42.
            yield return new ADNumericOptionData(textObject36, textObject36, adConfigZiMuAmount, true, 1, 100,
                x => { ConfigManager.Instance.Config.ZiMuAmount = (short) x; });
        }
        /// <summary>
        /// Yields armour and related entries. Ruanjia and Jinsiruanjia each get four armour values.
        /// Xuelifei and Daoli each get five stats: weight, hit points, maneuver, charge damage and
        /// speed. Two separate body-armour values close the list. Head, arm and leg armour may drop
        /// to 0, while every body armour value has a floor of at least 20.
        /// </summary>
        public static IEnumerable<IOptionData> GetArmorOptionsList()
        {
            var textObject37 = new TextObject("{=adConfigRuanjiaHeadArmor}Ruanjia HeadArmor");
            var adConfigRuanjiaHeadArmor = ConfigManager.Instance.Config.RuanjiaHeadArmor;
            // A floor of 0 allows head armour to be removed entirely.
            yield return new ADNumericOptionData(textObject37, textObject37, adConfigRuanjiaHeadArmor, true, 0, 666,
                x => { ConfigManager.Instance.Config.RuanjiaHeadArmor = (int) x; });
            var textObject38 = new TextObject("{=adConfigRuanjiaBodyArmor}Ruanjia BodyArmor");
            var adConfigRuanjiaBodyArmor = ConfigManager.Instance.Config.RuanjiaBodyArmor;
            // Body armour cannot be set below 20 through this option.
            yield return new ADNumericOptionData(textObject38, textObject38, adConfigRuanjiaBodyArmor, true, 20, 666,
                x => { ConfigManager.Instance.Config.RuanjiaBodyArmor = (int) x; });
            var textObject39 = new TextObject("{=adConfigRuanjiaArmArmor}Ruanjia ArmArmor");
            var adConfigRuanjiaArmArmor = ConfigManager.Instance.Config.RuanjiaArmArmor;
            yield return new ADNumericOptionData(textObject39, textObject39, adConfigRuanjiaArmArmor, true, 0, 666,
                x => { ConfigManager.Instance.Config.RuanjiaArmArmor = (int) x; });
            var textObject40 = new TextObject("{=adConfigRuanjiaLegArmor}Ruanjia LegArmor");
            var adConfigRuanjiaLegArmor = ConfigManager.Instance.Config.RuanjiaLegArmor;
            yield return new ADNumericOptionData(textObject40, textObject40, adConfigRuanjiaLegArmor, true, 0, 666,
                x => { ConfigManager.Instance.Config.RuanjiaLegArmor = (int) x; });
            // Jinsiruanjia repeats the Ruanjia set with identical bounds: 0 for head, arm and leg,
            // 20 for body, and 666 for all four.
            var textObject41 = new TextObject("{=adConfigJinsiruanjiaHeadArmor}Jinsiruanjia HeadArmor");
            var adConfigJinsiruanjiaHeadArmor = ConfigManager.Instance.Config.JinsiruanjiaHeadArmor;
            yield return new ADNumericOptionData(textObject41, textObject41, adConfigJinsiruanjiaHeadArmor, true, 0, 666,
                x => { ConfigManager.Instance.Config.JinsiruanjiaHeadArmor = (int) x; });
            var textObject42 = new TextObject("{=adConfigJinsiruanjiaBodyArmor}Jinsiruanjia BodyArmor");
            var adConfigJinsiruanjiaBodyArmor = ConfigManager.Instance.Config.JinsiruanjiaBodyArmor;
            yield return new ADNumericOptionData(textObject42, textObject42, adConfigJinsiruanjiaBodyArmor, true, 20, 666,
                x => { ConfigManager.Instance.Config.JinsiruanjiaBodyArmor = (int) x; });
            var textObject43 = new TextObject("{=adConfigJinsiruanjiaArmArmor}Jinsiruanjia ArmArmor");
            var adConfigJinsiruanjiaArmArmor = ConfigManager.Instance.Config.JinsiruanjiaArmArmor;
            yield return new ADNumericOptionData(textObject43, textObject43, adConfigJinsiruanjiaArmArmor, true, 0, 666,
                x => { ConfigManager.Instance.Config.JinsiruanjiaArmArmor = (int) x; });
            var textObject44 = new TextObject("{=adConfigJinsiruanjiaLegArmor}Jinsiruanjia LegArmor");
            var adConfigJinsiruanjiaLegArmor = ConfigManager.Instance.Config.JinsiruanjiaLegArmor;
            yield return new ADNumericOptionData(textObject44, textObject44, adConfigJinsiruanjiaLegArmor, true, 0, 666,
                x => { ConfigManager.Instance.Config.JinsiruanjiaLegArmor = (int) x; });
            
            
            var textObject45 = new TextObject("{=adConfigXuelifeiWeight}Xuelifei Weight");
            var adConfigXuelifeiWeight = ConfigManager.Instance.Config.XuelifeiWeight;
            // Weight here is an integer from 300 to 500, unlike the 0.1 to 1 float weights in the
            // ranged list.
            yield return new ADNumericOptionData(textObject45, textObject45, adConfigXuelifeiWeight, true, 300, 500,
                x => { ConfigManager.Instance.Config.XuelifeiWeight = (int) x; });
            
            
            var textObject46 = new TextObject("{=adConfigXuelifeiHitPoints}Xuelifei HitPoints");
            // The hit point description comes from its own string id, which the Daoli hit points
            // entry below also uses.
            var textObject47 = new TextObject("{=adConfigOriginHitpPoints}Origin HitpPoints");
            var adConfigXuelifeiHitPoints = ConfigManager.Instance.Config.XuelifeiHitPoints;
            // Hit points run from 150 to 2000, the widest numeric span in this list.
            yield return new ADNumericOptionData(textObject46, textObject47, adConfigXuelifeiHitPoints, true, 150, 2000,
                x => { ConfigManager.Instance.Config.XuelifeiHitPoints = (int) x; });
            
            
            var textObject48 = new TextObject("{=adConfigXuelifeiManeuver}Xuelifei Maneuver");
            var adConfigXuelifeiManeuver = ConfigManager.Instance.Config.XuelifeiManeuver;
            // Maneuver ranges from 50 to 1000.
            yield return new ADNumericOptionData(textObject48, textObject48, adConfigXuelifeiManeuver, true, 50, 1000,
                x => { ConfigManager.Instance.Config.XuelifeiManeuver = (int) x; });
            
            
            var textObject49 = new TextObject("{=adConfigXuelifeiChargeDamage}Xuelifei ChargeDamage");
            var adConfigXuelifeiChargeDamage = ConfigManager.Instance.Config.XuelifeiChargeDamage;
            // Charge damage ranges from 10 to 500.
            yield return new ADNumericOptionData(textObject49, textObject49, adConfigXuelifeiChargeDamage, true, 10,
                500, x => { ConfigManager.Instance.Config.XuelifeiChargeDamage = (int) x; });
            
            
            var textObject50 = new TextObject("{=adConfigXuelifeiSpeed}Xuelifei Speed");
            var adConfigXuelifeiSpeed = ConfigManager.Instance.Config.XuelifeiSpeed;
            // Speed ranges from 30 to 150.
            yield return new ADNumericOptionData(textObject50, textObject50, adConfigXuelifeiSpeed, true, 30, 150,
                x => { ConfigManager.Instance.Config.XuelifeiSpeed = (int) x; });
            
            
            
            // Daoli repeats the five Xuelifei entries in the same order and with the same bounds.
            var textObject51 = new TextObject("{=adConfigDaoliWeight}Daoli Weight");
            var adConfigDaoliWeight = ConfigManager.Instance.Config.DaoliWeight;
            yield return new ADNumericOptionData(textObject51, textObject51, adConfigDaoliWeight, true, 300, 500,
                x => { ConfigManager.Instance.Config.DaoliWeight = (int) x; });
            
            
            var textObject52 = new TextObject("{=adConfigDaoliHitPoints}Daoli HitPoints");
            var textObject53 = new TextObject("{=adConfigOriginHitpPoints}Origin HitpPoints");
            var adConfigDaoliHitPoints = ConfigManager.Instance.Config.DaoliHitPoints;
            yield return new ADNumericOptionData(textObject52, textObject53, adConfigDaoliHitPoints, true, 150, 2000,
                x => { ConfigManager.Instance.Config.DaoliHitPoints = (int) x; });
            
            
            var textObject54 = new TextObject("{=adConfigDaoliManeuver}Daoli Maneuver");
            var adConfigDaoliManeuver = ConfigManager.Instance.Config.DaoliManeuver;
            yield return new ADNumericOptionData(textObject54, textObject54, adConfigDaoliManeuver, true, 50, 1000,
                x => { ConfigManager.Instance.Config.DaoliManeuver = (int) x; });
            
            
            var textObject55 = new TextObject("{=adConfigDaoliChargeDamage}Daoli ChargeDamage");
            var adConfigDaoliChargeDamage = ConfigManager.Instance.Config.DaoliChargeDamage;
            yield return new ADNumericOptionData(textObject55, textObject55, adConfigDaoliChargeDamage, true, 10, 500,
                x => { ConfigManager.Instance.Config.DaoliChargeDamage = (int) x; });
            
            
            var textObject56 = new TextObject("{=adConfigDaoliSpeed}Daoli Speed");
            var adConfigDaoliSpeed = ConfigManager.Instance.Config.DaoliSpeed;
            yield return new ADNumericOptionData(textObject56, textObject56, adConfigDaoliSpeed, true, 30, 150,
                x => { ConfigManager.Instance.Config.DaoliSpeed = (int) x; });
            
            
            // The string ids end in 1 and 2, but the config fields are HorceArmorBodyArmor and
            // HorceArmorBodyArmor1. The setter, not the id, shows which field an entry changes.
            var textObject57 = new TextObject("{=adConfigHorceArmorBodyArmor1}HorceArmor BodyArmor");
            var adConfigHorceArmorBodyArmor = ConfigManager.Instance.Config.HorceArmorBodyArmor;
            // Both body-armour entries share the 50 to 666 range.
            yield return new ADNumericOptionData(textObject57, textObject57, adConfigHorceArmorBodyArmor, true, 50, 666,
                x => { ConfigManager.Instance.Config.HorceArmorBodyArmor = (int) x; });
            var textObject58 = new TextObject("{=adConfigHorceArmorBodyArmor2}HorceArmor BodyArmor1");
            var adConfigHorceArmorBodyArmor1 = ConfigManager.Instance.Config.HorceArmorBodyArmor1;
            yield return new ADNumericOptionData(textObject58, textObject58, adConfigHorceArmorBodyArmor1, true, 50,
                666, x => { ConfigManager.Instance.Config.HorceArmorBodyArmor1 = (int) x; });
            
        }
        
        /// <summary>
        /// Yields the general settings: one float rate, several integer cooldowns, reward amounts
        /// and a difficulty level, and a group of on/off switches. The switches include three
        /// gender toggles whose labels name a troop through a placeholder. Every boolean entry uses
        /// the 1f/0f convention shown in the ranged list.
        /// </summary>
        public static IEnumerable<IOptionData> GetCommonOptionsList()
        {
            var textObject59 = new TextObject("{=adConfigBloodRate}Blood Resume");
            // Unlike every other label, this text has no {=id} part, only a braced placeholder.
            // What it shows therefore depends on a text variable of that name, and nothing in this
            // method sets one.
            var textObject60 = new TextObject("{strHealCalculate}");
            var adConfigBloodRate = ConfigManager.Instance.Config.BloodResume;
            // Stored as a raw float between 0 and 1, so 0.25 stays 0.25.
            yield return new ADNumericOptionData(textObject59, textObject60, adConfigBloodRate, false, 0f, 1f, x => { ConfigManager.Instance.Config.BloodResume = x; });
            var textObject61 = new TextObject("{=adConfigRebuildCooldown}Rebuild Cooldown");
            var adConfigRebuildCooldown = ConfigManager.Instance.Config.RebuildCooldown;
            // A cooldown of 0 to 150, where 0 is an allowed value.
            yield return new ADNumericOptionData(textObject61, textObject61, adConfigRebuildCooldown, true, 0, 150,
                x => { ConfigManager.Instance.Config.RebuildCooldown = (int) x; });
            var textObject62 = new TextObject("{=adConfigHelpPoorCooldown}Donate Cooldown");
            var adConfigHelpPoorCooldown = ConfigManager.Instance.Config.DonateCooldown;
            // The name BloodResume has a matching field, but this entry's local and string id say
            // HelpPoor while the field it writes is DonateCooldown. The bounds match the rebuild
            // cooldown.
            yield return new ADNumericOptionData(textObject62, textObject62, adConfigHelpPoorCooldown, true, 0, 150,
                x => { ConfigManager.Instance.Config.DonateCooldown = (int) x; });
            var textObject63 = new TextObject("{=adConfigAddMoneyToLord}Add Money To Lord");
            var adConfigAddMoneyToLord = ConfigManager.Instance.Config.AddMoneyToLord;
            // A narrow 0 to 10 range. A slider value of 7.8 stores 7.
            yield return new ADNumericOptionData(textObject63, textObject63, adConfigAddMoneyToLord,
                true, 0,
                10, x => { ConfigManager.Instance.Config.AddMoneyToLord = (int) x; });
            
            
            var textObject64 = new TextObject("{=adConfigAddXpToLord}Add Xp To Lord");
            var adConfigAddXpToLord = ConfigManager.Instance.Config.AddXpToLord;
            // Ranges from 0 to 30000, and truncation drops only the fraction.
            yield return new ADNumericOptionData(textObject64, textObject64, adConfigAddXpToLord, true,
                0,
                30000, x => { ConfigManager.Instance.Config.AddXpToLord = (int) x; });
            
            var textObject65 = new TextObject("{=adConfigHasChildrenLimit}Has Children Limit");
            // Same bool-to-float conversion, with the setter storing true only for exactly 1f.
            var adConfigHasChildrenLimit = ConfigManager.Instance.Config.HasChildrenLimit ? 1f : 0f;
            yield return new ADBooleanOptionData(textObject65, textObject65, adConfigHasChildrenLimit,
                x => { ConfigManager.Instance.Config.HasChildrenLimit = x == 1f; });
            
            var textObject66 = new TextObject("{=adConfigFakeTournamaent}Fake Tournamaent");
            var adConfigFakeTournamaent = ConfigManager.Instance.Config.FakeTournamaent ? 1f : 0f;
            // The lambda has a block body, but it behaves like the single-expression setters: true
            // only for exactly 1f.
            yield return new ADBooleanOptionData(textObject66, textObject66, adConfigFakeTournamaent, x =>
            {
                ConfigManager.Instance.Config.FakeTournamaent = x == 1f;
            });
            // The label has only a string id and no inline text, and the same object is passed as
            // both name and description.
            var textObject67 = new TextObject("{=adConfigTrainCooldown}");
            var adConfigTrainCooldown = ConfigManager.Instance.Config.TrainCooldown;
            // Train cooldown may go up to 200, above the 150 cap of the other cooldowns.
            yield return new ADNumericOptionData(textObject67, textObject67, adConfigTrainCooldown, true, 0,
                200, x => { ConfigManager.Instance.Config.TrainCooldown = (int) x; });
            
            var textObject68 = new TextObject("{=adConfigUpgradeDifficulty}Upgrade Difficulty");
            var adConfigUpgradeDifficulty = ConfigManager.Instance.Config.UpgradeDifficulty;
            // The minimum is 1, not 0, so difficulty cannot be set to zero here.
            yield return new ADNumericOptionData(textObject68, textObject68, adConfigUpgradeDifficulty, true, 1,
                10, x => { ConfigManager.Instance.Config.UpgradeDifficulty = (int) x; });
            
            // Another exact-1f boolean switch.
            var textObject69 = new TextObject("{=adConfigAutoUpgrade}Auto Upgrade");
            var adConfigAutoUpgrade = ConfigManager.Instance.Config.AutoUpgrade ? 1f : 0f;
            yield return new ADBooleanOptionData(textObject69, textObject69, adConfigAutoUpgrade,
                x => { ConfigManager.Instance.Config.AutoUpgrade = x == 1f; });
            // The label embeds a placeholder that TextObject fills from a text variable when the
            // text is shown. Nothing in this method sets that variable.
            var textObject70 = new TextObject("{=adConfigTroopGender}{AD_DIY_Troop_Name} is Female");
            var adConfigTroopGender = ConfigManager.Instance.Config.TroopGender ? 1f : 0f;
            yield return new ADBooleanOptionData(textObject70, textObject70, adConfigTroopGender,
                x => { ConfigManager.Instance.Config.TroopGender = x == 1f; });
            
            // The second gender entry writes TroopGender2, while its id ends in 1 and its
            // placeholder in _1. The third entry writes TroopGender3, with id and placeholder
            // ending in 2. Match each switch to its field through the setter.
            var textObject71 = new TextObject("{=adConfigTroopGender1}{AD_DIY_Troop_Name_1} is Female");
            var adConfigTroopGender11 = ConfigManager.Instance.Config.TroopGender2 ? 1f : 0f;
            yield return new ADBooleanOptionData(textObject71, textObject71, adConfigTroopGender11,
                x => { ConfigManager.Instance.Config.TroopGender2 = x == 1f; });
            
            // No local named textObject72 exists; the numbering of the locals has no effect on the
            // entries produced.
            var textObject73 = new TextObject("{=adConfigTroopGender2}{AD_DIY_Troop_Name_2} is Female");
            var adConfigTroopGender12 = ConfigManager.Instance.Config.TroopGender3 ? 1f : 0f;
            yield return new ADBooleanOptionData(textObject73, textObject73, adConfigTroopGender12,
                x => { ConfigManager.Instance.Config.TroopGender3 = x == 1f; });
        }
    }
}
