// Stand-in for the mail client's object model (not the vendor's library): the session, its
// folders and items, written from the add-in's own calls. Everything is kept in memory. The host
// starts the one session through AddinExpress.MSO.StandInHost (see Host.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders
    {
        olFolderInbox,
        olFolderOutbox,
        olFolderSentMail,
        olFolderDrafts
    }

    public enum OlShowItemCount
    {
        olShowUnreadItemCount,
        olShowTotalItemCount
    }

    /// <summary>
    /// The add-in compares recipient types with 1, 2 and 3 for To, CC and BCC.
    /// </summary>
    public enum OlMailRecipientType
    {
        olTo = 1,
        olCC = 2,
        olBCC = 3
    }

    public class _Application
    {
        private readonly NameSpace session;

        internal _Application(NameSpace session)
        {
            this.session = session ?? throw new InvalidOperationException("The mail client is not running.");
        }

        public string Version
        {
            get { return "16.0.0.0"; }
        }

        /// <summary>
        /// The add-ins loaded in this host: the stand-in loads at most the one module, described by
        /// its AddinName, with its ProgId as creator.
        /// </summary>
        public COMAddIns COMAddIns
        {
            get
            {
                var loaded = new List<COMAddIn>();
                AddinExpress.MSO.ADXAddinModule module = AddinExpress.MSO.ADXAddinModule.CurrentInstance;
                if (module != null)
                {
                    var progId = (ProgIdAttribute)Attribute.GetCustomAttribute(module.GetType(), typeof(ProgIdAttribute));
                    loaded.Add(new COMAddIn(module.AddinName, progId != null ? progId.Value : module.GetType().FullName));
                }
                return new COMAddIns(loaded);
            }
        }

        public NameSpace GetNamespace(string type)
        {
            if (!string.Equals(type, "MAPI", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Unknown namespace type: " + type);
            }
            return session;
        }

        public Explorer ActiveExplorer()
        {
            return session.Explorer;
        }
    }

    /// <summary>
    /// Creating an Application attaches to the one running session, as with the real client.
    /// </summary>
    public class Application : _Application
    {
        public Application()
            : base(NameSpace.Running)
        {
        }
    }

    /// <summary>
    /// The session: default folders, the current user and the address book (display name to SMTP
    /// address). Address-book entries get an Exchange-style address.
    /// </summary>
    public class NameSpace
    {
        internal static volatile NameSpace Running;

        private readonly Dictionary<OlDefaultFolders, MAPIFolder> folders = new Dictionary<OlDefaultFolders, MAPIFolder>();
        private readonly Dictionary<string, AddressEntry> addressBook = new Dictionary<string, AddressEntry>(StringComparer.OrdinalIgnoreCase);

        internal NameSpace(string currentUser, IDictionary<string, string> addressBook)
        {
            foreach (KeyValuePair<string, string> entry in addressBook)
            {
                string address = "/o=StandIn/ou=Exchange Administrative Group/cn=Recipients/cn=" + entry.Key.ToLowerInvariant();
                this.addressBook[entry.Key] = new AddressEntry(entry.Key, address, entry.Value);
            }
            foreach (OlDefaultFolders folder in Enum.GetValues(typeof(OlDefaultFolders)))
            {
                folders[folder] = new MAPIFolder(this);
            }
            CurrentUser = new Recipient(this, null, currentUser);
            if (!CurrentUser.Resolve())
            {
                throw new ArgumentException("The current user cannot be resolved: " + currentUser);
            }
            Explorer = new Explorer(this, folders[OlDefaultFolders.olFolderInbox]);
        }

        internal Explorer Explorer { get; }

        public Recipient CurrentUser { get; }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders folder)
        {
            return folders[folder];
        }

        /// <summary>
        /// Resolves "x@y", "Name &lt;x@y&gt;", an address-book name or its Exchange-style address;
        /// null when none fits.
        /// </summary>
        internal AddressEntry Resolve(string text)
        {
            text = text.Trim();
            AddressEntry entry;
            if (addressBook.TryGetValue(text, out entry))
            {
                return entry;
            }
            entry = addressBook.Values.FirstOrDefault(e => string.Equals(e.Address, text, StringComparison.OrdinalIgnoreCase));
            if (entry != null)
            {
                return entry;
            }
            Match match = Regex.Match(text, @"^(.*?)\s*<([^<>\s]+@[^<>\s]+)>$");
            if (match.Success)
            {
                string name = match.Groups[1].Value.Trim().Trim('"');
                return new AddressEntry(name.Length > 0 ? name : match.Groups[2].Value, match.Groups[2].Value, match.Groups[2].Value);
            }
            if (Regex.IsMatch(text, @"^[^\s<>;,@]+@[^\s<>;,@]+$"))
            {
                return new AddressEntry(text, text, text);
            }
            return null;
        }

        /// <summary>
        /// The address entry behind an address: an address-book entry, or a one-off SMTP entry.
        /// </summary>
        internal AddressEntry FindEntry(string address)
        {
            AddressEntry entry = addressBook.Values.FirstOrDefault(e => e.Address == address);
            if (entry != null)
            {
                return entry;
            }
            if (address.Contains("@"))
            {
                return new AddressEntry(address, address, address);
            }
            throw new ArgumentException("No address entry for " + address);
        }
    }

    public class Explorer
    {
        internal Explorer(NameSpace session, MAPIFolder currentFolder)
        {
            Session = session;
            CurrentFolder = currentFolder;
        }

        public NameSpace Session { get; }

        public MAPIFolder CurrentFolder { get; set; }
    }

    public class Inspector
    {
        internal Inspector(object item)
        {
            CurrentItem = item;
        }

        public object CurrentItem { get; }
    }

    public class MAPIFolder
    {
        internal readonly NameSpace Session;
        internal readonly List<MailItem> List = new List<MailItem>();

        internal MAPIFolder(NameSpace session)
        {
            Session = session;
        }

        public Items Items
        {
            get { return new Items(this, List); }
        }

        public OlShowItemCount ShowItemCount { get; set; }

        internal void Add(MailItem item)
        {
            if (item.Folder != null)
            {
                item.Folder.List.Remove(item);
            }
            item.Folder = this;
            List.Add(item);
        }
    }

    /// <summary>
    /// A folder's items, or the result of a Restrict (then not tied to a folder).
    /// </summary>
    public class Items : IEnumerable
    {
        private readonly MAPIFolder folder;
        private readonly List<MailItem> list;

        internal Items(MAPIFolder folder, List<MailItem> list)
        {
            this.folder = folder;
            this.list = list;
        }

        public int Count
        {
            get { return list.Count; }
        }

        /// <summary>
        /// Creates a mail item in the folder; 0 (or no type) is a mail item, the only kind held.
        /// </summary>
        public object Add(object itemType = null)
        {
            if (itemType != null && !(itemType is Missing) && !Equals(itemType, 0))
            {
                throw new NotSupportedException("Only mail items can be created: " + itemType);
            }
            if (folder == null)
            {
                throw new InvalidOperationException("Items can only be added to a folder.");
            }
            var item = new MailItem(folder.Session);
            folder.Add(item);
            return item;
        }

        /// <summary>
        /// Deletes the item at the 1-based index.
        /// </summary>
        public void Remove(int index)
        {
            MailItem item = list[index - 1];
            item.Delete();
            list.Remove(item);
        }

        /// <summary>
        /// Supports the subject filter @SQL=("urn:schemas:httpmail:subject" LIKE '...'), with %
        /// and _ as wildcards, '' for a quote, and no regard to case.
        /// </summary>
        public Items Restrict(string filter)
        {
            Match match = Regex.Match(filter, "^@SQL=\\(?\\s*\"urn:schemas:httpmail:subject\"\\s+LIKE\\s+'((?:[^']|'')*)'\\s*\\)?$", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                throw new ArgumentException("Unsupported filter: " + filter);
            }
            string pattern = "^" + Regex.Escape(match.Groups[1].Value.Replace("''", "'")).Replace("%", ".*").Replace("_", ".") + "$";
            var regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return new Items(null, list.Where(item => regex.IsMatch(item.Subject ?? "")).ToList());
        }

        public IEnumerator GetEnumerator()
        {
            return list.ToArray().GetEnumerator();
        }
    }
}
