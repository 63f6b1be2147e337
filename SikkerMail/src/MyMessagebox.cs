/*
 * Shows a fixed-size modal notice with an icon, a header and a read-only list of the recipients
 * that were removed. The constructor fills the list from a comma-separated string. The Load
 * handler then sets the title, header and button texts from the language dictionary.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SikkerMail
{
    /// <summary>
    /// Notice shown after a send from which the insecure recipients were removed automatically.
    /// The Outlook version is taken for the caller's sake; the box looks the same for every
    /// version.
    /// </summary>
    public class MyMessagebox : Form
    {
        /// <summary>
        /// Read only on Load; with a null dictionary every lookup logs an exception and yields "".
        /// </summary>
        private Dictionary<string, string> Local_Language;

        #region Constructors

        /// <summary>
        /// The recipients arrive as one comma-separated string with a trailing comma, e.g. "a,b,",
        /// and are shown one a line.
        /// </summary>
        public MyMessagebox(Dictionary<string, string> local_Language, string removedRecipients, int outlookVersion)
        {
            InitializeComponent();
            // outlookVersion is not read anywhere in the form.
            Local_Language = local_Language;

            // Empty pieces are dropped, so "a,b," gives two lines, "a" and "b", and an empty
            // string gives an empty box.
            textBoxRecipients.Text = string.Join(Environment.NewLine, removedRecipients.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            // Leaves the caret at the start with nothing selected.
            textBoxRecipients.Select(0, 0);
        }

        #endregion

        #region Events

        private void MyMessagebox_Load(object sender, EventArgs e)
        {
            // Unlike the about box there is no null check here, so a null dictionary leaves the
            // title, header and button blank.
            this.Text = GetLocalText("1000");
            lblHeader.Text = GetLocalText("1090");
            btnOK.Text = GetLocalText("1005");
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
                // A null dictionary throws here; the catch logs it and returns the empty string.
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

        /// <summary>
        /// btnOK serves as both AcceptButton and CancelButton, so Enter and Esc both close the form
        /// with OK.
        /// </summary>
        private void InitializeComponent()
        {
            this.pbInformation = new System.Windows.Forms.PictureBox();
            this.lblHeader = new System.Windows.Forms.Label();
            this.textBoxRecipients = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pbInformation)).BeginInit();
            this.SuspendLayout();
            // 
            // pbInformation
            // 
            this.pbInformation.Image = global::SikkerMail.Properties.Resources.Information;
            this.pbInformation.Location = new System.Drawing.Point(12, 12);
            this.pbInformation.Name = "pbInformation";
            this.pbInformation.Size = new System.Drawing.Size(32, 32);
            this.pbInformation.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbInformation.TabIndex = 0;
            this.pbInformation.TabStop = false;
            // 
            // lblHeader
            // 
            this.lblHeader.Location = new System.Drawing.Point(55, 12);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Size = new System.Drawing.Size(317, 32);
            this.lblHeader.TabIndex = 1;
            this.lblHeader.Text = "Følgende modtagere kan ikke modtage sikker e-mail og er fjernet fra din e-mail:";
            // 
            // textBoxRecipients
            // 
            this.textBoxRecipients.BackColor = System.Drawing.Color.White;
            this.textBoxRecipients.Location = new System.Drawing.Point(55, 50);
            this.textBoxRecipients.Multiline = true;
            this.textBoxRecipients.Name = "textBoxRecipients";
            this.textBoxRecipients.ReadOnly = true;
            this.textBoxRecipients.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxRecipients.Size = new System.Drawing.Size(317, 120);
            this.textBoxRecipients.TabIndex = 2;
            this.textBoxRecipients.TabStop = false;
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(297, 180);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // MyMessagebox
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnOK;
            this.ClientSize = new System.Drawing.Size(384, 215);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.textBoxRecipients);
            this.Controls.Add(this.lblHeader);
            this.Controls.Add(this.pbInformation);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MyMessagebox";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "SecureMail";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.MyMessagebox_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pbInformation)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.PictureBox pbInformation;
        private System.Windows.Forms.Label lblHeader;
        private System.Windows.Forms.TextBox textBoxRecipients;
        private System.Windows.Forms.Button btnOK;

        #endregion
    }
}
