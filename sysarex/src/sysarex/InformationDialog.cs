/*
 * Shows the program's name, its version (OMTools.GetVersion) and the name of the print target
 * currently chosen. Opened from Info in the tray menu and from Help in the collect dialog.
 */
using BrareMex.Tools;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace sysarex
{
    /// <summary>
    /// Modal, fixed-size form whose labels are filled once, at construction, so nothing on it
    /// changes while it stays open.
    /// </summary>
    public class InformationDialog : Form
    {
        /// <summary>
        /// The print target currently chosen; its Text is shown.
        /// </summary>
        protected BrareMexToolStripItem m_current_mode;

        /// <summary>
        /// CurrentMode must not be null, because InitializeDialog reads its Text.
        /// InitializeComponent has to run first, since it creates the labels that InitializeDialog
        /// fills.
        /// </summary>
        public InformationDialog(BrareMexToolStripItem CurrentMode)
        {
            m_current_mode = CurrentMode;
            InitializeComponent();
            InitializeDialog();
        }

        private void InitializeDialog()
        {
            Text = _res("ids_info_title");
            m_label_name.Text = Application.ProductName;
            // The version and mode resource strings are used as format patterns: the version and
            // the target's Text go into their {0} slot.
            m_label_version.Text = string.Format(_res("ids_info_version"), OMTools.GetVersion());
            m_label_mode.Text = string.Format(_res("ids_info_mode"), m_current_mode.Text);
            m_ok.Text = _res("ids_info_ok");
        }

        private string _res(string ResourceId)
        {
            // Returns null for an unknown id, and a label then stays empty.
            return Properties.Resources.ResourceManager.GetString(ResourceId);
        }

        private void InitializeComponent()
        {
            this.m_icon = new System.Windows.Forms.PictureBox();
            this.m_label_name = new System.Windows.Forms.Label();
            this.m_label_version = new System.Windows.Forms.Label();
            this.m_label_mode = new System.Windows.Forms.Label();
            this.m_ok = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_icon
            // 
            this.m_icon.Image = global::sysarex.Properties.Resources.om8icon32;
            this.m_icon.Location = new System.Drawing.Point(12, 12);
            this.m_icon.Size = new System.Drawing.Size(32, 32);
            this.m_icon.Name = "m_icon";
            // 
            // m_label_name
            // 
            this.m_label_name.Location = new System.Drawing.Point(56, 12);
            this.m_label_name.Size = new System.Drawing.Size(280, 20);
            this.m_label_name.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
            this.m_label_name.Name = "m_label_name";
            // 
            // m_label_version
            // 
            this.m_label_version.Location = new System.Drawing.Point(56, 36);
            this.m_label_version.Size = new System.Drawing.Size(280, 20);
            this.m_label_version.Name = "m_label_version";
            // 
            // m_label_mode
            // 
            this.m_label_mode.Location = new System.Drawing.Point(56, 60);
            this.m_label_mode.Size = new System.Drawing.Size(280, 20);
            this.m_label_mode.Name = "m_label_mode";
            // 
            // m_ok
            // 
            this.m_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_ok.Location = new System.Drawing.Point(256, 92);
            this.m_ok.Size = new System.Drawing.Size(80, 26);
            this.m_ok.Name = "m_ok";
            this.m_ok.UseVisualStyleBackColor = true;
            // 
            // InformationDialog
            // 
            this.AcceptButton = this.m_ok;
            this.CancelButton = this.m_ok;
            this.ClientSize = new System.Drawing.Size(350, 130);
            this.Controls.Add(this.m_icon);
            this.Controls.Add(this.m_label_name);
            this.Controls.Add(this.m_label_version);
            this.Controls.Add(this.m_label_mode);
            this.Controls.Add(this.m_ok);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InformationDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.PictureBox m_icon;
        private System.Windows.Forms.Label m_label_name;
        private System.Windows.Forms.Label m_label_version;
        private System.Windows.Forms.Label m_label_mode;
        private System.Windows.Forms.Button m_ok;
    }
}
