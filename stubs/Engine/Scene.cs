// Stand-in for the game's TaleWorlds.Engine, not the game's code: just what ArmsDealer calls.
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.DotNet;
using TaleWorlds.Library;

namespace TaleWorlds.Engine
{
    /// <summary>
    /// The 3D place a mission is fought in; the stand-in has no 3D, so a scene is its name and its
    /// tagged entities (such as spawn points). Scenes made by name are kept, so one set up once is
    /// found again by its name.
    /// </summary>
    public class Scene : NativeObject
    {
        private static readonly Dictionary<string, Scene> Scenes = new Dictionary<string, Scene>();

        public string Name { get; }

        public List<GameEntity> Entities { get; } = new List<GameEntity>();

        public Scene(string name = "")
        {
            Name = name;
        }

        /// <summary>The scene with this name, made (with no entities) the first time it is asked for.</summary>
        public static Scene Load(string name)
        {
            if (!Scenes.TryGetValue(name, out Scene scene))
            {
                scene = new Scene(name);
                Scenes[name] = scene;
            }
            return scene;
        }

        public GameEntity FindEntityWithTag(string tag) => Entities.FirstOrDefault(e => e.HasTag(tag));

        public IEnumerable<GameEntity> FindEntitiesWithTag(string tag) => Entities.Where(e => e.HasTag(tag)).ToList();
    }

    /// <summary>A thing in a scene that a weapon can hit, or a marked place such as a spawn point.</summary>
    public class GameEntity : NativeObject
    {
        public List<string> Tags { get; } = new List<string>();

        public MatrixFrame Frame { get; set; }

        public GameEntity(MatrixFrame frame = default(MatrixFrame), params string[] tags)
        {
            Frame = frame;
            Tags.AddRange(tags);
        }

        public bool HasTag(string tag) => Tags.Contains(tag);

        public MatrixFrame GetGlobalFrame() => Frame;
    }
}
