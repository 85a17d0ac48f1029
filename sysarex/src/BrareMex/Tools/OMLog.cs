/*
 * Appends timestamped, severity-tagged lines to a text file in the user's temp folder, but only
 * while the registry value EnableLogfile is on. Warning, Error, Information and Success just
 * choose the tag and call Log. Log checks the flag, formats the line and appends it, and swallows
 * any failure so that logging never throws to the caller.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace BrareMex.Tools
{
    public enum OMLogType
    {
        LogTypeInformation,
        LogTypeWarning,
        LogTypeSuccess,
        LogTypeError 
    }

    public class OMLog
    {
        /// <summary>
        /// File name only; LogPath joins it to the temp folder.
        /// </summary>
        private string m_logfilename = OM_LOGFILE_DEFAULT_NAME;

        public const string OM_LOGFILE_DEFAULT_NAME = "Braremex.log";

        /// <summary>
        /// Ignores LogFileName and returns the default name in the temp folder. GetTempPath ends
        /// with a separator, so plain concatenation gives a full path.
        /// </summary>
        public virtual string LogPathDefault()
        {
            return System.IO.Path.GetTempPath() + OM_LOGFILE_DEFAULT_NAME;
  
        }

        public string LogFileName
        {
            get { return m_logfilename; }
            set { m_logfilename = value; }
        }

        public virtual string LogPath()
        {
            return System.IO.Path.GetTempPath() + m_logfilename; 
        }

        /// <summary>
        /// Reads the registry on every call, so switching the flag affects the next Log without a
        /// restart. A missing value means logging is off.
        /// </summary>
        public virtual Boolean IsLogEnabled()
        {
            OMRegistryConfig o = new OMRegistryConfig();
            return o.GetBoolValue(OMRegistryConfig.LogEnabled, false);
        }

        public void Warning(String Text)
        {
            Log(OMLogType.LogTypeWarning, Text);
        }
        public void Error(String Text)
        {
            Log(OMLogType.LogTypeError, Text);
        }
        public void Information(String Text)
        {
            Log(OMLogType.LogTypeInformation, Text);
        }
        public void Success(String Text)
        {
            Log(OMLogType.LogTypeSuccess, Text);
        }

        public void Log(OMLogType LogType, String LogString)
        {
            try
            {
                if (IsLogEnabled())
                {
                    DateTime current = DateTime.Now.ToLocalTime();
                    // Produces a prefix like "[DD.MM.YYYY hh:mm:ss.fff] " with zero-padded fields,
                    // day first.
                    String timeStampString = String.Format("[{0:D2}.{1:D2}.{2:D4} {3:D2}:{4:D2}:{5:D2}.{6:D3}] ",
                    current.Day, current.Month, current.Year, 
                    current.Hour, current.Minute, current.Second, current.Millisecond);

                    String typeString = "INFORMATION: ";

                    // Every tag is padded to the same width, so the messages line up in the file.
                    switch (LogType)
                    {
                        case OMLogType.LogTypeWarning: typeString = "WARNING    : "; break;
                        case OMLogType.LogTypeError: typeString = "ERROR      : "; break;
                        case OMLogType.LogTypeSuccess: typeString = "SUCCESS    : "; break;
                        default: typeString = "INFORMATION: "; break;
                    }

                    String logString = timeStampString;
                    logString += typeString;
                    logString += LogString;

                    try
                    {
                        // AppendText creates the file if it is missing. The file is opened and
                        // closed again for each line.
                        StreamWriter ln = System.IO.File.AppendText(LogPath());
                        ln.WriteLine(logString);
                        ln.Flush();
                        ln.Close();
                    }
                    catch
                    {

                    }

                }
            }
            catch
            {
            }
        }
    }
}
