using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace sysarex
{
    /// <summary>
    /// A print target: its menu text, the sending program that ProcessJobs starts with the .job file,
    /// and the mode name that the file config keeps as DefaultMode.
    /// </summary>
    public class BrareMexToolStripItem : ToolStripMenuItem
    {
        public string FileConfigModeAttributeName;
        public string ExecutablePath;

        public BrareMexToolStripItem(string text, string executable, string FileConfigModeAttributeName, Image image, EventHandler onClick, bool Checked)
            : base(text, image, onClick)
        {
            Name = text;
            this.FileConfigModeAttributeName = FileConfigModeAttributeName;
            // The sending programs lie in the program's folder.
            ExecutablePath = Path.Combine(Path.GetDirectoryName(typeof(BrareMexToolStripItem).Assembly.Location), executable);
            this.Checked = Checked;
        }
    }
}
