using System.IO;
using BrareMex.Tools;

namespace sysarex
{
    /// <summary>
    /// The tray's log, in the user's program data folder; Show log opens it.
    /// </summary>
    public class SysaRexLog : OMLog
    {
        public SysaRexLog()
        {
            LogFileName = "sysarex.log";
        }

        public override string LogPath()
        {
            return Path.Combine(Program.GetUserDataFolder(), LogFileName);
        }

        // The tray always keeps its log.
        public override bool IsLogEnabled()
        {
            return true;
        }

        public void CreateLogPath()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LogPath()));
        }
    }
}
