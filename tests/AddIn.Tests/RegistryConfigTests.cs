/*
 * Tests RegistryConfig's text-based storage: numbers and flags kept as strings, how flags are
 * read, lists separated by stars, and copying a machine-wide base set into the per-user settings.
 * It shares these registry keys with the other test classes, which run one after another.
 */
using BrareMex.Outlook.AddIn.Tools;
using Microsoft.Win32;
using Xunit;
using static BrareMex.Outlook.AddIn.Tools.RegistryConfig;

namespace AddIn.Tests
{
    public class RegistryConfigTests
    {
        private readonly RegistryConfig m_config = new RegistryConfig();

        [Fact]
        public void SettingsAreWrittenAndReadAsText()
        {
            m_config.SetIntValue(FmsrvPort, 8123);
            m_config.SetBoolValue(FaxPreviewBeforeSend, true);
            // A true flag is stored as "1".
            Assert.Equal("8123", m_config.GetValue(FmsrvPort, ""));
            Assert.Equal(8123, m_config.GetIntValue(FmsrvPort, 0));
            Assert.Equal("1", m_config.GetValue(FaxPreviewBeforeSend, ""));
            Assert.Equal("none", m_config.GetValue("NoSuchSetting", "none"));
        }

        [Fact]
        public void GetBoolValueReadsOnly0AndFalseAsFalse()
        {
            // Only "0" and "False" read as false. The lowercase "false" below reads as true, so
            // the comparison is case-sensitive, and a missing value gives the default.
            foreach (string text in new[] { "0", "False" })
            {
                m_config.SetValue("Flag", text);
                Assert.False(m_config.GetBoolValue("Flag", true));
            }
            m_config.SetValue("Flag", "false");
            Assert.True(m_config.GetBoolValue("Flag", false));
            Assert.True(m_config.GetBoolValue("NoSuchFlag", true));
        }

        [Fact]
        public void StringListsAreJoinedAndSplitAtStars()
        {
            // The "<dummy>" entry is left out when the list is joined.
            m_config.SetStringList("List", new[] { "a", "<dummy>", "b" });
            Assert.Equal("a*b", m_config.GetValue("List", ""));
            m_config.SetValue("List", "*a**b*");
            // Empty pieces from leading, doubled and trailing stars are dropped.
            Assert.Equal(new[] { "a", "b" }, m_config.GetStringList("List", null));
            // A missing list gives null, even when the default passed is not null.
            Assert.Null(m_config.GetStringList("NoSuchList", new[] { "x" }));
        }

        [Fact]
        public void CopyBaseValuesToLocalConfigOnlyWhenTheMachineWideSetIsComplete()
        {
            // Removes both user and machine values, with no error if they are absent, so the copy
            // starts from nothing.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Priroza\OutlookAddin", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Priroza\OutlookAddin", false);
            RegistryConfig global = new RegistryConfig(REG_GLOBAL_CONFIG);
            foreach (string name in new[] { AddrExtFaxEnabled, AddrExtFaxPostfix, AddrExtFaxPrefix, AddrExtSmsEnabled, AddrExtSmsPrefix, AddrExtSmsPostfix, AddrExtSmsStarts, FmsrvPort })
            {
                global.SetValue(name, "g-" + name);
            }
            // Eight base values are present but FmsrvServer is not, so nothing is copied.
            m_config.CopyBaseValuesToLocalConfig();
            Assert.Null(m_config.GetValue(AddrExtFaxPrefix, null));

            // Adding FmsrvServer completes the set. The next copy fills the local config and marks
            // it present.
            global.SetValue(FmsrvServer, "g-server");
            m_config.CopyBaseValuesToLocalConfig();
            Assert.True(m_config.IsLocalConfigurationPresent());
            Assert.Equal("g-AddrExtFaxPrefix", m_config.GetValue(AddrExtFaxPrefix, null));
            Assert.Equal("g-server", m_config.GetValue(FmsrvServer, null));
        }
    }
}
