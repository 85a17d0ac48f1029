/*
 * Stand-in for Outlook: the recipient collection of a mail item, as RecipientParser walks it.
 * Outlook can't run here, so the host (the example, the tests) builds the collection itself.
 * Members the add-in never calls throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BrareMex.Outlook.AddIn.Tools;
using MSO = Microsoft.Office.Interop.Outlook;

namespace Stubs.Outlook
{
    public class Recipients : MSO.Recipients
    {
        private readonly List<MSO.Recipient> m_items = new List<MSO.Recipient>();

        public void Add(MSO.Recipient Recipient)
        {
            m_items.Add(Recipient);
        }

        public IEnumerator GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        public bool ResolveAll()
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A recipient with an address entry is resolved and takes its name and address from the
    /// entry; without one it is unresolved and has only its name, as typed.
    /// </summary>
    public class Recipient : MSO.Recipient
    {
        private readonly string m_name;

        public Recipient(uint Type, string Name, MSO.AddressEntry Entry)
        {
            m_name = Name;
            AddressEntry = Entry;
            PropertyAccessor = new PropertyAccessor(RecipientParser.PidTagRecipientType, Type);
        }

        public MSO.AddressEntry AddressEntry { get; set; }
        public MSO.PropertyAccessor PropertyAccessor { get; }
        public bool Resolved { get { return AddressEntry != null; } }
        public string Name { get { return Resolved ? AddressEntry.Name : m_name; } }
        public string Address { get { return Resolved ? AddressEntry.Address : null; } }

        public bool Resolve()
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Holds one MAPI property; asking for any other one throws, as for a property not set.
    /// </summary>
    public class PropertyAccessor : MSO.PropertyAccessor
    {
        private readonly string m_schemaName;
        private readonly object m_value;

        public PropertyAccessor(string SchemaName, object Value)
        {
            m_schemaName = SchemaName;
            m_value = Value;
        }

        public dynamic GetProperty(string SchemaName)
        {
            if (SchemaName != m_schemaName)
            {
                throw new ArgumentException("Property not found: " + SchemaName);
            }
            return m_value;
        }
    }
}
