/*
 * Sorts the recipients of an Outlook item into To, Cc and Bcc strings of semicolon-separated
 * addresses. Distribution lists are expanded into their member addresses, and addresses made only
 * of phone-number characters are rewritten into fax or SMS gateway addresses. ProcessRecipients
 * walks the collection and passes each recipient, with the matching field string by reference, to
 * AddRecipient. AddRecipient takes one of three paths: fax-type entries, resolved entries, or
 * unresolved entries whose address or name goes through ResolveTypeAdr. Gateway prefixes,
 * suffixes, enable flags and SMS number patterns are read from the registry on every conversion,
 * and results are read through the Resolved properties after ProcessRecipients has run.
 */
using System;
using System.Linq;
using System.Text;
using MSO = Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;

namespace BrareMex.Outlook.AddIn.Tools
{
    public class RecipientParser
    {
        #region constants
        /// <summary>
        /// Values of the recipient-type property. Only the To, Cc and Bcc values are compared
        /// below, so recipients of any other type are left out of every result string.
        /// </summary>
        public const uint MAPI_ORIG = 0;
        public const uint MAPI_TO = 1;
        public const uint MAPI_CC = 2;
        public const uint MAPI_BCC = 3;
        public const uint MAPI_P1 = 268435456;
        public const uint MAPI_SUBMITTED = 2147483648;
        /// <summary>
        /// MAPI property tag for the recipient type, read through the PropertyAccessor of each
        /// recipient.
        /// </summary>
        public const string PidTagRecipientType = "http://schemas.microsoft.com/mapi/proptag/0x0C150003";
        #endregion

        #region members
        private MSO.Recipients m_recipients = null;
        /// <summary>
        /// Hold the constructor arguments; the rewritten lists go into the *_modified fields
        /// instead.
        /// </summary>
        private string m_to = "";
        private string m_cc = "";
        private string m_bcc = "";
        /// <summary>
        /// Built up by AddRecipient through ref parameters and reset at the start of each
        /// ProcessRecipients call.
        /// </summary>
        private string m_to_modified = "";
        private string m_cc_modified = "";
        private string m_bcc_modified = "";
        #endregion

        /// <summary>
        /// Leaves no recipient collection, so ProcessRecipients() without arguments returns with
        /// all three result strings empty.
        /// </summary>
        public RecipientParser()
        {
            m_to = "";
            m_cc = "";
            m_bcc = "";
            m_to_modified = "";
            m_cc_modified = "";
            m_bcc_modified = "";
            m_recipients = null;
        }

        public RecipientParser(string To, string Cc, string Bcc, MSO.Recipients Recipients)
        {
            m_to = To;
            m_cc = Cc;
            m_bcc = Bcc;
            m_to_modified = "";
            m_cc_modified = "";
            m_bcc_modified = "";
            m_recipients = Recipients;
        }
        /// <summary>
        /// Runs the parser on the values captured by the second constructor.
        /// </summary>
        public void ProcessRecipients()
        {
            ProcessRecipients(m_to, m_cc, m_bcc, m_recipients);
        }

        /// <summary>
        /// Clears earlier results first, so a second call never appends to the lists of a previous
        /// run. A null collection leaves all three results empty.
        /// </summary>
        public void ProcessRecipients(string To, string Cc, string Bcc, MSO.Recipients Recipients)
        {
            m_to_modified = "";
            m_cc_modified = "";
            m_bcc_modified = "";

            if (Recipients == null)
            {
                return;
            }
            OM.Log(OMLogType.LogTypeInformation, "ProcessRecipients() Enumerating recipients.");
            // Each recipient's type is matched against To, Cc and Bcc in turn, and the recipient
            // is appended to the matching result string. Output order follows the collection
            // order.
            foreach (MSO.Recipient Recipient in Recipients)
            {
                //RECIPIENT TYPE - LOOP REQUIRED AS WE CAN HAVE MORE THAN ONE RECIPIENT OF TYPE
                if (Recipient.PropertyAccessor.GetProperty(PidTagRecipientType) == MAPI_TO)
                {
                    //TO
                    AddRecipient(Recipient, ref m_to_modified);
                }

                else if (Recipient.PropertyAccessor.GetProperty(PidTagRecipientType) == MAPI_CC)
                {
                    //CC
                    AddRecipient(Recipient, ref m_cc_modified);
                }
                else if (Recipient.PropertyAccessor.GetProperty(PidTagRecipientType) == MAPI_BCC)
                {
                    //BCC
                    AddRecipient(Recipient, ref m_bcc_modified);
                }
            }
        }


        /// <summary>
        /// Recursively flattens a distribution list: each member is expanded in turn and the parts
        /// are joined with ";". A list holding a@x and a sublist of b@x and c@x gives
        /// "a@x;b@x;c@x". A non-list entry returns its Address, and an exception ends the walk with
        /// what had been gathered so far.
        /// </summary>
        private string ExpandAddresses(MSO.AddressEntry addressentry)
        {
            string ret = "";
            try
            {
                if (addressentry.DisplayType == MSO.OlDisplayType.olDistList || addressentry.DisplayType == MSO.OlDisplayType.olPrivateDistList)
                {
                    foreach (MSO.AddressEntry member in addressentry.Members)
                    {
                        // The separator goes in only between parts, never before the first.
                        if (ret != "")
                        {
                            ret = ret + ";";
                        }
                        ret = ret + ExpandAddresses(member);
                    }
                }
                else
                {
                    ret = addressentry.Address;
                }
            }
            catch
            {
            }

            return ret;
        }
        /// <summary>
        /// Appends one recipient to the field string passed by reference, first adding ";" whenever
        /// the string already holds an entry; a resolved recipient that adds no address takes the
        /// ";" away again.
        /// </summary>
        private void AddRecipient(MSO.Recipient Recipient, ref string str)
        {
            string previous = str;
            if (str != "")
            {
                str = str + ";";
            }

            //IS RESOLVED?
            if (Recipient.Resolved == true)
            {
                //IS FAX ADDRESS? 
                if (Recipient.AddressEntry.Type != null)
                {
                    // Fax entries go to ResolveFaxContact, which rewrites the number part after
                    // "@". The early return keeps them from also taking the resolved-address path
                    // below.
                    if (Recipient.AddressEntry.Type == "FAX")
                    {
                        string resolved_address;
                        OM.Log(OMLogType.LogTypeInformation, "ResolveTypeAdr() Detecting Fax contact.");

                        resolved_address = ResolveFaxContact(Recipient.Name, Recipient.Address);
                        str = str + resolved_address;
                        OM.Log(OMLogType.LogTypeInformation, Recipient.Address + " --> " + resolved_address);
                        return;
                    }
                }
                string email_address;
                string name = Recipient.Name;
                OM.Log(OMLogType.LogTypeInformation, "ResolveTypeAdr() Detecting resolved recipient.");
                if (name != null)
                {
                    OM.Log(OMLogType.LogTypeInformation, "ResolveTypeAdr() Adding: " + name);
                }
                try
                {
                    // A resolved entry without an address is added only when it is a distribution
                    // list, whose members are expanded. Otherwise its Address is appended
                    // unchanged.
                    if (Recipient.Address == null)
                    {
                        if (Recipient.AddressEntry.DisplayType == MSO.OlDisplayType.olDistList || Recipient.AddressEntry.DisplayType == MSO.OlDisplayType.olPrivateDistList)
                        {

                            str = str + ExpandAddresses(Recipient.AddressEntry);
                        }
                    }
                    else
                    {
                        email_address = Recipient.Address;
                        str = str + email_address;
                        OM.Log(OMLogType.LogTypeInformation, Recipient.Address + " --> " + email_address);
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and the recipient is skipped rather than stopping the
                    // whole enumeration.
                    OM.Log(OMLogType.LogTypeError, " Error adding " + (name == null ? "<unknown>" : name));
                    OM.Log(OMLogType.LogTypeError, ex.Message);
                }
                if (str == previous + ";")
                {
                    str = previous;
                }
            }
            else
            {
                string email;
                // When there is no address, the display name is used instead, so a typed number
                // such as "+49 30 1234" can still become a gateway address through ResolveTypeAdr.
                if (Recipient.Address != null)
                {
                    OM.Log(OMLogType.LogTypeInformation, "ResolveTypeAdr() Processing unresolved recipient.");
                    email = ResolveTypeAdr(Recipient.Address);
                    str = str + email;
                    OM.Log(OMLogType.LogTypeInformation, Recipient.Address + " --> " + email);
                }
                else
                {
                    OM.Log(OMLogType.LogTypeInformation, "ResolveTypeAdr() Processing unresolved recipient.");
                    email = ResolveTypeAdr(Recipient.Name);
                    str = str + email;
                    OM.Log(OMLogType.LogTypeInformation, Recipient.Name + " --> " + email);
                }
            }
        }

        /// <summary>
        /// For an address such as "Office@+49 30 1234", the part after "@" ("+49 30 1234") is
        /// passed to ResolveTypeAdr. Without "@", or when the split or lookup throws, the original
        /// address is returned.
        /// </summary>
        private string ResolveFaxContact(string Displayname, string Address)
        {
            string res = Address;
            try
            {
                if (Address.Contains("@"))
                {
                    string[] tmps = { "@" };
                    string[] hostpair = Address.Split(tmps, StringSplitOptions.RemoveEmptyEntries);

                    res = ResolveTypeAdr(hostpair[1]);
                }
            }
            catch
            {
            }
            return res;
        }

        private string ResolveTypeAdr(string Address)
        {
            string newaddr = Address;
            RegistryConfig reg = new RegistryConfig();
            //READ CONFIG
            bool AddrExtFaxEnabled = reg.GetBoolValue(RegistryConfig.AddrExtFaxEnabled, false);
            bool AddrExtSmsEnabled = reg.GetBoolValue(RegistryConfig.AddrExtSmsEnabled, false);
            string AddrExtFaxPrefix = reg.GetValue(RegistryConfig.AddrExtFaxPrefix, "");
            string AddrExtSmsPrefix = reg.GetValue(RegistryConfig.AddrExtSmsPrefix, "");
            string AddrExtFaxPostfix = reg.GetValue(RegistryConfig.AddrExtFaxPostfix, "");
            string AddrExtSmsPostfix = reg.GetValue(RegistryConfig.AddrExtSmsPostfix, "");

            //TEST WHETHER ADDRESS IS VIRTUALLY A PHONE NUMBER
            if (IsPhone(Address))
            {
                // The type is decided from the SMS patterns in the registry; anything not matching
                // them counts as fax.
                RecipientParserAdrType AddressType = RetrieveAddressType(Address);
                string number_plus = Canonize(Address);
                if (AddressType == RecipientParserAdrType.RecipientParserAdrTypeFax)
                {
                    OM.Log(OMLogType.LogTypeInformation, "ResolveTypeAdr() Address is a fax number.");
                    if (AddrExtFaxEnabled == false)
                    {
                        OM.Log(OMLogType.LogTypeInformation, "ResolveTypeAdr() Fax address automation is NOT enabled.");
                    }
                }
                else if (AddressType == RecipientParserAdrType.RecipientParserAdrTypeSMS)
                {
                    OM.Log(OMLogType.LogTypeInformation, "ResolveTypeAdr() Address is a sms number.");
                    if (AddrExtSmsEnabled == false)
                    {
                        OM.Log(OMLogType.LogTypeInformation, "ResolveTypeAdr() SMS address automation is NOT enabled.");
                    }
                }

                // At most one of these two branches applies, since AddressType holds a single
                // value.
                if (AddrExtFaxEnabled == true && AddressType == RecipientParserAdrType.RecipientParserAdrTypeFax)
                {
                    newaddr = AddrExtFaxPrefix + number_plus + AddrExtFaxPostfix;
                }
                if (AddrExtSmsEnabled == true && AddressType == RecipientParserAdrType.RecipientParserAdrTypeSMS)
                {
                    newaddr = AddrExtSmsPrefix + number_plus + AddrExtSmsPostfix;
                }
            }
            else
            {
                OM.Log(OMLogType.LogTypeError, "ResolveTypeAdr() The address " + Address + " is not a phone number.");
            }
            return newaddr;
        }
        /// <summary>
        /// Accepts only digits, spaces, "+", "-", "(" and ")"; any other character, including
        /// letters and "@", gives false. Null or empty input is false, but a string of only
        /// separators such as "( - )" passes.
        /// </summary>
        private bool IsPhone(string Address)
        {
            if (Address == null)
            {
                return false;
            }
            if (Address == "")
            {
                return false;
            }
            for (int i = 0; i < Address.Length; i++)
            {
                switch (Address[i])
                {
                    case ' ': break;
                    case '!': return false;
                    case '"': return false;
                    case '#': return false;
                    case '$': return false;
                    case '%': return false;
                    case '&': return false;
                    case '\'': return false;
                    case '(': break;
                    case ')': break;
                    case '*': return false;
                    case '+': break;
                    case ',': return false;
                    case '-': break;
                    case '.': return false;
                    case '/': return false;
                    case '0': break;
                    case '1': break;
                    case '2': break;
                    case '3': break;
                    case '4': break;
                    case '5': break;
                    case '6': break;
                    case '7': break;
                    case '8': break;
                    case '9': break;
                    default: return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Keeps only digits and "+" in their original order, so "+49 (30) 123-45" becomes
        /// "+493012345". Null or empty input gives "".
        /// </summary>
        private string Canonize(string Address)
        {
            if (Address == null)
            {
                return "";
            }
            if (Address == "")
            {
                return "";
            }
            string ret = "";
            for (int i = 0; i < Address.Length; i++)
            {
                char c = Address[i];
                switch (c)
                {
                    case '0': break;
                    case '1': break;
                    case '2': break;
                    case '3': break;
                    case '4': break;
                    case '5': break;
                    case '6': break;
                    case '7': break;
                    case '8': break;
                    case '9': break;
                    case '+': break;
                    // Every other character jumps past the append below.
                    default: continue;
                }
                ret += Address[i].ToString();
            }
            return ret;
        }
        /// <summary>
        /// The SMS setting is a comma-separated list of number fragments, each searched for
        /// anywhere in the canonical number, not only at its start. With "+4915,+4917", the number
        /// "+49 151 2345" (canonical "+491512345") contains "+4915" and is SMS. An empty list makes
        /// every number fax.
        /// </summary>
        private RecipientParserAdrType RetrieveAddressType(string Address)
        {
            string[] tmps = { "," };
            RegistryConfig reg = new RegistryConfig();
            string[] sms_starts = reg.GetValue(RegistryConfig.AddrExtSmsStarts, "").Split(tmps, StringSplitOptions.RemoveEmptyEntries);

            string number_plus = Canonize(Address);

            foreach (string start in sms_starts)
            {
                if (number_plus.Contains(start))
                {
                    return RecipientParserAdrType.RecipientParserAdrTypeSMS;
                }
            }
            return RecipientParserAdrType.RecipientParserAdrTypeFax;
        }
        #region properties
        /// <summary>
        /// Results of the last ProcessRecipients call; empty before the first call.
        /// </summary>
        public string ResolvedTo
        {
            get { return m_to_modified; }
        }
        public string ResolvedCC
        {
            get { return m_cc_modified; }
        }
        public string ResolvedBCC
        {
            get { return m_bcc_modified; }
        }

        #endregion

        /// <summary>
        /// Returns the characters of src in reverse order; src must not be null.
        /// </summary>
        public string Reverse(string src)
        {
            char[] charArray = src.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }

        /// <summary>
        /// Encodes the UTF-8 bytes as Base64, then reverses all but the last two characters, which
        /// are appended unchanged so trailing "=" padding stays at the end. For example, "ab"
        /// encodes to "YWI=", "YW" reversed is "WY", giving "WYI=". Null or empty input and
        /// encoding failures return "".
        /// </summary>
        private string ObfuscateString(string Source)
        {
            if (Source == null)
            {
                return "";
            }
            if (Source == "")
            {
                return "";
            }
            try
            {
                string str = Convert.ToBase64String(Encoding.UTF8.GetBytes(Source));
                if (str.Length > 2)
                {
                    string str2 = str.Substring(str.Length - 2, 2);
                    string str3 = str.Substring(0, str.Length - 2);
                    str = this.Reverse(str3);
                    str = str + str2;
                }
                else
                {
                    str = this.Reverse(str);
                }
                return str;

            }
            catch (Exception ex)
            {
                OM.Log(OMLogType.LogTypeError, "ObfuscateString() Cannot encode string.");
                OM.Log(OMLogType.LogTypeError, ex.Message);
            }
            return "";
        }

        /// <summary>
        /// Recomputed from the current Bcc result on every read.
        /// </summary>
        public string CryptedBCC
        {
            get { return ObfuscateString(m_bcc_modified); }
        }
    }
}
