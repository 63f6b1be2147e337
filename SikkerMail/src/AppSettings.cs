/*
 * Loads the application's settings from an XML file named SecureMail.config into one process-wide
 * AppSettings object, which Instance builds lazily under a lock. The file is looked up first in
 * the user's roaming application data folder and then in the common program data folder. Init
 * resets the flags and parses the file once with LINQ to XML. It reads each flag from a single
 * named element, each with its own fallback, then builds an EBoksData tree from the Kunde elements
 * and a certificate-alias-to-mailbox-name dictionary from postbox or Item elements. The nested
 * EBoksData classes are dictionaries keyed by integer IDs as text, and their ToString overrides
 * write the tree back out as indented XML text using the same element names the loader reads.
 * Failures are logged through Logger and, for a missing or unreadable file, shown in a Windows
 * Forms message box instead of being thrown.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using System.Net.Security;
using System.Windows.Forms;

namespace SikkerMail
{
    /// <summary>
    /// Process-wide settings loaded once from SecureMail.config. Instance is the only way to get an
    /// object, because the constructor is protected.
    /// </summary>
    public class AppSettings
    {
        /// <summary>
        /// Volatile, so the unlocked null check in Instance sees a reference written by another
        /// thread.
        /// </summary>
        private volatile static AppSettings instance;
        /// <summary>
        /// Lock object for Instance. It is never reassigned in this class, so every thread that
        /// needs to build the instance locks the same object.
        /// </summary>
        private static object syncRoot = new Object();

        /// <summary>
        /// Set to true only inside Init's file-found branch, before parsing starts. It therefore
        /// stays true even when parsing later fails, and stays false when no file exists.
        /// </summary>
        public bool IsUsed { get; set; }
        /// <summary>
        /// Holds the longest alias added to ListValues. It starts empty and is in neither reset
        /// list, so it stays empty when no mailbox is loaded and is only replaced by a strictly
        /// longer alias.
        /// </summary>
        public string LongestMailboxText = string.Empty;

        /// <summary>
        /// All of these flags are false after construction. Init's file-found reset sets them false
        /// again, except SafePortalAskMe, which it sets to true.
        /// </summary>
        public bool SendTlsAsSecure { get; set; }
        public bool AdvancedView { get; set; }
        /// <summary>
        /// An empty string means no proxy value was read. An empty &lt;ProxyServer/&gt; element
        /// also gives an empty string.
        /// </summary>
        public string ProxyServer = string.Empty;
        /// <summary>
        /// Neither the constructor nor Init's reset list touches this field, so it keeps
        /// DefaultWebServiceUrl from this initializer unless exactly one WebServiceUrl element is
        /// found. An empty element then sets an empty string, not the default.
        /// </summary>
        public string WebServiceUrl = DefaultWebServiceUrl;
        public const string DefaultWebServiceUrl = "https://ws.fenriria.com/";
        /// <summary>
        /// Filled from the element named EboksEmailAddress, not from an element named EboksEmail.
        /// </summary>
        public string EboksEmail = string.Empty;
        public bool DefaultSendAlwaysAsSecure { get; set; }
        public bool AlwaysRemoveUnsecureRecipients { get; set; }
        public bool ExtraLogging { get; set; }
        public bool ForcedSendSecure { get; set; }
        public bool UseSafePortal { get; set; }
        public bool SafePortalAskMe { get; set; }
        public bool NoLocalCertificate { get; set; }
        public bool MultipleEboksAccounts { get; set; }
        public bool HideEboksWhenDisabled { get; set; }
        public bool TLSColorYellow { get; set; }

        /// <summary>
        /// Maps a certificate alias (the CertAlias or key attribute) to the mailbox name shown for
        /// it (the Name or value attribute). Init creates it as its first step, so it is not null
        /// once Instance has returned.
        /// </summary>
        public Dictionary<string, string> ListValues { get; set; }
        /// <summary>
        /// Null until every Kunde element parses without error. It stays null when no file is found
        /// or the e-Boks section throws. A file with no Kunde elements gives an empty tree, not
        /// null.
        /// </summary>
        public EBoksData eboks_data;
        /// <summary>
        /// These defaults apply when no config file is found. Init resets them again when a file is
        /// found.
        /// </summary>
        protected AppSettings()
        {
            // WebServiceUrl, ListValues and eboks_data are not set here. The first keeps its field
            // initializer, and the other two stay null until Init runs.
            IsUsed = false;
            AdvancedView = false;
            ProxyServer = "";
            EboksEmail = "";
            SendTlsAsSecure = false;
            DefaultSendAlwaysAsSecure = false;
            AlwaysRemoveUnsecureRecipients = false;
            ExtraLogging = false;
            ForcedSendSecure = false;
            UseSafePortal = false;
            SafePortalAskMe = false;
            NoLocalCertificate = false;
            MultipleEboksAccounts = false;
            HideEboksWhenDisabled = false;
            TLSColorYellow = false;
        }

        /// <summary>
        /// Reads the config file and fills the settings. Every failure is logged or shown in a
        /// message box, and nothing is thrown to the caller. Settings not reached before a failure
        /// keep the values set before the read.
        /// </summary>
        private void Init()
        {
            // This outer try catches whatever escapes the inner blocks, such as a failure while
            // building the folder paths. It only logs and shows no message box.
            try
            {
                // Mailboxes are loaded into ListValues dictionary.
                this.ListValues = new Dictionary<string, string>();
                // Use a file in the user profile if it exists, otherwise in the common program data folder.
                string ConfigFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SecureMail", "SecureMail.config");
                // The per-user file takes precedence. The machine-wide file is only read when no
                // per-user file exists.
                if (!File.Exists(ConfigFile))
                  ConfigFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SecureMail", "SecureMail.config");    
                                    
                // If found, settings are loaded from the config file.
                if (File.Exists(ConfigFile))
                {
                    // Reset before parsing, so the defaults hold for any element that is absent or
                    // repeated. SafePortalAskMe defaults to true here but to false in the
                    // constructor and in its own catch block.
                    IsUsed = true;
                    // Example: a file that contains only <ExtraLogging>0</ExtraLogging> ends with
                    // every flag false except SafePortalAskMe. That flag stays true because its
                    // element is absent, and MultipleEboksAccounts is false because Single throws
                    // on the missing element.
                    AdvancedView = false;
                    ProxyServer = "";
                    EboksEmail = "";
                    SendTlsAsSecure = false;
                    DefaultSendAlwaysAsSecure = false;
                    AlwaysRemoveUnsecureRecipients = false;
                    ExtraLogging = false;
                    UseSafePortal = false;
                    SafePortalAskMe = true;
                    ForcedSendSecure = false;
                    NoLocalCertificate = false;
                    MultipleEboksAccounts = false;
                    HideEboksWhenDisabled = false;
                    TLSColorYellow = false;

                    // Failures while opening or parsing the file, and failures in the unguarded
                    // steps further down such as the mailbox loops, land in this block's catch and
                    // show the error box. Each per-setting block has its own catch, so a single
                    // bad flag does not reach it.
                    try
                    {
                        // Load and read the configuration file.
                        XDocument configFile = null;
                        // Opened read-only and decoded as UTF-8. The using block closes the file
                        // before any element is read.
                        using (StreamReader FileContentStream = new StreamReader(new FileStream(ConfigFile, FileMode.Open, FileAccess.Read), Encoding.UTF8))
                        {
                            // XDocument.Load reads the whole file here. Malformed XML throws and
                            // skips every setting below, which leaves the reset values in place.
                            configFile = XDocument.Load(FileContentStream);
                        }
                        if (configFile != null)
                        {
                            // <AdvancedView>
                            try
                            {
                                // Any count other than exactly one takes the else branch,
                                // including an absent element, and the default above stays. Only
                                // "1" or "true" in any case turns this on.
                                if (configFile.Descendants("AdvancedView").Count() == 1)
                                {
                                    // The Count() == 1 test above guarantees that Single finds
                                    // exactly one match. Value is the element's whole text content
                                    // without trimming. Examples: "TRUE" gives true, " 1" with a
                                    // leading space gives false, and "yes" gives false.
                                    XElement xelementAdvancedView = configFile.Descendants("AdvancedView").Single();
                                    AdvancedView = (xelementAdvancedView.Value == "1") || (xelementAdvancedView.Value.ToLower() == "true");
                                    // The value line is logged only when exactly one element was
                                    // found. An absent element logs the "defined more than one
                                    // time" text from the else branch instead.
                                    Logger.Log("AppSettings - <AdvancedView> = " + this.AdvancedView.ToString());
                                }
                                else
                                    Logger.Log("AppSettings - <AdvancedView> Setting defined more than one time.");
                            }
                            catch (Exception)
                            {
                                AdvancedView = false;
                                Logger.Log("AppSettings - <AdvancedView> setting missing");
                            }

                            // <ProxyServer>
                            try
                            {
                                // The element text is taken as is, without trimming, so whitespace
                                // around it in the file becomes part of the proxy value.
                                if (configFile.Descendants("ProxyServer").Count() == 1)
                                {
                                    XElement xelementProxyServer = configFile.Descendants("ProxyServer").Single();
                                    ProxyServer = xelementProxyServer.Value.ToString();
                                    Logger.Log("AppSettings - <ProxyServer> = " + this.ProxyServer.ToString());
                                }
                                else
                                    Logger.Log("AppSettings - <ProxyServer> Setting defined more than one time.");
                            }
                            catch (Exception)
                            {
                                ProxyServer = "";
                                Logger.Log("AppSettings - <ProxyServer> setting missing");
                            }

                            // <WebServiceUrl>
                            try
                            {
                                if (configFile.Descendants("WebServiceUrl").Count() == 1)
                                {
                                    XElement xelementWebServiceUrl = configFile.Descendants("WebServiceUrl").Single();
                                    // The URL is not validated here. Whatever text the element
                                    // holds becomes WebServiceUrl, including an empty string.
                                    WebServiceUrl = xelementWebServiceUrl.Value.ToString();
                                    Logger.Log("AppSettings - <WebServiceUrl> = " + this.WebServiceUrl.ToString());
                                }
                                else
                                    Logger.Log("AppSettings - <WebServiceUrl> Setting defined more than one time.");
                            }
                            catch (Exception)
                            {
                                WebServiceUrl = DefaultWebServiceUrl;
                                Logger.Log("AppSettings - <WebServiceUrl> setting missing");
                            }

                            // <EboksEmail>
                            try
                            {
                                if (configFile.Descendants("EboksEmailAddress").Count() == 1)
                                {
                                    XElement xelementEboksEmail = configFile.Descendants("EboksEmailAddress").Single();
                                    EboksEmail = xelementEboksEmail.Value.ToString();
                                    Logger.Log("AppSettings - <EboksEmail> = " + this.EboksEmail.ToString());
                                }
                                else
                                    Logger.Log("AppSettings - <EboksEmailAddress> Setting defined more than one time.");
                            }
                            catch (Exception)
                            {
                                EboksEmail = "";
                                Logger.Log("AppSettings - <EboksEmailAddress> setting missing");
                            }

                            // <SendTlsAsSecure>
                            try
                            {
                                // Opt-in reading: only "1" or "true" in any case gives true, and
                                // any other text gives false.
                                if (configFile.Descendants("SendTlsAsSecure").Count() == 1)
                                {
                                    XElement xelementTlsAsSecure = configFile.Descendants("SendTlsAsSecure").Single();
                                    SendTlsAsSecure = (xelementTlsAsSecure.Value == "1") || (xelementTlsAsSecure.Value.ToLower() == "true");
                                    Logger.Log("AppSettings - <SendTlsAsSecure> = " + this.SendTlsAsSecure.ToString());
                                }
                                else
                                    Logger.Log("AppSettings - <SendTlsAsSecure> Setting defined more than one time.");
                            }
                            catch (Exception)
                            {
                                SendTlsAsSecure = false;
                                Logger.Log("AppSettings - <SendTlsAsSecure> setting missing");
                            }

                            // <DefaultSendAlwaysAsSecure>
                            try
                            {
                                // This value must be read before the ForcedSendSecure check
                                // further down, because that check depends on it.
                                if (configFile.Descendants("DefaultSendAlwaysAsSecure").Count() == 1)
                                {
                                    XElement xelementBoolDefaultSend = configFile.Descendants("DefaultSendAlwaysAsSecure").Single();
                                    DefaultSendAlwaysAsSecure = (xelementBoolDefaultSend.Value == "1") || (xelementBoolDefaultSend.Value.ToLower() == "true");
                                    Logger.Log("AppSettings - <DefaultSendAlwaysAsSecure> = " + this.DefaultSendAlwaysAsSecure.ToString());
                                }
                                else
                                    Logger.Log("AppSettings - <DefaultSendAlwaysAsSecure> Setting defined more than one time.");
                            }
                            catch (Exception)
                            {
                                DefaultSendAlwaysAsSecure = false;
                                Logger.Log("AppSettings - <DefaultSendAlwaysAsSecure> setting missing");
                            }
                            
                            // <ForcedSendSecure>
                            try
                            {
                                // Stored as read here. The combination check after TLSColorYellow
                                // can still clear this flag.
                                if (configFile.Descendants("ForcedSendSecure").Count() == 1)
                                {
                                    XElement xelementForcedSendSecure = configFile.Descendants("ForcedSendSecure").Single();
                                    ForcedSendSecure = (xelementForcedSendSecure.Value == "1") || (xelementForcedSendSecure.Value.ToLower() == "true");
                                    Logger.Log("AppSettings - <ForcedSendSecure> = " + this.ForcedSendSecure.ToString());
                                }
                                else
                                    Logger.Log("AppSettings - <ForcedSendSecure> Setting defined more than one time.");
                            }
                            catch (Exception)
                            {
                                ForcedSendSecure = false;
                                Logger.Log("AppSettings - <ForcedSendSecure> setting missing");
                            }

                            // <AlwaysRemoveUnsecureRecipients>
                            try
                            {
                                // Opt-out reading, unlike most flags: any value other than "0" or
                                // "false" gives true, including an empty element.
                                if (configFile.Descendants("AlwaysRemoveUnsecureRecipients").Count() == 1)
                                {
                                    XElement xelementRemoveUnsecure = configFile.Descendants("AlwaysRemoveUnsecureRecipients").Single();
                                    // Example: "FALSE" lowers to "false" and gives false, while
                                    // "no" and " 0" with a space both give true.
                                    AlwaysRemoveUnsecureRecipients = (xelementRemoveUnsecure.Value != "0") && (xelementRemoveUnsecure.Value.ToLower() != "false");
                                    Logger.Log("AppSettings - <AlwaysRemoveUnsecureRecipients> = " + this.AlwaysRemoveUnsecureRecipients.ToString());
                                }
                                else
                                    Logger.Log("AppSettings - <AlwaysRemoveUnsecureRecipients> Setting defined more than one time.");
                            }
                            catch (Exception)
                            {
                                AlwaysRemoveUnsecureRecipients = false;
                                Logger.Log("AppSettings - <AlwaysRemoveUnsecureRecipients> setting missing");
                            }

                            // <ExtraLogging>
                            try
                            {
                                // Opt-out reading like AlwaysRemoveUnsecureRecipients. An empty
                                // <ExtraLogging/> turns extra logging on.
                                if (configFile.Descendants("ExtraLogging").Count() == 1)
                                {
                                    XElement xelementExtraLogging = configFile.Descendants("ExtraLogging").Single();
                                    // Example: <ExtraLogging>False</ExtraLogging> lowers to
                                    // "false" and gives false, while
                                    // <ExtraLogging>off</ExtraLogging> gives true.
                                    ExtraLogging = (xelementExtraLogging.Value != "0") && (xelementExtraLogging.Value.ToLower() != "false");
                                    Logger.Log("AppSettings - <ExtraLogging> = " + this.ExtraLogging.ToString());
                                }
                                else
                                    Logger.Log("AppSettings - <ExtraLogging> Setting defined more than one time.");
                            }
                            catch (Exception)
                            {
                                ExtraLogging = false;
                                Logger.Log("AppSettings - <ExtraLogging> setting missing");
                            }

                            // <UseSafePortal>
                            try
                            {
                                if (configFile.Descendants("UseSafePortal").Count() == 1)
                                {
                                    XElement xelementUseSafe = configFile.Descendants("UseSafePortal").Single();
                                    UseSafePortal = (xelementUseSafe.Value == "1") || (xelementUseSafe.Value.ToLower() == "true");
                                    Logger.Log("AppSettings - <UseSafePortal> = " + this.UseSafePortal.ToString());
                                }
                                else
                                    Logger.Log("AppSettings - <UseSafePortal> Setting defined more than one time.");
                            }
                            catch (Exception)
                            {
                                UseSafePortal = false;
                                Logger.Log("AppSettings - UseSafePortal setting missing");
                            }

                            // <SafePortalAskMe>
                            try
                            {
                                // When exactly one element is present, its value replaces the
                                // default of true set above. Absent or repeated elements leave it
                                // true.
                                if (configFile.Descendants("SafePortalAskMe").Count() == 1)
                                {
                                    XElement xelementSafeAsk = configFile.Descendants("SafePortalAskMe").Single();
                                    // Example: <SafePortalAskMe>0</SafePortalAskMe> gives false,
                                    // and <SafePortalAskMe>True</SafePortalAskMe> gives true.
                                    SafePortalAskMe = (xelementSafeAsk.Value == "1") || (xelementSafeAsk.Value.ToLower() == "true");
                                    Logger.Log("AppSettings - <SafePortalAskMe> = " + this.SafePortalAskMe.ToString());
                                }
                                else
                                    Logger.Log("AppSettings - <SafePortalAskMe> Setting defined more than one time.");
                            }
                            catch (Exception)
                            {
                                SafePortalAskMe = false;
                                Logger.Log("AppSettings - SafePortalAskMe setting missing");
                            }

                            // <NoLocalCertificate>
                            try
                            {
                                if (configFile.Descendants("NoLocalCertificate").Count() == 1)
                                {
                                    XElement xelementNoLocalCertificate = configFile.Descendants("NoLocalCertificate").Single();
                                    NoLocalCertificate = (xelementNoLocalCertificate.Value == "1") || (xelementNoLocalCertificate.Value.ToLower() == "true");
                                    Logger.Log("AppSettings - <NoLocalCertificate> = " + this.NoLocalCertificate.ToString());
                                }
                                else
                                    Logger.Log("AppSettings - <NoLocalCertificate> Setting defined more than one time.");
                            }
                            catch (Exception)
                            {
                                NoLocalCertificate = false;
                                Logger.Log("AppSettings - NoLocalCertificate setting missing");
                            }

                            // <HideEboksWhenDisabled>
                            try
                            {
                                if (configFile.Descendants("HideEboksWhenDisabled").Count() == 1)
                                {
                                    XElement xelementHideEboks = configFile.Descendants("HideEboksWhenDisabled").Single();
                                    HideEboksWhenDisabled = (xelementHideEboks.Value == "1") || (xelementHideEboks.Value.ToLower() == "true");
                                    Logger.Log("AppSettings - <HideEboksWhenDisabled> = " + this.HideEboksWhenDisabled.ToString());
                                }
                                else
                                    Logger.Log("AppSettings - <HideEboksWhenDisabled> Setting defined more than one time.");
                            }
                            catch (Exception)
                            {
                                HideEboksWhenDisabled = false;
                                Logger.Log("AppSettings - HideEboksWhenDisabled setting missing");
                            }

                            // <TLSColorYellow>
                            try
                            {
                                if (configFile.Descendants("TLSColorYellow").Count() == 1)
                                {
                                    XElement xelementTlsColorYellow = configFile.Descendants("TLSColorYellow").Single();
                                    TLSColorYellow = (xelementTlsColorYellow.Value == "1") || (xelementTlsColorYellow.Value.ToLower() == "true");
                                    Logger.Log("AppSettings - <TLSColorYellow> = " + this.TLSColorYellow.ToString());
                                }
                                else
                                    Logger.Log("AppSettings - <TLSColorYellow> Setting defined more than one time.");
                            }
                            catch (Exception)
                            {
                                TLSColorYellow = false;
                                Logger.Log("AppSettings - TLSColorYellow setting missing");
                            }

                            // Valid setting constelation?
                            if ((DefaultSendAlwaysAsSecure == false) && (ForcedSendSecure == true))
                            {
                                // Example: a file with <ForcedSendSecure>1</ForcedSendSecure> and
                                // no DefaultSendAlwaysAsSecure element leaves the latter at its
                                // reset value of false, so ForcedSendSecure is cleared here and
                                // the reason is logged. Forcing is kept only when both flags end
                                // up true.
                                ForcedSendSecure = false;
                                Logger.Log("AppSettings - <ForcedSendSecure> setting invalid. <ForcedSendSecure> may only be True if <DefaultSendAlwaysAsSecure> = True");
                            }

                            // <MultipleEboksAccounts>
                            try
                            {
                                // Unlike the flags above, Single throws when the element is absent
                                // or repeated. The catch then sets false. Parsing is opt-out, as
                                // with ExtraLogging.
                                XElement xelementBoolMult = configFile.Descendants("MultipleEboksAccounts").Single();
                                // Example: "false" or "0" gives false, while "" or "yes" gives
                                // true. With no element at all, Single throws and the catch sets
                                // false.
                                MultipleEboksAccounts = (xelementBoolMult.Value != "0") && (xelementBoolMult.Value.ToLower() != "false");
                            }
                            catch (Exception)
                            {
                                MultipleEboksAccounts = false;
                                Logger.Log("AppSettings - <MultipleEboksAccounts> setting missing");
                            }

                            // e-Boks data
                            try
                            {
                                // Cleared first and assigned only after the whole tree is parsed.
                                // Any missing ID or Navn element, or an ID that is not an integer,
                                // leaves eboks_data null rather than half-filled.
                                eboks_data = null;
                                EBoksData ed = new EBoksData();
                                // Each Kunde must have a KundeNr child. Otherwise .Value throws on
                                // null and all e-Boks data is dropped.
                                foreach (XElement xk in configFile.Descendants("Kunde"))
                                {
                                    // A new Kunde is made for each element, so systems from one
                                    // customer never carry over into the next, even when a KundeNr
                                    // repeats.
                                    EBoksData.Kunde k = new EBoksData.Kunde();
                                    // Element finds direct children only, so KundeNr, ID and Navn
                                    // must sit directly under their parent. The collection
                                    // searches below use Descendants at any depth.
                                    k.kundeNr = xk.Element("KundeNr").Value;

                                    // Descendants also finds Register elements nested at any depth
                                    // under the Kunde, not only direct children.
                                    foreach (XElement re in xk.Descendants("Register"))
                                    {
                                        EBoksData.Kunde.RegisterSystem r = new EBoksData.Kunde.RegisterSystem();
                                        // Convert.ToInt32 accepts surrounding whitespace and a
                                        // sign, so " 7 " and "+7" both become 7 under key "7". It
                                        // throws on text outside the int range, such as
                                        // "3000000000", and that drops all e-Boks data through the
                                        // catch below.
                                        r.id = Convert.ToInt32(re.Element("ID").Value);
                                        r.navn = re.Element("Navn").Value;
                                        // Keyed by the ID's integer text, so "007" and "7" share
                                        // the key "7". A repeated ID overwrites the earlier entry,
                                        // and the last one wins.
                                        k.registerSystemer[r.id.ToString()] = r;
                                    }

                                    foreach (XElement ase in xk.Descendants("AfsenderSystem"))
                                    {
                                        EBoksData.Kunde.AfsenderSystem a = new EBoksData.Kunde.AfsenderSystem();
                                        // Sender systems are keyed within their own Kunde, so the
                                        // same ID under two customers gives two separate entries.
                                        a.id = Convert.ToInt32(ase.Element("ID").Value);
                                        a.navn = ase.Element("Navn").Value;
                                        // Materiale entries are collected from anywhere below this
                                        // AfsenderSystem and keyed by their integer ID. Repeats
                                        // overwrite earlier entries.
                                        foreach (XElement me in ase.Descendants("Materiale"))
                                        {
                                            EBoksData.Kunde.AfsenderSystem.Materiale m = new EBoksData.Kunde.AfsenderSystem.Materiale();
                                            m.id = Convert.ToInt32(me.Element("ID").Value);
                                            m.navn = me.Element("Navn").Value;
                                            a.materialer[m.id.ToString()] = m;
                                        }
                                        // The sender system is stored only after its Materiale
                                        // entries are filled. A repeated ID replaces the earlier
                                        // system along with all of its Materiale entries.
                                        k.afsenderSystemer[a.id.ToString()] = a;
                                    }

                                    // Pickup systems are collected from any depth under the Kunde
                                    // and use the same direct-child ID and Navn rules as the other
                                    // system types.
                                    foreach (XElement ase in xk.Descendants("AfhentningsSystem"))
                                    {
                                        EBoksData.Kunde.AfhentningsSystem a = new EBoksData.Kunde.AfhentningsSystem();
                                        a.id = Convert.ToInt32(ase.Element("ID").Value);
                                        a.navn = ase.Element("Navn").Value;

                                        // Postkasse and Emne follow the same rules: integer IDs as
                                        // keys, and the last duplicate wins.
                                        foreach (XElement pe in ase.Descendants("Postkasse"))
                                        {
                                            EBoksData.Kunde.AfhentningsSystem.Postkasse p = new EBoksData.Kunde.AfhentningsSystem.Postkasse();
                                            // Postkasse IDs are keyed within their own
                                            // AfhentningsSystem, so the same ID under two pickup
                                            // systems gives separate entries.
                                            p.id = Convert.ToInt32(pe.Element("ID").Value);
                                            p.navn = pe.Element("Navn").Value;

                                            // Emne elements are searched at any depth under this
                                            // Postkasse. An Emne inside a Postkasse nested in
                                            // another Postkasse is therefore collected by both the
                                            // outer and the inner one.
                                            foreach (XElement em in pe.Descendants("Emne"))
                                            {
                                                EBoksData.Kunde.AfhentningsSystem.Postkasse.Emne e = new EBoksData.Kunde.AfhentningsSystem.Postkasse.Emne();
                                                e.id = Convert.ToInt32(em.Element("ID").Value);
                                                e.navn = em.Element("Navn").Value;
                                                p.emner[e.id.ToString()] = e;
                                            }
                                            a.postkasser[p.id.ToString()] = p;
                                        }
                                        // Stored under the integer ID text, replacing any earlier
                                        // AfhentningsSystem with the same ID in this Kunde.
                                        k.afhentningsSystemer[a.id.ToString()] = a;
                                    }
                                    // A repeated KundeNr replaces the whole earlier Kunde, with
                                    // all its systems.
                                    ed.kunder[k.kundeNr.ToString()] = k;
                                }
                                // The field is assigned only here. With no Kunde elements in the
                                // file, this is an EBoksData whose kunder dictionary is empty.
                                eboks_data = ed;
                            }
                            catch (Exception ex)
                            {
                                // Only logged, so the mailbox list below is still loaded when the
                                // e-Boks data fails.
                                Logger.LogException("AppSettings e-boks data", ex);
                            }
                            
                            // Load Mailbox (alias) in a dictionary.
                            foreach (XElement Mailbox in configFile.Descendants("postbox"))
                            {
                                // Attribute returns null when the attribute is missing, so .Value
                                // throws. Like a repeated key, this ends the loop through the
                                // outer catch and shows the error box.
                                string Alias = Mailbox.Attribute("Name").Value;
                                // The dictionary key is the certificate alias, so two postbox
                                // elements may share a Name but not a CertAlias.
                                string Cert = Mailbox.Attribute("CertAlias").Value;
                                // Add throws on a repeated CertAlias. The outer catch then shows
                                // the error box, and only the entries added before the repeat
                                // remain.
                                this.ListValues.Add(Cert, Alias);
                                // Uses a strict comparison, so among names of equal length the
                                // first one read is kept.
                                if (Alias.Length > LongestMailboxText.Length)
                                    LongestMailboxText = Alias;
                            }

                            // The <Item key= value=> format is only read when no <postbox> element
                            // gave an entry. The two formats are never merged.
                            if (ListValues.Count == 0)
                            {
                                foreach (XElement MailboxItem in configFile.Descendants("Item"))
                                {
                                    // The key attribute becomes the certificate alias and the
                                    // value attribute the mailbox name, the same mapping as
                                    // CertAlias and Name in the postbox form. Repeated keys and
                                    // missing attributes fail in the same way as above.
                                    string Alias = MailboxItem.Attribute("value").Value;
                                    string Cert = MailboxItem.Attribute("key").Value;
                                    this.ListValues.Add(Cert, Alias);
                                    if (Alias.Length > LongestMailboxText.Length)
                                        LongestMailboxText = Alias;
                                }
                            }
                            // Only logged on this path. No message box is shown on success.
                            Logger.Log("Config: True \nFrom file: " + ConfigFile);
                        }
                        else
                        {
                            MessageBox.Show("Sorry, an unexpected error occured while loading configuration file." + Environment.NewLine + Environment.NewLine + "Please contact your Systemadministrator.", "SecureMail", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            Logger.Log("Config: False \nFrom file: " + ConfigFile);
                        }
                    }
                    catch (Exception e)
                    {
                        // Example: an Item with no key attribute lands here after the flags and
                        // the e-Boks data have already been set, so those values stand while
                        // ListValues keeps only the entries added before the failure.
                        MessageBox.Show("Sorry, an unexpected error occured while loading configuration file." + Environment.NewLine + Environment.NewLine + "Please contact your Systemadministrator.", "SecureMail", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Logger.LogException("AppSettings", e);
                    }
                }
                else // No Configuration file found
                {
                    // Shown when neither the per-user file nor the machine-wide file exists. Every
                    // setting then keeps its constructor value, and IsUsed stays false.
                    MessageBox.Show("The required configuration file is missing." + Environment.NewLine + Environment.NewLine + "Please contact your Systemadministrator.", "SecureMail", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Logger.Log("No configuration file is available.");
                }
            }
            catch (Exception e)
            {
              Logger.LogException("Error in config file.", e);
            }
        }

        /// <summary>
        /// Double-checked locking: the lock is taken only while no instance exists, and
        /// construction and Init both run inside it. The config file is read once per process, and
        /// later edits to it are not seen.
        /// </summary>
        public static AppSettings Instance
        {
            get
            {
                // Unlocked check. After the first build, every call returns from here without
                // taking the lock.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        // Second check inside the lock. A thread that waited while another thread
                        // built the instance finds the field set and does not build a second one.
                        if (instance == null)
                        {
                            // Built and initialised in a local, and published to the volatile
                            // field only after Init returns. No thread can therefore see an object
                            // whose settings are still being read.
                            AppSettings created = new AppSettings();
                            // Init runs while syncRoot is held, so any message box it shows keeps
                            // other first-time callers of Instance waiting until the dialog is
                            // closed.
                            created.Init();
                            instance = created;
                        }
                    }
                }
                return instance;
            }
        }
    }

    /// <summary>
    /// In-memory tree of customers read from the &lt;Kunde&gt; elements. Every level is a
    /// dictionary keyed by the ID as text.
    /// </summary>
    public class EBoksData
    {
        /// <summary>
        /// Customers keyed by the KundeNr string exactly as read, without trimming or numeric
        /// conversion.
        /// </summary>
        public Dictionary<string, Kunde> kunder = new Dictionary<string, Kunde>();

        public class Kunde
        {
            /// <summary>
            /// Every dictionary is created up front, so a Kunde with no child elements has empty
            /// collections rather than null.
            /// </summary>
            public string kundeNr = "";
            public Dictionary<string, AfsenderSystem> afsenderSystemer = new Dictionary<string, AfsenderSystem>();
            public Dictionary<string, AfhentningsSystem> afhentningsSystemer = new Dictionary<string, AfhentningsSystem>();
            public Dictionary<string, RegisterSystem> registerSystemer = new Dictionary<string, RegisterSystem>();

            public class RegisterSystem
            {
                /// <summary>
                /// -1 marks an entry whose ID was never set. The loader always overwrites it with
                /// the parsed integer.
                /// </summary>
                public int id = -1;
                public string navn = "";
                /// <summary>
                /// The loader never fills this dictionary, so for loaded data it stays empty.
                /// </summary>
                public Dictionary<string, Register> registre = new Dictionary<string, Register>();

                public class Register
                {
                    public int id = -1;
                    public string navn = "";

                    /// <summary>
                    /// The element written here is named Register, the same name as the enclosing
                    /// RegisterSystem's own tag, and it uses the same six-space indent.
                    /// </summary>
                    public override string ToString()
                    {
                        // Names are XML-escaped. The indentation lines the output up inside
                        // Kunde.ToString.
                        return
                            "      <Register>" + Environment.NewLine +
                            "        <ID>" + id + "</ID>" + Environment.NewLine +
                            "        <Navn>" + System.Security.SecurityElement.Escape(navn) + "</Navn>" + Environment.NewLine +
                            "      </Register>" + Environment.NewLine;
                    }
                }

                /// <summary>
                /// Writes the nested registers after this system's own ID and Navn.
                /// </summary>
                public override string ToString()
                {
                    // Res collects the nested Register elements. Because the loader leaves
                    // registre empty, loaded data writes only ID and Navn.
                    string Res = "";

                    foreach (Register r in registre.Values)
                    {
                        Res += r.ToString();
                    }

                    // Example: id 7 and navn "A&B" give lines <Register>, <ID>7</ID>,
                    // <Navn>A&amp;B</Navn> and </Register>, because Escape turns & into &amp;.
                    return
                        "      <Register>" + Environment.NewLine +
                        "        <ID>" + id + "</ID>" + Environment.NewLine +
                        "        <Navn>" + System.Security.SecurityElement.Escape(navn) + "</Navn>" + Environment.NewLine +
                        Res +
                        "      </Register>" + Environment.NewLine;
                }
            }

            public class AfsenderSystem
            {
                /// <summary>
                /// Like the other ID fields, this stays -1 until the loader sets the parsed
                /// integer.
                /// </summary>
                public int id = -1;
                public string navn = "";
                /// <summary>
                /// Keyed by the Materiale integer ID as text. The loader fills it from Materiale
                /// elements at any depth under this sender system.
                /// </summary>
                public Dictionary<string, Materiale> materialer = new Dictionary<string, Materiale>();
                public class Materiale
                {
                    public int id = -1;
                    public string navn = "";

                    public override string ToString()
                    {
                        return
                            "      <Materiale>" + Environment.NewLine +
                            "        <ID>" + id + "</ID>" + Environment.NewLine +
                            "        <Navn>" + System.Security.SecurityElement.Escape(navn) + "</Navn>" + Environment.NewLine +
                            "      </Materiale>" + Environment.NewLine;
                    }
                }

                public override string ToString()
                {
                    // The Materiale elements are placed after ID and Navn, at the same six-space
                    // indent as the AfsenderSystem tags. With no materials, only ID and Navn are
                    // written.
                    string Res = "";
                    foreach (Materiale m in materialer.Values)
                    {
                        Res += m.ToString();
                    }
                    return
                        "      <AfsenderSystem>" + Environment.NewLine +
                        "        <ID>" + id + "</ID>" + Environment.NewLine +
                        "        <Navn>" + System.Security.SecurityElement.Escape(navn) + "</Navn>" + Environment.NewLine +
                        Res +
                        "      </AfsenderSystem>" + Environment.NewLine;
                }
            }

            public class AfhentningsSystem
            {
                public int id = -1;
                public string navn = "";
                public Dictionary<string, Postkasse> postkasser = new Dictionary<string, Postkasse>();

                public class Postkasse
                {
                    public int id = -1;
                    public string navn = "";
                    public Dictionary<string, Emne> emner = new Dictionary<string, Emne>();

                    public class Emne
                    {
                        public int id = -1;
                        public string navn = "";

                        /// <summary>
                        /// Emne is indented deeper, with eight and ten spaces, than the other leaf
                        /// types, which use six and eight.
                        /// </summary>
                        public override string ToString()
                        {
                            return
                                "        <Emne>" + Environment.NewLine +
                                "          <ID>" + id + "</ID>" + Environment.NewLine +
                                "          <Navn>" + System.Security.SecurityElement.Escape(navn) + "</Navn>" + Environment.NewLine +
                                "        </Emne>" + Environment.NewLine;
                        }
                    }

                    public override string ToString()
                    {
                        // With an empty emner dictionary, Res stays empty and only ID and Navn are
                        // written.
                        string Res = "";
                        foreach (Emne e in emner.Values)
                        {
                            Res += e.ToString();
                        }

                        return
                            "      <Postkasse>" + Environment.NewLine +
                            "        <ID>" + id + "</ID>" + Environment.NewLine +
                            "        <Navn>" + System.Security.SecurityElement.Escape(navn) + "</Navn>" + Environment.NewLine +
                            Res +
                            "      </Postkasse>" + Environment.NewLine;
                    }
                }

                public override string ToString()
                {
                    // Postkasse elements follow ID and Navn in the dictionary's enumeration order,
                    // each carrying its own Emne children.
                    string Res = "";
                    foreach (Postkasse p in postkasser.Values)
                    {
                        Res += p.ToString();
                    }

                    return
                        "      <AfhentningsSystem>" + Environment.NewLine +
                        "        <ID>" + id + "</ID>" + Environment.NewLine +
                        "        <Navn>" + System.Security.SecurityElement.Escape(navn) + "</Navn>" + Environment.NewLine +
                        Res +
                        "      </AfhentningsSystem>" + Environment.NewLine;
                }
            }

            /// <summary>
            /// Output order is fixed: register systems, then sender systems, then pickup systems.
            /// Within each group the dictionary's enumeration order is used.
            /// </summary>
            public override string ToString()
            {
                // Each group string starts empty, so a Kunde with no systems writes only its
                // KundeNr between the Kunde tags.
                string AfType = "";
                string AsType = "";
                string RSType = "";
                foreach (RegisterSystem r in registerSystemer.Values)
                {
                    RSType += r.ToString();
                }

                foreach (AfsenderSystem a in afsenderSystemer.Values)
                {
                    AsType += a.ToString();
                }

                foreach (AfhentningsSystem a in afhentningsSystemer.Values)
                {
                    AfType += a.ToString();
                }

                // KundeNr is escaped like the names. IDs are integers, so they need no escaping.
                return
                    "    <Kunde>" + Environment.NewLine +
                    "      <KundeNr>" + System.Security.SecurityElement.Escape(kundeNr) + "</KundeNr>" + Environment.NewLine +
                    RSType +
                    AsType +
                    AfType +
                    "    </Kunde>" + Environment.NewLine;
            }
        }

        /// <summary>
        /// Wraps every customer in an &lt;EBoksData&gt; element. With no customers only the empty
        /// wrapper is returned.
        /// </summary>
        public override string ToString()
        {
            // Concatenates each Kunde in the dictionary's enumeration order. Every element ends
            // with Environment.NewLine, so the whole result ends with a line break.
            string KundeType = "";
            foreach (Kunde k in kunder.Values)
            {
                KundeType += k.ToString();
            }
            return
                "  <EBoksData>" + Environment.NewLine +
                KundeType +
                "  </EBoksData>" + Environment.NewLine;
        }
    }
}
