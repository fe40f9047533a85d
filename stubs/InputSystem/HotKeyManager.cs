// Stand-in for the game's TaleWorlds.InputSystem, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;

namespace TaleWorlds.InputSystem
{
    /// <summary>A named hot key bound to a keyboard key.</summary>
    public class HotKey
    {
        public string Id { get; }

        public InputKey Key { get; }

        public HotKey(string id, InputKey key)
        {
            Id = id;
            Key = key;
        }
    }

    /// <summary>A game action bound to a keyboard key.</summary>
    public class GameKey
    {
        public string StringId { get; }

        public InputKey KeyboardKey { get; }

        public GameKey(string stringId, InputKey keyboardKey)
        {
            StringId = stringId;
            KeyboardKey = keyboardKey;
        }
    }

    /// <summary>A category of keys, such as the generic panel keys that every screen can register.</summary>
    public class GameKeyContext
    {
        private readonly List<HotKey> _registeredHotKeys = new List<HotKey>();

        public string GameKeyCategoryId { get; }

        /// <summary>The category's game keys, in the order they were registered.</summary>
        public List<GameKey> RegisteredGameKeys { get; } = new List<GameKey>();

        public GameKeyContext(string gameKeyCategoryId)
        {
            GameKeyCategoryId = gameKeyCategoryId;
        }

        public void RegisterHotKey(HotKey hotKey) => _registeredHotKeys.Add(hotKey);

        public HotKey GetHotKey(string hotKeyId) => _registeredHotKeys.Find(h => h.Id == hotKeyId);
    }

    /// <summary>The key categories the game defines; the generic panel one closes a screen with Exit (Escape); the
    /// combat one holds the keys of a mission.</summary>
    public static class HotKeyManager
    {
        private static readonly List<GameKeyContext> Categories = new List<GameKeyContext>();

        static HotKeyManager()
        {
            GameKeyContext genericPanel = new GameKeyContext("GenericPanelGameKeyCategory");
            genericPanel.RegisterHotKey(new HotKey("Exit", InputKey.Escape));
            Categories.Add(genericPanel);
            // The combat keys, by their number: moving, then (number 4) leaving the mission.
            GameKeyContext combat = new GameKeyContext("CombatHotKeyCategory");
            combat.RegisteredGameKeys.AddRange(new[]
            {
                new GameKey("Up", InputKey.W), new GameKey("Down", InputKey.S), new GameKey("Left", InputKey.A),
                new GameKey("Right", InputKey.D), new GameKey("Leave", InputKey.Tab)
            });
            Categories.Add(combat);
        }

        /// <summary>The category with this id, or null when there is none.</summary>
        public static GameKeyContext GetCategory(string categoryId) => Categories.Find(c => c.GameKeyCategoryId == categoryId);

        public static IEnumerable<GameKeyContext> GetAllCategories() => Categories;
    }
}
