using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using sysarex;
using Xunit;

// The tray menu's screens and switches, as the menu's items run them.
[Collection("tray")]
public class ScreenTests
{
    private readonly Tray m_tray;

    public ScreenTests(Tray tray)
    {
        m_tray = tray;
    }

    // The tray's own menu items (its menu lives in the tray's NotifyIcon, out of the tests' reach).
    private T Field<T>(string name)
    {
        return (T)typeof(SysaRexApplicationContext).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_tray.Context);
    }

    // Clicks the item on the tray's thread, as its menu does, and returns the screen it opens there.
    private T Open<T>(ToolStripItem item) where T : Form
    {
        new Thread(() => m_tray.OnTray(item.PerformClick)) { IsBackground = true }.Start();
        Tray.Until(() => Application.OpenForms.OfType<T>().Any(), typeof(T).Name);
        return Application.OpenForms.OfType<T>().Single();
    }

    [Fact]
    public void QueueListsJobWithStatusAndDeletedJobIsNotSent()
    {
        // A collected job (Use collect) waits in the queue, so it is still there to delete.
        string pdf = m_tray.NewPdf();
        SysaRexJobModel job = new SysaRexJobModel
        {
            JobFileName = Path.GetFileNameWithoutExtension(pdf) + ".job", AttachmentName = Path.GetFileName(pdf),
            Attachment = File.ReadAllBytes(pdf), Pages = 1, Receiver = "fax:1", SendTime = new DateTime(2030, 1, 2, 3, 4, 5),
            CollectionGuid = Guid.NewGuid()
        };
        m_tray.Queue.AddJobToQueue(job);
        ToolStripItem queue = Field<NotifyIcon>("m_icon").ContextMenuStrip.Items.Cast<ToolStripItem>().First(i => i.Text == "Queue");
        PrinterQueueDialog dlg = Open<PrinterQueueDialog>(queue);
        ListViewItem row = null;
        dlg.Invoke((Action)(() => row = ((ListView)dlg.Controls["m_queue_list"]).Items[job.JobFileName]));
        Assert.Equal(new[] { Path.GetFileName(pdf), "1 page", "Waiting", "2030-01-02 03:04:05" },
            new[] { row.Text, row.SubItems[1].Text, row.SubItems[3].Text, row.SubItems[4].Text });
        dlg.Invoke((Action)(() =>
        {
            row.Selected = true;
            ((Button)dlg.Controls["m_delete"]).PerformClick();
        }));
        Assert.Equal("Deleted", row.SubItems[3].Text);
        dlg.Invoke((Action)dlg.Close);

        // Its collection given up, the job would be the next one to send; the one printed after it goes first.
        job = m_tray.Job(job.JobFileName);
        job.CollectionGuid = Guid.Empty;
        m_tray.Queue.UpdateJob(job);
        string later = m_tray.Print(m_tray.NewPdf(), "fax:2");
        Tray.Until(() => m_tray.Job(later)?.Processed == true, "the later job to be processed");
        Assert.False(m_tray.Job(job.JobFileName).Processed);
    }

    [Fact]
    public void TargetChosenInConfigurationIsSavedAndSendsTheNextJob()
    {
        ConfigDialog dlg = Open<ConfigDialog>(Field<ToolStripMenuItem>("m_show_config_menuitem"));
        dlg.Invoke((Action)(() =>
        {
            ((ListBox)dlg.Controls["m_targets"]).SelectedItem = "Webclient";
            ((Button)dlg.Controls["m_ok"]).PerformClick();
        }));
        Tray.Until(() => Application.OpenForms.Count == 0, "the screen to close");
        Assert.Equal("webclient", new SysaRexFileConfig().ReadData(true).DefaultMode);

        string job = m_tray.Print(m_tray.NewPdf(), "fax:3");
        Tray.Until(() => m_tray.Job(job)?.Processed == true, "the job to be processed");
        string record = File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Priroza", "sendstub", "record.txt"));
        Assert.Contains("fqsend.exe " + m_tray.Folder + job, record);
    }

    [Fact]
    public void UseCollectSurvivesARestart()
    {
        Tray.Until(() => m_tray.Queue.GetNextJob() == null, "no job waiting for the tray");
        ToolStripMenuItem usecollect = Field<ToolStripMenuItem>("m_show_collectordlg_menuitem");
        m_tray.OnTray(usecollect.PerformClick);
        Assert.True(usecollect.Checked);
        // This tray stops registering for a while, so the restarted one's registration stays the last.
        m_tray.Context.RegisterInterval = 600000;
        string own = (string)m_tray.LastRegistration["uri"];
        Process restarted = Process.Start("mono", "\"" + typeof(SysaRexApplicationContext).Assembly.Location + "\"");
        try
        {
            Tray.Until(() => (string)m_tray.LastRegistration["uri"] != own, "the restarted tray's registration");
            // This tray goes back to sending at once; the restarted one read Use collect at its start.
            m_tray.OnTray(usecollect.PerformClick);
            string job = m_tray.Print(m_tray.NewPdf(), "fax:4");
            Tray.Until(() => m_tray.Job(job) != null, "the job in the restarted tray's queue");
            Assert.NotEqual(Guid.Empty, m_tray.Job(job).CollectionGuid);
            Assert.False(m_tray.Job(job).Processed);
        }
        finally
        {
            restarted.Kill();
            m_tray.Context.RegisterInterval = Tray.Interval;
            m_tray.Context.RegisterToPrinterhub(false);
        }
    }
}
