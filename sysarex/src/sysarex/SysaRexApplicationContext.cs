/*
 * Runs the tray program: a tray icon with its menu, a local HTTP server that receives print jobs
 * as JSON, a job queue, and hand-over of each job to the chosen print target's send program. Data
 * flows OnHttpData → ProcessPrintData, which writes a .job file beside the job's PDF inside the
 * queue folder and adds a queue row; a 500 ms timer then calls ProcessJobs. ProcessJobs writes the
 * job's files back out, starts the target's executable with the .job path, waits for it, and reads
 * the result that program wrote into the same file. While collecting is on, new jobs carry the
 * current collection GUID, and the collect dialog either merges them into one PDF job or marks
 * them deleted. Other timers re-register with the printer hub, reset the tooltip and watch two
 * named events through which another process can stop the program; balloon and exit calls from
 * timer threads are posted to the UI context captured at start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Security;
using System.Drawing;
using System.Resources;
using SQLite;
using Application = System.Windows.Forms.Application;
using Exception = System.Exception;
using ToolTipIcon = System.Windows.Forms.ToolTipIcon;
using Timer = System.Timers.Timer;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;
using BrareMex.Tools;
using MessageBox = System.Windows.Forms.MessageBox;

namespace sysarex
{
    /// <summary>
    /// Passed to Application.Run, so the message loop lasts until Exit calls Application.Exit. The
    /// context owns the icon, the HTTP server, the registry watcher and every timer.
    /// </summary>
    public class SysaRexApplicationContext : ApplicationContext
    {
        #region Private member variables

        /// <summary>
        /// Stays null when the queue cannot be opened. Exit checks for that and then skips hiding
        /// the icon and stopping the server.
        /// </summary>
        private NotifyIcon m_icon = null;
        /// <summary>
        /// Set when a balloon is shown and cleared by BalloonTipClosed. While it is true,
        /// ShowBalloonText only replaces the balloon's texts and shows no new balloon.
        /// </summary>
        private bool m_balloon_visible = false;
        /// <summary>
        /// Rebuilt from the file configuration by UpdateMainContextMenu. GetCurrentPrintDestination
        /// falls back to index 0, so an empty list makes that call throw.
        /// </summary>
        private List<BrareMexToolStripItem> m_omitems = null;
        private OMHttpServer m_httpserver = null;

        private ManagementEventWatcher m_regwatcher = null;

        private System.Timers.Timer m_register_timer = null;
        /// <summary>
        /// 300000 ms is five minutes between printer hub registrations; the RegisterInterval setter
        /// replaces it.
        /// </summary>
        private int m_register_interval = 300000;
        /// <summary>
        /// Replaced by a new random value on every RegisterToPrinterhub call, that is at start, on
        /// every register tick and on every change of the watched registry value.
        /// </summary>
        private string m_current_api_key = "";
        /// <summary>
        /// The last tooltip text with its log prefix, kept so SetInfoText logs a text only when it
        /// differs from the previous one.
        /// </summary>
        private string m_infotext = "";
        private System.Timers.Timer m_infotext_timer = null;
        private System.Timers.Timer m_job_queue_timer = null;
        private SysaRexLog m_log = null;
        private SysaRexFileConfig m_fileconfig = null;
        private ToolStripMenuItem m_show_log_menuitem = null;
        private ToolStripMenuItem m_show_config_menuitem = null;

        private ToolStripMenuItem m_show_collectordlg_menuitem = null;
        private ToolStripMenuItem m_open_collectordlg_menuitem = null;

        private ToolStripSeparator m_special_separator = null;
        private SysaRexQueue m_omtrayqueue = null;
        /// <summary>
        /// Session-local counterpart of the global event; both are polled by every job-timer tick.
        /// </summary>
        private EventWaitHandle m_eventWaitHandle = null;
        private EventWaitHandle m_globalEventWaitHandle = null;
        /// <summary>
        /// True while ProcessJobs handles a job. Ticks that take the lock meanwhile skip both
        /// ProcessJobs and CleanupQueue.
        /// </summary>
        private bool m_stop_processing = false;

        /// <summary>
        /// Each dialog field is non-null only while that dialog's ShowDialog runs. A second menu
        /// click in that time focuses the open dialog instead of opening another one.
        /// </summary>
        private InformationDialog m_info_dlg = null;
        private PrinterQueueDialog m_queue_dlg = null;
        private PrinterDocCollectDialog m_docCollectDlg = null;

        /// <summary>
        /// Set when the registry watcher cannot start. The next info-text tick, at most 10 s later,
        /// then ends the program.
        /// </summary>
        private bool startErrorOccurred = false;
        /// <summary>
        /// Guid.Empty until ReadCollectGuidFromConfig replaces it during construction.
        /// </summary>
        private Guid m_current_collect_guid = Guid.Empty;
        /// <summary>
        /// Captured after UpdateMainContextMenu has created the ContextMenuStrip. If it is null,
        /// ShowBalloonText and Exit simply run on whatever thread calls them.
        /// </summary>
        private SynchronizationContext m_ui_context = null;
        #endregion
        /// <summary>
        /// The tooltip built from the current target's name; SetInfoText restores it whenever the
        /// info-text timer fires.
        /// </summary>
        public string DefaultInfoText = "";
        /// <summary>
        /// Uses the five-minute default for the register timer.
        /// </summary>
        public SysaRexApplicationContext()
        {
            InitializeSysaRexContext(300000);
        }

        public SysaRexApplicationContext(int RegisterInterval)
        {
            InitializeSysaRexContext(RegisterInterval);
        }
        /// <summary>
        /// The order matters: the log must exist before UpdateMainContextMenu and the
        /// RegisterInterval setter, which both write to it. m_icon must exist before
        /// UpdateMainContextMenu assigns its menu, and m_httpserver before RegisterToPrinterhub
        /// asks it for its URL. The job timer starts last, once everything ProcessJobs uses is set.
        /// </summary>
        private void InitializeSysaRexContext(int RegisterInterval)
        {
            // Initial start.
            m_fileconfig = new SysaRexFileConfig();

            // Open the queue file (or create it first).
            try
            {
                // GetLogonUserQueueFolder creates the folder when it is missing. Any exception
                // here, from the folder or the queue, is shown in a message box.
                m_omtrayqueue = new SysaRexQueue(Program.GetLogonUserQueueFolder());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, _res("ids_sqlite_error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                // At this point m_icon and m_ui_context are both still null, so Exit goes straight
                // to Application.Exit.
                Exit(null, null);
                // No server, timer or icon without a queue: they would keep the program running.
                return;
            }
            // Create a global event and an application-local event.

            m_globalEventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, @"Global\StopFFtray");
            // Both events are auto-reset: one Set is consumed by the single WaitOne that sees it.
            // The Global\ prefix puts the first event in the namespace shared by all sessions,
            // while this one lives in the session's own namespace.
            m_eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, @"StopFFtray");
            // Lets processes running under other accounts open and signal the events.
            UpdateEventsSecurity(m_globalEventWaitHandle);
            UpdateEventsSecurity(m_eventWaitHandle);
            // Reading and then saving persists the GUID: a GUID made up when nothing is stored is
            // written back at once, and an existing one is written back unchanged.
            ReadCollectGuidFromConfig();
            SaveCollectGuidToConfig();

            // Deletes leftovers from earlier runs before anything in this run can write to the
            // temp folder.
            Program.CleanupTempFolder();
            m_icon = new NotifyIcon();
            m_icon.Icon = Properties.Resources.om8icon;
            m_icon.Visible = true;
            m_icon.BalloonTipText = "";
            m_icon.BalloonTipTitle = "";
            m_icon.BalloonTipIcon = ToolTipIcon.Info;
            m_icon.Text = "";
            m_icon.MouseMove += new MouseEventHandler(BrareMexItemMouseMove);
            m_icon.BalloonTipClosed += new EventHandler(OnBrareMexItemBalloonClosed);
            m_icon.MouseClick += new MouseEventHandler(BrareMexItemMouseClick);
            // A click on any balloon, error or maintenance, opens the queue dialog.
            m_icon.BalloonTipClicked += new EventHandler(OnBalloonTextClicked);

            m_log = new SysaRexLog();
            // Must run before the first log entry is written.
            m_log.CreateLogPath();
            // Generate a start entry for better orientation in the log file.
            m_log.Information("");
            m_log.Information("---------------------------------------------------------------");
            m_log.Information(string.Format("Starting client tray application for user '{0}'.", Program.GetLogonUsername()));
            m_log.Information(string.Format("The current directory is {0}'.", Directory.GetCurrentDirectory()));
            // ContextMenu related submenu entries.
            m_show_log_menuitem = new ToolStripMenuItem(_res("ids_menu_show_log"), null, new EventHandler(OnShowLog));
            m_show_config_menuitem = new ToolStripMenuItem(_res("ids_menu_show_config"), null, new EventHandler(OnShowConfig));

            m_show_collectordlg_menuitem = new ToolStripMenuItem(_res("ids_menu_use_collect"), null, new EventHandler(OnUseCollect));
            m_open_collectordlg_menuitem = new ToolStripMenuItem(_res("ids_menu_open_collect"), null, new EventHandler(OpenCollectDialog));

            m_special_separator = new ToolStripSeparator();
            // Builds the print target items from the configuration, so it needs m_log and m_icon
            // to exist already.
            UpdateMainContextMenu();
            m_ui_context = SynchronizationContext.Current;
            try
            {
                SysaRexFileConfig fileconfig = new SysaRexFileConfig();
                // A separate config instance reads the saved collecting state; any failure leaves
                // collecting off.
                m_show_collectordlg_menuitem.Checked = fileconfig.GetCurrentCollectionState();
            }
            catch
            {
                m_show_collectordlg_menuitem.Checked = false;
            }

            // Create our http server. We will listen on 'localhost'.
            // We are just using the http server to receive a print job in form of a
            // string of a json structure.
            m_httpserver = new OMHttpServer("localhost");
            m_httpserver.Protocol = OMHttpServerProtocol.OMHttpServerProtocolHttp;
            m_httpserver.DataReceived += new OMHttpServer.OMHttpServerDataReceivedEventHandler(OnHttpData);
            m_httpserver.StartServer();


            // Do one single register on printer hub on application start.
            RegisterToPrinterhub(true);
            // Watch the API key in the registry to register again when it changes.

            string query = "";
            // The WQL event fires when the named value under that HKEY_LOCAL_MACHINE key changes.
            query += @"SELECT * FROM RegistryValueChangeEvent ";
            // The backslashes of the key path are doubled because WQL string literals use
            // backslash as an escape; a path A\B is written A\\B in the query.
            query += @"WHERE Hive='HKEY_LOCAL_MACHINE' AND KeyPath='" + @"Software\Priroza\FaxClient".Replace(@"\", @"\\") + @"' AND ValueName='" + @"APIKey" + @"'";

            try
            {
                // Any failure in building or starting the watcher is only logged. It sets
                // startErrorOccurred, and that ends the program at the next info-text tick.
                WqlEventQuery wql_eventquery = new WqlEventQuery(query);
                m_regwatcher = new ManagementEventWatcher(wql_eventquery);
                m_regwatcher.EventArrived += new EventArrivedEventHandler(OnPrinterhubApiKeyChanged);
                m_regwatcher.Start();
            }
            catch (Exception ex)
            {
                m_log.Error(string.Format("The registry watcher cannot be started for '{0}'. {1}", @"Software\Priroza\FaxClient", ex.Message));
                startErrorOccurred = true;
            }

            // Use periodic registration calls to printer hub.
            this.RegisterInterval = RegisterInterval;

            // Starting timer for infotext reset
            m_infotext_timer = new System.Timers.Timer(10000);
            // Every 10 s the tooltip returns to the default text. SetInfoText restarts this timer,
            // so each new text gets a full 10 s before it is replaced.
            m_infotext_timer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnInfoTextTimerElapsed);
            m_infotext_timer.AutoReset = true;
            m_infotext_timer.Start();


            // Starting timer for job queue processing.
            m_job_queue_timer = new System.Timers.Timer(500);
            // Elapsed runs on thread-pool threads, so ticks can run side by side; the lock in
            // OnProcessJobViaTimer serializes them.
            m_job_queue_timer.Elapsed += new System.Timers.ElapsedEventHandler(OnProcessJobViaTimer);
            m_job_queue_timer.AutoReset = true;
            m_job_queue_timer.Start();
        }

        private void SaveCollectGuidToConfig()
        {
            OMRegistryConfig rc = new OMRegistryConfig("FaxClient");
            // Guid.ToString gives the hyphenated form of 32 hex digits, which
            // ReadCollectGuidFromConfig parses back.
            rc.SetValue("CollectionGuid", m_current_collect_guid.ToString());
        }

        private void ReadCollectGuidFromConfig()
        {
            OMRegistryConfig rc = new OMRegistryConfig("FaxClient");
            // A fresh GUID string is passed as GetValue's second argument. GuidConverter then
            // parses whatever string comes back; a string that is not a GUID makes the conversion
            // throw, and nothing in the constructor catches it.
            string guid = rc.GetValue("CollectionGuid", Guid.NewGuid().ToString());
            System.ComponentModel.GuidConverter converter = new System.ComponentModel.GuidConverter();
            m_current_collect_guid = (Guid)converter.ConvertFromString(guid);
        }

        private void CreateNewCollectGuid()
        {
            // Jobs queued with the previous GUID no longer belong to the current collection. Later
            // jobs start a new one, and the new GUID is also stored in the registry.
            m_current_collect_guid = Guid.NewGuid();
            SaveCollectGuidToConfig();
        }

        private Guid GetCurrentCollectGuid()
        {
            return m_current_collect_guid;
        }

        /// <summary>
        /// On a host without access control for events, the handle keeps its default security and
        /// the program carries on.
        /// </summary>
        private void UpdateEventsSecurity(EventWaitHandle eventhandle)
        {
            EventWaitHandleSecurity securitySettings;
            try
            {
                securitySettings = eventhandle.GetAccessControl();
            }
            catch (PlatformNotSupportedException)
            {
                // No access control for events on this host (Mono): the event keeps its default security.
                return;
            }
            // The World SID with FullControl lets any account open the event and set it.
            System.Security.AccessControl.EventWaitHandleAccessRule rule = new System.Security.AccessControl.EventWaitHandleAccessRule(
                new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null),
                System.Security.AccessControl.EventWaitHandleRights.FullControl,
                System.Security.AccessControl.AccessControlType.Allow);
            securitySettings.AddAccessRule(rule);
            eventhandle.SetAccessControl(securitySettings);
        }

        /// <summary>
        /// Besides resetting the tooltip, this tick performs the deferred exit after a start error.
        /// </summary>
        private void OnInfoTextTimerElapsed(Object sender, System.Timers.ElapsedEventArgs e)
        {
            UpdateDefaultInfotext();
            if (startErrorOccurred)
            {
                // Called from a timer thread, so Exit posts itself to the UI context.
                this.Exit(null, null);
            }
        }

        private void OnProcessJobViaTimer(object sender, ElapsedEventArgs e)
        {
            // The global event is checked first. Each WaitOne may block 250 ms, so a tick with no
            // signal takes about 500 ms, as long as the timer interval.
            if (m_globalEventWaitHandle.WaitOne(250, false))
            {
                OnExternalStopRequest(true);
            }
            else if (m_eventWaitHandle.WaitOne(250, false))
            {
                OnExternalStopRequest(false);
            }
            else
            {
                // Ticks overlap (each waits up to 500 ms above): without the lock two of them can
                // pass the flag together, take the same job and send it twice.
                lock (m_job_queue_timer)
                {
                    // The flag is tested inside the lock, so a tick that got in after a job
                    // finished sees the flag cleared.
                    if (!m_stop_processing)
                    {
                        // We should process jobs here.
                        ProcessJobs();
                        // Then it is time of cleanup the queue from old entries.
                        CleanupQueue();
                    }
                }
            }
        }

        private void CleanupQueue()
        {
            // Falls back to 7 days when the Queue section is null or the configuration cannot be
            // read; a read that throws, also through a null MenuItemsConfiguration, lands in the
            // catch.
            int maxdays = 0;
            try
            {
                SysaRexFileCfg Config = m_fileconfig.ReadData();
                if (Config.MenuItemsConfiguration.Queue != null)
                {
                    maxdays = Config.MenuItemsConfiguration.Queue.MaxDays;
                }
                else
                {
                    maxdays = 7;
                }
            }
            catch
            {
                maxdays = 7;
            }
            // Runs on every tick that passes the lock while no job is being processed, that is up
            // to about twice a second.
            m_omtrayqueue.RemoveAllJobsOlderThanSpecificDays(maxdays);
        }

        /// <summary>
        /// Called on a job-timer thread, so the balloon and the exit are both posted to the UI
        /// context and run in that order. The one-second sleep only holds this tick.
        /// </summary>
        private void OnExternalStopRequest(bool global)
        {
            if (global)
            {
                m_log.Information("OnProcessJobViaTimer(): Global exit request from outside detected.");
            }
            else
            {
                m_log.Information("OnProcessJobViaTimer(): Exit request from outside detected.");
            }
            ShowBalloonText(_res("ids_maintenance"), _res("ids_maintenance_stop"), ToolTipIcon.Warning);
            System.Threading.Thread.Sleep(1000);
            
            Exit(null, null);
        }

        /// <summary>
        /// Merges the jobs of a collection into one new queue job. The last job supplies the JSON
        /// template, the receivers and the send time, the PDFs are merged in list order, and the
        /// source rows are removed only on success. An empty list returns true and does nothing;
        /// any failure is logged and returns false, and the source jobs stay queued.
        /// </summary>
        public bool CreateCollectedJobFiles(List<SysaRexJobModel> jobs)
        {
            try
            {
                // Generate unique name, like during collection.
                string UniqueFilename = CreateUniqueFilename();

                if (jobs.Count == 0)
                {
                    return true;
                }
                // The last job's stored JSON is the base of the merged job; the fields below
                // overwrite its receivers, send time, command text, pages and file path.
                PrinterhubJob pjob = PrinterhubJob.FromJson(jobs.Last().JobFileContent);

                // Set correct address(es) to JobData.
                SetAddressesToJobJson(jobs.Last().Receiver, ref pjob);

                // Set correct date/time to JobData.
                SetSendTimeToJobJson(jobs.Last().SendTime, ref pjob);

                // Set the correct type of printing.
                JoinCommands(ref pjob);

                // Add information about collected input files.
                AddCollectionInformationToJobJson(jobs, ref pjob);

                string DestinationFilepath = Program.GetLogonUserQueueFolder() + UniqueFilename + ".pdf";
                // Writes the merged PDF straight into the queue folder under the new unique name.
                // A result of 0 means the merge failed and was already logged.
                int pages = MergePDFFiles(jobs, DestinationFilepath);
                if (pages == 0)
                {
                    throw new InvalidOperationException("The collected documents cannot be merged.");
                }
                // The merged job is sent as a single part holding the total page count; the same
                // values are copied into the trace section.
                pjob.Cmd.Pages = pages;
                pjob.Cmd.Parts = 1;
                pjob.FilePath = DestinationFilepath;

                pjob.Trace.EmbCmds.Pages = pjob.Cmd.Pages;
                pjob.Trace.EmbCmds.Parts = 1;
                pjob.Trace.EmbCmds.Part = 1;

                // The .job file gets the same base name as the merged .pdf, so ProcessJobs and
                // RemoveJobFiles can derive one from the other.
                File.WriteAllText(Program.GetLogonUserQueueFolder() + UniqueFilename + ".job", IndentJson(Serialize.ToJson(pjob)));

                SysaRexJobModel job = new SysaRexJobModel();
                // SplitReceiverList's items joined again with commas; for example "a; b,c" becomes
                // "a,b,c".
                job.Receiver = string.Join(",", pjob.Cmd.Receiver);
                job.Subject = pjob.Cmd.Parameters.Subject;
                job.SendTime = DateTime.Now;
                job.Originator = pjob.Cmd.Parameters.UserName;
                // Only the file name is stored; CreateJobFiles and ProcessJobs put the queue
                // folder in front of it.
                job.JobFileName = FilenameHelper.GetFilename(UniqueFilename + ".job");
                job.JobFileContent = IndentJson(Serialize.ToJson(pjob));
                job.AttachmentName = pjob.SourceFileName;
                // The merged PDF's bytes go into the queue row, which CreateJobFiles writes back
                // out before sending.
                job.Attachment = File.ReadAllBytes(pjob.FilePath);
                job.Pages = Convert.ToInt32(pjob.Cmd.Pages);
                job.SendType = 0; // for fax number list.
                job.Processed = false;
                job.Deleted = false; // Default value.
                job.CollectionOrdering = 0;
                // Guid.Empty keeps the merged job out of every collection, while ProcessPrintData
                // gives new jobs the current collection GUID when collecting is on.
                job.CollectionGuid = Guid.Empty;
                job.CollectedAndMerged = true; // Mark the job as 'collected and merged from other jobs'.               
                // The merged job is queued before the source rows are removed.
                m_omtrayqueue.AddJobToQueue(job);
                m_log.Information(string.Format("CreateCollectedJobFiles(): Added job '{0}.job' to.", UniqueFilename));
                SetInfoTextPrint(pjob.SourceFileName);
                // We will remove only the interim collection files.
                // Other output is not removed intentionally, as the files must be kept (the files are in the queue)
                // or the files will be removed by policy (queue cleanup timer).
                foreach (SysaRexJobModel j in jobs)
                {
                    m_omtrayqueue.RemoveJob(j);
                }
                return true;
            }
            catch (Exception ex)
            {
                m_log.Error("CreateCollectedJobFiles(): The job files cannot be created. " + ex.Message);
            }
            return false;
        }

        private string CreateUniqueFilename()
        {
            // DateTime.ToBinary of a local time has its top bit set, so the number is negative and
            // the name reads "sysarex-" followed by digits. Two calls within the same clock tick
            // give the same name.
            return string.Format("sysarex{0}", DateTime.Now.ToBinary());
        }

        private List<string> SplitReceiverList(string Receiver)
        {
            List<string> Items = new List<string>();
            try
            {
                // Splits on commas and semicolons and trims each part. "a; ;b" gives "a", "" and
                // "b", because a blank part is dropped only when it is already empty before
                // trimming. A null input throws inside the try and yields an empty list.
                foreach (string s in Receiver.Split(new string[] { ",", ";" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    Items.Add(s.Trim());
                }
            }
            catch
            {
            }
            return Items;
        }

        private void SetAddressesToJobJson(string Addresses, ref PrinterhubJob JobData)
        {
            // Two separate splits, so Cmd and Trace hold different list objects with equal
            // contents.
            JobData.Cmd.Receiver = SplitReceiverList(Addresses);
            JobData.Trace.EmbCmds.Receiver = SplitReceiverList(Addresses);
        }

        private void SetSendTimeToJobJson(DateTime SendTime, ref PrinterhubJob JobData)
        {
            // Zero-padded year-month-day-hour:minute; month 7, day 3, 9:05 gives a text ending in
            // "-07-03-09:05".
            string SendTimeText = string.Format("{0:D4}-{1:D2}-{2:D2}-{3:D2}:{4:D2}",
                SendTime.Year, SendTime.Month, SendTime.Day, SendTime.Hour, SendTime.Minute);
            // Creates any missing section first, so the four assignments below cannot meet a null.
            if (JobData.Cmd == null) { JobData.Cmd = new Cmd(); }
            if (JobData.Cmd.Commands == null) { JobData.Cmd.Commands = new Commands(); }
            if (JobData.Cmd.Parameters == null) { JobData.Cmd.Parameters = new Parameters(); }
            if (JobData.Trace == null) { JobData.Trace = new Trace(); }
            if (JobData.Trace.EmbCmds == null) { JobData.Trace.EmbCmds = new EmbCmds(); }
            if (JobData.Trace.EmbCmds.Commands == null) { JobData.Trace.EmbCmds.Commands = new Commands(); }
            if (JobData.Trace.EmbCmds.Parameters == null) { JobData.Trace.EmbCmds.Parameters = new Parameters(); }

            // The same text goes into the command Z value and the SendTime parameter, in both Cmd
            // and the trace copy.
            JobData.Cmd.Commands.Z = SendTimeText;
            JobData.Cmd.Parameters.SendTime = SendTimeText;
            JobData.Trace.EmbCmds.Commands.Z = SendTimeText;
            JobData.Trace.EmbCmds.Parameters.SendTime = SendTimeText;
        }

        /// <summary>
        /// Joins every set command value with its letter as prefix, in the fixed order B, C, K, E,
        /// P, S, Z, U, separated by ";"; B="1" and Z="t" give "B1;Zt". Must run after
        /// SetSendTimeToJobJson, which creates the Trace.EmbCmds written to on the last line.
        /// </summary>
        private void JoinCommands(ref PrinterhubJob JobData)
        {
            List<string> items = new List<string>();
            if (JobData.Cmd == null) { JobData.Cmd = new Cmd(); }
            if (JobData.Cmd.Commands == null) { JobData.Cmd.Commands = new Commands(); }

            if (JobData.Cmd.Commands.B != null) items.Add("B" + JobData.Cmd.Commands.B);
            if (JobData.Cmd.Commands.C != null) items.Add("C" + JobData.Cmd.Commands.C);
            if (JobData.Cmd.Commands.K != null) items.Add("K" + JobData.Cmd.Commands.K);
            if (JobData.Cmd.Commands.E != null) items.Add("E" + JobData.Cmd.Commands.E);
            if (JobData.Cmd.Commands.P != null) items.Add("P" + JobData.Cmd.Commands.P);
            if (JobData.Cmd.Commands.S != null) items.Add("S" + JobData.Cmd.Commands.S);
            if (JobData.Cmd.Commands.Z != null) items.Add("Z" + JobData.Cmd.Commands.Z);
            if (JobData.Cmd.Commands.U != null) items.Add("U" + JobData.Cmd.Commands.U);

            JobData.Cmd.Text = string.Join(";", items.ToArray());
            JobData.Trace.EmbCmds.SubCommands = JobData.Cmd.Text;
        }

        private void AddCollectionInformationToJobJson(List<SysaRexJobModel> Jobs, ref PrinterhubJob JobData)
        {
            JobData.SysaRexInfo = new SysaRexInfo();
            // Recipients keeps the raw receiver string of the last job, not the split list.
            JobData.SysaRexInfo.Recipients = Jobs.Last().Receiver;
            JobData.SysaRexInfo.CollectedDocument = 1;
            // Copied from Commands.Z, so this must run after SetSendTimeToJobJson has filled it.
            JobData.SysaRexInfo.SendTime = JobData.Cmd.Commands.Z;
            JobData.SysaRexInfo.CollectionGuid = GetCurrentCollectGuid().ToString();

            // One entry per source job, in list order, with its name and page count.
            JobData.SysaRexInfo.OriginalDocuments = new List<OriginalDocument>();
            foreach (SysaRexJobModel j in Jobs)
            {
                OriginalDocument doc = new OriginalDocument();
                doc.FileName = j.AttachmentName;
                doc.Pages = j.Pages;
                JobData.SysaRexInfo.OriginalDocuments.Add(doc);
            }
        }

        /// <summary>
        /// One job: its bytes are written unchanged and opened only to count the pages. Several
        /// jobs: every page is copied in list order into a new document, whose title and subject
        /// come from the first job. Any exception is logged and gives 0.
        /// </summary>
        private int MergePDFFiles(List<SysaRexJobModel> jobs, string DestinationFilepath)
        {
            try
            {
                if (jobs.Count == 1)
                {
                    File.WriteAllBytes(DestinationFilepath, jobs[0].Attachment);
                    PdfDocument djob = PdfReader.Open(DestinationFilepath, PdfDocumentOpenMode.Import);
                    return djob.PageCount;
                }
                else
                {
                    PdfDocument outputDocument = new PdfDocument();
                    int counter = 0;
                    foreach (SysaRexJobModel m in jobs)
                    {
                        // PDFsharp lets pages be added to another document only from a document
                        // opened in Import mode.
                        PdfDocument inputDocument = PdfReader.Open(new MemoryStream(m.Attachment), PdfDocumentOpenMode.Import);
                        if (counter == 0)
                        {
                            // Copy document information.
                            outputDocument.Info.Title = inputDocument.Info.Title;
                            outputDocument.Info.Subject = inputDocument.Info.Subject;
                        }
                        int count = inputDocument.PageCount;
                        // Iterate pages.
                        for (int idx = 0; idx < count; idx++)
                        {
                            // Get the page from the external document...
                            PdfPage page = inputDocument.Pages[idx];
                            // ...and add it to the output document.
                            outputDocument.AddPage(page);
                        }
                        counter++;
                    }
                    // Inputs of 3 and 2 pages give 5.
                    int pages = outputDocument.PageCount;
                    // Save the document...
                    outputDocument.Save(DestinationFilepath);
                    return pages;
                }
            }
            catch (Exception ex)
            {
                m_log.Error("MergePDFFiles(): The pdf files cannot be merged. " + ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Writes the .job text and the attachment into the queue folder; a file that already
        /// exists is left as it is. The attachment path is the job file path without its extension
        /// plus the attachment's extension. Returns false at the first write that fails.
        /// </summary>
        public bool CreateJobFiles(SysaRexJobModel job)
        {
            // Create the job and attachment files at one sweep.
            string jobfilename = Program.GetLogonUserQueueFolder() + job.JobFileName;
            string attachmentfilename = FilenameHelper.GetFullPathWithoutExtension(jobfilename) + "." + FilenameHelper.GetExtension(job.AttachmentName);

            m_log.Information("CreateJobFiles(): Creating job files.");
            if (!File.Exists(jobfilename))
            {
                try
                {
                    File.WriteAllText(jobfilename, job.JobFileContent);
                }
                catch
                {
                    return false;
                }
            }
            // Logged as created even when the file was already there and nothing was written.
            m_log.Information(string.Format("CreateJobFiles(): Created: " + jobfilename));

            if (!File.Exists(attachmentfilename))
            {
                try
                {
                    File.WriteAllBytes(attachmentfilename, job.Attachment);
                }
                catch
                {
                    return false;
                }
            }
            m_log.Information(string.Format("CreateJobFiles(): Created: " + attachmentfilename));
            return true;
        }

        /// <summary>
        /// Always deletes the .job file; with allfiles it also deletes the attachment by its own
        /// name and the .pdf with the job file's base name. Substring drops the last four
        /// characters, so "x.job" gives "x.pdf"; a job file name shorter than four characters
        /// throws before anything is deleted.
        /// </summary>
        public void RemoveJobFiles(SysaRexJobModel job, bool allfiles)
        {
            string jobfilename = Program.GetLogonUserQueueFolder() + job.JobFileName;
            string pdfname = Program.GetLogonUserQueueFolder() + FilenameHelper.GetFilename(job.AttachmentName);
            string oldpdfname = Program.GetLogonUserQueueFolder() + job.JobFileName.Substring(0, job.JobFileName.Length - 4) + ".pdf";

            m_log.Information("RemoveJobFiles(): Removing job files.");
            try
            {
                // File.Delete does not throw for a missing file, so the catch only sees files that
                // cannot be deleted or bad paths.
                File.Delete(jobfilename);
                m_log.Information("RemoveJobFiles(): Removed: " + jobfilename);
            }
            catch (Exception ex)
            {
                m_log.Error("RemoveJobFiles(): Removing failed: " + jobfilename);
                m_log.Error("RemoveJobFiles(): " + ex.Message);
            }
            if (allfiles)
            {
                m_log.Information("RemoveJobFiles(): Removing *.pdf file too.");
                try
                {
                    // A failure here is ignored without a log entry.
                    File.Delete(pdfname);
                }
                catch { }
                try
                {
                    File.Delete(oldpdfname);
                    m_log.Information("RemoveJobFiles(): Removed: " + oldpdfname);
                }
                catch (Exception ex)
                {
                    m_log.Error("RemoveJobFiles(): Removing failed: " + oldpdfname);
                    m_log.Error("RemoveJobFiles(): " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns null on any read or parse failure; ProcessJobs treats that as an unknown result
        /// status.
        /// </summary>
        public PrinterhubJob GetDataFromJobFile(string JobfilePath)
        {
            try
            {
                string jobdata = File.ReadAllText(JobfilePath);
                PrinterhubJob pjob = Newtonsoft.Json.JsonConvert.DeserializeObject<PrinterhubJob>(jobdata);
                return pjob;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Writes compact JSON, unlike the indented .job files written elsewhere; returns false on
        /// any failure.
        /// </summary>
        public bool SaveDataToJobFile(PrinterhubJob Data, string JobfilePath)
        {
            try
            {
                string jsondata = Newtonsoft.Json.JsonConvert.SerializeObject(Data);
                File.WriteAllText(JobfilePath, jsondata);
                return true;
            }
            catch
            {
            }
            return false;
        }

        #region Courier events
        private void BrareMexItemMouseClick(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Any balloon click ends up in the queue dialog.
        /// </summary>
        private void OnBalloonTextClicked(object sender, EventArgs e)
        {
            OnViewQueue(sender, e);
        }
        #endregion

        #region Main context management
        /// <summary>
        /// Called at start and after the configuration dialog closes with OK; the print target
        /// items are created anew each time from the configuration.
        /// </summary>
        private void UpdateMainContextMenu()
        {
            // Create the ToolStrip entries for the different BrareMex print targets.
            m_omitems = CreateBrareMexItemList();

            // The log, config and collect items are reused: Mono draws and clicks an item in the new
            // menu only once it has left the menu it had before.
            if (m_icon.ContextMenuStrip != null)
            {
                m_icon.ContextMenuStrip.Items.Clear();
            }
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.RenderMode = ToolStripRenderMode.Professional;

            // Info, separator and Queue fill indexes 0 to 2, which is why ContextMenuIsOpening
            // inserts its items from index 3, right after Queue.
            menu.Items.Add(new ToolStripMenuItem(_res("ids_menu_info"), Properties.Resources.om8icon32, new EventHandler(OnInformation)));
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(new ToolStripMenuItem(_res("ids_menu_queue"), null, new EventHandler(OnViewQueue)));
            menu.Opening += new System.ComponentModel.CancelEventHandler(ContextMenuIsOpening);

            // The log and config items are switched on or off when the menu opens,
            // depending on the control key and the configuration.
            menu.Items.Add(m_show_log_menuitem);
            menu.Items.Add(m_show_config_menuitem);
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(m_show_collectordlg_menuitem);
            menu.Items.Add(m_open_collectordlg_menuitem);
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(new ToolStripMenuItem(_res("ids_menu_quit"), null, new EventHandler(Exit)));

            m_icon.ContextMenuStrip = menu;
            // Refreshes the tooltip with the name of the newly built checked target.
            UpdateDefaultInfotext();
        }

        /// <summary>
        /// The three built-in mode names map to localized menu texts; any other mode, such as a
        /// custom item, keeps DefaultName.
        /// </summary>
        private string GetDisplayModeName(string FileConfigModeAttributeName, string DefaultName)
        {
            string DisplayName = DefaultName;
            if (FileConfigModeAttributeName == "outlook")
            {
                return _res("ids_menu_outlook");
            }
            else if (FileConfigModeAttributeName == "webclient")
            {
                return _res("ids_menu_webclient");
            }
            else if (FileConfigModeAttributeName == "notes")
            {
                return _res("ids_menu_notes");
            }
            return DisplayName;
        }
        /// <summary>
        /// Returns the name of the first checked item, or "" when none is checked, and the tooltip
        /// then shows an empty target name.
        /// </summary>
        private string GetCurrentModeName()
        {
            foreach (BrareMexToolStripItem i in m_omitems)
            {
                if (i.Checked) { return GetDisplayModeName(i.FileConfigModeAttributeName, i.Name); }
            }
            return "";
        }
        private void UpdateDefaultInfotext()
        {
            string CurrentModeName = GetCurrentModeName();
            string NewInfotext = string.Format(_res("ids_infotext"), CurrentModeName);
            DefaultInfoText = NewInfotext;
            SetInfoText(DefaultInfoText);
        }

        /// <summary>
        /// Runs at each opening and re-reads the configuration. With Ctrl held, the separator and
        /// the log item go in at indexes 3 and 4, and the config item at 5 when the configuration
        /// is customizable. Without Ctrl, a customizable configuration drops only the log item and
        /// keeps the config item after Queue; otherwise the separator and both items are removed.
        /// </summary>
        private void ContextMenuIsOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ContextMenuStrip cms = sender as ContextMenuStrip;
            SysaRexFileCfg CurrentCfg = m_fileconfig.ReadData(true);
            int insertindex = 3;
            if (OMKeyboardState.IsKeyDown(System.Windows.Forms.Keys.ControlKey))
            {
                cms.Items.Insert(insertindex++, m_special_separator);
                cms.Items.Insert(insertindex++, m_show_log_menuitem);
                if (CurrentCfg.Customizable)
                {
                    cms.Items.Insert(insertindex++, m_show_config_menuitem);
                }
            }
            else
            {
                if (CurrentCfg.Customizable)
                {
                    cms.Items.Remove(m_show_log_menuitem);
                }
                else
                {
                    cms.Items.Remove(m_special_separator);
                    cms.Items.Remove(m_show_log_menuitem);
                    cms.Items.Remove(m_show_config_menuitem);
                }
            }
        }
        #endregion
        #region Event handling
        /// <summary>
        /// Fires when the watched registry value changes and registers again with a new key.
        /// </summary>
        private void OnPrinterhubApiKeyChanged(object sender, ManagementEventArgs args)
        {
            m_log.Information("OnPrinterhubApiKeyChanged(): API key changed. Register to printerhub.");
            RegisterToPrinterhub(false);
        }

        /// <summary>
        /// Any failure, including a null Queue section, gives 7. A configured value is returned as
        /// it stands, 0 included.
        /// </summary>
        private int GetQueueMaxDays()
        {
            try
            {
                return m_fileconfig.ReadData().MenuItemsConfiguration.Queue.MaxDays;
            }
            catch { }
            return 7;
        }

        /// <summary>
        /// Tries the satellite resources first and the default resources second. Only an exception
        /// in both lookups gives "&lt;?&gt;"; an id missing from both without an exception gives
        /// null. Both managers are created anew on every call.
        /// </summary>
        private string _res(string ResourceId)
        {
            System.Resources.ResourceManager rm = new System.Resources.ResourceManager("sysarex.Satellite_Resources.Satellite-Assemblies", this.GetType().Assembly);
            System.Resources.ResourceManager rmdefault = sysarex.Properties.Resources.ResourceManager;
            // Retrieve from satellite assembly (primary resource).
            try
            {
                return rm.GetString(ResourceId) ?? rmdefault.GetString(ResourceId);
            }
            catch
            {
                // Try default resource (secondary resource).
                try
                {
                    return rmdefault.GetString(ResourceId);
                }
                catch
                {
                    // Resource id is unknown, show error.
                    return "<?>";
                }
            }
        }
        /// <summary>
        /// Logs the whole raw payload before it is parsed.
        /// </summary>
        private void OnHttpData(object sender, OMHttpServerReceiveEventArgs e)
        {
            m_log.Information(e.ReceivedData);
            ProcessPrintData(e.ReceivedData);
        }

        /// <summary>
        /// Re-parses the payload to reformat it, and File.CreateText overwrites any existing file.
        /// JObject.Parse throws for JSON that is not an object, and the exception reaches the
        /// caller.
        /// </summary>
        private void SaveJsonFile(string Filename, string JsonPayload, bool indent = true)
        {
            JObject jdata = JObject.Parse(JsonPayload);
            JsonTextWriter Writer = new JsonTextWriter(File.CreateText(Filename));
            if (indent)
            {
                Writer.Formatting = Newtonsoft.Json.Formatting.Indented;
            }
            else
            {
                Writer.Formatting = Newtonsoft.Json.Formatting.None;
            }
            jdata.WriteTo(Writer);
            Writer.Flush();
            Writer.Close();
        }

        /// <summary>
        /// Turns compact JSON into multi-line indented text, for example {"a":1} onto three lines.
        /// </summary>
        private string IndentJson(string JsonSource)
        {
            return JObject.Parse(JsonSource).ToString(Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary>
        /// Process the json data received.
        /// </summary>
        /// <remarks>
        /// In this context we are just telling ourself that we got this print data.
        /// Because of this, we are just injecting this 'event' to the file queue.
        ///  </remarks>
        /// <param name="JsonPrintData">The received print data as json file</param>
        public void ProcessPrintData(string JsonPrintData)
        {
            try
            {
                m_log.Information("ProcessPrintData(): Processing print data.");

                // Save json data into queue path in json file format.
                PrinterhubJob pjob = Newtonsoft.Json.JsonConvert.DeserializeObject<PrinterhubJob>(JsonPrintData);
                // The job's PDF must resolve to a path inside the queue folder; a null or empty
                // FilePath also fails. The exception is caught below, so the job is only logged
                // and dropped.
                if (!IsInsideQueueFolder(pjob.FilePath))
                {
                    throw new InvalidOperationException(string.Format("The file path '{0}' is not inside the queue folder.", pjob.FilePath));
                }
                // The .job file takes the base name of the job's file, so ".../x.pdf" gives
                // ".../x.job".
                string jobfwp = FilenameHelper.GetFullPathWithoutExtension(pjob.FilePath);
                string JobFilename = jobfwp + ".job";

                m_log.Information(string.Format("ProcessPrintData(): Save job to '{0}'.", JobFilename));
                // Written before the row is queued; if a later step throws, the .job file stays on
                // disk without a queue row.
                SaveJsonFile(JobFilename, JsonPrintData, true);

                SysaRexJobModel job = new SysaRexJobModel();
                job.Receiver = string.Join(",", pjob.Cmd.Receiver);
                job.Subject = pjob.Cmd.Parameters.Subject;
                job.SendTime = DateTime.Now;
                job.Originator = pjob.Cmd.Parameters.UserName;
                job.JobFileName = FilenameHelper.GetFilename(JobFilename);
                job.JobFileContent = IndentJson(JsonPrintData);
                job.AttachmentName = pjob.SourceFileName;
                // A missing or unreadable file throws here, and the job is not queued.
                job.Attachment = File.ReadAllBytes(pjob.FilePath);
                job.Pages = Convert.ToInt32(pjob.Cmd.Pages);
                job.SendType = 0; // for fax number list.
                job.Processed = false;
                job.Deleted = false; // Default value.
                job.CollectedAndMerged = false;
                // While collecting is on, the job joins the current collection through the GUID.
                if (IsCollectorDialogEnabled())
                {
                    job.CollectionOrdering = 0;
                    job.CollectionGuid = GetCurrentCollectGuid();
                }
                m_omtrayqueue.AddJobToQueue(job);
                m_log.Information(string.Format("ProcessPrintData(): Added job '{0}' to.", JobFilename));
                SetInfoTextPrint(pjob.SourceFileName);
                // The dialog opens after the job is queued, so it lists the job. An open dialog is
                // only refreshed; otherwise this call waits until the modal dialog closes.
                if (IsCollectorDialogEnabled())
                {
                    OpenCollectDialog(null, null);
                }
            }
            catch (Exception ex)
            {
                m_log.Error("Error processing mailjob.");
                m_log.Error(ex.Message);
            }
        }

        private bool IsCollectorDialogEnabled()
        {
            return m_show_collectordlg_menuitem.Checked;
        }

        /// <summary>
        /// Compares full paths, case-insensitively, against the queue folder with a trailing
        /// separator, so "..." segments are resolved first and a sibling such as ".../Queue2/x"
        /// does not match ".../Queue/".
        /// </summary>
        private bool IsInsideQueueFolder(string FilePath)
        {
            if (string.IsNullOrEmpty(FilePath))
            {
                return false;
            }
            string queuefolder = Program.GetLogonUserQueueFolder();
            string basefolder = string.IsNullOrEmpty(queuefolder) ? Directory.GetCurrentDirectory() : Path.GetFullPath(queuefolder);
            if (!basefolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basefolder += Path.DirectorySeparatorChar;
            }
            string fullpath = Path.GetFullPath(FilePath);
            return fullpath.StartsWith(basefolder, StringComparison.OrdinalIgnoreCase);
        }


        /// <summary>
        /// Handles at most one job per call. It writes the job's files, starts the current target's
        /// executable with the quoted .job path, waits for it, and reads Result from the rewritten
        /// .job. ErrorCode 0 is success; a non-zero code stores the program's error text; a missing
        /// ErrorCode, a missing Result or an unreadable file count as an unknown status. An
        /// exception stores a program-failed error and deletes all files.
        /// </summary>
        public void ProcessJobs()
        {
            // Returns null when no job is waiting, and then nothing happens on this tick.
            SysaRexJobModel job = m_omtrayqueue.GetNextJob();
            if (job != null)
            {
                // Blocks queue cleanup in OnProcessJobViaTimer until the final UpdateJob below has
                // run.
                m_stop_processing = true;
                try
                {
                    CreateJobFiles(job);
                    // Uses the first checked target or else the first one; an empty list throws,
                    // and the job then counts as a program failure.
                    BrareMexToolStripItem activeprinter = GetCurrentPrintDestination();
                    m_log.Information(string.Format("ProcessPrintData(): Process external program '{0}'.",
                        activeprinter.ExecutablePath));

                    // The executable to be started is in the client directory.
                    string jobfilepath = Program.GetLogonUserQueueFolder() + job.JobFileName;
                    Process sendprogram = new Process();
                    sendprogram.StartInfo.FileName = activeprinter.ExecutablePath;
                    // The quotes keep a queue path with spaces as one argument.
                    sendprogram.StartInfo.Arguments = "\"" + jobfilepath + "\"";

                    m_log.Information(string.Format("ProcessPrintData(): Arguments: '{0}'", sendprogram.StartInfo.Arguments));
                    m_log.Information("ProcessPrintData(): Start ...");
                    sendprogram.Start();
                    // Waits without a time limit. Other job-timer ticks wait at the lock in
                    // OnProcessJobViaTimer meanwhile.
                    sendprogram.WaitForExit();
                    m_log.Information("ProcessPrintData(): Process ended.");
                    // The external program is expected to write its result into the same .job file
                    // it was given.
                    PrinterhubJob ResultJob = GetDataFromJobFile(jobfilepath);
                    // This marks that the job is transferred to the 3rd party application, and that the
                    // 3rd party application is responsible for possible errors while processing the job.
                    // Must be done also when the job result is an error.
                    job.Processed = true;

                    job.Errortext = "";
                    job.Error = false;

                    if (ResultJob != null && ResultJob.Result != null)
                    {
                        if (ResultJob.Result.ErrorCode != null)
                        {
                            if (ResultJob.Result.ErrorCode != 0)
                            {
                                job.Error = true;
                                job.Errortext = ResultJob.Result.ErrorText;
                                m_log.Error("ProcessPrintData(): Processing the external program failed.");
                                m_log.Error(string.Format("ProcessPrintData(): {0}", job.Errortext));
                                ShowBalloonText(_res("ids_balloon_error"), _res("ids_balloon_error_common"), ToolTipIcon.Error);
                            }
                        }
                        else
                        {
                            job.Error = true;
                            job.Errortext = _res("ids_balloon_error_unknown_status");
                            m_omtrayqueue.UpdateJob(job);
                            ShowBalloonText(_res("ids_balloon_error"), job.Errortext, ToolTipIcon.Error);
                        }
                    }
                    else
                    {
                        job.Error = true;
                        job.Errortext = _res("ids_balloon_error_unknown_status");
                        ShowBalloonText(_res("ids_balloon_error"), job.Errortext, ToolTipIcon.Error);
                    }

                    // Only the .job file goes on this path; the attachment stays in the queue
                    // folder.
                    RemoveJobFiles(job, false);
                }
                catch (Exception ex)
                {
                    m_log.Error("ProcessPrintData(): Processing the external program failed.");
                    m_log.Error(string.Format("ProcessPrintData(): {0}", ex.Message));
                    job.Error = true;
                    job.Errortext = _res("ids_balloon_error_program_failed");
                    ShowBalloonText(_res("ids_balloon_error"), job.Errortext, ToolTipIcon.Error);
                    // After an exception the attachment files are deleted too.
                    RemoveJobFiles(job, true);
                }
                // Stores the final Processed, Error and Errortext values whichever path was taken.
                m_omtrayqueue.UpdateJob(job);
                m_stop_processing = false;
            }
        }

        /// <summary>
        /// Logs in to the printer hub and then registers the tray URL, the user, the queue folder
        /// and a fresh key. A failure at either step is only logged.
        /// </summary>
        public void RegisterToPrinterhub(bool LogRegister)
        {
            // The local server's URL with "print/" appended is where the hub is told to post jobs.
            string tray_uri = m_httpserver.GetUrl() + @"print/";
            string user = Program.GetLogonUsername();
            string folder = Program.GetLogonUserQueueFolder();
            // Three Base64 parts joined, each of up to 16 characters and possibly ending in "="
            // padding, so padding can appear in the middle of the key.
            m_current_api_key = CreateUserAPIKey() + CreateUserAPIKey() + CreateUserAPIKey();
            OMPrinterhubRegister register = new OMPrinterhubRegister();

            if (LogRegister)
            {
                m_log.Information(string.Format("Registering tray for user '{0}'.", Program.GetLogonUsername()));
                m_log.Information(string.Format("User   : '{0}'.", user));
                m_log.Information(string.Format("URI    : '{0}'.", tray_uri));
                m_log.Information(string.Format("Folder : '{0}'.", folder));
            }
            if (register.PrinterhubLogin())
            {
                if (!register.RegisterSysaRex(tray_uri, user, folder, m_current_api_key))
                {
                    m_log.Error("The registration login to the printer hub service failed.");
                    return;
                }
            }
            else
            {
                m_log.Error("The registration to the printer hub service failed.");
            }
        }

        /// <summary>
        /// Nests two formats: the file name goes into the info text pattern, and that result goes
        /// into the job print pattern.
        /// </summary>
        public void SetInfoTextPrint(string info)
        {
            string infotext= string.Format(_res("ids_infotext"), info);
            string jobtext = string.Format(_res("ids_jobprint"), infotext);
            SetInfoText(jobtext);
        }

        /// <summary>
        /// Set the tray tooltip text.
        /// </summary>
        /// <remarks>
        /// The tooltip text has to be shorter then 64 chars, because it's
        /// the limit for NotifyIcon.Text.
        /// </remarks>
        /// <param name="Text">The new tooltip text. Will be trimmed at 63 chars</param>
        public void SetInfoText(string Text)
        {
            // Stopping and starting again restarts the 10 s countdown after which the tooltip
            // returns to the default text.
            if (m_infotext_timer != null) m_infotext_timer.Stop();
            m_icon.Visible = true;
            // A 70-character text keeps its first 63 characters.
            m_icon.Text = Text.Length > 63 ? Text.Substring(0, 63) : Text;
            string newinfotext = "Tray Information: " + Text;
            // Logs only on change, so the same text set again every 10 s leaves no new log entry.
            if (newinfotext != m_infotext)
            {
                m_log.Information(newinfotext);
            }
            m_infotext = newinfotext;
            if (m_infotext_timer != null) m_infotext_timer.Start();
        }

        public void ShowBalloonText(string Title, string Text, ToolTipIcon Icon, int Timeout)
        {
            // A balloon is a window of the thread that shows it: the job timer's thread has no message
            // loop for it (Mono shows none), so it is shown on the tray's own thread.
            if (m_ui_context != null && SynchronizationContext.Current == null)
            {
                m_ui_context.Post(delegate { ShowBalloonText(Title, Text, Icon, Timeout); }, null);
                return;
            }
            m_icon.BalloonTipText = Text;
            m_icon.BalloonTipTitle = Title;
            m_icon.BalloonTipIcon = Icon;
            // While a balloon is showing, the new texts replace its properties but no new balloon
            // is shown until BalloonTipClosed resets the flag.
            if (!m_balloon_visible)
            {
                m_balloon_visible = true;
                m_icon.ShowBalloonTip(Timeout);
            }
            m_log.Information("Tray Notification: " + Text);
        }

        public void ShowBalloonText(string Title, string Text, ToolTipIcon Icon)
        {
            ShowBalloonText(Title, Text, Icon, 1000);
        }
        #endregion

        #region Event handling

        /// <summary>
        /// Setting the property stops the previous timer and starts a new one with the given
        /// period, repeating by default. Because the setter writes to the log, m_log must be set
        /// before the property is assigned.
        /// </summary>
        public int RegisterInterval
        {
            get { return m_register_interval; }
            set
            {
                m_register_interval = value;
                if (m_register_timer != null) m_register_timer.Stop();
                m_register_timer = new System.Timers.Timer(m_register_interval);
                m_register_timer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnRegisterTimerElapsed);
                m_log.Information("Using registration interval of " + m_register_interval.ToString() + "ms.");
                m_register_timer.Start();
            }
        }

        private void OnRegisterTimerElapsed(Object sender, System.Timers.ElapsedEventArgs e)
        {
            RegisterToPrinterhub(false);
        }

        /// <summary>
        /// Four random bytes are read as an int, the sign bit is masked off to give 0 to
        /// 2147483647, and its decimal digits are Base64-encoded.
        /// </summary>
        private string CreateUserAPIKey()
        {
            byte[] buffer = new byte[4];
            using (System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                rng.GetBytes(buffer);
            }
            // Masking with int.MaxValue clears only the top bit; bytes that read as -5 give
            // 2147483643.
            int key = BitConverter.ToInt32(buffer, 0) & int.MaxValue;

            // The number 12345 gives "MTIzNDU="; at most ten digits give at most 16 characters.
            return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(key.ToString()));
        }

        /// <summary>
        /// Clearing the flag lets the next ShowBalloonText show a new balloon.
        /// </summary>
        private void OnBrareMexItemBalloonClosed(object sender, EventArgs e)
        {
            m_balloon_visible = false;
        }

        private void BrareMexItemMouseMove(object sender, MouseEventArgs e)
        {
        }
        #endregion

        #region BrareMex items handling

        /// <summary>
        /// Adds the three built-in targets when their visibility flags are set, then every custom
        /// item, in that order. Each item is checked when DefaultMode equals its mode name; when
        /// several match, GetCurrentPrintDestination takes the first of them.
        /// </summary>
        private List<BrareMexToolStripItem> CreateBrareMexItemList()
        {
            SysaRexFileCfg cfg = m_fileconfig.ReadData();
            m_log.Information("CreateBrareMexItemList(): Creating print target items.");
            List<BrareMexToolStripItem> items = new List<BrareMexToolStripItem>();
            {
                bool CheckedValue = false;
                if (cfg.MenuItemsConfiguration.OutlookVisible)
                {
                    CheckedValue = (cfg.DefaultMode == "outlook");
                    items.Add(new BrareMexToolStripItem(
                        _res("ids_menu_outlook"), "fmailsend.exe", "outlook",
                        Properties.Resources.outlook32,
                        new EventHandler(BrareMexItemClick), CheckedValue));
                    if (CheckedValue)
                    {
                        m_log.Information("CreateBrareMexItemList(): Outlook is the selected value.");
                    }
                }
                else
                {
                    m_log.Information("CreateBrareMexItemList(): Outlook target is not visible.");
                }
                if (cfg.MenuItemsConfiguration.WebclientVisible)
                {
                    CheckedValue = (cfg.DefaultMode == "webclient");
                    items.Add(new BrareMexToolStripItem(_res("ids_menu_webclient"), "fqsend.exe", "webclient",
                        Properties.Resources.om8icon32,
                        new EventHandler(BrareMexItemClick), CheckedValue));
                    if (CheckedValue)
                    {
                        m_log.Information("CreateBrareMexItemList(): Webclient target is the selected value.");
                    }
                }
                else
                {
                    m_log.Information("CreateBrareMexItemList(): Webclient target is not visible.");
                }
                if (cfg.MenuItemsConfiguration.NotesVisible)
                {
                    CheckedValue = (cfg.DefaultMode == "notes");
                    items.Add(new BrareMexToolStripItem(_res("ids_menu_notes"), "fnotessend.exe", "notes", null,
                        new EventHandler(BrareMexItemClick), CheckedValue));
                    if (CheckedValue)
                    {
                        m_log.Information("CreateBrareMexItemList(): Notes target is the selected value.");
                    }
                }
                else
                {
                    m_log.Information("CreateBrareMexItemList(): Notes target is not visible.");
                }
                if (cfg.MenuItemsConfiguration.CustomItems != null)
                {
                    foreach (SysaRexMenuItemCustom ci in cfg.MenuItemsConfiguration.CustomItems)
                    {
                        m_log.Information("CreateBrareMexItemList(): Custom item '" + ci.Name + "' added.");
                        // A custom item's Name serves as its display text, as its mode name and as
                        // the value compared with DefaultMode.
                        CheckedValue = (cfg.DefaultMode == ci.Name);
                        items.Add(new BrareMexToolStripItem(ci.Name, ci.Executable, ci.Name, ci.Icon,
                            new EventHandler(BrareMexItemClick), CheckedValue));
                        if (CheckedValue)
                        {
                            m_log.Information("CreateBrareMexItemList(): Custom item '" + ci.Name + "' is selected.");
                        }
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Stores the mode name of the current target in the file configuration; any failure is
        /// logged and gives false.
        /// </summary>
        public bool saveCurrentPrintDestination()
        {
            try
            {
                m_log.Information("saveCurrentPrintDestination(): Saving the current configuration.");
                BrareMexToolStripItem CurrentItem = GetCurrentPrintDestination();
                m_log.Information(string.Format("saveCurrentPrintDestination(): Current item: " + CurrentItem.Name));
                m_log.Information("saveCurrentPrintDestination(): Saving configuration to file.");
                m_fileconfig.SaveCurrentMode(CurrentItem.FileConfigModeAttributeName);
                return true;
            }
            catch (Exception ex)
            {
                m_log.Error("saveCurrentPrintDestination(): Error saving current configuration.");
                m_log.Error("saveCurrentPrintDestination(): " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Returns the first checked item, or else the first item; an empty list throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public BrareMexToolStripItem GetCurrentPrintDestination()
        {
            foreach (BrareMexToolStripItem omitem in m_omitems)
            {
                if (omitem.Checked)
                    return omitem;
            }
            return m_omitems[0];
        }

        /// <summary>
        /// Radio-style choice: every item is unchecked, the clicked one is checked and the choice
        /// is saved. Exceptions are swallowed; a sender of another type leaves every item
        /// unchecked, and the first item then becomes the current target.
        /// </summary>
        private void BrareMexItemClick(object sender, EventArgs e)
        {
            BrareMexToolStripItem omitem = sender as BrareMexToolStripItem;
            try
            {
                foreach (BrareMexToolStripItem i in m_omitems)
                {
                    i.Checked = false;
                }
                omitem.Checked = true;
                saveCurrentPrintDestination();
            }
            catch { }

        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// ShowDialog runs a nested message loop, so menu clicks still arrive while the dialog is
        /// open; the non-null field turns them into a focus call.
        /// </summary>
        private void OnInformation(object sender, EventArgs e)
        {
            if (m_info_dlg != null)
            {
                m_info_dlg.Focus();
                return;
            }
            BrareMexToolStripItem CurrentMode = GetCurrentPrintDestination();
            m_info_dlg = new InformationDialog(CurrentMode);
            m_info_dlg.ShowDialog();
            // when dialog has shown, reset the dialogs var
            // this is needed because m_dialog doesn't go out of scope here
            m_info_dlg = null;
        }

        private void OnShowLog(object sender, EventArgs e)
        {
            try
            {
                Program.OpenDocument(m_log.LogPath());
            }
            catch (Exception ex)
            {
                m_log.Error("The logfile cannot be opened.");
                m_log.Error(ex.Message);
            }
        }

        /// <summary>
        /// The configuration dialog works on the current items, the file configuration and the log.
        /// OK rebuilds the menu and the target items from the saved configuration.
        /// </summary>
        private void OnShowConfig(object sender, EventArgs e)
        {
            ConfigDialog dlg = new ConfigDialog(m_omitems, m_fileconfig, m_log);
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                UpdateMainContextMenu();
            }
        }

        /// <summary>
        /// Only switches collecting on or off and saves the state; it opens no dialog.
        /// </summary>
        private void OnUseCollect(object sender, EventArgs e)
        {
            m_show_collectordlg_menuitem.Checked = !m_show_collectordlg_menuitem.Checked;
            SysaRexFileConfig fileconfig = new SysaRexFileConfig();
            fileconfig.SaveCurrentCollectionState(m_show_collectordlg_menuitem.Checked);
        }

        /// <summary>
        /// Collect leaves the jobs queued under the current GUID. Send deletes the temporary files,
        /// merges the collected jobs into one new job and starts a new collection GUID. Delete
        /// marks the selected jobs deleted and keeps the GUID.
        /// </summary>
        private void OpenCollectDialog(object sender, EventArgs e)
        {
            if (m_docCollectDlg != null)
            {
                m_docCollectDlg.Focus();
                // Update the dialog contents.
                m_docCollectDlg.UpdateDialog();
                return;
            }
            BrareMexToolStripItem CurrentPrinter = GetCurrentPrintDestination();
            m_docCollectDlg = new PrinterDocCollectDialog(m_omtrayqueue, CurrentPrinter);
            // Only an OK result is acted on; any other way of closing leaves queue and GUID
            // unchanged.
            if (m_docCollectDlg.ShowDialog() == DialogResult.OK)
            {
                switch (m_docCollectDlg.GetStatus())
                {
                    case CollectStatus.CollectStatusCollect:
                        break;
                    case CollectStatus.CollectStatusSend:
                        m_omtrayqueue.DeleteTempJobFiles(GetCurrentCollectGuid());
                        CreateCollectedJobFiles(m_omtrayqueue.GetCollectedJobs(GetCurrentCollectGuid()));
                        CreateNewCollectGuid();
                        break;
                    case CollectStatus.CollectStatusDelete:
                        m_omtrayqueue.DeleteTempJobFiles(GetCurrentCollectGuid());
                        m_omtrayqueue.MarkSelectedJobsAsDeleted(GetCurrentCollectGuid());
                        break;
                }
            }
            // when dialog has shown, reset the dialogs var
            // this is needed because m_dialog doesn't go out of scope here
            m_docCollectDlg = null;
        }

        /// <summary>
        /// Same re-entry guard as OnInformation; the queue dialog stops its own timer when it
        /// closes.
        /// </summary>
        private void OnViewQueue(object sender, EventArgs e)
        {
            if (m_queue_dlg != null)
            {
                m_queue_dlg.Focus();
                return;
            }
            BrareMexToolStripItem CurrentPrinter = GetCurrentPrintDestination();
            m_queue_dlg = new PrinterQueueDialog(m_omtrayqueue, CurrentPrinter);
            m_queue_dlg.ShowDialog();
            // when dialog has shown, reset the dialogs var
            // this is needed because m_dialog doesn't go out of scope here
            m_queue_dlg = null;
        }

        /// <summary>
        /// Menu and timer exits all end up here. Application.Exit ends the message loop started
        /// with this context.
        /// </summary>
        private void Exit(object sender, EventArgs e)
        {
            // As for balloons: the icon is hidden on the tray's own thread (from a timer's thread,
            // Mono hangs in it).
            if (m_ui_context != null && SynchronizationContext.Current == null)
            {
                m_ui_context.Post(delegate { Exit(sender, e); }, null);
                return;
            }
            // Hide tray icon, otherwise it will remain shown until user mouses over it
            if (m_icon != null)
            {
                m_icon.Visible = false;
                StopServer();
            }
            Application.Exit();
        }

        /// <summary>
        /// Polls IsBusy every 500 ms with no time limit, on the UI thread because Exit posts itself
        /// there, so the tray does not respond during the wait. Only the register timer is stopped
        /// here.
        /// </summary>
        private void StopServer()
        {
            // Stop HTTP server
            m_log.Information("Stopping HTTP server...");
            m_httpserver.StopServer();
            while (m_httpserver.IsBusy)
            {
                System.Threading.Thread.Sleep(500);
            }
            m_log.Information("HTTP server stopped.");
            // Stop event registering
            if (m_register_timer != null) m_register_timer.Stop();
            m_log.Information("Register interval stopped.");
        }
        #endregion

    }
}
