// Stand-in for the game's TaleWorlds.CampaignSystem, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;
using System.Linq;

namespace TaleWorlds.CampaignSystem
{
    /// <summary>A place in a settlement (its center, tavern, arena, ...), with one scene for each upgrade level.</summary>
    public class Location
    {
        private readonly string[] _sceneNames;

        public string StringId { get; }

        public Location(string stringId, params string[] sceneNames)
        {
            StringId = stringId;
            _sceneNames = sceneNames;
        }

        /// <summary>The scene of the upgrade level (1 to 3); the nearest level there is a scene for.</summary>
        public string GetSceneName(int upgradeLevel)
        {
            if (_sceneNames.Length == 0)
            {
                return "";
            }
            int index = System.Math.Max(0, System.Math.Min(_sceneNames.Length - 1, upgradeLevel - 1));
            return _sceneNames[index];
        }
    }

    /// <summary>The places of a settlement.</summary>
    public class LocationComplex
    {
        /// <summary>The places of the settlement the player is in.</summary>
        public static LocationComplex Current => Settlement.CurrentSettlement?.LocationComplex;

        public List<Location> Locations { get; } = new List<Location>();

        public Location GetLocationWithId(string id) => Locations.FirstOrDefault(l => l.StringId == id);

        /// <summary>The scene of the place with this id at the upgrade level.</summary>
        public string GetScene(string stringId, int upgradeLevel) => GetLocationWithId(stringId).GetSceneName(upgradeLevel);
    }
}
