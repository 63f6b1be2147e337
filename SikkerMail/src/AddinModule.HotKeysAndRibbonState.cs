/*
 * Handles two hot-key actions and keeps the compose ribbon in step with the tracked mail item
 * `email`. One hot key rewrites that mail into a diagnostic report, and another deletes the local
 * config file after the user confirms. A timer tick calls UpdateContactsMenu under updateLock.
 * That method recomputes recipient categories and refreshes the menus, then counts the entries in
 * three comma-separated user properties to pick the status icon in UpdateSmily. AddEmailRecipient,
 * ResolveRecipients and RetrieveEmail copy recipients from one mail item to another by comparing
 * lowercased SMTP addresses, and PostEBoksClick swaps recipients and attachments when a DKAL
 * object is set or cleared.
 */
namespace SikkerMail
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Drawing;
  using System.Reflection;
  using Microsoft.Office.Core;
  using Microsoft.Office.Interop.Outlook;
  using System.Runtime.InteropServices;
  using System.Windows.Forms;
  using Microsoft.Win32;
  using AddinExpress.MSO;
  using System.Diagnostics;
  using System.Xml;
  using System.Linq;
  using Exception = System.Exception;

  /// <summary>
  ///   ADD-IN Module
  ///   Main add-in module to process Office messages and events
  /// </summary>
  public partial class AddinModule : AddinExpress.MSO.ADXAddinModule
  {
    /// <summary>
    /// Does nothing when email is null. Each report section is gathered in its own try block, and a
    /// failed block leaves its section empty (or the localized text, for the log), so one
    /// unreadable source does not stop the report. The recipients are read before the To, CC and
    /// BCC fields are cleared, so the "Latest Email" section lists the addresses the mail had
    /// before it was rewritten.
    /// </summary>
    void hookLog_KeyPressed(object sender, KeyPressedEventArgs e)
    {
      if (email != null)
      {
        string catString = "";
        string configString;

        try
        {

          // If reading the current user's name throws, catString stays empty and the category
          // section is blank.
          string user = email.UserProperties.Session.CurrentUser.Name.ToString();

          foreach (string key in this.cachedCategories.Keys)
          {
            // Entries under an empty key are skipped.
            if (key != "")
            {
              catString += " " + user + " -> " + key + " = " + cachedCategories[key] + Environment.NewLine;
            }
          }
        }
        catch { }

        configString = "";
        try
        {
          int i = 0;
          foreach (string key in this.Config.ListValues.Keys)
          {
            // i++ is a post-increment, so numbering starts at zero: the first entry reads "Mailbox
            // (0): Key: ...".
            configString += "Mailbox (" + i++ + "): Key: " + key + "  Display value: " + this.Config.ListValues[key] + Environment.NewLine;
          }

          configString += " AdvancedView: = " + this.Config.AdvancedView + Environment.NewLine;
          configString += " SendTlsAsSecure: = " + this.Config.SendTlsAsSecure + Environment.NewLine;
          configString += " DefaultSendAlwaysAsSecure: = " + this.Config.DefaultSendAlwaysAsSecure + Environment.NewLine;
          configString += " ForcedSendSecure: = " + this.Config.ForcedSendSecure + Environment.NewLine;
          configString += " AlwaysRemoveUnsecureRecipients: = " + this.Config.AlwaysRemoveUnsecureRecipients + Environment.NewLine;
          configString += " ProxyServer: = " + this.Config.ProxyServer + Environment.NewLine;
          configString += " EboksEmailAddress: = " + this.Config.EboksEmail + Environment.NewLine;
          configString += " UseSafePortal: = " + this.Config.UseSafePortal + Environment.NewLine;
          configString += " SafePortalAskMe: = " + this.Config.SafePortalAskMe + Environment.NewLine;
          configString += " NoLocalCertificate: = " + this.Config.NoLocalCertificate + Environment.NewLine;
          configString += " MultipleEboksAccounts: = " + this.Config.MultipleEboksAccounts + Environment.NewLine;
          configString += " HideEboksIconWhenDisabled: = " + this.Config.HideEboksWhenDisabled + Environment.NewLine;
          configString += " ShowTlsAsYellow: = " + this.Config.TLSColorYellow + Environment.NewLine;
          configString += " ExtraLogging: = " + this.Config.ExtraLogging + Environment.NewLine;
        }
        catch { }

        string eboks_data = string.Empty;
        try
        {
          // If eboks_data or its kunder collection is null, the loop throws, the catch swallows
          // it, and the section keeps whatever lines were added before the failure.
          foreach (var kunde in this.Config.eboks_data.kunder)
          {
            eboks_data += kunde.Value.ToString().Trim() + Environment.NewLine;
          }
        }
        catch { }

        // Log
        string outlooklog = GetLocalText("1058");  // log mode not enabled, Log not available;
        try
        {
          // Stays as the localized text from key 1058 when the current log file cannot be read.
          outlooklog = System.IO.File.ReadAllText(Logger.GetCurrentPath());
        }
        catch { }

        string addins = "";
        // This loop is not wrapped in a try, so a failure here leaves the handler before any field
        // of the mail has been changed.
        foreach (COMAddIn addin in OutlookApp.COMAddIns)
        {
          addins += " addin: " + addin.Description + " (" + addin.Creator + ")" + Environment.NewLine;
        }

        string recipients = "";
        try
        {
          int i = 0;
          foreach (Recipient recipient in email.Recipients)
          {
            recipients += "Latest email recipient(s) (" + i++ + "): Name = " + recipient.Name + ", SMTP = " + GetSMTPAddressForRecipients(recipient) + Environment.NewLine;
          }
        }
        catch { }


        // Outlook
        email.To = "";
        email.CC = "";
        email.BCC = "";
        while (email.Recipients.Count < 0)
        {
          email.Recipients.Remove(0);
        }

        // The fixed vendor address is added and resolved; the subject is then replaced with the
        // application name and a suffix.
        email.Recipients.Add("support@mailvendor.example");
        email.Recipients.ResolveAll();
        email.Subject = application_name + " add-in Log";
        // The version shown is the ProductVersion of the executing assembly's file, not the
        // assembly version.
        var VersionNo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion.ToString();

        // Sections are separated by a blank line and headed by a dashed rule, and the log file
        // comes last.
        email.Body = "System: " + Environment.NewLine +
                     "----------" + Environment.NewLine +
                     "Add-in version: " + VersionNo + Environment.NewLine +
                     "OS: " + Environment.OSVersion.ToString() + Environment.NewLine +
                     "Outlook: " + OutlookApp.Version.ToString() + Environment.NewLine +
                     "Log Mode: " + hook_log_mode + Environment.NewLine + Environment.NewLine +
                     "Addins: " + Environment.NewLine +
                     "----------" + Environment.NewLine +
                     addins + Environment.NewLine +
                     "Config: " + Environment.NewLine +
                     "----------" + Environment.NewLine +
                     configString + Environment.NewLine +
                     "E-Boks Config: " + Environment.NewLine +
                     "----------" + Environment.NewLine +
                     eboks_data + Environment.NewLine +
                     "Latest Email: " + Environment.NewLine +
                     "----------" + Environment.NewLine +
                     recipients + Environment.NewLine +
                     "Recipient Category: " + Environment.NewLine +
                     "----------" + Environment.NewLine +
                     catString + Environment.NewLine +
                     "Log: " + Environment.NewLine +
                     "----------" + Environment.NewLine +
                     outlooklog;
      }
    }

    /// <summary>
    /// Deletes the file only when the user answers Yes and the file exists under the roaming
    /// application data folder. If the file is missing, no message is shown.
    /// </summary>
    void hookDeleteConfig_KeyPressed(object sender, KeyPressedEventArgs e)
    {
      if (System.Windows.Forms.MessageBox.Show(GetLocalText("1071") + Environment.NewLine + GetLocalText("1072"), GetLocalText("1070"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
      {
        string configpath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"SecureMail\SecureMail.config");
        if (System.IO.File.Exists(configpath))
        {
          System.IO.File.Delete(configpath);
          System.Windows.Forms.MessageBox.Show(GetLocalText("1073") + Environment.NewLine + GetLocalText("1074"), GetLocalText("1070"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
      }
    }

    /// <summary>
    /// Hides the working and sending labels. Shows the four advanced menus only when
    /// Config.AdvancedView is on and chkAvanceret is pressed. Then it sets the toggle's tips. For
    /// example, with AdvancedView on and the toggle pressed, the menus become visible,
    /// showHideAdvanced ends as false, and the tips use keys 1077/1076 and 1078 with 1026 or 1017.
    /// </summary>
    private void ShowHideAdvanced()
    {
      lblWorking.Visible = false;
      lblSending.Visible = false;

      if (this.outlookVersion >= 12)
      {
        // On Outlook 12 and later, the toggle itself is visible only when advanced view is enabled
        // in the config.
        this.chkAvanceret.Visible = this.Config.AdvancedView;
      }

      // show advanced options or advanced options set to show allways
      if (!this.Config.AdvancedView)
      {
        // With AdvancedView off this always assigns false, whatever the toggle's state.
        this.showHideAdvanced = this.Config.AdvancedView;
      }
      else
      {
        // show advanced options or not
        this.showHideAdvanced = this.chkAvanceret.Pressed;
      }

      mnuTunnel.Visible = this.showHideAdvanced;
      mnuGreen.Visible = this.showHideAdvanced;
      mnuSecureRecipient.Visible = this.showHideAdvanced;
      mnuYellow.Visible = this.showHideAdvanced;

      // The field is left inverted, so after this call it is true exactly when the advanced menus
      // are hidden.
      this.showHideAdvanced = !this.showHideAdvanced;

      if (this.showHideAdvanced == false)
      {
        this.chkAvanceret.ScreenTip = string.Format(GetLocalText("1077"), this.GetLocalText("1076"));
        // The super tip depends on safeportalOkToUse only when the menus are shown.
        if (this.safeportalOkToUse)
        {
          this.chkAvanceret.SuperTip = string.Format(GetLocalText("1078"), this.GetLocalText("1026"));
        }
        else
        {
          this.chkAvanceret.SuperTip = string.Format(GetLocalText("1078"), this.GetLocalText("1017"));
        }
      }
      else
      {
        this.chkAvanceret.ScreenTip = string.Format(GetLocalText("1077"), this.GetLocalText("1018"));
        this.chkAvanceret.SuperTip = GetLocalText("1079");
      }
    }

    /// <summary>
    /// Returns null when the file does not exist, and logs that case. Otherwise it fills this.dkal
    /// in place when one is set, so the caller and the field share one object, or else a new DKAL.
    /// A malformed file makes doc.Load throw, and this method does not catch that. Each field is
    /// read in its own try, so a missing element gives an empty string and leaves the other fields
    /// unaffected.
    /// </summary>
    private DKAL ReadAttachedDkalFile(string dkalmetadatafile)
    {
      DKAL thisdkal = null;

      XmlDocument doc = new XmlDocument();
      // With no resolver, external resources referenced by the XML are not fetched while loading.
      doc.XmlResolver = null;
      if (System.IO.File.Exists(dkalmetadatafile))
      {
        doc.Load(dkalmetadatafile);

        if (doc != null)
        {
          if (this.dkal != null)
          {
            thisdkal = this.dkal;
          }
          else
          {
            thisdkal = new DKAL();
          }

          // setting values from the attached metadatafile
          try
          {
            // Item(0) returns null when the tag is absent, and the InnerText call then throws into
            // the catch.
            thisdkal.MeddelelseIdentifikator = doc.GetElementsByTagName("MeddelelseIdentifikator").Item(0).InnerText;
          }
          catch
          {
            thisdkal.MeddelelseIdentifikator = "";
          }

          try
          {
            string cprcvr = doc.GetElementsByTagName("CPRnummerIdentifikator").Item(0).InnerText;
            // An identifier of exactly 8 characters is stored as CVR and any other length as CPR.
            // The field that is not chosen is cleared, so a reused object keeps no earlier number.
            if (cprcvr.Length == 8)
            {
              thisdkal.AfsendelseModtagerCVR = cprcvr;
              thisdkal.AfsendelseModtagerCPR = "";
            }
            else
            {
              thisdkal.AfsendelseModtagerCPR = cprcvr;
              thisdkal.AfsendelseModtagerCVR = "";
            }
          }
          catch
          {
            thisdkal.AfsendelseModtagerCVR = "";
            thisdkal.AfsendelseModtagerCPR = "";
          }

          try
          {
            thisdkal.MeddelelseTraadIdentifikator = doc.GetElementsByTagName("MeddelelseTraadIdentifikator").Item(0).InnerText;
          }
          catch
          {
            thisdkal.MeddelelseTraadIdentifikator = "";
          }

          try
          {
            // The first child of the first PostkasseMetadata element is the reply mailbox, and the
            // second child (below) is the reply subject. A missing child yields null, throws, and
            // ends as an empty string.
            thisdkal.MeddelelseSvarPostkasseIdentifikator = doc.GetElementsByTagName("PostkasseMetadata").Item(0).ChildNodes[0].InnerText;
          }
          catch
          {
            thisdkal.MeddelelseSvarPostkasseIdentifikator = "";
          }
          try
          {
            thisdkal.MeddelelseSvarEmneIdentifikator = doc.GetElementsByTagName("PostkasseMetadata").Item(0).ChildNodes[1].InnerText;
          }
          catch
          {
            thisdkal.MeddelelseSvarEmneIdentifikator = "";
          }
        }
      }
      else
      {
        Logger.Log("ReadAttachedDkalFile() - The file " + dkalmetadatafile + " not found.");
      }

      return thisdkal;
    }

    private void propTime_Tick(object sender, EventArgs e)
    {
      try
      {
        // The timer is stopped before the work, so each Start produces a single update and another
        // Start is needed for the next one.
        this.propTime.Stop();

        // The menu update runs here, on the UI thread the timer ticks on, because the mail's
        // object model and the ribbon controls may only be used there. The lock is held while
        // UpdateContactsMenu runs.
        lock (this.updateLock)
        {
          this.UpdateContactsMenu();
        }
      }
      catch (Exception ex)
      {
        // Exceptions are logged and not rethrown, so a failed update leaves the menus as they
        // were.
        Logger.LogException("propTime_Tick", ex);
      }
    }

    private void EboksSelected(bool eboksselected)
    {
      // On Outlook versions before 12 the ribbon controls are left untouched.
      if (this.outlookVersion >= 12)
      {
        // The secure-send menu and all five category menus are disabled together while the DKAL
        // path is selected, and enabled together when it is cleared.
        this.mnuSendSikkert.Enabled = !eboksselected;
        this.mnuGreen.Enabled = !eboksselected;
        this.mnuTunnel.Enabled = !eboksselected;
        this.mnuSecureRecipient.Enabled = !eboksselected;
        this.mnuYellow.Enabled = !eboksselected;
        this.mnuRed.Enabled = !eboksselected;
      }
    }

    /// <summary>
    /// Shows lblWorking during the work and always hides it again at the end, even when an
    /// exception is swallowed. recipientCategory runs first so the user properties are current
    /// before the menus, the web-service indicator and the icon are redrawn from them.
    /// </summary>
    private void UpdateContactsMenu()
    {
      try
      {
        if (this.email.UserProperties != null)
        {
          try
          {
            this.lblWorking.Visible = true;
            System.Threading.Thread.Sleep(10);

            this.recipientCategory(this.email);

            this.UpdateMenuAll();
            this.SetWSStatus(this.lastWSSucess);

            // Each count is the number of commas in the property value: "a,b," splits into three
            // parts, so the count is 2. A missing property throws here, and the icon keeps its
            // previous state.
            int countRed = this.email.UserProperties[this.emailUserProperty_Insecure].Value.ToString().Split(',').GetLength(0) - 1;
            int countYellow = this.email.UserProperties[this.emailUserProperty_Tls].Value.ToString().Split(',').GetLength(0) - 1;
            int countSikkert = this.email.UserProperties[this.emailUserProperty_SendSecure].Value.ToString().Split(',').GetLength(0) - 1;

            this.UpdateSmily(countRed, countYellow, countSikkert);
          }
          catch (Exception) { }
        }
        else
        {
          // Only this case is logged; other failures in this method are dropped silently.
          Logger.Log("email.UserProperties empty");
        }
      }
      catch (Exception) { }

      this.lblWorking.Visible = false;
      System.Threading.Thread.Sleep(10);
    }

    /// <summary>
    /// Sets chkSendSikkert and personalData from the config. Secure-by-default with certificates,
    /// or with none but NoLocalCertificate set, presses the button, sets personalData, and locks
    /// the button only when ForcedSendSecure is on. Otherwise the button is unpressed and
    /// personalData follows safeportalOkToUse.
    /// </summary>
    private void ShowHideSendAlwaysAsSecure()
    {
      // always send as secure enabled? 
      if (this.Config.DefaultSendAlwaysAsSecure)
      {
        // do we have any certificates?
        if ((this.Config != null && this.Config.ListValues.Count > 0) || (this.Config != null && this.Config.ListValues.Count == 0 && this.Config.NoLocalCertificate == true))
        {
          this.personalData = true;
          this.chkSendSikkert.Pressed = true;

          // forced to send as secure?
          if (this.Config.ForcedSendSecure)
          {
            this.chkSendSikkert.Enabled = false;
          }
          else
          {
            this.chkSendSikkert.Enabled = true;
          }
        }
        else
        {
          // no certificate found so
          this.personalData = this.safeportalOkToUse;
          this.chkSendSikkert.Pressed = false;
          this.chkSendSikkert.Enabled = true;
        }
      }
      else
      {
        // default sending
        this.personalData = this.safeportalOkToUse;
        this.chkSendSikkert.Pressed = false;

        // Enabled when certificates exist, and disabled when there are none and NoLocalCertificate
        // is off. When there are none and NoLocalCertificate is on, Enabled keeps its previous
        // value.
        if (this.Config != null && this.Config.ListValues.Count > 0)
        {
          this.chkSendSikkert.Enabled = true;
        }
        else
        {
          if (!this.Config.NoLocalCertificate)
          {
            this.chkSendSikkert.Enabled = false;
          }
        }
      }
    }

    /// <summary>
    /// Picks one icon state by priority: any insecure recipient first, then TLS recipients (only
    /// when SendTlsAsSecure is on), then secure recipients, else the cleared state. For example,
    /// countRed 0, countYellow 2 with SendTlsAsSecure off, and countSikkert 1 gives happy.png with
    /// tip 1088.
    /// </summary>
    private void UpdateSmily(int countRed, int countYellow, int countSikkert)
    {
      if (countRed > 0)
      {
        // With insecure recipients, safeportalOkToUse decides between the happy and the sad icon.
        if (this.safeportalOkToUse)
        {
          this.btnOkToSend.Image = this.imageListSikkerMail.Images.IndexOfKey("happy.png");
          // The noun switches between key 1080 for exactly one recipient and key 1081 otherwise,
          // so 3 gives "3 " followed by the 1081 text.
          this.btnOkToSend.ScreenTip = countRed.ToString() + " " + (countRed == 1 ? GetLocalText("1080") : GetLocalText("1081")) + " " + GetLocalText("1082");
          this.btnOkToSend.Visible = true;
          this.lblSmilyText.Caption = GetLocalText("1083");
          this.lblBlank.Caption = GetLocalText("1084");
        }
        else
        {
          this.btnOkToSend.Image = this.imageListSikkerMail.Images.IndexOfKey("sad.png");
          this.btnOkToSend.ScreenTip = countRed.ToString() + " " + (countRed == 1 ? GetLocalText("1080") : GetLocalText("1081")) + " " + GetLocalText("1085");
          this.btnOkToSend.Visible = true;
          this.lblSmilyText.Caption = GetLocalText("1086");
          this.lblBlank.Caption = " ";
        }
      }
      else if (this.Config.SendTlsAsSecure && countYellow > 0)
      {
        if (this.Config.TLSColorYellow == true)
        {
          this.btnOkToSend.Image = this.imageListSikkerMail.Images.IndexOfKey("yellow-happy.png");
        }
        else
        {
          this.btnOkToSend.Image = this.imageListSikkerMail.Images.IndexOfKey("happy.png");
        }
        this.btnOkToSend.ScreenTip = GetLocalText("1087");
        this.btnOkToSend.Visible = true;
        this.lblSmilyText.Caption = GetLocalText("1087");
        this.lblBlank.Caption = " ";
      }
      else if (countSikkert > 0)
      {
        this.btnOkToSend.Image = this.imageListSikkerMail.Images.IndexOfKey("happy.png");
        this.btnOkToSend.ScreenTip = GetLocalText("1088");
        this.btnOkToSend.Visible = true;
        this.lblSmilyText.Caption = GetLocalText("1083");
        this.lblBlank.Caption = GetLocalText("1084");
      }
      else
      {
        // The cleared state empties the tip and captions but leaves btnOkToSend.Visible as it was.
        this.btnOkToSend.Image = this.imageListSikkerMail.Images.Count + 1;
        this.btnOkToSend.ScreenTip = "";
        this.lblSmilyText.Caption = " ";
        this.lblBlank.Caption = " ";
      }
    }

    /// <summary>
    /// Works in two modes. With e, called while a dynamic menu is created, it clears e and adds one
    /// button per non-empty entry of the comma-separated user property id, and the caption takes
    /// menu.Controls.Count. Without e, it only removes existing controls and counts commas for the
    /// caption, so "a,b," gives "label (2)". An empty property gives "label (0)". A missing
    /// property throws into the catch after the controls were already cleared, leaving the caption
    /// unchanged.
    /// </summary>
    private void updateMenu(AddinExpress.MSO.ADXRibbonMenu menu, string label, string id, AddinExpress.MSO.ADXRibbonCreateMenuEventArgs e = null)
    {
      try
      {
        if (e != null)
        {
          e.Clear();
        }
        else
        {
          if (menu.Controls.Count > 0)
          {
            menu.Controls.Clear();
          }
        }

        string contacts = this.email.UserProperties[id].Value.ToString();

        if (contacts != string.Empty)
        {
          string[] splitKeys = contacts.Split(',');
          foreach (string one_key in splitKeys)
          {
            // adding recepient to specific menu
            if (one_key != "" && e != null)
            {
              AddinExpress.MSO.ADXRibbonButton button = new ADXRibbonButton();
              button.Caption = one_key;
              // A fresh GUID without dashes makes each button id unique, even when the same
              // contact appears again on a later rebuild.
              button.Id = "adxRibbonMenu_" + Guid.NewGuid().ToString().Replace("-", "");
              button.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
              button.Visible = true;

              e.AddControl(button);
            }
          }

          if (e != null)
          {
            menu.Caption = label + " (" + menu.Controls.Count + ")";
          }
          else
          {
            menu.Caption = label + " (" + (contacts.Split(',').GetLength(0) - 1).ToString() + ")";
          }
        }
        else
        {
          menu.Caption = label + " (0)";
        }
      }
      catch (Exception) { }
    }

    private void SetWSStatus(bool status)
    {
      this.btnNoWS.Image = this.imageListSikkerMail.Images.IndexOfKey("server-noaccess.png");
      this.btnNoWS.ScreenTip = "WebService";
      this.btnNoWS.SuperTip = GetLocalText("1075");
      // Image and tips are reset on every call, and the button is shown only while status is
      // false.
      this.btnNoWS.Visible = !status;
    }

    /// <summary>
    /// With a DKAL object, replaces every recipient with Config.EboksEmail, resolves it, attaches
    /// the metadata, and replaces the attention attachment when PNumre is non-empty. With null, it
    /// removes that address and both attachments and re-enables the menus. Exceptions are logged
    /// and not rethrown, so a failure can leave the mail partly changed.
    /// </summary>
    private void PostEBoksClick(DKAL dkal)
    {
      try
      {
        if (dkal != null)
        {
          this.EboksSelected(true);

          // Remove all recipients
          for (int i = this.email.Recipients.Count; i > 0; i--)
          {
            // Recipients are 1-based and removed from the end, so each removal leaves the indexes
            // still to be visited unchanged.
            this.email.Recipients.Remove(i);
          }

          // Add the E-boks
          this.email.Recipients.Add(this.Config.EboksEmail);

          // Resolve and attach DKAL - clear dkal metadata first
          this.email.Recipients.ResolveAll();

          this.attachDKAL(this.email, dkal, 0);

          // attach pnummer attachment  
          // check if there is any p-numbers and if some attchement to be sent
          this.RemoveEmailAttachment(this.email, this.attachedFileAttention);
          if (dkal.PNumre != string.Empty)
          {
            this.attachPnummer(this.email, dkal.PNumre.ToString());
          }
        }
        else
        {
          // Remove Eboks adress
          for (int i = this.email.Recipients.Count; i > 0; i--)
          {
            // Matches on the recipient's Name only, comparing it to the configured address with
            // exact case.
            if (this.email.Recipients[i].Name == this.Config.EboksEmail)
            {
              this.email.Recipients.Remove(i);
            }
          }

          RemoveEmailAttachment(this.email, this.attachedFileDkalMetadata);
          RemoveEmailAttachment(this.email, this.attachedFileAttention);

          this.EboksSelected(false);
        }
      }
      catch (Exception e)
      {
        Logger.LogException("PostEBoksClick", e);
      }
    }

    private static void RemoveRecipients(MailItem mail)
    {
      // Remove all recipients
      for (int i = mail.Recipients.Count; i > 0; i--)
      {
        // Counts down from Count to 1 so removals do not shift the indexes still to be visited.
        mail.Recipients.Remove(i);
      }
    }

    /// <summary>
    /// AddEmail + set type Recipient
    /// </summary>
    /// <param name="mail">the mailitem to add recipient to</param>
    /// <param name="name">email adress</param>
    /// <returns>the recipient type</returns>
    private int AddEmailRecipient(MailItem email, MailItem mail, string name)
    {
      // email is the source whose To, CC and BCC fields are searched, and mail receives the
      // recipient. Each field is checked on its own, so an address found in To and BCC is added
      // twice and the method returns 3. The return is the type of the last matching field (1 To, 2
      // CC, 3 BCC), or 0 when none matches.
      int recipientType = 0;

      // Lowercased to match the lowercased list from ResolveRecipients. If no address can be
      // extracted, the display name is looked for among the field's names and added instead.
      string tempName = ExtractEmailAddress(name).ToLower();
      string mailName = ExtractEmailName(name);

      try
      {
        {
          // Whole addresses of the joined list are compared, so a name contained in a longer
          // address does not match. Without an address the field's names are searched instead,
          // since an empty address would match every field.
          if (email.To != null && (tempName != String.Empty ? this.ResolveRecipients(email, mail, (int)OlMailRecipientType.olTo).ToLower().Split(';').Contains(tempName) : email.To.Contains(mailName)))
          {
            Recipient recip = null;
            if (tempName != String.Empty)
            {
              recip = mail.Recipients.Add(tempName);
            }
            else
            {
              recip = mail.Recipients.Add(mailName);
            }
            recip.Type = (int)Microsoft.Office.Interop.Outlook.OlMailRecipientType.olTo; // where "To" = 1;
            recipientType = recip.Type;
            // The result of Resolve is not checked, so an unresolved entry still stays on mail.
            recip.Resolve();
          }
        }
      }
      catch (Exception e1)
      {
        Logger.LogException("AddEmailRecipient - TO", e1);
      }

      try
      {
        // The outer and inner try blocks log failures separately, and either way the BCC check
        // below still runs.
        if (email.CC != null)
        {
          try
          {
            if (tempName != String.Empty ? this.ResolveRecipients(email, mail, (int)OlMailRecipientType.olCC).ToLower().Split(';').Contains(tempName) : email.CC.Contains(mailName))
            {
              Recipient recipCC = null;
              if (tempName != String.Empty)
              {
                recipCC = mail.Recipients.Add(tempName);
              }
              else
              {
                recipCC = mail.Recipients.Add(mailName);
              }
              recipCC.Type = (int)Microsoft.Office.Interop.Outlook.OlMailRecipientType.olCC; // 2 = CC
              recipientType = recipCC.Type;
              recipCC.Resolve();
            }
          }
          catch (Exception e1)
          {
            Logger.LogException("AddEmailRecipient - Resolve CC", e1);
          }
        }
      }
      catch (Exception e1)
      {
        Logger.LogException("AddEmailRecipient - CC", e1);
      }

      try
      {
        if (email.BCC != null)
        {
          try
          {
            if (tempName != String.Empty ? this.ResolveRecipients(email, mail, (int)OlMailRecipientType.olBCC).ToLower().Split(';').Contains(tempName) : email.BCC.Contains(mailName))
            {
              Recipient recipBCC = null;
              if (tempName != String.Empty)
              {
                recipBCC = mail.Recipients.Add(tempName);
              }
              else
              {
                recipBCC = mail.Recipients.Add(mailName);
              }
              recipBCC.Type = (int)Microsoft.Office.Interop.Outlook.OlMailRecipientType.olBCC; // 3 = BCC
              recipientType = recipBCC.Type;
              recipBCC.Resolve();
            }
          }
          catch (Exception e1)
          {
            Logger.LogException("AddEmailRecipient - Resolve Bcc", e1);
          }
        }
      }
      catch (Exception e1)
      {
        Logger.LogException("AddEmailRecipient - BCC", e1);
      }

      return recipientType;
    }

    private string ResolveRecipients(MailItem email, MailItem mail, int recipientType)
    {
      string mailString = string.Empty;
      for (int i = 1; i <= email.Recipients.Count; i++)
      {
        if (email.Recipients[i].Type == recipientType)
        {
          string mailAdress = email.Recipients[i].Address.ToString().ToLower();
          if (!mailAdress.Contains("@"))
          {
            mailAdress = this.RetrieveEmail(mail, mailAdress);
          }

          if (mailAdress != string.Empty)
          {
            // No separator is added before the first address, so the list never starts with ";".
            if (mailString == string.Empty)
            {
              mailString = mailString + mailAdress;
            }
            else
            {
              mailString = mailString + ";" + mailAdress;
            }
          }
        }
      }

      return mailString;
    }

    /// <summary>
    /// RetrieveEmail - to retrieve SMTP-email address of recipient.
    /// </summary>
    /// <param name="mail">mail item to resolve the recipient on</param>
    /// <param name="mailRecipient">name</param>
    /// <returns>smtp email address</returns>
    private string RetrieveEmail(MailItem mail, string mailRecipient)
    {
      // Returns the lowercased SMTP address. Input that already contains "@" is returned
      // lowercased. The result is empty when the lookup finds nothing or throws, and a throw is
      // also logged and shown to the user as a warning naming the recipient.
      string returnvalue = string.Empty;

      try
      {
        // The recipient is added to a copy so that the lookup never changes the mail being
        // composed; the copy is deleted after the lookup.
        MailItem tmpMail = ((MailItem)mail.Copy());
        if (!mailRecipient.Contains("@"))
        {
          Recipient recipient = null;
          recipient = tmpMail.Recipients.Add(mailRecipient);
          recipient.Type = (int)OlMailRecipientType.olTo; //1;
          // The recipient is given the To type before the SMTP lookup, and an empty result leaves
          // returnvalue empty.
          string findName = GetSMTPAddressForRecipients(recipient).ToLower();
          if (findName != "")
          {
            returnvalue = findName;
          }
        }
        else
        {
          returnvalue = mailRecipient;
        }
        tmpMail.Delete();
      }
      catch (Exception eException)
      {
        Logger.LogException("RetrieveEmail(): " + mailRecipient, eException);
        MessageBox.Show(string.Format("{0}{1}{2}{1}{1}{3}",this.GetLocalText("1067"), Environment.NewLine, mailRecipient, this.GetLocalText("1009")), this.application_name, MessageBoxButtons.OK, MessageBoxIcon.Warning);
      }

      return returnvalue.ToLower();
    }

    /// <summary>
    /// copy the incomming email to seperat variable
    /// </summary>
    /// <param name="Item">active email</param>
    private static void MakeCopyOfEmail(object Item, ref MailItem email, ref MailItem mail)
    {
      // check if the original email is not null then set ref-notation to it.
      try
      {
        // An existing email reference is kept; Item is cast and used only when email is still
        // null.
        if (email == null)
        {
          email = (MailItem)Item;
        }
        mail = (MailItem)email.Copy();
      }
      catch (Exception e)
      {
        // If copying fails, mail refers to the same item as email, so later changes made through
        // mail affect email itself.
        mail = email;
        Logger.LogException("MakeCopyOfEmail() - Created in catch()", e);
      }
    }
  }
}
