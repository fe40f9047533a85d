// Stand-in for the game's TaleWorlds.Core, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;
using TaleWorlds.InputSystem;
using TaleWorlds.Localization;

namespace TaleWorlds.Core
{
    /// <summary>Texts the game builds for its own things, such as the name of a key.</summary>
    public class GameTextManager
    {
        /// <summary>The text shown for a key: its id (empty when there is no key).</summary>
        public TextObject GetHotKeyGameTextFromKeyID(string keyId) => new TextObject(keyId ?? "");

        /// <summary>The text shown for the key of a category's game key (by its number in the category).</summary>
        public TextObject GetHotKeyGameText(string categoryName, int gameKeyId)
        {
            List<GameKey> gameKeys = HotKeyManager.GetCategory(categoryName)?.RegisteredGameKeys;
            return GetHotKeyGameTextFromKeyID(gameKeys != null && gameKeyId >= 0 && gameKeyId < gameKeys.Count ? gameKeys[gameKeyId].KeyboardKey.ToString() : null);
        }
    }
}
