// Stand-in for the game's TaleWorlds.ObjectSystem, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace TaleWorlds.ObjectSystem
{
    public abstract class MBObjectBase
    {
        public string StringId { get; set; }

        public override string ToString() => StringId;
    }

    /// <summary>Every game object by type and StringId.</summary>
    public class MBObjectManager
    {
        public static MBObjectManager Instance { get; } = new MBObjectManager();

        private readonly Dictionary<string, MBObjectBase> _objects = new Dictionary<string, MBObjectBase>();

        public T RegisterObject<T>(T obj) where T : MBObjectBase
        {
            _objects[typeof(T).Name + ":" + obj.StringId] = obj;
            return obj;
        }

        public T GetObject<T>(string stringId) where T : MBObjectBase
        {
            return stringId != null && _objects.TryGetValue(typeof(T).Name + ":" + stringId, out MBObjectBase obj) ? (T)obj : null;
        }

        public List<T> GetObjectTypeList<T>() where T : MBObjectBase => _objects.Values.OfType<T>().ToList();

        public void Clear() => _objects.Clear();

        /// <summary>A new object of the type; it is not registered until RegisterObject.</summary>
        public T CreateObject<T>() where T : MBObjectBase, new() => new T();

        /// <summary>Reads a game data file (the schema is not checked).</summary>
        public XmlDocument LoadXMLFromFileSkipValidation(string xmlPath, string xsdPath)
        {
            XmlDocument document = new XmlDocument();
            document.Load(xmlPath);
            return document;
        }
    }
}
