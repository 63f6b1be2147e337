// Stand-in host window (not the real mail client): the add-in's ribbon, one open mail (To, Cc,
// Bcc, Subject, Body, attachments), the buttons New, Send, Close, Reply and Attach, and the
// folders Inbox, Outbox, Sent Items and Drafts. It raises the client's events through
// StandInHost and writes each item that reaches Sent Items to standard output.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Outlook;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    public class HostWindow : Form
    {
        private static readonly OlDefaultFolders[] FolderIds =
        {
            OlDefaultFolders.olFolderInbox, OlDefaultFolders.olFolderOutbox, OlDefaultFolders.olFolderSentMail, OlDefaultFolders.olFolderDrafts
        };
        private static readonly string[] FolderNames = { "Inbox", "Outbox", "Sent Items", "Drafts" };

        private readonly ADXAddinModule module;
        private readonly Outlook.Application app = new Outlook.Application();
        private readonly ToolStrip ribbon = new ToolStrip { LayoutStyle = ToolStripLayoutStyle.Flow };
        private readonly Dictionary<ToolStripItem, ADXRibbonControl> ribbonItems = new Dictionary<ToolStripItem, ADXRibbonControl>();
        private readonly Dictionary<ADXRibbonControl, ADXRibbonControl> parents = new Dictionary<ADXRibbonControl, ADXRibbonControl>();
        private readonly TableLayoutPanel compose = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
        private readonly TextBox to = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox cc = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox bcc = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox subject = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox body = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical };
        private readonly Label attachments = new Label { Dock = DockStyle.Fill, AutoSize = true };
        private readonly ListBox[] folderLists = new ListBox[4];
        private readonly HashSet<MailItem> printed = new HashSet<MailItem>();
        private readonly Timer refresh = new Timer { Interval = 500 };
        private Inspector inspector;
        private MailItem mail;
        private ListBox chosenList;

        public HostWindow(ADXAddinModule module, string user)
        {
            this.module = module;
            Text = "Stand-in mail client - " + user;
            Size = new Size(1250, 850);

            compose.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            compose.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            AddRow("To", to, SizeType.AutoSize);
            AddRow("Cc", cc, SizeType.AutoSize);
            AddRow("Bcc", bcc, SizeType.AutoSize);
            AddRow("Subject", subject, SizeType.AutoSize);
            AddRow("Attachments", attachments, SizeType.AutoSize);
            AddRow("Body", body, SizeType.Percent);
            to.Leave += (s, e) => SyncRecipients();
            cc.Leave += (s, e) => SyncRecipients();
            bcc.Leave += (s, e) => SyncRecipients();
            subject.TextChanged += (s, e) => { if (mail != null) mail.Subject = subject.Text; };
            body.TextChanged += (s, e) => { if (mail != null) mail.Body = body.Text; };

            var folders = new TableLayoutPanel { Dock = DockStyle.Right, Width = 480, ColumnCount = 1, RowCount = 4 };
            for (int i = 0; i < 4; i++)
            {
                var list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false, Tag = new MailItem[0] };
                list.SelectedIndexChanged += (s, e) => chosenList = list;
                var group = new GroupBox { Text = FolderNames[i], Dock = DockStyle.Fill };
                group.Controls.Add(list);
                folders.Controls.Add(group);
                folders.RowStyles.Add(new RowStyle(SizeType.Percent, 25));
                folderLists[i] = list;
            }

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            AddButton(buttons, "New", () => Open(StandInHost.NewMail()));
            AddButton(buttons, "Send", Send);
            AddButton(buttons, "Close", CloseMail);
            AddButton(buttons, "Reply", Reply);
            AddButton(buttons, "Attach file...", Attach);

            Controls.Add(compose);
            Controls.Add(folders);
            Controls.Add(buttons);
            Controls.Add(ribbon);
            BuildRibbon();
            ShowMail();
            refresh.Tick += (s, e) => RefreshAll();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            RefreshAll();
            StandInHost.RaiseStartup(module);
            StandInHost.CompleteStartup(module);
            RefreshRibbon();
            refresh.Start();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            CloseMail();
            base.OnFormClosing(e);
        }

        private void AddRow(string label, Control field, SizeType size)
        {
            compose.RowStyles.Add(new RowStyle(size, 100));
            compose.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            compose.Controls.Add(field);
        }

        private static void AddButton(Control panel, string text, Action action)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (s, e) => action();
            panel.Controls.Add(button);
        }

        // Ribbon: the module's controls in the order of its tabs and groups, each kept current.
        private void BuildRibbon()
        {
            // Tabs and groups become bold labels in one flat strip of items, unlike the real
            // ribbon, which shows tabs as pages and groups as framed sections.
            IList<ADXRibbonControl> all = StandInHost.RibbonControls(module);
            var ordered = new List<ADXRibbonControl>();
            foreach (ADXRibbonControl tab in all.OfType<ADXRibbonTab>())
            {
                Walk(tab, ordered);
            }
            ordered.AddRange(all.Where(c => !ordered.Contains(c)));
            foreach (ADXRibbonControl control in ordered)
            {
                ToolStripItem item;
                if (control is ADXRibbonMenu menu)
                {
                    var dropDown = new ToolStripDropDownButton();
                    dropDown.DropDownItems.Add("(empty)").Enabled = false;
                    dropDown.DropDownOpening += (s, e) => FillMenu(dropDown, menu);
                    item = dropDown;
                }
                else if (control is ADXRibbonButton || control is ADXRibbonCheckBox)
                {
                    item = new ToolStripButton();
                    item.Click += (s, e) => StandInHost.Click(control);
                }
                else if (control is ADXRibbonSeparator)
                {
                    item = new ToolStripSeparator();
                }
                else if (control is ADXRibbonBox)
                {
                    continue;
                }
                else
                {
                    item = new ToolStripLabel();
                    if (control is ADXRibbonTab || control is ADXRibbonGroup)
                    {
                        item.Font = new Font(item.Font, FontStyle.Bold);
                    }
                }
                ribbonItems.Add(item, control);
                ribbon.Items.Add(item);
            }
            foreach (ADXRibbonControl control in all)
            {
                // The add-in changes its controls from pool threads too: refresh on the UI thread.
                control.PropertyChanged += (s, e) => { if (IsHandleCreated) BeginInvoke((Action)RefreshRibbon); };
            }
            RefreshRibbon();
        }

        private void Walk(ADXRibbonControl control, List<ADXRibbonControl> ordered)
        {
            ordered.Add(control);
            foreach (ADXRibbonControl child in control.Controls)
            {
                parents[child] = control;
                Walk(child, ordered);
            }
        }

        private void RefreshRibbon()
        {
            foreach (KeyValuePair<ToolStripItem, ADXRibbonControl> pair in ribbonItems)
            {
                pair.Key.Text = TextOf(pair.Value);
                pair.Key.ToolTipText = pair.Value.ScreenTip;
                pair.Key.Visible = Inherited(pair.Value, c => c.Visible);
                pair.Key.Enabled = Inherited(pair.Value, c => c.Enabled);
            }
        }

        private bool Inherited(ADXRibbonControl control, Func<ADXRibbonControl, bool> state)
        {
            while (control != null)
            {
                if (!state(control))
                {
                    return false;
                }
                parents.TryGetValue(control, out control);
            }
            return true;
        }

        private static string TextOf(ADXRibbonControl control)
        {
            string text = (control.Caption ?? "").Trim();
            if (control is ADXRibbonCheckBox box)
            {
                // A check box is shown as a plain button whose text starts with [x] or [ ], where
                // the real ribbon draws an actual box.
                text = (box.Pressed ? "[x] " : "[ ] ") + text;
            }
            if (control.ImageList != null && control.Image >= 0 && control.Image < control.ImageList.Images.Keys.Count)
            {
                // The control's image is shown only as its image-list key in braces after the
                // caption, not as a picture as the real ribbon would show it.
                text += " {" + control.ImageList.Images.Keys[control.Image] + "}";
            }
            return text;
        }

        private void FillMenu(ToolStripDropDownButton dropDown, ADXRibbonMenu menu)
        {
            dropDown.DropDownItems.Clear();
            foreach (ADXRibbonControl control in StandInHost.OpenMenu(menu))
            {
                ADXRibbonControl entry = control;
                dropDown.DropDownItems.Add(TextOf(entry), null, (s, e) => { if (entry is ADXRibbonButton) StandInHost.Click(entry); });
            }
            if (dropDown.DropDownItems.Count == 0)
            {
                dropDown.DropDownItems.Add("(empty)").Enabled = false;
            }
        }

        // The open mail.
        private void Open(MailItem item)
        {
            CloseMail();
            mail = item;
            inspector = StandInHost.OpenInspector(item);
            ShowMail();
            StandInHost.RaiseNewInspector(module, inspector);
            RefreshAll();
        }

        private void CloseMail()
        {
            if (inspector == null)
            {
                return;
            }
            Inspector closing = inspector;
            inspector = null;
            mail = null;
            StandInHost.RaiseInspectorClose(module, closing);
            ShowMail();
        }

        private void Send()
        {
            if (mail == null)
            {
                return;
            }
            SyncRecipients();
            MailItem item = mail;
            if (!StandInHost.RaiseItemSend(module, item))
            {
                try
                {
                    item.Send();
                }
                catch (InvalidOperationException ex)
                {
                    MessageBox.Show(this, ex.Message, "Send");
                    return;
                }
                CloseMail();
            }
            else if (!FolderItems().Any(items => items.Contains(item)))
            {
                // The add-in sent copies of its own and deleted the item: its window closes.
                CloseMail();
            }
            RefreshAll();
        }

        private void Reply()
        {
            if (chosenList != null && chosenList.SelectedIndex >= 0)
            {
                MailItem original = ((MailItem[])chosenList.Tag)[chosenList.SelectedIndex];
                OlDefaultFolders folder = FolderIds[Array.IndexOf(folderLists, chosenList)];
                // Unlike the real client, where the explorer's current folder follows the user's
                // own navigation, this window never changes it when a list is clicked and sets it
                // only here, to the folder whose list the replied-to mail was chosen from.
                app.ActiveExplorer().CurrentFolder = app.GetNamespace("MAPI").GetDefaultFolder(folder);
                Open(StandInHost.Reply(original));
            }
        }

        private void Attach()
        {
            using (var dialog = new OpenFileDialog())
            {
                if (mail != null && dialog.ShowDialog(this) == DialogResult.OK)
                {
                    mail.Attachments.Add(dialog.FileName);
                    ShowMail();
                }
            }
        }

        /// <summary>
        /// Makes the recipients of each kind those named in its box (";" or "," between names):
        /// removed ones through Recipients.Remove, new ones through Recipients.Add and Type.
        /// </summary>
        private void SyncRecipients()
        {
            if (mail == null)
            {
                return;
            }
            var boxes = new[] { to, cc, bcc };
            for (int type = 1; type <= 3; type++)
            {
                List<string> wanted = boxes[type - 1].Text.Split(';', ',').Select(n => n.Trim()).Where(n => n.Length > 0).ToList();
                for (int i = mail.Recipients.Count; i >= 1; i--)
                {
                    Recipient recipient = mail.Recipients[i];
                    if (recipient.Type == type && !wanted.Remove(recipient.Name))
                    {
                        mail.Recipients.Remove(i);
                    }
                }
                foreach (string name in wanted)
                {
                    mail.Recipients.Add(name).Type = type;
                }
            }
        }

        /// <summary>
        /// Shows the open mail as it is now; a recipient box being edited is left alone.
        /// </summary>
        private void ShowMail()
        {
            bool open = mail != null;
            compose.Enabled = open;
            SetText(to, open ? mail.To : "", true);
            SetText(cc, open ? mail.CC : "", true);
            SetText(bcc, open ? mail.BCC : "", true);
            SetText(subject, open ? mail.Subject : "", false);
            SetText(body, open ? mail.Body : "", false);
            attachments.Text = open ? string.Join(", ", mail.Attachments.Cast<Attachment>().Select(a => a.FileName)) : "";
        }

        private static void SetText(TextBox box, string text, bool keepWhileEditing)
        {
            if (box.Text != text && !(keepWhileEditing && box.Focused))
            {
                box.Text = text;
            }
        }

        // Folders, and Sent Items to standard output.
        private IEnumerable<MailItem[]> FolderItems()
        {
            return FolderIds.Select(id => app.GetNamespace("MAPI").GetDefaultFolder(id).Items.Cast<MailItem>().ToArray());
        }

        private void RefreshAll()
        {
            ShowMail();
            MailItem[][] folders = FolderItems().ToArray();
            ListBox chosen = chosenList;
            for (int i = 0; i < 4; i++)
            {
                ListBox list = folderLists[i];
                string[] lines = folders[i].Select(m => m.Subject + "   from: " + m.SenderEmailAddress + "   to: " + m.To + (m.CC.Length > 0 ? "; cc: " + m.CC : "") + (m.BCC.Length > 0 ? "; bcc: " + m.BCC : "")).ToArray();
                list.Tag = folders[i];
                if (!lines.SequenceEqual(list.Items.Cast<string>()))
                {
                    int selected = list.SelectedIndex;
                    list.Items.Clear();
                    list.Items.AddRange(lines);
                    list.SelectedIndex = selected < lines.Length ? selected : -1;
                }
            }
            chosenList = chosen;
            foreach (MailItem item in folders[2].Where(printed.Add))
            {
                Print(item);
            }
        }

        private static void Print(MailItem item)
        {
            Console.WriteLine("Sent: " + item.Subject);
            foreach (Recipient recipient in item.Recipients)
            {
                // An address-book entry's address is Exchange-style; its SMTP address is shown.
                string address = recipient.Address.StartsWith("/") ? new Redemption.MAPIUtils().HrGetOneProp(recipient.AddressEntry, 0x39FE001E) : recipient.Address;
                Console.WriteLine("  " + new[] { "To", "Cc", "Bcc" }[recipient.Type - 1] + ": " + recipient.Name + " <" + address + ">");
            }
            foreach (Attachment attachment in item.Attachments)
            {
                Console.WriteLine("  Attachment: " + attachment.FileName + " (" + AttachmentSize(attachment) + " bytes)");
            }
            foreach (KeyValuePair<string, string> header in item.Headers)
            {
                Console.WriteLine("  Header: " + header.Key + ": " + header.Value);
            }
            Console.Out.Flush();
        }

        private static long AttachmentSize(Attachment attachment)
        {
            string path = Path.Combine(Path.GetTempPath(), "OutlookHost-" + Guid.NewGuid().ToString("N"));
            attachment.SaveAsFile(path);
            long size = new FileInfo(path).Length;
            File.Delete(path);
            return size;
        }
    }
}
