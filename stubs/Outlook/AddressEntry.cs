/*
 * Stand-in for Outlook: an address book entry (an SMTP or FAX address, or a distribution list
 * whose members are entries again), as RecipientParser reads it. Members the add-in never calls
 * throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MSO = Microsoft.Office.Interop.Outlook;

namespace Stubs.Outlook
{
    public class AddressEntry : MSO.AddressEntry
    {
        /// <summary>
        /// A single address of the given type ("SMTP", "FAX").
        /// </summary>
        public AddressEntry(string Type, string Name, string Address)
        {
            this.Type = Type;
            this.Name = Name;
            this.Address = Address;
            DisplayType = MSO.OlDisplayType.olUser;
        }

        /// <summary>
        /// A distribution list: no type and no address of its own, only its members.
        /// </summary>
        public AddressEntry(string Name, params MSO.AddressEntry[] Members)
        {
            this.Name = Name;
            this.Members = new AddressEntries(Members);
            DisplayType = MSO.OlDisplayType.olPrivateDistList;
        }

        public string Address { get; set; }
        public MSO.OlDisplayType DisplayType { get; }
        public MSO.AddressEntries Members { get; }
        public string Name { get; set; }
        public string Type { get; set; }

        public MSO.PropertyAccessor PropertyAccessor
        {
            get { throw new NotSupportedException(); }
        }

        public void Update(object MakePermanent, object Refresh)
        {
            throw new NotSupportedException();
        }

        public MSO.ExchangeUser GetExchangeUser()
        {
            throw new NotSupportedException();
        }
    }

    public class AddressEntries : MSO.AddressEntries
    {
        private readonly List<MSO.AddressEntry> m_items;

        public AddressEntries(IEnumerable<MSO.AddressEntry> Items)
        {
            m_items = new List<MSO.AddressEntry>(Items);
        }

        public IEnumerator GetEnumerator()
        {
            return m_items.GetEnumerator();
        }
    }
}
