// The host side of the tests: one mail session and one add-in module per process, as the host
// loads them, on one UI thread; the services stand-in on a free loopback port; the shipped texts
// and sample settings in temporary folders that %programdata% and $XDG_CONFIG_HOME point at.
// AppSettings, AdSettings and the Logger read their files once per process, so every test shares
// this one configuration; a test that needs another flag sets it on H.M.Config and Reset puts the
// sample's values back.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Outlook;
using SikkerMail;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class H
{
    public const string EboksAddress = "eboks@kommune.example";
    public static readonly string Root = Path.GetFullPath(Path.Combine(Src(), "..", ".."));
    public static readonly string Tmp = Path.Combine(Path.GetTempPath(), "sikkermail-tests-" + Process.GetCurrentProcess().Id);
    public static readonly string UserConfig = Path.Combine(Tmp, "cfg", "SecureMail", "SecureMail.config");
    public static string SampleConfig;
    public static int Port;
    public static AddinModule M;
    static Process services;
    static Dictionary<MemberInfo, object> sample = new Dictionary<MemberInfo, object>();
    static Control ui;
    static Inspector open;
    static bool stuck;

    static string Src([CallerFilePath] string path = "") => Path.GetDirectoryName(path);

    static readonly Lazy<bool> init = new Lazy<bool>(Init);

    static bool Init()
    {
        Environment.SetEnvironmentVariable("programdata", Path.Combine(Tmp, "pd"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Tmp, "cfg"));
        string shipped = Path.Combine(Root, "SikkerMail", "ProgramData", "SecureMail");
        Directory.CreateDirectory(Path.Combine(Tmp, "pd", "SecureMail"));
        File.Copy(Path.Combine(shipped, "App.config"), Path.Combine(Tmp, "pd", "SecureMail", "App.config"));
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        SampleConfig = File.ReadAllText(Path.Combine(shipped, "SecureMail.config")).Replace("127.0.0.1:8765", "127.0.0.1:" + Port);
        Directory.CreateDirectory(Path.GetDirectoryName(UserConfig));
        File.WriteAllText(UserConfig, SampleConfig);
        string exe = Path.Combine(Root, "stubs", "Services", "bin", Build, "net48", "Services.exe");
        services = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + Port) { UseShellExecute = false, RedirectStandardOutput = true });
        var listening = new ManualResetEventSlim();
        services.OutputDataReceived += (s, e) => listening.Set();
        services.BeginOutputReadLine();
        listening.Wait(TimeSpan.FromSeconds(30));
        AppDomain.CurrentDomain.DomainUnload += (s, e) => Stop();
        AppDomain.CurrentDomain.ProcessExit += (s, e) => Stop();
        var started = new ManualResetEventSlim();
        var thread = new Thread(() =>
        {
            ui = new Control();
            ui.CreateControl();
            started.Set();
            System.Windows.Forms.Application.Run();
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.IsBackground = true;
        thread.Start();
        started.Wait();
        Ui(() =>
        {
            Session();
            M = new AddinModule();
            Assert.Empty(Answer(() =>
            {
                StandInHost.RaiseStartup(M);
                StandInHost.CompleteStartup(M);
            }));
            foreach (MemberInfo m in typeof(AppSettings).GetMembers(BindingFlags.Public | BindingFlags.Instance).Where(m => m is FieldInfo || m is PropertyInfo))
                sample[m] = Get(m, M.Config);
        });
        return true;
    }

#if DEBUG
    public const string Build = "Debug";
#else
    public const string Build = "Release";
#endif

    static void Stop()
    {
        try { if (!services.HasExited) services.Kill(); } catch { }
        try { Directory.Delete(Tmp, true); } catch { }
    }

    static object Get(MemberInfo m, object o) => m is PropertyInfo p ? p.GetValue(o) : ((FieldInfo)m).GetValue(o);

    public static void Session() => StandInHost.StartSession("Test User <user@kommune.example>", new Dictionary<string, string> { { "Anna Andersen", "anna@tls.example" } });

    /// <summary>Runs the action on the UI thread and passes back what it threw.</summary>
    public static void Ui(Action action)
    {
        // After a timeout the UI thread is still stuck in that test: the rest fail at once.
        if (stuck)
            throw new TimeoutException("The UI thread is still stuck in an earlier test.");
        Exception error = null;
        var done = new ManualResetEventSlim();
        ui.BeginInvoke((Action)(() =>
        {
            try { action(); } catch (Exception e) { error = e; } finally { done.Set(); }
        }));
        if (!done.Wait(TimeSpan.FromMinutes(2)))
        {
            stuck = true;
            throw new TimeoutException("The UI thread did not finish the test.");
        }
        if (error != null)
            ExceptionDispatchInfo.Capture(error).Throw();
    }

    /// <summary>A fresh session, no open mail, and the sample's settings back on the loaded Config.</summary>
    public static void Reset()
    {
        _ = init.Value;
        Ui(() =>
        {
            Close();
            Session();
            foreach (var s in sample)
            {
                if (s.Key is PropertyInfo p) p.SetValue(M.Config, s.Value); else ((FieldInfo)s.Key).SetValue(M.Config, s.Value);
            }
            M.safeportalOkToUse = M.safeportalAskMe = false;
            M.dkal = null;
        });
    }

    public static T F<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

    public static T C<T>(string name) where T : ADXRibbonControl => F<T>(M, name);

    public static void Click(string name) => StandInHost.Click(C<ADXRibbonControl>(name));

    /// <summary>Pumps the UI thread's messages until the condition holds.</summary>
    public static void Wait(Func<bool> done, int ms = 20000, bool fail = true)
    {
        var sw = Stopwatch.StartNew();
        while (!done())
        {
            if (sw.ElapsedMilliseconds > ms)
            {
                Assert.False(fail, "timed out waiting");
                return;
            }
            System.Windows.Forms.Application.DoEvents();
            Thread.Sleep(20);
        }
    }

    public static MAPIFolder Folder(OlDefaultFolders f) => new Microsoft.Office.Interop.Outlook.Application().GetNamespace("MAPI").GetDefaultFolder(f);

    public static List<MailItem> Items(OlDefaultFolders f) => Folder(f).Items.Cast<MailItem>().ToList();

    /// <summary>Opens a new mail as the host does, adds the recipients and waits for the
    /// classification that the add-in's timer starts.</summary>
    public static MailItem Open(params string[] recipients) => Show(StandInHost.NewMail(), recipients);

    public static MailItem Show(MailItem mail, params string[] recipients)
    {
        open = StandInHost.OpenInspector(mail);
        Action show = () =>
        {
            StandInHost.RaiseNewInspector(M, open);
            foreach (string r in recipients)
                mail.Recipients.Add(r);
        };
        Classified(show);
        return mail;
    }

    public static void Add(MailItem mail, string recipient) => Classified(() => mail.Recipients.Add(recipient));

    /// <summary>Runs the change and waits until the add-in's check of the recipients is over.</summary>
    static void Classified(Action change)
    {
        int checks = 0;
        var working = C<ADXRibbonLabel>("lblWorking");
        System.ComponentModel.PropertyChangedEventHandler done = (s, e) => { if (!working.Visible) Interlocked.Increment(ref checks); };
        working.PropertyChanged += done;
        try
        {
            change();
            Wait(() => checks > 0);
        }
        finally { working.PropertyChanged -= done; }
    }

    /// <summary>Closes the open mail and lets a check of its recipients that had already started end.</summary>
    public static void Close()
    {
        if (open != null)
            StandInHost.RaiseInspectorClose(M, open);
        open = null;
        Thread.Sleep(100);
        lock (F<object>(M, "updateLock")) { }
    }

    /// <summary>The host restarted with SafePortal on or off in the settings.</summary>
    public static void Portal(bool on)
    {
        M.Config.UseSafePortal = on;
        StandInHost.RaiseStartup(M);
        M.safeportalOkToUse &= on;
    }

    public static string Caption(string control) => C<ADXRibbonControl>(control).Caption;

    public static string Content(MailItem mail, string attachment)
    {
        string file = Path.Combine(Tmp, "saved");
        mail.Attachments.Cast<Attachment>().Single(a => a.FileName == attachment).SaveAsFile(file);
        return File.ReadAllText(file);
    }

    public static string Between(string s, string from, string to)
    {
        int i = s.IndexOf(from) + from.Length;
        return s.Substring(i, s.IndexOf(to, i) - i);
    }

    /// <summary>A mail as the e-Boks dialog leaves it, with an attachment of the given size.</summary>
    public static MailItem EboksMail(string cprs, int size, string mailbox = "sikkerpost")
    {
        M.SaveToRegistry("AfsenderSystemEBoks", mailbox);
        var mail = Open(EboksAddress);
        mail.Subject = "Brev";
        string file = Path.Combine(Tmp, "bilag.pdf");
        File.WriteAllBytes(file, new byte[size]);
        mail.Attachments.Add(file);
        M.dkal = new DKAL { SystemIdentifikator = "100", AfsendelseModtagerCPR = cprs, MeddelelseIndholdstypeIdentifikator = "1001" };
        M.dkal.GenerateNewMeddelelseIdentifikator(M.dkal);
        M.attachDKAL(mail, M.dkal, 0);
        return mail;
    }

    public static Action<Form> Mailbox(string name) => f => { F<ComboBox>(f, "cmbFunktionsPostkasser").SelectedItem = name; Press("btnOK")(f); };

    public static Action<Form> SelectMailbox(int index) => f => { F<ComboBox>(f, "cmbFunktionsPostkasser").SelectedIndex = index; Press("btnOK")(f); };

    public static Action<Form> Insecure(string choice) => f => { F<RadioButton>(f, choice).PerformClick(); Press("btnOK")(f); };

    /// <summary>Fills the e-Boks dialog for sender system 100, material 1001, reply to mailbox 11
    /// about 111, and saves; the focus leaves a P-number box that was filled.</summary>
    public static Action<Form> EboksForm(string kind, string numbers, string pNumber = "") => f =>
    {
        F<ComboBox>(f, "cmbAfsenderSystem").SelectedValue = "100";
        F<ComboBox>(f, "cmbModtagerType").SelectedValue = kind;
        F<TextBox>(f, "txtCvrCpr").Text = numbers;
        F<TextBox>(f, "txtPnummer").Text = pNumber;
        if (pNumber != "") { F<TextBox>(f, "txtPnummer").Focus(); F<Button>(f, "btnDanOgAfslut").Focus(); } // the user leaves the box
        F<ComboBox>(f, "cmbMateriale").SelectedValue = "1001";
        F<ComboBox>(f, "cmbAfhentningSystem").SelectedValue = "1";
        F<ComboBox>(f, "cmbSvartype").SelectedValue = "angivet";
        F<ComboBox>(f, "cmbPostbox").SelectedValue = "11";
        F<ComboBox>(f, "cmbSubject").SelectedValue = "111";
        F<TextBox>(f, "txtTidsfristDato").Text = "";
        Press("btnDanOgAfslut")(f);
    };

    /// <summary>Raises ItemSend; when the add-in does not cancel, the host sends the item.</summary>
    public static bool Send(MailItem mail)
    {
        bool cancelled = StandInHost.RaiseItemSend(M, mail);
        if (!cancelled)
            mail.Send();
        return cancelled;
    }

    /// <summary>Runs the action while a timer answers the modal dialogs it opens, in order: each
    /// answer gets the topmost dialog. A dialog left over when the answers run out is cancelled.
    /// Gives each dialog seen as "type: caption: text".</summary>
    public static List<string> Answer(Action action, params Action<Form>[] answers)
    {
        var seen = new List<string>();
        var busy = new HashSet<Form>();
        Form last = null;
        Exception error = null;
        int next = 0;
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            Form top = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal && !"host".Equals(f.Tag));
            if (top == null || top == last || busy.Contains(top))
                return;
            last = top;
            seen.Add(top.GetType().Name + ": " + top.Text + ": " + (top.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(top) ?? ""));
            Action<Form> answer = next < answers.Length ? answers[next++] : (f => f.DialogResult = DialogResult.Cancel);
            busy.Add(top);
            top.BeginInvoke((Action)(() =>
            {
                try { answer(top); } catch (Exception x) { error = error ?? x; top.DialogResult = DialogResult.Cancel; }
                busy.Remove(top);
            }));
        };
        timer.Start();
        try { action(); } finally { timer.Stop(); timer.Dispose(); }
        if (error != null)
            ExceptionDispatchInfo.Capture(error).Throw();
        Assert.True(next == answers.Length, "dialogs seen: " + string.Join(" | ", seen));
        return seen;
    }

    public static Action<Form> Result(DialogResult r) => f => f.DialogResult = r;

    public static Action<Form> Press(string button) => f => F<Button>(f, button).PerformClick();

    /// <summary>Shows a window for the mail, as the host's inspector, puts the pointer in it and
    /// types the keys through the X server (XTest), so that they arrive through the message loop.</summary>
    public static void Type(params int[] keysyms)
    {
        var form = new Form { Tag = "host", Text = "Inspector", StartPosition = FormStartPosition.Manual, Location = new System.Drawing.Point(50, 50) };
        var box = new TextBox { Dock = DockStyle.Top };
        form.Controls.Add(box);
        var timer = new System.Windows.Forms.Timer { Interval = 300 };
        int step = 0;
        timer.Tick += (s, e) =>
        {
            step++;
            if (step == 1)
            {
                var r = form.RectangleToScreen(box.Bounds);
                X.Move(r.X + 5, r.Y + 5);
                form.Activate();
                box.Focus();
            }
            else if (step == 2)
                X.Press(keysyms);
            else if (step > 4 && System.Windows.Forms.Application.OpenForms.Cast<Form>().All(f => f == form))
            {
                timer.Stop();
                form.Close();
            }
        };
        form.Shown += (s, e) => timer.Start();
        form.ShowDialog();
        timer.Dispose();
    }

    static class X
    {
        [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] static extern byte XKeysymToKeycode(IntPtr d, IntPtr keysym);
        [DllImport("libX11.so.6")] static extern int XFlush(IntPtr d);
        [DllImport("libXtst.so.6")] static extern int XTestFakeKeyEvent(IntPtr d, uint keycode, bool press, UIntPtr delay);
        [DllImport("libXtst.so.6")] static extern int XTestFakeMotionEvent(IntPtr d, int screen, int x, int y, UIntPtr delay);
        static readonly IntPtr d = XOpenDisplay(IntPtr.Zero);

        public static void Move(int x, int y)
        {
            XTestFakeMotionEvent(d, -1, x, y, UIntPtr.Zero);
            XFlush(d);
        }

        public static void Press(int[] keysyms)
        {
            foreach (int k in keysyms)
                XTestFakeKeyEvent(d, XKeysymToKeycode(d, (IntPtr)k), true, UIntPtr.Zero);
            foreach (int k in Enumerable.Reverse(keysyms))
                XTestFakeKeyEvent(d, XKeysymToKeycode(d, (IntPtr)k), false, UIntPtr.Zero);
            XFlush(d);
        }
    }
}

/// <summary>AppSettings read through its own code path from the user's SecureMail.config.</summary>
class Settings : AppSettings
{
    public static AppSettings Load(string body = null)
    {
        if (body != null)
            File.WriteAllText(H.UserConfig, "<SecureMail>" + body + "</SecureMail>");
        var s = new Settings();
        typeof(AppSettings).GetMethod("Init", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(s, null);
        return s;
    }
}

class Ad : AdSettings
{
}
