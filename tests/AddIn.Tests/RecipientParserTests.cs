/*
 * Tests RecipientParser on stub recipients. It covers sorting into To, CC and BCC, the encoded
 * BCC, typed numbers routed to fax or SMS gateways by registry settings, and the flattening of
 * nested distribution lists. xunit builds a new instance for each test, so the constructor
 * rewrites the gateway settings every time and undoes a change that an earlier test made.
 */
using BrareMex.Outlook.AddIn.Tools;
using Stubs.Outlook;
using Xunit;
using static BrareMex.Outlook.AddIn.Tools.RecipientParser;

// The tests share the registry's settings and the install log, so they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AddIn.Tests
{
    public class RecipientParserTests
    {
        /// <summary>
        /// Writes to the same registry settings that the parser reads while it processes
        /// recipients.
        /// </summary>
        private readonly RegistryConfig m_config = new RegistryConfig();

        public RecipientParserTests()
        {
            m_config.SetValue(RegistryConfig.AddrExtFaxEnabled, "1");
            m_config.SetValue(RegistryConfig.AddrExtFaxPrefix, "fax=");
            m_config.SetValue(RegistryConfig.AddrExtFaxPostfix, "@fax.test");
            m_config.SetValue(RegistryConfig.AddrExtSmsEnabled, "1");
            m_config.SetValue(RegistryConfig.AddrExtSmsPrefix, "sms=");
            m_config.SetValue(RegistryConfig.AddrExtSmsPostfix, "@sms.test");
            // A comma-separated list of starts that mark a number as mobile.
            m_config.SetValue(RegistryConfig.AddrExtSmsStarts, "+4915,+4917");
        }

        private static AddressEntry Smtp(string Address)
        {
            // The stub entry's name and address are both the given address.
            return new AddressEntry("SMTP", Address, Address);
        }

        private static string ParseTo(Recipient Item)
        {
            return Parse(Item).ResolvedTo;
        }

        /// <summary>
        /// ProcessRecipients has to run before the Resolved properties are read.
        /// </summary>
        private static RecipientParser Parse(params Recipient[] Items)
        {
            Recipients recipients = new Recipients();
            foreach (Recipient item in Items)
            {
                recipients.Add(item);
            }
            RecipientParser parser = new RecipientParser("", "", "", recipients);
            parser.ProcessRecipients();
            return parser;
        }

        [Fact]
        public void SortsRecipientsIntoToCcAndBccAndCryptsBcc()
        {
            // Each list keeps the order of input, and the MAPI_ORIG recipient appears in none of
            // them.
            RecipientParser parser = Parse(new Recipient(MAPI_TO, null, Smtp("a@x.test")), new Recipient(MAPI_BCC, null, Smtp("c@x.test")),
                new Recipient(MAPI_CC, null, Smtp("b@x.test")), new Recipient(MAPI_ORIG, null, Smtp("o@x.test")),
                new Recipient(MAPI_TO, null, Smtp("e@x.test")), new Recipient(MAPI_BCC, null, Smtp("d@x.test")));

            Assert.Equal("a@x.test;e@x.test", parser.ResolvedTo);
            Assert.Equal("b@x.test", parser.ResolvedCC);
            Assert.Equal("c@x.test;d@x.test", parser.ResolvedBCC);
            // Base64 of "c@x.test;d@x.test", reversed but for its last two characters.
            Assert.Equal("3clRnL4BEZ7Q3clRnL4B0YQ=", parser.CryptedBCC);
        }

        /// <summary>
        /// For example, "+49 (30) 1234-56" loses its spaces, parentheses and hyphen and becomes
        /// +4930123456. That number starts with neither +4915 nor +4917, so it gets the fax prefix
        /// and postfix. +49171234567 starts with +4917 and goes to SMS. "030/1234" matches neither
        /// gateway and stays as typed.
        /// </summary>
        [Theory]
        [InlineData("+49 (30) 1234-56", "fax=+4930123456@fax.test")]
        [InlineData("+49 171 234567", "sms=+49171234567@sms.test")]
        [InlineData("030/1234", "030/1234")]
        public void TypedNumberGoesToItsGatewayAndAnythingElseStaysAsTyped(string Typed, string Expected)
        {
            Assert.Equal(Expected, ParseTo(new Recipient(MAPI_TO, Typed, null)));
        }

        [Fact]
        public void TypedFaxNumberStaysAsTypedWithFaxAutomationOff()
        {
            // This test's change is undone by the next test's constructor.
            m_config.SetBoolValue(RegistryConfig.AddrExtFaxEnabled, false);
            Assert.Equal("+49 (30) 1234-56", ParseTo(new Recipient(MAPI_TO, "+49 (30) 1234-56", null)));
        }

        [Fact]
        public void FaxEntryKeepsItsNamePartOut()
        {
            // The part before the @ in the fax entry's address is dropped, and the spaces are
            // removed from the number.
            Assert.Equal("fax=+493098765@fax.test", ParseTo(new Recipient(MAPI_TO, null, new AddressEntry("FAX", "Office", "Office@+49 30 98765"))));
        }

        [Fact]
        public void DistributionListIsExpandedIntoItsMembers()
        {
            // The nested list is expanded in place, giving a, then Sub's b and c.
            AddressEntry list = new AddressEntry("Team", Smtp("a@x.test"), new AddressEntry("Sub", Smtp("b@x.test"), Smtp("c@x.test")));
            Assert.Equal("a@x.test;b@x.test;c@x.test", ParseTo(new Recipient(MAPI_TO, null, list)));
        }
    }
}
