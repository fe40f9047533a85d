// Stand-in for the game's TaleWorlds.Engine.GauntletUI, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;
using System.IO;
using System.Xml;
using TaleWorlds.Engine.Screens;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.Library;

namespace TaleWorlds.Engine.GauntletUI
{
    /// <summary>A screen layer that shows Gauntlet movies: prefabs from the modules' GUI/Prefabs folders.</summary>
    public class GauntletLayer : ScreenLayer
    {
        private readonly List<GauntletMovie> _movies = new List<GauntletMovie>();

        public int LocalOrder { get; }

        public string CategoryId { get; }

        public IReadOnlyList<GauntletMovie> Movies => _movies;

        public GauntletLayer(int localOrder, string categoryId)
        {
            LocalOrder = localOrder;
            CategoryId = categoryId;
        }

        /// <summary>
        /// Loads the prefab Modules/*/GUI/Prefabs/&lt;movieName&gt;.xml under BasePath.Name and shows the
        /// view model with it; throws when no module has the prefab or it is not valid XML.
        /// </summary>
        public GauntletMovie LoadMovie(string movieName, ViewModel dataSource)
        {
            string prefabPath = FindPrefab(movieName);
            if (prefabPath == null)
            {
                throw new FileNotFoundException("No module has the Gauntlet prefab " + movieName + ".xml in GUI/Prefabs.", movieName + ".xml");
            }
            new XmlDocument().Load(prefabPath);
            GauntletMovie movie = new GauntletMovie(movieName, prefabPath, dataSource);
            _movies.Add(movie);
            return movie;
        }

        /// <summary>The movie is no longer shown.</summary>
        public void ReleaseMovie(GauntletMovie movie)
        {
            _movies.Remove(movie);
        }

        private static string FindPrefab(string movieName)
        {
            string modules = Path.Combine(BasePath.Name, "Modules");
            if (!Directory.Exists(modules))
            {
                return null;
            }
            string[] moduleFolders = Directory.GetDirectories(modules);
            System.Array.Sort(moduleFolders, System.StringComparer.Ordinal);
            foreach (string module in moduleFolders)
            {
                string path = Path.Combine(Path.Combine(Path.Combine(module, "GUI"), "Prefabs"), movieName + ".xml");
                if (File.Exists(path))
                {
                    return path;
                }
            }
            return null;
        }
    }
}
