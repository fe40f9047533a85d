// Stand-in for the game's TaleWorlds.TwoDimension, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;
using TaleWorlds.Engine;
using TaleWorlds.Library;

namespace TaleWorlds.TwoDimension
{
    /// <summary>A named group of UI sprites; a screen loads it while it is open (no textures in the stand-in).</summary>
    public class SpriteCategory
    {
        public string Name { get; }

        public bool IsLoaded { get; private set; }

        public SpriteCategory(string name)
        {
            Name = name;
        }

        public void Load(TwoDimensionEngineResourceContext resourceContext, ResourceDepot resourceDepot)
        {
            IsLoaded = true;
        }

        public void Unload()
        {
            IsLoaded = false;
        }
    }

    /// <summary>The sprite categories by name.</summary>
    public class SpriteData
    {
        public Dictionary<string, SpriteCategory> SpriteCategories { get; } = new Dictionary<string, SpriteCategory>();
    }
}
