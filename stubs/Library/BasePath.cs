// Stand-in for the game's TaleWorlds.Library, not the game's code: just what ArmsDealer calls.
using System;
using System.IO;

namespace TaleWorlds.Library
{
    /// <summary>The folder that holds Modules/, as in a game install: here the folder of the binaries.</summary>
    public static class BasePath
    {
        public static string Name
        {
            get
            {
                string path = AppDomain.CurrentDomain.BaseDirectory.Replace('\\', '/');
                return path.EndsWith("/") ? path : path + "/";
            }
        }
    }
}
