/*
 * Handles Outlook's send event and sends each outgoing mail item along one of two paths. When the
 * single recipient is the configured e-Boks address, the handler reads the sender key from the
 * registry and checks the attachment size. If the DKAL lists several CPR or CVR numbers, it also
 * sends one extra copy per further number from the Outbox, then puts a key prefix on the
 * original's subject and lets Outlook send it. Otherwise, for items where UnRead and personalData
 * are both true, it splits the mail with GenerateSeparateEmail into per-group copies (tunnel,
 * secure, encrypted, TLS, insecure). SendDialog asks for the encryption key and for what to do
 * with insecure recipients. SendSeparateEmail sends the copies, the original is deleted if every
 * copy went, and Outlook's own send is cancelled. The shared field selectedFpkKey carries the
 * chosen key into the subject prefix, and ResetUserProperties and UpdateMenuAll run at the end
 * unless the handler returned early.
 */
using AddinExpress.MSO;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using SikkerMail.Properties;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;

namespace SikkerMail
{
    public partial class AddinModule : ADXAddinModule
    {
        #region outlookEvents

        /// <summary>
        /// Setting e.Cancel to true stops Outlook from sending the item it passed in. The e-Boks
        /// path leaves it false on success, so the prefixed original goes out as usual. The split
        /// path always sets it, because only the generated copies may leave.
        /// </summary>
        private void adxOutlookEvents_ItemSend(Object sender, ADXOlItemSendEventArgs e)
        {
            // Stays true unless the user cancels the key dialog or no key is configured, and only
            // then is the encrypted copy skipped and the whole send cancelled.
            bool encryptedOkToSend = true;
            // Ends true when an insecure copy is to be generated; set false when the user or the
            // settings choose to drop the insecure recipients instead.
            bool sendUnsecure = true;
            // True when insecure recipients go through SafePortal; their copy then gets the
            // SafePortal header.
            bool useSafePortal = false;
            // Counts recipients taken off the original during removal; a value above zero,
            // together with AlwaysRemoveUnsecureRecipients, shows the removal notice at the end.
            int listCounter = 0;
            // Stays empty unless removal was chosen; it then holds the whole insecure list, which
            // the notice at the end shows and logs.
            string removedRecipients = string.Empty;
            // Comma-separated names of insecure recipients, read from the user property and, when
            // TLS does not count as secure, extended with the TLS names.
            string unsecureList = string.Empty;
            // Text of the encrypted-recipient property, handed to SendDialog so the user sees who
            // the key is for.
            string EncryptedListForClient = string.Empty;

            try
            {
                if (e.Item is MailItem)
                {
                    MailItem mailItem = (MailItem)e.Item;
                    if (mailItem != null)
                    {
                        // recipientCategory runs before the path is chosen, so it also runs for
                        // e-Boks mail, but only when UnRead and personalData are both true.
                        if (mailItem.UnRead == true && personalData == true)
                        {
                            recipientCategory(mailItem);
                        }

                        // Stays empty unless the property exists and holds non-blank text; it is
                        // later put in front of the subjects of the copies and the original.
                        string customSubject = "";
                        if (mailItem.UserProperties[emailUserProperty_CustomSubject] != null)
                        {
                            if (!string.IsNullOrWhiteSpace(mailItem.UserProperties[emailUserProperty_CustomSubject].Value.ToString()))
                                customSubject = mailItem.UserProperties[emailUserProperty_CustomSubject].Value.ToString();
                        }

                        // Recipients is a 1-based COM collection; the Count == 1 test comes first,
                        // so Recipients[1] is only read when it exists.
                        if ((mailItem.Recipients.Count == 1) && (mailItem.Recipients[1].Name == Config.EboksEmail))
                        {

                            if (dkal != null)
                            {
                                // The registry value becomes the shared selectedFpkKey, which the
                                // subject prefix uses below; an empty value means no key is
                                // configured and the send is cancelled.
                                selectedFpkKey = ReadFromRegistry("AfsenderSystemEBoks");
                                if (selectedFpkKey != string.Empty)
                                {
                                    string[] recplist = null;

                                    string file = mailItem.Subject;

                                    // CPR numbers take precedence; the CVR list is only used when
                                    // the CPR text is empty. Entries are separated by ';', so
                                    // "111;222" gives two recipients and takes the multi-copy
                                    // branch.
                                    if (dkal.AfsendelseModtagerCPR != string.Empty)
                                    {
                                        recplist = dkal.AfsendelseModtagerCPR.Split(';');
                                    }
                                    else
                                    {
                                        recplist = dkal.AfsendelseModtagerCVR.Split(';');
                                    }

                                    // With one entry (also when the text has no ';') only the
                                    // original is prefixed and sent; with more, one copy is made
                                    // per extra entry.
                                    if (recplist.Length > 1)
                                    {
                                        // The current visibility of the four status controls is
                                        // saved so the finally block can put it back whatever
                                        // happens while the copies are built.
                                        bool lblWorkingBool = lblWorking.Visible;
                                        bool btnNoWSBool = btnNoWS.Visible;
                                        bool btnNotConnectedBool = btnNotConnected.Visible;
                                        bool lblBlankBool = lblBlank.Visible;

                                        try
                                        {
                                            lblWorking.Visible = false;
                                            btnNoWS.Visible = false;
                                            btnNotConnected.Visible = false;
                                            lblBlank.Visible = false;

                                            // The limit 10485760 is 10 × 1024 × 1024; only a total
                                            // strictly above it is refused, so a total equal to
                                            // the limit passes.
                                            if (CheckEboksAttachmentSize(ref mailItem) > 10485760.0)
                                            {
                                                Logger.Log("adxOutlookEvents_ItemSend() - (E-Boks) Attachment size limit exceeded");
                                                MessageBox.Show(string.Format(GetLocalText("2049"), Environment.NewLine), application_name,
                                                                                  MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                                e.Cancel = true;
                                            }
                                            else
                                            {
                                                lblSending.Visible = true;
                                                // Blocks the calling thread for one second after
                                                // lblSending is shown and before any copy is made.
                                                System.Threading.Thread.Sleep(1000);
                                                int counter = 0;
                                                // Entry 0 is served by the original itself; with
                                                // three entries the loop makes copies for counters 1
                                                // and 2, so two extra mails are sent.
                                                foreach (string recp in recplist)
                                                {
                                                    // First (counter=0) recipient is already present in the email
                                                    // The remaining recipients are added in the following code
                                                    if (counter > 0)
                                                    {
                                                        // The Outbox is looked up again on each pass, and
                                                        // the new item is created in that folder.
                                                        MAPIFolder objOutboxFolder = OutlookApp.GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderOutbox);

                                                        // Items.Add(0) asks for a mail item, since 0 is
                                                        // olMailItem in OlItemType.
                                                        MailItem newEmail = (MailItem)(objOutboxFolder.Items.Add(0));
                                                        newEmail.Subject = mailItem.Subject.ToString();
                                                        newEmail.Body = mailItem.Body;

                                                        newEmail.HTMLBody = mailItem.HTMLBody;

                                                        // Attachments is 1-based, hence i runs from 1 to
                                                        // Count inclusive.
                                                        for (int i = 1; i <= mailItem.Attachments.Count; i++)
                                                        {
                                                            string currFileName = mailItem.Attachments[i].FileName;
                                                            // The DKAL metadata file is compared
                                                            // case-insensitively and left out, because
                                                            // attachDKAL below adds a new one for each copy.
                                                            if (currFileName.ToLower() != attachedFileDkalMetadata.ToLower() && currFileName != null && currFileName != String.Empty)
                                                            {
                                                                string attachedFile = "dummy.xyz";
                                                                try
                                                                {
                                                                    Attachment currentFile = mailItem.Attachments[i];
                                                                    // Only attachments stored by value are copied;
                                                                    // linked or embedded attachments are passed over
                                                                    // without a log entry.
                                                                    if (currentFile.Type == OlAttachmentType.olByValue)
                                                                    {
                                                                        // The attachment is saved to the temp folder under
                                                                        // its own file name, added to the copy from there
                                                                        // and then deleted.
                                                                        attachedFile = Path.Combine(Path.GetTempPath(), currentFile.FileName);
                                                                        currentFile.SaveAsFile(attachedFile);
                                                                        newEmail.Attachments.Add(attachedFile);
                                                                        if (Config.ExtraLogging == true) Logger.Log("File attached: " + attachedFile);
                                                                        File.Delete(attachedFile);
                                                                    }
                                                                }
                                                                catch (System.Exception ex)
                                                                {
                                                                    // A failing attachment is only logged, and only with
                                                                    // ExtraLogging; the copy is still sent without it.
                                                                    if (Config.ExtraLogging == true) Logger.LogException("File failed: " + currFileName, ex);
                                                                }
                                                            }
                                                        }

                                                        // The copy gets the prefix plus the original
                                                        // subject, which still has no prefix here; the
                                                        // original is prefixed only after the loop,
                                                        // otherwise the copies would carry the prefix twice.
                                                        newEmail.Subject = string.Format(encryption_String, encryption_Key, selectedFpkKey) + mailItem.Subject;
                                                        newEmail.Body = mailItem.Body;
                                                        // The copy goes to the same address as the original,
                                                        // that is the e-Boks address; which number it is for
                                                        // is left to the DKAL data attached next.
                                                        newEmail.Recipients.Add(mailItem.Recipients[1].Name);

                                                        // GenerateNewMeddelelseIdentifikator runs on dkal
                                                        // before each attachDKAL, so it is called once per
                                                        // copy; counter is the index of this entry in
                                                        // recplist.
                                                        dkal.GenerateNewMeddelelseIdentifikator(dkal);
                                                        attachDKAL(newEmail, dkal, counter);

                                                        newEmail.Send();
                                                        Logger.Log("e-Boks e-mail send: ( " + counter.ToString() + " )");
                                                    }
                                                    counter++;
                                                }
                                                // The original keeps entry 0 and, with e.Cancel
                                                // still false, is sent by Outlook after the handler
                                                // returns.
                                                mailItem.Subject = string.Format(encryption_String, encryption_Key, selectedFpkKey) + mailItem.Subject;
                                            }
                                        }
                                        catch (System.Exception ex)
                                        {
                                            // An error in any copy lands here, after earlier
                                            // copies may already have been sent.
                                            Logger.LogException("adxOutlookEvents_ItemSend() - Send to more than one eBoks recipient", ex);
                                            MessageBox.Show(GetLocalText("1032"), application_name,
                                                                                          MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                            // The original is kept back, since without its prefix
                                            // and after only some of the copies it must not go out.
                                            e.Cancel = true;
                                        }
                                        finally
                                        {
                                            // Visibility is restored on every path, also when an
                                            // exception was thrown.
                                            lblWorking.Visible = lblWorkingBool;
                                            btnNoWS.Visible = btnNoWSBool;
                                            btnNotConnected.Visible = btnNotConnectedBool;
                                            lblBlank.Visible = lblBlankBool;

                                            // lblSending is hidden on every path, although it was
                                            // only shown when the size check passed.
                                            lblSending.Visible = false;
                                            System.Threading.Thread.Sleep(100);
                                        }
                                    }
                                    else
                                    {
                                        // Same size check as the multi-recipient branch, but no
                                        // copies are made and the status controls are not touched.
                                        if (CheckEboksAttachmentSize(ref mailItem) > 10485760.0)
                                        {
                                            Logger.Log("adxOutlookEvents_ItemSend() - (E-Boks) Attachment size limit exceeded");
                                            MessageBox.Show(string.Format(GetLocalText("2049"), Environment.NewLine), application_name,
                                                                              MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                            e.Cancel = true;
                                        }
                                        else
                                        {
                                            // The prefix is built by formatting encryption_String
                                            // with encryption_Key and the key read from the
                                            // registry.
                                            mailItem.Subject = string.Format(encryption_String, encryption_Key, selectedFpkKey) + mailItem.Subject;
                                        }
                                    }
                                }

                                else //No Certificate key select on pc
                                {
                                    // Reached when the registry holds no sender key; the user is
                                    // told, and the mail is not sent.
                                    Logger.Log("adxOutlookEvents_ItemSend() - E-Boks. No certificate mailbox's was selected / available. It was not possible to send via e-Boks.");
                                    MessageBox.Show(GetLocalText("1033") + Environment.NewLine + GetLocalText("1009"), application_name,
                                                                                  MessageBoxButtons.OK, MessageBoxIcon.Stop);
                                    e.Cancel = true;
                                }
                            }
                            // Runs after every e-Boks send attempt, whether it was sent, refused
                            // or dkal was null.
                            EboksSelected(false);
                        }
                        else
                        {
                            // Only nessecary if the custom logic is to be applied to the mail selectet by the user
                            try
                            {
                                // Outside this condition nothing else is done: e.Cancel stays
                                // false and Outlook sends the mail unchanged.
                                if (mailItem.UnRead == true && personalData == true)
                                {
                                    MailItem tunnel_mailItem = null;
                                    MailItem secure_mailItem = null;
                                    MailItem encrypt_mailItem = null;
                                    MailItem tls_mailItem = null;
                                    MailItem insecure_mailItem = null;

                                    // The tunnel and secure copies are generated before any
                                    // dialog, so they exist even if a later dialog cancels the
                                    // send.
                                    GenerateSeparateEmail(e, ref mailItem, customSubject, emailUserProperty_Tunnel, ref tunnel_mailItem);
                                    GenerateSeparateEmail(e, ref mailItem, customSubject, emailUserProperty_SecureRecipient, ref secure_mailItem);

                                    try
                                    {
                                        // The encrypted group is only handled when its property
                                        // holds non-blank text; otherwise encrypt_mailItem stays
                                        // null.
                                        if (mailItem.UserProperties[emailUserProperty_Encrypted] != null &&
                                                    !string.IsNullOrWhiteSpace(mailItem.UserProperties[emailUserProperty_Encrypted].Value.ToString()))
                                        {
                                            EncryptedListForClient = mailItem.UserProperties[emailUserProperty_Encrypted].Value.ToString();
                                            if (EncryptedListForClient != string.Empty)
                                            {
                                                encryptedOkToSend = true;
                                                // selectedFpkKey is a shared field that the e-Boks
                                                // path also sets, so it is cleared here and filled
                                                // only from this send's registry value or dialog.
                                                selectedFpkKey = string.Empty;
                                                // With no configured keys there is nothing to
                                                // choose, so a warning is shown and the send is
                                                // cancelled, as when the key dialog is cancelled.
                                                if (Config.ListValues.Count > 0)
                                                {
                                                    // The last chosen key is read back from the registry
                                                    // under the name that GetLocalText("1029") returns.
                                                    selectedFpkKey = ReadFromRegistry(GetLocalText("1029"));

                                                    // With several keys the remembered key is passed to
                                                    // the dialog as well; with exactly one it is not. In
                                                    // both cases OK stores the choice for next time.
                                                    if (Config.ListValues.Count > 1)
                                                    {
                                                        SendDialog sendDialog = new SendDialog(Local_Language, EncryptedListForClient, Config.ListValues, selectedFpkKey);
                                                        if (sendDialog.ShowDialog() == DialogResult.OK)
                                                        {
                                                            selectedFpkKey = sendDialog.fpkKey;
                                                            SaveToRegistry(GetLocalText("1029"), selectedFpkKey);
                                                        }
                                                        else
                                                        {
                                                            // Cancelling the key dialog stops the whole send
                                                            // below, not just the encrypted copy.
                                                            encryptedOkToSend = false;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        SendDialog sendDialog = new SendDialog(Local_Language, EncryptedListForClient, Config.ListValues);
                                                        if (sendDialog.ShowDialog() == DialogResult.OK)
                                                        {
                                                            selectedFpkKey = sendDialog.fpkKey;
                                                            SaveToRegistry(GetLocalText("1029"), selectedFpkKey);
                                                        }
                                                        else
                                                        {
                                                            encryptedOkToSend = false;
                                                        }
                                                    }
                                                }

                                                else
                                                {
                                                    // With no keys configured a warning is shown, and
                                                    // encryptedOkToSend is set false so the send is
                                                    // cancelled.
                                                    MessageBox.Show(GetLocalText("1034"), GetLocalText("1035"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                                    encryptedOkToSend = false;
                                                }

                                                if (encryptedOkToSend == true)
                                                {
                                                    // The encrypted copy is only generated after a key
                                                    // was confirmed.
                                                    GenerateSeparateEmail(e, ref mailItem, customSubject, emailUserProperty_Encrypted, ref encrypt_mailItem);
                                                    if (selectedFpkKey != string.Empty)
                                                    {
                                                        // The prefix is only added when there is a key, in
                                                        // front of the custom subject. Without one, the
                                                        // encrypted copy goes out without the prefix.
                                                        encrypt_mailItem.Subject = string.Format(encryption_String, encryption_Key, selectedFpkKey) + customSubject + mailItem.Subject;
                                                    }
                                                }
                                                else
                                                {
                                                    //Exit if no key is selected and the user has chosen cancel
                                                    e.Cancel = true;
                                                    // This return and the other early returns in the
                                                    // handler also skip the ResetUserProperties and
                                                    // UpdateMenuAll calls at its end.
                                                    return;
                                                }
                                            }
                                        }
                                    }
                                    catch (System.Exception ex)
                                    {
                                        // Passing true lets the frame carry file and line data;
                                        // GetFileLineNumber gives 0 when no symbol file is loaded.
                                        // Errors in the encrypted step are only logged, and the
                                        // other groups are still sent.
                                        StackTrace trace = new StackTrace(ex, true);
                                        Logger.Log($"adxOutlookEvents_ItemSend() - Encrypted - ({trace.GetFrame(0).GetFileLineNumber()}) : {ex.ToString()}");
                                    }

                                    // With SendTlsAsSecure on, TLS recipients get their own copy
                                    // with a forced-TLS header; with it off they are merged into
                                    // the insecure list below.
                                    if (Config.SendTlsAsSecure == true)
                                    {
                                        GenerateSeparateEmail(e, ref mailItem, customSubject, emailUserProperty_Tls, ref tls_mailItem);
                                        if (tls_mailItem != null)
                                        {
                                            // Insert the forcedTLS header in the e-mail
                                            try
                                            {
                                                // Redemption's SafeMailItem wraps the copy;
                                                // GetIDsFromNames turns HEADER_GUID and the header
                                                // name into a property tag, which is then set to "1"
                                                // on the copy.
                                                Redemption.SafeMailItem safeItem = new Redemption.SafeMailItem();
                                                safeItem.Item = tls_mailItem;
                                                var headerID = safeItem.GetIDsFromNames(HEADER_GUID, TLS_EMAIL_HEADER);
                                                ((Redemption.ISafeMailItem)safeItem)[headerID] = "1";
                                                tls_mailItem = safeItem.Item;
                                                Logger.Log("ForcedTLS header added to e-mail");
                                            }
                                            catch (System.Exception ex)
                                            {
                                                // If the header cannot be set, the TLS copy is still
                                                // sent without it.
                                                Logger.LogException("Unable to set TLS header in e-mail", ex);
                                            }
                                        }
                                    }

                                    try
                                    {
                                        if (mailItem.UserProperties[emailUserProperty_Insecure] != null &&
                                                    !string.IsNullOrWhiteSpace(mailItem.UserProperties[emailUserProperty_Insecure].Value.ToString()))
                                        {
                                            unsecureList = mailItem.UserProperties[emailUserProperty_Insecure].Value.ToString();

                                            // Each TLS name not already in the list is added with
                                            // a trailing comma. Splitting "a,b," yields an empty
                                            // last item, and every string contains "", so that
                                            // item is never added.
                                            if (Config.SendTlsAsSecure == false)
                                            {
                                                string tlsList = mailItem.UserProperties[emailUserProperty_Tls].Value.ToString();
                                                foreach (var item in tlsList.Split(','))
                                                {
                                                    if (!unsecureList.Contains(item))
                                                    {
                                                        unsecureList += (item + ",");
                                                    }
                                                }
                                            }

                                            if (unsecureList != string.Empty)
                                            {
                                                sendUnsecure = true;
                                                bool listIsAllUnsecure = false;

                                                // The list is taken to cover every recipient when
                                                // Occurs with "," equals the recipient count, which
                                                // fits a list where every name ends with a comma, as
                                                // the merge above writes it.
                                                if (Occurs(unsecureList, ",") == mailItem.Recipients.Count)
                                                {
                                                    listIsAllUnsecure = true;
                                                }

                                                // When removal is not forced, the user decides.
                                                // SafePortal is offered only when safeportalOkToUse
                                                // is true and safeportalAskMe asks for a dialog;
                                                // cancelling any dialog cancels the send.
                                                if (Config.AlwaysRemoveUnsecureRecipients == false)
                                                {
                                                    if (safeportalOkToUse == true)
                                                    {
                                                        if (safeportalAskMe == true)
                                                        {
                                                            SendDialog sendDialog = new SendDialog(Local_Language, unsecureList, true, listIsAllUnsecure);
                                                            if (sendDialog.ShowDialog() == DialogResult.OK)
                                                            {
                                                                // selectionSafePortal 1 sends the insecure copy as
                                                                // it is, 2 drops the insecure recipients, and any
                                                                // other value sends them through SafePortal.
                                                                if (sendDialog.selectionSafePortal == 1)
                                                                {
                                                                    sendUnsecure = true;
                                                                }
                                                                else if (sendDialog.selectionSafePortal == 2)
                                                                {
                                                                    sendUnsecure = false;
                                                                    removedRecipients = unsecureList;
                                                                }
                                                                else
                                                                {
                                                                    sendUnsecure = false;
                                                                    useSafePortal = true;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                e.Cancel = true;
                                                                return;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // With SafePortal usable and no question wanted,
                                                            // insecure recipients go through SafePortal without
                                                            // a dialog.
                                                            sendUnsecure = true;
                                                            useSafePortal = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        SendDialog sendDialog = new SendDialog(Local_Language, unsecureList, false, listIsAllUnsecure);
                                                        if (sendDialog.ShowDialog() == DialogResult.OK)
                                                        {
                                                            // Without SafePortal only two choices remain:
                                                            // selectionUsikker 1 sends the insecure copy,
                                                            // anything else drops those recipients.
                                                            if (sendDialog.selectionUsikker == 1)
                                                            {
                                                                sendUnsecure = true;
                                                            }
                                                            else
                                                            {
                                                                sendUnsecure = false;
                                                                removedRecipients = unsecureList;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            e.Cancel = true;
                                                            return;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // When removal is forced but every recipient is
                                                    // insecure, removing them would leave no one, so the
                                                    // user is still asked.
                                                    if (listIsAllUnsecure == true)
                                                    {
                                                        SendDialog sendDialog = new SendDialog(Local_Language, unsecureList, safeportalAskMe, true);
                                                        if (sendDialog.ShowDialog() == DialogResult.OK)
                                                        {
                                                            // The dialog's SafePortal answer is only used when
                                                            // SafePortal is both usable and meant to be asked;
                                                            // otherwise its selectionUsikker answer decides.
                                                            if (safeportalOkToUse == true && safeportalAskMe == true)
                                                            {
                                                                if (sendDialog.selectionSafePortal == 1)
                                                                {
                                                                    sendUnsecure = true;
                                                                }
                                                                else if (sendDialog.selectionSafePortal == 2)
                                                                {
                                                                    sendUnsecure = false;
                                                                    removedRecipients = unsecureList;
                                                                }
                                                                else
                                                                {
                                                                    sendUnsecure = false;
                                                                    useSafePortal = true;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if (sendDialog.selectionUsikker == 1)
                                                                {
                                                                    sendUnsecure = true;
                                                                    listCounter = 0;
                                                                }
                                                                else
                                                                {
                                                                    sendUnsecure = false;
                                                                    removedRecipients = unsecureList;
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            e.Cancel = true;
                                                            return;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // When removal is forced and some recipients are
                                                        // secure, the user is asked only if SafePortal is
                                                        // usable; otherwise the insecure ones are dropped
                                                        // silently below.
                                                        if (safeportalOkToUse == true)
                                                        {
                                                            SendDialog sendDialog = new SendDialog(Local_Language, unsecureList, safeportalAskMe, false);
                                                            if (sendDialog.ShowDialog() == DialogResult.OK)
                                                            {
                                                                if (safeportalAskMe == true)
                                                                {
                                                                    if (sendDialog.selectionSafePortal == 1)
                                                                    {
                                                                        sendUnsecure = true;
                                                                    }
                                                                    else if (sendDialog.selectionSafePortal == 2)
                                                                    {
                                                                        sendUnsecure = false;
                                                                        removedRecipients = unsecureList;
                                                                    }
                                                                    else
                                                                    {
                                                                        sendUnsecure = false;
                                                                        useSafePortal = true;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    if (sendDialog.selectionUsikker == 1)
                                                                    {
                                                                        sendUnsecure = true;
                                                                    }
                                                                    else
                                                                    {
                                                                        sendUnsecure = false;
                                                                        removedRecipients = unsecureList;
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                e.Cancel = true;
                                                                return;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Silent removal: removedRecipients is set so the
                                                            // branch below takes the recipients off the
                                                            // original.
                                                            sendUnsecure = false;
                                                            removedRecipients = unsecureList;
                                                        }
                                                    }
                                                }

                                                if (sendUnsecure == true || useSafePortal == true)
                                                {
                                                    // The insecure copy is generated for a plain
                                                    // insecure send and for SafePortal; the SafePortal
                                                    // header is only added in the second case.
                                                    GenerateSeparateEmail(e, ref mailItem, customSubject, emailUserProperty_Insecure, ref insecure_mailItem);
                                                    if (useSafePortal == true)
                                                    {
                                                        sendUnsecure = true;
                                                        // Insert the SafePortal header in the e-mail
                                                        if (insecure_mailItem != null)
                                                        {
                                                            try
                                                            {
                                                                Redemption.SafeMailItem safeItem = new Redemption.SafeMailItem();
                                                                safeItem.Item = insecure_mailItem;
                                                                // Same named-property step as for TLS, here with
                                                                // SAFEPORTAL_EMAIL_HEADER; if it fails, the copy
                                                                // still goes without the header.
                                                                var headerID = safeItem.GetIDsFromNames(HEADER_GUID, SAFEPORTAL_EMAIL_HEADER);
                                                                ((Redemption.ISafeMailItem)safeItem)[headerID] = "1";
                                                                insecure_mailItem = safeItem.Item;
                                                                Logger.Log("SafePortal header added to e-mail");
                                                            }
                                                            catch (System.Exception ex)
                                                            {
                                                                Logger.LogException("Unable to set SafePortal header in e-mail", ex);
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // Removal takes insecure names off the original
                                                    // itself; the else branch cancels the send and
                                                    // returns.
                                                    if (Config.AlwaysRemoveUnsecureRecipients == true || removedRecipients != string.Empty)
                                                    {
                                                        listCounter = 0;
                                                        if (mailItem.UserProperties[emailUserProperty_Insecure] != null)
                                                        {
                                                            // Going from the last index down keeps the unvisited
                                                            // indices valid while Remove shifts the later
                                                            // entries. A recipient matches when its trimmed name
                                                            // occurs anywhere in the list text, so "Ann" also
                                                            // matches "Anna Berg,".
                                                            for (int i = mailItem.Recipients.Count; i >= 1; --i)
                                                            {
                                                                if (unsecureList.Contains(mailItem.Recipients[i].Name.ToString().Trim()))
                                                                {
                                                                    listCounter++;
                                                                    mailItem.Recipients.Remove(i);
                                                                }
                                                            }
                                                            // ResolveAll is called again after the removals, and
                                                            // the list property is emptied so later steps on the
                                                            // original see no insecure recipients.
                                                            mailItem.Recipients.ResolveAll();
                                                            mailItem.UserProperties[emailUserProperty_Insecure].Value = "";
                                                            Logger.Log("Recipients removed by user: " + unsecureList);
                                                        }

                                                        if (Config.SendTlsAsSecure == false)
                                                        {
                                                            if (mailItem.UserProperties[emailUserProperty_Tls] != null)
                                                            {
                                                                // The same unsecureList is matched again, since with
                                                                // SendTlsAsSecure off the TLS names were merged into
                                                                // it, and the TLS property is then emptied too.
                                                                for (int i = mailItem.Recipients.Count; i >= 1; --i)
                                                                {
                                                                    if (unsecureList.Contains(mailItem.Recipients[i].Name.ToString().Trim()))
                                                                    {
                                                                        listCounter++;
                                                                        mailItem.Recipients.Remove(i);
                                                                    }
                                                                }
                                                                mailItem.Recipients.ResolveAll();
                                                                mailItem.UserProperties[emailUserProperty_Tls].Value = "";
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        e.Cancel = true;
                                                        return;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (System.Exception ex)
                                    {
                                        StackTrace trace = new StackTrace(ex, true);
                                        Logger.Log($"adxOutlookEvents_ItemSend() - Insecure list - ({trace.GetFrame(0).GetFileLineNumber()}) : {ex.ToString()}");
                                    }

                                    // Create recipient data
                                    CreateRecipientFiles();

                                    // Send the separate emails
                                    // Subject - Send only if none of the sendings fail !
                                    bool status = true;
                                    // The copies are sent in a fixed order: tunnel, secure,
                                    // encrypted, TLS, insecure. A copy is null when its group was
                                    // not generated, and status is shared by ref across the five
                                    // calls.
                                    SendSeparateEmail(mailItem, tunnel_mailItem, emailUserProperty_Tunnel, ref status);
                                    SendSeparateEmail(mailItem, secure_mailItem, emailUserProperty_SecureRecipient, ref status);
                                    SendSeparateEmail(mailItem, encrypt_mailItem, emailUserProperty_Encrypted, ref status);
                                    SendSeparateEmail(mailItem, tls_mailItem, emailUserProperty_Tls, ref status);
                                    SendSeparateEmail(mailItem, insecure_mailItem, emailUserProperty_Insecure, ref status);

                                    // The original only gets the custom subject after all copies
                                    // are sent.
                                    mailItem.Subject = customSubject + mailItem.Subject;

                                    // Reset all USerProperties in mail
                                    CleanupUserProperties(mailItem);

                                    try
                                    {
                                        string dummy = mailItem.Subject;
                                        if (status == true)
                                        {
                                            // The original is deleted only when status is still
                                            // true; otherwise it stays in its folder, while the
                                            // copies already sent cannot be recalled.
                                            mailItem.Delete();
                                        }
                                        OutlookFolderCleanUp();
                                    }
                                    catch (System.Exception ex)
                                    {
                                        Logger.LogException("adxOutlookEvents_ItemSend() - Delete e-mail", ex);
                                    }

                                    // Set on every path that reaches here, so Outlook never sends
                                    // the original; only the split copies leave.
                                    e.Cancel = true;
                                    // The notice appears only when removal is forced and at least
                                    // one recipient was taken off the original.
                                    if (Config.AlwaysRemoveUnsecureRecipients == true && listCounter > 0)
                                    {
                                        MyMessagebox messagebox = new MyMessagebox(Local_Language, removedRecipients, outlookVersion);
                                        messagebox.ShowDialog();
                                        Logger.Log("Recipients removed : " + removedRecipients);
                                    }
                                }
                            }
                            catch (System.Exception ex)
                            {
                                // An error anywhere in the split path that is not caught by an
                                // inner handler ends here.
                                StackTrace trace = new StackTrace(ex, true);
                                Logger.Log($"adxOutlookEvents_ItemSend() - Normal e-mail - ({trace.GetFrame(0).GetFileLineNumber()}) : {ex.ToString()}");
                                // Some copies may have gone out already, so the unsplit
                                // original is kept back, and the user is told it was not sent.
                                MessageBox.Show(GetLocalText("1037"), application_name,
                                                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                e.Cancel = true;
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                StackTrace trace = new StackTrace(ex, true);
                // Unlike the inner handlers, this one leaves e.Cancel as it was, so whether
                // Outlook still sends depends on what was set before the exception.
                Logger.Log($"adxOutlookEvents_ItemSend - ({trace.GetFrame(0).GetFileLineNumber()}) : {ex.ToString()}");
                MessageBox.Show(GetLocalText("1037"), application_name,
                                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            try
            {
                // Runs after both paths unless an early return left the handler; any exception
                // here is swallowed by the empty catch.
                ResetUserProperties(true);
                UpdateMenuAll();
            }
            catch { }
        }
        #endregion
    }
}
