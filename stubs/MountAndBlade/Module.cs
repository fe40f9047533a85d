// Stand-in for the game's launcher (TaleWorlds.MountAndBlade), not the game's code: it loads the
// modules and makes the game's calls to them in the game's order, so that a host or a test can play.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.Engine.Screens;
using TaleWorlds.Library;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.MountAndBlade
{
    public class Module
    {
        public static Module CurrentModule { get; private set; }

        public List<MBSubModuleBase> SubModules { get; } = new List<MBSubModuleBase>();

        /// <summary>The modules' XML data files (ModuleData/*.xml), in the order SubModule.xml lists them.</summary>
        public List<string> ModuleDataFiles { get; } = new List<string>();

        private readonly Dictionary<string, Dictionary<string, object>> _save = new Dictionary<string, Dictionary<string, object>>();

        /// <summary>
        /// Reads every Modules/*/SubModule.xml under BasePath.Name, creates each submodule class from
        /// its DLL and calls OnSubModuleLoad, then shows the main menu (OnBeforeInitialModuleScreenSetAsRoot).
        /// </summary>
        public static Module Load()
        {
            CurrentModule = new Module();
            foreach (string manifest in Directory.GetFiles(Path.Combine(BasePath.Name, "Modules"), "SubModule.xml", SearchOption.AllDirectories))
            {
                CurrentModule.LoadManifest(manifest);
            }
            foreach (MBSubModuleBase subModule in CurrentModule.SubModules)
            {
                subModule.OnSubModuleLoad();
            }
            foreach (MBSubModuleBase subModule in CurrentModule.SubModules)
            {
                subModule.OnBeforeInitialModuleScreenSetAsRoot();
            }
            return CurrentModule;
        }

        private void LoadManifest(string manifest)
        {
            XmlDocument document = new XmlDocument();
            document.Load(manifest);
            string moduleFolder = Path.GetDirectoryName(manifest);
            foreach (XmlElement subModule in document.GetElementsByTagName("SubModule"))
            {
                string dllName = ((XmlElement)subModule.GetElementsByTagName("DLLName")[0]).GetAttribute("value");
                string typeName = ((XmlElement)subModule.GetElementsByTagName("SubModuleClassType")[0]).GetAttribute("value");
                string assemblyName = Path.GetFileNameWithoutExtension(dllName);
                Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName)
                    ?? Assembly.LoadFrom(Path.Combine(BasePath.Name, dllName));
                SubModules.Add((MBSubModuleBase)Activator.CreateInstance(assembly.GetType(typeName, true)));
            }
            foreach (XmlElement xmlName in document.GetElementsByTagName("XmlName"))
            {
                ModuleDataFiles.Add(Path.Combine(moduleFolder, "ModuleData", xmlName.GetAttribute("path") + ".xml"));
            }
        }

        /// <summary>A new campaign: the game starts, the world is made, the modules add their
        /// behaviours, the behaviours register their events, then the session is launched on the map.</summary>
        public void StartNewCampaign()
        {
            // The campaign's calendar starts a year in, not at hour zero.
            CampaignTime.CurrentHours = 24 * 7 * 52;
            CampaignGameStarter starter = StartGame(Campaign.GameLoadingType.NewCampaign);
            WorldLoader.LoadNewWorld(ModuleDataFiles);
            foreach (MBSubModuleBase subModule in SubModules)
            {
                subModule.OnCampaignStart(Game.Current, starter);
            }
            RegisterEvents(starter);
            CampaignEvents.OnNewGameCreatedEvent3.Invoke();
            LaunchSession(starter);
        }

        /// <summary>Every behaviour writes its values under its own name, as the game's save does.</summary>
        public void SaveGame()
        {
            _save.Clear();
            foreach (CampaignBehaviorBase behavior in Campaign.Current.CampaignGameStarter.CampaignBehaviors)
            {
                DataStore store = new DataStore(true);
                behavior.SyncData(store);
                _save[behavior.GetType().FullName] = store.Values;
            }
        }

        /// <summary>Loads the last save: the world stays as it was saved; the game starts again, the
        /// modules add new behaviours (OnGameLoaded), which read their saved values.</summary>
        public void LoadGame()
        {
            CampaignGameStarter starter = StartGame(Campaign.GameLoadingType.SavedCampaign);
            foreach (MBSubModuleBase subModule in SubModules)
            {
                subModule.OnGameLoaded(Game.Current, starter);
            }
            RegisterEvents(starter);
            foreach (CampaignBehaviorBase behavior in starter.CampaignBehaviors)
            {
                _save.TryGetValue(behavior.GetType().FullName, out Dictionary<string, object> values);
                behavior.SyncData(new DataStore(false, values));
            }
            LaunchSession(starter);
        }

        private CampaignGameStarter StartGame(Campaign.GameLoadingType gameLoadingType)
        {
            while (ScreenManager.TopScreen != null)
            {
                ScreenManager.PopScreen();
            }
            CampaignEvents.Reset();
            Mission.Current = null;
            StoryMode.StoryModeEvents.Reset();
            InformationManager.CloseInquiry();
            Campaign campaign = new Campaign(gameLoadingType);
            Campaign.Current = campaign;
            Game.Current = new Game(campaign);
            foreach (MBSubModuleBase subModule in SubModules)
            {
                subModule.OnGameStart(Game.Current, campaign.CampaignGameStarter);
            }
            return campaign.CampaignGameStarter;
        }

        private static void RegisterEvents(CampaignGameStarter starter)
        {
            foreach (CampaignBehaviorBase behavior in starter.CampaignBehaviors)
            {
                behavior.RegisterEvents();
            }
        }

        private static void LaunchSession(CampaignGameStarter starter)
        {
            CampaignEvents.OnSessionLaunchedEvent.Invoke(starter);
            Game.Current.GameStateManager.PushState(new MapState());
        }

        /// <summary>One application frame: the modules' ticks, the running mission's (or else the campaign's), then the screens'.</summary>
        public void Tick(float dt = 0.016f)
        {
            foreach (MBSubModuleBase subModule in SubModules)
            {
                subModule.OnApplicationTick(dt);
            }
            Mission.Current?.Tick(dt);
            if (Mission.Current == null && Campaign.Current != null)
            {
                CampaignEvents.TickEvent.Invoke(dt);
            }
            ScreenManager.Tick(dt);
        }

        /// <summary>Time passes hour by hour: hourly ticks, a daily tick every 24 hours and a weekly
        /// tick every 7 days; an open wait menu progresses and, its hours done, runs its consequence once.
        /// Time stands still while an inquiry that pauses the game is open.</summary>
        public void PassHours(int hours)
        {
            for (int i = 0; i < hours; i++)
            {
                if (InformationManager.OpenInquiry != null && InformationManager.PauseGameOnInquiry)
                {
                    break;
                }
                CampaignTime.CurrentHours += 1;
                CampaignEvents.HourlyTickEvent.Invoke();
                GameMenu menu = Campaign.Current.GameMenuManager.CurrentMenu;
                if (menu != null && menu.IsWaitMenu)
                {
                    menu.WaitedHours += 1;
                    menu.OnTick?.Invoke(new MenuCallbackArgs(new MenuContext(menu)), CampaignTime.Hours(1));
                    if (menu.TargetWaitHours > 0 && menu.WaitedHours >= menu.TargetWaitHours && menu.WaitedHours - 1 < menu.TargetWaitHours
                        && Campaign.Current.GameMenuManager.CurrentMenu == menu)
                    {
                        menu.OnConsequence?.Invoke(new MenuCallbackArgs(new MenuContext(menu)));
                    }
                }
                long hour = (long)Math.Round(CampaignTime.CurrentHours);
                if (hour % 24 == 0)
                {
                    // Each clan's influence changes by what the clan politics model says.
                    foreach (Clan clan in MBObjectManager.Instance.GetObjectTypeList<Clan>())
                    {
                        clan.Influence += Campaign.Current.Models.ClanPoliticsModel.CalculateInfluenceChange(clan);
                    }
                    CampaignEvents.DailyTickEvent.Invoke();
                    CampaignEvents.AfterDailyTickEvent.Invoke();
                }
                if (hour % (24 * 7) == 0)
                {
                    CampaignEvents.WeeklyTickEvent.Invoke();
                }
            }
        }

        private class DataStore : IDataStore
        {
            public Dictionary<string, object> Values { get; }

            public bool IsSaving { get; }

            public bool IsLoading => !IsSaving;

            public DataStore(bool isSaving, Dictionary<string, object> values = null)
            {
                IsSaving = isSaving;
                Values = values ?? new Dictionary<string, object>();
            }

            /// <summary>A save holds the values as they were when saved, and a load gives back a copy of them, as
            /// the game's save file does. The world's objects (heroes, items, settlements, parties) stay shared:
            /// the world is not saved here.</summary>
            public bool SyncData<T>(string key, ref T data)
            {
                if (IsSaving)
                {
                    Values[key] = Copy(data);
                    return true;
                }
                if (Values.TryGetValue(key, out object value))
                {
                    data = (T)Copy(value);
                    return true;
                }
                return false;
            }

            private static object Copy(object value) => Copy(value, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));

            private static object Copy(object value, Dictionary<object, object> copies)
            {
                Type type = value?.GetType();
                if (value == null || type.IsPrimitive || type.IsEnum || value is string || value is MBObjectBase || value is PartyBase
                    || value is Delegate)
                {
                    return value;
                }
                if (copies.TryGetValue(value, out object copy))
                {
                    return copy;
                }
                if (value is Array array)
                {
                    Array arrayCopy = (Array)array.Clone();
                    copies[value] = arrayCopy;
                    for (int i = 0; i < array.Length; i++)
                    {
                        arrayCopy.SetValue(Copy(array.GetValue(i), copies), i);
                    }
                    return arrayCopy;
                }
                if (value is IDictionary dictionary)
                {
                    IDictionary dictionaryCopy = (IDictionary)Activator.CreateInstance(type);
                    copies[value] = dictionaryCopy;
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        dictionaryCopy.Add(Copy(entry.Key, copies), Copy(entry.Value, copies));
                    }
                    return dictionaryCopy;
                }
                if (value is IList list)
                {
                    IList listCopy = (IList)Activator.CreateInstance(type);
                    copies[value] = listCopy;
                    foreach (object item in list)
                    {
                        listCopy.Add(Copy(item, copies));
                    }
                    return listCopy;
                }
                // Any other object (a roster, an equipment, a time, a class of the mod's) field by field.
                copy = FormatterServices.GetUninitializedObject(type);
                copies[value] = copy;
                for (Type declaring = type; declaring != null; declaring = declaring.BaseType)
                {
                    foreach (FieldInfo field in declaring.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        field.SetValue(copy, Copy(field.GetValue(value), copies));
                    }
                }
                return copy;
            }
        }

        private sealed class ReferenceEqualityComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer();

            public new bool Equals(object x, object y) => ReferenceEquals(x, y);

            public int GetHashCode(object obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
        }
    }
}
