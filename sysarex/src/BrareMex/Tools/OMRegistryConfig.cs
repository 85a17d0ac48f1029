/*
 * Reads and writes string values under a registry key below HKEY_CURRENT_USER, optionally one
 * subkey deeper. Ints, booleans, string lists and points are stored as text. Getters fall back to
 * the caller's default when the key or value is missing or the text cannot be converted, and
 * setters report failure as false instead of throwing. The full key path is rebuilt on each call
 * from BaseLocation and RegLocation, so changing either one redirects later reads and writes.
 */
using System;
using System.Drawing;

namespace BrareMex.Tools
{
    public class OMRegistryConfig
    {
        /// <summary>
        /// Value name that OMLog checks to decide whether to write its file.
        /// </summary>
        public const string LogEnabled = "EnableLogfile";
        public const string OM_REG_BASE_CONFIG = "HKEY_CURRENT_USER\\SOFTWARE\\Priroza";
        
        private string m_base_location = OM_REG_BASE_CONFIG;
        /// <summary>
        /// Optional subkey; empty means the values sit directly under the base key.
        /// </summary>
        private string m_location = "";

        public OMRegistryConfig()
        {

        }

        public OMRegistryConfig(String Location)
        {
            m_location = Location;
        }

        /// <summary>
        /// Example: RegLocation "Window" gives the base key + "\Window", while an empty RegLocation
        /// leaves the base key as it is.
        /// </summary>
        private String GetLocation()
        {
            String full_location = m_base_location;

            if(m_location != "")
            {
                full_location += "\\";
                full_location += m_location;
            }

            return full_location;
        }

        public string GetValue(string Keyname, String DefaultValue)
        {
            string v = "";

            try
            {
                // Registry.GetValue returns null when the key itself is missing, and the default
                // when only the value name is missing. A non-string value such as a DWORD fails
                // the cast, and the catch returns the default.
                v = (System.String)Microsoft.Win32.Registry.GetValue(GetLocation(), Keyname, DefaultValue);
                if(v == null)
                {
                    v = DefaultValue;
                }
            }
            catch
            {
                v = DefaultValue;
            }

            return v;
        }

        public int GetIntValue(string Keyname, int DefaultValue)
        {
            int v = 0;

            try
            {
                // The default is passed as text, so a missing value converts back to it. Text like
                // "abc" makes ToInt32 throw, and the default is returned.
                String val = (System.String)Microsoft.Win32.Registry.GetValue(GetLocation(), Keyname, DefaultValue.ToString());
                if (val == null)
                {
                    v = DefaultValue;
                }
                else
                {
                    v = System.Convert.ToInt32(val);
                }
            }
            catch
            {
                v = DefaultValue;
            }

            return v;
        }

        public bool GetBoolValue(string Keyname, bool DefaultValue)
        {
            bool v = false;

            try
            {
                String val = (System.String)Microsoft.Win32.Registry.GetValue(GetLocation(), Keyname, DefaultValue.ToString());
                if (val == null)
                {
                    v = DefaultValue;
                }
                else
                {
                    // Only the exact texts "0" and "False" read as false; any other text,
                    // including "false" or an empty string, reads as true. A missing value returns
                    // DefaultValue.ToString(), which is "True" or "False" and so maps back to the
                    // default.
                    if (val == "0")
                    {
                        v = false;
                    }
                    else if (val == "False")
                    {
                        v = false;
                    }
                    else
                    {
                        v = true;
                    }
                }
            }
            catch
            {
                v = DefaultValue;
            }

            return v;
        }

        public string[] GetStringList(string Keyname, String[] DefaultValue)
        {
            String[] v = null;

            try
            {
                // Unlike the other getters, null is the default here, so a missing value shows up
                // directly.
                String val = (System.String)Microsoft.Win32.Registry.GetValue(GetLocation(), Keyname, null);
                if (val == null)
                {
                    v = DefaultValue;
                }
                else
                {
                    // Example: "a*b**c" gives a, b and c. An empty stored string gives an empty
                    // array, not the default.
                    v = val.Split(new string[] { "*" }, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            catch
            {
                v = DefaultValue;
            }

            return v;
        }



        public bool SetValue(string Keyname, string Value)
        {
            try
            {
                // Registry.SetValue creates the key if needed and writes a string value.
                Microsoft.Win32.Registry.SetValue(GetLocation(), Keyname, Value);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool SetIntValue(string Keyname, int Value)
        {
            try
            {
                Microsoft.Win32.Registry.SetValue(GetLocation(), Keyname, Value.ToString());
                return true;
            }
            catch
            {
                return false;
            }


        }

        public bool SetBoolValue(string Keyname, bool Value)
        {
            try
            {
                // Written as "1" or "0", and GetBoolValue reads both back correctly.
                String val = "0";

                if (Value == true)
                {
                    val = "1";
                }

                Microsoft.Win32.Registry.SetValue(GetLocation(), Keyname, val);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Entries equal to "&lt;dummy&gt;" are left out and the rest are joined with "*", so a,
        /// &lt;dummy&gt;, b gives "a*b". Null is written as an empty string, which reads back as an
        /// empty array. An entry that contains "*" reads back as several entries.
        /// </summary>
        public bool SetStringList(string Keyname, string[] Value)
        {
            try
            {
                if (Value == null)
                {
                    Microsoft.Win32.Registry.SetValue(GetLocation(), Keyname, "");
                    return true;
                }

                String val = "";
                foreach (String s in Value)
                {
                    if (s != "<dummy>")
                    {
                        if (val != "")
                        {
                            val += "*";
                        }
                        val += s;
                    }
                }

                Microsoft.Win32.Registry.SetValue(GetLocation(), Keyname, val);
                return true;
            }
            catch
            {
                return false;
            }
        }


        public bool SetPoint(string Keyname, Point Value)
        {
            try
            {
                // Stored as "X,Y", so the point (10,20) becomes "10,20".
                string v = String.Format("{0},{1}", Value.X, Value.Y);
                Microsoft.Win32.Registry.SetValue(GetLocation(), Keyname, v);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public Point GetPoint(string Keyname, Point DefaultValue)
        {
            Point p = new Point();

            try
            {
                String val = (System.String)Microsoft.Win32.Registry.GetValue(GetLocation(), Keyname, null);
                if (val == null)
                {
                    p = DefaultValue;
                }
                else
                {
                    // Text without two numeric parts throws on indexing or conversion, and the
                    // default is returned. A third part is ignored.
                    String[] strs = val.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                    p.X = Convert.ToInt32(strs[0]);
                    p.Y = Convert.ToInt32(strs[1]);
                }
            }
            catch
            {
                p = DefaultValue;
            }

            return p;
        }

        public String BaseLocation
        {
            get { return m_base_location;  }
            set { m_base_location = value; }
        }

        public String RegLocation
        {
            get { return m_location;  }
            set { m_location = value; }
        }

    }
}
