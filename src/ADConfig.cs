/*
 * Reads, writes and applies user overrides for items defined in spitems.xml. Seven static tables
 * hold one row per setting: a config key, the XML attribute or object property it targets, and a
 * value that stays empty until set. LoadCustomConfig parses config.cfg, stores recognized values
 * in column 2 of those tables and keeps unrecognized keys in CustomConfig. ApplyCustomConfig must
 * run after that, once Game.Current exists, to push the non-empty values onto the loaded items.
 * WriteCustomConfig edits config.cfg in place, either replacing an existing key's value or
 * appending a new key=value line.
 */
using System;
using TaleWorlds.Core;
using TaleWorlds.Library;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace ArmsDealer 
{
    public class ADConfig 
    {
        public string ConfigPath;
        /// <summary>
        /// Holds keys from config.cfg that match no table row, with key and value trimmed;
        /// Dictionary.Add throws ArgumentException if the same unmatched key appears twice in the
        /// file or LoadCustomConfig runs twice on one instance.
        /// </summary>
        public Dictionary<string, string> CustomConfig = new Dictionary<string, string>();

        /// <summary>
        /// The tables are referenced here, not copied, so values that LoadCustomConfig writes land
        /// in the static arrays shared by every ADConfig. ApplyCustomConfig pairs the n-th table
        /// with the n-th attributed node in spitems.xml, so this order must follow the item order
        /// in that file.
        /// </summary>
        string[][,] ConfigCollection = new string[][,]{ZhuGeNu, ZhuGeNuJian, JinSiRuanJia, TuZhiZhaDan, MoDao, ChengYing, TuLong};

        public ADConfig() 
        {
            // Both WriteCustomConfig and LoadCustomConfig read this path under the game's base
            // folder.
            ConfigPath = Path.Combine(BasePath.Name, "Modules", "ArmsDealer", "ModuleData", "config.cfg");
        }

        /// <summary>
        /// Scans the file byte by byte and collects the current key's bytes in str until an '='
        /// arrives, then compares the trimmed text with configuration. On a match the rest of that
        /// line is replaced. If end of file comes first, configuration=configvalue is appended
        /// there. Text after '//' up to the line end is skipped, so a key inside a comment is never
        /// matched.
        /// </summary>
        public void WriteCustomConfig(string configuration, string configvalue) 
        {
            using (FileStream configFile = new FileStream(ConfigPath, FileMode.OpenOrCreate, FileAccess.ReadWrite)) 
            {
                List<byte> str = new List<byte>();
                // Set true by a line break and false after an '=' whose key did not match; at end
                // of file it decides whether a CRLF must come before the appended line. A new
                // empty file leaves it false, so the appended entry starts after a CRLF.
                bool lineClear = false;
                while (true) 
                {
                    int chr;
                    chr = configFile.ReadByte();

                    //if "config="
                    if (chr == '=') 
                    {
                        // The key bytes are decoded as ASCII and trimmed, so " a " before '='
                        // matches configuration "a"; the comparison is case-sensitive.
                        if (Encoding.ASCII.GetString(str.ToArray()).Trim() == configuration) 
                        {
                            SubModule.log.WriteLog("rewriting existing configuration: " + configuration + " = " + configvalue);
                            // The position is now just after '=', which is where the new value
                            // starts.
                            int posttion = (int)configFile.Position;
                            int otherPartPosistion = 0;
                            int fileSize;
                            byte[] newValueBytes = Encoding.UTF8.GetBytes(configvalue);
                            byte[] otherPartBytes;
                            
                            int tempByte;
                            bool endLine = false;

                            // Skips the old value up to and including '\n'; a '\r' before it is
                            // consumed too and is replaced by the CRLF written below.
                            while ((tempByte = configFile.ReadByte()) != -1) 
                            {
                                if (tempByte == '\n') 
                                {
                                    endLine = true;
                                    break;
                                }
                            }
                            if (endLine) 
                            {
                                // Example: with file "a=1\r\nb=2\r\n" and
                                // WriteCustomConfig("a","7"), the value starts at 2 and the tail
                                // "b=2\r\n" starts at 5 and is 5 bytes long. Writing "7", CRLF and
                                // the tail ends at 10, giving "a=7\r\nb=2\r\n".
                                otherPartPosistion = (int)configFile.Position;
                                fileSize = (int)configFile.Length - otherPartPosistion;

                                otherPartBytes = new byte[fileSize];
                                // The tail is buffered before any write because a longer new value
                                // would otherwise overwrite it.
                                configFile.Read(otherPartBytes, 0, fileSize);
                                configFile.Position = posttion;

                                configFile.Write(newValueBytes, 0, newValueBytes.Length);
                                configFile.Write(new byte[] { 13, 10 }, 0, 2);
                                configFile.Write(otherPartBytes, 0, fileSize);
                            }
                            else 
                            {
                                // The matched key is on the last line, so the value is written
                                // with no line break after it.
                                configFile.Position = posttion;
                                configFile.Write(newValueBytes, 0, newValueBytes.Length);
                            }
                            // Truncating at the write position drops leftover bytes when the new
                            // value is shorter than the old one.
                            configFile.SetLength(configFile.Position);
                            break;
                        }
                        else 
                        {
                            // After the '=' of a non-matching key, the value bytes start a fresh
                            // buffer, which the next line break clears.
                            str.Clear();
                            lineClear = false;
                        }
                        
                    }
                    else 
                    {
                        //read the config into String and detect the comments
                        if (chr == '\r' || chr == '\n') 
                        {
                            // Line breaks are never added to str, so a compared key carries no
                            // '\r' or '\n'.
                            str.Clear();
                            lineClear = true;
                            continue;
                        }
                        //detect comments
                        else if (chr == '/' && str.Count > 0 && str.Last() == '/') 
                        {
                            // skip the rest of the commented line
                            while ((chr = configFile.ReadByte()) != -1 && chr != '\n') { }
                            // If the comment ran to end of file, chr is -1 and lineClear is false
                            // here; the next ReadByte returns -1 again and reaches the append
                            // branch, which writes a CRLF first.
                            str.Clear();
                            lineClear = chr == '\n';
                            continue;
                        }
                        //end of text
                        else if (chr == -1) 
                        {
                            if (!lineClear) 
                            {
                                configFile.Write(new byte[] { 13, 10 }, 0, 2);//turn to next line to write a config
                            }
                            // The entry goes at the current position, the file end, with no
                            // trailing line break. A later append to this file starts with a CRLF,
                            // because reading the last line's '=' leaves lineClear false.
                            var tempkey = Encoding.UTF8.GetBytes(configuration);
                            var keyValue = Encoding.UTF8.GetBytes(configvalue);
                            configFile.Write(tempkey, 0, tempkey.Length);
                            configFile.WriteByte((byte)'=');
                            configFile.Write(keyValue, 0, keyValue.Length);
                            SubModule.log.WriteLog("writing new configuration: " + configuration + " = " + configvalue);
                            break;
                        }
                    }
                    // Every other byte is buffered for the next key comparison, including spaces
                    // and the first '/' of a possible comment.
                    str.Add((byte)chr);
                }
                configFile.Close();
            }
        }

        /// <summary>
        /// Returns quietly when config.cfg is missing, which leaves every table value empty so
        /// ApplyCustomConfig changes nothing. Otherwise each line has its '//' tail removed and is
        /// split on '='.
        /// </summary>
        public void LoadCustomConfig() 
        {
            if (!File.Exists(ConfigPath)) 
            {
                return;
            }
            SubModule.log.WriteLog("Loading custom config");

            using (StreamReader str = new StreamReader(ConfigPath, Encoding.Default)) 
            {
                string line;
                int lineIndex = 0;
                while ((line = str.ReadLine()) != null) 
                {
                    lineIndex++;
                    line = line.Replace("\n", "");
                    line = line.Replace("\r", "");
                    if (line.IndexOf("//") != -1) 
                    {
                        line = line.Replace(line.Substring(line.IndexOf("//")), ""); //delete comments
                    }
                    if (line == "")
                        continue;

                    // Only the first two pieces are used, so "a=b=c" gives key "a" and value "b".
                    // A line without '=' is logged with its 1-based index and skipped.
                    string[] key_value = line.Split('=');
                    if (key_value.Length < 2) 
                    {
                        SubModule.log.WriteLog("length of strArray is less than 2. line index:" + lineIndex);
                        continue;
                    }
                    var key = key_value[0].Trim();
                    var value = key_value[1].Trim();
                    SubModule.log.WriteLog("reading line " + key + " = " + value);

                    bool found = false;
                    // The search stops at the first row whose column 0 equals the key. If the key
                    // appears again later in the file, that later value overwrites column 2.
                    foreach (var config in ConfigCollection) 
                    {
                        for (int i = 0; i < config.GetLength(0); i++) 
                        {
                            if (key == config[i, 0]) 
                            {
                                config[i, 2] = value;
                                SubModule.log.WriteLog(string.Format("reading property: {0}, value = {1}", key, value));
                                found = true;
                                break;
                            }
                        }
                        if (found)
                            break;
                    }
                    if (found)
                        continue;
                    SubModule.log.WriteLog("custom config found:" + key + " = " + value);
                    CustomConfig.Add(key, value);
                }
                str.Close();
            }

        }

        /// <summary>
        /// Walks the children of the second top-level node of spitems.xml and pairs them in order
        /// with ConfigCollection: the first node with attributes gets ZhuGeNu, the next
        /// ZhuGeNuJian, and so on. It returns once all seven tables are used. CraftedItem nodes are
        /// changed on the live ItemObject through reflection. Other nodes are edited in the XML and
        /// then deserialized again into their ItemObject.
        /// </summary>
        public void ApplyCustomConfig() 
        {
            int configNum = 0;
            SubModule.log.WriteLog("Applying custom config");
            var SpItemsXml = Game.Current.ObjectManager.LoadXMLFromFileSkipValidation(BasePath.Name + "Modules/ArmsDealer/ModuleData/spitems.xml", BasePath.Name + "Modules/ArmsDealer/ModuleData/spitems.xsd");
            foreach (XmlNode node in SpItemsXml.ChildNodes[1].ChildNodes) 
            {
                XmlAttributeCollection attributes = node.Attributes;
                // Comment and text nodes have no attribute collection, so they are skipped without
                // using up a table.
                if (attributes == null) 
                    continue;
                
				// Every element that reaches this point needs an id attribute; the same id is used
				// below to look up the ItemObject.
				string attr = attributes["id"].InnerText;
				SubModule.log.WriteLog("handling attributes[\"id\"]:" + attr);
				if (configNum >= ConfigCollection.Length) 
                    return;

				string[,] configSub = ConfigCollection[configNum++];

				for (int i = 0; i < configSub.GetLength(0); i++) 
                {
					// An empty value means the setting was never loaded, so the row leaves the
					// item unchanged.
					if (configSub[i, 2] == "") 
                    {
						continue;
					}

					if (node.Name == "CraftedItem") //for crafted items
					{
						if (configSub[i, 0].IndexOf("scalefactor") != -1) 
                        {
                            // The piece type is the text after the last '_':
                            // "modao_scalefactor_Blade" gives "Blade". It is parsed into
                            // CraftingPiece.PieceTypes and used as the index into UsedPieces;
                            // Enum.Parse throws if the suffix is not a member name.
                            string name = configSub[i, 0].Substring(configSub[i, 0].LastIndexOf("_") + 1);
							CraftingPiece.PieceTypes mType = (CraftingPiece.PieceTypes)Enum.Parse(typeof(CraftingPiece.PieceTypes), name);
                            var pieces = Game.Current.ObjectManager.GetObject<ItemObject>(attr).WeaponDesign.UsedPieces;
							SubModule.log.WriteLog(string.Format("Attribute[\"{0}:scale_factor\"].Value is changed from {1} to {2} ", name, pieces[(int)mType].ScaleFactor.ToString(), configSub[i, 2]));

                            // The value must be an integer string; otherwise int.Parse throws
                            // FormatException and the remaining settings are not applied.
                            pieces[(int)mType].SetScale(int.Parse(configSub[i, 2]));
						}
						else 
                        {
                            // Stat rows write the property named in column 1, such as
                            // ThrustDamage, as an int on the first entry of the private
                            // _weaponList.
                            WeaponComponentData weaponComponent = Game.Current.ObjectManager.GetObject<ItemObject>(attr).WeaponComponent.GetPrivateField<List<WeaponComponentData>>("_weaponList")[0];
							SubModule.log.WriteLog(string.Format("Attribute[\"{0}\"].Value is changed from {1} to {2} ", configSub[i, 1], weaponComponent.GetPrivateProperty<int>(configSub[i, 1]).ToString(), configSub[i, 2]));
                            weaponComponent.SetPrivateProperty(configSub[i, 1], int.Parse(configSub[i, 2]));
						}
					}
					else //for other items
					{
                        XmlAttributeCollection attrs = attributes;
						// Looks for the attribute on the item element first, then among the
						// children of its first child; if several children have it, the last one
						// wins.
						XmlNode attrValue = attributes.GetNamedItem(configSub[i, 1]);
                        if (attrValue == null) 
                        {
                            foreach (XmlNode childNodes in node.FirstChild.ChildNodes) 
                            {
                                if (childNodes.Attributes.GetNamedItem(configSub[i, 1]) != null) 
                                {
                                    attrs = childNodes.Attributes;
                                }
                            }
                            // If the attribute is found nowhere, break leaves the row loop, so the
                            // remaining rows of this table are not applied to this node.
                            if (attrs == attributes) 
                                break;
                        }

                        SubModule.log.WriteLog(string.Format("Attribute[\"{0}\"].Value is changed from {1} to {2} ", configSub[i, 1], attrs[configSub[i, 1]].Value, configSub[i, 2]));
                        // Only the in-memory XML node changes; the file on disk is not rewritten.
                        attrs[configSub[i, 1]].Value = configSub[i, 2];
					}
				}
				// Deserializing the edited node again makes the XML changes take effect on the
				// registered ItemObject. CraftedItem objects were changed directly and are not
				// reloaded.
				if (node.Name == "Item") 
                {
					((MBObjectBase)Game.Current.ObjectManager.GetObject<ItemObject>(attr)).Deserialize(Game.Current.ObjectManager, node);
				}
            }
        }

        /// <summary>
        /// Each row is {config key, target attribute or property name, value}. Column 2 starts
        /// empty, meaning no change, and LoadCustomConfig fills it.
        /// </summary>
        public static string[,] ZhuGeNu = new string[,]{
            {"zhugenu_weight", "weight", ""},
            {"zhugenu_maxammo", "ammo_limit", ""},
            {"zhugenu_speed", "missile_speed", ""},
            {"zhugenu_accuracy", "accuracy", ""},
            {"zhugenu_damage", "thrust_damage", ""},
            {"zhugenu_difficulty", "difficulty", ""}
        };

        public static string[,] ZhuGeNuJian = new string[,]{
            {"zhugenujian_weight", "weight", ""},
			{"zhugenujian_amount", "stack_amount", ""}
        };

        public static string[,] JinSiRuanJia = new string[,]{
            {"jinsiruanjia_weight", "weight", ""},
            {"jinsiruanjia_amhead", "head_armor", ""},
            {"jinsiruanjia_ambody", "body_armor", ""},
            {"jinsiruanjia_amleg", "leg_armor", ""},
            {"jinsiruanjia_amarm", "arm_armor", ""}
        };

        /// <summary>
        /// The four scalefactor rows all target scale_factor, and each key's suffix after the last
        /// '_' must be a CraftingPiece.PieceTypes name. The other rows name WeaponComponentData
        /// properties that are set through reflection.
        /// </summary>
        public static string[,] MoDao = new string[,]{
            {"modao_scalefactor_Blade", "scale_factor", ""},
            {"modao_scalefactor_Guard", "scale_factor", ""},
            {"modao_scalefactor_Handle", "scale_factor", ""},
            {"modao_scalefactor_Pommel", "scale_factor", ""},
            {"modao_dmgaddition_thrust", "ThrustDamage", ""},
            {"modao_dmgaddition_swing", "SwingDamage", ""},
            {"modao_speed_thrust", "ThrustSpeed", ""},
            {"modao_speed_swing", "SwingSpeed", ""}
        };

        public static string[,] ChengYing = new string[,]{
            {"chengying_scalefactor_Blade", "scale_factor", ""},
            {"chengying_scalefactor_Guard", "scale_factor", ""},
            {"chengying_scalefactor_Handle", "scale_factor", ""},
            {"chengying_scalefactor_Pommel", "scale_factor", ""},
            {"chengying_dmgaddition_thrust", "ThrustDamage", ""},
            {"chengying_dmgaddition_swing", "SwingDamage", ""},
            {"chengying_speed_thrust", "ThrustSpeed", ""},
            {"chengying_speed_swing", "SwingSpeed", ""}
        };
        
        public static string[,] TuLong = new string[,]{
            {"tulong_scalefactor_Blade", "scale_factor", ""},
            {"tulong_scalefactor_Guard", "scale_factor", ""},
            {"tulong_scalefactor_Handle", "scale_factor", ""},
            {"tulong_scalefactor_Pommel", "scale_factor", ""},
            {"tulong_dmgaddition_thrust", "ThrustDamage", ""},
            {"tulong_dmgaddition_swing", "SwingDamage", ""},
            {"tulong_speed_thrust", "ThrustSpeed", ""},
            {"tulong_speed_swing", "SwingSpeed", ""}
        };

        /// <summary>
        /// Declared last but listed fourth in ConfigCollection, so it pairs with the fourth
        /// attributed node of spitems.xml.
        /// </summary>
        public static string[,] TuZhiZhaDan = new string[,]{
            {"TuZhiZhaDan_weight", "weight", ""},
			{"TuZhiZhaDan_amount", "stack_amount", ""},
			{"TuZhiZhaDan_speed_missile", "missile_speed", ""},
			{"TuZhiZhaDan_speed_thrust", "thrust_speed", ""},
			{"TuZhiZhaDan_damage_thrust", "thrust_damage", ""}
        };

    }
}
