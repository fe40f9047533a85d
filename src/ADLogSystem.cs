/*
 * Appends timestamped lines to log.txt in the module's ModuleData folder and creates the file if
 * it is missing. Each WriteLog call opens, writes and closes the file, and constructing the logger
 * first writes a separator line.
 */
using System;
using System.IO;

namespace ArmsDealer 
{
    public class ADLogSystem 
    {
        public string LogPath;

        public ADLogSystem() 
        {
            LogPath = Path.Combine(TaleWorlds.Library.BasePath.Name, "Modules", "ArmsDealer", "ModuleData", "log.txt");
            WriteLog("========================================================");
        }

        public void WriteLog(string message) 
        {
            if (!File.Exists(LogPath)) 
            {
                File.WriteAllText(LogPath, "");
            }
            using (StreamWriter sw = new StreamWriter(LogPath, true)) 
            {
                message = string.Format("[{0}] {1}", DateTime.Now.ToString(), message);
                sw.WriteLine(message);
                sw.Flush();
                sw.Close();
            }
        }
    }
}
