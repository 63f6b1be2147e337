using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SikkerMail
{
    /// <summary>
    /// Lets the user pick the function mailbox that sends to e-Boks. The mailboxes map the
    /// certificate alias (key) to the display name (value); OK returns DialogResult.OK with the
    /// chosen key in fpkKey, Cancel returns DialogResult.Cancel.
    /// </summary>
    public class SelectFpk : Form
    {
        string _fpkKey;
        private List<string> fpkKeys = new List<string>();
        private Dictionary<string, string> Local_Language;

        public string fpkKey
        {
            get { return _fpkKey; }
        }

        #region Constructors

        /// <summary>
        /// The combo box lists the display names in the dictionary's order. The default is
        /// preselected when it equals a mailbox's key or display name; otherwise OK stays disabled
        /// until a mailbox is chosen.
        /// </summary>
        public SelectFpk(Dictionary<string, string> local_Language, Dictionary<string, string> funktionspostkasser, string defaultfpk)
        {
            InitializeComponent();
            Local_Language = local_Language;

            foreach (KeyValuePair<string, string> fpk in funktionspostkasser)
            {
                fpkKeys.Add(fpk.Key);
                cmbFunktionsPostkasser.Items.Add(fpk.Value);
                if (fpk.Key == defaultfpk || fpk.Value == defaultfpk)
                {
                    cmbFunktionsPostkasser.SelectedIndex = cmbFunktionsPostkasser.Items.Count - 1;
                }
            }
        }

        #endregion

        #region Events

        private void SelectFpk_Load(object sender, EventArgs e)
        {
            this.Text = GetLocalText("1000");
            lblHeader.Text = GetLocalText("1091");
            lblMailbox.Text = GetLocalText("1050");
            btnCancel.Text = GetLocalText("1052");
            btnOK.Text = GetLocalText("1053");
        }

        private void cmbFunktionsPostkasser_SelectedIndexChanged(object sender, EventArgs e)
        {
            _fpkKey = fpkKeys[cmbFunktionsPostkasser.SelectedIndex];
            btnOK.Enabled = true;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// A missing key shows "&lt;number&gt; - n/a" so the gap is visible in the UI.
        /// </summary>
        public string GetLocalText(string text_Number)
        {
            string text = "";
            try
            {
                if (Local_Language.ContainsKey(text_Number))
                {
                    text = Local_Language[text_Number];
                }
                else
                {
                    text = text_Number + " - n/a";
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("GetLocalText()", ex);
            }
            return text;
        }

        #endregion

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblHeader = new System.Windows.Forms.Label();
            this.lblMailbox = new System.Windows.Forms.Label();
            this.cmbFunktionsPostkasser = new System.Windows.Forms.ComboBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.pbLogo = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // lblHeader
            // 
            this.lblHeader.Location = new System.Drawing.Point(10, 10);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Size = new System.Drawing.Size(362, 30);
            this.lblHeader.TabIndex = 0;
            this.lblHeader.Text = "Vælg den funktionspostkasse, der skal sende til e-Boks:";
            // 
            // lblMailbox
            // 
            this.lblMailbox.AutoSize = true;
            this.lblMailbox.Location = new System.Drawing.Point(10, 53);
            this.lblMailbox.Name = "lblMailbox";
            this.lblMailbox.Size = new System.Drawing.Size(104, 13);
            this.lblMailbox.TabIndex = 1;
            this.lblMailbox.Text = "Funktionspostkasse:";
            // 
            // cmbFunktionsPostkasser
            // 
            this.cmbFunktionsPostkasser.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbFunktionsPostkasser.FormattingEnabled = true;
            this.cmbFunktionsPostkasser.Location = new System.Drawing.Point(120, 50);
            this.cmbFunktionsPostkasser.Name = "cmbFunktionsPostkasser";
            this.cmbFunktionsPostkasser.Size = new System.Drawing.Size(252, 21);
            this.cmbFunktionsPostkasser.TabIndex = 2;
            this.cmbFunktionsPostkasser.SelectedIndexChanged += new System.EventHandler(this.cmbFunktionsPostkasser_SelectedIndexChanged);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Enabled = false;
            this.btnOK.Location = new System.Drawing.Point(297, 95);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "Fortsæt";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(216, 95);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Afbryd";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // pbLogo
            // 
            this.pbLogo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pbLogo.Image = global::SikkerMail.Properties.Resources.powered_by_fenriria_j2;
            this.pbLogo.Location = new System.Drawing.Point(10, 90);
            this.pbLogo.Name = "pbLogo";
            this.pbLogo.Size = new System.Drawing.Size(105, 35);
            this.pbLogo.TabIndex = 5;
            this.pbLogo.TabStop = false;
            // 
            // SelectFpk
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(384, 130);
            this.Controls.Add(this.pbLogo);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.cmbFunktionsPostkasser);
            this.Controls.Add(this.lblMailbox);
            this.Controls.Add(this.lblHeader);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectFpk";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "SecureMail";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.SelectFpk_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblHeader;
        private System.Windows.Forms.Label lblMailbox;
        private System.Windows.Forms.ComboBox cmbFunktionsPostkasser;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.PictureBox pbLogo;

        #endregion
    }
}
