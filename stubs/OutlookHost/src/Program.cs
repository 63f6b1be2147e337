// Stand-in host (not the real mail client): starts the in-memory session with the address book
// and the received mail beside the program, loads the add-in as the client would and shows the
// host window. Usage: OutlookHost.exe [--user "Name <address>"]
//   addressbook.txt  display name<TAB>SMTP address, one entry a line
//   inbox.txt        sender<TAB>subject<TAB>body<TAB>attachments, one received mail a line
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Outlook;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            string user = "Test User <user@kommune.example>";
            if (args.Length == 2 && args[0] == "--user")
            {
                user = args[1];
            }
            else if (args.Length != 0)
            {
                Console.Error.WriteLine("Usage: OutlookHost.exe [--user \"Name <address>\"]");
                return 2;
            }

            string dir = AppDomain.CurrentDomain.BaseDirectory;
            var addressBook = new Dictionary<string, string>();
            foreach (string[] fields in ReadFields(Path.Combine(dir, "addressbook.txt")))
            {
                addressBook[fields[0].Trim()] = fields[1].Trim();
            }
            Outlook.Application app = StandInHost.StartSession(user, addressBook);
            LoadInbox(app, Path.Combine(dir, "inbox.txt"));

            // The client creates the add-in's module; it attaches to the running session itself.
            var module = new SikkerMail.AddinModule();
            System.Windows.Forms.Application.Run(new HostWindow(module, user));
            return 0;
        }

        /// <summary>
        /// Puts each mail of the file in the Inbox, as received from its sender.
        /// </summary>
        private static void LoadInbox(Outlook.Application app, string file)
        {
            MAPIFolder inbox = app.GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderInbox);
            foreach (string[] fields in ReadFields(file))
            {
                var mail = (MailItem)inbox.Items.Add();
                Match sender = Regex.Match(fields[0].Trim(), @"^(.*?)\s*<(.+)>$");
                mail.SenderName = sender.Success ? sender.Groups[1].Value : "";
                mail.SenderEmailAddress = sender.Success ? sender.Groups[2].Value : fields[0].Trim();
                mail.Subject = fields.Length > 1 ? fields[1] : "";
                mail.Body = fields.Length > 2 ? fields[2].Replace("\\n", Environment.NewLine) : "";
                string attachments = fields.Length > 3 ? fields[3] : "";
                foreach (string name in attachments.Split(';').Where(n => n.Trim().Length > 0))
                {
                    mail.Attachments.Add(Path.Combine(Path.GetDirectoryName(file), name.Trim()));
                }
            }
        }

        /// <summary>
        /// The tab-separated fields of each line that is neither blank nor a "#" comment.
        /// </summary>
        private static IEnumerable<string[]> ReadFields(string file)
        {
            if (!File.Exists(file))
            {
                return Enumerable.Empty<string[]>();
            }
            return File.ReadAllLines(file)
                .Where(line => line.Trim().Length > 0 && !line.StartsWith("#"))
                .Select(line => line.Split('\t'));
        }
    }
}
