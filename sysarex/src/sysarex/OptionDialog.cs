/*
 * The collect dialog's options: only PrinterDocCollectDialog.OnOptions names it and nothing opens
 * OnOptions, so it is an empty form.
 */
using System.Windows.Forms;

namespace sysarex
{
    public class OptionDialog : Form
    {
    }
}
