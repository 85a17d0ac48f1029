/*
 * Stand-in for WMI's registry value watch (System.Management), which Mono lacks
 * (ManagementEventWatcher.Start throws there). It takes a RegistryValueChangeEvent query's Hive,
 * KeyPath and ValueName, and raises EventArrived when that value changes, polling the registry
 * once a second. The key is opened and closed on each poll: Mono then reads its store again and
 * so sees a change that another process made.
 */
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;

namespace System.Management
{
    public class WqlEventQuery
    {
        public WqlEventQuery(string queryOrEventClassName)
        {
            QueryString = queryOrEventClassName;
        }

        public string QueryString { get; }

        // The value of NAME='...' in the WHERE clause, with WQL's doubled backslashes undone.
        internal string Condition(string name)
        {
            Match m = Regex.Match(QueryString, name + @"\s*=\s*'([^']*)'", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value.Replace(@"\\", @"\") : null;
        }
    }

    public class ManagementEventArgs : EventArgs
    {
    }

    public class EventArrivedEventArgs : ManagementEventArgs
    {
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class ManagementEventWatcher
    {
        private readonly RegistryKey m_hive;
        private readonly string m_keypath;
        private readonly string m_valuename;
        private Timer m_timer;
        private string m_last;

        public event EventArrivedEventHandler EventArrived;

        public ManagementEventWatcher(WqlEventQuery query)
        {
            string hive = query.Condition("Hive");
            m_hive = hive == "HKEY_LOCAL_MACHINE" ? Registry.LocalMachine
                : hive == "HKEY_CURRENT_USER" ? Registry.CurrentUser
                : throw new NotSupportedException("Hive " + hive);
            m_keypath = query.Condition("KeyPath");
            m_valuename = query.Condition("ValueName");
        }

        private string ReadValue()
        {
            using (RegistryKey key = m_hive.OpenSubKey(m_keypath))
            {
                return key == null ? null : key.GetValue(m_valuename)?.ToString();
            }
        }

        public void Start()
        {
            m_last = ReadValue();
            m_timer = new Timer(Poll, null, 1000, 1000);
        }

        private void Poll(object state)
        {
            string value = ReadValue();
            if (value != m_last)
            {
                m_last = value;
                EventArrived?.Invoke(this, new EventArrivedEventArgs());
            }
        }
    }
}
