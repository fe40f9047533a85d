/*
 * Static helpers for the mod: versioned binary save files, XML export, a text tooltip of an
 * agent's level, health and combat skills, an appending error log, and setting the leave-key text
 * variable. Binary files start with one version byte, which DeserializeFromBin compares with
 * saveVersionNumber; a mismatch deletes the file and returns a fresh default instance instead.
 * IOExceptions in the binary helpers are logged through ConfigManager, while hint and log failures
 * end in a placeholder string or an on-screen message.
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Localization;
using TaleWorlds.Core;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;

namespace ArmsDealer.Utils
{
    public static class Helper
    {
        
        /// <summary>
        /// One formatter instance is shared by every binary save and load call in the class.
        /// </summary>
        private static BinaryFormatter binaryFormatter = new BinaryFormatter();
        
        // 20241210 add Save Version Number
        private static int saveVersionNumber = 3;
        

        /// <summary>
        /// Extension method that serializes by the runtime type of the value rather than T, so a
        /// derived instance writes its own members; nothing is caught here, so exceptions reach the
        /// caller.
        /// </summary>
        public static void SerializeObject<T>(this T toSerialize, String filename)
        {
            var xmlSerializer = new XmlSerializer(toSerialize.GetType());
           
            TextWriter textWriter = new StreamWriter(filename);
            xmlSerializer.Serialize(textWriter, toSerialize);
            textWriter.Close();
        }

        /// <summary>
        /// Builds a multi-line string of level, current and maximum health, and eight skill values,
        /// each line ending in a newline. Any exception, for instance when the agent's character is
        /// not a CharacterObject so troop is null, returns the literal "error".
        /// </summary>
        public static String GetHint(Agent agent)
        {
            try
            {
                CharacterObject troop = (agent.Character as CharacterObject);
                return new TextObject("{=ad_character_level}Level: ")?.ToString() + troop.Level.ToString() + "\n" +
                        new TextObject("{=ad_character_health}Health: ")?.ToString() + agent.Health.ToString() + "/" + agent.HealthLimit.ToString() + "\n" +
                        new TextObject("{=ad_skill_one_handed}One-Handed: ")?.ToString() + troop.GetSkillValue(DefaultSkills.OneHanded).ToString() + "\n" +
                        new TextObject("{=ad_skill_two_handed}Two-Handed: ")?.ToString() + troop.GetSkillValue(DefaultSkills.TwoHanded).ToString() + "\n" +
                        new TextObject("{=ad_skill_polearm}Polearm: ")?.ToString() + troop.GetSkillValue(DefaultSkills.Polearm).ToString() + "\n" +
                        new TextObject("{=ad_skill_bow}Bow: ")?.ToString() + troop.GetSkillValue(DefaultSkills.Bow).ToString() + "\n" +
                        new TextObject("{=ad_skill_crossbow}Crossbow: ")?.ToString() + troop.GetSkillValue(DefaultSkills.Crossbow).ToString() + "\n" +
                        new TextObject("{=ad_skill_throwing}Throwing: ")?.ToString() + troop.GetSkillValue(DefaultSkills.Throwing).ToString() + "\n" +
                        new TextObject("{=ad_skill_riding}Riding: ")?.ToString() + troop.GetSkillValue(DefaultSkills.Riding).ToString() + "\n" +
                        new TextObject("{=ad_skill_athletics}Athletics: ")?.ToString() + troop.GetSkillValue(DefaultSkills.Athletics).ToString() + "\n";
            }
            catch (Exception)
            {
                return "error";
            }
        }



        /// <summary>
        /// Creates the target folder first, then writes the version byte followed by the formatter
        /// payload; FileMode.Create truncates an existing file. Only IOException is caught and
        /// logged, so other failures reach the caller. The generic parameter named Object hides
        /// System.Object inside the method.
        /// </summary>
        public static void SerializeToBin<Object>(Object dictionary, String filename)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filename));
                FileStream file = new FileStream(filename, FileMode.Create);
                using (file)
                {
                    // Load reads this byte back before deserializing, so the write order must
                    // match.
                    file.WriteByte(Convert.ToByte(saveVersionNumber));
                    binaryFormatter.Serialize(file, dictionary);
                }
                file.Close();
            }
            catch (IOException ioe)
            {
                ConfigManager.Instance.WriteErrorLogEntry("Could not serialize object: " + ioe);
            }
        }

        /// <summary>
        /// Starts from a new default instance so callers get an object even when the file is
        /// missing or outdated; a missing file raises FileNotFoundException, an IOException, which
        /// is logged and the default returned.
        /// </summary>
        public static Object DeserializeFromBin<Object>(String filename) where Object : new()
        {
            Object result = CreateInstance<Object>();
            try
            {
                FileStream file = new FileStream(filename, FileMode.Open);
                //  20241210 先检测当前存档版本是否升级，版本不相等就清空配置文件，然后重新生成
                FileInfo fileName = new FileInfo(filename);
                using (file)
                {
                    
                    // ReadByte returns -1 on an empty file, which never equals the version, so an
                    // empty file is treated as outdated and deleted.
                    int readNumber = file.ReadByte();
                    //  20241210 先检测当前存档版本是否升级
                    if (saveVersionNumber == readNumber)
                    {
                        // Reads the payload from the stream position just past the version byte.
                        result = (Object)binaryFormatter.Deserialize(file);
                        file.Close();
                        
                    }
                    else {
                        // The stream is closed before Delete so the file is not held open while it
                        // is removed.
                        file.Close();
                        fileName.Delete();
                        InformationManager.DisplayMessage(new InformationMessage("ArmsDealer: Your garrison settings had to be reset because of an update. Please make sure to reconfigurate the settings for your garrisons", Color.FromUint(0xd40e00)));
                    }
                    
                   
                }

                
            }
            catch (IOException ioe)
            {
                ConfigManager.Instance.WriteErrorLogEntry("Could not deserialize object: " + ioe);
            }



            return result;
        }
        /// <summary>
        /// Appends to filePath, creating it if absent; any failure is shown in-game instead of
        /// thrown.
        /// </summary>
        public static void WriteErrorLog(string error, string filePath)
        {
            try
            {
                using (StreamWriter sw = File.AppendText(filePath))
                {
                    LogEntry(error, sw);
                }
            }
            catch (Exception ex)
            {
                InformationManager.DisplayMessage(new InformationMessage($"ArmsDealer: Could not print error log." + ex));
            }
        }
        /// <summary>
        /// Each entry is a header with local time and date, the message after " &gt;&gt; ", and a
        /// dashed separator line.
        /// </summary>
        private static void LogEntry(string logMessage, TextWriter w)
        {
            w.Write("\r\nNew Log Entry: ");
            w.WriteLine($"{DateTime.Now.ToLongTimeString()} {DateTime.Now.ToLongDateString()}");
            w.WriteLine($" >> {logMessage}");
            w.WriteLine("-------------------------------");
        }

        /// <summary>
        /// Same result as new T() but through reflection; the new() constraint guarantees a public
        /// parameterless constructor.
        /// </summary>
        public static Object CreateInstance<Object>() where Object : new()
        {
            return (Object)Activator.CreateInstance(typeof(Object));
        }

        public static void SetLeaveKey()
        {
            GameTextManager gameTextMgr = Game.Current.GameTextManager;
            // Takes the key at index 4 of the "Generic" category's registered keys and stores its
            // hotkey text as leave_key. If that category is missing, the null-conditional passes
            // null as the key ID; the index needs at least five registered keys.
            TextObject leaveKey = gameTextMgr.GetHotKeyGameTextFromKeyID(HotKeyManager.GetAllCategories().FirstOrDefault((GameKeyContext r) => r.GameKeyCategoryId == "Generic")?.RegisteredGameKeys[4].KeyboardKey.ToString());
            GameTexts.SetVariable("leave_key", leaveKey);
        }
    }
}
