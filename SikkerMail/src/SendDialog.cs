/*
 * Shows a modal WinForms dialog that asks how to continue a send, using one of four tab pages:
 * pick a team mailbox from a list, accept a single team mailbox, handle unsecured recipients, or
 * handle recipients reachable only through the secure portal. Each non-default constructor runs
 * InitializeComponent, stores the language dictionary, fills one page's labels and recipient box,
 * then selects that page. The tab control sits 21 px above the client area, so its header strip is
 * off-screen. Radio button and combo box handlers then update the selection codes and mailbox key
 * and value and enable OK.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;

namespace SikkerMail
{
    /// <summary>
    /// Modal choice shown before an encrypted send; each constructor fills one tab page and selects
    /// it, and the caller reads selectionUsikker, selectionSafePortal, fpkKey and fpkValue after
    /// the dialog closes.
    /// </summary>
    public class SendDialog : Form
    {
        /// <summary>
        /// Key of the chosen team mailbox. The single-mailbox constructor or the combo box handler
        /// sets it; it is null until then, null again when typed text matches no mailbox, and an
        /// empty string after the combo box is cleared.
        /// </summary>
        string _fpkKey;
        string _fpkValue;
        int _selectionUsikker;
        int _selectionSafePortal;

        public string fpkKey
        {
            get { return _fpkKey; }
            set { _fpkKey = value; }
        }

        public string fpkValue
        {
            get { return _fpkValue; }
            set { _fpkValue = value; }
        }

        /// <summary>
        /// 0 means no choice made yet, 1 means send unsecured, 2 means remove the recipients; the
        /// value is only set by the radio button click handlers.
        /// </summary>
        public int selectionUsikker
        {
            get { return _selectionUsikker; }
            set { _selectionUsikker = value; }
        }
        /// <summary>
        /// Same codes as selectionUsikker plus 3 for the secure portal; the safe-portal constructor
        /// starts it at 3 to match the radio button that the designer checks by default.
        /// </summary>
        public int selectionSafePortal
        {
            get { return _selectionSafePortal; }
            set { _selectionSafePortal = value; }
        }
        private Dictionary<string, string> funktionsPostkasser;
        /// <summary>
        /// Every constructor except the default one assigns this before its first GetLocalText
        /// call, because GetLocalText reads it on each call.
        /// </summary>
        private Dictionary<string, string> Local_Language;

        #region Constructors

        /// <summary>
        /// Only designer state applies here: the first tab page is selected and OK starts disabled.
        /// </summary>
        public SendDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Recipients arrive as one comma-separated string; a single trailing comma is dropped, so
        /// "a,b," is shown as two lines and counts as plural.
        /// </summary>
        public SendDialog(Dictionary<string, string> local_Language, string recipientlist, bool safeportal, bool onlyUnsecureResipients)
        {
            InitializeComponent();
            // These match the int defaults; the other constructors leave both fields at 0 as well.
            _selectionUsikker = 0;
            _selectionSafePortal = 0;

            recipientlist = RemoveTailingComma(recipientlist);
            Local_Language = local_Language;

            // With no comma left the list holds one recipient, so the singular label texts are
            // used.
            if (!recipientlist.Contains(","))
            {
                lblHeaderUsikker.Text = GetLocalText("1040");
                rbRemoveFromList.Text = GetLocalText("1041");
                lblHeaderSafePortal.Text = GetLocalText("1042");
                rbRemoveFromList_SafePortal.Text = GetLocalText("1041");
            }
            else
            {
                lblHeaderUsikker.Text = GetLocalText("1043");
                rbRemoveFromList.Text = GetLocalText("1044");
                lblHeaderSafePortal.Text = GetLocalText("1045");
                rbRemoveFromList_SafePortal.Text = GetLocalText("1044");
            }

            // When every recipient is unsecured, removing them would leave no one to send to, so
            // the remove options are disabled.
            rbRemoveFromList.Enabled = !onlyUnsecureResipients;
            rbRemoveFromList_SafePortal.Enabled = !onlyUnsecureResipients;

            if (safeportal)
            {
                // The spaces around the caption keep a gap between the group-box border line and
                // the text, as in the designer caption.
                gbSafePortal.Text = " " + GetLocalText("1054") + " ";
                rbSendInsecure_SafePortal.Text = GetLocalText("1055");
                // This overwrites the remove-option text set above, so the singular/plural wording
                // on this button does not survive.
                rbRemoveFromList_SafePortal.Text = GetLocalText("1056");
                rbSafePortal.Text = GetLocalText("1057");

                // The portal option starts checked, so OK is enabled at once; on the unsecured tab
                // OK stays disabled until a radio button is clicked.
                _selectionSafePortal = 3;
                // Commas become line breaks so each recipient gets its own line in the read-only
                // box; Select(0, 0) clears the initial text selection.
                textBoxSafePortal.Text = recipientlist.Replace(",", Environment.NewLine);
                textBoxSafePortal.Select(0, 0);
                btnOK.Enabled = true;
                tabControlSendDialog.SelectedTab = tabPage4;
            }
            else
            {
                gbInsecure.Text = " " + GetLocalText("1054") + " ";
                rbSendInsecure.Text = GetLocalText("1055");
                // As on the portal tab, this replaces the singular or plural remove text chosen
                // earlier in this constructor.
                rbRemoveFromList.Text = GetLocalText("1056");

                // No selection code is set on this path, so selectionUsikker stays 0 unless the
                // user clicks a radio button.
                textBoxUsikker.Text = recipientlist.Replace(",", Environment.NewLine);
                textBoxUsikker.Select(0, 0);
                tabControlSendDialog.SelectedTab = tabPage2;
            }
        }

        /// <summary>
        /// Several team mailboxes: the user picks one from the combo box, and OK stays disabled
        /// until a non-empty choice is made.
        /// </summary>
        public SendDialog(Dictionary<string, string> local_Language, string recipientlist, Dictionary<string, string> funktionspostkasser, string defaultfpk)
        {
            InitializeComponent();

            int cmbMaxLength = 0;

            // Kept for the combo box handler, which maps the chosen display value back to its key.
            funktionsPostkasser = funktionspostkasser;

            recipientlist = RemoveTailingComma(recipientlist);
            Local_Language = local_Language;

            if (!recipientlist.Contains(","))
            {
                lblHeaderKrypteret.Text = GetLocalText("1046");
            }
            else
            {
                lblHeaderKrypteret.Text = GetLocalText("1047");
            }

            // Text 1050 is also the mailbox label on the single-mailbox page.
            lbl_page1_fpk.Text = GetLocalText("1050");
            lbl_page_obs.Text = GetLocalText("1051");

            textBoxKrypteret.Text = recipientlist.Replace(",", Environment.NewLine);
            textBoxKrypteret.Select(0, 0);

            foreach (KeyValuePair<string, string> fpk in funktionspostkasser)
            {
                // Only display values go into the list, so the key must later be found by value.
                cmbFunktionsPostkasser.Items.Add(fpk.Value);
                // cmbMaxLength is computed here, but only ResizeCombobox changes the width, using
                // measured pixels.
                if (fpk.Value.ToString().Length > cmbMaxLength)
                {
                    cmbMaxLength = fpk.Value.ToString().Length;
                }
            }

            // 340 px is the width cap. Measuring reads the dictionary, not the combo items, so
            // both give the same set of values here.
            ResizeCombobox(cmbFunktionsPostkasser, funktionspostkasser, 340);
            // A default that is a mailbox's key is shown as its display name. Setting Text can
            // raise SelectedValueChanged when that matches an item, which fills fpkKey and
            // fpkValue and enables OK.
            cmbFunktionsPostkasser.Text = funktionspostkasser.Where(x => x.Key == defaultfpk).Select(x => x.Value).FirstOrDefault() ?? defaultfpk;
            tabControlSendDialog.SelectedTab = tabPage1;
        }

        /// <summary>
        /// Exactly one team mailbox: it is shown read-only and taken as the sender with no choice
        /// offered.
        /// </summary>
        public SendDialog(Dictionary<string, string> local_Language, string recipientlist, Dictionary<string, string> funktionspostkasse)
        {
            InitializeComponent();

            funktionsPostkasser = funktionspostkasse;

            recipientlist = RemoveTailingComma(recipientlist);
            Local_Language = local_Language;

            if (!recipientlist.Contains(","))
            {
                // Texts 1048 and 1049 are the singular and plural headers for this page.
                lblHeaderFunktionspostkasse.Text = GetLocalText("1048");
            }
            else
            {
                lblHeaderFunktionspostkasse.Text = GetLocalText("1049");
            }

            lblMailbox.Text = GetLocalText("1050");
            textBoxKrypteretListe.Text = recipientlist.Replace(",", Environment.NewLine);
            textBoxKrypteretListe.Select(0, 0);

            // Only the first entry is used; an empty dictionary leaves fpkKey and fpkValue null.
            foreach (KeyValuePair<string, string> fpk in funktionspostkasse)
            {
                textBoxFunktionspostkasse.Text = fpk.Value;
                _fpkKey = fpk.Key;
                _fpkValue = fpk.Value;
                break;
            }

            // This page offers no radio choice, so OK is enabled at once.
            btnOK.Enabled = true;
            tabControlSendDialog.SelectedTab = tabPage3;
        }

#endregion

        #region Events

        /// <summary>
        /// Load runs when the form is shown, after the constructor has stored the dictionary. The
        /// title is two texts joined by one space.
        /// </summary>
        private void SendDialog_Load(object sender, EventArgs e)
        {
            this.Text = GetLocalText("1036") + " " + GetLocalText("1000");
            btnCancel.Text = GetLocalText("1052");
            btnOK.Text = GetLocalText("1053");
        }

        /// <summary>
        /// Raised when the user picks a list item and when Text is set to a value that matches an
        /// item, as the mailbox-list constructor does.
        /// </summary>
        private void cmbFunktionsPostkasser_SelectedValueChanged(object sender, EventArgs e)
		{
            if (cmbFunktionsPostkasser.Text != string.Empty)
            {
                _fpkValue = cmbFunktionsPostkasser.Text;
                // The key is found by reverse lookup on the display value; if two mailboxes share
                // a value, the first match wins. Text typed in the combo box that matches no value
                // makes FirstOrDefault return a default pair with a null Key, and OK stays disabled.
                _fpkKey = funktionsPostkasser.Where(x => x.Value == cmbFunktionsPostkasser.Text.ToString()).FirstOrDefault().Key;
                // A matched key enables OK; a null key from an unmatched value disables it again,
                // even after an earlier valid choice.
                btnOK.Enabled = _fpkKey != null;
            }
            else
            {
                // Clearing stores empty strings rather than null, so callers can see either value
                // when no mailbox is chosen.
                _fpkValue = "";
                _fpkKey = "";
                btnOK.Enabled = false;
            }
        }

        private void rbSendUsikkert_Click(object sender, EventArgs e)
        {
            _selectionUsikker = 1;
            // Both selections are set because the same handler serves the radio buttons on both
            // the unsecured and the portal tabs.
            _selectionSafePortal = 1;
            // On the unsecured tab this first click is what enables OK.
            btnOK.Enabled = true;
        }

        private void rbFjernFraListen_Click(object sender, EventArgs e)
        {
            // Code 2 is written to both fields, as in the send-unsecured handler, since both
            // remove buttons share this handler.
            _selectionUsikker = 2;
            _selectionSafePortal = 2;
            btnOK.Enabled = true;
        }

        /// <summary>
        /// Only the portal selection changes; the unsecured selection keeps its earlier value.
        /// </summary>
        private void rbSafePortal_Click(object sender, EventArgs e)
        {
            _selectionSafePortal = 3;
            btnOK.Enabled = true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // DialogResult.OK comes from the designer setting on btnOK, and Close only dismisses
            // the form.
            Close();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Only one trailing comma is removed: "a,," becomes "a,", which still counts as plural and
        /// shows an empty last line. A null list throws.
        /// </summary>
        private static string RemoveTailingComma(string recipientlist)
        {
            if (recipientlist.EndsWith(","))
            {
                // Length - 1 drops exactly one character: "a,b," becomes "a,b".
                recipientlist = recipientlist.Substring(0, recipientlist.Length - 1);
            }
            return recipientlist;
        }

        /// <summary>
        /// Widens the combo box to the widest measured value plus scrollbar room, capped at
        /// maxwidth. Example: a 400 px text with a 17 px scrollbar gives 417, which is cut to 340.
        /// </summary>
        private void ResizeCombobox(ComboBox myCombobox, Dictionary<string, string> funktionspostkasser, int maxwidth)
        {
            // Stays 0 when the dictionary is empty, so the width check below leaves the designer
            // width in place.
            int maxTxtWidth = 0;
            int strTxtWidth = 0;
            System.Drawing.Graphics graphics = myCombobox.CreateGraphics();
            System.Drawing.Font font = myCombobox.Font;
            // Each measured text gets scrollbar room added, e.g. 120 px of text plus a 17 px
            // scrollbar gives 137.
            int vertScrollBarWidth = SystemInformation.VerticalScrollBarWidth;

            foreach (KeyValuePair<string, string> fpk in funktionspostkasser)
            {
                // The cast truncates the float width, so 120.7 px counts as 120.
                strTxtWidth = (int)graphics.MeasureString(fpk.Value.ToString(), font).Width + vertScrollBarWidth;

                if (maxTxtWidth < strTxtWidth)
                {
                    maxTxtWidth = strTxtWidth;
                }
            }
            // The Graphics object from CreateGraphics is released once every value has been
            // measured.
            graphics.Dispose();

            // If nothing was measured the designer width is kept; the box is never narrowed below
            // the text width, except when the cap applies.
            if (maxTxtWidth > vertScrollBarWidth)
            {
                if (maxTxtWidth > maxwidth)
                {
                    myCombobox.Width = maxwidth;
                }
                else
                {
                    myCombobox.Width = maxTxtWidth;
                }
            }
        }

        /// <summary>
        /// A missing key shows "&lt;number&gt; - n/a" so the gap is visible in the UI. If the
        /// dictionary is null, the exception is logged and an empty string is returned; this also
        /// happens in the default constructor, which sets no dictionary.
        /// </summary>
        public string GetLocalText(string text_Number)
        {
            // Starts empty so the catch path returns "" instead of a text.
            string text = "";
            try
            {
                // With a null dictionary this ContainsKey call throws NullReferenceException,
                // which the catch below handles.
                if (Local_Language.ContainsKey(text_Number))
                {
                    text = Local_Language[text_Number];
                }
                else
                {
                    // Example: a missing "1099" gives "1099 - n/a".
                    text = text_Number + " - n/a";
                }
            }
            catch (Exception ex)
            {
                // The method name is passed along with the exception, and the method then returns
                // the empty default.
                Logger.LogException("GetLocalText()", ex);
            }
            return text;
        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// InitializeComponent never assigns this, so Dispose finds it null here.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The components container is only disposed when disposing is true and it has been
        /// created; base.Dispose runs in every case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Must be the first call in each constructor, because every later line uses controls
        /// created here. It sets btnOK to DialogResult.OK and disabled, btnCancel to
        /// DialogResult.Cancel, checks rbSafePortal, and wires each pair of send-unsecured and
        /// remove buttons to one shared handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControlSendDialog = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.textBoxKrypteret = new System.Windows.Forms.TextBox();
            this.cmbFunktionsPostkasser = new System.Windows.Forms.ComboBox();
            this.lbl_page_obs = new System.Windows.Forms.Label();
            this.lbl_page1_fpk = new System.Windows.Forms.Label();
            this.lblHeaderKrypteret = new System.Windows.Forms.Label();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.textBoxUsikker = new System.Windows.Forms.TextBox();
            this.gbInsecure = new System.Windows.Forms.GroupBox();
            this.rbRemoveFromList = new System.Windows.Forms.RadioButton();
            this.rbSendInsecure = new System.Windows.Forms.RadioButton();
            this.lblHeaderUsikker = new System.Windows.Forms.Label();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.textBoxFunktionspostkasse = new System.Windows.Forms.TextBox();
            this.lblMailbox = new System.Windows.Forms.Label();
            this.textBoxKrypteretListe = new System.Windows.Forms.TextBox();
            this.lblHeaderFunktionspostkasse = new System.Windows.Forms.Label();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.textBoxSafePortal = new System.Windows.Forms.TextBox();
            this.gbSafePortal = new System.Windows.Forms.GroupBox();
            this.rbSafePortal = new System.Windows.Forms.RadioButton();
            this.rbRemoveFromList_SafePortal = new System.Windows.Forms.RadioButton();
            this.rbSendInsecure_SafePortal = new System.Windows.Forms.RadioButton();
            this.lblHeaderSafePortal = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.pbLogo = new System.Windows.Forms.PictureBox();
            this.tabControlSendDialog.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.gbInsecure.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.tabPage4.SuspendLayout();
            this.gbSafePortal.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControlSendDialog
            // 
            this.tabControlSendDialog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControlSendDialog.Controls.Add(this.tabPage1);
            this.tabControlSendDialog.Controls.Add(this.tabPage2);
            this.tabControlSendDialog.Controls.Add(this.tabPage3);
            this.tabControlSendDialog.Controls.Add(this.tabPage4);
            this.tabControlSendDialog.Location = new System.Drawing.Point(0, -21);
            this.tabControlSendDialog.Name = "tabControlSendDialog";
            this.tabControlSendDialog.SelectedIndex = 0;
            this.tabControlSendDialog.Size = new System.Drawing.Size(384, 353);
            this.tabControlSendDialog.TabIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.BackColor = System.Drawing.SystemColors.Control;
            this.tabPage1.Controls.Add(this.textBoxKrypteret);
            this.tabPage1.Controls.Add(this.cmbFunktionsPostkasser);
            this.tabPage1.Controls.Add(this.lbl_page_obs);
            this.tabPage1.Controls.Add(this.lbl_page1_fpk);
            this.tabPage1.Controls.Add(this.lblHeaderKrypteret);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(376, 327);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "tabPageKrypteret";
            // 
            // textBoxKrypteret
            // 
            this.textBoxKrypteret.BackColor = System.Drawing.Color.White;
            this.textBoxKrypteret.Location = new System.Drawing.Point(8, 40);
            this.textBoxKrypteret.Multiline = true;
            this.textBoxKrypteret.Name = "textBoxKrypteret";
            this.textBoxKrypteret.ReadOnly = true;
            this.textBoxKrypteret.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxKrypteret.Size = new System.Drawing.Size(355, 155);
            this.textBoxKrypteret.TabIndex = 0;
            // 
            // cmbFunktionsPostkasser
            // 
            this.cmbFunktionsPostkasser.FormattingEnabled = true;
            this.cmbFunktionsPostkasser.Location = new System.Drawing.Point(125, 207);
            this.cmbFunktionsPostkasser.Name = "cmbFunktionsPostkasser";
            this.cmbFunktionsPostkasser.Size = new System.Drawing.Size(147, 21);
            this.cmbFunktionsPostkasser.TabIndex = 1;
            this.cmbFunktionsPostkasser.SelectedValueChanged += new System.EventHandler(this.cmbFunktionsPostkasser_SelectedValueChanged);
            // 
            // lbl_page_obs
            // 
            this.lbl_page_obs.Location = new System.Drawing.Point(5, 235);
            this.lbl_page_obs.Name = "lbl_page_obs";
            this.lbl_page_obs.Size = new System.Drawing.Size(355, 31);
            this.lbl_page_obs.TabIndex = 5;
            this.lbl_page_obs.Text = "OBS. Ved brug af funktionspostkasser ændres afsenderen fra din egen e-mailadresse til den valgte funktionspostkasse.";
            // 
            // lbl_page1_fpk
            // 
            this.lbl_page1_fpk.AutoSize = true;
            this.lbl_page1_fpk.Location = new System.Drawing.Point(5, 210);
            this.lbl_page1_fpk.Name = "lbl_page1_fpk";
            this.lbl_page1_fpk.Size = new System.Drawing.Size(113, 13);
            this.lbl_page1_fpk.TabIndex = 3;
            this.lbl_page1_fpk.Text = "Funktionspostkasse(r):";
            // 
            // lblHeaderKrypteret
            // 
            this.lblHeaderKrypteret.Location = new System.Drawing.Point(7, 10);
            this.lblHeaderKrypteret.Name = "lblHeaderKrypteret";
            this.lblHeaderKrypteret.Size = new System.Drawing.Size(355, 35);
            this.lblHeaderKrypteret.TabIndex = 0;
            this.lblHeaderKrypteret.Text = "Disse modtagere kræver at du vælger en funktionspostkasse for at kunne modtage din e-mail.";
            // 
            // tabPage2
            // 
            this.tabPage2.BackColor = System.Drawing.SystemColors.Control;
            this.tabPage2.Controls.Add(this.textBoxUsikker);
            this.tabPage2.Controls.Add(this.gbInsecure);
            this.tabPage2.Controls.Add(this.lblHeaderUsikker);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(376, 327);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "tabPageUsikkert";
            // 
            // textBoxUsikker
            // 
            this.textBoxUsikker.BackColor = System.Drawing.Color.White;
            this.textBoxUsikker.Location = new System.Drawing.Point(10, 30);
            this.textBoxUsikker.Multiline = true;
            this.textBoxUsikker.Name = "textBoxUsikker";
            this.textBoxUsikker.ReadOnly = true;
            this.textBoxUsikker.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxUsikker.Size = new System.Drawing.Size(355, 150);
            this.textBoxUsikker.TabIndex = 0;
            // 
            // gbInsecure
            // 
            this.gbInsecure.Controls.Add(this.rbRemoveFromList);
            this.gbInsecure.Controls.Add(this.rbSendInsecure);
            this.gbInsecure.Location = new System.Drawing.Point(5, 190);
            this.gbInsecure.Name = "gbInsecure";
            this.gbInsecure.Size = new System.Drawing.Size(363, 65);
            this.gbInsecure.TabIndex = 6;
            this.gbInsecure.TabStop = false;
            this.gbInsecure.Text = " Hvordan ønsker du at fortsætte: ";
            // 
            // rbRemoveFromList
            // 
            this.rbRemoveFromList.AutoSize = true;
            this.rbRemoveFromList.Location = new System.Drawing.Point(10, 40);
            this.rbRemoveFromList.Name = "rbRemoveFromList";
            this.rbRemoveFromList.Size = new System.Drawing.Size(140, 17);
            this.rbRemoveFromList.TabIndex = 1;
            this.rbRemoveFromList.TabStop = true;
            this.rbRemoveFromList.Text = "Fjern modtager fra listen.";
            this.rbRemoveFromList.UseVisualStyleBackColor = true;
            this.rbRemoveFromList.Click += new System.EventHandler(this.rbFjernFraListen_Click);
            // 
            // rbSendInsecure
            // 
            this.rbSendInsecure.AutoSize = true;
            this.rbSendInsecure.Location = new System.Drawing.Point(10, 20);
            this.rbSendInsecure.Name = "rbSendInsecure";
            this.rbSendInsecure.Size = new System.Drawing.Size(142, 17);
            this.rbSendInsecure.TabIndex = 0;
            this.rbSendInsecure.TabStop = true;
            this.rbSendInsecure.Text = "Send e-mail som usikker.";
            this.rbSendInsecure.UseVisualStyleBackColor = true;
            this.rbSendInsecure.Click += new System.EventHandler(this.rbSendUsikkert_Click);
            // 
            // lblHeaderUsikker
            // 
            this.lblHeaderUsikker.AutoSize = true;
            this.lblHeaderUsikker.Location = new System.Drawing.Point(7, 10);
            this.lblHeaderUsikker.Name = "lblHeaderUsikker";
            this.lblHeaderUsikker.Size = new System.Drawing.Size(224, 13);
            this.lblHeaderUsikker.TabIndex = 0;
            this.lblHeaderUsikker.Text = "Disse modtagere kan ikke modtage din e-mail.";
            // 
            // tabPage3
            // 
            this.tabPage3.BackColor = System.Drawing.SystemColors.Control;
            this.tabPage3.Controls.Add(this.textBoxFunktionspostkasse);
            this.tabPage3.Controls.Add(this.lblMailbox);
            this.tabPage3.Controls.Add(this.textBoxKrypteretListe);
            this.tabPage3.Controls.Add(this.lblHeaderFunktionspostkasse);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage3.Size = new System.Drawing.Size(376, 327);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "tabPageOneFunktionspostkasse";
            // 
            // textBoxFunktionspostkasse
            // 
            this.textBoxFunktionspostkasse.BackColor = System.Drawing.Color.White;
            this.textBoxFunktionspostkasse.Location = new System.Drawing.Point(120, 50);
            this.textBoxFunktionspostkasse.Name = "textBoxFunktionspostkasse";
            this.textBoxFunktionspostkasse.ReadOnly = true;
            this.textBoxFunktionspostkasse.Size = new System.Drawing.Size(246, 20);
            this.textBoxFunktionspostkasse.TabIndex = 1;
            // 
            // lblMailbox
            // 
            this.lblMailbox.AutoSize = true;
            this.lblMailbox.Location = new System.Drawing.Point(5, 53);
            this.lblMailbox.Name = "lblMailbox";
            this.lblMailbox.Size = new System.Drawing.Size(104, 13);
            this.lblMailbox.TabIndex = 3;
            this.lblMailbox.Text = "Funktionspostkasse:";
            // 
            // textBoxKrypteretListe
            // 
            this.textBoxKrypteretListe.BackColor = System.Drawing.Color.White;
            this.textBoxKrypteretListe.Location = new System.Drawing.Point(8, 78);
            this.textBoxKrypteretListe.Multiline = true;
            this.textBoxKrypteretListe.Name = "textBoxKrypteretListe";
            this.textBoxKrypteretListe.ReadOnly = true;
            this.textBoxKrypteretListe.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxKrypteretListe.Size = new System.Drawing.Size(355, 180);
            this.textBoxKrypteretListe.TabIndex = 2;
            // 
            // lblHeaderFunktionspostkasse
            // 
            this.lblHeaderFunktionspostkasse.Location = new System.Drawing.Point(5, 10);
            this.lblHeaderFunktionspostkasse.Name = "lblHeaderFunktionspostkasse";
            this.lblHeaderFunktionspostkasse.Size = new System.Drawing.Size(361, 35);
            this.lblHeaderFunktionspostkasse.TabIndex = 0;
            this.lblHeaderFunktionspostkasse.Text = "Disse modtagere vil se afsenderen af din e-mail, som nedenstående funktionspostkasse i stedet for din egen e-mail.";
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.textBoxSafePortal);
            this.tabPage4.Controls.Add(this.gbSafePortal);
            this.tabPage4.Controls.Add(this.lblHeaderSafePortal);
            this.tabPage4.Location = new System.Drawing.Point(4, 22);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Size = new System.Drawing.Size(376, 327);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "tabPageSafePortal";
            // 
            // textBoxSafePortal
            // 
            this.textBoxSafePortal.BackColor = System.Drawing.Color.White;
            this.textBoxSafePortal.Location = new System.Drawing.Point(10, 30);
            this.textBoxSafePortal.Multiline = true;
            this.textBoxSafePortal.Name = "textBoxSafePortal";
            this.textBoxSafePortal.ReadOnly = true;
            this.textBoxSafePortal.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxSafePortal.Size = new System.Drawing.Size(355, 150);
            this.textBoxSafePortal.TabIndex = 8;
            // 
            // gbSafePortal
            // 
            this.gbSafePortal.Controls.Add(this.rbSafePortal);
            this.gbSafePortal.Controls.Add(this.rbRemoveFromList_SafePortal);
            this.gbSafePortal.Controls.Add(this.rbSendInsecure_SafePortal);
            this.gbSafePortal.Location = new System.Drawing.Point(5, 190);
            this.gbSafePortal.Name = "gbSafePortal";
            this.gbSafePortal.Size = new System.Drawing.Size(363, 85);
            this.gbSafePortal.TabIndex = 9;
            this.gbSafePortal.TabStop = false;
            this.gbSafePortal.Text = " Hvordan ønsker du at fortsætte: ";
            // 
            // rbSafePortal
            // 
            this.rbSafePortal.AutoSize = true;
            this.rbSafePortal.Checked = true;
            this.rbSafePortal.Location = new System.Drawing.Point(10, 60);
            this.rbSafePortal.Name = "rbSafePortal";
            this.rbSafePortal.Size = new System.Drawing.Size(153, 17);
            this.rbSafePortal.TabIndex = 2;
            this.rbSafePortal.TabStop = true;
            this.rbSafePortal.Text = "Send sikkert via SafePortal";
            this.rbSafePortal.UseVisualStyleBackColor = true;
            this.rbSafePortal.Click += new System.EventHandler(this.rbSafePortal_Click);
            // 
            // rbRemoveFromList_SafePortal
            // 
            this.rbRemoveFromList_SafePortal.AutoSize = true;
            this.rbRemoveFromList_SafePortal.Location = new System.Drawing.Point(10, 40);
            this.rbRemoveFromList_SafePortal.Name = "rbRemoveFromList_SafePortal";
            this.rbRemoveFromList_SafePortal.Size = new System.Drawing.Size(140, 17);
            this.rbRemoveFromList_SafePortal.TabIndex = 1;
            this.rbRemoveFromList_SafePortal.Text = "Fjern modtager fra listen.";
            this.rbRemoveFromList_SafePortal.UseVisualStyleBackColor = true;
            this.rbRemoveFromList_SafePortal.Click += new System.EventHandler(this.rbFjernFraListen_Click);
            // 
            // rbSendInsecure_SafePortal
            // 
            this.rbSendInsecure_SafePortal.AutoSize = true;
            this.rbSendInsecure_SafePortal.Location = new System.Drawing.Point(10, 20);
            this.rbSendInsecure_SafePortal.Name = "rbSendInsecure_SafePortal";
            this.rbSendInsecure_SafePortal.Size = new System.Drawing.Size(142, 17);
            this.rbSendInsecure_SafePortal.TabIndex = 0;
            this.rbSendInsecure_SafePortal.Text = "Send e-mail som usikker.";
            this.rbSendInsecure_SafePortal.UseVisualStyleBackColor = true;
            this.rbSendInsecure_SafePortal.Click += new System.EventHandler(this.rbSendUsikkert_Click);
            // 
            // lblHeaderSafePortal
            // 
            this.lblHeaderSafePortal.AutoSize = true;
            this.lblHeaderSafePortal.Location = new System.Drawing.Point(7, 10);
            this.lblHeaderSafePortal.Name = "lblHeaderSafePortal";
            this.lblHeaderSafePortal.Size = new System.Drawing.Size(291, 13);
            this.lblHeaderSafePortal.TabIndex = 7;
            this.lblHeaderSafePortal.Text = "Disse modtagere kan kun modtage din e-mail via SafePortal.";
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Enabled = false;
            this.btnOK.Location = new System.Drawing.Point(295, 295);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "Fortsæt";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(214, 295);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "Afbryd";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // pbLogo
            // 
            this.pbLogo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pbLogo.Image = global::SikkerMail.Properties.Resources.powered_by_fenriria_j2;
            this.pbLogo.Location = new System.Drawing.Point(10, 290);
            this.pbLogo.Name = "pbLogo";
            this.pbLogo.Size = new System.Drawing.Size(105, 35);
            this.pbLogo.TabIndex = 1;
            this.pbLogo.TabStop = false;
            // 
            // SendDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 332);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.pbLogo);
            this.Controls.Add(this.tabControlSendDialog);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SendDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Send SikkerMail";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.SendDialog_Load);
            this.tabControlSendDialog.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.gbInsecure.ResumeLayout(false);
            this.gbInsecure.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            this.tabPage4.ResumeLayout(false);
            this.tabPage4.PerformLayout();
            this.gbSafePortal.ResumeLayout(false);
            this.gbSafePortal.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Pages: tabPage1 chooses among several mailboxes, tabPage2 handles unsecured recipients,
        /// tabPage3 shows a single mailbox, and tabPage4 offers the secure portal.
        /// </summary>
        private System.Windows.Forms.TabControl tabControlSendDialog;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.Label lblHeaderKrypteret;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.Label lbl_page1_fpk;
        private System.Windows.Forms.ComboBox cmbFunktionsPostkasser;
        private System.Windows.Forms.Label lbl_page_obs;
        private System.Windows.Forms.Label lblHeaderUsikker;
        private System.Windows.Forms.GroupBox gbInsecure;
        private System.Windows.Forms.RadioButton rbRemoveFromList;
        private System.Windows.Forms.RadioButton rbSendInsecure;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.PictureBox pbLogo;
        private System.Windows.Forms.TextBox textBoxUsikker;
        private System.Windows.Forms.TextBox textBoxKrypteret;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.TextBox textBoxFunktionspostkasse;
        private System.Windows.Forms.Label lblHeaderFunktionspostkasse;
        private System.Windows.Forms.TextBox textBoxKrypteretListe;
        private System.Windows.Forms.Label lblMailbox;
        private System.Windows.Forms.TabPage tabPage4;
        private System.Windows.Forms.TextBox textBoxSafePortal;
        private System.Windows.Forms.GroupBox gbSafePortal;
        private System.Windows.Forms.RadioButton rbRemoveFromList_SafePortal;
        private System.Windows.Forms.RadioButton rbSendInsecure_SafePortal;
        private System.Windows.Forms.Label lblHeaderSafePortal;
        private System.Windows.Forms.RadioButton rbSafePortal;

        #endregion
    }
}
