using System;
using System.IO;
using System.Windows.Forms;

namespace sysarex
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new SysaRexApplicationContext());
        }

        /// <summary>Opens a document (the log, a job's PDF) in the desktop's viewer for its type.
        /// Mono starts no file that is not a program (Access denied): there xdg-open does.</summary>
        public static void OpenDocument(string path)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                System.Diagnostics.Process.Start("xdg-open", "\"" + path + "\"");
            else
                System.Diagnostics.Process.Start(path);
        }

        public static string GetLogonUsername()
        {
            return Environment.UserName;
        }

        /// <summary>The user's program data folder (log, file config, queue), created when missing.</summary>
        public static string GetUserDataFolder()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Priroza", "sysarex");
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>The user's queue folder, created when missing, ending in a separator.</summary>
        public static string GetLogonUserQueueFolder()
        {
            string folder = Path.Combine(GetUserDataFolder(), "Queue");
            Directory.CreateDirectory(folder);
            return folder + Path.DirectorySeparatorChar;
        }

        public static string GetProgramTempFolder()
        {
            string folder = Path.Combine(GetUserDataFolder(), "Temp");
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Removes the files that an earlier run left in the temp folder.</summary>
        public static void CleanupTempFolder()
        {
            foreach (string file in Directory.GetFiles(GetProgramTempFolder()))
            {
                try
                {
                    File.Delete(file);
                }
                catch
                {
                }
            }
        }
    }
}
