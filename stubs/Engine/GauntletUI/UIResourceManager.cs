// Stand-in for the game's TaleWorlds.Engine.GauntletUI, not the game's code: just what ArmsDealer calls.
using TaleWorlds.Library;
using TaleWorlds.TwoDimension;

namespace TaleWorlds.Engine.GauntletUI
{
    /// <summary>The game's UI resources: the sprite categories the game ships (ui_options for option screens).</summary>
    public static class UIResourceManager
    {
        public static SpriteData SpriteData { get; } = CreateSpriteData();

        public static TwoDimensionEngineResourceContext ResourceContext { get; } = new TwoDimensionEngineResourceContext();

        public static ResourceDepot UIResourceDepot { get; } = new ResourceDepot();

        private static SpriteData CreateSpriteData()
        {
            SpriteData spriteData = new SpriteData();
            spriteData.SpriteCategories.Add("ui_options", new SpriteCategory("ui_options"));
            return spriteData;
        }
    }
}
