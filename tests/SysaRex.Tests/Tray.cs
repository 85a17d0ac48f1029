using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PdfSharp.Pdf;
using sysarex;
using Xunit;

// All tests of the tray share one: it runs as Main runs it, on a thread with its message loop,
// registered at a hub of the tests' own that the machine's registry points it at.
[CollectionDefinition("tray")]
public class TrayCollection : ICollectionFixture<Tray> { }

public class Tray : IDisposable
{
    public const string Key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Priroza\FaxClient";
    public const int Interval = 2000;
    public SysaRexApplicationContext Context;
    public SysaRexQueue Queue;
    // What reached the hub: the logins' API keys and the registrations, in order.
    public readonly List<string> Logins = new List<string>();
    public readonly List<JObject> Registrations = new List<JObject>();
    private readonly HttpListener m_hub = new HttpListener();
    private Thread m_thread;
    private SynchronizationContext m_ui;

    public Tray()
    {
        int port = new Random().Next(20000, 30000);
        m_hub.Prefixes.Add("http://localhost:" + port + "/");
        m_hub.Start();
        new Thread(Hub) { IsBackground = true }.Start();
        Registry.SetValue(Key, "FmsrvServer", "localhost");
        Registry.SetValue(Key, "FmsrvPort", port.ToString());
        Registry.SetValue(Key, "APIKey", "key1");

        m_thread = new Thread(() => { Context = new SysaRexApplicationContext(Interval); m_ui = SynchronizationContext.Current; Application.Run(Context); });
        m_thread.SetApartmentState(ApartmentState.STA);
        m_thread.Start();
        Until(() => Registrations.Count > 0, "the first registration");
        Queue = new SysaRexQueue(Folder);
    }

    private void Hub()
    {
        while (m_hub.IsListening)
        {
            HttpListenerContext c;
            try { c = m_hub.GetContext(); } catch (HttpListenerException) { return; }
            JObject body = JObject.Parse(new StreamReader(c.Request.InputStream).ReadToEnd());
            bool ok = true;
            lock (this)
            {
                if (c.Request.Url.AbsolutePath == "/login")
                {
                    Logins.Add((string)body["password"]);
                    ok = (string)body["password"] != "";
                }
                else
                {
                    Registrations.Add(body);
                }
            }
            byte[] answer = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { success = ok, sessionToken = "t" }));
            c.Response.OutputStream.Write(answer, 0, answer.Length);
            c.Response.Close();
        }
    }

    public JObject LastRegistration { get { lock (this) return Registrations.Last(); } }
    public string Folder { get { return (string)LastRegistration["folder"]; } }

    public static void Until(Func<bool> condition, string what, int seconds = 20)
    {
        for (DateTime end = DateTime.Now.AddSeconds(seconds); !condition(); Thread.Sleep(100))
        {
            Assert.True(DateTime.Now < end, "Timed out waiting for " + what);
        }
    }

    /// <summary>A PDF of the given pages in the folder (the queue folder when null), by a new name.</summary>
    public string NewPdf(int pages = 1, string folder = null)
    {
        string path = Path.Combine(folder ?? Folder, "t" + Guid.NewGuid().ToString("N") + ".pdf");
        PdfDocument doc = new PdfDocument();
        for (int i = 0; i < pages; i++) doc.AddPage();
        doc.Save(path);
        return path;
    }

    /// <summary>Posts a print job to the tray as the hub does and returns its job file's name.</summary>
    public string Print(string pdf, params string[] receivers)
    {
        return Print(pdf, receivers, job => { });
    }

    /// <summary>As Print, with the job's JSON changed first.</summary>
    public string Print(string pdf, string[] receivers, Action<JObject> change)
    {
        JObject job = JObject.FromObject(new
        {
            Version = 1,
            FilePath = pdf,
            SourceFileName = Path.GetFileName(pdf),
            Cmd = new { Receiver = receivers, Pages = 1, Parts = 1, Parameters = new { Subject = "Test", UserName = "tester" } },
            Trace = new { EmbCmds = new { Receiver = receivers } }
        });
        change(job);
        using (HttpClient client = new HttpClient())
        {
            client.PostAsync((string)LastRegistration["uri"], new StringContent(job.ToString(), Encoding.UTF8, "application/json")).Wait();
        }
        return Path.GetFileNameWithoutExtension(pdf) + ".job";
    }

    public SysaRexJobModel Job(string JobFileName)
    {
        return Queue.GetAllJobs().FirstOrDefault(j => j.JobFileName == JobFileName);
    }

    /// <summary>Runs the action on the tray's thread.</summary>
    public void OnTray(Action action)
    {
        m_ui.Send(_ => action(), null);
    }

    public NotifyIcon Icon { get { return (NotifyIcon)typeof(SysaRexApplicationContext).GetField("m_icon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Context); } }

    // Quit from the tray menu ends the tray's message loop and its HTTP server.
    public void Dispose()
    {
        NotifyIcon icon = Icon;
        Stop(() => OnTray(() => icon.ContextMenuStrip.Items[icon.ContextMenuStrip.Items.Count - 1].PerformClick()));
    }

    /// <summary>Makes the request that ends the tray and waits for its message loop to end.</summary>
    public void Stop(Action request)
    {
        request();
        Assert.True(m_thread.Join(10000), "The tray did not quit.");
        m_hub.Stop();
    }
}
