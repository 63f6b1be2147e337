// One test per job of the add-in and of CopyFiles, each going through the add-in as the host
// joins it (see Host.cs).
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Outlook;
using SikkerMail;
using Xunit;
using static H;

/// <summary>
/// Each test drives the add-in through helpers and checks the ribbon, the dialogs that appear, the
/// sent and draft folders, and files on disk. Some tests change shared state (SafePortal, the web
/// service URL, the user's config file) and undo it in a finally block so a failing assertion does
/// not carry over into later tests.
/// </summary>
public class Jobs
{
    /// <summary>
    /// Key codes passed to Type, together with a letter, to press the Ctrl+Shift hot keys in the
    /// last hot key tests.
    /// </summary>
    const int Ctrl = 0xffe3, Shift = 0xffe1;

    /// <summary>
    /// xUnit creates a new instance of the class for every test, so Reset runs before each one.
    /// </summary>
    public Jobs() => Reset();

    [Fact]
    public void Startup_LoadsTextsSettingsSafePortalAndLog() => Ui(() =>
    {
        Assert.True(M.useAddin);
        Assert.Equal("Send securely", Caption("chkSendSikkert"));
        Assert.Equal("Advanced view", Caption("chkAvanceret"));
        Assert.Equal("http://127.0.0.1:" + Port + "/", M.Config.WebServiceUrl);
        Assert.Equal(new[] { "sikkerpost", "borgerservice" }, M.Config.ListValues.Keys);
        Assert.Equal("user@kommune.example", M.emailSender);
        // SafePortal starts switched off. Portal(true) must turn on safeportalOkToUse, relabel the
        // ribbon group and make secure sending the default.
        Assert.False(M.safeportalOkToUse);
        Portal(true);
        try
        {
            Assert.True(M.safeportalOkToUse);
            Assert.Equal("SecureMail with SafePortal", Caption("adxRibbonGroupSikkerMail"));
            Assert.True(M.Config.DefaultSendAlwaysAsSecure);
        }
        finally { Portal(false); }
        // The line logged while SafePortal was on stays in the log file after Portal(false).
        Assert.Contains("SafePortal: True", File.ReadAllText(CopyFiles.Logger.GetCurrentPath()));

        // Started with no explorer window open: the start goes on without an error dialog.
        var session = new Microsoft.Office.Interop.Outlook.Application().GetNamespace("MAPI");
        // Clears the backing field of the session's Explorer property by reflection, so the
        // session reports no explorer window.
        typeof(NameSpace).GetField("<Explorer>k__BackingField", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(session, null);
        // Answer returns the dialogs that appeared, so an empty result means startup showed none.
        // The finally block restores the session and starts the add-in again even if this
        // assertion fails.
        try { Assert.Empty(Answer(() => StandInHost.RaiseStartup(M))); }
        finally
        {
            Session();
            StandInHost.RaiseStartup(M);
        }
    });

    /// <summary>
    /// Row one: nothing forced and an Eboks address set, so the box is unpressed and enabled, and
    /// Eboks is shown. Row two: ForcedSendSecure locks the box pressed and disabled. Row three: no
    /// Eboks address with HideEboksWhenDisabled, so the Eboks button is disabled and hidden.
    /// </summary>
    [Theory]
    [InlineData(false, false, false, EboksAddress, false, false, true, true)]
    [InlineData(true, true, true, EboksAddress, false, true, false, true)]
    [InlineData(false, true, false, "", true, true, true, false)]
    public void OpenAndClose_SetTheRibbonFromTheSettings(bool advanced, bool alwaysSecure, bool forced, string eboks, bool hideEboks,
        bool pressed, bool enabled, bool eboksShown) => Ui(() =>
    {
        M.Config.AdvancedView = advanced;
        M.Config.DefaultSendAlwaysAsSecure = alwaysSecure;
        M.Config.ForcedSendSecure = forced;
        M.Config.EboksEmail = eboks;
        M.Config.HideEboksWhenDisabled = hideEboks;
        var mail = Open();
        var chk = C<ADXRibbonCheckBox>("chkSendSikkert");
        // The checkbox state follows the settings and personalData mirrors Pressed.
        Assert.Equal((pressed, enabled), (chk.Pressed, chk.Enabled));
        Assert.Equal(pressed, M.personalData);
        Assert.Equal(advanced, C<ADXRibbonControl>("chkAvanceret").Visible);
        // Visible is expected to be eboksShown || !hideEboks. A disabled Eboks button stays
        // visible unless HideEboksWhenDisabled is set. Row three gives (false, false).
        Assert.Equal((eboksShown, eboksShown || !hideEboks), (C<ADXRibbonControl>("btnEboks").Enabled, C<ADXRibbonControl>("btnEboks").Visible));
        // Opening a mail is expected to leave exactly seven user properties on it.
        Assert.Equal(7, mail.UserProperties.Count);
        Close();
        // Close must leave email null, so the recipient change below finds no open mail to update.
        Assert.Null(M.email);
        mail.Recipients.Add("x@nowhere.example");
        Wait(() => false, 1300, false); // past the 1 s timer a change of recipients would start
        // Even after the timer would have fired, the closed mail's Insecure and SendSecure
        // properties are still empty.
        Assert.All(new[] { "Insecure", "SendSecure" }, p => Assert.Equal("", mail.UserProperties[p].Value));
    });

    [Fact]
    public void NewMail_ShowsItsOwnVerdictNotTheMailsBefore() => Ui(() =>
    {
        // Moves the lookup off the test service's port. The asserts then expect the unknown
        // address to count as insecure and btnNoWS to be shown.
        M.Config.WebServiceUrl = "http://127.0.0.1:1/";
        Open("before@unknown.example");
        Assert.Equal(("Insecure recipients (1)", true), (Caption("mnuRed"), C<ADXRibbonControl>("btnNoWS").Visible));
        Close();
        Open();
        // The second mail has no recipients, so every verdict must be reset: count 0, a blank
        // smiley text and no btnNoWS carried over from the first mail.
        Assert.Equal(("Insecure recipients (0)", " ", false), (Caption("mnuRed"), Caption("lblSmilyText"), C<ADXRibbonControl>("btnNoWS").Visible));
        // The smiley button's image index must be at or past the count of imageListSikkerMail, so
        // it names no image from that list.
        Assert.True(C<ADXRibbonButton>("btnOkToSend").Image >= F<ImageList>(M, "imageListSikkerMail").Images.Count);
    });

    [Fact]
    public void Classification_ListsEachClassAndTheVerdict() => Ui(() =>
    {
        var mail = Open("tunnel@tunnel.example", "secure@secure.example", "encrypted@encrypted.example", "Anna Andersen", "x@nowhere.example");
        Assert.Equal(new[] { "Encryption ok (1)", "Tunnelmail ok (1)", "Secure Recipient ok (1)", "TLS ok (1)", "Insecure recipients (2)" },
            new[] { "mnuGreen", "mnuTunnel", "mnuSecureRecipient", "mnuYellow", "mnuRed" }.Select(Caption));
        Assert.Equal(new[] { "Anna Andersen <anna@tls.example>", "x@nowhere.example" }, StandInHost.OpenMenu(C<ADXRibbonMenu>("mnuRed")).Select(c => c.Caption));
        Assert.Equal("Not sent securely", Caption("lblSmilyText"));
        // The category fetched for the tunnel address is kept in cachedCategories under the plain
        // address.
        Assert.Equal(1, M.cachedCategories["tunnel@tunnel.example"]);
        Assert.False(C<ADXRibbonControl>("btnNoWS").Visible);

        M.Config.WebServiceUrl = "http://127.0.0.1:1/";
        // Counts PropertyChanged events on mnuRed raised off the UI thread while a recipient is
        // added with the lookup pointing away from the service.
        int ui = Environment.CurrentManagedThreadId, elsewhere = 0;
        System.ComponentModel.PropertyChangedEventHandler changed = (s, e) => { if (Environment.CurrentManagedThreadId != ui) elsewhere++; };
        // The handler is detached in a finally block, so a failing Add does not leave it on the
        // control.
        C<ADXRibbonControl>("mnuRed").PropertyChanged += changed;
        try { Add(mail, "new@unknown.example"); }
        finally { C<ADXRibbonControl>("mnuRed").PropertyChanged -= changed; }
        Assert.Equal(0, elsewhere); // the ribbon is only changed on the UI thread
        // The added address joins the two insecure ones, giving 3, and the failed lookup shows
        // btnNoWS.
        Assert.Equal("Insecure recipients (3)", Caption("mnuRed"));
        Assert.True(C<ADXRibbonControl>("btnNoWS").Visible);
    });

    [Fact]
    public void SendSecureCheckBox_TurnsSecureSendingOnAndRelabelsForSafePortal() => Ui(() =>
    {
        Open("x@nowhere.example");
        // Without SafePortal, each click flips personalData.
        Click("chkSendSikkert");
        Assert.True(M.personalData);
        Click("chkSendSikkert");
        Assert.False(M.personalData);
        Portal(true);
        try
        {
            Open("x@nowhere.example");
            // With SafePortal on, a newly opened mail starts with secure sending pressed.
            Assert.True(M.personalData);
            Click("chkSendSikkert");
            // Once secure sending is unpressed, the recipient counts as insecure. Pressing it
            // again relabels the same menu as SafePortal (1), with the SafePortal screen tip.
            Assert.Equal("Insecure recipients (1)", Caption("mnuRed"));
            Click("chkSendSikkert");
            Assert.Equal(("SafePortal (1)", "SafePortal"), (Caption("mnuRed"), C<ADXRibbonControl>("mnuRed").ScreenTip));
        }
        finally { Portal(false); }
    });

    [Fact]
    public void AdvancedViewCheckBox_ShowsAndHidesTheAdvancedMenus() => Ui(() =>
    {
        M.Config.AdvancedView = true;
        Open();
        var menus = new[] { "mnuGreen", "mnuTunnel", "mnuSecureRecipient", "mnuYellow" }.Select(C<ADXRibbonControl>).ToList();
        // Unpresses the box first if the settings left it pressed, so the clicks below always
        // start from hidden menus.
        if (C<ADXRibbonCheckBox>("chkAvanceret").Pressed)
            Click("chkAvanceret");
        Assert.All(menus, m => Assert.False(m.Visible));
        Click("chkAvanceret");
        Assert.All(menus, m => Assert.True(m.Visible));
        Click("chkAvanceret");
        Assert.All(menus, m => Assert.False(m.Visible));
    });

    [Fact]
    public void Smiley_ShowsTheAboutDialog() => Ui(() =>
    {
        string version = null;
        // The handler reads lblVersion before pressing OK, because the form is gone once it
        // closes.
        var seen = Answer(() => Click("btnOkToSend"), f => { version = F<Label>(f, "lblVersion").Text; Press("btnOK")(f); });
        Assert.StartsWith("AboutSikkerMail: About SecureMail", seen.Single());
        // The About dialog shows the add-in assembly's version.
        Assert.Equal("Version " + typeof(AddinModule).Assembly.GetName().Version, version);
    });

    [Fact]
    public void SecureSend_SendsOneCopyPerClassAndDeletesTheOriginal() => Ui(() =>
    {
        // With SendTlsAsSecure on, the TLS recipient gets its own copy instead of being sent on
        // the insecure path.
        M.Config.SendTlsAsSecure = true;
        var mail = Open("tunnel@tunnel.example", "secure@secure.example", "encrypted@encrypted.example", "Anna Andersen", "x@nowhere.example");
        mail.Subject = "Case 7";
        Click("chkSendSikkert");
        // The mailbox dialog picks "Kommune Sikker Post", which maps to the key sikkerpost. The
        // insecure dialog chooses rbSendInsecure. Both count as SendDialog entries.
        var seen = Answer(() => Assert.True(Send(mail)), Mailbox("Kommune Sikker Post"), Insecure("rbSendInsecure"));
        Assert.Equal(2, seen.Count(s => s.StartsWith("SendDialog")));
        // Single throws if a copy has more than one recipient, and ToDictionary throws on a
        // duplicate name, so this line proves one copy per recipient.
        var sent = Items(OlDefaultFolders.olFolderSentMail).ToDictionary(m => m.Recipients.Cast<Recipient>().Single().Name);
        Assert.Equal(new[] { "anna@tls.example", "encrypted@encrypted.example", "secure@secure.example", "tunnel@tunnel.example", "x@nowhere.example" }, sent.Keys.OrderBy(k => k));
        // Only the encrypted copy carries the "#K-" prefix with the chosen mailbox key: "Kommune
        // Sikker Post" becomes "#K-sikkerpost#Case 7".
        Assert.Equal("#K-sikkerpost#Case 7", sent["encrypted@encrypted.example"].Subject);
        Assert.All(sent.Values.Where(m => m != sent["encrypted@encrypted.example"]), m => Assert.Equal("Case 7", m.Subject));
        Assert.Equal("1", sent["anna@tls.example"].Headers["X-Fenriria-ForcedTLS"]);
        // The forced TLS header is the only header on any copy.
        Assert.Single(sent.Values, m => m.Headers.Count > 0);
        // Every copy carries Recipients.txt, whose To line names the tunnel and secure addresses.
        Assert.All(sent.Values, m => Assert.Contains("To: tunnel@tunnel.example; secure@secure.example", Content(m, "Recipients.txt")));
        // After a secure send, the original is removed from Drafts.
        Assert.DoesNotContain(mail, Items(OlDefaultFolders.olFolderDrafts));

        // An address inside an earlier one (here in Cc), and a name with nothing in its brackets:
        // each is on the copy once, in its own field.
        mail = Open("hanna@tls.example", "anna@tls.example", "\"kim@tls.example ()\" <kim@tls.example>");
        mail.Recipients[2].Type = (int)OlMailRecipientType.olCC;
        Click("chkSendSikkert");
        Assert.Empty(Answer(() => Assert.True(Send(mail))));
        var tls = Items(OlDefaultFolders.olFolderSentMail).Single(m => m.Recipients[1].Name == "hanna@tls.example");
        Assert.Equal("hanna@tls.example:1,anna@tls.example:2,kim@tls.example:1", string.Join(",", tls.Recipients.Cast<Recipient>().Select(r => r.Name + ":" + r.Type)));

        // A custom subject stays on the encrypted copy, behind the key prefix.
        var custom = Open("encrypted@encrypted.example");
        custom.Subject = "Case 7b";
        custom.UserProperties["CustomSubject"].Value = "Sag 1: ";
        Click("chkSendSikkert");
        Answer(() => Assert.True(Send(custom)), Mailbox("Kommune Borgerservice"));
        // The order is key prefix, then the custom subject, then the mail's subject.
        Assert.Equal("#K-borgerservice#Sag 1: Case 7b", Items(OlDefaultFolders.olFolderSentMail).Last().Subject);

        // The next time, the key that send saved preselects its mailbox, and Continue is enabled at once.
        var again = Open("encrypted@encrypted.example");
        again.Subject = "Case 7c";
        Click("chkSendSikkert");
        Answer(() => Assert.True(Send(again)), f =>
        {
            // The key saved by the previous send preselects "Kommune Borgerservice", so OK is
            // enabled without picking a mailbox.
            Assert.Equal(("Kommune Borgerservice", true), (F<ComboBox>(f, "cmbFunktionsPostkasser").SelectedItem, F<Button>(f, "btnOK").Enabled));
            Press("btnOK")(f);
        });
        Assert.Equal("#K-borgerservice#Case 7c", Items(OlDefaultFolders.olFolderSentMail).Last().Subject);

        // With SafePortal but no mailbox key to encrypt with, the send is cancelled and nothing goes out.
        M.Config.ListValues = new System.Collections.Generic.Dictionary<string, string>();
        M.safeportalOkToUse = true;
        int sentBefore = Items(OlDefaultFolders.olFolderSentMail).Count;
        var nokey = Open("encrypted@encrypted.example");
        Assert.Contains("No functional mailboxes", Answer(() => Assert.True(Send(nokey)), Result(DialogResult.OK)).Single());
        // No copy goes out and the mail stays in Drafts.
        Assert.Equal(sentBefore, Items(OlDefaultFolders.olFolderSentMail).Count);
        Assert.Contains(nokey, Items(OlDefaultFolders.olFolderDrafts));
    });

    [Fact]
    public void EboksDialog_AttachesTheMetadataAndMakesEboksTheOnlyRecipient() => Ui(() =>
    {
        var mail = Open("x@nowhere.example");
        // The Eboks form gets a CVR number and two production unit numbers separated by ';'. Then
        // the mailbox selection dialog answers.
        var seen = Answer(() => Click("btnEboks"), EboksForm("CVR", "11111114", "1006959438;1006959446"), SelectMailbox(1));
        Assert.Equal(new[] { "Eboks", "SelectFpk" }, seen.Select(s => s.Split(':')[0]));
        // The dialog replaces every recipient with the Eboks address alone.
        Assert.Equal(EboksAddress, mail.Recipients.Cast<Recipient>().Single().Name);
        string dkal = Content(mail, "dkalmetadata.xml");
        foreach (string part in new[] { "<SystemIdentifikator>100<", ">11111114</CVRnummerIdentifikator>", "<MeddelelseIndholdstypeIdentifikator>1001<",
            "<MeddelelseSvarTypeNavn>angivet<", "<MeddelelseSvarPostkasseIdentifikator>11<", "<MeddelelseSvarEmneIdentifikator>111<" })
            Assert.Contains(part, dkal);
        // Each production unit number gets its own element, joined by a newline.
        Assert.Contains("<ProductionUnitIdentifier>1006959438</ProductionUnitIdentifier>\n<ProductionUnitIdentifier>1006959446</ProductionUnitIdentifier>", Content(mail, "attention.xml"));
        Assert.Equal("borgerservice", M.ReadFromRegistry("AfsenderSystemEBoks"));
        // While the mail goes to Eboks, the insecure recipients menu is disabled.
        Assert.False(C<ADXRibbonControl>("mnuRed").Enabled);

        // Pressing btnFortryd undoes it all: no recipients or attachments remain, and mnuRed is
        // enabled again.
        Answer(() => Click("btnEboks"), Press("btnFortryd"));
        Assert.Equal(0, mail.Recipients.Count + mail.Attachments.Count);
        Assert.True(C<ADXRibbonControl>("mnuRed").Enabled);
    });

    [Fact]
    public void EboksSend_GivesEachNumberItsOwnCopyAndMetadata() => Ui(() =>
    {
        var mail = EboksMail("0113901004;0213902008;0313903000", 1000);
        // No dialog appears, and Send returns false for this mail.
        Assert.Empty(Answer(() => Assert.False(Send(mail))));
        var sent = Items(OlDefaultFolders.olFolderSentMail);
        Assert.Equal(3, sent.Count);
        // Each copy has the Eboks address alone and exactly bilag.pdf and dkalmetadata.xml.
        // Sorting the names makes the order irrelevant.
        Assert.All(sent, m => Assert.Equal(("#K-sikkerpost#Brev", EboksAddress, "bilag.pdf,dkalmetadata.xml"),
            (m.Subject, m.Recipients.Cast<Recipient>().Single().Name, string.Join(",", m.Attachments.Cast<Attachment>().Select(a => a.FileName).OrderBy(n => n)))));
        var dkal = sent.Select(m => Content(m, "dkalmetadata.xml")).ToList();
        // Each CPR number appears in exactly one copy's metadata.
        Assert.Equal(new[] { "0113901004", "0213902008", "0313903000" }, dkal.Select(d => Between(d, "01\">", "</CPRnummerIdentifikator>")).OrderBy(c => c));
        // Each of the three copies gets its own MeddelelseIdentifikator.
        Assert.Equal(3, dkal.Select(d => Between(d, "<MeddelelseIdentifikator>", "<")).Distinct().Count());
    });

    [Fact]
    public void EboksReply_ReadsTheOriginalsMetadataBack() => Ui(() =>
    {
        var original = (MailItem)Folder(OlDefaultFolders.olFolderInbox).Items.Add();
        original.Subject = "Svar på brev";
        original.SenderEmailAddress = EboksAddress;
        string file = Path.Combine(Tmp, "reply", "dkalmetadata.xml");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        // PostkasseIdentifikator 11 and EmneIdentifikator 111 in the original must come back as
        // the reply's MeddelelseSvarPostkasseIdentifikator and MeddelelseSvarEmneIdentifikator.
        File.WriteAllText(file, "<EpostAfsendelseMetadata><MeddelelseIdentifikator>000100-id</MeddelelseIdentifikator><AfsendelseModtager>" +
            "<CPRnummerIdentifikator>0113901004</CPRnummerIdentifikator></AfsendelseModtager><MeddelelseTraadIdentifikator>T-10</MeddelelseTraadIdentifikator>" +
            "<PostkasseMetadata><PostkasseIdentifikator>11</PostkasseIdentifikator><EmneIdentifikator>111</EmneIdentifikator></PostkasseMetadata></EpostAfsendelseMetadata>");
        original.Attachments.Add(file);
        // Showing the reply raises no dialog and marks it as an Eboks reply.
        Assert.Empty(Answer(() => Show(StandInHost.Reply(original))));
        Assert.True(M.eboksReply);
        Assert.Equal(("0113901004", "T-10", "11", "111"), (M.dkal.AfsendelseModtagerCPR, M.dkal.MeddelelseTraadIdentifikator,
            M.dkal.MeddelelseSvarPostkasseIdentifikator, M.dkal.MeddelelseSvarEmneIdentifikator));
    });

    [Fact]
    public void SupportLogHotKey_TurnsTheMailIntoAReportToSupport() => Ui(() =>
    {
        var mail = Open("x@nowhere.example");
        mail.Subject = "Hello";
        // Ctrl+Shift+l replaces the recipient and subject, and writes settings and recipient
        // verdicts into the body.
        Type(Ctrl, Shift, 'l');
        Assert.Equal("support@mailvendor.example", mail.Recipients.Cast<Recipient>().Single().Name);
        Assert.Equal("SecureMail add-in Log", mail.Subject);
        foreach (string part in new[] { "SendTlsAsSecure: = False", "Name = x@nowhere.example", "-> x@nowhere.example = 0", "UseAddin: True" })
            Assert.Contains(part, mail.Body);
    });

    [Theory]
    [InlineData(DialogResult.Yes, false)]
    [InlineData(DialogResult.No, true)]
    public void DeleteConfigHotKey_DeletesTheUsersConfigAfterYes(DialogResult answer, bool kept) => Ui(() =>
    {
        try
        {
            Open();
            // Yes deletes the file and is followed by a second dialog, acknowledged with OK. No
            // shows only the question and keeps the file.
            var seen = Answer(() => Type(Ctrl, Shift, 'd'), kept ? new[] { Result(answer) } : new[] { Result(answer), Result(DialogResult.OK) });
            Assert.Contains("Do you want to delete your personal SecureMail configuration file?", seen[0]);
            Assert.Equal(kept, File.Exists(UserConfig));
        }
        finally { File.WriteAllText(UserConfig, SampleConfig); }
    });

    [Fact]
    public void AdSettings_GroupValuesAreWrittenToTheUsersConfigAndReadBack() => Ui(() =>
    {
        // Within field 187, ';' separates key from value and an unescaped ',' separates pairs.
        // "\," and "\;" keep a literal comma or semicolon, and '&' passes through. For example,
        // "sikkerpost;Kommune\, Sikker Post" reads back as sikkerpost=Kommune, Sikker Post.
        var group = SpiritFormat.ParseSettings(@"##B2SPIRIT#:#187#sikkerpost;Kommune\, Sikker Post,social;Social\;Sundhed,team;Team & Co#207#http://proxy.example:8080#209#1");
        var ad = new Ad
        {
            ListValues = SpiritFormat.ParseCSVPairs(group["187"]).ToDictionary(p => p.Key, p => p.Value),
            ProxyServer = SpiritFormat.Single(group["207"]),
            SendTlsAsSecure = SpiritFormat.Single(group["209"]) == "1",
        };
        try
        {
            ad.CreateLocalConfigFile();
            AppSettings read = null;
            // Loading the written file raises no dialog.
            Assert.Empty(Answer(() => read = Settings.Load()));
            Assert.Equal(new[] { "sikkerpost=Kommune, Sikker Post", "social=Social;Sundhed", "team=Team & Co" }, read.ListValues.Select(p => p.Key + "=" + p.Value));
            // AdvancedView was never set on the object, so it reads back false.
            Assert.Equal(("http://proxy.example:8080", true, false), (read.ProxyServer, read.SendTlsAsSecure, read.AdvancedView));
        }
        finally { File.WriteAllText(UserConfig, SampleConfig); }
    });

    [Fact]
    public void CopyFiles_StartsAndItsLoggerWritesUnderTheUsersLogs()
    {
        // Runs CopyFiles.exe from the build output under mono. The test is not wrapped in Ui,
        // because it starts a separate process.
        var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono", "\"" + Path.Combine(Root, "CopyFiles", "bin", Build, "net48", "CopyFiles.exe") + "\"") { UseShellExecute = false });
        // The test fails if the program has not exited within 60 seconds.
        Assert.True(p.WaitForExit(60000));
        Assert.Equal(0, p.ExitCode);
        // A new GUID makes the entry unique, so finding it proves this run wrote it.
        string entry = "CopyFiles " + Guid.NewGuid();
        CopyFiles.Logger.Log(entry);
        // Backslashes are turned into '/' before comparing with Path.Combine.
        string path = CopyFiles.Logger.GetCurrentPath().Replace('\\', '/');
        // The log file is named after today's date in yyyy-MM-dd form under cfg/SecureMail/Logs.
        Assert.Equal(Path.Combine(Tmp, "cfg", "SecureMail", "Logs", DateTime.Now.ToString("yyyy-MM-dd") + ".txt"), path);
        Assert.Contains(entry, File.ReadAllText(path));
    }
}
