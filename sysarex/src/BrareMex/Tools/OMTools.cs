/*
 * Gathers small static helpers. One builds a display version string from the executing assembly's
 * file version. Others split file paths into folder, name and extension. One more checks keyboard
 * key state through the Win32 GetKeyState call. The path helpers work on text only and never touch
 * the file system; GetFilename and GetFilenameWithoutExtension are built from GetExtension and
 * GetFullPathWithoutExtension.
 */
using System;
using System.Net.Http;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace BrareMex.Tools
{
    public class OMTools
    {
        public static String GetVersion()
        {
            String VersionNumber = "1.0.0.0";

            object[] attribute = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);

            if (attribute.Length > 0)
            {
                VersionNumber = ((AssemblyFileVersionAttribute)attribute[0]).Version;
                String[] subStrings = VersionNumber.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);

                VersionNumber = String.Format("{0}.{1}.{2}.{3}", "8", subStrings[1], subStrings[2], subStrings[3]);

                if(IsX64())
                {
                    VersionNumber += " x64";
                }

            }

            return VersionNumber;
        }

        static bool IsX64()
        {

            // Any value containing "64" counts as 64-bit; a missing variable counts as not.
            String var = System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");

            // PROCESSOR_ARCHITECTURE=AMD64 IA64 x86 

            if(var != null)
            {
                if(var.Contains("64"))
                {
                    return true;
                }
            }

            return false;
        }
    }

    public class FilenameHelper
    {
        /// <summary>
        /// Example: "C:\dir\a.tar.gz" gives "gz". "C:\dir.v2\file" gives "" because its last dot
        /// lies before the last separator. With no separator, LastIndexOfAny returns -1, so any dot
        /// counts.
        /// </summary>
        public static String GetExtension(String Filename)
        {
            String Extension = "";

            // Only a dot in the file's own name starts an extension.
            if (Filename.LastIndexOf('.') > Filename.LastIndexOfAny(new char[] { '\\', '/' }))
            {

                String[] split = Filename.Split(new string[] { "." }, StringSplitOptions.None);

                return split[split.Length - 1];
            }

            return Extension;  
        }

        public static String GetFullPathWithoutExtension(String Filename)
        {
            String FullPathWithoutExtension = Filename;

            if (Filename.LastIndexOf('.') > Filename.LastIndexOfAny(new char[] { '\\', '/' }))
            {
                FullPathWithoutExtension = "";

                // Rejoins every piece except the last with dots, so "C:\dir\a.tar.gz" becomes
                // "C:\dir\a.tar". A name whose last dot does not follow the last separator is
                // returned unchanged.
                String[] split = Filename.Split(new string[] { "." }, StringSplitOptions.None);

                for (int i = 0; i < split.Length - 1; i++)
                {
                    if(FullPathWithoutExtension != "")
                    {
                        FullPathWithoutExtension += ".";
                    }

                    FullPathWithoutExtension += split[i];
                }
            }

            return FullPathWithoutExtension;
        }

        /// <summary>
        /// Example: "C:\dir\a.tar.gz" gives "a.tar" and "gz", joined to "a.tar.gz". With no
        /// extension, no trailing dot is added.
        /// </summary>
        public static String GetFilename(String Filename)
        {
            // 1. get filename without extension
            // 2. get extension

            String Name = GetFilenameWithoutExtension(Filename);
            String Ext = GetExtension(Filename);

            String FilenameString = Name;

            if (Ext != "")
            {
                FilenameString += ".";
                FilenameString += Ext;
            }

            return FilenameString;
        }

        public static String GetFilenameWithoutExtension(String Filename)
        {
            String path = GetFullPathWithoutExtension(Filename);

            // A path on Mono has slashes.
            if (path.Contains("\\") || path.Contains("/"))
            {
                // Splits on either separator and keeps the last piece, so "C:\dir/a" gives "a".
                String[] split = path.Split(new string[] { "\\", "/" }, StringSplitOptions.None);

                return split[split.Length - 1];
            }

            return path;
        }

        public static String GetPath(String Filename)
        {
            String Path = "";

            // Only backslashes count here. The result keeps the trailing backslash, so
            // "C:\dir\a.txt" gives "C:\dir\", and a name without any backslash gives an empty
            // string.
            if (Filename.Contains("\\"))
            {
                String[] split = Filename.Split(new string[] { "\\" }, StringSplitOptions.None);

                for(int i = 0; i < split.Length - 1; i++)
                {
                    Path += split[i];
                    Path += "\\";
                }
            }

            return Path;
        }

    }

    public class OMKeyboardState
    {
        [Flags]
        enum KeyStates
        {
            None = 0,
            Down = 1,
            Toggled = 2
        }

        /// <summary>
        /// The int overload maps to the Win32 call, and the Keys overload below wraps it. Its (int)
        /// cast is what selects the native one.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        static extern short GetKeyState(int keyCode);

        static KeyStates GetKeyState(Keys key)
        {
            KeyStates state = KeyStates.None;

            // The short result is sign-extended when it is masked, but testing against 0x8000
            // still isolates its high-order bit.
            short retVal = GetKeyState((int)key);

            //If the high-order bit is 1, the key is down
            //otherwise, it is up.
            if ((retVal & 0x8000) == 0x8000)
                state |= KeyStates.Down;

            //If the low-order bit is 1, the key is toggled.
            if ((retVal & 1) == 1)
                state |= KeyStates.Toggled;

            return state;
        }

        public static bool IsKeyDown(Keys key)
        {
            // Masking with Down ignores the Toggled bit, so a toggled key that is up reads as not
            // down.
            return KeyStates.Down == (GetKeyState(key) & KeyStates.Down);
        }

        public static bool IsKeyToggled(Keys key)
        {
            return KeyStates.Toggled == (GetKeyState(key) & KeyStates.Toggled);
        }

    }

}
