/*
 * Plain data classes for a print job, with no behaviour: a root record holds a version, file
 * paths, and nested objects for the command, its parameters, job information and result, all as
 * public fields left at default values until assigned.
 */
namespace sysarex
{
    public class PrintData
    {
        public long Version;
        public string FilePath;
        public string SourceFileName;
        public PrintDataCmd Cmd;
        public PrintDataJobInfo JobInfo;
        public PrintDataResult Result;
    }

    public class PrintDataCmd
    {
        public string[] Receiver;
        public string FullCommand;
        public string SubCommands;
        public int Pages;
        public PrintDataParameters Parameters;
    }

    public class PrintDataParameters
    {
        public string Preview;
        public string Subject;
        public string UserName;
    }

    public class PrintDataJobInfo
    {
        public string Hostname;
        public string SourceFileName;
        public string UserID;
    }

    public class PrintDataResult
    {
        /// <summary>
        /// Nullable, so null can mean no status was set, apart from a real zero.
        /// </summary>
        public int? Status;
        public int? ErrorCode;
        public string ErrorText;
    }
}
