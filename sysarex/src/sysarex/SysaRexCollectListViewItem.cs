/*
 * Shows one collected job as a row in a Windows Forms ListView, labelled with the attachment name
 * or, if that is empty, the job file name. The constructor fills the page and size columns, and
 * UpdateStatus swaps in a new job model and rebuilds the status and send-time columns after them.
 * Display strings come from a satellite resource set, with the default project resources as
 * fallback.
 */
using System;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;

namespace sysarex
{
    public class SysaRexCollectListViewItem : ListViewItem
    {
        SysaRexJobModel m_sysarex_job = null;

        public SysaRexCollectListViewItem(SysaRexJobModel Job)
        {
            m_sysarex_job = Job;

            // ImageIndex 1 selects the second image in the owning ListView's image list.
            ImageIndex = 1;
            Text = Job.AttachmentName;
            if (Text == "")
            {
                Text = Job.JobFileName;
            }
            // Name keys the row by job file name, so the ListView can find it by key even when
            // Text shows the attachment name.
            Name = Job.JobFileName;
            ToolTipText = string.Format("{0} ({1})", Job.AttachmentName, Job.JobFileName);

            // Add the pages and size to the subitems
            SubItems.Add(GetPages());
            SubItems.Add(GetSize());
        }

        public void UpdateStatus(SysaRexJobModel Job)
        {
            // The status and send time columns follow the document, pages and size.
            m_sysarex_job = Job;
            // SubItems counts the row's own text as its first entry, so trimming to 3 keeps text,
            // pages and size; repeated calls therefore replace status and time instead of
            // appending, e.g. 5 entries drop to 3 and then grow back to 5.
            while (SubItems.Count > 3)
            {
                SubItems.RemoveAt(3);
            }
            SubItems.Add(GetStatus());
            SubItems.Add(GetTime());
        }

        public SysaRexJobModel GetJob()
        {
            return m_sysarex_job;
        }

        private string GetStatus()
        {
            // The checks run in priority order, so a deleted job shows as deleted even if its
            // error, paused or processed flag is also set.
            if(m_sysarex_job.Deleted)
            {
                return _res("ids_status_deleted");
            }

            if(m_sysarex_job.Error)
            {
                return _res("ids_status_error");
            }

            if (m_sysarex_job.Paused)
            {
                return _res("ids_status_paused");
            }

            if(m_sysarex_job.Processed)
            {
                return _res("ids_status_processed");
            }

            return _res("ids_status_waiting");
        }

        private string GetPages()
        {
            string str = "";
            // Only exactly 1 takes the singular word; 0 and every other count take the plural.
            if (m_sysarex_job.Pages == 1)
            {

                str = string.Format("{0} {1}", m_sysarex_job.Pages, _res("ids_page"));
            }
            else
            {
                str = string.Format("{0} {1}", m_sysarex_job.Pages, _res("ids_pages"));
            }

            return str;
        }

        private string GetSize()
        {
            if(m_sysarex_job.Attachment == null)
            {
                return "0 Byte";
            }

            string size = "";
            long jobsize = m_sysarex_job.Attachment.Length;

            // Thresholds are decimal: 999 shows as "999 Bytes", 1500 as "1 kBytes" because integer
            // division truncates, and 2500000 as "2.50 MBytes" with culture-dependent separators.
            if (jobsize == 0)
            {
                size = "0 Bytes";
            }
            else if (jobsize == 1)
            {
                size = "1 Byte";
            }
            else if (jobsize < 1000)
            {
                size = string.Format("{0} Bytes", jobsize);
            }
            else if (jobsize < 1000000)
            {
                size = string.Format("{0} kBytes", (int)(jobsize / 1000));
            }
            else
            {
                double megabytes = 0.0;
                try
                {
                    megabytes = (jobsize / 1000000.0);
                    size = string.Format("{0} MBytes", megabytes.ToString("n2"));
                }
                catch
                {
                    size = "---";
                }
            }
            return size;
        }

        public bool CanBeDeleted()
        {
            // Any job not already marked deleted can be deleted.
            bool ret = false;

            if(!m_sysarex_job.Deleted)
            {
                ret = true;
            }

            return ret;
        }

        private string GetTime()
        {
            var t = m_sysarex_job.SendTime;
            // The resource format string receives year, month, day, hour, minute and second as
            // placeholders 0 to 5.
            return string.Format(_res("ids_sendtime_format"), t.Year, t.Month, t.Day, t.Hour, t.Minute, t.Second);
        }

        private string _res(string ResourceId)
        {
            System.Resources.ResourceManager rm = new System.Resources.ResourceManager("sysarex.Satellite_Resources.Satellite-Assemblies", GetType().Assembly);
            System.Resources.ResourceManager default_resource_manager = sysarex.Properties.Resources.ResourceManager;

            try
            {
                // The satellite set is tried first, and a null result falls back to the default
                // resources.
                return rm.GetString(ResourceId) ?? default_resource_manager.GetString(ResourceId);
            }
            catch
            {
                // If the lookup throws, for example when the satellite resources cannot be found,
                // the default set is tried alone, and "<?>" is the last resort.
                try
                {
                    return default_resource_manager.GetString(ResourceId);
                }
                catch
                {
                    return "<?>";
                }
            }
        }
    }
}
