using System;
using System.Net.Http;
using Microsoft.Win32;

namespace BrareMex.Tools
{
    /// <summary>
    /// Logs in at the printer hub and registers the tray there. The hub's server, port and API key
    /// are read from HKEY_LOCAL_MACHINE\SOFTWARE\Priroza\FaxClient.
    /// </summary>
    public class OMPrinterhubRegister : OMConnection
    {
        public const string REG_KEY = @"SOFTWARE\Priroza\FaxClient";

        public OMPrinterhubRegister()
            : base(ReadSetting("FmsrvServer", ""), ReadSetting("FmsrvPort", MESSAGING_SERVER_PORT.ToString()))
        {
        }

        // Opened and closed each time, so that a value changed by another process is seen.
        private static string ReadSetting(string Name, string DefaultValue)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(REG_KEY))
                {
                    object v = key == null ? null : key.GetValue(Name);
                    return v == null ? DefaultValue : v.ToString();
                }
            }
            catch
            {
                return DefaultValue;
            }
        }

        public bool PrinterhubLogin()
        {
            return Login(Environment.UserName, ReadSetting("APIKey", "")).success;
        }

        public bool RegisterSysaRex(string uri, string user, string folder, string apikey)
        {
            string payload = Newtonsoft.Json.JsonConvert.SerializeObject(new { uri = uri, user = user, folder = folder, apikey = apikey });
            m_request = payload;
            SendRequest("/register", payload, HttpMethod.Post);
            if (StatusCode != System.Net.HttpStatusCode.OK)
            {
                return false;
            }
            try
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<OMConnectionLoginMessage>(Result).success;
            }
            catch
            {
                return false;
            }
        }
    }
}
