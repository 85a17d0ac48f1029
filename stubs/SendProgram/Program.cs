/*
 * Stand-in for the sending programs (fmailsend.exe, fqsend.exe, fnotessend.exe) that the tray starts
 * with a .job file; sysarex's build copies it into its output folder under those three names.
 * It sends nothing: it appends to a record a person can read (record.txt in the user's
 * Priroza/sendstub folder) what it would send and under which name it ran, and writes Result back
 * into the job file: Status and ErrorCode 0, or ErrorCode and ErrorText when the job has no
 * receiver or its PDF is missing.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

class SendProgram
{
    static int Main(string[] args)
    {
        string jobfile = args[0];
        JObject job = JObject.Parse(File.ReadAllText(jobfile));
        string[] receivers = (job.SelectToken("Cmd.Receiver") as JArray)?.Select(r => (string)r).ToArray() ?? new string[0];
        string pdf = (string)job["FilePath"];

        JObject result = new JObject();
        if (receivers.Length == 0)
        {
            result["ErrorCode"] = 1;
            result["ErrorText"] = "The job has no receiver.";
        }
        else if (string.IsNullOrEmpty(pdf) || !File.Exists(pdf))
        {
            result["ErrorCode"] = 2;
            result["ErrorText"] = "The document '" + pdf + "' is missing.";
        }
        else
        {
            result["Status"] = 0;
            result["ErrorCode"] = 0;
        }
        job["Result"] = result;
        File.WriteAllText(jobfile, job.ToString(Formatting.Indented));

        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Priroza", "sendstub");
        Directory.CreateDirectory(folder);
        File.AppendAllText(Path.Combine(folder, "record.txt"), string.Format(
            "[{0:yyyy-MM-dd HH:mm:ss}] {1} {2}\n  Document : {3} ({4}, {5} pages)\n  Receivers: {6}\n  Subject  : {7}\n  Result   : {8}\n",
            DateTime.Now, Path.GetFileName(Assembly.GetEntryAssembly().Location), jobfile,
            pdf, job["SourceFileName"], job.SelectToken("Cmd.Pages"), string.Join(", ", receivers),
            job.SelectToken("Cmd.Parameters.Subject"),
            (int)result["ErrorCode"] == 0 ? "sent" : "error " + result["ErrorCode"] + ": " + result["ErrorText"]));
        return 0;
    }
}
