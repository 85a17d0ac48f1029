/*
 * Lists the print targets with the one the file config names as default mode chosen. The targets
 * are in no menu, so OK performs the click of the chosen item: BrareMexItemClick checks it and
 * saves it as the default mode. The dialog then answers OK and the caller rebuilds the tray menu
 * and its tooltip. Opened from Configuration in the tray menu.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace sysarex
{
    public class ConfigDialog : Form
    {
        /// <summary>
        /// The tray's own items; their list order is the listbox order, which OnOK relies on to map
        /// the chosen index back to an item.
        /// </summary>
        protected List<BrareMexToolStripItem> m_omitems;
        protected SysaRexFileConfig m_fileconfig;
        protected SysaRexLog m_log;

        public ConfigDialog(List<BrareMexToolStripItem> Items, SysaRexFileConfig FileConfig, SysaRexLog Log)
        {
            m_omitems = Items;
            m_fileconfig = FileConfig;
            m_log = Log;
            // The controls that InitializeDialog fills exist only after InitializeComponent, so
            // this order is needed.
            InitializeComponent();
            InitializeDialog();
        }

        private void InitializeDialog()
        {
            Text = _res("ids_config_title");
            m_label_target.Text = _res("ids_config_target");
            m_ok.Text = _res("ids_config_ok");
            m_cancel.Text = _res("ids_config_cancel");
            // The default mode is read once, when the dialog opens.
            string mode = m_fileconfig.ReadData().DefaultMode;
            foreach (BrareMexToolStripItem item in m_omitems)
            {
                m_targets.Items.Add(item.Text);
                // Should two items share a mode name, the later one stays chosen.
                if (item.FileConfigModeAttributeName == mode)
                    m_targets.SelectedIndex = m_targets.Items.Count - 1;
            }
            // A default mode that names no listed target leaves the first one chosen, as
            // GetCurrentPrintDestination does.
            if (m_targets.SelectedIndex < 0 && m_targets.Items.Count > 0)
                m_targets.SelectedIndex = 0;
        }

        /// <summary>
        /// Serves both the OK button and a double-click on the list; the cancel button closes the
        /// dialog without it, so nothing is saved then.
        /// </summary>
        private void OnOK(object sender, EventArgs e)
        {
            // With nothing chosen, as with an empty list, no item is clicked, yet the dialog still
            // answers OK.
            if (m_targets.SelectedIndex >= 0)
            {
                BrareMexToolStripItem item = m_omitems[m_targets.SelectedIndex];
                m_log.Information(string.Format("ConfigDialog: Print target '{0}' chosen.", item.FileConfigModeAttributeName));
                item.PerformClick();
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private string _res(string ResourceId)
        {
            // GetString gives null for an unknown id, which leaves that control's text empty.
            return Properties.Resources.ResourceManager.GetString(ResourceId);
        }

        private void InitializeComponent()
        {
            this.m_label_target = new System.Windows.Forms.Label();
            this.m_targets = new System.Windows.Forms.ListBox();
            this.m_ok = new System.Windows.Forms.Button();
            this.m_cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_label_target
            // 
            this.m_label_target.Location = new System.Drawing.Point(12, 12);
            this.m_label_target.Name = "m_label_target";
            this.m_label_target.Size = new System.Drawing.Size(276, 20);
            // 
            // m_targets
            // 
            this.m_targets.Location = new System.Drawing.Point(12, 36);
            this.m_targets.Name = "m_targets";
            this.m_targets.Size = new System.Drawing.Size(276, 100);
            this.m_targets.DoubleClick += new System.EventHandler(this.OnOK);
            // 
            // m_ok
            // 
            this.m_ok.Location = new System.Drawing.Point(122, 148);
            this.m_ok.Name = "m_ok";
            this.m_ok.Size = new System.Drawing.Size(80, 26);
            this.m_ok.UseVisualStyleBackColor = true;
            this.m_ok.Click += new System.EventHandler(this.OnOK);
            // 
            // m_cancel
            // 
            this.m_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancel.Location = new System.Drawing.Point(208, 148);
            this.m_cancel.Name = "m_cancel";
            this.m_cancel.Size = new System.Drawing.Size(80, 26);
            this.m_cancel.UseVisualStyleBackColor = true;
            // 
            // ConfigDialog
            // 
            this.AcceptButton = this.m_ok;
            this.CancelButton = this.m_cancel;
            this.ClientSize = new System.Drawing.Size(300, 186);
            this.Controls.Add(this.m_label_target);
            this.Controls.Add(this.m_targets);
            this.Controls.Add(this.m_ok);
            this.Controls.Add(this.m_cancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label m_label_target;
        private System.Windows.Forms.ListBox m_targets;
        private System.Windows.Forms.Button m_ok;
        private System.Windows.Forms.Button m_cancel;
    }
}
