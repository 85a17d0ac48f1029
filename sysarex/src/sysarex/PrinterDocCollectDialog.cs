/*
 * Shows the jobs collected in a tray queue as a reorderable list and turns the user's choice into
 * a collect status plus recipient, send-time and ASAP values for the caller. The constructor fills
 * the list and address field from the queue, and a five-second timer then keeps appending newly
 * collected jobs. Reordering writes a 0-based CollectionOrdering back to each job, and deleting
 * marks jobs in the queue. Send or Collect first copies the merged addresses and send time into
 * every listed job. After closing, the caller reads GetStatus and the Address, SendTime and Asap
 * snapshots taken by SyncOutput.
 */
using BrareMex.Tools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Resources;

namespace sysarex
{
    public class PrinterDocCollectDialog : Form
    {
        /// <summary>
        /// Shared queue that both supplies the listed jobs and receives every change made here:
        /// order, receivers, send time and deletions.
        /// </summary>
        protected SysaRexQueue m_omtrayqueue;
        /// <summary>
        /// Die aktuell ausgewählte BrareMex-Software
        /// </summary>
        protected BrareMexToolStripItem m_current_mode;
        /// <summary>
        /// Polls the queue every 5000 ms, so documents printed while the dialog is open show up
        /// without reopening it.
        /// </summary>
        private System.Timers.Timer m_update_timer;
        /// <summary>
        /// Stays CollectStatusCancel unless Send, Collect or Cancel-collection set it, so closing
        /// via the window frame or OnExit reports Cancel.
        /// </summary>
        private CollectStatus m_status = CollectStatus.CollectStatusCancel;
        /// <summary>
        /// Output snapshot fields, filled by SyncOutput from the controls so callers can still read
        /// them after the form has closed.
        /// </summary>
        private Boolean m_outp_asap = false;
        private String m_outp_address = "";
        private DateTime m_outp_sendtime = DateTime.Now;

        public PrinterDocCollectDialog( SysaRexQueue Queue, BrareMexToolStripItem CurrentMode )
        {
            m_omtrayqueue = Queue;
            m_current_mode = CurrentMode;
            // InitializeComponent must run first because InitializeDialog uses the controls it
            // creates.
            InitializeComponent();
            InitializeDialog();
        }

        /// <summary>
        /// Fills the list and the address field once, starts the refresh timer and places the
        /// window at its saved position clamped to the screen.
        /// </summary>
        private void InitializeDialog()
        {
            // ImageList anlegen
            ImageList imglist = new ImageList();
            // Image index 0 is the plain document icon and index 1 the PDF icon, in the order
            // added here.
            imglist.Images.Add(global::sysarex.Properties.Resources.document16);
            imglist.Images.Add(global::sysarex.Properties.Resources.pdf16);
            m_queue_list.SmallImageList = imglist;
            m_queue_list.ShowItemToolTips = true;
            // The Ctrl-only properties entry and its separator start hidden; OnItemMouseDown shows
            // them only when Ctrl is held.
            m_menu_separator.Visible = false;
            m_menu_properties.Visible = false;
            // Alle Elemente anzeigen
            foreach (var job in m_omtrayqueue.GetCollectedJobs())
            {
                SysaRexCollectListViewItem item = new SysaRexCollectListViewItem(job);
                // Inserting at Items.Count appends, so the list keeps the order in which
                // GetCollectedJobs returns the jobs.
                m_queue_list.Items.Insert(m_queue_list.Items.Count, item);
                AddAddress(job);
            }
            m_update_timer = new System.Timers.Timer(5000);
            m_update_timer.Elapsed += OnUpdateTimerElapsed;
            // With SynchronizingObject set to the form, Elapsed is marshalled onto the UI thread,
            // so UpdateDialog may touch controls directly.
            m_update_timer.SynchronizingObject = this;
            m_update_timer.AutoReset = true;
            m_update_timer.Start();
            UpdateUI();
            UpdateDialog();
            // Dialog positionieren
            Point pos = GetSavedPosition();
            pos = FixPosition(pos);
            Location = pos;
        }

        /// <summary>
        /// Pulls a saved position back inside the screen bounds. Example: screen 1920x1080, window
        /// 600x400, saved (1500, 900): X exceeds 1320 and becomes 1270, Y exceeds 580 and becomes
        /// 580. A negative coordinate becomes 100.
        /// </summary>
        private Point FixPosition(Point location)
        {
            Point pos = location;
            // Fenstergröße holen
            Rectangle win = Bounds;
            // Bildschirmgröße holen
            Rectangle screen = Screen.FromControl(this).Bounds;
            // Position anpassen
            if (location.X > screen.Width - win.Width)
                pos.X = screen.Width - win.Width - 50;
            // The extra 100 pixels keep the window's lower edge clear of the bottom of the screen;
            // X gets a 50-pixel margin only when it is pulled in.
            if (location.Y > screen.Height - win.Height - 100)
                pos.Y = screen.Height - win.Height - 100;
            if (location.X < 0)
                pos.X = 100;
            if (location.Y < 0)
                pos.Y = 100;
            return pos;
        }

        public String Address
        {
            get
            {
                return m_outp_address;
            }
        }

        public DateTime SendTime
        {
            get
            {
                return m_outp_sendtime;
            }
        }

        public Boolean Asap
        {
            get
            {
                return m_outp_asap;
            }
        }

        /// <summary>
        /// Copies the three inputs into the snapshot fields; it runs on every edit and again while
        /// closing, so the snapshot matches the controls at close time.
        /// </summary>
        private void SyncOutput()
        {
            m_outp_asap = m_asap.Checked;
            m_outp_address = m_addresses.Text;
            m_outp_sendtime = m_sendtime.Value;
        }

        public CollectStatus GetStatus()
        {
            return m_status;
        }

        /// <summary>
        /// Die letzte Fensterposition ermitteln
        /// </summary>
        /// <returns>Die letzte Fensterposition</returns>
        private Point GetSavedPosition()
        {
            OMRegistryConfig reg = new OMRegistryConfig("FaxClient");
            Point default_pos = new Point(500, 500);
            // Falls back to (500, 500) when no position was stored; FixPosition then clamps
            // whatever comes back.
            return reg.GetPoint("WindowLocationCollection", default_pos);
        }

        /// <summary>
        /// Die letzte Fensterposition speichern
        /// </summary>
        private void SavePosition()
        {
            OMRegistryConfig reg = new OMRegistryConfig("FaxClient");
            // Runs from OnDialogClosing, so every way of closing the dialog stores the latest
            // location.
            reg.SetPoint("WindowLocationCollection", Location);
        }

        /// <summary>
        /// Looks up a localized string, first in the satellite resource set and then in the
        /// application resources.
        /// </summary>
        private string _res(string ResourceId)
        {
            var resmanager = new ResourceManager("sysarex.Satellite_Resources.Satellite-Assemblies", this.GetType().Assembly);
            var appresmanager = Properties.Resources.ResourceManager;
            try
            {
                // GetString returns null for a key that the satellite set lacks.
                return resmanager.GetString(ResourceId) ?? appresmanager.GetString(ResourceId);
            }
            catch
            {
                // Thrown when the satellite resource set itself cannot be found.
                try
                {
                    return appresmanager.GetString(ResourceId);
                }
                catch
                {
                    return "<?>";
                }
            }
        }

        private void OnUpdateTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            UpdateDialog();
        }

        /// <summary>
        /// Refreshes from the queue: an empty queue clears the list, otherwise jobs not yet listed
        /// are appended and their receivers merged into the address field. Listed items are not
        /// removed here while the queue still has jobs.
        /// </summary>
        public void UpdateDialog()
        {
            List<SysaRexJobModel> jobs = m_omtrayqueue.GetCollectedJobs();
            if(jobs.Count == 0)
                m_queue_list.Items.Clear();
            foreach (var job in jobs)
            {
                SysaRexCollectListViewItem item = new SysaRexCollectListViewItem(job);
                // A job is appended only when no item already has JobFileName as its key, so
                // repeated timer ticks add each new job once.
                if(m_queue_list.Items.ContainsKey(job.JobFileName) == false)
                {
                    m_queue_list.Items.Add(item);
                    AddAddress(job);
                }
            }
            UpdateUI();
        }

        /// <summary>
        /// Merges a job's receivers into the address field without duplicates under
        /// AddressEqualityComparer. Example: field "123; 456", receiver "456,789" gives "123; 456;
        /// 789". Commas and semicolons both split, and empty pieces are dropped.
        /// </summary>
        private void AddAddress(SysaRexJobModel job)
        {
            var parts1 = m_addresses.Text.Split(new string[] { ",", ";" }, StringSplitOptions.RemoveEmptyEntries);
            List<string> all_addresses = new List<string>();
            foreach (var p1 in parts1)
            {
                all_addresses.Add(p1.Trim());
            }
            var parts2 = job.Receiver.Split(new string[] { ",", ";" }, StringSplitOptions.RemoveEmptyEntries);
            AddressEqualityComparer adrcompare = new AddressEqualityComparer();
            foreach (var p2 in parts2)
            {
                if (all_addresses.Contains(p2.Trim(), adrcompare) == false)
                    all_addresses.Add(p2.Trim());
            }
            // Each Text assignment raises TextChanged and therefore SyncOutput, so the snapshot
            // follows the rebuilt string.
            m_addresses.Text = "";
            foreach (var a in all_addresses)
            {
                if (m_addresses.Text != "")
                    m_addresses.Text += "; ";
                m_addresses.Text += a;
            }
        }

        /// <summary>
        /// For each selected job, marks it deleted in the queue, then removes its row; the final
        /// UpdateDialog re-reads the queue and refreshes button states.
        /// </summary>
        private void OnDelete(object sender, EventArgs e)
        {
            foreach (SysaRexCollectListViewItem item in m_queue_list.SelectedItems)
            {
                SysaRexJobModel job = item.GetJob();
                m_omtrayqueue.MarkJobAsDeleted(job);
                m_queue_list.Items.Remove(item);
            }
            UpdateDialog();
        }

        void OnDocumentSave(object sender, EventArgs e)
        {
            // Null unless exactly one row is selected; UpdateUI enables the save entries only in
            // that case.
            SysaRexJobModel model = GetFirstSelectedJobModel();
            try
            {
                SaveFileDialog asdlg = new SaveFileDialog();
                asdlg.CheckPathExists = true;
                asdlg.FileName = model.AttachmentName;
                // Dialog errors and write errors both end in the catch below, which shows the
                // exception message after the localized error text.
                asdlg.Filter = _res("ids_pdf_filter");
                if (asdlg.ShowDialog(this) == DialogResult.OK)
                {
                    // Datei schreiben
                    File.WriteAllBytes(asdlg.FileName, model.Attachment);
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(_res("ids_save_error_text") + " " + ex.Message, _res("ids_save_error_caption"), 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Writes the attachment into the program temp folder under its own attachment name,
        /// overwriting any earlier copy, and hands the path to the shell so the associated viewer
        /// opens it.
        /// </summary>
        void OnOpenPDF(object sender, EventArgs e)
        {
            var filepath = Program.GetProgramTempFolder();
            SysaRexJobModel model = GetFirstSelectedJobModel();
            if (model != null)
            {
                var pdfpath = Path.Combine(filepath, FilenameHelper.GetFilename(model.AttachmentName));

                // Attachment als PDF-Datei speichern
                try
                {
                    File.WriteAllBytes(pdfpath, model.Attachment);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(_res("ids_save_error_text") + " " + ex.Message, _res("ids_save_error_caption"),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                try
                {
                    // OpenDocument hands the file to the viewer for its type; a failure to launch
                    // is ignored after the file has been written.
                    Program.OpenDocument(pdfpath);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Returns the job only for exactly one selection; zero or several selected rows give null.
        /// </summary>
        SysaRexJobModel GetFirstSelectedJobModel()
        {
            if (m_queue_list.SelectedItems.Count == 1)
            {
                return (m_queue_list.SelectedItems[0] as SysaRexCollectListViewItem).GetJob();
            }
            return null;
        }
        void OnProperties(object sender, EventArgs e)
        {
            JobPropertiesDialog dlg = new JobPropertiesDialog(GetFirstSelectedJobModel());
            dlg.ShowDialog(this);
        }

        void OnClickItem(object sender, EventArgs e)
        {
            UpdateUI();
        }

        void OnDoubleClickItem(object sender, EventArgs e)
        {
            OnOpenPDF(sender, e);
        }

        void OnInfo(object sender, EventArgs e)
        {
            var dlg = new InformationDialog( m_current_mode );
            dlg.ShowDialog();
        }

        /// <summary>
        /// On a right click the context menu opens at the cursor in screen coordinates, and holding
        /// Ctrl also reveals the properties entry. Every mouse press then refreshes the enabled
        /// states.
        /// </summary>
        void OnItemMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                bool ctrl = OMKeyboardState.IsKeyDown(Keys.ControlKey);
                Point coord = m_queue_list.PointToScreen(e.Location);
                m_menu_properties.Visible = ctrl;
                m_menu_separator.Visible = ctrl;
                m_document_menu.Show(coord);
            }
            UpdateUI();
        }

        /// <summary>
        /// Recomputes enabled states from the selection. Open, save and properties need exactly one
        /// row, up needs it not to be first, and down needs it not to be last. Example: with three
        /// rows and row 2 selected, up is enabled and down disabled.
        /// </summary>
        private void UpdateUI()
        {
            m_menu_open.Enabled = m_mainmenu_open.Enabled = m_toolstrip_save.Enabled = m_menu_save.Enabled = m_mainmenu_save.Enabled = m_queue_list.SelectedItems.Count == 1;
            // Lets pending window messages run so the selection has settled before the list is
            // repainted.
            Application.DoEvents();
            m_queue_list.Update();
            m_queue_list.Invalidate(true);
            m_menu_properties.Enabled = m_queue_list.SelectedItems.Count == 1;
            // With zero or one row, or with several rows selected, both move commands are
            // disabled.
            if (m_queue_list.Items.Count > 1)
            {
                if (m_queue_list.SelectedItems.Count == 1)
                {
                    m_toolstrip_up.Enabled = m_mainmenu_up.Enabled = m_menu_up.Enabled = (m_queue_list.SelectedItems[0].Index != 0);
                    m_toolstrip_down.Enabled = m_mainmenu_down.Enabled = m_menu_down.Enabled = (m_queue_list.SelectedItems[0].Index < m_queue_list.Items.Count - 1);
                }
                else
                {
                    m_toolstrip_up.Enabled = m_mainmenu_up.Enabled = m_menu_up.Enabled = false;
                    m_toolstrip_down.Enabled = m_mainmenu_down.Enabled = m_menu_down.Enabled = false;
                }
            }
            else
            {
                m_toolstrip_up.Enabled = m_mainmenu_up.Enabled = m_menu_up.Enabled = false;
                m_toolstrip_down.Enabled = m_mainmenu_down.Enabled = m_menu_down.Enabled = false;
            }
        }


        void SelectionChanged(object sender, EventArgs e)
        {
            UpdateUI();
        }

        void OnExit(object sender, EventArgs e)
        {
            // Leaves m_status unchanged, so this path reports Cancel unless another action set a
            // status earlier.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void OnDialogClosed(object sender, FormClosedEventArgs e)
        {
            // Stops polling so no tick reaches the closed form.
            m_update_timer.Stop();
        }

        void OnListViewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+A selects every row, and Delete removes the selected rows through OnDelete.
            if (e.KeyCode == Keys.A && e.Control)
            {
                // CTRL + A -> Select all
                foreach (ListViewItem item in m_queue_list.Items)
                {
                    item.Selected = true;
                }
            }
            else if (e.KeyCode == Keys.Delete)
            {
                OnDelete(sender, e);
            }
        }

        void OnOptions(object sender, EventArgs e)
        {
            OptionDialog dlg = new OptionDialog();
            dlg.ShowDialog(this);
        }

        /// <summary>
        /// Runs for every kind of close, so the output snapshot and window position are always
        /// stored.
        /// </summary>
        void OnDialogClosing(object sender, FormClosingEventArgs e)
        {
            SyncOutput();
            SavePosition();
        }

        void OnChangeAddress(object sender, EventArgs e)
        {
            SyncOutput();
        }

        void OnChangeSendTime(object sender, EventArgs e)
        {
            SyncOutput();
        }

        void OnChangeAsap(object sender, EventArgs e)
        {
            SyncOutput();
        }

        void OnSaveSingleDocument(object sender, EventArgs e)
        {
            OnDocumentSave(sender, e);
        }

        /// <summary>
        /// Numbers the rows 0..n-1 in their current display order and saves each job back to the
        /// queue, so the queue keeps the order shown.
        /// </summary>
        private void CreateCurrentJobOrder()
        {
            Int32 order = 0;
            foreach (SysaRexCollectListViewItem item in m_queue_list.Items)
            {
                item.GetJob().CollectionOrdering = order;
                m_omtrayqueue.UpdateJob(item.GetJob());
                order = order + 1;
            }
        }
        /// <summary>
        /// Relies on UpdateUI enabling this only for a single selection that is not the first row.
        /// Example: the row at index 2 is removed and reinserted at 1, then all orderings are
        /// rewritten.
        /// </summary>
        void OnDocumentUp(object sender, EventArgs e)
        {
            SysaRexCollectListViewItem itm = m_queue_list.SelectedItems[0] as SysaRexCollectListViewItem;
            if (itm == null)
                return;
            Int32 pos = itm.Index - 1;
            m_queue_list.Items.RemoveAt(itm.Index);
            m_queue_list.Items.Insert(pos, itm);
            // Reselects the moved row so that repeated clicks keep moving the same document.
            itm.Selected = true;
            CreateCurrentJobOrder();
            UpdateDialog();
        }

        void OnDocumentDown(object sender, EventArgs e)
        {
            SysaRexCollectListViewItem itm = m_queue_list.SelectedItems[0] as SysaRexCollectListViewItem;
            if (itm == null)
                return;
            // Mirror of moving up: the row at index 1 of three is reinserted at 2; UpdateUI
            // disables this on the last row.
            Int32 pos = itm.Index + 1;
            m_queue_list.Items.RemoveAt(itm.Index);
            m_queue_list.Items.Insert(pos, itm);
            itm.Selected = true;
            CreateCurrentJobOrder();
            UpdateDialog();
        }

        void OnDeleteDocument(object sender, EventArgs e)
        {
            OnDelete(sender, e);
        }

        void OnSendSingleDocument(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Reports CollectStatusDelete without writing addresses or send time into the jobs,
        /// because the collection is being discarded.
        /// </summary>
        void OnCancelCollection(object sender, EventArgs e)
        {
            m_status = CollectStatus.CollectStatusDelete;
            DialogResult = DialogResult.OK;
            SyncOutput();
            Close();
        }

        /// <summary>
        /// Removes duplicate addresses from the field, using the split pieces as they stand with
        /// surrounding spaces kept, and joins them with "; ". It then stores that receiver string,
        /// the picker's send time and the row's position as CollectionOrdering in every listed job
        /// and saves each one to the queue, so that a job that came in after a move is merged where
        /// the list shows it.
        /// </summary>
        private void SyncJobs()
        {
            var parts1 = m_addresses.Text.Split(new string[] { ",", ";" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            List<string> all_addresses = new List<string>();
            string addressString = "";
            AddressEqualityComparer adrcompare = new AddressEqualityComparer();
            foreach (var p1 in parts1)
            {
                if (all_addresses.Contains(p1, adrcompare) == false)
                    all_addresses.Add(p1);
            }
            foreach (var a in all_addresses)
            {
                if (addressString != "")
                    addressString += "; ";
                addressString += a;
            }
            foreach (SysaRexCollectListViewItem item in m_queue_list.Items)
            {
                SysaRexJobModel job = item.GetJob();
                job.Receiver = addressString;
                job.SendTime = m_sendtime.Value;
                job.CollectionOrdering = item.Index;
                m_omtrayqueue.UpdateJob(job);
            }
        }

        /// <summary>
        /// Jobs are updated before Close so the queue already holds the final receivers and send
        /// time when the caller sees CollectStatusSend.
        /// </summary>
        void OnSend(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            m_status = CollectStatus.CollectStatusSend;
            SyncJobs();
            Close();
        }

        /// <summary>
        /// Same job update as Send but reports CollectStatusCollect, so the jobs stay collected
        /// with the edited receivers and send time.
        /// </summary>
        void OnCollectDocument(object sender, EventArgs e)
        {
            m_status = CollectStatus.CollectStatusCollect;
            DialogResult = DialogResult.OK;
            SyncJobs();
            Close();
        }

        /// <summary>
        /// Disposes the components container, which owns the context menu created with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and wires their events. List selection, click and mouse-down all
        /// lead to UpdateUI, the toolbar buttons drive reordering, saving and deleting, and the
        /// three bottom buttons set the final status.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PrinterDocCollectDialog));
            this.m_main_menu = new System.Windows.Forms.MenuStrip();
            this.documentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_mainmenu_up = new System.Windows.Forms.ToolStripMenuItem();
            this.m_mainmenu_down = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.m_mainmenu_delete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.m_mainmenu_open = new System.Windows.Forms.ToolStripMenuItem();
            this.m_mainmenu_save = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.m_mainmenu_send = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.m_mainmenu_close = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.infoAboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_queue_list = new System.Windows.Forms.ListView();
            this.m_col_document = new System.Windows.Forms.ColumnHeader();
            this.m_col_pages = new System.Windows.Forms.ColumnHeader();
            this.m_col_size = new System.Windows.Forms.ColumnHeader();
            this.m_document_menu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.m_menu_up = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menu_down = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.m_menu_delete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.m_menu_open = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menu_save = new System.Windows.Forms.ToolStripMenuItem();
            this.m_menu_separator = new System.Windows.Forms.ToolStripSeparator();
            this.m_menu_properties = new System.Windows.Forms.ToolStripMenuItem();
            this.m_send = new System.Windows.Forms.Button();
            this.m_label_addresses = new System.Windows.Forms.Label();
            this.m_addresses = new System.Windows.Forms.TextBox();
            this.m_collect = new System.Windows.Forms.Button();
            this.m_cancel = new System.Windows.Forms.Button();
            this.m_progress = new System.Windows.Forms.ProgressBar();
            this.m_label_sendtime = new System.Windows.Forms.Label();
            this.m_sendtime = new System.Windows.Forms.DateTimePicker();
            this.m_asap = new System.Windows.Forms.CheckBox();
            this.m_toolbar = new System.Windows.Forms.ToolStrip();
            this.m_toolstrip_up = new System.Windows.Forms.ToolStripButton();
            this.m_toolstrip_down = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.m_toolstrip_save = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.m_toolstrip_delete = new System.Windows.Forms.ToolStripButton();
            this.m_main_menu.SuspendLayout();
            this.m_document_menu.SuspendLayout();
            this.m_toolbar.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_main_menu
            // 
            resources.ApplyResources(this.m_main_menu, "m_main_menu");
            this.m_main_menu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.documentToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.m_main_menu.Name = "m_main_menu";
            // 
            // documentToolStripMenuItem
            // 
            resources.ApplyResources(this.documentToolStripMenuItem, "documentToolStripMenuItem");
            this.documentToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_mainmenu_up,
            this.m_mainmenu_down,
            this.toolStripSeparator1,
            this.m_mainmenu_delete,
            this.toolStripSeparator2,
            this.m_mainmenu_open,
            this.m_mainmenu_save,
            this.toolStripSeparator10,
            this.m_mainmenu_send,
            this.toolStripSeparator3,
            this.m_mainmenu_close});
            this.documentToolStripMenuItem.Name = "documentToolStripMenuItem";
            // 
            // m_mainmenu_up
            // 
            resources.ApplyResources(this.m_mainmenu_up, "m_mainmenu_up");
            this.m_mainmenu_up.Name = "m_mainmenu_up";
            this.m_mainmenu_up.Click += new System.EventHandler(this.OnDocumentUp);
            // 
            // m_mainmenu_down
            // 
            resources.ApplyResources(this.m_mainmenu_down, "m_mainmenu_down");
            this.m_mainmenu_down.Name = "m_mainmenu_down";
            this.m_mainmenu_down.Click += new System.EventHandler(this.OnDocumentDown);
            // 
            // toolStripSeparator1
            // 
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // m_mainmenu_delete
            // 
            resources.ApplyResources(this.m_mainmenu_delete, "m_mainmenu_delete");
            this.m_mainmenu_delete.Image = global::sysarex.Properties.Resources.trashbin16;
            this.m_mainmenu_delete.Name = "m_mainmenu_delete";
            this.m_mainmenu_delete.Click += new System.EventHandler(this.OnDelete);
            // 
            // toolStripSeparator2
            // 
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            // 
            // m_mainmenu_open
            // 
            resources.ApplyResources(this.m_mainmenu_open, "m_mainmenu_open");
            this.m_mainmenu_open.Image = global::sysarex.Properties.Resources.pdf16;
            this.m_mainmenu_open.Name = "m_mainmenu_open";
            this.m_mainmenu_open.Click += new System.EventHandler(this.OnOpenPDF);
            // 
            // m_mainmenu_save
            // 
            resources.ApplyResources(this.m_mainmenu_save, "m_mainmenu_save");
            this.m_mainmenu_save.Name = "m_mainmenu_save";
            this.m_mainmenu_save.Click += new System.EventHandler(this.OnDocumentSave);
            // 
            // toolStripSeparator10
            // 
            resources.ApplyResources(this.toolStripSeparator10, "toolStripSeparator10");
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            // 
            // m_mainmenu_send
            // 
            resources.ApplyResources(this.m_mainmenu_send, "m_mainmenu_send");
            this.m_mainmenu_send.Name = "m_mainmenu_send";
            this.m_mainmenu_send.Click += new System.EventHandler(this.OnSend);
            // 
            // toolStripSeparator3
            // 
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            // 
            // m_mainmenu_close
            // 
            resources.ApplyResources(this.m_mainmenu_close, "m_mainmenu_close");
            this.m_mainmenu_close.Name = "m_mainmenu_close";
            this.m_mainmenu_close.Click += new System.EventHandler(this.OnExit);
            // 
            // helpToolStripMenuItem
            // 
            resources.ApplyResources(this.helpToolStripMenuItem, "helpToolStripMenuItem");
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.infoAboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            // 
            // infoAboutToolStripMenuItem
            // 
            resources.ApplyResources(this.infoAboutToolStripMenuItem, "infoAboutToolStripMenuItem");
            this.infoAboutToolStripMenuItem.Name = "infoAboutToolStripMenuItem";
            this.infoAboutToolStripMenuItem.Click += new System.EventHandler(this.OnInfo);
            // 
            // m_queue_list
            // 
            resources.ApplyResources(this.m_queue_list, "m_queue_list");
            this.m_queue_list.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_col_document,
            this.m_col_pages,
            this.m_col_size});
            this.m_queue_list.FullRowSelect = true;
            this.m_queue_list.HideSelection = false;
            this.m_queue_list.Name = "m_queue_list";
            this.m_queue_list.UseCompatibleStateImageBehavior = false;
            this.m_queue_list.View = System.Windows.Forms.View.Details;
            this.m_queue_list.SelectedIndexChanged += new System.EventHandler(this.SelectionChanged);
            this.m_queue_list.Click += new System.EventHandler(this.OnClickItem);
            this.m_queue_list.DoubleClick += new System.EventHandler(this.OnDoubleClickItem);
            this.m_queue_list.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnListViewKeyDown);
            this.m_queue_list.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnItemMouseDown);
            // 
            // m_col_document
            // 
            resources.ApplyResources(this.m_col_document, "m_col_document");
            // 
            // m_col_pages
            // 
            resources.ApplyResources(this.m_col_pages, "m_col_pages");
            // 
            // m_col_size
            // 
            resources.ApplyResources(this.m_col_size, "m_col_size");
            // 
            // m_document_menu
            // 
            resources.ApplyResources(this.m_document_menu, "m_document_menu");
            this.m_document_menu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_menu_up,
            this.m_menu_down,
            this.toolStripSeparator8,
            this.m_menu_delete,
            this.toolStripSeparator9,
            this.m_menu_open,
            this.m_menu_save,
            this.m_menu_separator,
            this.m_menu_properties});
            this.m_document_menu.Name = "m_document_menu";
            // 
            // m_menu_up
            // 
            resources.ApplyResources(this.m_menu_up, "m_menu_up");
            this.m_menu_up.Image = global::sysarex.Properties.Resources.up_16;
            this.m_menu_up.Name = "m_menu_up";
            this.m_menu_up.Click += new System.EventHandler(this.OnDocumentUp);
            // 
            // m_menu_down
            // 
            resources.ApplyResources(this.m_menu_down, "m_menu_down");
            this.m_menu_down.Image = global::sysarex.Properties.Resources.down_16;
            this.m_menu_down.Name = "m_menu_down";
            this.m_menu_down.Click += new System.EventHandler(this.OnDocumentDown);
            // 
            // toolStripSeparator8
            // 
            resources.ApplyResources(this.toolStripSeparator8, "toolStripSeparator8");
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            // 
            // m_menu_delete
            // 
            resources.ApplyResources(this.m_menu_delete, "m_menu_delete");
            this.m_menu_delete.Image = global::sysarex.Properties.Resources.trashbin16;
            this.m_menu_delete.Name = "m_menu_delete";
            this.m_menu_delete.Click += new System.EventHandler(this.OnDelete);
            // 
            // toolStripSeparator9
            // 
            resources.ApplyResources(this.toolStripSeparator9, "toolStripSeparator9");
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            // 
            // m_menu_open
            // 
            resources.ApplyResources(this.m_menu_open, "m_menu_open");
            this.m_menu_open.Image = global::sysarex.Properties.Resources.pdf16;
            this.m_menu_open.Name = "m_menu_open";
            this.m_menu_open.Click += new System.EventHandler(this.OnOpenPDF);
            // 
            // m_menu_save
            // 
            resources.ApplyResources(this.m_menu_save, "m_menu_save");
            this.m_menu_save.Name = "m_menu_save";
            this.m_menu_save.Click += new System.EventHandler(this.OnDocumentSave);
            // 
            // m_menu_separator
            // 
            resources.ApplyResources(this.m_menu_separator, "m_menu_separator");
            this.m_menu_separator.Name = "m_menu_separator";
            // 
            // m_menu_properties
            // 
            resources.ApplyResources(this.m_menu_properties, "m_menu_properties");
            this.m_menu_properties.Image = global::sysarex.Properties.Resources.properties16;
            this.m_menu_properties.Name = "m_menu_properties";
            this.m_menu_properties.Click += new System.EventHandler(this.OnProperties);
            // 
            // m_send
            // 
            resources.ApplyResources(this.m_send, "m_send");
            this.m_send.Image = global::sysarex.Properties.Resources.arrow_black24;
            this.m_send.Name = "m_send";
            this.m_send.UseVisualStyleBackColor = true;
            this.m_send.Click += new System.EventHandler(this.OnSend);
            // 
            // m_label_addresses
            // 
            resources.ApplyResources(this.m_label_addresses, "m_label_addresses");
            this.m_label_addresses.Name = "m_label_addresses";
            // 
            // m_addresses
            // 
            resources.ApplyResources(this.m_addresses, "m_addresses");
            this.m_addresses.Name = "m_addresses";
            this.m_addresses.TextChanged += new System.EventHandler(this.OnChangeAddress);
            // 
            // m_collect
            // 
            resources.ApplyResources(this.m_collect, "m_collect");
            this.m_collect.Name = "m_collect";
            this.m_collect.UseVisualStyleBackColor = true;
            this.m_collect.Click += new System.EventHandler(this.OnCollectDocument);
            // 
            // m_cancel
            // 
            resources.ApplyResources(this.m_cancel, "m_cancel");
            this.m_cancel.Name = "m_cancel";
            this.m_cancel.UseVisualStyleBackColor = true;
            this.m_cancel.Click += new System.EventHandler(this.OnCancelCollection);
            // 
            // m_progress
            // 
            resources.ApplyResources(this.m_progress, "m_progress");
            this.m_progress.Name = "m_progress";
            // 
            // m_label_sendtime
            // 
            resources.ApplyResources(this.m_label_sendtime, "m_label_sendtime");
            this.m_label_sendtime.Name = "m_label_sendtime";
            // 
            // m_sendtime
            // 
            resources.ApplyResources(this.m_sendtime, "m_sendtime");
            this.m_sendtime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.m_sendtime.Name = "m_sendtime";
            this.m_sendtime.ValueChanged += new System.EventHandler(this.OnChangeSendTime);
            // 
            // m_asap
            // 
            resources.ApplyResources(this.m_asap, "m_asap");
            this.m_asap.Name = "m_asap";
            this.m_asap.UseVisualStyleBackColor = true;
            this.m_asap.Click += new System.EventHandler(this.OnChangeAsap);
            // 
            // m_toolbar
            // 
            resources.ApplyResources(this.m_toolbar, "m_toolbar");
            this.m_toolbar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_toolstrip_up,
            this.m_toolstrip_down,
            this.toolStripSeparator4,
            this.m_toolstrip_save,
            this.toolStripSeparator6,
            this.m_toolstrip_delete});
            this.m_toolbar.Name = "m_toolbar";
            // 
            // m_toolstrip_up
            // 
            resources.ApplyResources(this.m_toolstrip_up, "m_toolstrip_up");
            this.m_toolstrip_up.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_toolstrip_up.Image = global::sysarex.Properties.Resources.up_16;
            this.m_toolstrip_up.Name = "m_toolstrip_up";
            this.m_toolstrip_up.Click += new System.EventHandler(this.OnDocumentUp);
            // 
            // m_toolstrip_down
            // 
            resources.ApplyResources(this.m_toolstrip_down, "m_toolstrip_down");
            this.m_toolstrip_down.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_toolstrip_down.Image = global::sysarex.Properties.Resources.down_16;
            this.m_toolstrip_down.Name = "m_toolstrip_down";
            this.m_toolstrip_down.Click += new System.EventHandler(this.OnDocumentDown);
            // 
            // toolStripSeparator4
            // 
            resources.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            // 
            // m_toolstrip_save
            // 
            resources.ApplyResources(this.m_toolstrip_save, "m_toolstrip_save");
            this.m_toolstrip_save.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_toolstrip_save.Image = global::sysarex.Properties.Resources.disk_black16;
            this.m_toolstrip_save.Name = "m_toolstrip_save";
            this.m_toolstrip_save.Click += new System.EventHandler(this.OnSaveSingleDocument);
            // 
            // toolStripSeparator6
            // 
            resources.ApplyResources(this.toolStripSeparator6, "toolStripSeparator6");
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            // 
            // m_toolstrip_delete
            // 
            resources.ApplyResources(this.m_toolstrip_delete, "m_toolstrip_delete");
            this.m_toolstrip_delete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_toolstrip_delete.Image = global::sysarex.Properties.Resources.trashbin16;
            this.m_toolstrip_delete.Name = "m_toolstrip_delete";
            this.m_toolstrip_delete.Click += new System.EventHandler(this.OnDeleteDocument);
            // 
            // PrinterDocCollectDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_toolbar);
            this.Controls.Add(this.m_asap);
            this.Controls.Add(this.m_sendtime);
            this.Controls.Add(this.m_label_sendtime);
            this.Controls.Add(this.m_progress);
            this.Controls.Add(this.m_cancel);
            this.Controls.Add(this.m_collect);
            this.Controls.Add(this.m_addresses);
            this.Controls.Add(this.m_label_addresses);
            this.Controls.Add(this.m_send);
            this.Controls.Add(this.m_queue_list);
            this.Controls.Add(this.m_main_menu);
            this.MainMenuStrip = this.m_main_menu;
            this.MaximizeBox = false;
            this.Name = "PrinterDocCollectDialog";
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnDialogClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.OnDialogClosed);
            this.m_main_menu.ResumeLayout(false);
            this.m_main_menu.PerformLayout();
            this.m_document_menu.ResumeLayout(false);
            this.m_toolbar.ResumeLayout(false);
            this.m_toolbar.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Container for components that need disposal with the form, here the context menu strip.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MenuStrip m_main_menu;
        private System.Windows.Forms.ListView m_queue_list;
        private System.Windows.Forms.ColumnHeader m_col_document;
        private System.Windows.Forms.ToolStripMenuItem documentToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_mainmenu_delete;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem m_mainmenu_open;
        private System.Windows.Forms.ColumnHeader m_col_pages;
        private System.Windows.Forms.ColumnHeader m_col_size;
        private System.Windows.Forms.ContextMenuStrip m_document_menu;
        private System.Windows.Forms.ToolStripMenuItem m_menu_up;
        private System.Windows.Forms.ToolStripMenuItem m_menu_down;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.ToolStripMenuItem m_menu_delete;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        private System.Windows.Forms.ToolStripMenuItem m_menu_open;
        private System.Windows.Forms.ToolStripSeparator m_menu_separator;
        private System.Windows.Forms.ToolStripMenuItem m_menu_properties;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator10;
        private System.Windows.Forms.ToolStripMenuItem m_mainmenu_close;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem infoAboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_mainmenu_save;
        private System.Windows.Forms.ToolStripMenuItem m_menu_save;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem m_mainmenu_send;
        private System.Windows.Forms.ToolStripMenuItem m_mainmenu_up;
        private System.Windows.Forms.ToolStripMenuItem m_mainmenu_down;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.Button m_send;
        private System.Windows.Forms.Label m_label_addresses;
        private System.Windows.Forms.TextBox m_addresses;
        private System.Windows.Forms.Button m_collect;
        private System.Windows.Forms.Button m_cancel;
        private System.Windows.Forms.ProgressBar m_progress;
        private System.Windows.Forms.Label m_label_sendtime;
        private System.Windows.Forms.DateTimePicker m_sendtime;
        private System.Windows.Forms.CheckBox m_asap;
        private System.Windows.Forms.ToolStrip m_toolbar;
        private System.Windows.Forms.ToolStripButton m_toolstrip_up;
        private System.Windows.Forms.ToolStripButton m_toolstrip_down;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton m_toolstrip_delete;
        private System.Windows.Forms.ToolStripButton m_toolstrip_save;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
    }
}
