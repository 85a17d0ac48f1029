/*
 * Drives the shared tray through its fixture: each test posts jobs or changes registry values,
 * then polls the queue or the hub's recorded logins and registrations until the expected state
 * appears or the wait times out. Every test in the collection shares one tray, so tests that slow
 * registration or rename the sending program restore them in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using sysarex;
using Xunit;

[Collection("tray")]
public class TrayTests
{
    private readonly Tray m_tray;

    public TrayTests(Tray tray)
    {
        m_tray = tray;
    }

    [Fact]
    public void StartRegistersAtTheHubWithTheApiKey()
    {
        var first = m_tray.Registrations[0];
        Assert.Equal("key1", m_tray.Logins[0]);
        Assert.Equal(Environment.UserName, (string)first["user"]);
        Assert.Matches(@"^http://localhost:\d+/print/$", (string)first["uri"]);
        Assert.True(Directory.Exists((string)first["folder"]));
        Assert.EndsWith(Path.DirectorySeparatorChar.ToString(), (string)first["folder"]);
        Assert.NotEmpty((string)first["apikey"]);
    }

    [Fact]
    public void RegistersAgainEveryInterval()
    {
        int count = m_tray.Registrations.Count;
        // The timeout is three intervals plus two seconds: 3 * 2000 / 1000 + 2 = 8 seconds for two
        // more registrations.
        Tray.Until(() => m_tray.Registrations.Count >= count + 2, "two more registrations", 3 * Tray.Interval / 1000 + 2);
    }

    [Fact]
    public void ChangedApiKeyRegistersAgain()
    {
        // A ten-minute interval keeps the timer from registering during the wait, so the new
        // registration comes from the key change.
        m_tray.Context.RegisterInterval = 600000;
        try
        {
            int count = m_tray.Registrations.Count;
            Registry.SetValue(Tray.Key, "APIKey", "key2");
            Tray.Until(() => m_tray.Registrations.Count > count && m_tray.Logins.Last() == "key2", "a registration with the new key", 5);
        }
        finally
        {
            Registry.SetValue(Tray.Key, "APIKey", "key1");
            m_tray.Context.RegisterInterval = Tray.Interval;
        }
    }

    [Fact]
    public void PrintedJobIsQueuedSentAndRecordedAsProcessed()
    {
        string job = m_tray.Print(m_tray.NewPdf(), "fax:123", "anna@example.org");
        Tray.Until(() => m_tray.Job(job)?.Processed == true, "the job to be processed");
        SysaRexJobModel sent = m_tray.Job(job);
        Assert.False(sent.Error);
        Assert.Equal("fax:123,anna@example.org", sent.Receiver);
        // Folder ends with a separator, so concatenating the job name gives the job file's path,
        // which is gone once the job is sent.
        Assert.False(File.Exists(m_tray.Folder + job));
    }

    [Fact]
    public void ErrorFromTheSendingProgramIsRecorded()
    {
        // No receivers are passed, so the sending program reports the job as failed.
        string job = m_tray.Print(m_tray.NewPdf());
        Tray.Until(() => m_tray.Job(job)?.Processed == true, "the job to be processed");
        Assert.True(m_tray.Job(job).Error);
        Assert.Equal("The job has no receiver.", m_tray.Job(job).Errortext);
    }

    [Fact]
    public void JobOutsideTheQueueFolderIsRefused()
    {
        // Folder plus ".." is the queue folder's parent, outside the queue folder.
        string outside = m_tray.Print(m_tray.NewPdf(1, m_tray.Folder + ".."), "fax:1");
        // Jobs are taken in the order they are posted.
        string inside = m_tray.Print(m_tray.NewPdf(), "fax:1");
        Tray.Until(() => m_tray.Job(inside) != null, "the job inside the queue folder");
        // The later job being queued shows the earlier one was handled first and refused.
        Assert.Null(m_tray.Job(outside));
    }

    [Fact]
    public void JobNamedAfterAPartOfAnotherIsQueuedToo()
    {
        // The copy's name is the first file's name without its leading 't', so its job name is
        // contained in the first job's name.
        string pdf = m_tray.NewPdf(), part = Path.Combine(m_tray.Folder, Path.GetFileName(pdf).Substring(1));
        File.Copy(pdf, part);
        string whole = m_tray.Print(pdf, "fax:1");
        Tray.Until(() => m_tray.Job(whole) != null, "the first job");
        string job = m_tray.Print(part, "fax:1");
        Tray.Until(() => m_tray.Job(job)?.Processed == true, "the job named after a part of the first");
    }

    [Fact]
    public void PdfWithoutExtensionIsQueuedUnderItsName()
    {
        // The queue folder's path has dots (~/.local, the tests' temporary home).
        string pdf = m_tray.NewPdf(), bare = pdf.Substring(0, pdf.Length - 4);
        // Dropping the last four characters removes ".pdf", so the path's only dots are in its
        // folder names.
        File.Move(pdf, bare);
        string job = m_tray.Print(bare, "fax:1");
        Tray.Until(() => m_tray.Job(job)?.Processed == true, "the job to be processed");
    }

    [Fact]
    public void JobTextIsReceivedWhole()
    {
        // Many chunks of the request's body end inside a three-byte character.
        string subject = new string('€', 1000);
        string job = m_tray.Print(m_tray.NewPdf(), new[] { "fax:1" }, j => j["Cmd"]["Parameters"]["Subject"] = subject);
        Tray.Until(() => m_tray.Job(job) != null, "the job to be queued");
        Assert.Equal(subject, m_tray.Job(job).Subject);
    }

    [Fact]
    public void FailedSendingProgramDeletesNoFileOutsideTheQueueFolder()
    {
        // Renaming the sending program's executable makes sending fail.
        string outside = m_tray.NewPdf(1, m_tray.Folder + ".."), program = m_tray.Context.GetCurrentPrintDestination().ExecutablePath;
        File.Move(program, program + ".off");
        try
        {
            // SourceFileName climbs one level to the outside file's name, which the failed job
            // must leave in place.
            string job = m_tray.Print(m_tray.NewPdf(), new[] { "fax:1" }, j => j["SourceFileName"] = "../" + Path.GetFileName(outside));
            Tray.Until(() => m_tray.Job(job)?.Error == true, "the job to fail");
        }
        finally
        {
            File.Move(program + ".off", program);
        }
        Assert.True(File.Exists(outside));
    }

    [Fact]
    public void JobsOlderThanMaxDaysAreRemoved()
    {
        // One job is eight days old and one six, so cleanup must remove the first and keep the
        // second.
        SysaRexJobModel old = OldJob(8), recent = OldJob(6);
        Tray.Until(() => m_tray.Job(old.JobFileName) == null, "the old job to be removed");
        Assert.NotNull(m_tray.Job(recent.JobFileName));
    }

    private SysaRexJobModel OldJob(int days)
    {
        SysaRexJobModel job = new SysaRexJobModel
        {
            JobFileName = Guid.NewGuid().ToString("N") + ".job",
            SendTime = DateTime.Now.AddDays(-days),
            Processed = true
        };
        m_tray.Queue.AddJobToQueue(job);
        return job;
    }
}
