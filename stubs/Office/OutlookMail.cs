// Stand-in for the mail client's object model (not the vendor's library): the mail item, its
// recipients, attachments and user properties, written from the add-in's own calls and kept in
// memory. Host-only members are marked "Host:" (see Host.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlAttachmentType
    {
        olByValue = 1
    }

    public enum OlUserPropertyType
    {
        olText = 1
    }

    public class MailItem
    {
        internal readonly NameSpace Session;
        internal MAPIFolder Folder;
        internal string Topic;
        internal readonly Dictionary<string, string> HeaderValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal MailItem(NameSpace session)
        {
            Session = session;
            Recipients = new Recipients(this);
            Attachments = new Attachments();
            UserProperties = new UserProperties(session);
        }

        /// <summary>
        /// Raised with "To", "CC" or "BCC" when recipients of that kind change.
        /// </summary>
        public event Action<string> PropertyChange;

        public string Subject { get; set; } = "";

        public string Body { get; set; } = "";

        public string HTMLBody { get; set; } = "";

        /// <summary>
        /// A new item is unread until it has been sent.
        /// </summary>
        public bool UnRead { get; set; } = true;

        /// <summary>
        /// Host: the sender, settable so that received mail can be filled in and replied to.
        /// </summary>
        public string SenderName { get; set; } = "";

        /// <summary>
        /// Host: the sender's SMTP address.
        /// </summary>
        public string SenderEmailAddress { get; set; } = "";

        /// <summary>
        /// Host: the internet headers set through Redemption, by name.
        /// </summary>
        public IReadOnlyDictionary<string, string> Headers
        {
            get { return new Dictionary<string, string>(HeaderValues, StringComparer.OrdinalIgnoreCase); }
        }

        public Recipients Recipients { get; }

        public Attachments Attachments { get; }

        public UserProperties UserProperties { get; }

        public string To
        {
            get { return Recipients.Names(OlMailRecipientType.olTo); }
            set { Recipients.Replace(OlMailRecipientType.olTo, value); }
        }

        public string CC
        {
            get { return Recipients.Names(OlMailRecipientType.olCC); }
            set { Recipients.Replace(OlMailRecipientType.olCC, value); }
        }

        public string BCC
        {
            get { return Recipients.Names(OlMailRecipientType.olBCC); }
            set { Recipients.Replace(OlMailRecipientType.olBCC, value); }
        }

        /// <summary>
        /// The subject without its prefixes ("RE: ", "FW: "), or the topic a reply was opened with.
        /// </summary>
        public string ConversationTopic
        {
            get { return Topic ?? Regex.Replace(Subject ?? "", @"^(\s*\w{1,3}:\s*)+", ""); }
        }

        /// <summary>
        /// Moves the item, with its headers, to Sent Items. An item without recipients, or with a
        /// name that cannot be resolved, is refused.
        /// </summary>
        public void Send()
        {
            if (Recipients.Count == 0)
            {
                throw new InvalidOperationException("There must be at least one recipient.");
            }
            if (!Recipients.ResolveAll())
            {
                throw new InvalidOperationException("One or more names could not be resolved.");
            }
            MAPIFolder sent = Session.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);
            if (Folder == sent)
            {
                throw new InvalidOperationException("The item has already been sent.");
            }
            SenderName = Session.CurrentUser.Name;
            SenderEmailAddress = Session.CurrentUser.AddressEntry.Smtp;
            UnRead = false;
            sent.Add(this);
        }

        /// <summary>
        /// Removes the item from its folder.
        /// </summary>
        public void Delete()
        {
            if (Folder != null)
            {
                Folder.List.Remove(this);
                Folder = null;
            }
        }

        /// <summary>
        /// A deep copy, stored in the same folder as the original.
        /// </summary>
        public object Copy()
        {
            var copy = new MailItem(Session)
            {
                Subject = Subject,
                Body = Body,
                HTMLBody = HTMLBody,
                UnRead = UnRead,
                SenderName = SenderName,
                SenderEmailAddress = SenderEmailAddress,
                Topic = Topic
            };
            Recipients.CopyTo(copy.Recipients);
            Attachments.CopyTo(copy.Attachments);
            UserProperties.CopyTo(copy.UserProperties);
            foreach (KeyValuePair<string, string> header in HeaderValues)
            {
                copy.HeaderValues[header.Key] = header.Value;
            }
            if (Folder != null)
            {
                Folder.Add(copy);
            }
            return copy;
        }

        internal void OnPropertyChange(OlMailRecipientType type)
        {
            PropertyChange?.Invoke(type == OlMailRecipientType.olCC ? "CC" : type == OlMailRecipientType.olBCC ? "BCC" : "To");
        }
    }

    public class AddressEntry
    {
        internal AddressEntry(string name, string address, string smtp)
        {
            Name = name;
            Address = address;
            Smtp = smtp;
        }

        internal string Name { get; }

        internal string Smtp { get; }

        /// <summary>
        /// The SMTP address, or the Exchange-style address of an address-book entry ("" when
        /// unresolved).
        /// </summary>
        public string Address { get; }
    }

    public class Recipient
    {
        private static readonly AddressEntry Unresolved = new AddressEntry("", "", "");
        private readonly NameSpace session;
        private readonly MailItem mail;
        private readonly string text;
        private int type;

        internal Recipient(NameSpace session, MailItem mail, string text, int type = (int)OlMailRecipientType.olTo)
        {
            this.session = session;
            this.mail = mail;
            this.text = text;
            this.type = type;
            Name = text.Trim();
            AddressEntry = Unresolved;
        }

        public string Name { get; private set; }

        public AddressEntry AddressEntry { get; private set; }

        public string Address
        {
            get { return AddressEntry.Address; }
        }

        /// <summary>
        /// The entry's id: its address in hexadecimal ("" when unresolved).
        /// </summary>
        public string EntryID
        {
            get { return string.Concat(Encoding.UTF8.GetBytes(Address).Select(b => b.ToString("X2"))); }
        }

        /// <summary>
        /// One of OlMailRecipientType as a number; a change is reported for both kinds.
        /// </summary>
        public int Type
        {
            get
            {
                return type;
            }
            set
            {
                int old = type;
                type = value;
                if (mail != null && old != value)
                {
                    mail.OnPropertyChange((OlMailRecipientType)old);
                    mail.OnPropertyChange((OlMailRecipientType)value);
                }
            }
        }

        public bool Resolve()
        {
            if (AddressEntry == Unresolved)
            {
                AddressEntry entry = session.Resolve(text);
                if (entry == null)
                {
                    return false;
                }
                AddressEntry = entry;
                Name = entry.Name;
            }
            return true;
        }

        internal Recipient CopyTo(MailItem target)
        {
            return new Recipient(session, target, text, type) { Name = Name, AddressEntry = AddressEntry };
        }
    }

    /// <summary>
    /// Recipients of a mail, 1-based. Adding resolves the name at once.
    /// </summary>
    public class Recipients : IEnumerable
    {
        private readonly MailItem mail;
        private readonly List<Recipient> list = new List<Recipient>();

        internal Recipients(MailItem mail)
        {
            this.mail = mail;
        }

        public int Count
        {
            get { return list.Count; }
        }

        public Recipient this[int index]
        {
            get { return list[index - 1]; }
        }

        public Recipient Add(string name)
        {
            var recipient = new Recipient(mail.Session, mail, name);
            recipient.Resolve();
            list.Add(recipient);
            mail.OnPropertyChange(OlMailRecipientType.olTo);
            return recipient;
        }

        public void Remove(int index)
        {
            Recipient recipient = list[index - 1];
            list.RemoveAt(index - 1);
            mail.OnPropertyChange((OlMailRecipientType)recipient.Type);
        }

        public bool ResolveAll()
        {
            bool all = true;
            foreach (Recipient recipient in list.ToArray())
            {
                all &= recipient.Resolve();
            }
            return all;
        }

        public IEnumerator GetEnumerator()
        {
            return list.ToArray().GetEnumerator();
        }

        internal string Names(OlMailRecipientType type)
        {
            return string.Join("; ", list.Where(r => r.Type == (int)type).Select(r => r.Name));
        }

        /// <summary>
        /// Replaces the recipients of one kind with the names in a "; "-separated list.
        /// </summary>
        internal void Replace(OlMailRecipientType type, string names)
        {
            list.RemoveAll(r => r.Type == (int)type);
            foreach (string name in (names ?? "").Split(';').Where(n => n.Trim().Length > 0))
            {
                var recipient = new Recipient(mail.Session, mail, name, (int)type);
                recipient.Resolve();
                list.Add(recipient);
            }
            mail.OnPropertyChange(type);
        }

        internal void CopyTo(Recipients target)
        {
            target.list.AddRange(list.Select(r => r.CopyTo(target.mail)));
        }
    }

    public class Attachment
    {
        private readonly Attachments owner;
        internal readonly byte[] Data;

        internal Attachment(Attachments owner, string fileName, byte[] data)
        {
            this.owner = owner;
            FileName = fileName;
            Data = data;
        }

        public string FileName { get; }

        public OlAttachmentType Type
        {
            get { return OlAttachmentType.olByValue; }
        }

        public void SaveAsFile(string path)
        {
            File.WriteAllBytes(path, Data);
        }

        public void Delete()
        {
            owner.List.Remove(this);
        }
    }

    /// <summary>
    /// Attachments of a mail, 1-based. Each keeps the bytes and name of the file it was added
    /// from.
    /// </summary>
    public class Attachments : IEnumerable
    {
        internal readonly List<Attachment> List = new List<Attachment>();

        public int Count
        {
            get { return List.Count; }
        }

        public Attachment this[int index]
        {
            get { return List[index - 1]; }
        }

        /// <summary>
        /// Adds a copy of the file at the path given as source. Only by-value attachments are
        /// held; the position and display name are not used (the name is the file's own).
        /// </summary>
        public Attachment Add(object source, object type = null, object position = null, object displayName = null)
        {
            string path = source as string;
            if (path == null)
            {
                throw new NotSupportedException("Only files can be attached.");
            }
            if (type != null && !(type is Missing) && !Equals(type, OlAttachmentType.olByValue))
            {
                throw new NotSupportedException("Only by-value attachments are supported: " + type);
            }
            var attachment = new Attachment(this, Path.GetFileName(path), File.ReadAllBytes(path));
            List.Add(attachment);
            return attachment;
        }

        public IEnumerator GetEnumerator()
        {
            return List.ToArray().GetEnumerator();
        }

        internal void CopyTo(Attachments target)
        {
            target.List.AddRange(List.Select(a => new Attachment(target, a.FileName, (byte[])a.Data.Clone())));
        }
    }

    public class UserProperty
    {
        private readonly UserProperties owner;

        internal UserProperty(UserProperties owner, string name, object value)
        {
            this.owner = owner;
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Host: the property's name.
        /// </summary>
        public string Name { get; }

        public object Value { get; set; }

        public void Delete()
        {
            owner.List.Remove(this);
        }
    }

    /// <summary>
    /// Named properties of a mail, 1-based; the indexer gives null for a name not present.
    /// </summary>
    public class UserProperties
    {
        internal readonly List<UserProperty> List = new List<UserProperty>();

        internal UserProperties(NameSpace session)
        {
            Session = session;
        }

        public NameSpace Session { get; }

        public int Count
        {
            get { return List.Count; }
        }

        public UserProperty this[string name]
        {
            get { return List.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        /// <summary>
        /// Adds a text property with the value "", or gives the one already of that name. The
        /// stand-in has no folder fields or display formats, so the last two arguments are unused.
        /// </summary>
        public UserProperty Add(string name, OlUserPropertyType type, object addToFolderFields = null, object displayFormat = null)
        {
            UserProperty property = this[name];
            if (property == null)
            {
                property = new UserProperty(this, name, "");
                List.Add(property);
            }
            return property;
        }

        public void Remove(int index)
        {
            List.RemoveAt(index - 1);
        }

        internal void CopyTo(UserProperties target)
        {
            target.List.AddRange(List.Select(p => new UserProperty(target, p.Name, p.Value)));
        }
    }
}
