// Stand-in for the game's TaleWorlds.InputSystem, not the game's code: just what ArmsDealer calls.
using System;
using System.Collections.Generic;

namespace TaleWorlds.InputSystem
{
    /// <summary>A layer's input: the hot key categories registered on it, read against the keyboard.</summary>
    public class InputContext
    {
        private readonly List<GameKeyContext> _categories = new List<GameKeyContext>();

        public void RegisterHotKeyCategory(GameKeyContext category)
        {
            if (category != null && !_categories.Contains(category))
            {
                _categories.Add(category);
            }
        }

        /// <summary>True when the key of a registered hot key with this id was released this frame.</summary>
        public bool IsHotKeyReleased(string hotKeyId) => IsHotKey(hotKeyId, Input.IsKeyReleased);

        /// <summary>True when the key of a registered hot key with this id was pressed this frame.</summary>
        public bool IsHotKeyPressed(string hotKeyId) => IsHotKey(hotKeyId, Input.IsKeyPressed);

        private bool IsHotKey(string hotKeyId, Func<InputKey, bool> keyState)
        {
            foreach (GameKeyContext category in _categories)
            {
                HotKey hotKey = category.GetHotKey(hotKeyId);
                if (hotKey != null && keyState(hotKey.Key))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
