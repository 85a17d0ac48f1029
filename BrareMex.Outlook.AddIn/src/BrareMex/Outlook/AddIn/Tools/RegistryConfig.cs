/*
 * Reads and writes the add-in's settings as named registry values under one key path, by default
 * the per-user key, through the static Registry.GetValue and Registry.SetValue calls. All settings
 * are stored as strings: numbers as decimal text, flags as "1" or "0", and lists joined by "*".
 * Each typed getter parses that text back and falls back to a supplied default when the value is
 * missing or unreadable. A fixed set of nine gateway and server settings can be checked for
 * presence under the per-user or machine-wide key, and copied from the machine-wide key into the
 * per-user one.
 */
using System;
using System.Security;
using Microsoft.Win32.SafeHandles;
using Microsoft.Win32;

namespace BrareMex.Outlook.AddIn.Tools
{
    public class RegistryConfig
    {
        #region consts
        /// <summary>
        /// Registry value names, passed as Keyname to the getters and setters below.
        /// </summary>
        public const string LogEnabled = "EnableLogfile";
        public const string AddrExtFaxEnabled = "AddrExtFaxEnabled";
        public const string AddrExtFaxPostfix = "AddrExtFaxPostfix";
        public const string AddrExtFaxPrefix = "AddrExtFaxPrefix";
        public const string AddrExtSmsEnabled = "AddrExtSmsEnabled";
        public const string AddrExtSmsPostfix = "AddrExtSmsPostfix";
        public const string AddrExtSmsPrefix = "AddrExtSmsPrefix";
        public const string AddrExtSmsStarts = "AddrExtSmsStarts";
        public const string DebugAddrPrimaryLogin = "AddrPrimaryLogin";
        public const string DebugAddrPrimaryPassword = "AddrPrimaryPassword";
        public const string CreateJournalEntries = "CreateJournalEntries";
        public const string FaxAddrExtVisible = "FaxAddrExtVisible";
        public const string FaxNumber = "FaxNumber";
        public const string FaxPreviewBeforeSend = "FaxPreviewBeforeSend";
        public const string FindEmailContactFolders = "FindEmailContactFolders";
        public const string FindEmailInAddrBookColumns = "FindEmailInAddrBookColumns";
        public const string FindEmailInContactColumns = "FindEmailInContactColumns";
        public const string FindNumberContactFolders = "FindNumberContactFolders";
        public const string FindNumberInAddrBookColumns = "FindNumberInAddrBookColumns";
        public const string FindNumberInContactColumns = "FindNumberInContactColumns";
        public const string FmsrvAddinPort = "FmsrvAddinPort";
        public const string FmsrvPort = "FmsrvPort";
        public const string FmsrvServer = "FmsrvServer";
        public const string FmsrvVoiceComp = "FmsrvVoiceComp";
        public const string FmsrvVoiceGwComp = "FmsrvVoiceGwComp";
        public const string LogLevel = "LogLevel";
        public const string NoAutoFindEmailExplorer = "NoAutoFindEmailExplorer";
        public const string NoAutoFindEmailInspector = "NoAutoFindEmailInspector";
        public const string NumbersMaxLen = "NumbersMaxLen";
        public const string NumbersMinLen = "NumbersMinLen";
        public const string SavePositions = "SavePositions";
        public const string SettingsLeft = "SettingsLeft";
        public const string SettingsTop = "SettingsTop";
        public const string SettingsVisible = "SettingsVisible";
        public const string VoiceVisible = "VoiceVisible";
        public const string SmsNumber = "SmsNumber";
        public const string VoicePrefixCut = "VoicePrefixCut";
        public const string VoxAllowed_1 = "VoxAllowed1";
        public const string VoxAllowed_2 = "VoxAllowed2";
        public const string VoxAllowed_3 = "VoxAllowed3";
        public const string VoxCallerNumberReporting = "VoxCallerNumberReporting";
        public const string VoxEnableCalendarReporting = "VoxEnableCalendarReporting";
        public const string VoxEnableCallback = "VoxEnableCallback";
        public const string VoxLanguage = "VoxLanguage";
        public const string VoxLogCall = "VoxLogCall";
        public const string VoxMwi = "VoxMwi";
        public const string VoxNumber = "VoxNumber";
        public const string VoxPhoneNumber = "VoxPhoneNumber";
        public const string VoxPin = "VoxPin";
        public const string VoxProject = "VoxProject";
        public const string VoxToMyPhone = "VoxToMyPhone";
        public const string VoxToMyPhoneMsn = "VoxToMyPhoneMsn";
        public const string VoxDisablePlayButton = "VoxDisablePlayButton";

        //FAXCACHE
        public const string FaxCacheCTIAgent = "FaxCacheCTIAgent";
        public const string FaxCacheEnableCTI = "FaxCacheEnableCTI";
        public const string FaxCacheReceiveFax = "FaxCacheReceiveFax";
        public const string FaxCacheReceiveSMS = "FaxCacheReceiveSMS";
        public const string FaxCacheSendFax = "FaxCacheSendFax";
        public const string FaxCacheSendSMS = "FaxCacheSendSMS";
        public const string FaxCacheSendSplitSMS = "FaxCacheSendSplitSMS";
        public const string FaxCacheSetCoverAndLetter = "FaxCacheSetCoverAndLetter";
        public const string FaxCacheSetCoverpageOff = "FaxCacheSetCoverpageOff";
        public const string FaxCacheSetECMOff = "FaxCacheSetECMOff";
        public const string FaxCacheSetESignatureOff = "FaxCacheSetESignatureOff";
        public const string FaxCacheSetFeedbackOn = "FaxCacheSetFeedbackOn";
        public const string FaxCacheSetG3COn = "FaxCacheSetG3COn";
        public const string FaxCacheSetLetterheadAttachmentOff = "FaxCacheSetLetterheadAttachmentOff";
        public const string FaxCacheSetLetterheadCoverpageOff = "FaxCacheSetLetterheadCoverpageOff";
        public const string FaxCacheSetNGDXEncryption = "FaxCacheSetNGDXEncryption";
        public const string FaxCacheSetPollingOn = "FaxCacheSetPollingOn";
        public const string FaxCacheSetPrintingOff = "FaxCacheSetPrintingOff";
        public const string FaxCacheSetPriorityHigh = "FaxCacheSetPriorityHigh";
        public const string FaxCacheSetPriorityNormal = "FaxCacheSetPriorityNormal";
        public const string FaxCacheSetResolution = "FaxCacheSetResolution";
        public const string FaxCacheSetSendTime = "FaxCacheSetSendTime";
        public const string FaxCacheSetSignatureOff = "FaxCacheSetSignatureOff";
        public const string FaxCacheCoverpageTemplates = "FaxCacheCoverpageTemplates";
        public const string FaxCacheSignatureTemplates = "FaxCacheSignatureTemplates";
        public const string FaxCacheHTLTemplates = "FaxCacheHTLTemplates";
        public const string FaxCacheLetterheadFiles = "FaxCacheLetterheadFiles";
        #endregion

        #region declarations
        /// <summary>
        /// Full key paths including the hive name, as Registry.GetValue and Registry.SetValue
        /// expect; the first is per-user, the second machine-wide.
        /// </summary>
        public const string REG_CONFIG = @"HKEY_CURRENT_USER\Software\Priroza\OutlookAddin";
        public const string REG_GLOBAL_CONFIG = @"HKEY_LOCAL_MACHINE\Software\Priroza\OutlookAddin";

        /// <summary>
        /// Key used by every getter and setter of this instance; the parameterless constructor
        /// keeps the per-user path.
        /// </summary>
        private string m_location = REG_CONFIG;
        #endregion

        public RegistryConfig()
        {
        }

        /// <summary>
        /// Lets one instance work on another key, as CopyBaseValuesToLocalConfig does for the
        /// machine-wide path.
        /// </summary>
        public RegistryConfig(string Location)
        {
            m_location = Location;
        }

        public bool IsLocalConfigurationPresent()
        {
            return IsConfigurationPresent(false);
        }

        public bool IsGlobalConfigurationPresent()
        {
            return IsConfigurationPresent(true);
        }

        /// <summary>
        /// True only when all nine gateway and server values exist; the first missing one returns
        /// false. This is the same set CopyBaseValuesToLocalConfig copies, so a complete
        /// machine-wide set is carried over as a whole. The local check looks at this instance's
        /// key, which differs from the per-user path when another location was passed to the
        /// constructor.
        /// </summary>
        private bool IsConfigurationPresent(bool bGlobal)
        {
            if (KeyExists(AddrExtFaxEnabled, bGlobal) == false)
            {
                return false;
            }
            if (KeyExists(AddrExtFaxPostfix, bGlobal) == false)
            {
                return false;
            }
            if (KeyExists(AddrExtFaxPrefix, bGlobal) == false)
            {
                return false;
            }
            if (KeyExists(AddrExtSmsEnabled, bGlobal) == false)
            {
                return false;
            }
            if (KeyExists(AddrExtSmsPrefix, bGlobal) == false)
            {
                return false;
            }
            if (KeyExists(AddrExtSmsPostfix, bGlobal) == false)
            {
                return false;
            }
            if (KeyExists(AddrExtSmsStarts, bGlobal) == false)
            {
                return false;
            }
            if (KeyExists(FmsrvPort, bGlobal) == false)
            {
                return false;
            }
            if (KeyExists(FmsrvServer, bGlobal) == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Does nothing unless the machine-wide set is complete. Then each of the nine values is
        /// read as a string from the machine-wide key and written to the per-user key, whatever key
        /// this instance points at. Existing per-user values are overwritten, and the results of
        /// the individual SetValue calls are not checked.
        /// </summary>
        public void CopyBaseValuesToLocalConfig()
        {
            if (IsGlobalConfigurationPresent() == true)
            {
                RegistryConfig regLocal = new RegistryConfig(REG_CONFIG);
                RegistryConfig regGlobal = new RegistryConfig(REG_GLOBAL_CONFIG);
                regLocal.SetValue(AddrExtFaxEnabled, regGlobal.GetValue(AddrExtFaxEnabled, ""));
                regLocal.SetValue(AddrExtFaxPostfix, regGlobal.GetValue(AddrExtFaxPostfix, ""));
                regLocal.SetValue(AddrExtFaxPrefix, regGlobal.GetValue(AddrExtFaxPrefix, ""));
                regLocal.SetValue(AddrExtSmsEnabled, regGlobal.GetValue(AddrExtSmsEnabled, ""));
                regLocal.SetValue(AddrExtSmsPrefix, regGlobal.GetValue(AddrExtSmsPrefix, ""));
                regLocal.SetValue(AddrExtSmsPostfix, regGlobal.GetValue(AddrExtSmsPostfix, ""));
                regLocal.SetValue(AddrExtSmsStarts, regGlobal.GetValue(AddrExtSmsStarts, ""));
                regLocal.SetValue(FmsrvPort, regGlobal.GetValue(FmsrvPort, ""));
                regLocal.SetValue(FmsrvServer, regGlobal.GetValue(FmsrvServer, ""));
            }
        }

        /// <summary>
        /// Tests whether the value named Key exists under the chosen key. Registry.GetValue returns
        /// null both when the key is missing and, with null as the default here, when the value is
        /// absent, so either case gives false.
        /// </summary>
        private bool KeyExists(string Key, bool bGlobal)
        {
            string tmp = m_location;
            if (bGlobal)
            {
                tmp = REG_GLOBAL_CONFIG;
            }
            object value = Registry.GetValue(tmp, Key, null);
            if (value == null)
            {
                return false;
            }
            return true;
        }

        #region helpers
        #region get
        /// <summary>
        /// A missing key yields null from Registry.GetValue and a missing value yields
        /// DefaultValue; both end as DefaultValue. A value stored as a non-string type makes the
        /// cast throw, which also returns DefaultValue.
        /// </summary>
        public string GetValue(string Keyname, string DefaultValue)
        {
            string str = "";
            try
            {
                str = (string)Registry.GetValue(m_location, Keyname, DefaultValue);
                if (str == null)
                {
                    str = DefaultValue;
                }
            }
            catch
            {
                str = DefaultValue;
            }
            return str;

        }

        /// <summary>
        /// Reads the value as text and converts it with Convert.ToInt32, so "42" gives 42. Text
        /// such as "abc", an out-of-range number or a non-string registry value falls back to
        /// DefaultValue. The default is passed as text so that a missing value converts straight
        /// back to it.
        /// </summary>
        public int GetIntValue(string Keyname, int DefaultValue)
        {
            int value = 0;
            try
            {
                string str = (string)Registry.GetValue(m_location, Keyname, DefaultValue.ToString());
                if (str == null)
                {
                    value = DefaultValue;
                }
                else
                {
                    value = Convert.ToInt32(str);
                }
            }
            catch
            {
                value = DefaultValue;
            }
            return value;
        }

        /// <summary>
        /// Only the exact strings "0" and "False" read as false; any other text, including "1", ""
        /// and "false", reads as true. The default is passed as "True" or "False", so a missing
        /// value turns back into DefaultValue through the same comparison.
        /// </summary>
        public bool GetBoolValue(string Keyname, bool DefaultValue)
        {
            bool value = false;

            try
            {
                string str = (string)Registry.GetValue(m_location, Keyname, DefaultValue.ToString());
                if (str == null)
                {
                    value = DefaultValue;
                }
                else
                {
                    if (str == "0")
                    {
                        value = false;
                    }
                    else if (str == "False")
                    {
                        value = false;
                    }
                    else
                    {
                        value = true;
                    }
                }
            }
            catch
            {
                value = DefaultValue;
            }
            return value;
        }

        /// <summary>
        /// Splits the stored text at "*" and drops empty pieces, so "a**b" gives {"a","b"}. A
        /// missing value returns null rather than DefaultValue; DefaultValue is returned only when
        /// the read or cast throws.
        /// </summary>
        public string[] GetStringList(string Keyname, string[] DefaultValue)
        {
            char[] delimiters = new char[] { '*' };
            string[] tmp = null;
            try
            {
                string str = (string)Registry.GetValue(m_location, Keyname, null);
                if (str == null)
                {
                    tmp = null;
                }
                else
                {
                    tmp = str.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            catch
            {
                tmp = DefaultValue;
            }
            return tmp;
        }
        #endregion

        #region set
        /// <summary>
        /// Writes Value as a string value, with Registry.SetValue creating the key if needed. Any
        /// exception, such as missing rights on the machine-wide key, returns false.
        /// </summary>
        public bool SetValue(string Keyname, string Value)
        {
            try
            {
                Registry.SetValue(m_location, Keyname, Value);
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Stored as decimal text so GetIntValue can parse it back.
        /// </summary>
        public bool SetIntValue(string Keyname, int Value)
        {
            try
            {
                Registry.SetValue(m_location, Keyname, Value.ToString());
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Stored as "1" or "0", which GetBoolValue reads back as true and false.
        /// </summary>
        public bool SetBoolValue(string Keyname, bool Value)
        {
            try
            {
                string tmp = "0";
                if (Value)
                {
                    tmp = "1";
                }
                Registry.SetValue(m_location, Keyname, tmp);
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Joins the entries with "*" in order, leaving out any entry equal to "&lt;dummy&gt;", so
        /// {"a","&lt;dummy&gt;","b"} is stored as "a*b". A null array writes an empty string, which
        /// GetStringList reads back as an empty array.
        /// </summary>
        public bool SetStringList(string Keyname, string[] Value)
        {
            try
            {
                if (Value == null)
                {
                    Registry.SetValue(m_location, Keyname, "");
                    return true;
                }
                string str = "";
                foreach (string tmp in Value)
                {
                    if (tmp != "<dummy>")
                    {
                        if (str != "")
                        {
                            str += "*";
                        }
                        str += tmp;
                    }
                }
                Registry.SetValue(m_location, Keyname, str);
                return true;
            }
            catch
            {
            }
            return false;
        }


        #endregion

        #endregion
    }

}
