/*
 * Installs the add-in for the current user through AddinInstaller and checks the registry values
 * that it writes. It then uninstalls and checks that the key is gone.
 */
using System.Collections;
using System.Configuration.Install;
using System.IO;
using BrareMex.Outlook.AddIn;
using Microsoft.Win32;
using Xunit;

namespace AddIn.Tests
{
    public class AddinInstallerTests
    {
        [Fact]
        public void InstallForTheCurrentUserRegistersTheAddinAndUninstallRemovesIt()
        {
            const string key = @"Software\Microsoft\Office\Outlook\Addins\BrareMex.Outlook.AddIn";
            AddinInstaller installer = new AddinInstaller();
            installer.Context = new InstallContext();
            // With "0" the entries go under HKEY_CURRENT_USER, which is where the test reads them.
            installer.Context.Parameters["allUsers"] = "0";

            installer.Install(new Hashtable());
            using (RegistryKey addin = Registry.CurrentUser.OpenSubKey(key))
            {
                Assert.Equal(3, addin.GetValue("LoadBehavior"));
                string folder = Path.GetDirectoryName(typeof(AddinInstaller).Assembly.Location);
                // The manifest is the path of the .vsto file next to the add-in assembly, with the
                // |vstolocal suffix.
                Assert.Equal(folder + @"\BrareMex.Outlook.AddIn.vsto|vstolocal", addin.GetValue("Manifest"));
            }

            installer.Uninstall(new Hashtable());
            Assert.Null(Registry.CurrentUser.OpenSubKey(key));
        }
    }
}
