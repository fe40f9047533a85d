// Stand-in for the game's TaleWorlds.SaveSystem, not the game's code: just what ArmsDealer calls.
using System;
using System.Collections.Generic;

namespace TaleWorlds.SaveSystem
{
    /// <summary>
    /// Tells the save system which classes a module saves, each under its own id (the definer's base
    /// id plus the class's id).
    /// </summary>
    public abstract class SaveableTypeDefiner
    {
        private readonly int _saveBaseId;
        private readonly Dictionary<Type, int> _classDefinitions = new Dictionary<Type, int>();

        protected SaveableTypeDefiner(int saveBaseId)
        {
            _saveBaseId = saveBaseId;
        }

        protected virtual void DefineClassTypes()
        {
        }

        protected void AddClassDefinition(Type type, int saveId)
        {
            _classDefinitions[type] = _saveBaseId + saveId;
        }
    }
}
