/*
 * Checks that OM.Log writes only while the registry's LogEnabled flag is set, that OM.LogInstall
 * writes in either case, and the layout of a log line.
 */
using System.IO;
using BrareMex.Outlook.AddIn.Tools;
using Xunit;

namespace AddIn.Tests
{
    public class OMLogTests
    {
        [Fact]
        public void LogWritesOnlyWhileLogEnabledAndLogInstallAlways()
        {
            var config = new RegistryConfig();
            // Both logs are removed first so that the existence checks see only this test's
            // writes.
            File.Delete(OM.LogPath());
            File.Delete(OM.InstallLogPath());

            config.SetBoolValue(RegistryConfig.LogEnabled, false);
            OM.Log(OMLogType.LogTypeInformation, "hidden line");
            OM.LogInstall(OMLogType.LogTypeError, "install line");
            Assert.False(File.Exists(OM.LogPath()));
            Assert.Contains("ERROR      : install line", File.ReadAllText(OM.InstallLogPath()));

            config.SetBoolValue(RegistryConfig.LogEnabled, true);
            OM.Log(OMLogType.LogTypeWarning, "shown line");
            // A line starts with a bracketed dd.MM.yyyy HH:mm:ss.fff timestamp, followed by the
            // type name padded with spaces before the colon.
            Assert.Matches(@"^\[\d\d\.\d\d\.\d{4} \d\d:\d\d:\d\d\.\d{3}\] WARNING    : shown line", File.ReadAllText(OM.LogPath()));
        }
    }
}
