// Stand-in for the game's TaleWorlds.MountAndBlade, not the game's code: just what ArmsDealer calls.
using TaleWorlds.Core;

namespace TaleWorlds.MountAndBlade
{
    /// <summary>A module's entry class; the game calls these in this order (see Module).</summary>
    public abstract class MBSubModuleBase
    {
        protected internal virtual void OnSubModuleLoad()
        {
        }

        protected internal virtual void OnBeforeInitialModuleScreenSetAsRoot()
        {
        }

        protected internal virtual void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
        }

        public virtual void OnCampaignStart(Game game, object starterObject)
        {
        }

        public virtual void OnGameLoaded(Game game, object initializerObject)
        {
        }

        protected internal virtual void OnApplicationTick(float dt)
        {
        }
    }
}
