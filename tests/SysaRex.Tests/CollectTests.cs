using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using sysarex;
using Xunit;

// The collect dialog as Use collect opens it for each printed job, driven through its own controls.
[Collection("tray")]
public class CollectTests : IDisposable
{
    private readonly Tray m_tray;
    private readonly ToolStripMenuItem m_usecollect;

    // Use collect is on (through the tray's own menu item) for each test, from an empty collection.
    public CollectTests(Tray tray)
    {
        m_tray = tray;
        m_usecollect = (ToolStripMenuItem)typeof(SysaRexApplicationContext).GetField("m_show_collectordlg_menuitem", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tray.Context);
        foreach (SysaRexJobModel job in tray.Queue.GetCollectedJobs()) tray.Queue.MarkJobAsDeleted(job);
        m_usecollect.PerformClick();
    }

    public void Dispose()
    {
        m_usecollect.PerformClick();
    }

    /// <summary>A PDF whose pages have the given widths, so that the merged PDF shows their order.</summary>
    private string Pdf(params int[] widths)
    {
        string path = m_tray.NewPdf(widths.Length);
        PdfDocument doc = PdfReader.Open(path, PdfDocumentOpenMode.Modify);
        for (int i = 0; i < widths.Length; i++) doc.Pages[i].Width = XUnit.FromPoint(widths[i]);
        doc.Save(path);
        return path;
    }

    private static double[] Widths(SysaRexJobModel job)
    {
        return PdfReader.Open(new MemoryStream(job.Attachment), PdfDocumentOpenMode.Import).Pages.Cast<PdfPage>().Select(p => p.Width.Point).ToArray();
    }

    /// <summary>The open collect dialog, once it lists the jobs.</summary>
    private static PrinterDocCollectDialog Dialog(params string[] jobs)
    {
        PrinterDocCollectDialog dlg = null;
        Tray.Until(() => (dlg = Application.OpenForms.OfType<PrinterDocCollectDialog>().FirstOrDefault()) != null && dlg.IsHandleCreated
            && (bool)dlg.Invoke((Func<bool>)(() => jobs.All(((ListView)dlg.Controls["m_queue_list"]).Items.ContainsKey))), "the collect dialog listing the jobs");
        return dlg;
    }

    private static ToolStripItem Menu(PrinterDocCollectDialog dlg, string name)
    {
        return ((ToolStripMenuItem)dlg.MainMenuStrip.Items[0]).DropDownItems[name];
    }

    /// <summary>Does in the dialog what the user does to send, then returns the one job made of the collected ones, once ProcessJobs has sent it.</summary>
    private SysaRexJobModel Send(PrinterDocCollectDialog dlg, Action user, string job)
    {
        dlg.Invoke(user);
        SysaRexJobModel sent = null;
        Tray.Until(() => (sent = m_tray.Queue.GetAllJobs().FirstOrDefault(j => j.CollectedAndMerged && j.JobFileContent.Contains(Path.GetFileNameWithoutExtension(job))))?.Processed == true, "the merged job to be sent");
        return sent;
    }

    [Fact]
    public void TwoCollectedJobsAreSentAsOneToTheEditedAddresses()
    {
        string a = m_tray.Print(Pdf(100), "fax:1"), b = m_tray.Print(Pdf(200, 200), "fax:2", "anna@example.org");
        PrinterDocCollectDialog dlg = Dialog(a, b);
        string addresses = null;
        SysaRexJobModel sent = Send(dlg, () =>
        {
            addresses = dlg.Controls["m_addresses"].Text;
            dlg.Controls["m_addresses"].Text = "fax:9; bob@example.org";
            ((DateTimePicker)dlg.Controls["m_sendtime"]).Value = new DateTime(2030, 1, 2, 3, 4, 0);
            ((Button)dlg.Controls["m_send"]).PerformClick();
        }, a);
        Assert.Equal("fax:1; fax:2; anna@example.org", addresses);
        Assert.Equal(new double[] { 100, 200, 200 }, Widths(sent));
        Assert.Equal("fax:9,bob@example.org", sent.Receiver);
        Assert.Contains("\"SendTime\": \"2030-01-02-03:04\"", sent.JobFileContent);
        Assert.False(sent.Error);
        Assert.Null(m_tray.Job(a));
        Assert.Null(m_tray.Job(b));
    }

    [Fact]
    public void CancelledCollectionLeavesNoneToSend()
    {
        string a = m_tray.Print(Pdf(100), "fax:1");
        PrinterDocCollectDialog dlg = Dialog(a);
        dlg.Invoke((Action)(() => ((Button)dlg.Controls["m_cancel"]).PerformClick()));
        Tray.Until(() => m_tray.Job(a).Deleted, "the job to be deleted");
        Assert.Empty(m_tray.Queue.GetCollectedJobs());
        Assert.False(m_tray.Job(a).Processed);
    }

    [Fact]
    public void MovingAJobDownChangesTheOrderOfTheMergedPdf()
    {
        string a = m_tray.Print(Pdf(100), "fax:1"), b = m_tray.Print(Pdf(200), "fax:1");
        PrinterDocCollectDialog dlg = Dialog(a, b);
        dlg.Invoke((Action)(() =>
        {
            ((ListView)dlg.Controls["m_queue_list"]).Items[a].Selected = true;
            Menu(dlg, "m_mainmenu_down").PerformClick();
        }));
        // One printed after the move is listed last, and merged there.
        string c = m_tray.Print(Pdf(300), "fax:1");
        Dialog(a, b, c);
        SysaRexJobModel sent = Send(dlg, () => Menu(dlg, "m_mainmenu_send").PerformClick(), a);
        Assert.Equal(new double[] { 200, 100, 300 }, Widths(sent));
    }
}
