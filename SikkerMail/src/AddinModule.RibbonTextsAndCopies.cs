/*
 * Handles the ribbon side of an Outlook add-in: it sets menu texts and click handlers, loads
 * localized strings, clears custom properties on the current mail, and builds and sends separate
 * copies of a mail for recipient groups kept in user properties. All of these methods share fields
 * of the partial class: the current `email`, the `Local_Language` text table, `dkal`, and the
 * `defaultText_*` strings that the menus display. `LoadLocalText` must fill `Local_Language`
 * before `LocalizeText` or `GetLocalText` can return real texts. For each property,
 * `GenerateSeparateEmail` fills a copy through its `ref localEmail`, and `SendSeparateEmail` then
 * sends that copy and reports failure through `okToDeleteEmail`.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using AddinExpress.MSO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Diagnostics;
using System.IO;
using System.Configuration;
using Outlook = Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;

namespace SikkerMail
{
    public partial class AddinModule : ADXAddinModule
    {
        #region MenuCreate

        #region CheckEboksAttachmentSize
        /// <summary>
        /// Measures attachments by saving each by-value attachment to the temp folder under its own
        /// file name, adding the saved file's length in bytes, and deleting it again. Attachments
        /// of other types are not counted. Any attachment that fails to save or measure is skipped
        /// without a log entry. For example, two by-value attachments of 1000 and 2500 bytes return
        /// 3500.
        /// </summary>
        private static double CheckEboksAttachmentSize(ref Microsoft.Office.Interop.Outlook.MailItem email)
        {
            string TempPath = Path.GetTempPath();
            double AttachmentSize = 0;
            // Outlook's Attachments collection is 1-based, so the loop runs from 1 up to and
            // including Count.
            for (int i = 1; i <= email.Attachments.Count; i++)
            {
                Attachment att = email.Attachments[i];
                if (att.Type == OlAttachmentType.olByValue)
                {
                    try
                    {
                        string pathName = Path.Combine(TempPath, Path.GetFileName(att.FileName));
                        email.Attachments[i].SaveAsFile(pathName);
                        if (File.Exists(pathName))
                        {
                            FileInfo f = new FileInfo(pathName);
                            AttachmentSize += f.Length;
                            File.Delete(pathName);
                        }
                    }
                    catch
                    {

                    }
                }
            }
            return AttachmentSize;
        }
        #endregion

        #region Menu
        /// <summary>
        /// Refreshes all five menus from their current default texts and property keys. It passes
        /// null as the event argument because no ribbon create event is involved here. A failure in
        /// any one call skips the remaining menus and is logged.
        /// </summary>
        private void UpdateMenuAll()
        {
            try
            {
                updateMenu(mnuGreen, defaultText_Encrypted, emailUserProperty_Encrypted, null);
                updateMenu(mnuYellow, defaultText_Tls, emailUserProperty_Tls, null);
                updateMenu(mnuRed, defaultText_Insecure, emailUserProperty_Insecure, null);
                updateMenu(mnuTunnel, defaultText_Tunnel, emailUserProperty_Tunnel, null);
                updateMenu(mnuSecureRecipient, defaultText_SecureRecipient, emailUserProperty_SecureRecipient, null);
            }
            catch (Exception e)
            {
                Logger.LogException("UpdateMenuAll()", e);
            }
        }
        /// <summary>
        /// Blanks the values of the status properties on the current `email` instead of deleting
        /// them. The custom subject property is blanked only when `all` is true. Each property is
        /// looked up by name, so an exception at any step silently ends the method and leaves the
        /// later properties unchanged.
        /// </summary>
        private void ResetUserProperties(bool all)
        {
            try
            {
                // Nothing is touched when the mail has no user properties at all.
                if (email.UserProperties.Count > 0)
                {
                    if (all)
                    {
                        email.UserProperties[emailUserProperty_CustomSubject].Value = "";
                    }
                    email.UserProperties[emailUserProperty_SendSecure].Value = "";
                    email.UserProperties[emailUserProperty_Encrypted].Value = "";
                    email.UserProperties[emailUserProperty_Tls].Value = "";
                    email.UserProperties[emailUserProperty_Insecure].Value = "";
                    email.UserProperties[emailUserProperty_Tunnel].Value = "";
                    email.UserProperties[emailUserProperty_SecureRecipient].Value = "";
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Removes every user property from the current `email`. The count is taken before the
        /// loop, so the log records how many properties existed beforehand.
        /// </summary>
        private void DeleteUserProperties()
        {
            int count = email.UserProperties.Count;
            try
            {
                if (count > 0)
                {
                    // Removing from the highest 1-based index down to 1 keeps the indexes of the
                    // items not yet removed valid. A forward loop would skip every other item as
                    // the collection shrinks.
                    for (int i = count; i > 0; i--)
                    {
                        email.UserProperties.Remove(i);
                    }
                }
                Logger.Log("DeleteUserProperties(): " + count.ToString());
            }
            catch (Exception e)
            {
                Logger.LogException("DeleteUserProperties()", e);
            }
        }
        #endregion
        #endregion
        #region MenuOnClick

        /// <summary>
        /// Every press of the advanced checkbox only calls `ShowHideAdvanced`; the `pressed` value
        /// is not used here.
        /// </summary>
        private void chkAvanceret_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            ShowHideAdvanced();
        }

        #region chkSendSikkert_OnClick
        /// <summary>
        /// Stores the checkbox state in `personalData` and switches the red menu between the
        /// safe-portal text and the insecure text. The safe-portal text is used only when the box
        /// is pressed and `safeportalOkToUse` is true.
        /// </summary>
        private void chkSendSikkert_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            bool updateMenuRed = false;

            personalData = chkSendSikkert.Pressed;

            if (personalData && safeportalOkToUse)
            {
                // The menu, screen tip and super tip are rewritten only when the text actually
                // changes. This keeps repeated clicks from rebuilding the menu.
                if (defaultText_Insecure != text_SafePortal)
                {
                    updateMenuRed = true;
                    defaultText_Insecure = text_SafePortal;
                    mnuRed.ScreenTip = text_SafePortal;
                    mnuRed.SuperTip = supertip_Safeportal;
                }
            }
            else
            {
                if (defaultText_Insecure != text_Insecure)
                {
                    updateMenuRed = true;
                    defaultText_Insecure = text_Insecure;
                    mnuRed.ScreenTip = text_Insecure;
                    mnuRed.SuperTip = supertip_Insecure;
                }
            }
            if (updateMenuRed)
            {
                updateMenu(mnuRed, defaultText_Insecure, emailUserProperty_Insecure, null);
            }
        }
        #endregion

        #region btnEboks_OnClick
        /// <summary>
        /// Opens the `Eboks` dialog with the current language table and `dkal`, then reads `mydkal`
        /// back into `dkal` and passes it to `PostEBoksClick`.
        /// </summary>
        private void btnEboks_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            try
            {
                SikkerMail.Eboks rec = new SikkerMail.Eboks(Local_Language, dkal);
                // An error raised by the dialog is swallowed, so `dkal` is still read back and
                // `PostEBoksClick` still runs.
                try
                {
                    rec.ShowDialog();
                }
                catch
                {

                }
                dkal = rec.mydkal;
                rec.Dispose();
                PostEBoksClick( dkal);
            }
            catch (Exception e)
            {
                Logger.LogException("btnEboks_OnClick()", e);
            }

        }
        #endregion

        #region adxCommandBarBtnEBoks
        /// <summary>
        /// Does the same as `btnEboks_OnClick` for the command-bar button, but only when `useAddin`
        /// is set. Here a dialog error is not swallowed separately: it skips the read-back and
        /// `PostEBoksClick` and is logged.
        /// </summary>
        private void adxCommandBarBtnEBoks_Click(object sender)
        {
            if (useAddin)
            {
                try
                {
                    SikkerMail.Eboks rec = new SikkerMail.Eboks(Local_Language, dkal);
                    rec.ShowDialog();
                    dkal = rec.mydkal;
                    rec.Dispose();
                    PostEBoksClick( dkal);
                }
                catch (Exception e)
                {
                    Logger.LogException("adxCommandBarBtnEBoks_Click()", e);
                }
            }
            else
            {
                Logger.Log("adxCommandBarBtnEBoks_Click() - No config settings found");
            }
        }
        #endregion

        #region btnOkToSend_OnClick
        private void btnOkToSend_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            // The about dialog receives the language table and the Outlook version. The
            // command-bar variant below uses the parameterless constructor instead.
            SikkerMail.AboutSikkerMail aSecureMail = new AboutSikkerMail(Local_Language, outlookVersion);
            aSecureMail.ShowDialog();
        }
        #endregion

        #region adxCommandBarBtnSmily
        private void adxCommandBarBtnSmily_Click(object sender)
        {
            AboutSikkerMail aSecureMail = new AboutSikkerMail();
            aSecureMail.ShowDialog();
        }
        #endregion

        #region Updatemenus
        /// <summary>
        /// Each menu's OnCreate handler passes its own default text and user property key, together
        /// with the create event arguments, to the shared `updateMenu`.
        /// </summary>
        private void mnuRed_OnCreate(object sender, AddinExpress.MSO.ADXRibbonCreateMenuEventArgs e)
        {
            updateMenu(sender as AddinExpress.MSO.ADXRibbonMenu, defaultText_Insecure, emailUserProperty_Insecure, e);
        }

        private void mnuGreen_OnCreate(object sender, AddinExpress.MSO.ADXRibbonCreateMenuEventArgs e)
        {
            updateMenu(sender as AddinExpress.MSO.ADXRibbonMenu, defaultText_Encrypted, emailUserProperty_Encrypted, e);
        }

        private void mnuTunnel_OnCreate(object sender, AddinExpress.MSO.ADXRibbonCreateMenuEventArgs e)
        {
            updateMenu(sender as AddinExpress.MSO.ADXRibbonMenu, defaultText_Tunnel, emailUserProperty_Tunnel, e);
        }

        private void mnuSecureRecipient_OnCreate(object sender, AddinExpress.MSO.ADXRibbonCreateMenuEventArgs e)
        {
            updateMenu(sender as AddinExpress.MSO.ADXRibbonMenu, defaultText_SecureRecipient, emailUserProperty_SecureRecipient, e);
        }
        private void mnuYellow_OnCreate(object sender, AddinExpress.MSO.ADXRibbonCreateMenuEventArgs e)
        {
            updateMenu(sender as AddinExpress.MSO.ADXRibbonMenu, defaultText_Tls, emailUserProperty_Tls, e); ;
        }
        #endregion

        #endregion

        #region LocalizeText

        /// <summary>
        /// Copies the localized strings into fields and ribbon captions, looking each one up by key
        /// in `Local_Language`. A key with no entry shows as that key followed by " - n/a" rather
        /// than failing.
        /// </summary>
        private void LocalizeText()
        {
            try
            {
                application_name = GetLocalText("1000");
                stringOk = GetLocalText("1005").ToLower();
                // The green, tunnel, secure-recipient and yellow default texts get a space and the
                // lowercased "ok" string appended. The insecure text is left as looked up.
                defaultText_Encrypted = GetLocalText("1013") + " " + stringOk;
                defaultText_Tunnel = GetLocalText("1014") + " " + stringOk;
                defaultText_SecureRecipient = GetLocalText("1015") + " " + stringOk;
                defaultText_Tls = GetLocalText("1016") + " " + stringOk;
                defaultText_Insecure = GetLocalText("1017");
                // `defaultText_Insecure` and `text_Insecure` start out equal. This means the first
                // click on the send-securely checkbox changes the red menu only when it switches
                // to the safe-portal text.
                text_Insecure = GetLocalText("1017");
                supertip_Insecure = "";
                text_SafePortal = GetLocalText("1026");
                caption_SafePortal = GetLocalText("1027");
                supertip_Safeportal = GetLocalText("1028");
                // Replaces the placeholders in the current `tmpRecipient` with the looked-up text.
                // `SendSeparateEmail` later checks the result as a file path and attaches that
                // file.
                tmpRecipient = string.Format(tmpRecipient, GetLocalText("1019"));



                adxRibbonTabSikkerMail.Caption = GetLocalText("1000"); ;
                adxRibbonGroupSikkerMail.Caption = GetLocalText("1000"); ;

                chkSendSikkert.Caption = GetLocalText("1010"); ;
                lblWorking.Caption = GetLocalText("1011"); ;
                lblSending.Caption = GetLocalText("1012"); ;
                mnuGreen.Caption = GetLocalText("1013"); ;
                mnuTunnel.Caption = GetLocalText("1014"); ;
                mnuSecureRecipient.Caption = GetLocalText("1015"); ;
                mnuYellow.Caption = GetLocalText("1016"); ;
                mnuRed.Caption = GetLocalText("1017"); ;
                chkAvanceret.Caption = GetLocalText("1018"); ;
                btnNotConnected.Caption = GetLocalText("1029"); ;
            }
            catch (Exception e)
            {
                // The log entry includes the file line number of the exception's top stack frame,
                // when line information is available.
                StackTrace st = new StackTrace(e, true);
                Logger.Log(string.Format("LocalizeText() - ({0}) : {1}", st.GetFrame(0).GetFileLineNumber(), e.ToString()));
            }

        }
        #endregion


        #region LoadLocalText
        /// <summary>
        /// Rebuilds `Local_Language` from the appSettings section of
        /// `%programdata%\SecureMail\App.config`. It keeps only the keys that start with the
        /// current culture's three-letter ISO language name, and strips that name from each key.
        /// For example, with culture "dan" the entry "dan1000" is stored under "1000".
        /// </summary>
        public void LoadLocalText()
        {
            try
            {
                if (Local_Language != null)
                {
                    Local_Language.Clear();
                }
                
                // If the file or its appSettings section is missing, `localAppSetting` is null.
                // The loop then throws, and the exception is only logged.
                var localConfigFileName = Environment.ExpandEnvironmentVariables("%programdata%") + "\\SecureMail\\App.config";
                ExeConfigurationFileMap localFileMap = new ExeConfigurationFileMap { ExeConfigFilename = localConfigFileName };
                AppSettingsSection localAppSetting = ConfigurationManager.OpenMappedExeConfiguration(localFileMap, ConfigurationUserLevel.None).GetSection("appSettings") as AppSettingsSection;


                    foreach (KeyValueConfigurationElement configurationElement in localAppSetting.Settings)
                    {
                        if (configurationElement.Key.StartsWith(currentCulture.ThreeLetterISOLanguageName))
                        {
                            // `Replace` removes every occurrence of the language name in the key,
                            // not just the leading one.
                            Local_Language.Add(configurationElement.Key.Replace(currentCulture.ThreeLetterISOLanguageName, ""), configurationElement.Value);
                        }
                    }
                    // When no key matched the current culture, the table is filled from the "eng"
                    // keys instead, and the fallback is logged.
                    if (Local_Language == null || Local_Language.Count == 0)
                    {
                        string lang = "eng";
                        foreach (KeyValueConfigurationElement configurationElement in localAppSetting.Settings)
                        {
                            if (configurationElement.Key.StartsWith(lang))
                            {
                                Local_Language.Add(configurationElement.Key.Replace(lang, ""), configurationElement.Value);
                            }
                        }
                        Logger.Log("Language default: " + lang);
                    }
                    else
                    {
                        Logger.Log("Language: " + currentCulture.ThreeLetterISOLanguageName.ToString());
                    }

            }
            catch (Exception e)
            {
                StackTrace st = new StackTrace(e, true);
                Logger.Log(string.Format("LoadLocalText() - ({0}) : {1}", st.GetFrame(0).GetFileLineNumber(), e.ToString()));
            }

        }

        /// <summary>
        /// Returns the text stored under `text_Number`, or the number followed by " - n/a" when no
        /// entry exists. For example, a missing "1000" yields "1000 - n/a". If the lookup throws,
        /// the exception is logged and an empty string is returned.
        /// </summary>
        public string GetLocalText(string text_Number)
        {
            string retur = "";
            try
            {
                if (Local_Language.ContainsKey(text_Number.Trim()))
                {
                    retur = Local_Language[text_Number];
                }
                else
                {
                    retur = text_Number + " - n/a";
                }

            }
            catch (Exception e)
            {
                Logger.LogException("GetLocalText()", e);
            }
            return retur;
        }
        #endregion


        #region Outlook cleanup
        /// <summary>
        /// Removes every item from the default Outbox of the active explorer's session, working
        /// from the last 1-based index down so that the remaining indexes stay valid. A failure on
        /// one item is ignored and removal continues. Failing to reach the Outbox at all is also
        /// ignored.
        /// </summary>
        private void OutlookFolderCleanUp()
        {
            try
            {
                MAPIFolder outbox = this.OutlookApp.ActiveExplorer().Session.GetDefaultFolder(OlDefaultFolders.olFolderOutbox);
                // Sets the folder to show its total item count rather than its unread count.
                outbox.ShowItemCount = OlShowItemCount.olShowTotalItemCount;
                for (int i = outbox.Items.Count; i > 0; i--)
                {
                    try
                    {
                        outbox.Items.Remove(i);
                    }
                    catch
                    {

                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Deletes the seven status and subject user properties from the given mail where they
        /// exist. In contrast, `ResetUserProperties` only blanks their values. The first exception
        /// stops the remaining deletions and is logged.
        /// </summary>
        private void CleanupUserProperties(Outlook.MailItem email)
        {
            try
            {
                if (email.UserProperties[emailUserProperty_SendSecure] != null)
                {
                    email.UserProperties[emailUserProperty_SendSecure].Delete();
                }

                if (email.UserProperties[emailUserProperty_CustomSubject] != null)
                {
                    email.UserProperties[emailUserProperty_CustomSubject].Delete();
                }

                if (email.UserProperties[emailUserProperty_Tunnel] != null)
                {
                    email.UserProperties[emailUserProperty_Tunnel].Delete();
                }

                if (email.UserProperties[emailUserProperty_Encrypted] != null)
                {
                    email.UserProperties[emailUserProperty_Encrypted].Delete();
                }
                if (email.UserProperties[emailUserProperty_Tls] != null)
                {
                    email.UserProperties[emailUserProperty_Tls].Delete();
                }
                if (email.UserProperties[emailUserProperty_Insecure] != null)
                {
                    email.UserProperties[emailUserProperty_Insecure].Delete();
                }
                if (email.UserProperties[emailUserProperty_SecureRecipient] != null)
                {
                    email.UserProperties[emailUserProperty_SecureRecipient].Delete();
                }
            }
            catch (Exception e)
            {
                Logger.LogException("Application_ItemSend() - Cleanup", e);
            }
        }

        /// <summary>
        /// Send secure objects in separate emails
        /// </summary>
        /// <param name="localEmail"></param>
        /// <param name="emailUserProperty"></param>
        private void SendSeparateEmail(Outlook.MailItem email, Outlook.MailItem localEmail, string emailUserProperty, ref bool okToDeleteEmail)
        {
            try
            {
                if (localEmail != null)
                {
                    // The property value is the comma-separated list that `GenerateSeparateEmail`
                    // split to address this copy.
                    string recipients = email.UserProperties[emailUserProperty].Value.ToString();
                    // When the result of `Occurs` on that list differs from the original mail's
                    // recipient count, the `tmpRecipient` file is attached, but only if it exists
                    // on disk.
                    if (Occurs(recipients, ",") != email.Recipients.Count)
                    {
                        if (File.Exists(tmpRecipient))
                        {
                            localEmail.Attachments.Add(tmpRecipient, Type.Missing, Type.Missing, Type.Missing);
                        }
                    }
                    try
                    {
                        localEmail.Send();
                        Logger.Log(emailUserProperty + " - send");
                    }
                    catch (Exception e)
                    {
                        // On a failed send, `okToDeleteEmail` is set to false. This is the only
                        // way failure reaches the caller. The user sees text 1038 or text 1039,
                        // depending on whether `Occurs` returns 1, followed by the recipient list.
                        okToDeleteEmail = false;
                        if (Occurs(recipients, ",") == 1)
                        {
                            MessageBox.Show(GetLocalText("1038") + Environment.NewLine + Environment.NewLine + recipients, application_name, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            MessageBox.Show(GetLocalText("1039") + Environment.NewLine + Environment.NewLine + recipients, application_name, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        Logger.LogException("SendSeparateEmail() - e-mail not send. " + Environment.NewLine + "Property:" + emailUserProperty.ToString() + Environment.NewLine + "Recipients:" + recipients, e);
                    }
                }
                else
                {
                    // A null copy is only logged, and `okToDeleteEmail` is left as the caller set
                    // it.
                    Logger.Log("SendSeparateEmail() - localEmail == null:" + emailUserProperty.ToString());
                }
            }
            catch (Exception e1)
            {
                Logger.LogException("SendSeparateEmail() - Property:" + emailUserProperty, e1);
            }
        }

        /// <summary>
        /// Generate emails for each secure proporty
        /// </summary>
        /// <param name="e"></param>
        /// <param name="email"></param>
        /// <param name="subject"></param>
        /// <param name="emailUserProperty"></param>
        /// <param name="localEmail"></param>
        private void GenerateSeparateEmail(ADXOlItemSendEventArgs e, ref Outlook.MailItem email, string subject, string emailUserProperty, ref Outlook.MailItem localEmail)
        {
            try
            {
                string recipientTypes = "";
                // A copy is made only when the property exists and holds a non-blank value.
                // Otherwise `localEmail` is left as passed in.
                if (email.UserProperties[emailUserProperty] != null)
                {
                    if (!string.IsNullOrWhiteSpace(email.UserProperties[emailUserProperty].Value.ToString()))
                    {
                        string sendTo = email.UserProperties[emailUserProperty].Value.ToString();
                        if (sendTo != string.Empty)
                        {
                            // `MakeCopyOfEmail` fills `localEmail` from the item being sent. The
                            // copy is then given a subject prefix and the original body. `Body` is
                            // set before `HTMLBody`, so the HTML version is the one assigned last.
                            MakeCopyOfEmail(e.Item, ref email, ref localEmail);
                            try
                            {
                                if (localEmail != null)
                                {
                                    localEmail.Subject = subject + email.Subject;
                                    localEmail.Body = email.Body;
                                    localEmail.HTMLBody = email.HTMLBody;

                                    // The copy's recipients are cleared first, so that only the
                                    // addresses listed in this property receive it.
                                    RemoveRecipients(localEmail);
                                    string recips = "";
                                    // Duplicate and empty entries are skipped by searching the
                                    // already-built list for the whole entry, so an address
                                    // contained in an earlier one is still added.
                                    foreach (string addr in sendTo.Split(','))
                                    {
                                        if (addr != "" && ("," + recips).IndexOf("," + addr + ",") < 0)
                                        {
                                            recips = recips + addr + ",";
                                            // The returned number is appended as text only when
                                            // not already present, so "recipientTypes" collects distinct
                                            // values, e.g. 1, 2, 1 gives "12".
                                            int recipientType = AddEmailRecipient(email, localEmail, addr);
                                            if (!recipientTypes.Contains(recipientType.ToString()))
                                            {
                                                recipientTypes = recipientTypes + recipientType.ToString();
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    Logger.Log("GenerateSeparateEmail() - " + emailUserProperty + "e-mail object not created");
                                }
                            }
                            catch (Exception e1)
                            {
                                Logger.LogException("GenerateSeparateEmail() - " + emailUserProperty, e1);
                            }
                        }
                    }
                }
            }
            catch (Exception e2)
            {
                Logger.LogException("GenerateSeparateEmail() - " + emailUserProperty, e2);
            }
        }
        #endregion

        /// <summary>
        /// Finds an earlier mail in the current folder whose subject contains this mail's
        /// conversation topic, and reads `dkal` from its attached metadata file. When that file is
        /// found and saved, `eboksReply` is set. The search uses a DASL `LIKE` filter in which
        /// single quotes are doubled, so the topic "it's" becomes "it''s".
        /// </summary>
        private void ReplyEboksEmail()
        {
            Outlook.Application oApp = new Outlook.Application();
            Outlook.MAPIFolder oFolder = oApp.ActiveExplorer().CurrentFolder;
            string subjectFilter = "@SQL=(\"urn:schemas:httpmail:subject\" LIKE '%" + email.ConversationTopic.Replace("'", "''") + "%')";

            Outlook.Items oItems = oFolder.Items.Restrict(subjectFilter);
            bool attachedDkalMetadataFileExist = false;
            // More than one match is only logged. Only the first returned item is examined,
            // because the outer loop breaks after one pass.
            if (oItems.Count > 1)
            {
                // Multiple email's with the same subject. This will be a problem!
                Logger.Log("e-Boks replay. " + oItems.Count + " e-mail's found with the same subject. \n Subject searched: %" + email.ConversationTopic.Replace("'", "''") + "@%");
            }

            foreach (Outlook.MailItem thisMailItem in oItems)
            {
                for (int i = 1; i <= thisMailItem.Attachments.Count; i++)
                {
                    string fileName = thisMailItem.Attachments[i].FileName;
                    // The attachment file name is compared with `attachedFileDkalMetadata`
                    // case-insensitively, and null or empty names are skipped.
                    if (fileName != null && fileName != string.Empty && fileName.ToLower() == attachedFileDkalMetadata.ToLower())
                    {
                        string pathName = "dummy.xyz";
                        // The flag is set as soon as the name matches, even if saving then fails.
                        // In that case the save-failure warning is shown, but not the "not found"
                        // warning at the end.
                        attachedDkalMetadataFileExist = true;
                        try
                        {
                            Microsoft.Office.Interop.Outlook.Attachment att = thisMailItem.Attachments[i];
                            if (att.Type == Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue)
                            {
                                pathName = Path.Combine(Path.GetTempPath(), Path.GetFileName(att.FileName));
                                // The file is saved to the temp folder under its own name and read
                                // back by `ReadAttachedDkalFile`. The `break` only stops the scan
                                // of this mail's attachments.
                                att.SaveAsFile(pathName);
                                dkal = null;
                                dkal = ReadAttachedDkalFile(pathName);
                                eboksReply = true;
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogException("Creating copy of attached dkalmetadata.xml file failed.", ex);
                            System.Windows.Forms.MessageBox.Show(GetLocalText("1061"), GetLocalText("1060"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                        }
                    }
                }
                break;
            }
            if (!attachedDkalMetadataFileExist)
            {
                System.Windows.Forms.MessageBox.Show(GetLocalText("1062") + Environment.NewLine + string.Format(GetLocalText("1063"), GetLocalText("1064")), GetLocalText("1060"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }

        }
        

        /// <summary>
        /// Returns a new ribbon button with the given caption, or null if creating it throws.
        /// </summary>
        private AddinExpress.MSO.ADXRibbonButton CreateButton(string text)
        {
            AddinExpress.MSO.ADXRibbonButton newButton = null;
            try
            {
                newButton = new ADXRibbonButton();
                newButton.Caption = text;
            }
            catch (Exception e)
            {
                Logger.LogException("CreateButton", e);
            }
            return newButton;
        }

        /// <summary>
        /// Reacts only to changes of the "To" property, compared case-insensitively. A running
        /// `propTime` is stopped before it is started again, so the handler restarts it on each
        /// such change. Exceptions are ignored.
        /// </summary>
        private void email_PropertyChange(String name)
        {
            try
            {
                if (name.ToLower() != "to")
                    return;

                if (propTime.Enabled)
                {
                    propTime.Stop();
                }
                propTime.Start();
            }
            catch
            {

            }
        }
        /// <summary>
        /// Returns the current user's primary SMTP address in lowercase, as obtained from
        /// `GetPrimarySMTPAddress`. If that fails, the error is logged and an empty string is
        /// returned.
        /// </summary>
        private string GetPrimarySmtpAddress()
        {
            string addr = "";
            try
            {
                addr = GetPrimarySMTPAddress(this.OutlookApp.ActiveExplorer().Session.CurrentUser).ToLower();
            }
            catch (Exception e)
            {
                Logger.Log("GetPrimarySmtpAddress()" + Environment.NewLine + Environment.NewLine + e.ToString());
            }
            return addr;
        }



    }

}
