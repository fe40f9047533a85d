// Stand-in for the game's TaleWorlds.Core, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.Core
{
    public interface IGameStarter
    {
        IEnumerable<GameModel> Models { get; }
    }

    public abstract class GameModel
    {
    }

    public abstract class GameType
    {
    }

    public class Game
    {
        public static Game Current { get; set; }

        public GameType GameType { get; }

        public GameStateManager GameStateManager { get; } = new GameStateManager();

        public MBObjectManager ObjectManager => MBObjectManager.Instance;

        public GameTextManager GameTextManager { get; } = new GameTextManager();

        private int _lastUniqueTroopSeed;

        /// <summary>A new seed each time it is read (1, 2, ...), to name one troop.</summary>
        public int NextUniqueTroopSeed => ++_lastUniqueTroopSeed;

        public Game(GameType gameType)
        {
            GameType = gameType;
        }
    }

    /// <summary>Something a module adds to the game to hear of its start, its frames and its saves.</summary>
    public abstract class GameHandler
    {
        protected abstract void OnGameStart();

        protected abstract void OnTick(float dt);

        public abstract void OnBeforeSave();

        public abstract void OnAfterSave();
    }

    public abstract class GameState
    {
        public virtual bool IsMission => false;

        public virtual bool IsMenuState => false;
    }

    /// <summary>The stack of game states; the top one is active.</summary>
    public class GameStateManager
    {
        private readonly List<GameState> _states = new List<GameState>();

        public GameState ActiveState => _states.Count > 0 ? _states[_states.Count - 1] : null;

        /// <summary>True while the player has paused the active state (an options screen is open).</summary>
        public bool ActiveStateDisabledByUser { get; set; }

        public T CreateState<T>() where T : GameState, new() => new T();

        public void PushState(GameState state, int level = 0) => _states.Add(state);

        public void PopState()
        {
            if (_states.Count > 0)
            {
                _states.RemoveAt(_states.Count - 1);
            }
        }
    }
}
