/*
 * Classifies each recipient of an outgoing Outlook mail item by a category number from a web
 * service and appends the recipient's display name to the matching user properties of the item. It
 * also holds helpers for attaching generated XML metadata files and for address and registry
 * handling. recipientCategory normalises each address, using a Redemption lookup for non-SMTP
 * addresses, and consults the shared cachedCategories before calling the service. It passes each
 * answer through CheckForNoLocalCertificate before sorting the recipient. attachDKAL and
 * attachPnummer each write XML to a fixed file name in the temp folder, remove any same-named
 * attachment, then attach the file at position 1. The category cache, lastWSSucess and the
 * registry key at registryPath are shared across calls.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.IO.Compression;
using AddinExpress.MSO;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace SikkerMail
{
    /// <summary>
    ///   Add-in Express Outlook Add-in Module
    /// </summary>
    public partial class AddinModule : ADXAddinModule
    {
        /// <summary>
        /// Every recipient may land in several comma-terminated lists at once: one chosen by the
        /// last digit of its category, one of Insecure or SendSecure, and possibly Encrypted.
        /// </summary>
        public void recipientCategory(Outlook.MailItem email)
        {
            try
            {
                // Runs before any recipient is handled, because every branch below appends to the
                // item's user properties with +=.
                ResetUserProperties(false);

                var wsdl = new WebService(Config.WebServiceUrl);
                // Reset to true for each call and overwritten only when an uncached lookup is
                // made, so it reflects the last lookup actually performed.
                lastWSSucess = true;

                foreach (Outlook.Recipient r in email.Recipients)
                {
                    String cleansedEmail = String.Empty;
                    String displayName = string.Empty;

                    string tempEmail = r.Address.ToString().ToLower();
                    // In some cases (e.g. replies to mail from external users) the address is not an SMTP address
                    if(tempEmail.Contains("@"))
                    {
                        // An X.500-style address carrying "@": the loop scans from the end for the
                        // last "=", stopping before index 0.
                        if (tempEmail.Contains("/cn="))
                        {
                            for (int i = tempEmail.Length - 1; i > 0; --i)
                            {
                                if (tempEmail.Substring(i, 1) == "=")
                                {
                                    cleansedEmail = tempEmail.Substring(i + 1, tempEmail.Length - (i + 1) - 3);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            cleansedEmail = tempEmail;
                        }
                    }
                    else
                    {
                        // Without "@" the address is resolved through Redemption; on failure that
                        // helper returns the original address lowercased.
                        cleansedEmail = GetSMTPAddressForRecipients(r);
                    }

                    // The 'email' below is of the form "<first-name> <family-name>"<smtp-address>"
                    // Here, we are trying to keep the "<first-name> <family-name" part only.

                    if (r.Name.ToLower() != cleansedEmail)
                    {
                        if (!r.Name.Contains("@"))
                        {
                            displayName = r.Name + (cleansedEmail != String.Empty && (!cleansedEmail.Contains("<") || !cleansedEmail.Contains("(")) ? " <" + cleansedEmail + ">" : "");
                        }
                        else
                        {
                            displayName = r.Name;
                        }
                    }
                    else
                    {
                        displayName = r.Name;
                    }
                    
                    
                    int cat = 0;

                    // Only addresses matching this pattern are classified; others are logged and
                    // added to no list at all.
                    if (System.Text.RegularExpressions.Regex.IsMatch(cleansedEmail, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase))
                    {
                        // Web-service responses are cached per recipient address.
                        if (cachedCategories.ContainsKey(cleansedEmail))
                        {
                            cat = cachedCategories[cleansedEmail];
                        }
                        else
                        {
                            // The third argument is the lowercased hash of secretKey followed by
                            // the recipient's domain.
                            cat = wsdl.GetEmailCategory(cleansedEmail, emailSender,GenerateMD5Hash(secretKey + ExtractDomain(cleansedEmail)).ToLower(), Config.ExtraLogging);
                            lastWSSucess = wsdl.success;
                            if(lastWSSucess)
                            {
                                // Failed lookups are not cached, so the next call for this address
                                // asks the service again.
                                cachedCategories[cleansedEmail] = cat;
                            }
                        }

                        // Only an answered lookup is cached, so the cache tells whether this
                        // recipient was classified; lastWSSucess may hold an earlier failure.
                        if (cachedCategories.ContainsKey(cleansedEmail))
                        {
                            // Applied after the cache read, so cached values are adjusted anew on
                            // each call with the current Config.NoLocalCertificate.
                            cat = CheckForNoLocalCertificate(cat);
                            // Only the last digit decides this list: 14 and 4 both go to Tls, 21
                            // and 1 both go to Tunnel; any other digit adds nothing here.
                            switch (cat % 10)
                            {
                                case 1: // 1. Kan modtage med tunnel, men ikke direkte - altså e-mail med vedhæftet tunnel-certifikat.
                                    email.UserProperties[emailUserProperty_Tunnel].Value += displayName + ",";
                                    if (Config.ExtraLogging) { Logger.Log("Check category: category % 10 (=1) :" + cat % 10); }
                                    break;
                                case 2: // 2. Kan modtage direkte og uden tunnel.
                                    if (Config.ExtraLogging) { Logger.Log("Check category: category % 10 (=2) :" + cat % 10); }
                                    break;
                                case 4: // 4. Kan modtage med TLS, men ikke direkte.
                                    email.UserProperties[emailUserProperty_Tls].Value += displayName + ",";
                                    if (Config.ExtraLogging) { Logger.Log("Check category: category % 10 (=4) :" + cat % 10); }
                                    break;
                                case 5: // 5. Kan modtage med aktiv/pull kryptering (SMTP kryptering).
                                    email.UserProperties[emailUserProperty_SecureRecipient].Value += displayName + ",";
                                    if (Config.ExtraLogging) { Logger.Log("Check category: category % 10 (=5) :" + cat % 10); }
                                    break;
                            }

                            if (cat == 0) // 0 mail adresse ikke fundet.  Skal sendes i klartekst fordi der ikke findes noget certifikat
                            {
                                email.UserProperties[emailUserProperty_Insecure].Value += displayName + ",";
                                if (Config.ExtraLogging) { Logger.Log("Check category: category == 0 :" + cat); }
                            }
                            else if (cat == 4 && !Config.SendTlsAsSecure)
                            {
                                email.UserProperties[emailUserProperty_Insecure].Value += displayName + ",";
                                if (Config.ExtraLogging) { Logger.Log("Check category: category == 4, TLSnotASsecure :" + cat + ", " + Config.SendTlsAsSecure); }
                            }
                            else
                            {
                                email.UserProperties[emailUserProperty_SendSecure].Value += displayName + ",";
                                if (Config.ExtraLogging) { Logger.Log("Check category: SendSecure :" + cat); }
                            }

                            // Check for persons secure by default
                            if ((cat >= 10 && cat < 20 && cat != 11 && cat != 15) || cat == 2 || cat == 3)
                            {
                                email.UserProperties[emailUserProperty_Encrypted].Value += displayName + ",";
                                if (Config.ExtraLogging) { Logger.Log("Check category: category >= 10 && category < 20 && category != 11 && category != 15 ) || category == 2 || category == 3 :" + cat); }
                            }
                        }
                        else
                        {
                            // Reached when this address has no cached answer, i.e. its lookup
                            // failed; the recipient is then treated as insecure.
                            Logger.Log("recipientCategory() - No access to webservice");
                            email.UserProperties[emailUserProperty_Insecure].Value += displayName + ",";
                        }
                    }
                    else
                    {
                        Logger.Log("recipientCategory() - E-mail not valid");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the whole loop, so the remaining recipients are left
                // unclassified; the log names the line of the throwing frame.
                StackTrace st = new StackTrace(ex, true);
                Logger.Log(String.Format("recipientCategory() - ({0}) : {1}", st.GetFrame(0).GetFileLineNumber(), ex.ToString()));
            }
        }
        /// <summary>
        /// With Config.NoLocalCertificate on and a positive category, only a last digit of 1 or 4
        /// survives, reduced to that digit; e.g. 14 becomes 4, 21 becomes 1, 12 or 5 become 0. The
        /// change is logged even when the value is unchanged, as with 4.
        /// </summary>
        private int CheckForNoLocalCertificate(int category)
        {
            int oldCategory = category;
            if (Config.NoLocalCertificate && category > 0)
            {
                var cat = category % 10;
                switch (cat)
                    { 
                        case 1 :
                        case 4 :
                            category = cat;
                            break;
                        default:
                            category = 0;
                            break; 
                    }
                Logger.Log (string.Format ("E-mail category changed from {0} to {1} due to NoLocalCertificate = {2}",oldCategory,category, Config.NoLocalCertificate));
            }
            return category; 
        }
        /// <summary>
        /// Addresses starting with "/" are taken to be non-SMTP and are replaced by the
        /// PR_SMTP_ADDRESS property read from the recipient's AddressEntry; any other address is
        /// returned lowercased as is.
        /// </summary>
        public string GetPrimarySMTPAddress(Outlook.Recipient recip)
        {
            var SMTPAddress = recip.AddressEntry.Address;
            const int PR_SMTP_ADDRESS             = 0x39FE001E;
            if(Config.ExtraLogging)
            {
                Logger.Log ("GetPrimarySMTPAddress() - Start: " + SMTPAddress);
            }
            try
            {
                if (SMTPAddress.StartsWith("/"))
                {
                    var objUtil = new Redemption.MAPIUtils();
                    try
                    {
                        SMTPAddress = objUtil.HrGetOneProp(recip.AddressEntry, PR_SMTP_ADDRESS);
                    }
                    finally
                    {
                        // Cleanup runs even when the property read throws, so the MAPIUtils
                        // session is released before the outer catch logs.
                        objUtil.Cleanup();
                    }
                }
            }
            catch (Exception e)
            {
                // On failure SMTPAddress keeps the original value, which is then returned
                // lowercased.
                Logger.LogException(
                    "GetPrimarySMTPAddress()" + Environment.NewLine + "SMTPAddress:" + SMTPAddress + Environment.NewLine + "Redemption.dll not registered.",
                    e);
            }
            if(Config.ExtraLogging)
            {
                Logger.Log ("GetPrimarySMTPAddress() - End: " + SMTPAddress);
            }
            return SMTPAddress.ToLower();
        }
        /// <summary>
        /// Differs from GetPrimarySMTPAddress by lowercasing first and by resolving the entry
        /// afresh from the recipient's EntryID before reading the property.
        /// </summary>
        public string GetSMTPAddressForRecipients(Outlook.Recipient recip)
        {
            var SMTPAddress = recip.AddressEntry.Address.ToLower();
            const int PR_SMTP_ADDRESS             = 0x39FE001E;
            if(Config.ExtraLogging)
            {
                Logger.Log ("GetSMTPAddressForRecipients() - Start: " + SMTPAddress );
            }
            try
            {
                if (SMTPAddress.StartsWith("/"))
                {
                    var objUtil = new Redemption.MAPIUtils();
                    try
                    {
                        var objEntry = objUtil.GetAddressEntryFromID(recip.EntryID);
                        SMTPAddress = objUtil.HrGetOneProp(objEntry, PR_SMTP_ADDRESS);
                    }
                    finally
                    {
                        objUtil.Cleanup();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException("GetSMTPAddressForRecipients()", e);
            }
            if(Config.ExtraLogging)
            {
                Logger.Log ("GetSMTPAddressForRecipients() - End: " + SMTPAddress);
            }
            return SMTPAddress.ToLower();
        }
        /// <summary>
        /// Builds the metadata XML by concatenation: each optional element appears only when its
        /// field is not "", while AfsendelseModtager is always written, possibly empty. The result
        /// is false on every path; failures surface through the log and a message box.
        /// </summary>
        public bool attachDKAL(Outlook.MailItem email, DKAL dkal, int cvrcprIndexPos = 0)
        {
        	string dkalString =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
            "<EpostAfsendelseMetadata xmlns:adir=\"urn:oio:adir:dagpenge:2009.07.01\" xmlns=\"urn:oio:dkal:1.0.0\">\n" +
            (dkal.SystemIdentifikator != "" ? "  <SystemIdentifikator>" + SecurityElement.Escape(dkal.SystemIdentifikator) + "</SystemIdentifikator>\n" : "") +
            (dkal.MeddelelseIdentifikator != "" ? "  <MeddelelseIdentifikator>" + SecurityElement.Escape(dkal.MeddelelseIdentifikator) + "</MeddelelseIdentifikator>\n" : "") +
            "  <AfsendelseModtager>\n" +
            (dkal.AfsendelseModtagerCPR != "" ? createCVRCPRnummerIndikator(dkal.AfsendelseModtagerCPR, "CPR", cvrcprIndexPos) : "") +
            (dkal.AfsendelseModtagerCVR != "" ? createCVRCPRnummerIndikator(dkal.AfsendelseModtagerCVR, "CVR", cvrcprIndexPos) : "") +
            "  </AfsendelseModtager>\n" +
            (dkal.MeddelelseIndholdstypeIdentifikator != "" ? "  <MeddelelseIndholdstypeIdentifikator>" + SecurityElement.Escape(dkal.MeddelelseIndholdstypeIdentifikator) + "</MeddelelseIndholdstypeIdentifikator>\n" : "") +
            (dkal.MeddelelseSvarTypeNavn != "" ? "  <MeddelelseSvarTypeNavn>" + SecurityElement.Escape(dkal.MeddelelseSvarTypeNavn) + "</MeddelelseSvarTypeNavn>\n" : "") +
            (dkal.MeddelelseSvarPostkasseIdentifikator != "" ? "  <MeddelelseSvarPostkasseIdentifikator>" + SecurityElement.Escape(dkal.MeddelelseSvarPostkasseIdentifikator) + "</MeddelelseSvarPostkasseIdentifikator>\n" : "") +
            (dkal.MeddelelseSvarEmneIdentifikator != "" ? "  <MeddelelseSvarEmneIdentifikator>" + SecurityElement.Escape(dkal.MeddelelseSvarEmneIdentifikator) + "</MeddelelseSvarEmneIdentifikator>\n" : "") +
            (dkal.MeddelelseTraadIdentifikator != "" ? "  <MeddelelseTraadIdentifikator>" + SecurityElement.Escape(dkal.MeddelelseTraadIdentifikator) + "</MeddelelseTraadIdentifikator>\n" : "") +
            (dkal.MeddelelseTidsfristDato != "" ? "  <MeddelelseTidsfristDato>" + SecurityElement.Escape(dkal.MeddelelseTidsfristDato) + "</MeddelelseTidsfristDato>\n" : "") +
            (dkal.MeddelelseTidsfristTekst != "" ? "  <MeddelelseTidsfristTekst>" + SecurityElement.Escape(dkal.MeddelelseTidsfristTekst) + "</MeddelelseTidsfristTekst>\n" : "") +
            (dkal.MeddelelseFESDmetadata != "" ? "  <MeddelelseFESDmetadata>\n<FESDsagIdentifikator>" + SecurityElement.Escape(dkal.MeddelelseFESDmetadata) + "</FESDsagIdentifikator>\n</MeddelelseFESDmetadata>\n" : "") +
            (dkal.BilagSamling != "" ? "  <VedhaeftningSamling>\n<Vedhaeftning>\n<BilagIdentifikator>" + SecurityElement.Escape(dkal.BilagSamling) + "</BilagIdentifikator>\n</Vedhaeftning>\n</VedhaeftningSamling>\n" : "") +
            "</EpostAfsendelseMetadata>";

            // A fixed file name in the temp folder, so each call overwrites the previous file.
            string dkalFile = Path.GetTempPath() + attachedFileDkalMetadata;

            if (File.Exists(dkalFile))
            {
                try
                {
                    // A failed delete is ignored; WriteAllText below overwrites the file anyway or
                    // throws to the caller.
                    File.Delete(dkalFile);
                }
                catch (Exception) { }
            }
            // Encoding.UTF8 writes a byte-order mark before the XML declaration.
            File.WriteAllText(dkalFile, dkalString, Encoding.UTF8);

            try
            {
                // Removing first keeps only one metadata attachment of this name on the item.
                RemoveEmailAttachment(email, attachedFileDkalMetadata); // remove an old one before adding
            }
            catch (Exception e)
            {
                Logger.LogException("attachDKAL() - Error removing attachment ", e);
            }
            
            try
            {
                // Position 1 places the file first among the attachments, and the last argument
                // sets its display name to the fixed file name.
                email.Attachments.Add(dkalFile, Outlook.OlAttachmentType.olByValue, 1, attachedFileDkalMetadata);
            }
            catch (Exception e)
            {
                Logger.LogException("attachDKAL()", e);
                MessageBox.Show(String.Format(GetLocalText("1065"), attachedFileDkalMetadata) + Environment.NewLine + Environment.NewLine + GetLocalText("1066") + Environment.NewLine + Environment.NewLine + GetLocalText("1009"), application_name, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return false;
        }
        /// <summary>
        /// Picks the entry at cvrcprIndexPos from a ";"-separated list, e.g. "111;222" with 1 gives
        /// "222". An index past the end gives an empty element; a negative index throws and is
        /// caught, giving "". Any cvrcpr other than "CPR" yields a CVR element.
        /// </summary>
        private string createCVRCPRnummerIndikator(string cvrcprnummer, string cvrcpr, int cvrcprIndexPos)
        {
            
            string cvrcprNummerIndikator = "";
            string cvrcprnummerValue = "";
            
            string[] cvrcprnummerArray = cvrcprnummer.Split(new char[] {';'});
            try
            {
                if (cvrcprIndexPos < cvrcprnummerArray.Length)
                {
                    cvrcprnummerValue = cvrcprnummerArray[cvrcprIndexPos];
                }
                if (cvrcpr == "CPR")
                {
                    cvrcprNummerIndikator = cvrcprNummerIndikator + "    <CPRnummerIdentifikator xmlns=\"urn:oio:adir:dagpenge:2009.07.01\">" + cvrcprnummerValue + "</CPRnummerIdentifikator>\n";
                }
                else
                {
                
                    cvrcprNummerIndikator = cvrcprNummerIndikator + "    <CVRnummerIdentifikator xmlns=\"urn:oio:adir:dagpenge:2009.07.01\">" + cvrcprnummerValue + "</CVRnummerIdentifikator>\n";
                }
            }
            catch {}


        	return cvrcprNummerIndikator;
        }
        /// <summary>
        /// One ProductionUnitIdentifier per ";"-separated piece, empty pieces included, so "1;2;"
        /// gives three elements, the last empty. Returns true once attached, false after logging
        /// and a message box.
        /// </summary>
        public bool attachPnummer(Outlook.MailItem email, string pNumre)
        {
            try
            {
                string[] pArray = pNumre.Split(new char[] { ';' });
                var attention      = Path.GetTempPath() + attachedFileAttention;
                string attentionString = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<AttentionFormat>\n<AttentionFelter>\n";
                foreach(string p in pArray)
                {
                    attentionString += String.Format("<ProductionUnitIdentifier>{0}</ProductionUnitIdentifier>\n", p);
                }
                attentionString += "</AttentionFelter>\n</AttentionFormat>";

                File.WriteAllText(attention, attentionString, Encoding.UTF8);

                // Same remove-then-add order as attachDKAL, so repeated calls leave a single
                // attachment.
                RemoveEmailAttachment(email, attachedFileAttention); // remove one before adding
                email.Attachments.Add(attention, Outlook.OlAttachmentType.olByValue, 1, attachedFileAttention);
            }
            catch (Exception e)
            {
                Logger.LogException("attachPnummer()", e);
                MessageBox.Show(String.Format(GetLocalText("1065"), attachedFileAttention) + Environment.NewLine + Environment.NewLine + GetLocalText("1066") + Environment.NewLine + Environment.NewLine + GetLocalText("1009"), application_name, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }
        public void RemoveEmailAttachment(Outlook.MailItem email, string removeAttachment)
        {
            try
            {
                foreach (Outlook.Attachment att in email.Attachments)
                {
                    // File names are compared ignoring case, so every attachment with that name is
                    // deleted.
                    if (string.Equals(att.FileName, removeAttachment, StringComparison.OrdinalIgnoreCase))
                    {
                        att.Delete();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException("RemoveEmailAttachment()", e);
            }
        }
        public static string ExtractEmailAddress(string email)
        {
            if (email.Contains("<"))
                return email.Substring(email.IndexOf("<") + 1, email.IndexOf(">") - 1 - email.IndexOf("<")).ToString().Trim();
            else if (email.Contains("("))
                return email.Substring(email.IndexOf("(") + 1, email.IndexOf(")") - 1 - email.IndexOf("(")).ToString().Trim();
            else
                return email;
        }
        /// <summary>
        /// The counterpart of ExtractEmailAddress: the trimmed text before the first "&lt;" or "(",
        /// e.g. "Ann Berg"; with neither, the whole input.
        /// </summary>
        private static string ExtractEmailName(string email)
        {
            if (email.Contains("<"))
                return email.Substring(0, email.IndexOf("<")).ToString().Trim();
            else if (email.Contains("("))
                return email.Substring(0, email.IndexOf("(")).ToString().Trim();
            else
                return email;
        }
        /// <summary>
        /// Values are stored as strings under registryPath in HKEY_CURRENT_USER; CreateSubKey
        /// creates the key when absent.
        /// </summary>
        public void SaveToRegistry(string regKeyText, string regKeyValue)
        {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(registryPath))
                key.SetValue(regKeyText, regKeyValue);
        }
        public string ReadFromRegistry(string regKeyText)
        {
            // Reading also creates the key if it is missing, and a missing value yields "".
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(registryPath))
                return key.GetValue(regKeyText, "")
                    .ToString();
        }
    }
}
