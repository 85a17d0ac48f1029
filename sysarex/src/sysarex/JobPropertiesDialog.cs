/*
 * Shows one job's fields read-only: document, job file, receiver, subject, originator, send time,
 * pages and its status, or its error text when it failed. Opened from Properties in the collect
 * dialog's context menu (right click with Ctrl held). Labels are ids_prop_ strings of the
 * application resources.
 */
using System.Drawing;
using System.Windows.Forms;

namespace sysarex
{
    public class JobPropertiesDialog : Form
    {
        /// <summary>
        /// The job shown; nothing here changes it.
        /// </summary>
        protected SysaRexJobModel m_job;

        public JobPropertiesDialog(SysaRexJobModel Job)
        {
            m_job = Job;
            InitializeComponent();
            AddField("ids_prop_document", m_job.AttachmentName);
            AddField("ids_prop_jobfile", m_job.JobFileName);
            AddField("ids_prop_receiver", m_job.Receiver);
            AddField("ids_prop_subject", m_job.Subject);
            AddField("ids_prop_originator", m_job.Originator);
            AddField("ids_prop_sendtime", m_job.SendTime.ToString("yyyy-MM-dd HH:mm"));
            AddField("ids_prop_pages", m_job.Pages.ToString());
            AddField("ids_prop_status", m_job.Error ? m_job.Errortext : _res(m_job.Processed ? "ids_status_processed" : "ids_status_waiting"));
        }

        private string _res(string ResourceId)
        {
            return Properties.Resources.ResourceManager.GetString(ResourceId);
        }

        /// <summary>
        /// Adds one row: the label and the value in a read-only text box, so it can be copied.
        /// </summary>
        private void AddField(string ResourceId, string Value)
        {
            m_fields.Controls.Add(new Label { Text = _res(ResourceId), AutoSize = true, Anchor = AnchorStyles.Left });
            m_fields.Controls.Add(new TextBox { Text = Value, ReadOnly = true, Dock = DockStyle.Fill });
        }

        private void InitializeComponent()
        {
            this.m_fields = new System.Windows.Forms.TableLayoutPanel();
            this.m_ok = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_fields
            // 
            this.m_fields.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.m_fields.AutoSize = true;
            this.m_fields.ColumnCount = 2;
            this.m_fields.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.m_fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.m_fields.Location = new Point(12, 12);
            this.m_fields.Size = new Size(436, 200);
            // 
            // m_ok
            // 
            this.m_ok.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.m_ok.DialogResult = DialogResult.OK;
            this.m_ok.Location = new Point(373, 228);
            this.m_ok.Size = new Size(75, 25);
            this.m_ok.Text = "OK";
            // 
            // JobPropertiesDialog
            // 
            this.AcceptButton = this.m_ok;
            this.CancelButton = this.m_ok;
            this.ClientSize = new Size(460, 265);
            this.Controls.Add(this.m_fields);
            this.Controls.Add(this.m_ok);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = _res("ids_prop_caption");
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TableLayoutPanel m_fields;
        private System.Windows.Forms.Button m_ok;
    }
}
