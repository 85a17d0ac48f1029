/*
 * Registers and unregisters the Outlook add-in for a run of the Installer class. Install,
 * Uninstall and Rollback read the allUsers context parameter and pass it on to
 * RegisterOutlookAddin or UnregisterOutlookAddin. The per-user path writes the add-in key and a
 * Resiliency value under HKCU. The machine-wide path writes Office User Settings instructions
 * (CREATE or DELETE subtrees plus a Count bump) under HKLM, or falls back to the plain HKLM Addins
 * and VSTO inclusion keys. The constructor reads Outlook's version and bitness once; the version
 * picks the Office folder under HKCU and the bitness decides whether HKLM paths go through
 * Wow6432Node. Registry failures are caught and handed to OM.LogInstall instead of being thrown.
 */
using Microsoft.Win32;
using BrareMex.Outlook.AddIn.Tools;
using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Security.Permissions;
using System.Windows.Forms;

namespace BrareMex.Outlook.AddIn
{
    //https://msdn.microsoft.com/en-us/library/system.configuration.install.installer.install(v=vs.110).aspx
    [System.ComponentModel.RunInstaller(true)]
    public class AddinInstaller : Installer
    {
        /// <summary>
        /// Written unchanged as the PublicKey value beside the manifest Url in each VSTO inclusion
        /// entry that GlobalRegisterAddIn creates, in both its User Settings branch and its
        /// fallback branch.
        /// </summary>
        private const string RSA_PublicKey = "<RSAKeyValue><Modulus>mCcI6YbKetKzABef22MEqdGWkyMEKVjIC2uWC8M12wTIGqSbmpv56V/Z9De4Dvo2U1NPrje3+6Qwa0Z3t4DEs05YqBL2XqSSqSMuU8GU5HsmRa6m1S1+Rgl/uJiHT0lKEXGOnoW748/d49Y4VqxYPhSc22OCvAO4xHDE2tUGHF/3lI2clDxVMKJZqeCuogVM//E11yMvBrN/W44fbrGqfeM7KttvVBsITs96wBmOTckZm6YdxtUHy/r8DIkn/sifmrAa8gFDT2JNJE4/vOUH3qoCKTwM/KOlsDeKGgX6cAbiPVUtgrhWjlNtkSdcDNXzYXs/VOM/qX5dYhcEqGKqvZ+26vZMJJT0TfdgluHG075NE/69E3qgGdpNccWF2HNpv3DNwLEGX17NqlFdTnXDIY1PEgytqHva0+Wl78dn+/EXZ6PTz/heLJ4lGwSFvwEovrmcxYNwuuLvshD8tjQNnYznj1Vo2aRpXJepoaYlL7IBgfupASBwmpgd2B3byoVqnjWgkhzO6mf4uuflr2dZx9a84iYIHohMf7EBfqxTXXC+pbPcueIOUYvQXyMf/8H14u7IMPHvn2IWE/DluVzLhmzCMm1IivzXGSteI3iHJvhpwRsX+AEbGsA6P1ScP6HLXAuZ30uz5j/VbjfouKp3U60GhDKYXIsuNcLVXAjsJtE=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        /// <summary>
        /// Set once in the constructor. False means 32-bit Outlook or a failed probe, and then the
        /// HKLM add-in and extension paths in this class go through Software\Wow6432Node.
        /// </summary>
        private bool m_outlook_x64;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Office version folder such as "16.0", used in the HKCU Resiliency path. It stays "0.0"
        /// when detection fails.
        /// </summary>
        private string m_outlook_ver = "";

        /// <summary>
        /// Constructor for the Installer class.
        /// </summary>
        public AddinInstaller()
        {
            // The container is created first and then the two registry probes run, so both fields
            // are fixed before Install, Uninstall or Rollback can use them.
            InitializeComponent();
            m_outlook_x64 = IsOutlookX64();
            m_outlook_ver = GetOutlookVersion();
        }

        public string GetOutlookVersion()
        {
            // Returned unchanged whenever anything in the try below throws.
            string sOutlookVer = "0.0";
            try
            {               
                // CurVer's default value is a ProgID with a version suffix, and its third
                // dot-separated part becomes the folder name, e.g. "Outlook.Application.16" → "16"
                // → "16.0". A missing key, a value with fewer than three parts or any other
                // exception leaves "0.0".
                sOutlookVer = ((string)Registry.ClassesRoot.OpenSubKey(@"Outlook.Application\CurVer").GetValue("", "15.0")).Split(new char[] { '.' })[2] + ".0";
            }
            catch
            {
            }
            return sOutlookVer;
        }

        public bool IsOutlookX64()
        {
            bool bOutlookX64 = false;
            try
            {
                // The Bitness value lives under the version folder, e.g. "16.0" →
                // SOFTWARE\Microsoft\Office\16.0\Outlook.
                string sOutlookVer = GetOutlookVersion();
                var sBitness = (string)Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office\" + sOutlookVer + @"\Outlook").GetValue("Bitness", "x86");
                // ToLower makes the test case-insensitive, so "X64" also counts. A missing Bitness
                // value defaults to "x86", and any exception (such as a missing key) leaves false.
                if (sBitness.ToLower() == "x64")
                {
                    bOutlookX64 = true;
                }
            }
            catch
            { 
            }
            return bOutlookX64;
        }

        public override void Install(System.Collections.IDictionary stateSaver)
        {
            // Read first because it decides between the HKLM and HKCU registration paths below.
            bool bRegisterForAllUsers = GetAllUsers();

            // If the application runs with administrator privileges, then it can grant full trust to the application where
            // the calling application is denied the SecurityPermission.ControlEvidence permission.
            try
            {
                SecurityPermission securityPermission = new SecurityPermission(PermissionState.Unrestricted);
                // Demand throws SecurityException when a caller on the stack lacks unrestricted
                // SecurityPermission. It is turned into InstallException, so the run stops before
                // anything is logged or written to the registry.
                securityPermission.Demand();
            }
            catch (SecurityException)
            {
                throw new InstallException("You have insufficient privileges to register a trust relationship. Start Outlook and confirm the trust dialog to run the addin.");
            }

            if (bRegisterForAllUsers)
            {
                OM.LogInstall(OMLogType.LogTypeInformation, "Install Outlook Addin for all users    ********************");
            }
            else
            {
                OM.LogInstall(OMLogType.LogTypeInformation, "Install Outlook Addin for current user ********************");
            }

            // base.Install runs any child installers first. If it throws, the add-in keys are
            // never written.
            base.Install(stateSaver);

            // Registry errors are caught and logged inside, so Install returns normally even when
            // keys could not be written.
            RegisterOutlookAddin(bRegisterForAllUsers);
        }

        public override void Commit(System.Collections.IDictionary savedState)
        {
            base.Commit(savedState);
        }

        // Called if there is error during install operation. Undo everything done in the Install()
        public override void Rollback(System.Collections.IDictionary savedState)
        {
            // Reads the same parameter as Install, so the rollback clears the same scope that
            // Install wrote to.
            bool bRollBackForAllUsers = GetAllUsers();
            OM.LogInstall(OMLogType.LogTypeInformation, "Rollback: RollBackForAllUsers = " + bRollBackForAllUsers.ToString());
            UnregisterOutlookAddin(bRollBackForAllUsers);
            base.Rollback(savedState);
        }

        // Called if an uninstall operation is run.
        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            bool bUninstallForAllUsers = GetAllUsers();
            OM.LogInstall(OMLogType.LogTypeInformation, "Uninstall: UninstallForAllUsers = " + bUninstallForAllUsers.ToString());
            // The add-in is unregistered before base.Uninstall, the reverse of the order in
            // Install.
            UnregisterOutlookAddin(bUninstallForAllUsers);
            base.Uninstall(savedState);
        }

        /// <summary>
        /// Writes the chosen scope first and then tries both legacy cleanups. Each block has its
        /// own try, so a failure in one does not stop the next.
        /// </summary>
        private void RegisterOutlookAddin(bool bRegForAllUsers)
        {
            OM.LogInstall(OMLogType.LogTypeInformation, "RegisterOutlookAddin()");
            
            // Try to generate the addin's registry entries.
            string sLocation = this.GetType().Assembly.Location;
            // Cuts the assembly path at its last separator to get its folder, e.g.
            // folder\AddIn.dll → folder. The manifest name from the resources is then joined to
            // that folder.
            string sPath = sLocation.Substring(0, sLocation.LastIndexOf(Path.DirectorySeparatorChar));
            string sManifest = sPath + "\\" + Properties.Resources.ids_addin_vsto;
            string sAddinName = Properties.Resources.ids_addin;

            OM.LogInstall(OMLogType.LogTypeInformation, "RegisterOutlookAddin(): Assembly File Path: " + sLocation);
            OM.LogInstall(OMLogType.LogTypeInformation, "RegisterOutlookAddin(): Assembly Path     : " + sPath);
            OM.LogInstall(OMLogType.LogTypeInformation, "RegisterOutlookAddin(): Manifest Path     : " + sManifest);
            OM.LogInstall(OMLogType.LogTypeInformation, "RegisterOutlookAddin(): Addin Name        : " + sAddinName);

            if (bRegForAllUsers)
            {
                // Register for all users
                try
                {
                    // GlobalRegisterAddIn catches its own errors too; this catch covers anything
                    // that still escapes, such as a failed key open.
                    GlobalRegisterAddIn(sAddinName, sManifest, sLocation);
                }
                catch (Exception e)
                {
                    OM.LogInstall(OMLogType.LogTypeError, "RegisterOutlookAddin(): Addin cannot be registered for all users.");
                    OM.LogInstall(OMLogType.LogTypeError, "RegisterOutlookAddin(): " + e.Message);
                }
            }
            else
            {
                // Register for the current user
                RegistryKey HKeyCurrentUser = Registry.CurrentUser.CreateSubKey("Software");
                // Create the addin's registry entries
                try
                {
                    // The key name is the same ids_addin resource as sAddinName, so
                    // UnregisterOutlookAddin deletes exactly this subtree.
                    RegistryKey addinKey = HKeyCurrentUser.CreateSubKey(@"Microsoft\Office\Outlook\Addins").CreateSubKey(Properties.Resources.ids_addin);
                    addinKey.SetValue("Description", Properties.Resources.ids_description, RegistryValueKind.String);
                    addinKey.SetValue("FriendlyName", Properties.Resources.ids_description, RegistryValueKind.String);
                    // LoadBehavior 3 asks Outlook to load the add-in at startup.
                    addinKey.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                    // The |vstolocal suffix makes the VSTO runtime load the add-in from the
                    // manifest's folder.
                    addinKey.SetValue("Manifest", sManifest + @"|vstolocal", RegistryValueKind.String);
                }
                catch (Exception e)
                {
                    OM.LogInstall(OMLogType.LogTypeError, "RegisterOutlookAddin(): Cannot register addin for the current user.");
                    OM.LogInstall(OMLogType.LogTypeError, "RegisterOutlookAddin(): " + e.Message);
                }

                // Writes a value named after the add-in, set to 1, under the detected version,
                // e.g. m_outlook_ver "16.0" →
                // Software\Microsoft\Office\16.0\Outlook\Resiliency\DoNotDisableAddinList.
                try
                {
                    // Register security options
                    HKeyCurrentUser.CreateSubKey(@"Microsoft\Office\" + m_outlook_ver + @"\Outlook\").CreateSubKey(@"Resiliency").CreateSubKey(@"DoNotDisableAddinList").SetValue(sAddinName, 1, RegistryValueKind.DWord);
                }
                catch (Exception e)
                {
                    OM.LogInstall(OMLogType.LogTypeError, "RegisterOutlookAddin(): Cannot set security options for current user.");
                    OM.LogInstall(OMLogType.LogTypeError, "RegisterOutlookAddin(): " + e.Message);
                }

                OM.LogInstall(OMLogType.LogTypeInformation, "RegisterOutlookAddin(): Successfully registered addin for the current user.");
            }

            // Deinstall old extensions (fx, vm, fo) in all users
            try
            {
                //32/64 bit
                RegistryKey HKeyLocalMachine = Registry.LocalMachine.CreateSubKey("SOFTWARE");
                // 32-bit Outlook on 64-bit Windows reads HKLM software keys through the
                // Wow6432Node view.
                if (!m_outlook_x64)
                {
                    HKeyLocalMachine = HKeyLocalMachine.OpenSubKey(@"Wow6432Node", true);
                }

                // The false argument makes a missing legacy key a no-op instead of an exception.
                HKeyLocalMachine.CreateSubKey(@"Microsoft\Office\Outlook\Addins").DeleteSubKeyTree("BrareMexCTI.OutlookAddin", false);
                RegistryKey extensionKey = HKeyLocalMachine.CreateSubKey(@"Microsoft\Exchange\Client\Extensions");
                // The Outlook Setup Extension value is overwritten with this fixed string before
                // the four legacy extension values are removed. Those DeleteValue calls pass
                // false, so values that are already gone are ignored.
                extensionKey.SetValue("Outlook Setup Extension", "4.0;Outxxx.dll;7;000000000000000;0000000000;OutXXX");
                extensionKey.DeleteValue("BrareMex™ Voice Client", false);
                extensionKey.DeleteValue("BrareMex™ Faxoptionen", false);
                extensionKey.DeleteValue("prirozaFAX Extensions", false);
                extensionKey.DeleteValue("AdressErweiterung", false);

                OM.LogInstall(OMLogType.LogTypeInformation, "RegisterOutlookAddin(): Removed old extension keys from all users.");
            }
            catch (Exception e)
            {
                OM.LogInstall(OMLogType.LogTypeWarning, "RegisterOutlookAddin(): Cannot remove old extension keys from all users.");
                OM.LogInstall(OMLogType.LogTypeWarning, "RegisterOutlookAddin(): " + e.Message);
            }

            // Deinstall old CTI addin for the current user
            try
            {
                // Clears the same legacy key from the current user's hive; again a missing key is
                // not an error.
                RegistryKey HKeyCurrentUser = Registry.CurrentUser.CreateSubKey(@"Software");
                RegistryKey addinsKey = HKeyCurrentUser.CreateSubKey(@"Microsoft\Office\Outlook\Addins");
                addinsKey.DeleteSubKeyTree("BrareMexCTI.OutlookAddin", false);

                OM.LogInstall(OMLogType.LogTypeInformation, "RegisterOutlookAddin(): Removed old CTI keys from all users.");
            }
            catch (Exception e)
            {
                OM.LogInstall(OMLogType.LogTypeWarning, "RegisterOutlookAddin(): Cannot remove old CTI keys from all users.");
                OM.LogInstall(OMLogType.LogTypeWarning, "RegisterOutlookAddin(): " + e.Message);
            }
        }

        /// <summary>
        /// Returns false without doing anything for per-user installs and when no VSTOInstaller.exe
        /// is found. Otherwise it returns true only if the process exits with code 0.
        /// </summary>
        private bool VSTOInstallOutlookAddin(bool bInstallForAllUsers)
        {
            OM.LogInstall(OMLogType.LogTypeInformation, "VSTOInstallOutlookAddin(" + bInstallForAllUsers.ToString() + ")");

            if (bInstallForAllUsers == false)
                return false;

            string sLocation = this.GetType().Assembly.Location;
            string sPath = sLocation.Substring(0, sLocation.LastIndexOf(Path.DirectorySeparatorChar));
            string sManifest = sPath + "\\" + Properties.Resources.ids_addin_vsto;

            OM.LogInstall(OMLogType.LogTypeInformation, "VSTOInstallOutlookAddin(" + bInstallForAllUsers.ToString() + "): ManifestPath = " + sManifest);


            // An empty string is the not-found result of GetVSTOInstallerPath.
            string sVSTOInstallerPath = GetVSTOInstallerPath();
            if (sVSTOInstallerPath == "")
            {
                return false;
            }

            Uri manifestUri = new Uri(sManifest);

            //https://msdn.microsoft.com/en-us/library/44tc9t4s(v=vs.110).aspx
            string sCommandLineArguments = "/Install file:///" + manifestUri.AbsolutePath.Replace(@"\", @"/");
            // /Silent is put in front of /Install only when the silent context parameter is
            // present.
            if (GetSilent()) //silent.
            {
                sCommandLineArguments = @"/Silent " + sCommandLineArguments;
            }

            OM.LogInstall(OMLogType.LogTypeInformation, "VSTOInstallOutlookAddin(" + bInstallForAllUsers.ToString() + "): run " + sVSTOInstallerPath + " " + sCommandLineArguments);

            // Start an external process, VSTO, for the command line arguments.
            Process process = new Process
            {
                StartInfo = { Arguments = sCommandLineArguments, FileName = sVSTOInstallerPath }
            };
            process.Start();
            // Blocks until VSTOInstaller.exe ends, so the exit code below is final.
            process.WaitForExit();
            return process.ExitCode == 0;
        }

        /// <summary>
        /// Undoes RegisterOutlookAddin for one scope only. The legacy cleanup is not repeated, and
        /// the manifest path is built only for the log line.
        /// </summary>
        private void UnregisterOutlookAddin(bool bUnregisterForAllUsers)
        {
            OM.LogInstall(OMLogType.LogTypeInformation, "UnregisterOutlookAddin(" + bUnregisterForAllUsers.ToString() + ")");

            string sAddinName = Properties.Resources.ids_addin;

            string sLocation = this.GetType().Assembly.Location;
            string sPath = sLocation.Substring(0, sLocation.LastIndexOf(Path.DirectorySeparatorChar));
            string sManifest = sPath + "\\" + Properties.Resources.ids_addin_vsto;
            OM.LogInstall(OMLogType.LogTypeInformation, "UnregisterOutlookAddin(" + bUnregisterForAllUsers.ToString() + "): ManifestPath = " + sManifest);

            if (bUnregisterForAllUsers)
            {
                // Unregister for all users
                try
                {
                    // This queues DELETE instructions under Office User Settings and removes the
                    // direct HKLM Addins key.
                    GlobalUnRegisterAddIn(sAddinName);
                }
                catch (Exception e)
                {
                    OM.LogInstall(OMLogType.LogTypeError, "UnregisterOutlookAddin(" + bUnregisterForAllUsers.ToString() + "): " + e.Message);
                }
            }
            else
            {
                // Unregister for the current user
                RegistryKey HKeyCurrentUser = Registry.CurrentUser.CreateSubKey(@"Software");
                // Try to remove the addin info from user's registry.
                try
                {
                    // This overload of DeleteSubKeyTree throws when the key is missing, and that
                    // case is logged as an error.
                    HKeyCurrentUser.CreateSubKey(@"Microsoft\Office\Outlook\Addins").DeleteSubKeyTree(sAddinName);
                }
                catch (Exception e)
                {
                    OM.LogInstall(OMLogType.LogTypeError, "UnregisterOutlookAddin(" + bUnregisterForAllUsers.ToString() + "): " + e.Message);
                }

                // DeleteValue without the false flag throws when the value is missing, so "removed
                // from HKCU" is logged only if the value existed.
                try
                {
                    // Delete security options
                    HKeyCurrentUser.CreateSubKey(@"Microsoft\Office\" + m_outlook_ver + @"\Outlook\").CreateSubKey(@"Resiliency").CreateSubKey(@"DoNotDisableAddinList").DeleteValue(sAddinName);
                    OM.LogInstall(OMLogType.LogTypeInformation, "UnregisterOutlookAddin(" + bUnregisterForAllUsers.ToString() + "): removed from HKCU");
                }
                catch (Exception e)
                {
                    OM.LogInstall(OMLogType.LogTypeError, "UnregisterOutlookAddin(" + bUnregisterForAllUsers.ToString() + "): " + e.Message);
                }
            }
        }

        private bool VSTOUninstallOutlookAddin(bool bUninstallForAllUsers)
        {
            OM.LogInstall(OMLogType.LogTypeInformation, "VSTOUninstallOutlookAddin(" + bUninstallForAllUsers.ToString() + ")");

            // Same guard and result rules as VSTOInstallOutlookAddin, but with the /Uninstall
            // switch.
            if (bUninstallForAllUsers == false)
                return false;

            string sLocation = this.GetType().Assembly.Location;
            string sPath = sLocation.Substring(0, sLocation.LastIndexOf(Path.DirectorySeparatorChar));
            string sManifest = sPath + "\\" + Properties.Resources.ids_addin_vsto;

            OM.LogInstall(OMLogType.LogTypeInformation, "VSTOUninstallOutlookAddin(" + bUninstallForAllUsers.ToString() + "): ManifestPath = " + sManifest);

            string sVSTOInstallerPath = GetVSTOInstallerPath();
            if (sVSTOInstallerPath == "")
            {
                return false;
            }

            Uri manifestUri = new Uri(sManifest);

            // https://msdn.microsoft.com/en-us/library/44tc9t4s(v=vs.110).aspx
            string sCommandLineArguments = "/Uninstall file:///" + manifestUri.AbsolutePath.Replace(@"\", @"/");
            // /Silent is added only when the silent parameter is present, as for install.
            if (GetSilent()) //silent.
            {
                sCommandLineArguments = @"/Silent " + sCommandLineArguments;
            }

            OM.LogInstall(OMLogType.LogTypeInformation, "VSTOUninstallOutlookAddin(" + bUninstallForAllUsers.ToString() + "): run " + sVSTOInstallerPath + " " + sCommandLineArguments);

            // Start an external process, VSTO, for the command line arguments.
            Process process = new Process
            {
                StartInfo = { Arguments = sCommandLineArguments, FileName = sVSTOInstallerPath }
            };
            process.Start();
            // Waits for the uninstaller to finish; the result is true only for exit code 0.
            process.WaitForExit();
            return process.ExitCode == 0;
        }

        private string GetVSTOInstallerPath()
        {
            string sVSTOInstallerPath = "";
            
            string sCommonProgramFilesPath = Environment.GetEnvironmentVariable("CommonProgramFiles");
            // Without CommonProgramFiles no candidate path can be built, so "" is returned at
            // once.
            if (string.IsNullOrEmpty(sCommonProgramFilesPath))
            {
                OM.LogInstall(OMLogType.LogTypeError, "GetVSTOInstallerPath(): The common program files cannot be retrieved.");
                return ""; 
            }

            //Visual Studio .NET 2010 runtime                     <VSTOInstaller.exe>  Microsoft Visual Studio 10.0
            //Visual Studio .NET 2008 runtime                     <VSTOInstaller.exe>  Microsoft Visual Studio 9.0
            for (int index = 11; index >= 9; --index)
            {
                // Candidates are tried newest first (11.0, 10.0, then 9.0), and the first file
                // that exists wins, e.g. X\Microsoft Shared\VSTO\10.0\VSTOInstaller.exe when 11.0
                // is absent.
                sVSTOInstallerPath = string.Format("{0}\\Microsoft Shared\\VSTO\\{1}.0\\VSTOInstaller.exe", sCommonProgramFilesPath, index);
                if (File.Exists(sVSTOInstallerPath))
                {
                    OM.LogInstall(OMLogType.LogTypeInformation, "GetVSTOInstallerPath(): " + sVSTOInstallerPath);
                    return sVSTOInstallerPath;
                }
            }

            OM.LogInstall(OMLogType.LogTypeError, "GetVSTOInstallerPath(): There is no VSTO installer.");
            // The empty result tells both VSTO helpers to return false.
            return "";
        }

        /// <summary>
        /// Gets flag indicating whether the application should be loaded/unloaded for all users.
        /// </summary>
        /// <returns>True for all users, false for current user.</returns>
        private bool GetAllUsers()
        {
            // Enable LoadBehabior to load or unload addin.
            bool bAllUsers = true;

            // InstallContext.Parameters is a StringDictionary, so the key match ignores case. "1"
            // or any other non-empty text other than "0" gives true; missing, empty or "0" gives
            // false.
            string sAllUsersArgumentValue = this.Context.Parameters["allUsers"];
            if (string.IsNullOrEmpty(sAllUsersArgumentValue))
            {
                bAllUsers = false;
            }
            else if (sAllUsersArgumentValue.CompareTo("0") == 0)
            {
                bAllUsers = false;
            }

            return bAllUsers;
        }

        /// <summary>
        /// Gets flag indicating whether the vsto installer needs to run silent.
        /// </summary>
        /// <returns>True for silent mode, false otherwise.</returns>
        private bool GetSilent()
        {
            // Only the key's presence counts; its value is never read.
            return this.Context.Parameters.ContainsKey("silent");
        }

        /// <summary>
        /// Count must be a DWORD, or the cast below throws. A missing value and one at
        /// Int32.MaxValue both restart at 1; otherwise it adds one, e.g. 4 → 5.
        /// </summary>
        public void IncrementCounter(RegistryKey instructionKey)
        {
            int value = 1;
            object currentValue = instructionKey.GetValue("Count");
            if (currentValue != null && (int)currentValue != Int32.MaxValue)
            {
                value = (int)currentValue + 1;
            }
            OM.LogInstall(OMLogType.LogTypeInformation, "IncrementCounter(" + instructionKey + "): " + value.ToString());
            instructionKey.SetValue("Count", value);
        }

        public void DecrementCounter(RegistryKey instructionKey)
        {
            // Same rules as IncrementCounter, but subtracting: 5 → 4 and 0 → -1, while a missing
            // value or Int32.MaxValue gives 1.
            int value = 1;
            object currentValue = instructionKey.GetValue("Count");
            if (currentValue != null && (int)currentValue != Int32.MaxValue)
            {
                value = (int)currentValue - 1;
            }
            OM.LogInstall(OMLogType.LogTypeInformation, "DecrementCounter(" + instructionKey + "): " + value.ToString());
            instructionKey.SetValue("Count", value);
        }

        /// <summary>
        /// The name is matched in lower case, and unknown names throw InstallException. The
        /// "usersettings" path is relative to HKLM Software (or its Wow6432Node), while the rest
        /// are HKCU-shaped paths that are placed under CREATE\ or DELETE\.
        /// </summary>
        private string GetApplicationPath(string applicationName)
        {
            //https://msdn.microsoft.com/de-de/library/44tc9t4s(v=vs.120).aspx
            switch (applicationName.ToLower())
            {
                case "runonce":
                    return @"Software\Microsoft\Windows\CurrentVersion\RunOnce";
                case "usersettings":
                    return @"Microsoft\Office\16.0\User Settings";
                case "excel":
                    return @"Software\Microsoft\Office\Excel\Addins\";
                case "infopath":
                    return @"Software\Microsoft\Office\InfoPath\Addins\";
                case "outlook":
                    return @"Software\Microsoft\Office\Outlook\Addins\";
                case "outlookaddindonotdisable":
                    return @"Software\Microsoft\Office\16.0\Outlook\Resiliency\DoNotDisableAddinList\";
                case "powerpoint":
                    return @"Software\Microsoft\Office\PowerPoint\Addins\";
                case "word":
                    return @"Software\Microsoft\Office\Word\Addins\";
                case "visio":
                    return @"Software\Microsoft\Visio\Addins\";
                case "project":
                    return @"Software\Microsoft\Office\MS Project\Addins\";
                case "vsto":
                    return @"Software\Microsoft\VSTO\Security\Inclusion\";
                default:
                    throw new InstallException(applicationName + " is not a supported application");
            }
        }

        /// <summary>
        /// Uses Office's User Settings key, whose CREATE and DELETE subtrees and Count value Office
        /// replays into each user's HKCU. If that key is missing, it writes the add-in and VSTO
        /// inclusion keys directly under HKLM instead.
        /// </summary>
        public void GlobalRegisterAddIn(string addInName, string vstoPath, string dllPath)
        {
            OM.LogInstall(OMLogType.LogTypeInformation, "GlobalRegisterAddIn()");

            RegistryKey HKeyLocalMachine = null;
            RegistryKey usersettingsKey = null;
            RegistryKey modulKey = null;

            try
            {

                //32/64 bit
                HKeyLocalMachine = Registry.LocalMachine.OpenSubKey(@"Software", true);
                if (!m_outlook_x64)
                {
                    HKeyLocalMachine = HKeyLocalMachine.OpenSubKey(@"Wow6432Node", true);
                }

                // OpenSubKey returns null when Office User Settings does not exist, which selects
                // the fallback branch.
                HKeyLocalMachine = HKeyLocalMachine.OpenSubKey(GetApplicationPath("usersettings"), true);
                if (HKeyLocalMachine != null)
                {
                    usersettingsKey = HKeyLocalMachine.OpenSubKey(addInName, true);
                    if (usersettingsKey == null)
                    {
                        usersettingsKey = HKeyLocalMachine.CreateSubKey(addInName);
                    }
                    else
                    {
                        try
                        {
                            // Removes DELETE instructions left by an earlier unregister so they
                            // cannot remove the key that is recreated here. ArgumentException
                            // means the subtree was already gone.
                            usersettingsKey.DeleteSubKeyTree("DELETE");
                        }
                        catch (ArgumentException)
                        {
                            // ignored - occurs when there are no more subkeys left to delete
                        }
                    }
                    // The CREATE subtree mirrors the add-in's HKCU path under
                    // Software\Microsoft\Office\Outlook\Addins.
                    string path = @"CREATE\" + GetApplicationPath("outlook") + @"\" + addInName;
                    modulKey = usersettingsKey.CreateSubKey(path);
                    // One Count increment per registration marks the instruction set as new.
                    IncrementCounter(usersettingsKey);

                    //Outlook
                    modulKey.SetValue("Description", Properties.Resources.ids_description, RegistryValueKind.String);
                    modulKey.SetValue("FriendlyName", Properties.Resources.ids_description, RegistryValueKind.String);
                    modulKey.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                    modulKey.SetValue("Manifest", vstoPath + @"|vstolocal", RegistryValueKind.String);
                    modulKey.Close();

                    //VSTO
                    path = @"CREATE\" + GetApplicationPath("vsto") + @"\" + Guid.NewGuid().ToString();
                    // A new GUID is used on each call, so repeated registrations add another
                    // inclusion entry rather than replacing an earlier one.
                    modulKey = usersettingsKey.CreateSubKey(path);
                    modulKey.SetValue("Url", "file:///" + vstoPath.Replace(@"\", @"/"), RegistryValueKind.String);
                    modulKey.SetValue("PublicKey", RSA_PublicKey, RegistryValueKind.String);
                    modulKey.Close();

                    //AddinList
                    path = @"CREATE\" + GetApplicationPath("outlookaddindonotdisable");
                    // This Resiliency path is fixed at Office 16.0 by GetApplicationPath, unlike
                    // the per-user branch, which uses m_outlook_ver.
                    modulKey = usersettingsKey.CreateSubKey(path);
                    modulKey.SetValue(addInName, 1, RegistryValueKind.DWord);
                }
                else
                {
                    OM.LogInstall(OMLogType.LogTypeInformation, "GlobalRegisterAddIn(): Office 'UserSettings' key does not exist. Trying HKLM/Software/Microsoft/Outlook/Addin");
                    try
                    {
                        RegistryKey HKLMSoftware = Registry.LocalMachine.OpenSubKey(@"SOFTWARE", true);
                        // Same Wow6432Node switch as the User Settings branch.
                        if (!m_outlook_x64)
                        {
                            HKLMSoftware = HKLMSoftware.OpenSubKey(@"Wow6432Node", true);
                        }
                        RegistryKey hAddinsKey = HKLMSoftware.CreateSubKey(@"Microsoft\Office\Outlook\Addins");
                        RegistryKey addinKey = hAddinsKey.CreateSubKey(addInName);
                        addinKey.SetValue("Description", Properties.Resources.ids_description, RegistryValueKind.String);
                        addinKey.SetValue("FriendlyName", Properties.Resources.ids_description, RegistryValueKind.String);
                        addinKey.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                        addinKey.SetValue("Manifest", vstoPath + @"|vstolocal", RegistryValueKind.String);

                        addinKey.Close();
                        hAddinsKey.Close();
                        HKLMSoftware.Close();
                        OM.LogInstall(OMLogType.LogTypeInformation, $"GlobalRegisterAddIn(): Addin successfully registered at 'HKLM/Software/Microsoft/Outlook/Addin/{addInName}'");
                    }
                    catch (Exception e)
                    {
                        OM.LogInstall(OMLogType.LogTypeError, $"GlobalRegisterAddIn(): Addin cannot be registered at 'HKLM/Software/Microsoft/Outlook/Addin/{addInName}'");
                        OM.LogInstall(OMLogType.LogTypeError, "GlobalRegisterAddIn(): " + e.Message);
                    }

                    try
                    {
                        // The VSTO inclusion key is written under HKLM\SOFTWARE with no
                        // Wow6432Node step.
                        RegistryKey HKLMSoftware = Registry.LocalMachine.OpenSubKey(@"SOFTWARE", true);
                        RegistryKey hVSTOKey = HKLMSoftware.CreateSubKey(@"Microsoft\VSTO\Security\Inclusion");
                        // A fresh GUID names the inclusion entry here as well.
                        RegistryKey keyClickOnceGuid = hVSTOKey.CreateSubKey(Guid.NewGuid().ToString());
                        keyClickOnceGuid.SetValue("Url", "file:///" + vstoPath.Replace(@"\", @"/"), RegistryValueKind.String);
                        keyClickOnceGuid.SetValue("PublicKey", RSA_PublicKey, RegistryValueKind.String);
                        OM.LogInstall(OMLogType.LogTypeInformation, "GlobalRegisterAddIn(): Set successfully public key to 'HKLM/Software/Microsoft/VSTO/'");
                    }
                    catch (Exception e)
                    {
                        OM.LogInstall(OMLogType.LogTypeError, "GlobalRegisterAddIn(): Cannot set public key to 'HKLM/Software/Microsoft/VSTO/'");
                        OM.LogInstall(OMLogType.LogTypeError, "GlobalRegisterAddIn(): " + e.Message);
                    }
                }
            }
            catch (Exception error)
            {
                OM.LogInstall(OMLogType.LogTypeError, "GlobalRegisterAddIn(): Addin cannot be registered globally.");
                OM.LogInstall(OMLogType.LogTypeError, "GlobalRegisterAddIn(): " + error.Message);
            }
            finally
            {
                // The finally block closes whatever was opened when an exception interrupts the
                // branch.
                if (modulKey != null)
                    modulKey.Close();
                if (usersettingsKey != null)
                    usersettingsKey.Close();
                if (HKeyLocalMachine != null)
                    HKeyLocalMachine.Close();
            }
        }

        /// <summary>
        /// Reverses GlobalRegisterAddIn: it swaps the CREATE instructions for a DELETE instruction
        /// and bumps Count, then removes the key from the fallback location.
        /// </summary>
        public void GlobalUnRegisterAddIn(string addInName)
        {
            OM.LogInstall(OMLogType.LogTypeInformation, "GlobalUnRegisterAddIn(" + addInName + ")");

            RegistryKey HKeyLocalMachine = null;
            RegistryKey usersettingsKey = null;
            RegistryKey modulKey = null;

            try
            {
                //32/64 bit
                HKeyLocalMachine = Registry.LocalMachine.OpenSubKey(@"SOFTWARE", true);
                if (!m_outlook_x64)
                {
                    HKeyLocalMachine = HKeyLocalMachine.OpenSubKey(@"Wow6432Node", true);
                }

                HKeyLocalMachine = HKeyLocalMachine.OpenSubKey(GetApplicationPath("usersettings"), true);
                usersettingsKey = HKeyLocalMachine.OpenSubKey(addInName, true);
                if (usersettingsKey == null)
                {
                    usersettingsKey = HKeyLocalMachine.CreateSubKey(addInName);
                }
                else
                {
                    try
                    {
                        // Drops pending CREATE instructions so Office stops adding the key.
                        // ArgumentException means there was none.
                        usersettingsKey.DeleteSubKeyTree("CREATE");
                    }
                    catch (ArgumentException)
                    {
                        // ignored - occurs when there are no more subkeys left to delete
                    }
                }
                // An empty key at the add-in's DELETE path is the whole instruction; no values are
                // written.
                string path = @"DELETE\" + GetApplicationPath("outlook") + @"\" + addInName;
                modulKey = usersettingsKey.CreateSubKey(path);
                // Raises Count so Office treats the DELETE instruction as new.
                IncrementCounter(usersettingsKey);

            }
            catch (Exception error)
            {
                OM.LogInstall(OMLogType.LogTypeError, "GlobalUnRegisterAddIn(" + addInName + "): " + error.Message);
            }
            finally
            {
                if (modulKey != null)
                    modulKey.Close();
                if (usersettingsKey != null)
                    usersettingsKey.Close();
                if (HKeyLocalMachine != null)
                    HKeyLocalMachine.Close();
            }

            //OLD
            try
            {
                RegistryKey HKLMSoftware = Registry.LocalMachine.OpenSubKey(@"SOFTWARE", true);
                if (!m_outlook_x64)
                {
                    HKLMSoftware = HKLMSoftware.OpenSubKey(@"Wow6432Node", true);
                }
                // This removes the key written by the fallback branch. DeleteSubKey throws when it
                // is absent, and that is logged as an error.
                HKLMSoftware.CreateSubKey(@"Microsoft\Office\Outlook\Addins").DeleteSubKey(addInName);
                OM.LogInstall(OMLogType.LogTypeInformation, "GlobalUnRegisterAddIn(" + addInName + "): deleted from HKLM/Outlook/Addin");
            }
            catch (Exception error)
            {
                OM.LogInstall(OMLogType.LogTypeError, "GlobalUnRegisterAddIn(" + addInName + "): " + error.Message);
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Only managed components are released when disposing is true; base.Dispose runs in
            // both cases.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
