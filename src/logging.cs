using System;
using System.IO;

namespace Galmevik
{
    static class logging
    {
        //appends a time-stamped line to sc2012_plugin.log in the user's temp folder
        public static void logMessage(String message)
        {
            String logFile = Path.Combine(Path.GetTempPath(), "sc2012_plugin.log");
            File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
        }
    }
}
