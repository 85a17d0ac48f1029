/*
 * Lists every job of the tray queue with its document, pages, size, status and send time, and
 * marks the selected jobs deleted, so that ProcessJobs leaves them alone. Opened from Queue in the
 * tray menu and from a click on a balloon. A two-second timer keeps the list in step with the
 * queue while the jobs are sent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace sysarex
{
    /// <summary>
    /// Modal view of the whole queue. It refreshes itself every two seconds on the UI thread and
    /// only marks jobs deleted; it never removes rows from the queue itself.
    /// </summary>
    public class PrinterQueueDialog : Form
    {
        /// <summary>
        /// The tray queue: it supplies the listed jobs and receives the deletions.
        /// </summary>
        protected SysaRexQueue m_omtrayqueue;
        /// <summary>
        /// The print target currently chosen; its name is shown in the title.
        /// </summary>
        protected BrareMexToolStripItem m_current_mode;
        /// <summary>
        /// Created in InitializeDialog and stopped in OnDialogClosed. It fires every 2000 ms while
        /// the form is open.
        /// </summary>
        private System.Timers.Timer m_update_timer;

        /// <summary>
        /// Queue and CurrentMode must not be null. InitializeDialog uses the queue at once through
        /// UpdateDialog and reads CurrentMode's Text for the title.
        /// </summary>
        public PrinterQueueDialog(SysaRexQueue Queue, BrareMexToolStripItem CurrentMode)
        {
            m_omtrayqueue = Queue;
            m_current_mode = CurrentMode;
            InitializeComponent();
            InitializeDialog();
        }

        private void InitializeDialog()
        {
            // Image index 1 (the PDF icon) is the one SysaRexCollectListViewItem uses.
            ImageList imglist = new ImageList();
            imglist.Images.Add(global::sysarex.Properties.Resources.document16);
            imglist.Images.Add(global::sysarex.Properties.Resources.pdf16);
            m_queue_list.SmallImageList = imglist;
            m_queue_list.ShowItemToolTips = true;
            // The title resource is a format pattern: the chosen target's Text goes into its {0}
            // slot.
            Text = string.Format(_res("ids_queue_title"), m_current_mode.Text);
            m_col_document.Text = _res("ids_queue_document");
            m_col_pages.Text = _res("ids_queue_pages");
            m_col_size.Text = _res("ids_queue_size");
            m_col_status.Text = _res("ids_queue_status");
            m_col_sendtime.Text = _res("ids_queue_sendtime");
            m_delete.Text = _res("ids_queue_delete");
            m_close.Text = _res("ids_queue_close");
            // Fills the list once before the timer starts, so the first rows appear at once rather
            // than after the first two-second tick.
            UpdateDialog();
            m_update_timer = new System.Timers.Timer(2000);
            m_update_timer.Elapsed += OnUpdateTimerElapsed;
            // With the form as SynchronizingObject, Elapsed is marshalled onto the form's thread,
            // so OnUpdateTimerElapsed may touch the ListView directly.
            m_update_timer.SynchronizingObject = this;
            m_update_timer.AutoReset = true;
            m_update_timer.Start();
        }

        /// <summary>
        /// Refreshes from the queue: new jobs are appended, listed ones get their status and send
        /// time anew, and jobs gone from the queue (cleanup) leave the list.
        /// </summary>
        public void UpdateDialog()
        {
            // Collects every job file name still in the queue. The removal pass below uses it to
            // find rows whose job has gone.
            List<string> names = new List<string>();
            foreach (var job in m_omtrayqueue.GetAllJobs())
            {
                names.Add(job.JobFileName);
                // The string indexer looks a row up by its Name key and gives null when there is
                // none. A null (or a row of another type, through as) means a new row is created.
                SysaRexCollectListViewItem item = m_queue_list.Items[job.JobFileName] as SysaRexCollectListViewItem;
                if (item == null)
                {
                    item = new SysaRexCollectListViewItem(job);
                    m_queue_list.Items.Add(item);
                }
                // Runs for new and existing rows alike, so a row always shows the job's latest
                // status and send time.
                item.UpdateStatus(job);
            }
            // Walks backwards so RemoveAt never shifts a row that is still to be checked. With
            // rows A, B, C and B gone: i=2 keeps C, i=1 removes B, i=0 keeps A.
            for (int i = m_queue_list.Items.Count - 1; i >= 0; i--)
            {
                // names.Contains is a linear search, so this pass costs rows times jobs
                // comparisons on every tick.
                if (!names.Contains(m_queue_list.Items[i].Name))
                    m_queue_list.Items.RemoveAt(i);
            }
            // A removal can change the selection, so the Delete button is checked again after
            // every refresh.
            UpdateUI();
        }

        /// <summary>
        /// Delete is enabled while a selected job is not deleted yet.
        /// </summary>
        private void UpdateUI()
        {
            // ORs over the selected rows. With nothing selected the flag stays false and Delete is
            // disabled.
            bool candelete = false;
            // The cast in foreach holds because UpdateDialog adds only SysaRexCollectListViewItem
            // rows.
            foreach (SysaRexCollectListViewItem item in m_queue_list.SelectedItems)
            {
                candelete |= item.CanBeDeleted();
            }
            m_delete.Enabled = candelete;
        }

        /// <summary>
        /// Marks each deletable selected job in the queue. The rows stay in the list until the
        /// queue drops the job, and the immediate UpdateDialog shows the new status without waiting
        /// for the next tick.
        /// </summary>
        private void OnDelete(object sender, EventArgs e)
        {
            foreach (SysaRexCollectListViewItem item in m_queue_list.SelectedItems)
            {
                // Rows that can no longer be deleted are skipped, so a mixed selection marks only
                // the eligible jobs.
                if (item.CanBeDeleted())
                    m_omtrayqueue.MarkJobAsDeleted(item.GetJob());
            }
            UpdateDialog();
        }

        /// <summary>
        /// Runs on the form's thread because of SynchronizingObject; two-second polling is the only
        /// way queue changes from ProcessJobs reach this list.
        /// </summary>
        private void OnUpdateTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            UpdateDialog();
        }

        private void SelectionChanged(object sender, EventArgs e)
        {
            UpdateUI();
        }

        private void OnDialogClosed(object sender, FormClosedEventArgs e)
        {
            // Stops polling so no tick reaches the closed form.
            m_update_timer.Stop();
        }

        /// <summary>
        /// Returns null for an unknown id, which leaves that caption empty.
        /// </summary>
        private string _res(string ResourceId)
        {
            return Properties.Resources.ResourceManager.GetString(ResourceId);
        }

        private void InitializeComponent()
        {
            this.m_queue_list = new System.Windows.Forms.ListView();
            this.m_col_document = new System.Windows.Forms.ColumnHeader();
            this.m_col_pages = new System.Windows.Forms.ColumnHeader();
            this.m_col_size = new System.Windows.Forms.ColumnHeader();
            this.m_col_status = new System.Windows.Forms.ColumnHeader();
            this.m_col_sendtime = new System.Windows.Forms.ColumnHeader();
            this.m_delete = new System.Windows.Forms.Button();
            this.m_close = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_queue_list
            // 
            this.m_queue_list.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
                | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.m_queue_list.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_col_document,
            this.m_col_pages,
            this.m_col_size,
            this.m_col_status,
            this.m_col_sendtime});
            this.m_queue_list.FullRowSelect = true;
            this.m_queue_list.HideSelection = false;
            this.m_queue_list.Location = new System.Drawing.Point(12, 12);
            this.m_queue_list.Name = "m_queue_list";
            this.m_queue_list.Size = new System.Drawing.Size(616, 300);
            this.m_queue_list.View = System.Windows.Forms.View.Details;
            this.m_queue_list.SelectedIndexChanged += new System.EventHandler(this.SelectionChanged);
            this.m_col_document.Width = 200;
            this.m_col_pages.Width = 80;
            this.m_col_size.Width = 80;
            this.m_col_status.Width = 100;
            this.m_col_sendtime.Width = 140;
            // 
            // m_delete
            // 
            this.m_delete.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.m_delete.Location = new System.Drawing.Point(12, 322);
            this.m_delete.Name = "m_delete";
            this.m_delete.Size = new System.Drawing.Size(100, 26);
            this.m_delete.UseVisualStyleBackColor = true;
            this.m_delete.Click += new System.EventHandler(this.OnDelete);
            // 
            // m_close
            // 
            this.m_close.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.m_close.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_close.Location = new System.Drawing.Point(528, 322);
            this.m_close.Name = "m_close";
            this.m_close.Size = new System.Drawing.Size(100, 26);
            this.m_close.UseVisualStyleBackColor = true;
            // 
            // PrinterQueueDialog
            // 
            this.CancelButton = this.m_close;
            this.ClientSize = new System.Drawing.Size(640, 360);
            this.Controls.Add(this.m_queue_list);
            this.Controls.Add(this.m_delete);
            this.Controls.Add(this.m_close);
            this.MinimizeBox = false;
            this.Name = "PrinterQueueDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.OnDialogClosed);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ListView m_queue_list;
        private System.Windows.Forms.ColumnHeader m_col_document;
        private System.Windows.Forms.ColumnHeader m_col_pages;
        private System.Windows.Forms.ColumnHeader m_col_size;
        private System.Windows.Forms.ColumnHeader m_col_status;
        private System.Windows.Forms.ColumnHeader m_col_sendtime;
        private System.Windows.Forms.Button m_delete;
        private System.Windows.Forms.Button m_close;
    }
}
