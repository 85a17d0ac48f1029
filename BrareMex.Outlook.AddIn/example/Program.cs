/*
 * Does the host's part for the add-in library's four jobs, which Outlook and installutil do on
 * Windows: writes settings and copies the machine-wide base values (RegistryConfig), hands a
 * recipient collection to RecipientParser, runs CTcpServer, and runs AddinInstaller.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Threading;
using BrareMex.Outlook.AddIn;
using BrareMex.Outlook.AddIn.Tools;
using BrareMex.TCPServer;
using Stubs.Outlook;

namespace AddInExample
{
    public static class Program
    {
        /// <summary>
        /// Printed for any command or argument count that no branch below accepts, and Main then
        /// returns 2.
        /// </summary>
        private const string Usage = @"usage: AddInExample.exe COMMAND
  set NAME VALUE [global]   write a setting (global: the machine-wide key)
  copybase                  copy the machine-wide base values to the user's key
  parse RECIPIENT...        to:|cc:|bcc: then ADDRESS@HOST, fax:NAME@NUMBER, list:ADDRESS,ADDRESS or a typed name
  listen [PORT]             run the TCP server on 127.0.0.1 until Enter
  install [allusers]        register the add-in
  uninstall [allusers]      unregister the add-in";

        /// <summary>
        /// Exit codes are 0 after any handled command, 1 when set cannot write and 2 after the
        /// usage text. Exceptions from parsing or from the library leave Main uncaught.
        /// </summary>
        public static int Main(string[] args)
        {
            string command = args.Length > 0 ? args[0] : "";
            // The optional trailing flag depends on the command: "global" for set and "allusers"
            // for the rest. It only counts as the last of at least two arguments, e.g. "set Port
            // 80 global" → true, while a bare "install" → false.
            bool last = args.Length > 1 && args[args.Length - 1] == (command == "set" ? "global" : "allusers");
            if (command == "set" && (args.Length == 3 || args.Length == 4 && last))
            {
                // The chosen constant is also used in both messages, so they name the key that was
                // written.
                string location = last ? RegistryConfig.REG_GLOBAL_CONFIG : RegistryConfig.REG_CONFIG;
                RegistryConfig config = new RegistryConfig(location);
                if (!config.SetValue(args[1], args[2]))
                {
                    Console.WriteLine("Cannot write " + args[1] + " to " + location);
                    return 1;
                }
                // Reads the setting back from the same key, so the output shows what was actually
                // stored.
                Console.WriteLine(location + ": " + args[1] + " = " + config.GetValue(args[1], null));
            }
            else if (command == "copybase" && args.Length == 1)
            {
                RegistryConfig config = new RegistryConfig();
                // Both presence checks run after the copy, so the second line reflects its result.
                config.CopyBaseValuesToLocalConfig();
                Console.WriteLine("Machine-wide base values complete: " + config.IsGlobalConfigurationPresent());
                Console.WriteLine("User's base values complete: " + config.IsLocalConfigurationPresent());
            }
            else if (command == "parse" && args.Length > 1)
            {
                Recipients recipients = new Recipients();
                // Each argument after "parse" becomes one recipient, in order. A missing to:, cc:
                // or bcc: prefix throws out of Main.
                for (int i = 1; i < args.Length; i++)
                {
                    recipients.Add(MakeRecipient(args[i]));
                }
                RecipientParser parser = new RecipientParser();
                // Only the collection varies; the three leading string arguments are passed empty.
                parser.ProcessRecipients("", "", "", recipients);
                Console.WriteLine("ResolvedTo:  " + parser.ResolvedTo);
                Console.WriteLine("ResolvedCC:  " + parser.ResolvedCC);
                Console.WriteLine("ResolvedBCC: " + parser.ResolvedBCC);
                Console.WriteLine("CryptedBCC:  " + parser.CryptedBCC);
            }
            else if (command == "listen" && args.Length <= 2)
            {
                // Without a port argument the server's own default is used. UInt16.Parse throws on
                // text and on values above 65535.
                CTcpServer server = args.Length == 2 ? new CTcpServer("127.0.0.1", UInt16.Parse(args[1])) : new CTcpServer("127.0.0.1");
                // Lets Main wait for the Stopped handler, so "Stopped." is printed before the
                // process exits.
                ManualResetEvent stopped = new ManualResetEvent(false);
                server.Started += (sender, e) => Console.WriteLine("Listening on " + e.Address + " (port " + e.Port + "); Enter stops.");
                server.TextReceived += (sender, e) => Console.WriteLine("Received: " + e.ReceivedText);
                server.Stopped += (sender, e) => { Console.WriteLine("Stopped."); stopped.Set(); };
                server.StartServer();
                // Blocks until Enter is pressed; after that the server is stopped and Main waits
                // on the event.
                Console.ReadLine();
                server.StopServer();
                stopped.WaitOne();
            }
            else if ((command == "install" || command == "uninstall") && (args.Length == 1 || args.Length == 2 && last))
            {
                // What installutil would do: the installer with its context, then its log of this run.
                long logStart = File.Exists(OM.InstallLogPath()) ? new FileInfo(OM.InstallLogPath()).Length : 0;
                // logStart holds the log's length before this run, so only lines added now are
                // printed. For example, a 1200-byte log is read from offset 1200.
                AddinInstaller installer = new AddinInstaller();
                // Mono's InstallContext(null, {"/allUsers=1"}) keeps "/allusers" whole as the key,
                // so the parameter goes in as .NET's parsing of /allUsers=1 or /allUsers=0 leaves it.
                installer.Context = new InstallContext();
                // GetAllUsers reads "0" as the current user and "1" as all users.
                installer.Context.Parameters["allUsers"] = last ? "1" : "0";
                if (command == "install")
                {
                    // Install and Uninstall get empty state dictionaries, and Commit is never
                    // called.
                    installer.Install(new Hashtable());
                }
                else
                {
                    installer.Uninstall(new Hashtable());
                }
                using (FileStream log = File.OpenRead(OM.InstallLogPath()))
                {
                    // Skips everything the log held before this run.
                    log.Seek(logStart, SeekOrigin.Begin);
                    Console.Write(new StreamReader(log).ReadToEnd());
                }
            }
            else
            {
                Console.WriteLine(Usage);
                return 2;
            }
            return 0;
        }

        /// <summary>
        /// "to:", "cc:" or "bcc:", then the address as Outlook would hold it after Check Names.
        /// </summary>
        private static Recipient MakeRecipient(string Arg)
        {
            // The first colon separates the field from the address, so "to:fax:Sales@0123" gives
            // field "to" and address "fax:Sales@0123". With no colon the index is -1, so the field
            // is "" and the throw below fires.
            int colon = Arg.IndexOf(':');
            string field = colon < 0 ? "" : Arg.Substring(0, colon);
            string address = Arg.Substring(colon + 1);
            // Only the exact lower-case prefixes match; anything else, including "TO", throws
            // ArgumentException.
            uint type = field == "to" ? RecipientParser.MAPI_TO : field == "cc" ? RecipientParser.MAPI_CC : field == "bcc" ? RecipientParser.MAPI_BCC : throw new ArgumentException("A recipient starts with to:, cc: or bcc: (" + Arg + ")");
            if (address.StartsWith("fax:"))
            {
                string entry = address.Substring(4);
                // The fax entry's name is the text before the first '@': "Sales@0123" gives name
                // "Sales", address "Sales@0123" and type "FAX".
                return new Recipient(type, entry, new AddressEntry("FAX", entry.Split('@')[0], entry));
            }
            if (address.StartsWith("list:"))
            {
                // Members are split on commas only. For example, "list:a@x,b@y" gives two SMTP
                // entries, each using its text as both name and address, under an entry named by
                // the whole "list:..." text.
                string[] members = address.Substring(5).Split(',');
                AddressEntry[] entries = Array.ConvertAll(members, member => new AddressEntry("SMTP", member, member));
                return new Recipient(type, address, new AddressEntry(address, entries));
            }
            // Any other text that contains '@' becomes a single SMTP entry.
            if (address.Contains("@"))
            {
                return new Recipient(type, address, new AddressEntry("SMTP", address, address));
            }
            // Text with no '@' is treated as a typed name and gets no address entry (null).
            return new Recipient(type, address, null);
        }
    }
}
