using System;
using System.Globalization;
using System.IO;
using Morph.Scheduler;

namespace Morph.PostInstall
{
    /// <summary>
    /// The log of a settings migration, in the Logs folder of the settings folder. Each step logs
    /// into stopLog; RotateLog closes the step's log and starts the next one, so each version step
    /// has a log file of its own (migration_&lt;start time&gt;_&lt;step&gt;.log).
    /// </summary>
    [Serializable]
    public class MigrationLogger
    {
        internal string logsFolder;
        internal string startStamp;
        internal int step;
        internal TaskLogger stopLog;

        public MigrationLogger(string configFolderPath)
        {
            logsFolder = Path.Combine(configFolderPath, "Logs");
            startStamp = DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
            step = 1;
            stopLog = new TaskLogger(currentLogPath());
        }

        internal string currentLogPath() => Path.Combine(logsFolder, $"migration_{startStamp}_{step}.log");

        public void RotateLog()
        {
            step++;
            stopLog = new TaskLogger(currentLogPath());
        }
    }
}
