// Stand-in for the category web service and the e-Boks proxy (not the real servers): the data
// the answers are looked up in, read from a plain text file (see services.data for the format).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Services
{
    class Recipient
    {
        public HashSet<string> Materials = new HashSet<string>();
        public string Name = "";
    }

    class ServiceData
    {
        // Exact addresses and "*@domain" rules, both lower case.
        Dictionary<string, int> categories = new Dictionary<string, int>();
        HashSet<string> safePortalDomains = new HashSet<string>();
        // Sender system id -> its material ids.
        Dictionary<string, HashSet<string>> senderSystems = new Dictionary<string, HashSet<string>>();
        HashSet<string> registers = new HashSet<string>();
        // "cvr:12345678" / "cpr:0101001234" -> enrolments and name.
        Dictionary<string, Recipient> recipients = new Dictionary<string, Recipient>();

        public static ServiceData Load(string path)
        {
            ServiceData data = new ServiceData();
            int lineNo = 0;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                lineNo++;
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                string[] f = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                string kind = f[0].ToLowerInvariant();
                if (kind == "category" && f.Length == 3)
                {
                    data.categories[f[1].ToLowerInvariant()] = int.Parse(f[2]);
                }
                else if (kind == "safeportal" && f.Length == 2)
                {
                    data.safePortalDomains.Add(f[1].ToLowerInvariant());
                }
                else if (kind == "sendersystem" && f.Length == 3)
                {
                    data.senderSystems[f[1]] = new HashSet<string>(f[2].Split(','));
                }
                else if (kind == "register" && f.Length == 2)
                {
                    data.registers.Add(f[1]);
                }
                else if ((kind == "cvr" || kind == "cpr") && f.Length >= 4)
                {
                    Recipient r = new Recipient();
                    if (f[2] != "-")
                    {
                        r.Materials.UnionWith(f[2].Split(','));
                    }
                    r.Name = string.Join(" ", f.Skip(3));
                    data.recipients[kind + ":" + f[1]] = r;
                }
                else
                {
                    throw new FormatException(path + " line " + lineNo + ": cannot read \"" + line + "\"");
                }
            }
            return data;
        }

        // Category of an address: exact address first, then "*@domain", else 0.
        public int Category(string mail)
        {
            string address = mail.Trim().ToLowerInvariant();
            int category;
            if (categories.TryGetValue(address, out category))
            {
                return category;
            }
            if (categories.TryGetValue("*@" + Domain(address), out category))
            {
                return category;
            }
            return 0;
        }

        public bool SafePortalAllowed(string sender)
        {
            return safePortalDomains.Contains(Domain(sender.Trim().ToLowerInvariant()));
        }

        public bool HasSenderSystem(string id)
        {
            return senderSystems.ContainsKey(id);
        }

        public bool HasMaterial(string senderSystem, string material)
        {
            return HasSenderSystem(senderSystem) && senderSystems[senderSystem].Contains(material);
        }

        public bool HasRegister(string id)
        {
            return registers.Contains(id);
        }

        // kind is "cvr" or "cpr"; null when the number is not in the data.
        public Recipient FindRecipient(string kind, string number)
        {
            Recipient r;
            return recipients.TryGetValue(kind + ":" + number, out r) ? r : null;
        }

        // A number given without its kind (the register lookup) is tried as CVR, then as CPR.
        public Recipient FindRecipient(string number)
        {
            return FindRecipient("cvr", number) ?? FindRecipient("cpr", number);
        }

        static string Domain(string address)
        {
            int at = address.LastIndexOf('@');
            return at < 0 ? "" : address.Substring(at + 1);
        }
    }
}
