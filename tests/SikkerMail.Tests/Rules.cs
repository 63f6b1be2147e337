// The rules the jobs rest on, each with the cases that tell a right rule from a wrong one.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Outlook;
using SikkerMail;
using Xunit;
using static H;

public class Rules
{
    /// <summary>
    /// xUnit builds a new instance for every test case, so Reset runs before each one and no case
    /// sees settings, mail or dialogs left over from another.
    /// </summary>
    public Rules() => Reset();

    /// <summary>
    /// Pairs keep their parsed order and any duplicates, so each expected string checks the order
    /// as well as the content, and an empty list gives "".
    /// </summary>
    static string Pairs(IEnumerable<KeyValuePair<string, string>> list) => string.Join("|", list.Select(p => p.Key + "=" + p.Value));

    /// <summary>
    /// Only text after the "##B2SPIRIT#:" prefix is read; without it the result is empty. An
    /// escaped "\#" stays in the value with its backslash, and the empty field between "##" adds no
    /// pair.
    /// </summary>
    [Theory]
    [InlineData(@"##B2SPIRIT#:#207#http://a\#b#208#1", @"207=http://a\#b|208=1")]
    [InlineData(@"##B2SPIRIT#:#187#k;v##209#true", "187=k;v|209=true")]
    [InlineData(@"#207#http://a#208#1", "")]
    public void SpiritFormat_Settings_SplitOnUnescapedHashes(string attribute, string settings) =>
        Assert.Equal(settings, Pairs(SpiritFormat.ParseSettings(attribute)));

    /// <summary>
    /// Entries split on unescaped ',' and then on the first unescaped ';' only, so "e;f;g" gives
    /// e=f;g. Unlike ParseSettings, escapes are removed. An entry with no unescaped ';' is dropped,
    /// and "k;" gives an empty value.
    /// </summary>
    [Theory]
    [InlineData("k1;v1,k2;v2", "k1=v1|k2=v2")]
    [InlineData(@"a\;b;c\,d,e;f;g", "a;b=c,d|e=f;g")]
    [InlineData("novalue,k;", "k=")]
    [InlineData(@"a\;b,k;v", "k=v")]
    public void SpiritFormat_CsvPairs_SplitOnUnescapedSeparators(string value, string pairs) =>
        Assert.Equal(pairs, Pairs(SpiritFormat.ParseCSVPairs(value)));

    /// <summary>
    /// SendTlsAsSecure is opt-in, so "TRUE" counts but "yes" does not.
    /// AlwaysRemoveUnsecureRecipients and ExtraLogging are opt-out, so empty or "no" still reads
    /// true. ForcedSendSecure of "1" reads false alone but true beside DefaultSendAlwaysAsSecure
    /// true.
    /// </summary>
    [Theory]
    [InlineData("<SendTlsAsSecure>TRUE</SendTlsAsSecure>", "SendTlsAsSecure", true)]
    [InlineData("<SendTlsAsSecure>yes</SendTlsAsSecure>", "SendTlsAsSecure", false)]
    [InlineData("<AlwaysRemoveUnsecureRecipients></AlwaysRemoveUnsecureRecipients>", "AlwaysRemoveUnsecureRecipients", true)]
    [InlineData("<AlwaysRemoveUnsecureRecipients>False</AlwaysRemoveUnsecureRecipients>", "AlwaysRemoveUnsecureRecipients", false)]
    [InlineData("<ExtraLogging>no</ExtraLogging>", "ExtraLogging", true)]
    [InlineData("", "SafePortalAskMe", true)]
    [InlineData("<ForcedSendSecure>1</ForcedSendSecure>", "ForcedSendSecure", false)]
    [InlineData("<DefaultSendAlwaysAsSecure>true</DefaultSendAlwaysAsSecure><ForcedSendSecure>1</ForcedSendSecure>", "ForcedSendSecure", true)]
    public void AppSettings_Flags_ReadOptInOptOutAndCorrected(string xml, string flag, bool value) => Ui(() =>
    {
        try
        {
            AppSettings read = null;
            // Loading must show no dialog at all, or the test fails.
            Assert.Empty(Answer(() => read = Settings.Load(xml)));
            // The flag is found by property name, so each InlineData name must match an
            // AppSettings property exactly.
            Assert.Equal(value, (bool)typeof(AppSettings).GetProperty(flag).GetValue(read));
        }
        finally { File.WriteAllText(UserConfig, SampleConfig); }
    });

    /// <summary>
    /// One case starts a session for a different user; the other points at port 1 on loopback,
    /// where nothing answers. Either way the portal must stay off and the group keeps its plain
    /// caption.
    /// </summary>
    [Theory]
    [InlineData("Other <someone@other.example>", null)]
    [InlineData(null, "http://127.0.0.1:1/")]
    public void Startup_SafePortal_StaysOffWhenRefusedOrUnreachable(string user, string url) => Ui(() =>
    {
        if (user != null) StandInHost.StartSession(user, null);
        if (url != null) M.Config.WebServiceUrl = url;
        try
        {
            Portal(true);
            Assert.False(M.safeportalOkToUse);
            Assert.Equal("SecureMail", Caption("adxRibbonGroupSikkerMail"));
        }
        finally
        {
            // The session and portal are put back even when an assert fails, so later cases start
            // from the same state.
            Session();
            Portal(false);
        }
    });

    [Fact]
    public void Startup_WithoutSettings_SaysSoAndStaysOff() => Ui(() =>
    {
        // The private static "instance" is saved and cleared, and the file deleted, so
        // AppSettings.Instance has to load again and find nothing.
        var singleton = typeof(AppSettings).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic);
        object loaded = singleton.GetValue(null);
        var config = M.Config;
        File.Delete(UserConfig);
        singleton.SetValue(null, null);
        // M.Config is cleared too, so no earlier settings object can stand in for the missing
        // file.
        M.Config = null;
        try
        {
            bool early = false;
            // While the first caller's Init still shows its box, another thread must wait for it.
            var seen = Answer(() => StandInHost.RaiseStartup(M), f =>
            {
                var other = new System.Threading.Thread(() => _ = AppSettings.Instance);
                other.Start();
                // Join returns false if the thread is still blocked after 500 ms; early must stay
                // false, which proves the second reader waited behind the open box.
                early = other.Join(500);
                f.DialogResult = DialogResult.OK;
            }, Result(DialogResult.OK));
            Assert.False(early);
            // seen[0] is the box about the missing file and seen[1] the one that follows it, in
            // that order.
            Assert.Contains("The required configuration file is missing.", seen[0]);
            Assert.Contains("No SecureMail settings were found", seen[1]);
            Assert.False(M.useAddin);
            var mail = StandInHost.NewMail();
            StandInHost.RaiseNewInspector(M, StandInHost.OpenInspector(mail));
            // With useAddin off, opening a new mail must add no user properties.
            Assert.Equal(0, mail.UserProperties.Count);
        }
        finally
        {
            // The singleton, M.Config, useAddin and the config file are all restored, or every
            // later test would run without settings.
            singleton.SetValue(null, loaded);
            M.Config = config;
            M.useAddin = true;
            File.WriteAllText(UserConfig, SampleConfig);
        }
    });

    /// <summary>
    /// A class counts as set when its user property is not "". A name with no address, or one with
    /// "&amp;", still resolves to TLS. SendTlsAsSecure turns TLS from Insecure to SendSecure.
    /// </summary>
    [Theory]
    [InlineData("encrypted@encrypted.example", true, false, "Insecure")]
    [InlineData("secure@secure.example", true, false, "Insecure")]
    [InlineData("tunnel@tunnel.example", true, false, "Tunnel,SendSecure")]
    [InlineData("Anna Andersen", false, false, "TLS,Insecure")]
    [InlineData("Anna Andersen", true, true, "TLS,SendSecure")]
    [InlineData("someone@kommune.example", false, false, "Encrypted,SendSecure")]
    [InlineData("r&d@tls.example", false, false, "TLS,Insecure")]
    public void Category_GivesTheRecipientsClass(string recipient, bool noLocalCertificate, bool tlsAsSecure, string classes) => Ui(() =>
    {
        M.Config.NoLocalCertificate = noLocalCertificate;
        M.Config.SendTlsAsSecure = tlsAsSecure;
        var mail = Open(recipient);
        Assert.Equal(classes, string.Join(",", new[] { "Tunnel", "SecureRecipient", "Encrypted", "TLS", "Insecure", "SendSecure" }
            .Where(p => (string)mail.UserProperties[p].Value != "")));
    });

    /// <summary>
    /// Worked CPR check: with weights 4,3,2,7,6,5,4,3,2,1, 0113901004 sums to 88 = 8×11 and passes;
    /// ending in 5 gives 89 and fails. CVR 22222228 passes its check (66) but is refused by the
    /// proxy instead.
    /// </summary>
    [Theory]
    [InlineData("CPR", "0113901004", "")]
    [InlineData("CPR", "011390-1004", "")]
    [InlineData("CPR", "0113901005", "not valid (modulus 11 check failed):\n0113901005")]
    [InlineData("CVR", "11111115", "not valid (modulus 11 check failed):\n11111115")]
    [InlineData("CPR", "0113901004;0213902008", "e-Boks rejected the following cpr number:\n0213902008 - Ukendt CPR-nummer")]
    [InlineData("CVR", "22222228", "cannot receive this material in e-Boks (not signed up):\n22222228")]
    public void EboksDialog_RefusesNumbersFailingModulus11OrTheProxy(string kind, string numbers, string refusal) => Ui(() =>
    {
        var mail = Open();
        var seen = refusal == ""
            ? Answer(() => Click("btnEboks"), EboksForm(kind, numbers), SelectMailbox(0))
            : Answer(() => Click("btnEboks"), EboksForm(kind, numbers), Result(DialogResult.OK), Press("btnFortryd"));
        if (refusal == "")
        {
            // On success the stored metadata holds the number with its dash removed.
            Assert.Contains(">" + numbers.Replace("-", "") + "</" + kind + "nummerIdentifikator>", Content(mail, "dkalmetadata.xml"));
        }
        else
        {
            // seen[0] is the form itself, so the refusal text is in the second dialog.
            Assert.Contains(refusal, seen[1]);
            Assert.Equal(0, mail.Recipients.Count + mail.Attachments.Count);
            Assert.Null(M.dkal);
        }
    });

    /// <summary>
    /// n is zero-based across the listed numbers: n=1 picks the second CPR, n=2 the third CVR. An n
    /// past the end gives an empty element.
    /// </summary>
    [Theory]
    [InlineData("0113901004;0213902008", "", 1, "<CPRnummerIdentifikator xmlns=\"urn:oio:adir:dagpenge:2009.07.01\">0213902008</CPRnummerIdentifikator>")]
    [InlineData("", "11111114;22222228;33333331", 2, "<CVRnummerIdentifikator xmlns=\"urn:oio:adir:dagpenge:2009.07.01\">33333331</CVRnummerIdentifikator>")]
    [InlineData("", "11111114", 3, "<CVRnummerIdentifikator xmlns=\"urn:oio:adir:dagpenge:2009.07.01\"></CVRnummerIdentifikator>")]
    public void Dkal_MetadataNamesTheNthNumber(string cpr, string cvr, int n, string element) => Ui(() =>
    {
        var mail = Open();
        M.attachDKAL(mail, new DKAL { SystemIdentifikator = "100", AfsendelseModtagerCPR = cpr, AfsendelseModtagerCVR = cvr, MeddelelseTidsfristTekst = "Svar & <send>" }, n);
        string xml = Content(mail, "dkalmetadata.xml");
        // Parsing the XML back must give the raw text, so "&" and "<" have to be escaped when
        // written.
        Assert.Equal("Svar & <send>", System.Xml.Linq.XDocument.Parse(xml).Root.Elements().Single(e => e.Name.LocalName == "MeddelelseTidsfristTekst").Value);
        Assert.Contains("  <AfsendelseModtager>\n    " + element + "\n  </AfsendelseModtager>", xml);
        Assert.DoesNotContain("MeddelelseSvar", xml);
    });

    /// <summary>
    /// 10485760 is 10 × 1024 × 1024. One byte over cancels, whether there are one or two CPR
    /// numbers; with no mailbox a small mail is cancelled too.
    /// </summary>
    [Theory]
    [InlineData("0113901004", 10485760 - 1024, "sikkerpost", "")]
    [InlineData("0113901004", 10485761, "sikkerpost", "The attachments exceed the e-Boks size limit of 10 MB.")]
    [InlineData("0113901004;0213902008", 10485761, "sikkerpost", "The attachments exceed the e-Boks size limit of 10 MB.")]
    [InlineData("0113901004;0213902008", 1000, "", "No certificate mailbox has been selected or is available.")]
    public void EboksSend_IsCancelledOver10MiBOrWithoutMailbox(string cprs, int size, string mailbox, string warning) => Ui(() =>
    {
        var mail = EboksMail(cprs, size, mailbox);
        bool cancelled = warning != "";
        // Send's result must equal cancelled, and exactly one warning box is answered only when
        // the send is cancelled.
        var seen = Answer(() => Assert.Equal(cancelled, Send(mail)), cancelled ? new[] { Result(DialogResult.OK) } : new System.Action<Form>[0]);
        if (cancelled) Assert.Contains(warning, seen.Single()); else Assert.Empty(seen);
        // A cancelled send leaves Sent Items empty; otherwise exactly one item is stored.
        Assert.Equal(cancelled ? 0 : 1, Items(OlDefaultFolders.olFolderSentMail).Count);
    });

    /// <summary>
    /// Each case names the dialogs expected, by the text before the first ':' of each message.
    /// "portal" shows none and sends the insecure recipient apart, marked with the NP header.
    /// </summary>
    [Theory]
    [InlineData("remove", "SendDialog", "secure@secure.example")]
    [InlineData("cancel", "SendDialog", "")]
    [InlineData("auto", "MyMessagebox", "secure@secure.example")]
    [InlineData("portal", "", "secure@secure.example,x@nowhere.example+NP")]
    public void SecureSend_InsecureRecipientsGoAsTheUserOrTheSettingsSay(string how, string dialog, string sent) => Ui(() =>
    {
        M.Config.AlwaysRemoveUnsecureRecipients = how == "auto";
        M.safeportalOkToUse = how == "portal";
        var mail = Open("secure@secure.example", "x@nowhere.example");
        Click("chkSendSikkert");
        string removed = null;
        var answers = new Dictionary<string, System.Action<Form>[]>
        {
            ["remove"] = new[] { Insecure("rbRemoveFromList") },
            ["cancel"] = new[] { Press("btnCancel") },
            ["auto"] = new System.Action<Form>[] { f => { removed = F<TextBox>(f, "textBoxRecipients").Text; Press("btnOK")(f); } },
            ["portal"] = new System.Action<Form>[0],
        };
        // Send must return true in all four cases, including cancel.
        var seen = Answer(() => Assert.True(Send(mail)), answers[how]);
        Assert.Equal(dialog, string.Join(",", seen.Select(s => s.Split(':')[0])));
        Assert.Equal(sent, string.Join(",", Items(OlDefaultFolders.olFolderSentMail).Select(m => m.Recipients[1].Name + (m.Headers.ContainsKey("X-Fenriria-NP") ? "+NP" : "")).OrderBy(r => r)));
        // Only a cancelled send leaves the mail in Drafts.
        Assert.Equal(how == "cancel", Items(OlDefaultFolders.olFolderDrafts).Contains(mail));
        // In the automatic case the box lists the removed recipient before it is confirmed.
        Assert.Equal(how == "auto" ? "x@nowhere.example" : null, removed);
    });
}
