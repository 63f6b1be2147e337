// Stand-in for the MAPI helper library's object model (not the vendor's library): named
// properties on a mail item and an address entry's SMTP address, written from the add-in's own
// calls. Only internet headers (PS_INTERNET_HEADERS) are held as named properties.
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Office.Interop.Outlook;

namespace Redemption
{
    public interface ISafeMailItem
    {
        /// <summary>
        /// A property of the item by tag; for an internet header, its value.
        /// </summary>
        object this[int propTag] { get; set; }
    }

    public class SafeMailItem : ISafeMailItem
    {
        private const string InternetHeaders = "{00020386-0000-0000-C000-000000000046}";
        private static readonly List<string> Names = new List<string>();

        public MailItem Item { get; set; }

        /// <summary>
        /// The tag of the named property (a string property in the named range, 0x8000 on).
        /// </summary>
        public int GetIDsFromNames(string guid, string name)
        {
            string key = guid.ToUpperInvariant() + "|" + name;
            lock (Names)
            {
                int index = Names.IndexOf(key);
                if (index < 0)
                {
                    Names.Add(key);
                    index = Names.Count - 1;
                }
                return ((0x8000 + index) << 16) | 0x001E;
            }
        }

        object ISafeMailItem.this[int propTag]
        {
            get
            {
                string value;
                return Item != null && Item.HeaderValues.TryGetValue(HeaderName(propTag), out value) ? value : null;
            }
            set
            {
                if (Item == null)
                {
                    throw new InvalidOperationException("No item is set.");
                }
                Item.HeaderValues[HeaderName(propTag)] = Convert.ToString(value);
            }
        }

        private static string HeaderName(int propTag)
        {
            int index = ((propTag >> 16) & 0xFFFF) - 0x8000;
            lock (Names)
            {
                if (index < 0 || index >= Names.Count || !Names[index].StartsWith(InternetHeaders + "|"))
                {
                    throw new NotSupportedException("Only internet headers can be set: 0x" + propTag.ToString("X8"));
                }
                return Names[index].Substring(InternetHeaders.Length + 1);
            }
        }
    }

    public class MAPIUtils
    {
        private const int PR_SMTP_ADDRESS = 0x39FE001E;

        /// <summary>
        /// Reads one property of an address entry; only PR_SMTP_ADDRESS is held.
        /// </summary>
        public string HrGetOneProp(object mapiObject, int propTag)
        {
            var entry = mapiObject as AddressEntry;
            if (entry == null || propTag != PR_SMTP_ADDRESS || entry.Smtp.Length == 0)
            {
                throw new ArgumentException("Property 0x" + propTag.ToString("X8") + " not found.");
            }
            return entry.Smtp;
        }

        public AddressEntry GetAddressEntryFromID(string entryID)
        {
            NameSpace session = NameSpace.Running ?? throw new InvalidOperationException("The mail client is not running.");
            var bytes = new byte[entryID.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(entryID.Substring(i * 2, 2), 16);
            }
            return session.FindEntry(Encoding.UTF8.GetString(bytes));
        }

        /// <summary>
        /// The stand-in opens no MAPI session of its own, so there is nothing to release.
        /// </summary>
        public void Cleanup()
        {
        }
    }
}
