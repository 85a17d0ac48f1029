/*
 * Stand-in for the printer hub that the tray (sysarex) registers with and that hands it print jobs.
 *   serve [PORT]                     answers /login (refusing an empty API key) and /register (keeping the
 *                                    tray's uri and folder) on localhost, PORT 3216 by default, and points
 *                                    the tray at itself (FmsrvServer, FmsrvPort).
 *   print PDF RECEIVERS SUBJECT      copies PDF into the folder the user's tray registered and posts the
 *                                    job's JSON to the tray's uri; RECEIVERS are comma-separated.
 *   setkey KEY                       sets the API key that the tray logs in with.
 * Settings are in HKEY_LOCAL_MACHINE\SOFTWARE\Priroza\FaxClient; registrations and the log (hub.log)
 * are in the user's Priroza/printerhub folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PdfSharp.Pdf.IO;

class PrinterHub
{
    const string RegKey = @"SOFTWARE\Priroza\FaxClient";
    static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Priroza", "printerhub");
    static readonly string RegistrationsFile = Path.Combine(Folder, "registrations.json");

    static int Main(string[] args)
    {
        Directory.CreateDirectory(Folder);
        switch (args.Length > 0 ? args[0] : "")
        {
            case "serve":
                Serve(args.Length > 1 ? args[1] : "3216");
                return 0;
            case "print":
                return Print(args[1], args[2], args[3]);
            case "setkey":
                SetSetting("APIKey", args[1]);
                Log("API key set.");
                return 0;
        }
        Console.Error.WriteLine("usage: PrinterHub.exe serve [PORT] | print PDF RECEIVERS SUBJECT | setkey KEY");
        return 2;
    }

    static void Log(string text)
    {
        string line = string.Format("[{0:yyyy-MM-dd HH:mm:ss}] {1}", DateTime.Now, text);
        Console.WriteLine(line);
        File.AppendAllText(Path.Combine(Folder, "hub.log"), line + "\n");
    }

    // Flushed at once, so that the tray, another process, sees it now.
    static void SetSetting(string name, string value)
    {
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RegKey))
        {
            key.SetValue(name, value);
            key.Flush();
        }
    }

    static Dictionary<string, JObject> ReadRegistrations()
    {
        return File.Exists(RegistrationsFile)
            ? JsonConvert.DeserializeObject<Dictionary<string, JObject>>(File.ReadAllText(RegistrationsFile))
            : new Dictionary<string, JObject>();
    }

    static void Serve(string port)
    {
        SetSetting("FmsrvServer", "localhost");
        SetSetting("FmsrvPort", port);
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://localhost:" + port + "/");
        listener.Start();
        Log("Printer hub listening on port " + port + ".");
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            JObject request;
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                request = JObject.Parse(reader.ReadToEnd());
            }
            JObject answer = new JObject();
            switch (context.Request.Url.AbsolutePath)
            {
                case "/login":
                    bool ok = !string.IsNullOrEmpty((string)request["password"]);
                    answer["success"] = ok;
                    if (ok) answer["sessionToken"] = Guid.NewGuid().ToString();
                    else answer["message"] = "not authorized";
                    Log(string.Format("Login of '{0}' {1}.", request["username"], ok ? "accepted with API key '" + request["password"] + "'" : "refused: empty API key"));
                    break;
                case "/register":
                    Dictionary<string, JObject> registrations = ReadRegistrations();
                    registrations[(string)request["user"]] = request;
                    File.WriteAllText(RegistrationsFile, JsonConvert.SerializeObject(registrations, Formatting.Indented));
                    answer["success"] = true;
                    Log(string.Format("Registered tray of '{0}': uri {1}, folder {2}.", request["user"], request["uri"], request["folder"]));
                    break;
                default:
                    context.Response.StatusCode = 404;
                    break;
            }
            byte[] data = Encoding.UTF8.GetBytes(answer.ToString());
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }
    }

    static int Print(string pdf, string receivers, string subject)
    {
        string user = Environment.UserName;
        JObject registration;
        if (!ReadRegistrations().TryGetValue(user, out registration))
        {
            Console.Error.WriteLine("No tray registered for '" + user + "'.");
            return 1;
        }
        string target = (string)registration["folder"] + "hub" + DateTime.Now.Ticks + ".pdf";
        int pages = PdfReader.Open(pdf, PdfDocumentOpenMode.Import).PageCount;
        File.Copy(pdf, target);
        JArray to = new JArray(receivers.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
        JObject parameters = new JObject { ["Subject"] = subject, ["UserName"] = user };
        JObject job = new JObject
        {
            ["Version"] = 1,
            ["FilePath"] = target,
            ["SourceFileName"] = Path.GetFileName(pdf),
            ["Cmd"] = new JObject { ["Receiver"] = to, ["Pages"] = pages, ["Parts"] = 1, ["Commands"] = new JObject(), ["Parameters"] = parameters },
            ["Trace"] = new JObject
            {
                ["EmbCmds"] = new JObject { ["Receiver"] = to, ["Pages"] = pages, ["Part"] = 1, ["Parts"] = 1, ["Commands"] = new JObject(), ["Parameters"] = parameters }
            }
        };
        using (HttpClient client = new HttpClient())
        {
            HttpResponseMessage response = client.PostAsync((string)registration["uri"], new StringContent(job.ToString(), Encoding.UTF8, "application/json")).Result;
            Log(string.Format("Print job '{0}' to {1} for '{2}': {3}.", Path.GetFileName(pdf), registration["uri"], user, response.StatusCode));
            return response.IsSuccessStatusCode ? 0 : 1;
        }
    }
}
