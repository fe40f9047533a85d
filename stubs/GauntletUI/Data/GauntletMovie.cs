// Stand-in for the game's TaleWorlds.GauntletUI.Data, not the game's code: just what ArmsDealer calls.
using TaleWorlds.Library;

namespace TaleWorlds.GauntletUI.Data
{
    /// <summary>A loaded prefab and the view model it shows; a player reads and drives the view model.</summary>
    public class GauntletMovie
    {
        public string MovieName { get; }

        public string PrefabPath { get; }

        public ViewModel DataSource { get; }

        public GauntletMovie(string movieName, string prefabPath, ViewModel dataSource)
        {
            MovieName = movieName;
            PrefabPath = prefabPath;
            DataSource = dataSource;
        }
    }
}
