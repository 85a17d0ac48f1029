/*
 * Appends timestamped, typed lines to one of two files in the user's temp folder. Both public
 * logging methods only choose the file and hand the line to Write, which builds the prefix and
 * drops any failed write.
 */
using System;
using System.IO;

namespace BrareMex.Outlook.AddIn.Tools
{
    /// <summary>
    /// Log of the add-in. Log writes only while the setting LogEnabled is on; LogInstall always
    /// writes, to the install log of its own.
    /// </summary>
    public static class OM
    {
        public const string OM_LOGFILE_NAME = "BrareMex.Outlook.AddIn.log";
        public const string OM_INSTALL_LOGFILE_NAME = "BrareMex.Outlook.AddIn.Install.log";

        public static string LogPath()
        {
            // GetTempPath ends in a directory separator, so plain concatenation gives a valid
            // path.
            return Path.GetTempPath() + OM_LOGFILE_NAME;
        }

        public static string InstallLogPath()
        {
            return Path.GetTempPath() + OM_INSTALL_LOGFILE_NAME;
        }

        public static void Log(OMLogType LogType, string LogString)
        {
            // A new RegistryConfig is read on each call, so turning logging on takes effect at the
            // next line.
            if (new RegistryConfig().GetBoolValue(RegistryConfig.LogEnabled, false))
            {
                Write(LogPath(), LogType, LogString);
            }
        }

        public static void LogInstall(OMLogType LogType, string LogString)
        {
            Write(InstallLogPath(), LogType, LogString);
        }

        private static void Write(string FilePath, OMLogType LogType, string LogString)
        {
            DateTime current = DateTime.Now.ToLocalTime();
            // Day first, zero-padded: day 5 of month 3 at 9:07:03.045 gives "[05.03.YYYY
            // 09:07:03.045] ".
            string timeStampString = string.Format("[{0:D2}.{1:D2}.{2:D4} {3:D2}:{4:D2}:{5:D2}.{6:D3}] ",
                current.Day, current.Month, current.Year,
                current.Hour, current.Minute, current.Second, current.Millisecond);
            string typeString;
            switch (LogType)
            {
                case OMLogType.LogTypeWarning: typeString = "WARNING    : "; break;
                case OMLogType.LogTypeError: typeString = "ERROR      : "; break;
                case OMLogType.LogTypeSuccess: typeString = "SUCCESS    : "; break;
                // Any other type, information included, falls here; labels are padded to one width
                // so messages line up.
                default: typeString = "INFORMATION: "; break;
            }
            try
            {
                File.AppendAllText(FilePath, timeStampString + typeString + LogString + Environment.NewLine);
            }
            catch
            {
            }
        }
    }
}
